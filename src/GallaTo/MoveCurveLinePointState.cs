using System.Collections.Generic;
using UnityEngine;
using Dranonor;

namespace GallaTo
{
    /// <summary>
    /// Drags the selected point of a curve line (a vertex or a control point) over the floor,
    /// keeping its height, and reshapes the line as it goes. Releasing records the move as an
    /// undoable command and returns to SelectState; Escape puts the point back.
    /// </summary>
    public class MoveCurveLinePointState : MonoBehaviour
    {
        private PickedInfo mPickedInfo;
        private CurveLinePoint mMovingPoint;
        private Vector3 mStartPickPos;
        private Vector3 mOldPos;
        private Vector3 mOffset;

        void OnEnable()
        {
            mMovingPoint = Selector.Instance.SelectedList.Count > 0 ? Selector.Instance.SelectedList[0] as CurveLinePoint : null;
            if (mMovingPoint == null)
            {
                StateManager.Instance.ChangeState(typeof(SelectState).Name);
                return;
            }
            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mStartPickPos = mPickedInfo.PickedPos;
            mOldPos = mMovingPoint.GetPosition();
            mOffset = Vector3.zero;
            Selector.Instance.enabled = false;
            OrbitCamera.Instance.enableLBInput = false;
        }

        void OnDisable()
        {
            PuttingCursor.Instance.Show(false);
            Selector.Instance.enabled = true;
            OrbitCamera.Instance.enableLBInput = true;
            mMovingPoint = null;
        }

        private void MoveTo(Vector3 pos)
        {
            mMovingPoint.SetPosition(pos);
            CurveLine line = mMovingPoint.ParentObject as CurveLine;
            if (line != null)
            {
                line.RefreshVeticesByPoints();
                line.Build();
            }
        }

        void Update()
        {
            if (mMovingPoint == null)
            {
                return;
            }
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                MoveTo(mOldPos);
                StateManager.Instance.ChangeState(typeof(SelectState).Name);
                return;
            }

            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mOffset = mPickedInfo.PickedPos - mStartPickPos;
            mOffset.y = 0f;
            MoveTo(mOldPos + mOffset);
            PuttingCursor.Instance.Show(true, CursorType.HAND, mPickedInfo.PickedPos);

            if (Input.GetMouseButtonUp(0) || !Input.GetMouseButton(0))
            {
                if (mOffset != Vector3.zero)
                {
                    CommandManager.Instance.Push(new CmdMoveCurveLinePoint(mMovingPoint, mOffset));
                    Selector.Instance.HasDirty = true;
                    if (DeployManager.Instance && DeployManager.Instance.IsDeploying)
                    {
                        EventManager.Instance.FireEvent(null, Dranonor.EventType.DeployObjects,
                            new EventParamsDeployObjects(new List<BaseObject> { mMovingPoint }));
                    }
                }
                StateManager.Instance.ChangeState(typeof(SelectState).Name);
            }
        }
    }
}
