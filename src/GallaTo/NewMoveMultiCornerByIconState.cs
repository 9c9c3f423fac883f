/*
 * Lets the user drag all selected wall corners together by one shared offset, with a move icon on
 * one corner as the handle, and records the finished move inside one Begin/Commit command group.
 * OnEnable collects the selected corners and their walls, stores each corner's start position and
 * turns off picking on them. Each frame, Update reads the pick point and applies alignment, then
 * ProcessMoveWallCorner shifts every corner live while the left button is held. On release, the
 * corners go back to their start positions if a moved wall overlaps or crosses a fixed wall;
 * otherwise the move is pushed as CmdMoveMultiWallCorner and walls, rooms and doors are rebuilt,
 * and the state switches to "SelectMoveMultiCornerIconState". OnDisable reverses the picking,
 * cursor, event and camera changes made on enable.
 */
using UnityEngine;
using System.Collections.Generic;
namespace GallaTo
{
    public class NewMoveMultiCornerByIconState : MonoBehaviour
    {
        public NewMoveMultiCornerByIconState()
        {
        }
        /// <summary>
        /// Corner the move icon follows and that is passed back as the parameter of the next state.
        /// </summary>
        private WallCorner mDragingCorner;
        /// <summary>
        /// Order matters here: corners are gathered from the selection first, then
        /// InitMoveMultiWallCorner fills mMoveWallList, and only then can ShowMoveWallSelectCube
        /// show cubes for those walls.
        /// </summary>
        void OnEnable()
        {
            Dranonor.Selector.Instance.Snapshot();
            Dranonor.StateUtil.UpdatePickPos(Dranonor.FloorPlan.current, out mPickedInfo);
            this.mPickedPos = mPickedInfo.PickedPos;
            this.mPickedOrgPos = mPickedInfo.PickedOrgPos;
            this.mDragingCorner = mPickedInfo.PickedObj as WallCorner;
            // The press point is the origin of the whole drag: every later corner offset is
            // measured from mStartMovePos, not from the previous frame.
            mStartMovePos = mPickedPos;
            // The corner handed over as the state parameter replaces the picked object and is the
            // one the move icon is placed on.
            this.mDragingCorner = Dranonor.StateManager.Instance.Param as WallCorner;

            Dranonor.Selector.Instance.enabled = true;
            Dranonor.Selector.Instance.EnableRectangle = false;
            var selectList = Dranonor.Selector.Instance.SelectedList;
            for (int i = 0; i < selectList.Count; i++)
            {
                // Only selected objects whose class id is the wall-corner id are moved; any other
                // selected objects stay where they are.
                if (selectList[i].ClsID == ObjectFactory.CLSID_WALLCORNER)
                {
                    moveCorners.Add(selectList[i] as WallCorner);
                }
            }
            Dranonor.WallCorner.ShowMoveIcon(true);
            Dranonor.WallCorner.UpdateMoveIconPos(mDragingCorner);
            // Grows the move icon to 1.5 times its original scale over 0.2 seconds to mark the
            // drag as active.
            iTween.ScaleTo(Dranonor.WallCorner.MoveIconObj, Dranonor.WallCorner.OrgScale * 1.5f, 0.2f);

            InitMoveMultiWallCorner();
            Dranonor.StateUtil.InitRegisterEvent();
            Dranonor.Switch3DPanel.Instance.OnChanged += Dranonor.StateUtil.Change3DDelegateAboutWall;
            Dranonor.StateUtil.ShowWallLengthText(true);
            Dranonor.Wall.EnableAllLengthText = true;

            ShowMoveWallSelectCube(true);
            // Left-button camera input is turned off so that dragging the corners does not also
            // orbit the view; OnDisable turns it back on.
            Dranonor.OrbitCamera.Instance.enableLBInput = false;
        }

