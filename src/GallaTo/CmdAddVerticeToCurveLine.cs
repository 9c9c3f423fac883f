/*
 * Undoable command that appends one vertex to a curve line found by its stored ID and rebuilds the
 * line; undo removes the point at the index recorded during Execute.
 */
using UnityEngine;
using Dranonor;
using LitJson;

namespace GallaTo
{
    public class CmdAddVerticeToCurveLine : BaseCommand
    {
        private Vector3 vertice;
        private CurveLinePoint result;
        private string lineId;

        private int pointIdx;

        public CmdAddVerticeToCurveLine(Vector3 v, CurveLine line) 
        {
            vertice = v;
            lineId = line.ID;
        }

        public override void Execute()
        {
            var line = ObjectManager.Instance.FindObject<CurveLine>(lineId);
            
            line.AddPoint(vertice);
            line.Build();

            // The appended point is always last, so with three points before the call it lands at
            // index 3, and UnExecute removes that same index.
            pointIdx = line.Points.Count - 1;
            result = line.Points[pointIdx];
        }

        public override void UnExecute()
        {
            var line = ObjectManager.Instance.FindObject<CurveLine>(lineId);
            line.RemovePoint(pointIdx);
            line.Build();
        }
    }
}
