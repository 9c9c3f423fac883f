/*
 * Undoable removal of one point from a curve line. Each constructor records the line ID, the
 * point's index, its position and a memento of the point. Execute removes the point at that index
 * and rebuilds. UnExecute reinserts a point at the same index and position, restores the memento
 * onto it, then builds the point and the line.
 */
using UnityEngine;
using LitJson;
using Dranonor;

namespace GallaTo
{
    public class CmdDelCurveLinePoint : BaseCommand
    {
        private Vector3 pointPos;

        private string lineId;

        private IMemento pointMem;
        private int pointIdx;

        public CmdDelCurveLinePoint(CurveLine line, int idx)
        {
            pointIdx = idx;
            pointPos = line.Points[idx].GetPosition();
            lineId = line.ID;

            pointMem = line.Points[idx].CreateMemento();
        }
        public CmdDelCurveLinePoint(string id) 
        {
            var point = ObjectManager.Instance.FindObject<CurveLinePoint>(id);
            CurveLine parent = point.ParentObject as CurveLine;
            // IndexOf gives -1 when the point is not in the parent's list.
            pointIdx = parent.Points.IndexOf(point);
            pointPos = point.GetPosition();
            pointMem = point.CreateMemento();

            lineId = parent.ID;
        }

        public CmdDelCurveLinePoint(CurveLinePoint point) 
        {
            CurveLine parent = point.ParentObject as CurveLine;
            pointIdx = parent.Points.IndexOf(point);
            pointPos = point.GetPosition();
            pointMem = point.CreateMemento();
            lineId = parent.ID;
        }

        public override void Execute()
        {
            var line = ObjectManager.Instance.FindObject<CurveLine>(lineId);
            line.RemovePoint(pointIdx);
            line.Build();
        }

        public override void UnExecute()
        {
            var line = ObjectManager.Instance.FindObject<CurveLine>(lineId);
            // Reinserting at the original index keeps the order: deleting index 2 of five points
            // and undoing puts it back between indices 1 and 3.
            line.InsertPoint(pointPos, pointIdx);

            var point = line.Points[pointIdx];
            // The memento restores the rest of the saved point state onto the freshly inserted
            // point.
            point.RestoreMemento(pointMem);

            // The point is built before the line, so the line's rebuild sees the restored point.
            point.Build();
            line.Build();
        }
         
    }
}