        void OnDisable()
        {
            // Must run before the lists are cleared below, or the select cubes of the moved walls
            // would stay visible.
            ShowMoveWallSelectCube(false);
            for (int i = 0; i < mMoveWallList.Count; i++)
            {
                mMoveWallList[i].SetPickEnabled(true);
            }
            for (int i = 0; i < moveCorners.Count; i++)
            {
                moveCorners[i].SetPickEnabled(true);
            }
            mMoveWallList.Clear();
            moveCorners.Clear();
            Dranonor.PuttingCursor.Instance.Show(false);
            Dranonor.StateUtil.ClearAlign();
            Dranonor.StateUtil.ClearRegisterEvent();
            Dranonor.Switch3DPanel.Instance.OnChanged -= Dranonor.StateUtil.Change3DDelegateAboutWall;
            Dranonor.StateUtil.ShowWallLengthText(false);
            Dranonor.Wall.EnableAllLengthText = false;
            Dranonor.WallCorner.ShowMoveIcon(false);
            // Marks the selector dirty so it refreshes against the new corner and wall positions.
            Dranonor.Selector.Instance.HasDirty = true;
            if(MiniMenu.Instance!=null)
            {
                MiniMenu.Instance.UpdateWallMenuPos();
            }
            Dranonor.OrbitCamera.Instance.enableLBInput = true;
            Dranonor.Selector.Instance.EnableRectangle = true;
        }
        /// <summary>
        /// Corners being moved; index i here matches index i in startCornerPosList.
        /// </summary>
        List<Dranonor.WallCorner> moveCorners = new List<Dranonor.WallCorner>();
        /// <summary>
        /// Position of each corner at drag start, used to compute its target (start + offset) and
        /// to restore it when the move is rejected.
        /// </summary>
        List<Vector3> startCornerPosList = new List<Vector3>();
        /// <summary>
        /// Records start positions and disables picking on every moved corner and each of its
        /// walls. A wall shared by two moved corners is added to mMoveWallList only once, thanks to
        /// the Contains check.
        /// </summary>
        private void InitMoveMultiWallCorner ()
        {
            Dranonor.Selector.Instance.enabled = false;
            startCornerPosList.Clear();
            for (int i = 0; i < moveCorners.Count; i++)
            {
                startCornerPosList.Add(moveCorners[i].Position);
                moveCorners[i].PickEnabled = false;
                for (int j = 0; j < moveCorners[i].Walls.Count; j++)
                {
                    var wall = moveCorners[i].Walls[j];
                    wall.PickEnabled = false;
                    if (!mMoveWallList.Contains(wall))
                    {
                        mMoveWallList.Add(wall);
                        wall.SetPickEnabled(false);
                    }
                }
            }
        }
        /// <summary>
        /// Filled by StateUtil.UpdatePickPos on enable and on every frame.
        /// </summary>
        private Dranonor.PickedInfo mPickedInfo;
        private Vector3 mPickedPos;
        private Vector3 mPickedOrgPos;

        private Dranonor.Wall mAdsorbWall;
        private WallCorner mAdsorbWallCorner;
        
        /// <summary>
        /// Reset to zero only after a committed move, just before the state change.
        /// </summary>
        private Vector3 mStartMovePos;

        //不能移动
        private bool mCannotMove;

        /// <summary>
        /// When true, ProcessMoveWallCorner runs the overlap and intersection checks that can block
        /// the move.
        /// </summary>
        private bool mLimitMoveCorner = true;
        private List<Vector3> mCornerPosList_StartMove = new List<Vector3>();
        private List<WallCorner> mMoveCornerList = new List<WallCorner>();
        private List<Dranonor.Wall> mMoveWallList = new List<Dranonor.Wall>();
        //要移动的墙体移动后的路径
        private List<Vector2[]> mMoveWallPathPointsV2List = new List<Vector2[]>();

        //要移动墙体的方向和垂直方向
        private Vector3 mMoveWallDir = Vector3.zero;
        private Vector3 mPerpendicularWallDir = Vector3.zero;

