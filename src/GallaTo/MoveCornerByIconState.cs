/*
 * Drags one wall corner through its move icon. OnEnable takes the first selected object as the
 * corner, shows the icon and length labels, and makes the corner and its walls unpickable so the
 * pick ray passes through them. While the left button is held, the corner follows the snapped pick
 * point, rebuilding its walls live and tinting them red when they overlap or intersect. On release
 * the move is either reverted, or committed as one undoable group that also merges with a snapped
 * corner and regenerates rooms. In both cases control then passes to SelectMoveCornerIconState.
 */
using UnityEngine;
using System.Collections.Generic;
using Dranonor;

namespace GallaTo
{
    public class MoveCornerByIconState : MonoBehaviour
    {
        /// <summary>
        /// Corner being dragged; set in InitMoveWallCorner and cleared in OnDisable.
        /// </summary>
        private WallCorner mSelectedCorner;
        private Vector3 mStartMousePoint;

        private PickedInfo mPickedInfo;
        private Vector3 mPickedPos;
        private Vector3 mPickedOrgPos;
        
        private Wall mSelectedWall;
        private Wall mAdsorbWall;
        private WallCorner mAdsorbWallCorner;

        /// <summary>
        /// Corner position when the drag started; every drag offset, the committed offset and the
        /// revert on an invalid drop are measured from it.
        /// </summary>
        private Vector3 mStartMovePos;
        private Vector3 mMoveWallDir = Vector3.zero;
        private Vector3 mPerpendicularWallDir = Vector3.zero;

        /// <summary>
        /// Reset at the start of each frame and set when the corner's walls overlap another wall or
        /// cross each other; read on release to choose between revert and commit.
        /// </summary>
        private bool mCannotMove;
        /// <summary>
        /// Enables the overlap and intersection checks and the red or white wall tint.
        /// </summary>
        private bool mLimitMoveCorner = true;

        private List<Vector3> mCornerPosList_StartMove = new List<Vector3>();
        private List<WallCorner> mMoveCornerList = new List<WallCorner>();
        private List<Wall> mMoveWallList = new List<Wall> ();
        private List<Vector2[]> mMoveWallPathPointsV2List = new List<Vector2[]>();

        protected List<string> mIgnoreAdsorbIDs = new List<string> ();

        void OnEnable()
        {
            // SelectedList[0] is read below, so this state must be entered with the corner as the
            // first selected object.
            Selector.Instance.Snapshot();
            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mPickedPos = mPickedInfo.PickedPos;
            mPickedOrgPos = mPickedInfo.PickedOrgPos;
            Selector.Instance.enabled = true;
            Selector.Instance.EnableRectangle = false;
            var corner = Selector.Instance.SelectedList[0].GetComponent<WallCorner>();
            WallCorner.ShowMoveIcon(true);
            WallCorner.UpdateMoveIconPos(corner);
            InitMoveWallCorner(corner);
            StateUtil.InitRegisterEvent();
            Switch3DPanel.Instance.OnChanged += StateUtil.Change3DDelegateAboutWall;
            StateUtil.ShowWallLengthText(true);
            Wall.EnableAllLengthText = true;
            // Left-button camera input is off so the drag moves the corner instead of the camera;
            // OnDisable restores it.
            OrbitCamera.Instance.enableLBInput = false;
        }

        void OnDisable()
        {
            mSelectedCorner = null;
            mSelectedWall = null;
            PuttingCursor.Instance.Show(false);
            StateUtil.ClearAlign();
            StateUtil.ClearRegisterEvent();
            Switch3DPanel.Instance.OnChanged -= StateUtil.Change3DDelegateAboutWall;
            StateUtil.ShowWallLengthText(false);
            Wall.EnableAllLengthText = false;
            WallCorner.ShowMoveIcon(false);
            Selector.Instance.HasDirty = true;
            if (MiniMenu.Instance != null)
            {
                MiniMenu.Instance.UpdateWallMenuPos();
            }
            OrbitCamera.Instance.enableLBInput = true;
        }

        /// <summary>
        /// Records the start position and makes the corner and each of its walls unpickable, so the
        /// pick ray during the drag hits what lies underneath; release turns picking back on.
        /// </summary>
        private void InitMoveWallCorner(WallCorner corner)
        {
            Selector.Instance.enabled = false;
            mStartMousePoint = Input.mousePosition;
            mSelectedCorner = corner;
            mStartMovePos = mSelectedCorner.Position;
            mMoveWallPathPointsV2List.Clear();
            for (int i = 0; i < mSelectedCorner.Walls.Count; ++i)
            {
                mSelectedCorner.Walls[i].PickEnabled = false;
            }
            mSelectedCorner.PickEnabled = false;
        }

