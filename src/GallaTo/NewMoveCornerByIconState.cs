/*
 * Drags one wall corner with its move icon and commits or rejects the move on release. OnEnable
 * takes the corner from the first Selector entry, records its start position and attached walls,
 * and makes them unpickable. Update refreshes the pick point and the adsorb wall and corner each
 * frame. Then, when the mouse is not over the GUI, it runs alignment and `ProcessMoveWallCorner`.
 * While the button is held the corner follows the point. Shift locks the angle and an adsorb
 * corner overrides the point. On release the move is either undone, when overlap or intersection
 * was found, or committed as one command group. The code then switches to
 * SelectMoveCornerIconState.
 */
using UnityEngine;
using System.Collections.Generic;
using Dranonor;
namespace GallaTo
{
    public class NewMoveCornerByIconState : MonoBehaviour
    {
        /// <summary>
        /// Corner being dragged, taken from the first Selector entry on enable.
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
        /// Corner position when the drag began. It is restored on rejection, and the committed
        /// offset is measured from it.
        /// </summary>
        private Vector3 mStartMovePos;
        private List<Vector3> mCornerPosList_StartMove = new List<Vector3>();
        private List<WallCorner> mMoveCornerList = new List<WallCorner>();
        /// <summary>
        /// Walls attached to the corner at drag start. Their select cubes are shown on enable and
        /// hidden on disable.
        /// </summary>
        private List<Wall> mMoveWallList = new List<Wall>();
        private List<Vector2[]> mMoveWallPathPointsV2List = new List<Vector2[]>();
        protected List<string> mIgnoreAdsorbIDs = new List<string>();

        //========================
        private bool mCannotMove = false;
        /// <summary>
        /// While true, each frame checks overlap and intersection for the corner's walls and colors
        /// them.
        /// </summary>
        private bool mLimitMoveCorner = true;
        private Vector3 mMoveWallDir = Vector3.zero;
        private Vector3 mPerpendicularWallDir = Vector3.zero;
        //========================

        void OnEnable()
        {
            Selector.Instance.Snapshot();

            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mPickedPos = mPickedInfo.PickedPos;
            mPickedOrgPos = mPickedInfo.PickedOrgPos;

            Selector.Instance.enabled = true;
            Selector.Instance.EnableRectangle = false;

            // Precondition: the first selected object must carry a WallCorner; it becomes the
            // dragged corner.
            WallCorner Corner = Selector.Instance.SelectedList[0].GetComponent<WallCorner>();
            WallCorner.ShowMoveIcon(true);
            WallCorner.UpdateMoveIconPos(Corner);
            // iTween scales the icon to 1.5 times its original scale over 0.2 seconds.
            iTween.ScaleTo(WallCorner.MoveIconObj, 1.5f * WallCorner.OrgScale, 0.2f);
            // `InitMoveWallCorner` disables the Selector again, so the net effect of this method
            // is a disabled Selector with rectangle selection off.
            InitMoveWallCorner(Corner);
            StateUtil.InitRegisterEvent();
            // The handler added here is removed in OnDisable, so each enable/disable pair leaves
            // the event as it was.
            Switch3DPanel.Instance.OnChanged += StateUtil.Change3DDelegateAboutWall;
            StateUtil.ShowWallLengthText(true);
            Wall.EnableAllLengthText = true;
            ShowMoveWallSelectCube(true);
            // Left-button input to the orbit camera is turned off during the drag and restored in
            // OnDisable.
            OrbitCamera.Instance.enableLBInput = false;
        }


        void OnDisable()
        {
            // Must run before `mMoveWallList.Clear()`, or the cubes of those walls would stay
            // shown.
            ShowMoveWallSelectCube(false);
            mMoveWallList.Clear();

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
            Selector.Instance.EnableRectangle = true;
        }



        private void InitMoveWallCorner(WallCorner corner)
        {
            Selector.Instance.enabled = false;
            mStartMousePoint = Input.mousePosition;

            mSelectedCorner = corner;
            mStartMovePos = mSelectedCorner.Position;

            mMoveWallPathPointsV2List.Clear();
            // Attached walls and the corner are made unpickable, so the pick point during the drag
            // falls on other geometry. They are re-enabled on release.
            for (int i = 0; i < mSelectedCorner.Walls.Count; i++)
            {
                mSelectedCorner.Walls[i].PickEnabled = false;
                mMoveWallList.Add(mSelectedCorner.Walls[i]);
            }
            mSelectedCorner.PickEnabled = false;
        }