        protected List<string> mIgnoreAdsorbIDs = new List<string>();
        /// <summary>
        /// Moves a corner without rebuilding wall meshes: only the select-cube info of its walls is
        /// recalculated, which keeps per-frame dragging light. Full rebuilds happen in
        /// BuildCornerRelateInfo after release.
        /// </summary>
        protected void SetCornerPosition(WallCorner corner, Vector3 pos)
        {
            corner.Position = pos;
            for (int i = 0; i < corner.Walls.Count; i++)
            {
                corner.Walls[i].CalSelectCubeInfo();
            }
        }
        /// <summary>
        /// Builds the far corner of each attached wall first, then rebuilds this corner's walls,
        /// and only then refreshes door and window positions, since those depend on the rebuilt
        /// walls.
        /// </summary>
        protected void BuildCornerRelateInfo(WallCorner corner)
        {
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
        /// <summary>
        /// Tests each wall in calWallList against every wall of the current floor plan that is not
        /// in the list. Returns the first fixed wall that overlaps a moved wall, or null if none
        /// does or the list is empty.
        /// </summary>
        public Dranonor.Wall GetOverlapWall(List<Dranonor.Wall> calWallList)
        {
            List<Dranonor.Wall> tmpGetWalls = new List<Dranonor.Wall>();
            List<Dranonor.Wall> tmpCalWalls = Dranonor.FloorPlan.current.wallList;
            for (int i = 0; i < tmpCalWalls.Count; i++)
            {
                if (!calWallList.Contains(tmpCalWalls[i]))
                {
                    tmpGetWalls.Add(tmpCalWalls[i]);
                }
            }
            for (int i = 0; i < calWallList.Count; i++)
            {
                Dranonor.Wall tmpCompWall = calWallList[i];
                for (int j = 0; j < tmpGetWalls.Count; j++)
                {
                    if (tmpGetWalls[j].Equals(tmpCompWall))
                    {
                        continue;
                    }
                    if (Dranonor.WallsAlgorithm.IsWallOverlap(tmpGetWalls[j], tmpCompWall))
                    {
                        return tmpGetWalls[j];
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns true as soon as any moved wall's path segment crosses the path of a wall outside
        /// the list; false if none cross.
        /// </summary>
        public bool IsIntersectWalls(List<Dranonor.Wall> calWallList)
        {
            List<Dranonor.Wall> allWalls = Dranonor.FloorPlan.current.wallList;
            List<Dranonor.Wall> tmpCalWalls = new List<Dranonor.Wall>();
            for (int j = 0; j < allWalls.Count; j++)
            {
                if (!calWallList.Contains(allWalls[j]))
                {
                    tmpCalWalls.Add(allWalls[j]);
                }
            }
            for (int i = 0; i < calWallList.Count; i++)
            {
                for (int j = 0; j < tmpCalWalls.Count; j++)
                {
                    if (Dranonor.GraphicAlgorithm.IsLineSegmentIntersected(calWallList[i].PathPoints, tmpCalWalls[j].PathPoints))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Collects the fixed walls whose path crosses a moved wall's path. A fixed wall crossed by
        /// two moved walls is added twice, and an empty list means no crossings.
        /// </summary>
        public List<Dranonor.Wall> GetIntersectWalls(List<Dranonor.Wall> calWallList)
        {
            List<Dranonor.Wall> allWalls = Dranonor.FloorPlan.current.wallList;
            List<Dranonor.Wall> tmpCalWalls = new List<Dranonor.Wall>();
            for (int j = 0; j < allWalls.Count; j++)
            {
                if (!calWallList.Contains(allWalls[j]))
                {
                    tmpCalWalls.Add(allWalls[j]);
                }
            }
            List<Dranonor.Wall> tmpIntersetWall = new List<Dranonor.Wall>();
            for (int j = 0; j < tmpCalWalls.Count; j++)
            {
                for (int i = 0; i < calWallList.Count; i++)
                {
                    Dranonor.Wall tmpCalWall = calWallList[i];
                    if (Dranonor.GraphicAlgorithm.IsLineSegmentIntersected(tmpCalWall.PathPoints, tmpCalWalls[j].PathPoints))
                    {
                        tmpIntersetWall.Add(tmpCalWalls[j]);
                    }
                }
            }
            return tmpIntersetWall;
        }
        /// <summary>
        /// Returns an empty map straight away when no fixed wall crosses a moved wall. Otherwise it
        /// merges the crossing walls with the moved ones and records, for each wall, its
        /// intersection points within that merged set; walls with no points are left out.
        /// </summary>
        public Dictionary<Dranonor.Wall, List<Vector3>> CalIntersectedInfo(List<Dranonor.Wall> walls)
        {
            //需要移动的墙体可能的交集点
            Dictionary<Dranonor.Wall, List<Vector3>> tmpRes = new Dictionary<Dranonor.Wall, List<Vector3>>();
            List<Dranonor.Wall> tmpGetWalls = GetIntersectWalls(walls);
            if (tmpGetWalls.Count == 0)
            {
                return tmpRes;
            }
            tmpGetWalls = Dranonor.Util.MergeList<Dranonor.Wall>(tmpGetWalls, walls);
            for (int i = 0; i < tmpGetWalls.Count; i++)
            {
                Dranonor.Wall curWall = tmpGetWalls[i];
                List<Vector3> tmpInterPoint = Dranonor.WallsAlgorithm.CalSingleWallIntersection(curWall, tmpGetWalls);
                if (tmpInterPoint.Count > 0 && !tmpRes.ContainsKey(curWall))
                {
                    tmpRes.Add(curWall, tmpInterPoint);
                }
            }
            return tmpRes;
        }
        /// <summary>
        /// Called every frame the mouse is not over GUI. While the button is held, all corners
        /// follow the pointer; on release, the move is either rolled back or committed.
        /// </summary>
        private void ProcessMoveWallCorner()
        {
            mCannotMove = false;
            // With Shift held, the pick point is snapped to a fixed angle around the drag origin,
            // but only once it is more than 0.01 away, so the snap never works on a zero-length
            // offset.
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                if (mDragingCorner != null)
                {
                    var tmpPos = (mPickedPos - mStartMovePos);
                    if (tmpPos.magnitude > 0.01f)
                    {
                        mPickedPos = Dranonor.Util.GetFixedAnglePosition(mPickedPos, mStartMovePos);
                    }
                }
            }

            Dranonor.PuttingCursor.Instance.Show(true, Dranonor.CursorType.HAND, mPickedPos);
            Vector3 adSorbPos = mPickedPos;
            if (mLimitMoveCorner)
            {
                // These checks use wall positions from the previous frame, because the corners are
                // moved further down in this call.
                if (GetOverlapWall(mMoveWallList) != null)
                {//重叠的直接不能拖动，
                    mCannotMove = true;
                }
                if (!mCannotMove)
                {//不允许相交
                    var tmpInterSection = CalIntersectedInfo(mMoveWallList);

                    if (tmpInterSection.Count > 0)
                    {
                        mCannotMove = true;
                    }
                }
                // Red select cubes warn that releasing now will put the corners back; white means
                // the move will be accepted.
                for (var i = 0; i < mMoveWallList.Count; i++)
                {
                    var tmpWall = mMoveWallList[i];
                    if (mCannotMove)
                    {
                        tmpWall.SetSelectCubeColor(Color.red);
                    }
                    else
                    {
                        tmpWall.SetSelectCubeColor(Color.white);
                    }
                }
            }
           
            // Snapping to a nearby corner makes that corner's position the target, overriding the
            // aligned pick point.
            if (mAdsorbWallCorner != null)
            {
                adSorbPos = mAdsorbWallCorner.Position;
            }

            if (Input.GetMouseButton(0))
            {
                // Example: press at (1,0,2) and pointer now at (3,0,2) gives an offset of (2,0,0),
                // so a corner that started at (5,0,5) is placed at (7,0,5). Offsets of 0.01 or
                // less leave the corners unchanged.
                var disPos = adSorbPos - mStartMovePos;
                if (disPos.magnitude > 0.01f)
                {
                    Dranonor.WallCorner.UpdateMoveIconPos(mDragingCorner);
                    for (int i = 0; i < moveCorners.Count; i++)
                    {
                        SetCornerPosition(moveCorners[i] as WallCorner, startCornerPosList[i] + disPos);
                    }
                }
            }


            if (Input.GetMouseButtonUp(0))
            {
                for (int i = 0; i < mMoveWallList.Count; i++)
                {
                    mMoveWallList[i].PickEnabled = true;
                }
                for (int i = 0; i < moveCorners.Count; i++)
                {
                    moveCorners[i].PickEnabled = true;
                }
                // A rejected move restores every corner from startCornerPosList and resets the
                // cube colours, and no command is recorded.
                if (mCannotMove)
                {
                    for (int i = 0; i < moveCorners.Count; i++)
                    {
                        SetCornerPosition(moveCorners[i] as WallCorner, startCornerPosList[i]);
                    }
                    for (int i = 0; i < mMoveWallList.Count; i++)
                    {
                        mMoveWallList[i].SetSelectCubeColor(Color.white);
                    }
                }
                else
                {

                    Dranonor.Selector.Instance.enabled = true;
                    Dranonor.CommandManager.Instance.Begin("Move WallCorner");
                    
                    // The committed offset is computed from the same target as the live preview,
                    // so the command moves the corners to where they were last shown.
                    var tmpDisPos = adSorbPos - mStartMovePos;
                    CmdMoveMultiWallCorner cmdMoveCorner = new CmdMoveMultiWallCorner(moveCorners, tmpDisPos);
                    Dranonor.CommandManager.Instance.Push(cmdMoveCorner);
                    //build relate infomation
                    for (int i = 0; i < moveCorners.Count; i++)
                    {
                        BuildCornerRelateInfo(moveCorners[i] as WallCorner);
                    }
                    // Rebuilding, cleanup, room generation and door or window removal all run
                    // between Begin and Commit.
                    CmdUtil.CleanWrongData();
                    CmdUtil.GenerateAllRoomsByCmd();
                    for (int i = 0; i < mMoveWallList.Count; i++)
                    {
                        ClearUnFitDoorOrWins(mMoveWallList[i]);
                    }
                    Dranonor.CommandManager.Instance.Commit();
                    mStartMovePos = Vector3.zero;
                }
               
                // Runs whether the move was committed or rolled back, so releasing the button
                // always ends this state.
                Dranonor.StateManager.Instance.ChangeState("SelectMoveMultiCornerIconState", mDragingCorner);
            }
        }
        private void ShowMoveWallSelectCube(bool flag)
        {
            for (int i = 0; i < mMoveWallList.Count; i++)
            {
                mMoveWallList[i].ShowSelectCube(flag);
            }
        }
        /// <summary>
        /// Doors and windows whose position no longer lies on the wall are collected first and
        /// destroyed in a second pass. This keeps the scan separate from whatever each destroy
        /// command does to wall.doorOrWinList.
        /// </summary>
        private void ClearUnFitDoorOrWins(Dranonor.Wall wall)
        {
            List<Dranonor.DoorOrWindow> tmpOrgDoorOrWin = wall.doorOrWinList;
            List<Dranonor.DoorOrWindow> tmpRemoveDoorOrWin = new List<Dranonor.DoorOrWindow>();
            for (int j = tmpOrgDoorOrWin.Count - 1; j > -1; j--)
            {
                if (!wall.IsPointOnWall(tmpOrgDoorOrWin[j].Position))
                {
                    tmpRemoveDoorOrWin.Add(tmpOrgDoorOrWin[j]);
                }
            }
            for (int j = 0; j < tmpRemoveDoorOrWin.Count; j++)
            {
                Dranonor.CommandManager.Instance.Execute(new CmdDestroyDoorOrWin(tmpRemoveDoorOrWin[j]));
            }
        }

        /// <summary>
        /// Pick point and snap targets are refreshed every frame, even when the mouse is over GUI.
        /// In that case the drag logic is skipped and alignment, cursor and snap highlights are
        /// cleared.
        /// </summary>
        private void Update()
        {
            Dranonor.StateUtil.UpdateWallsTextPos();
            Dranonor.StateUtil.UpdatePickPos(Dranonor.FloorPlan.current, out mPickedInfo);
            this.mPickedPos = mPickedInfo.PickedPos;
            this.mPickedOrgPos = mPickedInfo.PickedOrgPos;

            mAdsorbWall = Dranonor.StateUtil.GetAdsorbWall(mPickedPos);
            mAdsorbWallCorner = Dranonor.StateUtil.GetAdsorbWallCorner(mPickedPos) as WallCorner;

            bool isGUI = Dranonor.GUIManager.Instance.IsMouseOverAny();
            if (!isGUI)
            {
                _Update();
            }
            else
            {
                Dranonor.StateUtil.ClearAlign();

                Dranonor.PuttingCursor.Instance.Show(false);
                Dranonor.StateUtil.ResetAdsorbWall();
                Dranonor.StateUtil.ResetAdsorbWallCorner();
            }
        }

        /// <summary>
        /// The hand cursor appears only when the pick point snaps to a wall or a wall corner.
        /// </summary>
        private void UpdateCursor()
        {
            if (mAdsorbWallCorner != null || mAdsorbWall != null)
            {
                Dranonor.PuttingCursor.Instance.Show(true, Dranonor.CursorType.HAND, mPickedPos);
            }
            else
            {
                Dranonor.PuttingCursor.Instance.Show(false);
            }
        }
       
        /// <summary>
        /// Alignment may move mPickedPos by reference, so it must run before ProcessMoveWallCorner
        /// reads that position.
        /// </summary>
        protected void _Update()
        {
            UpdateCursor();
            Dranonor.StateUtil.UpdateAlign(ref mPickedPos);
            ProcessMoveWallCorner();
        }
    }
}