        /// <summary>
        /// Moves the corner and rebuilds in a fixed order: the far corner of each attached wall,
        /// then this corner's walls, then the far corners' walls, and last each attached wall with
        /// its door and window info.
        /// </summary>
        protected void SetCornerPosition(WallCorner corner, Vector3 pos)
        {
            corner.Position = pos;
            
            for (int i = 0; i < corner.Walls.Count; ++i)
            {
                corner.Walls[i].GetAnothorCorner(corner).Build();
            }

            corner.ReBuildAllWalls();

            for (int i = 0; i < corner.Walls.Count; ++i)
            {
                corner.Walls[i].GetAnothorCorner(corner).ReBuildAllWalls();
            }

            for (int i = 0; i < corner.Walls.Count; ++i)
            {
                corner.Walls[i].Build();
                corner.Walls[i].BuildAboutDoorOrWinsInfo();
            }
        }

        /// <summary>
        /// Rebuild used after the committed move: the same far-corner and wall rebuild as
        /// SetCornerPosition, but doors and windows are only repositioned.
        /// </summary>
        protected void BuildCornerRelateInfo(WallCorner corner)
        {
            for (int i = 0; i < corner.Walls.Count; ++i)
            {
                corner.Walls[i].GetAnothorCorner(corner).Build();
            }

            corner.ReBuildAllWalls();

            for (int i = 0; i < corner.Walls.Count; i++)
            {
                corner.Walls[i].RefreshDoorOrWinPos();
            }
        }

        /// <summary>
        /// Runs each frame of the drag in this order: constrain the pick, validate, follow the
        /// mouse, and on release commit or revert.
        /// </summary>
        private void ProcessMoveWallCorner()
        {
            mCannotMove = false;
            // With Shift held and the pick more than 0.01 from the start, the pick is snapped to a
            // fixed angle around the start position.
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                if (mSelectedCorner != null)
                {
                    Vector3 distance = mPickedPos - mStartMovePos;
                    if (distance.magnitude > 0.01f)
                    {
                        mPickedPos = Util.GetFixedAnglePosition(mPickedPos, mStartMovePos);
                    }
                }
            }
            PuttingCursor.Instance.Show(true, CursorType.HAND, mPickedPos);
            Vector3 posTemp = mPickedPos;

            if (mLimitMoveCorner)
            {
                // Invalid if any attached wall overlaps a different wall, or if the attached walls
                // intersect each other; the tint below shows the result live.
                for (int i = 0; i < mSelectedCorner.Walls.Count; ++i)
                {
                    var overlapWall = FloorPlan.current.GetOverlapWall(mSelectedCorner.Walls[i]);
                    if (overlapWall != null && !overlapWall.Equals(mSelectedCorner.Walls[i]))
                    {
                        mCannotMove = true;
                        break;
                    }
                }
                if (!mCannotMove)
                {
                    var interSectedInfo = WallsAlgorithm.CalIntersectedInfo(mSelectedCorner.Walls);
                    if (interSectedInfo.Count > 0)
                    {
                        mCannotMove = true;                        
                    }
                }

                for (int i = 0; i < mSelectedCorner.Walls.Count; ++i)
                {
                    var wall = mSelectedCorner.Walls[i];
                    if (mCannotMove)
                    {
                        wall.SetColor(Color.red);
                    }
                    else
                    {
                        wall.SetColor(Color.white);
                    }
                }
            }

            // A snapped corner takes precedence over the raw pick, so the dragged corner lands
            // exactly on it and can be merged on release.
            if (mAdsorbWallCorner != null)
            {
                posTemp = mAdsorbWallCorner.Position;
            }
            
            if (Input.GetMouseButton((int)MouseButton.LeftMouse))
            {
                // The offset is applied to the start position, not accumulated per frame. A start
                // of (0,0,0) and a target of (0.005,0,0) give 0.005, under the threshold, so the
                // corner stays put.
                Vector3 dis = posTemp - mStartMovePos;
                // 防止误操作
                if (dis.magnitude > 0.01f && mSelectedCorner != null)
                {
                    var disTemp = dis;
                    SetCornerPosition(mSelectedCorner, mStartMovePos + dis);
                    dis = disTemp;
                    WallCorner.UpdateMoveIconPos(mSelectedCorner);
                }
            }