        //修改墙体顶点相关数据
        protected void SetCornerPosition(WallCorner corner, Vector3 pos)
        {
            // Only moves the corner and refreshes each attached wall's select cube and length
            // text. Full rebuilding happens on commit in `BuildCornerRelateInfo`.
            corner.Position = pos;
            for (int i = 0; i < corner.Walls.Count; i++)
            {
                corner.Walls[i].CalSelectCubeInfo();
                corner.Walls[i].UpdateLenTextContent();
            }
        }

        //创建墙体顶点相关数据
        protected void BuildCornerRelateInfo(WallCorner corner)
        {
            // Order: each wall's far corner is built, then all walls are rebuilt, then door and
            // window positions are refreshed on the rebuilt walls.
            for (int i = 0; i < corner.Walls.Count; i++)
            {
                corner.Walls[i].GetAnothorCorner(corner).Build();
            }
            corner.ReBuildAllWalls();

            for (int i = 0; i < corner.Walls.Count; i++)
            {
                corner.Walls[i].RefreshDoorOrWinPos();
            }
        }

        private void ProcessMoveWallCorner()
        {
            mCannotMove = false;
            // Shift snaps to a fixed angle around the start position only after moving more than
            // 0.01. A point 0.005 from the start is left as is.
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                if (mSelectedCorner != null)
                {
                    var d = mPickedPos - mStartMovePos;
                    if (d.magnitude > 0.01f)
                    {
                        mPickedPos = Util.GetFixedAnglePosition(mPickedPos, mStartMovePos);
                    }
                }
            }

            PuttingCursor.Instance.Show(true, CursorType.HAND, mPickedPos);

            Vector3 selectedPos = mPickedPos;

            //计算墙体是否被重叠相交
            if (mLimitMoveCorner)
            {
                // Any attached wall that overlaps some other wall blocks the move; the scan stops
                // at the first hit.
                for (int i = 0; i < mSelectedCorner.Walls.Count; i++)
                {
                    Wall overlapWall = FloorPlan.current.GetOverlapWall(mSelectedCorner.Walls[i]);
                    if (overlapWall != null && !overlapWall.Equals(mSelectedCorner.Walls[i]))
                    {
                        mCannotMove = true;
                        break;
                    }
                }

                //相交
                if (!mCannotMove)
                {
                    // Checked only when no overlap was found; any intersection among the corner's
                    // walls also blocks the move.
                    var wallIntersectInfo = WallsAlgorithm.CalIntersectedInfo(mSelectedCorner.Walls);
                    if (wallIntersectInfo.Count > 0)
                        mCannotMove = true;
                }

                //颜色显示
                for (int i = 0; i < mSelectedCorner.Walls.Count; i++)
                {
                    // Red while blocked and white otherwise, so the result shows before release.
                    Wall wall = mSelectedCorner.Walls[i];
                    if (mCannotMove)
                        wall.SetSelectCubeColor(Color.red);
                    else
                        wall.SetSelectCubeColor(Color.white);
                }
            }

            //计算吸附的墙体
            if (mAdsorbWallCorner != null)
            {
                // An adsorb corner replaces the picked point, including any Shift or align
                // adjustment.
                selectedPos = mAdsorbWallCorner.Position;
            }

            // While held, the corner is set to `selectedPos` when that is more than 0.01 from the
            // start. With a start of (2,0,3) and `selectedPos` of (2.5,0,3), the corner moves to
            // (2.5,0,3). Returning within 0.01 of the start leaves it where it last was.
            if (Input.GetMouseButton(0))
            {
                var dir = selectedPos - mStartMovePos;               
                if (dir.magnitude > 0.01f && mSelectedCorner != null)
                {
                    var tempDir = dir;
                    SetCornerPosition(mSelectedCorner, mStartMovePos + dir);
                    dir = tempDir;
                    WallCorner.UpdateMoveIconPos(mSelectedCorner);
                }
            }

