/*
 * Handles two-click drawing of an axis-aligned rectangle of four walls. The first click opens a
 * command group and creates four zero-length walls that share corners, then hides them from
 * picking and saving. Each frame while drawing, the end corner follows the snapped cursor and the
 * two side corners are placed from it. The second click either cancels the rectangle because a
 * side is too short, or re-snaps the corners, rebuilds the four walls, generates rooms and
 * commits. Right-click, Escape or disabling the component discards the preview walls and cancels
 * the open command group.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Dranonor;

namespace GallaTo
{
    ///将绘制墙泛化
    public class DrawRectWallState : MonoBehaviour
    {
        /// <summary>
        /// True from the first click until commit or cancel; CancelCreatingWall and the per-frame
        /// drag both depend on it.
        /// </summary>
        protected bool mCreateing;
        protected Wall mCreatingWall;
        /// <summary>
        /// Corner roles: start is the first click and end follows the cursor. OtherOne takes x from
        /// end and z from start, and OtherTwo takes x from start and z from end.
        /// </summary>
        protected WallCorner mRectStartCorner;
        protected WallCorner mRectEndCorner;
        protected WallCorner mRectOtherOneCorner;
        protected WallCorner mRectOtherTwoCorner;
        /// <summary>
        /// Corners found by snapping at the second click. The first click seeds them with the
        /// preview corners, so they fall back to those when nothing is found.
        /// </summary>
        protected WallCorner mRectAdsorbEndCorner;
        protected WallCorner mRectAdsorbOtherOneCorner;
        protected WallCorner mRectAdsorbOtherTwoCorner;
        /// <summary>
        /// The four preview walls, cleared on both commit and cancel.
        /// </summary>
        protected List<Wall> mRectWalls = new List<Wall>();
        protected Wall mOtherCornerAdsorbWall;

        /// <summary>
        /// Pick and snap results, refreshed in Update every frame before _Update reads them.
        /// </summary>
        private PickedInfo mPickedInfo;
        private Vector3 mPickedPos;
        private Vector3 mPickedOrgPos;
        private Wall mAdsorbWall;
        private WallCorner mAdsorbWallCorner;
        private bool mCreateOnEnter = false;    // 使用菜单激活时直接绘制第一个点
        private bool isReturnLastSelectState = false;//是否重新选择上一次选择状态

       
       
        /// <summary>
        /// Looked up from Brush.WALL_PREFAB_BUNDLEID and only read during the drag, to decide
        /// whether preview walls get OnSelect.
        /// </summary>
        private BundleObj bundleObj;//对应的bundle对象

        /// <summary>
        /// Left clicks are routed to drawing by disabling the selector and the camera's left-button
        /// input. GenerateRoomManager is cleared and set to record for the whole session.
        /// </summary>
        void OnEnable()
        {
            Wall.EnableAllLengthText = true;
            if (!(FloorPlan.current.ParentObject is World))
            {
                Brush.WALL_MAT_BUNDLEID = String.Empty;
            }
            if (Brush.WALL_PREFAB_BUNDLEID != null)
            {
                bundleObj = BundleLibrary.Instance.FindBundleObj(Brush.WALL_PREFAB_BUNDLEID);
            }

            Selector.Instance.ClearSelection();
            var param = StateManager.Instance.Param;
            if (param != null)
            {
                // bool.Parse throws a FormatException unless the text is "True" or "False",
                // ignoring case.
                mCreateOnEnter = bool.Parse(param.ToString());
            }
            Selector.Instance.enabled = false;
            StateUtil.InitRegisterEvent();
            PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.StartClickMesg));
            Switch3DPanel.Instance.OnChanged +=StateUtil.Change3DDelegateAboutWall;

            StateUtil.InitDistanceToCorner();
            OrbitCamera.Instance.enableLBInput = false;
            GenerateRoomManager.Instance.Clear();
            GenerateRoomManager.Instance.RecordWhenDrawing = true;
        }

        /// <summary>
        /// Undoes OnEnable. CancelCreatingWall runs here so a half-drawn rectangle does not outlive
        /// the state.
        /// </summary>
        void OnDisable()
        {
            if (!isReturnLastSelectState)
            {
                PuttingCursor.Instance.Show(false);
            }
            Wall.EnableAllLengthText = false;
            StateUtil.ClearRegisterEvent();
            CancelCreatingWall();
            Selector.Instance.enabled = true;
            StateUtil.ResetAdsorbWall();
            StateUtil.ResetAdsorbWallCorner();
            StateUtil.ClearAlign();
            PromptPanel.Instance.HidePanel();
            Switch3DPanel.Instance.OnChanged -= StateUtil.Change3DDelegateAboutWall;
            StateUtil.ShowWallLengthText(false);

            //移除游标
            StateUtil.ClearDistanceToCorner();

            OrbitCamera.Instance.enableLBInput = true;
            //隐藏显示游标
            PuttingCursor.Instance.Show(false);
            GenerateRoomManager.Instance.Clear();
            GenerateRoomManager.Instance.RecordWhenDrawing = false;
        }

        /// <summary>
        /// The distance-to-corner helper shows only when the cursor is on a wall but not on a
        /// corner.
        /// </summary>
        void Update()
        {
            StateUtil.UpdateWallsTextPos();
            if (mRectWalls.Count != 0)
            {
                for (int i = 0; i < mRectWalls.Count; i++)
                {
                    mRectWalls[i].UpdateLenTextContent();
                }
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
            // While the mouse is over GUI, snapping, alignment and the cursor are cleared and
            // _Update is skipped, so clicks on the UI never place corners.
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

        /// <summary>
        /// Cursor priority is corner (magnet), then wall (insert), then pen. It is drawn at the raw
        /// pick position, not the snapped one.
        /// </summary>
        private void UpdateCursor()
        {
            Vector3 cp = this.mPickedOrgPos;
            if (mAdsorbWallCorner != null)
            {
                PuttingCursor.Instance.Show(true, CursorType.MAGNET, cp);
            }
            else if (mAdsorbWall != null)
            {
                PuttingCursor.Instance.Show(true, CursorType.INSERT, cp);
            }
            else
            {
                PuttingCursor.Instance.Show(true, CursorType.PEN, cp);
            }
        }

        /// <summary>
        /// Does nothing when no rectangle is in progress. Otherwise it re-enables picking and
        /// destroys the preview walls through commands. CancelCommit then discards the group that
        /// the first click began.
        /// </summary>
        protected void CancelCreatingWall()
        {
            if (mCreateing)
            {
                mRectStartCorner.PickEnabled=true;
                mRectEndCorner.PickEnabled=true;
                mRectOtherOneCorner.PickEnabled=true;
                mRectOtherTwoCorner.PickEnabled=true;
                mRectEndCorner.PickEnabled=true;
                for (int i = 0; i < mRectWalls.Count; i++)
                {
                    mRectWalls[i].PickEnabled=true;
                    CmdUtil.DestroyWallByCmd(mRectWalls[i]);
                }
                mRectWalls.Clear();
                mCreateing = false;
                CommandManager.Instance.CancelCommit();
            }
        }

        protected void _Update()
        {
            // Before the first click the user can leave for the previous select state. The flag
            // lets OnDisable skip its first cursor hide.
            if (!mCreateing && StateUtil.CheckReturnSelectState())
            {
                isReturnLastSelectState = true;
                return;
            }

            // The previous adsorb wall is passed in along with the position.
            mAdsorbWall = AdsorbManager_Ex.GetAdsorbObj<Wall>(mPickedOrgPos, mAdsorbWall);
            StateUtil.ProcessAdsorbWallCorner(mAdsorbWallCorner, FloorPlan.current);
            // Corner snapping has priority: wall snapping is only processed when no corner was
            // hit.
            if (mAdsorbWallCorner == null)
            {
                StateUtil.ProcessAdsorbWall(mAdsorbWall, FloorPlan.current);
            }

            // Grid/axis alignment is applied only when nothing was snapped, and is cleared
            // otherwise.
            if (mAdsorbWallCorner == null && mAdsorbWall == null)
            {
                StateUtil.UpdateAlign(ref mPickedPos);
            }
            else
            {
                StateUtil.ClearAlign();
            }

            if (!mCreateing)
            {
                //如果是第一个点
                PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.StartClickMesg));
            }

            DrawRectWallsUpate();

        }

        protected void DrawRectWallsUpate()
        {
            UpdateCursor();

            // mCreateOnEnter makes the first frame act as a click, starting the rectangle at the
            // cursor immediately.
            if (Input.GetMouseButtonDown(0) || mCreateOnEnter)
            {
	            PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.RectMoveClickMesg));
                mCreateOnEnter = false;
                if (mCreateing)
                {
                    //开启所有cornerWall的吸附属性（消除辅助属性）
                    mRectStartCorner.PickEnabled=true;
                    mRectEndCorner.PickEnabled=true;
                    mRectOtherOneCorner.PickEnabled=true;
                    mRectOtherTwoCorner.PickEnabled=true;
                    
                    mRectStartCorner.DoNotSave = false;
                    mRectEndCorner.DoNotSave = false;
                    mRectOtherOneCorner.DoNotSave = false;
                    mRectOtherTwoCorner.DoNotSave = false;
                    
                    // Each non-start corner gets a move command with its offset from the start
                    // corner.
                    CmdUtil.MoveWallCornerByCmd(mRectEndCorner, mRectEndCorner.Position - mRectStartCorner.Position);
                    CmdUtil.MoveWallCornerByCmd(mRectOtherOneCorner, mRectOtherOneCorner.Position - mRectStartCorner.Position);
                    CmdUtil.MoveWallCornerByCmd(mRectOtherTwoCorner, mRectOtherTwoCorner.Position - mRectStartCorner.Position);
                    
                    // One side under 0.5 cancels the whole rectangle. For example, a second click
                    // 0.3 to the right of the first leaves two walls of length 0.3, so nothing is
                    // built.
                    for (int i = 0; i < mRectWalls.Count; i++)
                    {
                        Wall wall = mRectWalls[i];
                        if (wall.Length < 0.5f)
                        {
                            CancelCreatingWall();
                            return;
                        }
                    }

                    //重新对其他两个角落进行吸附
                    WallCorner find_wall_corner = (FloorPlan.current as FloorPlan).GetWallCornerByPos(mRectOtherOneCorner.Position, mRectOtherOneCorner);
                    if (find_wall_corner != null)
                    {
                        mRectAdsorbOtherOneCorner = find_wall_corner;
                    }

                    find_wall_corner = (FloorPlan.current as FloorPlan).GetWallCornerByPos(mRectOtherTwoCorner.Position, mRectOtherTwoCorner);
                    if (find_wall_corner != null)
                    {
                        mRectAdsorbOtherTwoCorner = find_wall_corner;
                    }

                    find_wall_corner = AdsorbManager_Ex.GetAdsorbObj<WallCorner>(mRectEndCorner.Position);
                    if (find_wall_corner != null)
                    {
                        mRectEndCorner = find_wall_corner;
                    }

                    //为了保证矩形的算法，因为吸附可能会导致原始数据的不规则
                    Vector3 To_Column = mRectAdsorbEndCorner.Position - mRectAdsorbOtherTwoCorner.Position;
                    Vector3 To_Row = mRectAdsorbEndCorner.Position - mRectAdsorbOtherOneCorner.Position;
                    Vector3 Column = mRectAdsorbOtherOneCorner.Position - mRectStartCorner.Position;
                    Vector3 Row = mRectAdsorbOtherTwoCorner.Position - mRectStartCorner.Position;
                    To_Column.Normalize();
                    To_Row.Normalize();
                    Column.Normalize();
                    Row.Normalize();
                    if (Util.IsVector3ApproximatelyEqual(To_Column, Vector3.right) || Util.IsVector3ApproximatelyEqual(To_Column, Vector3.left))
                    {
                        if (Util.IsVector3ApproximatelyEqual(Column, Vector3.right) || Util.IsVector3ApproximatelyEqual(Column, Vector3.left))
                        {
                            if (Util.IsVector3ApproximatelyEqual(Row, Vector3.forward) || Util.IsVector3ApproximatelyEqual(Row, Vector3.back))
                            {
                                if (Util.IsVector3ApproximatelyEqual(To_Row, Vector3.forward) || Util.IsVector3ApproximatelyEqual(To_Row, Vector3.back))
                                {
                                    mRectOtherOneCorner = mRectAdsorbOtherOneCorner;
                                    mRectOtherTwoCorner = mRectAdsorbOtherTwoCorner;
                                }
                            }
                        }
                    }

                    //重新创建墙壁
                    List<Wall> wallList = new List<Wall>();
                    wallList.Add(CmdUtil.CreateWallByCmd(mRectStartCorner, mRectOtherOneCorner));
                    wallList.Add(CmdUtil.CreateWallByCmd(mRectOtherOneCorner, mRectEndCorner));
                    wallList.Add(CmdUtil.CreateWallByCmd(mRectEndCorner, mRectOtherTwoCorner));
                    wallList.Add(CmdUtil.CreateWallByCmd(mRectOtherTwoCorner, mRectStartCorner));
                    for (int i = 0; i < mRectWalls.Count; i++)
                    {
                        Wall wall = mRectWalls[i];
                        CmdUtil.DestroyWallByCmd(wall);
                    }
                    
                    mRectStartCorner.Build();
                    mRectOtherOneCorner.Build();
                    mRectOtherTwoCorner.Build();
                    mRectEndCorner.Build();
                    for (int i = 0; i < wallList.Count; i++)
                    {
                        wallList[i].Build();
                        wallList[i].PickEnabled=true;
                    }
                    mCreateing = false;

                    // Rooms are generated from just the four new walls. Commit then closes the
                    // command group begun at the first click.
                    CmdUtil.GenerateAllRoomsByCmd(wallList);
                    mRectWalls.Clear();

                    StateUtil.ClearAlign();

                    GenerateRoomManager.Instance.Clear();
                    CommandManager.Instance.Commit();
                }
                else
                {
                    // Opens the command group that the second click commits or CancelCreatingWall
                    // cancels.
                    CommandManager.Instance.Begin("Create Rect Wall");
                    Wall wallLeft = null;
                    // Starting on a snapped corner reuses that existing corner, so the rectangle
                    // joins the existing walls.
                    if (mAdsorbWallCorner != null)
                    {
                        wallLeft = CmdUtil.CreateWallByCmd(mAdsorbWallCorner, mAdsorbWallCorner.Position, false);
                        mPickedPos=mAdsorbWallCorner.Position;
                    }
                    else
                    {
                        if (mAdsorbWall != null)
                        {
                            // Projection onto the snapped wall uses no segment limit.
                            mPickedPos = mAdsorbWall.ProjectWithOutLimit(mPickedPos);
                        }
                        else
                        {
                            StateUtil.UpdateAlign(ref mPickedPos);
                        }
                        wallLeft = CmdUtil.CreateWallByCmd(mPickedPos, mPickedPos, false);
                    }
                    // All four walls start at zero length at the pick point. Each one starts at
                    // the previous wall's end corner, and the last returns to the first wall's
                    // start, closing the loop.
                    Wall wallUp = CmdUtil.CreateWallByCmd(wallLeft.EndCorner as WallCorner, mPickedPos, false);
                    Wall wallRight =CmdUtil.CreateWallByCmd(wallUp.EndCorner as WallCorner, mPickedPos, false);
                    Wall wallDown = CmdUtil.CreateWallByCmd(wallRight.EndCorner as WallCorner,wallLeft.StartCorner as WallCorner);

                    mRectStartCorner = wallLeft.StartCorner as WallCorner;
                    mRectEndCorner = wallUp.EndCorner as WallCorner;
                    mRectOtherOneCorner = wallLeft.EndCorner as WallCorner;
                    mRectOtherTwoCorner = wallRight.EndCorner as WallCorner;

                    // Seeding the adsorb fields makes the second click's rectangle test fall back
                    // to the preview corners.
                    mRectAdsorbOtherOneCorner = mRectOtherOneCorner;
                    mRectAdsorbOtherTwoCorner = mRectOtherTwoCorner;
                    mRectAdsorbEndCorner = mRectEndCorner;

                    //使角落Wall不被吸附,并且角的法线不被显示
                    mRectStartCorner.PickEnabled = false;
                    mRectEndCorner.PickEnabled=false;
                    mRectOtherOneCorner.PickEnabled = false;
                    mRectOtherTwoCorner.PickEnabled = false;

                    // The start corner is saved only when it is an existing snapped corner. Every
                    // newly created part stays unsaved until commit.
                    mRectStartCorner.DoNotSave = mAdsorbWallCorner == null;
                    mRectEndCorner.DoNotSave = true;
                    mRectOtherOneCorner.DoNotSave =true;
                    mRectOtherTwoCorner.DoNotSave =true;

                    //矩形框的四个角落的墙加入列表
                    mRectWalls.Add(wallLeft);
                    mRectWalls.Add(wallUp);
                    mRectWalls.Add(wallRight);
                    mRectWalls.Add(wallDown);
                    for (int i = 0; i < mRectWalls.Count; i++)
                    {
                        mRectWalls[i].PickEnabled = false;
                        mRectWalls[i].DoNotSave = true;
                    }
                    mCreateing = true;
                }
            }//if(Input.GetMouse0)

            // Cancelling needs ShouldCancel plus a right-button or Escape release.
            if (StateUtil.ShouldCancel())//取消操作
            {

                if (Input.GetMouseButtonUp(1) || Input.GetKeyUp(KeyCode.Escape))
                {
                    CancelCreatingWall();
                }
            }

            //绘制过程中的墙壁处理
            if (mCreateing)
            {
                // The end corner takes the cursor with the same priority as the first click:
                // corner, then wall projection, then alignment.
                if (mAdsorbWallCorner != null)
                {
                    mPickedPos = mAdsorbWallCorner.Position;
                }
                else if (mAdsorbWall != null)
                {
                    mPickedPos = mAdsorbWall.ProjectWithOutLimit(mPickedPos);
                }
                else
                {
                    StateUtil.UpdateAlign(ref mPickedPos);
                }
                mRectEndCorner.Position = mPickedPos;
                // With start (0,0,0) and pick (4,0,3), OtherOne becomes (4,0,0) and OtherTwo
                // (0,0,3). The y value of every corner comes from the pick.
                mRectOtherOneCorner.Position = new Vector3(mPickedPos.x, mPickedPos.y, mRectStartCorner.Position.z);
                mRectOtherTwoCorner.Position = new Vector3(mRectStartCorner.Position.x, mPickedPos.y, mPickedPos.z);
                mRectEndCorner.Build();
                mRectOtherOneCorner.Build();
                mRectOtherTwoCorner.Build();
                // Rebuilding the walls of every corner keeps the connected walls following the
                // moved corners.
                mRectStartCorner.ReBuildAllWalls();
                mRectEndCorner.ReBuildAllWalls();
                mRectOtherOneCorner.ReBuildAllWalls();
                mRectOtherTwoCorner.ReBuildAllWalls();
                // Only for the bundle with this exact title and a prefab, OnSelect is called on
                // the preview walls every drag frame.
                if (bundleObj!=null&&bundleObj.title.Equals("圈地（无框）") && bundleObj.prefab!=null)
                {
                    for (int i = 0; i < mRectWalls.Count; i++)
                    {
                        mRectWalls[i].OnSelect();
                    }
                }

            }
        }//方法

    }//类
}//命名空间