            // Picking is restored first, whichever outcome follows.
            if (Input.GetMouseButtonUp((int)MouseButton.LeftMouse))
            {
                for (int i = 0; i < mSelectedCorner.Walls.Count; ++i)
                {
                    mSelectedCorner.Walls[i].PickEnabled = true;
                }
                mSelectedCorner.PickEnabled = true;
                if (mSelectedCorner != null)
                {
                    // Invalid drop: the corner returns to the start position and the red tint is
                    // removed, with no command recorded.
                    if (mCannotMove)
                    {
                        SetCornerPosition(mSelectedCorner, mStartMovePos);
                        for (int i = 0; i < mSelectedCorner.Walls.Count; ++i)
                        {
                            var wall = mSelectedCorner.Walls[i];
                            wall.SetColor(Color.white);
                        }
                    }
                    else
                    {
                        Selector.Instance.enabled = true;
                        // The live drag already moved the corner, so the command gets the full
                        // offset from the start. The merge, cleanup, room rebuild and door or
                        // window removal all join the same group.
                        CommandManager.Instance.Begin("Move WallCorner");
                        CmdUtil.MoveWallCornerByCmd(mSelectedCorner, mSelectedCorner.Position - mStartMovePos);
                        BuildCornerRelateInfo(mSelectedCorner);
                        List<Vector2[]> movedWallsPathPoints = new List<Vector2[]>();
                        if (mAdsorbWallCorner != null)
                        {
                            CmdUtil.MergeCornerByCmd(mAdsorbWallCorner, mSelectedCorner, ref movedWallsPathPoints);
                        }
                        CmdUtil.CleanWrongData();
                        CmdUtil.GenerateAllRoomsByCmd();
                        for (int i = 0; i < mSelectedCorner.Walls.Count; ++i)
                        {
                            ClearUnFitDoorOrWins(mSelectedCorner.Walls[i]);
                        }
                        CommandManager.Instance.Commit();
                        mStartMovePos = Vector3.zero;
                    }
                }

                // Every release leaves this state, whether the move was kept or reverted.
                StateManager.Instance.ChangeState("SelectMoveCornerIconState");
            }
        }

        /// <summary>
        /// Destroys, through undoable commands, each door or window whose position no longer lies
        /// on the wall. Candidates are collected first and destroyed afterwards, so the wall's list
        /// is not changed while it is being scanned.
        /// </summary>
        private void ClearUnFitDoorOrWins(Wall wall)
        {
            List<DoorOrWindow> doorOrWins = wall.doorOrWinList;
            List<DoorOrWindow> removeDoorOrWins = new List<DoorOrWindow>();
            for (int i = doorOrWins.Count - 1; i > -1; i--)
            {
                if (!wall.IsPointOnWall(doorOrWins[i].Position))
                {
                    removeDoorOrWins.Add(doorOrWins[i]);
                }
            }
            for (int i = 0; i < removeDoorOrWins.Count; ++i)
            {
                CommandManager.Instance.Execute(new CmdDestroyDoorOrWin(removeDoorOrWins[i]));
            }
        }

        /// <summary>
        /// Wall length labels are repositioned every frame, even while the pointer is over the GUI.
        /// </summary>
        void Update()
        {
            StateUtil.UpdateWallsTextPos();
            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mPickedPos = mPickedInfo.PickedPos;
            mPickedOrgPos = mPickedInfo.PickedOrgPos;
            mAdsorbWall = StateUtil.GetAdsorbWall(mPickedPos);
            mAdsorbWallCorner = StateUtil.GetAdsorbWallCorner(mPickedPos) as WallCorner;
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
                StateUtil.ResetAdsorbWallCorner();
            }
        }

        private void UpdateCursor()
        {
            if (mAdsorbWallCorner != null || mAdsorbWall != null)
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
            if (Selector.Instance.drawRectangle)
            {
                mSelectedWall = null;
            }
            UpdateCursor();
            // Alignment may adjust mPickedPos before ProcessMoveWallCorner reads it, so the guides
            // affect where the corner lands.
            StateUtil.UpdateAlign(ref mPickedPos);
            ProcessMoveWallCorner();

        }
    }
}
