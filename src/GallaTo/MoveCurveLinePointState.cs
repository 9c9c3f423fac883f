using UnityEngine;
using Dranonor;

namespace GallaTo
{
    /// <summary>
    /// Drags the selected point of a curve line (a vertex or a control point) over the floor,
    /// keeping its height, and reshapes the line as it goes. Releasing records the move as an
    /// undoable command and returns to SelectState; Escape puts the point back.
    /// </summary>
    public class MoveCurveLinePointState : FloorDragState
    {
        protected override BaseObject Accept(BaseObject selected)
        {
            return selected as CurveLinePoint;
        }

        protected override Vector3 GetPosition(BaseObject obj)
        {
            return ((CurveLinePoint)obj).GetPosition();
        }

        protected override void MoveTo(BaseObject obj, Vector3 pos)
        {
            ((CurveLinePoint)obj).SetPosition(pos);
            CurveLine line = obj.ParentObject as CurveLine;
            if (line != null)
            {
                line.RefreshVeticesByPoints();
                line.Build();
            }
        }

        protected override void Release(BaseObject obj, Vector3 offset)
        {
            if (offset != Vector3.zero)
            {
                CommandManager.Instance.Push(new CmdMoveCurveLinePoint((CurveLinePoint)obj, offset));
                NotifyMoved(obj);
            }
        }
    }
}
