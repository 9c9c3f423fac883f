/*
 * Drags the first selected Loft with the pointer while this component is enabled. OnEnable
 * snapshots the selection, records the first floor-plan pick point and the loft's position, and
 * turns off the orbit camera's left-button input. Update re-picks every frame and moves the loft
 * unless the mouse is over UI. Releasing the left button pushes one CmdMoveRoute and switches to
 * SelectState.
 */
using Dranonor;
using UnityEngine;

namespace GallaTo
{
    public class MoveRouteState : MonoBehaviour
    {
        PickedInfo mPickedInfo;
        private Vector3 mPickedPos = Vector3.zero, mPickedOrgPos = Vector3.zero;

        private Vector3 mRouteOldPos = Vector3.zero;

        /// <summary>
        /// Read from SelectedList[0] in OnEnable, so the first selected object must carry a Loft
        /// before this state is enabled.
        /// </summary>
        Loft mMovingRoute = null;

        Vector3 mStartMovePos = Vector3.zero;
        /// <summary>
        /// Pointer travel since OnEnable: a start pick of (1,0,2) and a current pick of (4,0,2)
        /// give (3,0,0). This is added to the starting position, not the current one, so frames
        /// never accumulate.
        /// </summary>
        Vector3 mMoveOffset = Vector3.zero;

        void OnEnable()
        {
            Selector.Instance.Snapshot();
            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mPickedPos = mPickedInfo.PickedPos;
            mPickedOrgPos = mPickedInfo.PickedOrgPos;
            mStartMovePos = mPickedPos;

            var loft = Selector.Instance.SelectedList[0].GetComponent<Loft>();
            mMovingRoute = loft;
            mRouteOldPos = mMovingRoute.transform.position;

            StateUtil.InitRegisterEvent();

            // Disabled so the same left-button drag moves the loft instead of orbiting; OnDisable
            // turns it back on.
            OrbitCamera.Instance.enableLBInput = false;
        }

        void OnDisable()
        {
            PuttingCursor.Instance.Show(false);
            StateUtil.ClearRegisterEvent();
            OrbitCamera.Instance.enableLBInput = true;
        }
        // Update is called once per frame
        void Update()
        {
            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mPickedPos = mPickedInfo.PickedPos;
            mPickedOrgPos = mPickedInfo.PickedOrgPos;

            bool mouseOverUI = GUIManager.Instance.IsMouseOverAny();
            if (!mouseOverUI)
            {
                _Update();
            }
            else
            {
                PuttingCursor.Instance.Show(false);
            }
        }

        void UpdateCursor()
        {
            if (mMovingRoute != null)
            {
                PuttingCursor.Instance.Show(true, CursorType.HAND, mPickedPos);
            }
            else
            {
                PuttingCursor.Instance.Show(false);
            }
        }

        protected void _Update()
        {
            UpdateCursor();

            mMoveOffset = mPickedPos - mStartMovePos;
            mMovingRoute.transform.position = mRouteOldPos + mMoveOffset;

            if (Input.GetMouseButtonUp(0))
            {
                // The transform was already moved frame by frame, so the command carries only the
                // total offset as one undoable step.
                CommandManager.Instance.Push(new CmdMoveRoute(mMovingRoute, mMoveOffset));
                StateManager.Instance.ChangeState(typeof(SelectState).Name);

                //更新选中物体的设置属性面板
                MiniMenu.Instance.UpdateWorldPos();
            }
        }
    }
}