            // On release, picking is restored on the walls and the corner before either outcome.
            if (Input.GetMouseButtonUp(0))
            {
                //恢复
                for (int i = 0; i < mSelectedCorner.Walls.Count; i++)
                {
                    mSelectedCorner.Walls[i].PickEnabled = true;
                }
                mSelectedCorner.PickEnabled = true;


                if (mSelectedCorner != null)
                {
                    if (mCannotMove)
                    {
                        // A rejected drag puts the corner back at the start and whitens the cubes;
                        // no command is recorded.
                        SetCornerPosition(mSelectedCorner, mStartMovePos);

                        for (int i = 0; i < mSelectedCorner.Walls.Count; i++)
                        {
                            Wall wall = mSelectedCorner.Walls[i];
                            wall.SetSelectCubeColor(Color.white);
                        }
                    }
                    else
                    {
                        Selector.Instance.enabled = true;
                        // Everything up to `Commit` forms one "Move WallCorner" command: the move,
                        // rebuild, optional merge, cleanup, room regeneration and door and window
                        // removal.
                        CommandManager.Instance.Begin("Move WallCorner");
                        // The offset is current minus start. For a start of (1,0,1) and a corner
                        // at (3,0,1), the offset is (2,0,0).
                        CmdUtil.MoveWallCornerByCmd(mSelectedCorner, mSelectedCorner.Position - mStartMovePos);
                        BuildCornerRelateInfo(mSelectedCorner);
                        List<Vector2[]> v2List = new List<Vector2[]>();
                        if (mAdsorbWallCorner != null)
                        {
                            // Releasing over an adsorb corner merges the dragged corner with it.
                            CmdUtil.MergeCornerByCmd(mAdsorbWallCorner, mSelectedCorner, ref v2List);
                        }
                        CmdUtil.CleanWrongData();
                        CmdUtil.GenerateAllRoomsByCmd();
                        for (int i = 0; i < mSelectedCorner.Walls.Count; i++)
                        {
                            ClearUnFitDoorOrWins(mSelectedCorner.Walls[i]);
                        }

                        CommandManager.Instance.Commit();
                        mStartMovePos = Vector3.zero;
                    }
                }
                //恢复
                StateManager.Instance.ChangeState("SelectMoveCornerIconState");
                return;
            }


        }


        private void ShowMoveWallSelectCube(bool flag)
        {
            for (int i = 0; i < mMoveWallList.Count; i++)
            {
                if (mSelectedWall == mMoveWallList[i]) continue;
                mMoveWallList[i].ShowSelectCube(flag);
            }
        }

        //清除不需要保留的DoorOrWindow
        private void ClearUnFitDoorOrWins(Wall wall)
        {
            List<DoorOrWindow> doorOrWinList = wall.doorOrWinList;
            List<DoorOrWindow> toBeRemovedList = new List<DoorOrWindow>();
            // Doors and windows to remove are collected first, so the wall's list is not changed
            // during the scan. Each removal is then run as a command inside the open group.
            for (int i = doorOrWinList.Count - 1; i > -1; i--)
            {
                // A door or window whose position no longer lies on the moved wall is removed.
                if (!wall.IsPointOnWall(doorOrWinList[i].Position))
                {
                    toBeRemovedList.Add(doorOrWinList[i]);
                }
            }
            for (int i = 0; i < toBeRemovedList.Count; i++)
            {
                CommandManager.Instance.Execute(new CmdDestroyDoorOrWin(toBeRemovedList[i]));
            }
        }

        void Update()
        {
            StateUtil.UpdateWallsTextPos();

            // Pick info is refreshed before the adsorb lookups, which use the new pick position.
            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mPickedPos = mPickedInfo.PickedPos;
            mPickedOrgPos = mPickedInfo.PickedOrgPos;

            // 墙体
            mAdsorbWall = StateUtil.GetAdsorbWall(mPickedPos);
            // If the returned object is not a WallCorner, the `as` cast gives null and no corner
            // adsorb applies.
            mAdsorbWallCorner = StateUtil.GetAdsorbWallCorner(mPickedPos) as WallCorner;

            bool mouseOverGUIFlag = GUIManager.Instance.IsMouseOverAny();
            if (!mouseOverGUIFlag)
            {
                _Update();
            }
            else
            {
                // Over the GUI, alignment, cursor and adsorb state are reset and no drag step runs
                // this frame.
                StateUtil.ClearAlign();
                PuttingCursor.Instance.Show(false);
                StateUtil.ResetAdsorbWall();
                StateUtil.ResetAdsorbWallCorner();
            }
        }

        private void UpdateCursor()
        {
            // The hand cursor shows only while an adsorb wall or corner exists.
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
                // While the Selector is drawing a rectangle, `mSelectedWall` is cleared.
                mSelectedWall = null;
            }

            UpdateCursor();
            //对齐
            StateUtil.UpdateAlign(ref mPickedPos);

            //移动墙角
            ProcessMoveWallCorner();
        }
    }
}
