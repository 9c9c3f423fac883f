using Dranonor;
using UnityEngine;

namespace GallaTo
{
    /// <summary>
    /// Drags the selected route point (LoftPoint) with the mouse over the current floor, rebuilding
    /// its route as it goes. A floor of the building that the point moves into is shown for
    /// reference. Releasing records the move as an undoable command and returns to SelectState.
    /// </summary>
    public class MoveRoutePointState : DrawByAcrossFloorPlanBaseState
    {
        private PickedInfo mPickedInfo;
        private Vector3 mPickedPos = Vector3.zero;
        private Vector3 mStartMovePos = Vector3.zero;
        private Vector3 mPointOldPos = Vector3.zero;
        private Vector3 mMoveOffset = Vector3.zero;
        private LoftPoint mMovingPoint;

        void OnEnable()
        {
            Selector.Instance.Snapshot();
            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mPickedPos = mPickedInfo.PickedPos;
            // Offsets are measured from the press, not frame to frame.
            mStartMovePos = mPickedPos;
            mMoveOffset = Vector3.zero;

            mMovingPoint = null;
            if (Selector.Instance.SelectedList.Count > 0)
            {
                mMovingPoint = Selector.Instance.SelectedList[0] as LoftPoint;
            }
            if (mMovingPoint == null)
            {
                StateManager.Instance.ChangeState(typeof(SelectState).Name);
                return;
            }
            mPointOldPos = mMovingPoint.GetPosition();
            editPlan = FloorPlan.current as FloorPlan;

            StateUtil.InitRegisterEvent();
            // The left-button drag moves the point instead of orbiting; OnDisable restores it.
            OrbitCamera.Instance.enableLBInput = false;
        }

        void OnDisable()
        {
            PuttingCursor.Instance.Show(false);
            if (mMovingPoint != null)
            {
                StateUtil.ClearRegisterEvent();
                ClearPointInWhichPlanUpdate();
            }
            mMovingPoint = null;
            OrbitCamera.Instance.enableLBInput = true;
        }

        void Update()
        {
            if (mMovingPoint == null)
            {
                return;
            }
            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mPickedPos = mPickedInfo.PickedPos;

            if (GUIManager.Instance.IsMouseOverAny())
            {
                PuttingCursor.Instance.Show(false);
                return;
            }
            PuttingCursor.Instance.Show(true, CursorType.HAND, mPickedPos);

            // The height of the point is kept; only its place on the floor follows the mouse.
            mMoveOffset = mPickedPos - mStartMovePos;
            mMoveOffset.y = 0f;
            mMovingPoint.SetPosition(mPointOldPos + mMoveOffset);
            Loft loft = mMovingPoint.ParentObject as Loft;
            if (loft != null)
            {
                loft.Build();
            }
            CheckPointInWhichPlanUpdate(mMovingPoint.GetPosition());

            if (Input.GetMouseButtonUp(0))
            {
                if (mMoveOffset != Vector3.zero)
                {
                    CommandManager.Instance.Push(new CmdMoveLoftPoint(mMovingPoint, mMoveOffset));
                }
                StateManager.Instance.ChangeState(typeof(SelectState).Name);
                if (MiniMenu.Instance != null)
                {
                    MiniMenu.Instance.UpdateWorldPos();
                }
            }
        }
    }
}
