/*
 * Drags the first selected Text3D with the pointer while this component is enabled, in the same
 * way as the route mover. It reads and writes position through GetPosition and SetPosition rather
 * than the transform. On enable it also records the toolbox's last selected button. Releasing the
 * left button pushes a CmdMove3DText keyed by the text's ID and calls the toolbox's pre-select
 * button change.
 */
using Dranonor;
using UnityEngine;

namespace GallaTo
{
    public class MoveText3DState : MonoBehaviour
    {
        PickedInfo mPickedInfo;
        private Vector3 mPickedPos = Vector3.zero, mPickedOrgPos = Vector3.zero;

        /// <summary>
        /// Holds the Text3D's position from GetPosition at enable time. Each frame's offset is
        /// added to this fixed base.
        /// </summary>
        private Vector3 mRouteOldPos = Vector3.zero;

        Text3D mMovingText = null;

        Vector3 mStartMovePos = Vector3.zero;
        Vector3 mMoveOffset = Vector3.zero;

        void OnEnable()
        {
            Selector.Instance.Snapshot();
            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mPickedPos = mPickedInfo.PickedPos;
            mPickedOrgPos = mPickedInfo.PickedOrgPos;
            mStartMovePos = mPickedPos;

            // Assumes the selection's first item has a Text3D component; the moves below use
            // mMovingText without a null check.
            var text = Selector.Instance.SelectedList[0].GetComponent<Text3D>();
            mMovingText = text;
            mRouteOldPos = mMovingText.GetPosition();

            StateUtil.InitRegisterEvent();

            OrbitCamera.Instance.enableLBInput = false;
            // Paired with ChangePreSelectButtonState, which runs after the move is pushed on
            // release.
            ToolBoxPanel.Instance.RecordLastSelectButtonState();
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
            if (mMovingText != null)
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
            // For example, a start pick of (0,0,0) and a current pick of (2,0,-1) place the text
            // at its enable-time position plus (2,0,-1).
            mMovingText.SetPosition(mRouteOldPos + mMoveOffset);

            if (Input.GetMouseButtonUp(0))
            {
                // The command stores the text's ID rather than the component reference, together
                // with the total drag offset.
                CommandManager.Instance.Push(new CmdMove3DText(mMovingText.ID, mMoveOffset));
                ToolBoxPanel.Instance.ChangePreSelectButtonState();
            }
        }
    }
}
