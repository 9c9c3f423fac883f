/*
 * Two undoable move commands for curve lines, both storing an offset rather than absolute
 * positions. CmdMoveCurveLine shifts the whole line's transform by the offset and back.
 * CmdMoveCurveLinePoint shifts one point, found again by its index in the line's point list, then
 * refreshes the line's vertices from its points and rebuilds. Because undo subtracts the same
 * offset, each command depends on the object still being where Execute left it.
 */
using UnityEngine;
using LitJson;

using Dranonor;

namespace GallaTo
{
    /// <summary>
    /// 曲线线路的移动操作
    /// </summary>
    public class CmdMoveCurveLine : BaseCommand
    {
        Vector3 offset;
        string lineId;

        public CmdMoveCurveLine(CurveLine line, Vector3 oldPos, Vector3 newPos) 
        {
            lineId = line.ID;
            // The offset is derived from the two positions: old (1,0,2) and new (4,0,2) give
            // (3,0,0).
            this.offset = newPos - oldPos;
        }

        public CmdMoveCurveLine(CurveLine line, Vector3 ofs) 
        {
            lineId = line.ID;
            offset = ofs;
        }

        public override void Execute()
        {
            var curveLine = ObjectManager.Instance.FindObject<CurveLine>(lineId);
            // Only the transform moves; the points are left alone and no rebuild runs.
            curveLine.transform.position += offset;
        }

        public override void UnExecute()
        {
            var curveLine = ObjectManager.Instance.FindObject<CurveLine>(lineId);
            curveLine.transform.position -= offset;
        }
    }

    /// <summary>
    /// 修改曲线线路的各个点
    /// </summary>
    public class CmdMoveCurveLinePoint : BaseCommand
    {
        CurveLinePoint movePoint;
        Vector3 oldPosition;
        Vector3 newPosition;
        Vector3 offset;

        string lineId;
        int pointIdx;

        public CmdMoveCurveLinePoint(CurveLinePoint linePoint, Vector3 os) 
        {
            CurveLine parent = linePoint.ParentObject as CurveLine;
            lineId = linePoint.ParentObject.ID;
            offset = os;

            // Execute and UnExecute locate the point again by this index, so the point list must
            // not be reordered between them.
            pointIdx = parent.Points.IndexOf(linePoint);
        }

        public CmdMoveCurveLinePoint(int idx,CurveLine line,Vector3 oldPos,Vector3 newPos) 
        {
            this.oldPosition = oldPos;
            this.newPosition = newPos;

            // Same derivation as the line move: new minus old, applied relative to wherever the
            // point is at Execute time.
            offset = newPos - oldPos;

            lineId = line.ID;
            this.pointIdx = idx;
        }

        public override void Execute()
        {
            var line = ObjectManager.Instance.FindObject<CurveLine>(lineId);
            var point = line.Points[pointIdx];

            // A relative move: a point at (4,0,2) with offset (3,0,0) goes to (7,0,2), and undo
            // returns it to (4,0,2).
            point.SetPosition(point.GetPosition() + offset);

            // The vertices are recomputed from the moved point before Build, so the rebuilt
            // geometry uses the new position.
            line.RefreshVeticesByPoints();
            line.Build();
        }

        public override void UnExecute()
        {
            var line = ObjectManager.Instance.FindObject<CurveLine>(lineId);
            var point = line.Points[pointIdx];

            point.SetPosition(point.GetPosition() - offset);

            line.RefreshVeticesByPoints();
            line.Build();
        }
    }
}
