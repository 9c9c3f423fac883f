/*
 * Undoable insertion of a vertex into a curve line at a given index: Execute inserts it and
 * rebuilds, and UnExecute removes the point at that same index.
 */
using UnityEngine;
using LitJson;

using Dranonor;

namespace GallaTo
{
    public class CmdInsertVerticeToCurveLine : BaseCommand
    {
        private Vector3 vertice;
        private CurveLinePoint result;
        private string lineId;

        private int insertIdx;

        public CmdInsertVerticeToCurveLine(Vector3 v, CurveLine line,int idx)
        {
            vertice = v;
            lineId = line.ID;
            insertIdx = idx;
        }

        public override void Execute()
        {
            var line = ObjectManager.Instance.FindObject<CurveLine>(lineId);

            line.InsertPoint(vertice, insertIdx);
            line.Build();

            result = line.Points[insertIdx];
        }

        public override void UnExecute()
        {
            var line = ObjectManager.Instance.FindObject<CurveLine>(lineId);
            // Undo removes whatever sits at insertIdx, so it needs commands to be undone in
            // reverse order.
            line.RemovePoint(insertIdx);
            line.Build();
        }
    }
}
