/*
 * Command that inserts a point halfway along one segment of a PipeLine and, on undo, deletes the
 * point at the segment's index.
 */
using Dranonor;
using UnityEngine;

namespace GallaTo
{
    class CmdAddPointToPipeLine : BaseCommand
    {
        private int segmentID;
        private string id;

        public CmdAddPointToPipeLine(PipeLine pl, int index)
        {
            this.segmentID = index;
            this.id = pl.ID;
        }

        public static string CmdName = "AddPointToPipeLine";
        public override void Execute()
        {
            PipeLine pl = ObjectManager.Instance.FindObject<PipeLine>(id);
            // This is the midpoint of point i and point i+1: (0,0,0) and (2,0,4) sum to (2,0,4),
            // which halves to (1,0,2).
            Vector3 pos = pl.PathPoints[this.segmentID] + pl.PathPoints[this.segmentID + 1];
            pos /= 2.0f;
            pl.AddPoint(pos, this.segmentID);
        }

        public override void UnExecute()
        {
            PipeLine go = ObjectManager.Instance.FindObject<PipeLine>(id);
            go.delPoint(this.segmentID);
        }
    }
}
