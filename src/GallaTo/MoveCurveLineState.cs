using UnityEngine;
using Dranonor;

namespace GallaTo
{
    /// <summary>
    /// Drags the selected line (a curve, arrow or data arrow line) over the floor with the mouse,
    /// keeping its height. Releasing records the move as an undoable command and returns to
    /// SelectState; Escape puts the line back.
    /// </summary>
    public class MoveCurveLineState : FloorDragState
    {
        protected override BaseObject Accept(BaseObject selected)
        {
            return selected;
        }

        protected override Vector3 GetPosition(BaseObject obj)
        {
            return obj.transform.position;
        }

        protected override void MoveTo(BaseObject obj, Vector3 pos)
        {
            obj.transform.position = pos;
        }

        protected override void Release(BaseObject obj, Vector3 offset)
        {
            if (offset == Vector3.zero)
            {
                return;
            }
            CurveLine curve = obj as CurveLine;
            if (curve != null)
            {
                CommandManager.Instance.Push(new CmdMoveCurveLine(curve, offset));
            }
            else
            {
                CommandManager.Instance.Push(new CmdMovePositon(obj, offset));
            }
            NotifyMoved(obj);
        }
    }
}
