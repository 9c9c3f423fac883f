using System.Collections.Generic;
using UnityEngine;
using Dranonor;

namespace GallaTo
{
    /// <summary>
    /// Drags the selected line (a curve, arrow or data arrow line) over the floor with the mouse,
    /// keeping its height. Releasing records the move as an undoable command and returns to
    /// SelectState; Escape puts the line back.
    /// </summary>
    public class MoveCurveLineState : MonoBehaviour
    {
        private PickedInfo mPickedInfo;
        private BaseObject mMovingLine;
        private Vector3 mStartPickPos;
        private Vector3 mOldPos;
        private Vector3 mOffset;

        void OnEnable()
        {
            mMovingLine = Selector.Instance.SelectedList.Count > 0 ? Selector.Instance.SelectedList[0] : null;
            if (mMovingLine == null)
            {
                StateManager.Instance.ChangeState(typeof(SelectState).Name);
                return;
            }
            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mStartPickPos = mPickedInfo.PickedPos;
            mOldPos = mMovingLine.transform.position;
            mOffset = Vector3.zero;
            Selector.Instance.enabled = false;
            OrbitCamera.Instance.enableLBInput = false;
        }

        void OnDisable()
        {
            PuttingCursor.Instance.Show(false);
            Selector.Instance.enabled = true;
            OrbitCamera.Instance.enableLBInput = true;
            mMovingLine = null;
        }

        void Update()
        {
            if (mMovingLine == null)
            {
                return;
            }
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                mMovingLine.transform.position = mOldPos;
                StateManager.Instance.ChangeState(typeof(SelectState).Name);
                return;
            }

            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mOffset = mPickedInfo.PickedPos - mStartPickPos;
            mOffset.y = 0f;
            mMovingLine.transform.position = mOldPos + mOffset;
            PuttingCursor.Instance.Show(true, CursorType.HAND, mPickedInfo.PickedPos);

            if (Input.GetMouseButtonUp(0) || !Input.GetMouseButton(0))
            {
                if (mOffset != Vector3.zero)
                {
                    CurveLine curve = mMovingLine as CurveLine;
                    if (curve != null)
                    {
                        CommandManager.Instance.Push(new CmdMoveCurveLine(curve, mOffset));
                    }
                    else
                    {
                        CommandManager.Instance.Push(new CmdMovePositon(mMovingLine, mOffset));
                    }
                    Selector.Instance.HasDirty = true;
                    if (DeployManager.Instance && DeployManager.Instance.IsDeploying)
                    {
                        EventManager.Instance.FireEvent(null, Dranonor.EventType.DeployObjects,
                            new EventParamsDeployObjects(new List<BaseObject> { mMovingLine }));
                    }
                }
                StateManager.Instance.ChangeState(typeof(SelectState).Name);
            }
        }
    }
}
