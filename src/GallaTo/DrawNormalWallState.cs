using UnityEngine;
using System.Collections.Generic;
using Dranonor;

namespace GallaTo
{
    /// <summary>
    /// Drawing walls one after another. The first click starts a wall whose end follows the
    /// cursor; each later click fixes that end and starts the next wall from it. Ends snap to
    /// corners, onto walls and into line with corners; a wall ending on an existing corner is
    /// joined to it and ends the run. A right click or Escape ends the run (the last, unfixed wall
    /// is dropped), and rooms are generated from the walls drawn, all in one undoable command
    /// group. Without a run in progress, the cancel gesture returns to SelectState. A "true"
    /// parameter starts the first wall at once.
    /// </summary>
    public class DrawNormalWallState : MonoBehaviour
    {
        /// <summary>
        /// A wall shorter than this is not fixed by a click.
        /// </summary>
        private const float MinWallLength = 0.1f;

        protected bool mCreateing;
        protected Wall mCreatingWall;
        protected List<Wall> mDrawnWalls = new List<Wall>();

        private PickedInfo mPickedInfo;
        private Vector3 mPickedPos;
        private Vector3 mPickedOrgPos;
        private Wall mAdsorbWall;
        private WallCorner mAdsorbWallCorner;
        private bool mCreateOnEnter = false;
        private bool isReturnLastSelectState = false;
        private Vector3 mEndStartPos;

