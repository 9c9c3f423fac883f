/*
 * Runs the corner-insertion tool. While the mouse is over a wall but not near an existing corner,
 * a left press splits that wall at the projected point and rebuilds rooms in one undoable group.
 * OnEnable disables the Selector and starts the distance-to-corner readout that Update refreshes
 * each frame; OnDisable tears both down. Escape or StateUtil's return check hands control back to
 * the select state.
 */
using UnityEngine;
using Dranonor;
using System.Collections.Generic;

namespace GallaTo
{
    public class InsertCornerState : MonoBehaviour
    {

        private PickedInfo mPickedInfo;
        private Vector3 mPickedPos;
        private Vector3 mPickedOrgPos;

        private Wall mAdsorbWall;
        private WallCorner mAdsorbWallCorner;
        private Vector3 mMouseDownPos = Vector3.zero;

        void OnEnable()
        {
            Selector.Instance.enabled = false;
            PromptPanel.Instance.ShowInfo(Language.Get(PromptPanelMesg.InsertCornerMesg));
            StateUtil.InitRegisterEvent();
            StateUtil.InitDistanceToCorner();
        }

        void OnDisable()
        {
            Selector.Instance.enabled = true;

            StateUtil.ClearRegisterEvent();
            PromptPanel.Instance.HidePanel();
            StateUtil.ClearAlign();
            StateUtil.ClearDistanceToCorner();
            Selector.Instance.ClearSelection();
        }

        void Update()
        {
            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mPickedPos = mPickedInfo.PickedPos;
            mPickedOrgPos = mPickedInfo.PickedOrgPos;
            mAdsorbWall = StateUtil.GetAdsorbWall(mPickedPos);
            mAdsorbWallCorner = StateUtil.GetAdsorbWallCorner(mPickedPos) as WallCorner;
            // The distance readout follows the snapped wall and is hidden when no wall is near.
            if (mAdsorbWall != null)
            {
                StateUtil.ShowDistanceToCorner(true);
                StateUtil.UpdateDistanceToCorner(mPickedPos, mAdsorbWall);
            }
            else
            {
                StateUtil.ShowDistanceToCorner(false);
            }

            // Over the GUI, guides, cursor and wall highlight are cleared and no click is
            // processed.
            bool over = GUIManager.Instance.IsMouseOverAny();
            if (!over)
            {
                _Update();
            }
            else
            {
                StateUtil.ClearAlign();
                PuttingCursor.Instance.Show(false);
                StateUtil.ResetAdsorbWall();
            }
        }

        private void UpdateCursor()
        {
            if (mAdsorbWall != null && mAdsorbWallCorner==null)
            {
                PuttingCursor.Instance.Show(true, CursorType.INSERT, mPickedOrgPos);
            }
            else
            {
                PuttingCursor.Instance.Show(false);
            }
        }

        /// <summary>
        /// The return check runs first, so leaving the state drops the wall highlight and cursor
        /// before any split can happen.
        /// </summary>
        protected void _Update()
        {
            if (StateUtil.CheckReturnSelectState())
            {
                if (mAdsorbWall != null)
                {
                    mAdsorbWall.OnDeselect();
                }
                PuttingCursor.Instance.Show(false);
                return;
            }

            // Near an existing corner the wall is neither highlighted nor split, so no new corner
            // is placed on top of an old one.
            if (mAdsorbWallCorner == null)
            {
                StateUtil.ProcessAdsorbWall(mAdsorbWall, FloorPlan.current);
            }
            UpdateCursor();
            if (mAdsorbWallCorner == null)
            {
                ProcessInsertCorner();
            }

            if (Input.GetMouseButtonDown((int)MouseButton.RightMouse))
            {
                mMouseDownPos = Input.mousePosition;
            }

            // Escape unhighlights the wall and hides the cursor before switching to the select
            // state.
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                if (mAdsorbWall != null)
                {
                    mAdsorbWall.OnDeselect();
                }
                PuttingCursor.Instance.Show(false);
                StateManager.Instance.ChangeState(typeof(SelectState).Name);
            }
        }

        /// <summary>
        /// The split happens on the press, not the release, and only when a wall is snapped and no
        /// corner is.
        /// </summary>
        private void ProcessInsertCorner()
        {
            if (Input.GetMouseButtonDown((int)MouseButton.LeftMouse))
            {
                if (mAdsorbWall != null && mAdsorbWallCorner == null)
                {
                    // Projecting onto the wall places the new corner exactly on its line instead
                    // of at the raw pick point.
                    mPickedPos = mAdsorbWall.Project(mPickedPos); 
                    CommandManager.Instance.Begin("Add Wall Corner");
                    List<Vector2[]> movedWallsPathPoints = new List<Vector2[]>();
                    movedWallsPathPoints.Add(mAdsorbWall.PathPointsV2);
                    CmdSplitWall cmdSplitWall = new CmdSplitWall(mAdsorbWall, mPickedPos);
                    CommandManager.Instance.Execute(cmdSplitWall);
                    // Rooms are regenerated inside the same group, so one undo restores both the
                    // wall and the rooms.
                    CmdUtil.GenerateAllRoomsByCmd();
                    CommandManager.Instance.Commit();
                }
            }

        }

    }
}