        void OnEnable()
        {
            Wall.EnableAllLengthText = true;
            isReturnLastSelectState = false;
            mCreateOnEnter = false;
            object param = StateManager.Instance.Param;
            if (param != null)
            {
                mCreateOnEnter = bool.Parse(param.ToString());
            }

            Selector.Instance.ClearSelection();
            Selector.Instance.enabled = false;
            StateUtil.InitRegisterEvent();
            PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.StartClickMesg));
            Switch3DPanel.Instance.OnChanged += StateUtil.Change3DDelegateAboutWall;
            StateUtil.InitDistanceToCorner();
            OrbitCamera.Instance.enableLBInput = false;
            GenerateRoomManager.Instance.Clear();
            GenerateRoomManager.Instance.RecordWhenDrawing = true;
        }

        void OnDisable()
        {
            if (!isReturnLastSelectState)
            {
                PuttingCursor.Instance.Show(false);
            }
            Wall.EnableAllLengthText = false;
            FinishRun();
            StateUtil.ClearRegisterEvent();
            Selector.Instance.enabled = true;
            StateUtil.ResetAdsorbWall();
            StateUtil.ResetAdsorbWallCorner();
            StateUtil.ClearAlign();
            PromptPanel.Instance.HidePanel();
            Switch3DPanel.Instance.OnChanged -= StateUtil.Change3DDelegateAboutWall;
            StateUtil.ShowWallLengthText(false);
            StateUtil.ClearDistanceToCorner();
            OrbitCamera.Instance.enableLBInput = true;
            PuttingCursor.Instance.Show(false);
            GenerateRoomManager.Instance.Clear();
            GenerateRoomManager.Instance.RecordWhenDrawing = false;
        }

        void Update()
        {
            StateUtil.UpdateWallsTextPos();
            if (mCreatingWall != null)
            {
                mCreatingWall.UpdateLenTextContent();
            }
            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mPickedPos = mPickedInfo.PickedPos;
            mPickedOrgPos = mPickedInfo.PickedOrgPos;
            mAdsorbWall = StateUtil.GetAdsorbWall(mPickedPos);
            mAdsorbWallCorner = StateUtil.GetAdsorbWallCorner(mPickedPos) as WallCorner;

            if (mAdsorbWall != null && mAdsorbWallCorner == null)
            {
                StateUtil.ShowDistanceToCorner(true);
                StateUtil.UpdateDistanceToCorner(mPickedPos, mAdsorbWall);
            }
            else
            {
                StateUtil.ShowDistanceToCorner(false);
            }

            if (!GUIManager.Instance.IsMouseOverAny())
            {
                _Update();
            }
            else
            {
                StateUtil.ClearAlign();
                PuttingCursor.Instance.Show(false);
                StateUtil.ResetAdsorbWall();
                StateUtil.ResetAdsorbWallCorner();
            }
        }

        private void UpdateCursor()
        {
            if (mAdsorbWallCorner != null)
            {
                PuttingCursor.Instance.Show(true, CursorType.MAGNET, mPickedOrgPos);
            }
            else if (mAdsorbWall != null)
            {
                PuttingCursor.Instance.Show(true, CursorType.INSERT, mPickedOrgPos);
            }
            else
            {
                PuttingCursor.Instance.Show(true, CursorType.PEN, mPickedOrgPos);
            }
        }

        /// <summary>
        /// The point the wall end goes to: a snapped corner, the projection onto a snapped wall,
        /// or the point aligned with corners.
        /// </summary>
        private void SnapPickedPos()
        {
            if (mAdsorbWallCorner != null)
            {
                mPickedPos = mAdsorbWallCorner.Position;
            }
            else if (mAdsorbWall != null)
            {
                mPickedPos = mAdsorbWall.ProjectWithOutLimit(mPickedPos);
                StateUtil.ClearAlign();
            }
            else
            {
                StateUtil.UpdateAlign(ref mPickedPos);
            }
        }

        protected void _Update()
        {
            if (!mCreateing && StateUtil.CheckReturnSelectState())
            {
                isReturnLastSelectState = true;
                return;
            }

            StateUtil.ProcessAdsorbWallCorner(mAdsorbWallCorner, FloorPlan.current);
            if (mAdsorbWallCorner == null)
            {
                StateUtil.ProcessAdsorbWall(mAdsorbWall, FloorPlan.current);
            }
            SnapPickedPos();
            UpdateCursor();

            if (Input.GetMouseButtonDown(0) || mCreateOnEnter)
            {
                mCreateOnEnter = false;
                if (!mCreateing)
                {
                    StartRun();
                }
                else
                {
                    FixCurrentWall();
                }
            }

            if (mCreateing && StateUtil.ShouldCancel() && (Input.GetMouseButtonUp(1) || Input.GetKeyUp(KeyCode.Escape)))
            {
                FinishRun();
                return;
            }

            if (mCreateing && mCreatingWall != null)
            {
                WallCorner end = mCreatingWall.EndCorner as WallCorner;
                end.Position = mPickedPos;
                end.Build();
                end.ReBuildAllWalls();
            }
        }

        private void StartRun()
        {
            PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.StartClickMesg));
            CommandManager.Instance.Begin("Create Wall");
            mDrawnWalls.Clear();
            if (mAdsorbWallCorner != null)
            {
                // Starting on a corner shares it.
                mCreatingWall = CmdUtil.CreateWallByCmd(mAdsorbWallCorner, mAdsorbWallCorner.Position, false);
            }
            else
            {
                mCreatingWall = CmdUtil.CreateWallByCmd(mPickedPos, mPickedPos, false);
            }
            if (mCreatingWall == null)
            {
                CommandManager.Instance.CancelCommit();
                return;
            }
            BeginFollowing();
            mCreateing = true;
        }

        /// <summary>
        /// The new wall and its free end stay out of picking and saving until fixed.
        /// </summary>
        private void BeginFollowing()
        {
            WallCorner end = mCreatingWall.EndCorner as WallCorner;
            mEndStartPos = end.Position;
            end.PickEnabled = false;
            end.DoNotSave = true;
            mCreatingWall.PickEnabled = false;
            mCreatingWall.DoNotSave = true;
        }

        private void FixCurrentWall()
        {
            if (mCreatingWall == null || mCreatingWall.Length < MinWallLength)
            {
                return;
            }
            WallCorner start = mCreatingWall.StartCorner as WallCorner;
            WallCorner end = mCreatingWall.EndCorner as WallCorner;
            end.PickEnabled = true;
            end.DoNotSave = false;
            mCreatingWall.PickEnabled = true;
            mCreatingWall.DoNotSave = false;
            // The end was moved by hand while following the cursor; the move joins the group.
            CmdUtil.MoveWallCornerByCmd(end, end.Position - mEndStartPos);
            mCreatingWall.Build();
            mDrawnWalls.Add(mCreatingWall);

            if (mAdsorbWallCorner != null && mAdsorbWallCorner != end && mAdsorbWallCorner != start)
            {
                // Ending on an existing corner joins the two and ends the run.
                List<Vector2[]> delWallSegs = new List<Vector2[]>();
                CmdUtil.MergeCornerByCmd(end, mAdsorbWallCorner, ref delWallSegs);
                mCreatingWall = null;
                FinishRun();
                return;
            }

            mCreatingWall = CmdUtil.CreateWallByCmd(end, end.Position, false);
            if (mCreatingWall == null)
            {
                FinishRun();
                return;
            }
            BeginFollowing();
        }

        /// <summary>
        /// Drops the wall still following the cursor. With walls drawn, rooms are generated and
        /// the group committed; otherwise the group is cancelled.
        /// </summary>
        private void FinishRun()
        {
            if (!mCreateing)
            {
                return;
            }
            if (mCreatingWall != null)
            {
                mCreatingWall.PickEnabled = true;
                CmdUtil.DestroyWallByCmd(mCreatingWall);
                mCreatingWall = null;
            }
            if (mDrawnWalls.Count > 0)
            {
                CmdUtil.GenerateAllRoomsByCmd(mDrawnWalls);
                GenerateRoomManager.Instance.Clear();
                CommandManager.Instance.Commit();
            }
            else
            {
                CommandManager.Instance.CancelCommit();
            }
            mDrawnWalls.Clear();
            mCreateing = false;
            StateUtil.ClearAlign();
        }
    }
}
