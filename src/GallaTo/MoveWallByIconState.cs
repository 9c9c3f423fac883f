/*
 * Drives an interactive drag that moves a selected wall's corners, with the mode chosen by which
 * wall icon was grabbed. OnEnable reads the icon name from StateManager.Instance.Param and picks
 * one of two modes: vertical, where both corners slide along the wall's normal, or horizontal,
 * where one end corner slides along the wall's own direction. It also records the start pick
 * point, the moved corners and their start positions. Each Update refreshes pick and snap data
 * and, unless the mouse is over the GUI, moves the corners live by projecting the mouse's
 * floor-plane offset. On mouse release the drag is either rolled back or committed as one "Move
 * Wall" command, with corner merges, room regeneration and door or window cleanup, and then the
 * state changes.
 */
using UnityEngine;
using Dranonor;
using System.Collections.Generic;

namespace GallaTo
{
    /// <summary>
    /// Runs as a state component: OnEnable sets up the selector, camera and wall UI for the drag,
    /// and OnDisable undoes those settings.
    /// </summary>
    public class MoveWallByIconState : MonoBehaviour
    {
        /// <summary>
        /// When true, both handlers run the full overlap, crossing and corner-snap checks on the
        /// selected wall each frame. With the default false, mCannotMove is only ever set by the
        /// horizontal corner check.
        /// </summary>
        private bool mLimitMoveWall=false;
        /// <summary>
        /// When true, horizontal moves check the grabbed corner's walls for overlap or crossing
        /// each frame and tint them red or white.
        /// </summary>
        private bool mLimitMoveCorner=true;
        /// <summary>
        /// Corner positions at drag start, index-aligned with mMoveCornerList. Live moves place
        /// corners at these positions plus the projected offset, and a refused move puts them back
        /// here.
        /// </summary>
        private List<Vector3> mCornerPosList_StartMove = new List<Vector3>();
        /// <summary>
        /// Corners being dragged: [StartCorner, EndCorner] in vertical mode, or only the grabbed
        /// end in horizontal mode. On a committed release, an entry may be replaced by the corner
        /// it merged into.
        /// </summary>
        private List<WallCorner> mMoveCornerList=new List<WallCorner>();
        /// <summary>
        /// Walls attached to the moved corners. Live moves need this list to be non-empty, and on
        /// commit each wall is checked for doors or windows that no longer fit.
        /// </summary>
        private List<Wall> mMoveWallList=new List<Wall>();
        /// <summary>
        /// PathPointsV2 of each wall in mMoveWallList, captured at init in the same order.
        /// </summary>
        private List<Vector2[]> mMoveWallPathPointsV2List=new List<Vector2[]>();
        /// <summary>
        /// Direction of the selected wall from GetDirection. Horizontal drags are projected onto
        /// it, and merges place the far corner along it.
        /// </summary>
        private Vector3 mMoveWallDir= Vector3.zero;
        /// <summary>
        /// Horizontal normal of the wall, Cross(dir, up) normalized. For example, dir (1,0,0) gives
        /// (0,0,1). The vertical handler flips it to face the drag.
        /// </summary>
        private Vector3 mPerpendicularWallDir = Vector3.zero;
        /// <summary>
        /// Mode chosen from the grabbed icon's name: "Right" or "Left" gives VERTICAL; otherwise a
        /// name containing "Start" gives HORIZONTAL_START, and any other name gives HORIZONTAL_END.
        /// </summary>
        private enum MoveType
        {
            VERTICAL,
            HORIZONTAL_START,
            HORIZONTAL_END,
        }
        /// <summary>
        /// Set once in OnEnable; _Update uses it to choose the per-frame handler.
        /// </summary>
        private MoveType moveType;
        /// <summary>
        /// Preconditions: Selector has at least one selected object carrying a Wall component, and
        /// Param is a non-null string that is also the name of a GameObject in the scene.
        /// </summary>
        private void OnEnable()
        {
            Selector.Instance.Snapshot();
            // Seeds the pick fields before the first Update so the cursor has a position on the
            // very first frame.
            SelectMoveWallIconState.UpdatePickPos(FloorPlan.current as FloorPlan,out mPickedInfo);
            mPickedPos = mPickedInfo.PickedPos;
            mPickedOrgPos = mPickedInfo.PickedOrgPos;
            Selector.Instance.enabled = false;
            Selector.Instance.EnableRectangle = false;
            // Provisional choice of wall; the Init methods replace it with the parent wall when a
            // node or element was picked.
            mSelectedWall = Selector.Instance.SelectedList[0].GetComponent<Wall>();
            StateUtil.InitRegisterEvent();
            StateUtil.ShowWallLengthText(true);
            Wall.EnableAllLengthText = true;
            string name = StateManager.Instance.Param as string;
            // "Right" and "Left" are tested before "Start", so a name containing both kinds of
            // word is treated as vertical.
            if (name.IndexOf("Right")!=-1||name.IndexOf("Left") != -1)
            {
                moveType = MoveType.VERTICAL;
                InitVerticalMoveWall();
            }
            else
            {
                if(name.IndexOf("Start")!=-1)
                {
                    moveType = MoveType.HORIZONTAL_START;
                }
                else
                {
                    moveType = MoveType.HORIZONTAL_END;
                }
                InitHorizontalMoveWall();
            }
            Wall.ShowIcons(true);
            Wall.UpdateIconsPos(mSelectedWall);
            // The icon object is found by the same Param name and scaled to 1.5 times its current
            // scale.
            iconObj = GameObject.Find(name);
            Vector3 orgScale = iconObj.transform.localScale;
            iconObj.transform.localScale = 1.5f * orgScale;
            // Left-button camera orbit is turned off so the drag does not rotate the view;
            // OnDisable turns it back on.
            OrbitCamera.Instance.enableLBInput = false;
        }
        /// <summary>
        /// Reverses the OnEnable settings: the selector and its rectangle, length texts, icons and
        /// camera input. MiniMenu may be absent, so it is null-checked.
        /// </summary>
        private void OnDisable()
        {
            mSelectedWall = null;
            PuttingCursor.Instance.Show(false);
            StateUtil.ClearAlign();
            StateUtil.ClearRegisterEvent();
            Selector.Instance.EnableRectangle= true;
            Selector.Instance.enabled = true;
            StateUtil.ShowWallLengthText(false);
            Wall.EnableAllLengthText = false;
            Wall.ShowIcons(false);
            if (MiniMenu.Instance!=null)
            {
                MiniMenu.Instance.UpdateWallMenuPos();
            }
            OrbitCamera.Instance.enableLBInput = true;
        }
        /// <summary>
        /// Clears all four lists first so re-entering the state does not add to a previous drag's
        /// data.
        /// </summary>
        private void InitHorizontalMoveWall()
        {
            mMoveWallList.Clear();
            mMoveCornerList.Clear();
            mMoveWallPathPointsV2List.Clear();
            mCornerPosList_StartMove.Clear();
            // The drag offset is measured from this floor-plane point, so the first frame starts
            // with a zero offset.
            mStartMovePos = GetHorizontalPickPos();
            startScreenPos = Input.mousePosition;
            if (Selector.Instance.SelectedList.Count>0)
            {
                Wall wall = Selector.Instance.SelectedList[0].GetComponent<Wall>();
                // A picked node or element stands for its parent wall; any other pick is used as
                // the wall itself.
                if (wall.ClsID==ClassID.TAG_NODE||wall.ClsID==ClassID.TAG_ELEMENT)
                {
                    mSelectedWall = (wall.ParentObject as Wall);
                }
                else
                {
                    mSelectedWall = wall;
                }
                mSelectedWall.PickEnabled = false;
            }
            // HORIZONTAL_START drags the start corner and END drags the end corner. Either way one
            // corner, one start position and that corner's walls are stored.
            if(moveType==MoveType.HORIZONTAL_START)
            {
                mMoveWallList = mSelectedWall.StartCorner.Walls;
                mCornerPosList_StartMove.Add(mSelectedWall.StartCorner.Position);
                mMoveCornerList.Add(mSelectedWall.StartCorner as WallCorner);
            }
            else
            {
                mMoveWallList = mSelectedWall.EndCorner.Walls;
                mCornerPosList_StartMove.Add(mSelectedWall.EndCorner.Position);
                mMoveCornerList.Add(mSelectedWall.EndCorner as WallCorner);
            }

            // Picking stays off on the wall and both its corners until release turns it back on in
            // the handlers.
            mSelectedWall.PickEnabled = false;
            mSelectedWall.StartCorner.PickEnabled = false;
            mSelectedWall.EndCorner.PickEnabled = false;

            for (int i = 0; i < mMoveWallList.Count; ++i)
            {
                Wall wall = mMoveWallList[i] as Wall;
                mMoveWallPathPointsV2List.Add(wall.PathPointsV2);
            }
            // Direction and normal are taken once at drag start and do not follow the wall as it
            // moves.
            mMoveWallDir = mSelectedWall.GetDirection();
            mPerpendicularWallDir = Vector3.Cross(mMoveWallDir, Vector3.up);
            mPerpendicularWallDir.Normalize();
        }
        /// <summary>
        /// Both corners move together, so mMoveCornerList and mCornerPosList_StartMove get [start,
        /// end] in matching order.
        /// </summary>
        private void InitVerticalMoveWall()
        {
            mMoveWallList.Clear();
            mMoveCornerList.Clear();
            mMoveWallPathPointsV2List.Clear();
            mCornerPosList_StartMove.Clear();
            mStartMovePos = GetHorizontalPickPos();
            if (Selector.Instance.SelectedList.Count > 0)
            {
                Wall wall= Selector.Instance.SelectedList[0].GetComponent<Wall>();
                if(wall.ClsID==ClassID.TAG_ELEMENT||wall.ClsID==ClassID.TAG_NODE)
                {
                    mSelectedWall = wall.ParentObject as Wall;
                }
                else
                {
                    mSelectedWall =wall;
                }
                mSelectedWall.PickEnabled = false;
            }
            mMoveWallList =mSelectedWall.StartCorner.Walls;
            mMoveCornerList.Add(mSelectedWall.StartCorner as WallCorner);
            mCornerPosList_StartMove.Add(mSelectedWall.StartCorner.Position);
            mCornerPosList_StartMove.Add(mSelectedWall.EndCorner.Position);
            mMoveCornerList.Add(mSelectedWall.EndCorner as WallCorner);
            mSelectedWall.PickEnabled = false;
            mSelectedWall.StartCorner.PickEnabled = false;
            mSelectedWall.EndCorner.PickEnabled = false;
            // Adds the end corner's walls to the list taken from the start corner. The Contains
            // check keeps the selected wall, which sits on both corners, from being added twice.
            for (int i = 0; i < mSelectedWall.EndCorner.Walls.Count; ++i)
            {
                Wall wall = mSelectedWall.EndCorner.Walls[i];
                if (!mMoveWallList.Contains(wall))
                {
                    mMoveWallList.Add(wall);
                }
            }
            for (int i = 0; i < mMoveWallList.Count; ++i)
            {
                Wall wall = mMoveWallList[i] as Wall;
                mMoveWallPathPointsV2List.Add(wall.PathPointsV2);
            }
            mMoveWallDir = mSelectedWall.GetDirection();
            mPerpendicularWallDir = Vector3.Cross(mMoveWallDir,Vector3.up);
            mPerpendicularWallDir.Normalize();
        }
        /// <summary>
        /// Moves one corner and rebuilds it and its neighbours without issuing a command. Live
        /// preview and rollback use this; committed moves go through CmdUtil.
        /// </summary>
        protected void SetCornerPosition(WallCorner corner, Vector3 pos)
        {
            corner.Position = pos;
            var cornerlist = new List<WallCorner>();
            cornerlist.Add(corner);
            BuildCornersRelateInfo(cornerlist);
        }
        /// <summary>
        /// Rebuild pass for moved corners. Each corner is paired with the far end of its first
        /// wall, all those corners are built, and then every wall on each of them is built along
        /// with its door and window info. Each corner must have at least one wall, and a wall
        /// shared by two listed corners is built more than once.
        /// </summary>
        protected void BuildCornersRelateInfo(List<WallCorner> corners)
        {
            List<WallCorner> cornersRelate = new List<WallCorner>();
            for (int k = 0; k < corners.Count; ++k)
            {
                cornersRelate.Add(corners[k]);
                // For each corner this is the far corner of its first wall.
                cornersRelate.Add(corners[k].Walls[0].GetAnothorCorner(corners[k]) as WallCorner);
            }
            for (int k = 0; k < cornersRelate.Count; ++k)
            {
                cornersRelate[k].Build();
            }
            for (int k = 0; k < cornersRelate.Count; ++k)
            {
                List<Wall> list = cornersRelate[k].Walls;
                for (int i = 0; i < list.Count; ++i)
                {
                    list[i].Build();
                    list[i].BuildAboutDoorOrWinsInfo();
                }
            }
        }
        /// <summary>
        /// Per-frame handler for VERTICAL drags: shows the cursor, reprojects the mouse, moves both
        /// corners along the normal while the button is held, and on release rolls back or commits.
        /// </summary>
        private void ProcessVerticalMoveWall()
        {
            PuttingCursor.Instance.Show(true, CursorType.HAND, mPickedPos);
            mPickedPos = GetHorizontalPickPos();
            Vector3 delta = mPickedPos - mStartMovePos;
            mCannotMove = false;
            // Corners move only while the left button is held, the drag exceeds 0.01 units and
            // there are walls to move. Smaller offsets leave the corners where they are.
            if (Input.GetMouseButton(0) && delta.magnitude>0.01f && mMoveWallList.Count > 0)
            {
                Vector3 deltaMoveWallDir;
                Vector3 dir = delta;
                // Flips the normal to point the way the mouse went so the projection keeps its
                // sign. For example, with normal (0,0,1) and delta (0.3,0,-2), the angle is over
                // 90, so the normal becomes (0,0,-1) and Project gives (0,0,-2).
                if (Vector3.Angle(dir, mPerpendicularWallDir) >= 90)
                {
                    mPerpendicularWallDir = -mPerpendicularWallDir;
                }
                deltaMoveWallDir = Vector3.Project(dir, mPerpendicularWallDir);
                // A snap wall other than the selected wall can override the plain offset.
                if (mAdsorbWall && !mAdsorbWall.ID.Equals(mSelectedWall.ID))
                {
                    // An absolute dot product near 1 means the two walls are parallel. In that
                    // case both corners are projected onto the snap wall's line, so the selected
                    // wall lies along it; otherwise the plain offset is used.
                    float angle = Mathf.Abs(Vector3.Dot(mSelectedWall.GetDirection(), mAdsorbWall.GetDirection()));
                    if (Util.IsFloat3ApproximatelyEqual(angle, 1.0f))
                    {
                        SetCornerPosition(mMoveCornerList[0], mAdsorbWall.ProjectWithOutLimit(mMoveCornerList[0].Position));
                        SetCornerPosition(mMoveCornerList[1], mAdsorbWall.ProjectWithOutLimit(mMoveCornerList[1].Position));
                    }
                    else
                    {
                        for (int i = 0; i < mMoveCornerList.Count; ++i)
                        {
                            SetCornerPosition(mMoveCornerList[i], mCornerPosList_StartMove[i] + deltaMoveWallDir);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < mMoveCornerList.Count; ++i)
                    {
                        SetCornerPosition(mMoveCornerList[i], mCornerPosList_StartMove[i] + deltaMoveWallDir);
                    }
                }
                delta = deltaMoveWallDir;
                Wall.UpdateIconsPos(mSelectedWall);
            }
            Vector3 nextposition = mPickedPos;
            // 如果墙相交或是靠近另一面墙，颜色红色
            if (mLimitMoveWall)
            {
                // The checks stop at the first problem found: overlap of the selected wall,
                // overlap of any wall at either corner, crossings among each corner's walls, and
                // then either corner lying on a snappable corner.
                Wall overlapWall = FloorPlan.current.GetOverlapWall(mSelectedWall);
                if (overlapWall!=null&&!overlapWall.Equals(mSelectedWall))
                {
                    mCannotMove = true;
                }
                for (int i = 0; i < mSelectedWall.StartCorner.Walls.Count; ++i)
                {
                    overlapWall = FloorPlan.current.GetOverlapWall(mSelectedWall.StartCorner.Walls[i]);
                    if (overlapWall != null && !overlapWall.Equals(mSelectedWall.StartCorner.Walls[i]))
                    {
                        mCannotMove = true;
                        break;
                    }
                }
                if(!mCannotMove)
                { 
                    for (int i = 0; i < mSelectedWall.EndCorner.Walls.Count; ++i)
                    {
                        overlapWall = FloorPlan.current.GetOverlapWall(mSelectedWall.EndCorner.Walls[i]);
                        if (overlapWall != null && !overlapWall.Equals(mSelectedWall.EndCorner.Walls[i]))
                        {
                            mCannotMove = true;
                            break;
                        }
                    }
                }
                if(!mCannotMove)
                {
                    Dictionary<Wall, List<Vector3>> intersected = WallsAlgorithm.CalIntersectedInfo(mSelectedWall.StartCorner.Walls);
                    if (intersected.Count > 0)
                    {
                        mCannotMove = true;
                    }
                }
                //交叉的话不允许移动
                if(!mCannotMove)
                {
                    Dictionary<Wall, List<Vector3>> intersected = WallsAlgorithm.CalIntersectedInfo(mSelectedWall.EndCorner.Walls);
                    if (intersected.Count > 0)
                    {
                        mCannotMove = true;
                    }
                }
                if(!mCannotMove)
                {
                    if (AdsorbManager_Ex.GetAdsorbObj<WallCorner>(mMoveCornerList[0].Position) != null || AdsorbManager_Ex.GetAdsorbObj<WallCorner>(mMoveCornerList[1].Position) != null)
                    {
                        mCannotMove=true;
                    }
                }
                // Red marks a blocked move; otherwise OnSelect restores the selected look.
                if (mCannotMove)
                {
                    mSelectedWall.SetColor(Color.red);
                }
                else
                {
                    mSelectedWall.OnSelect();
                }
            }
            // Release ends the drag in every case, by rollback or commit, and then leaves this
            // state.
            if (Input.GetMouseButtonUp(0))
            {
                // Puts the corners back through SetCornerPosition, which issues no command, so the
                // refused drag leaves nothing in the command history.
                if(mCannotMove)
                {
                    for (int i = 0; i < mMoveCornerList.Count; ++i)
                    {
                        SetCornerPosition(mMoveCornerList[i], mCornerPosList_StartMove[i]);
                    }
                    mSelectedWall.OnSelect();
                    mSelectedWall.StartCorner.PickEnabled = true;
                    mSelectedWall.EndCorner.PickEnabled = true;
                    mSelectedWall.PickEnabled = true;
                }
                else if (mMoveCornerList.Count > 0)
                {
                    // The corners already sit at their dragged positions. Each command gets the
                    // total offset; for example, a corner that started at (2,0,5) and is now at
                    // (2,0,3) gets (0,0,-2).
                    mStartMovePos = Vector3.zero;
                    // Everything up to Commit, including merges, room rebuilds and door or window
                    // removals, is grouped under one "Move Wall" command.
                    CommandManager.Instance.Begin("Move Wall");
                    for (int i = 0; i < mMoveCornerList.Count; ++i)
                    {
                        CmdUtil.MoveWallCornerByCmd(mMoveCornerList[i], mMoveCornerList[i].Position - mCornerPosList_StartMove[i]);
                    }
                    BuildCornersRelateInfo(mMoveCornerList);
                    List<Wall> walls = new List<Wall>();
                    List<Vector2[]> pathPointsV2List = new List<Vector2[]>();
                    // Looks for a corner to snap to at each final corner position.
                    WallCorner adsorbCorner0 = AdsorbManager_Ex.GetAdsorbObj<WallCorner>(mMoveCornerList[0].Position);
                    WallCorner adsorbCorner1 = AdsorbManager_Ex.GetAdsorbObj<WallCorner>(mMoveCornerList[1].Position);
                    //计算是否不移动吸附到其他墙上
                    if(adsorbCorner0!=null)
                    {
                        // A snap is kept only when the direction from the start position to the
                        // snap corner has a dot product of exactly 0 or 1 with the normal. For
                        // example, with normal (0,0,1), a target at start+(0,0,2) gives 1 and is
                        // kept, while one at start+(1,0,1) gives about 0.707 and is dropped.
                        Vector3 adsorbWallDir=adsorbCorner0.Position- mCornerPosList_StartMove[0];
                        adsorbWallDir.Normalize();
                        float deltaAngle = Vector3.Dot(adsorbWallDir, mPerpendicularWallDir);
                        if (!deltaAngle.Equals(0.0f) && !deltaAngle.Equals(1.0f))
                        {
                            adsorbCorner0 = null;
                        }
                    }
                    if (adsorbCorner1 != null)
                    {
                        // The same filter is applied to the end corner's snap, measured from the
                        // end corner's start position.
                        Vector3 adsorbWallDir = adsorbCorner1.Position - mCornerPosList_StartMove[1];
                        adsorbWallDir.Normalize();
                        float deltaAngle = Vector3.Dot(adsorbWallDir, mPerpendicularWallDir);
                        if (!deltaAngle.Equals(0.0f) && !deltaAngle.Equals(1.0f))
                        {
                            adsorbCorner1 = null;
                        }
                    }
                    // Picking is restored before the merges so the wall and corners can be picked
                    // again after the state changes.
                    mSelectedWall.StartCorner.PickEnabled = true;
                    mSelectedWall.EndCorner.PickEnabled = true;
                    mSelectedWall.PickEnabled = true;
                    //是否发生了合并
                    if (adsorbCorner0!=null&&adsorbCorner1==null)
                    {
                        // Only the start side snapped. That corner is merged into the snap corner,
                        // and the other corner is moved so the wall keeps its length along
                        // mMoveWallDir. For example, a snap at (4,0,0) with dir (1,0,0) and length
                        // 3 puts the other corner at (7,0,0).
                        Vector3 leftOrRightPos;
                        if (mMoveCornerList[0].Equals(mSelectedWall.StartCorner))
                        {
                            leftOrRightPos = adsorbCorner0.Position + mMoveWallDir * mSelectedWall.Length;
                        }
                        else
                        {
                            leftOrRightPos = adsorbCorner0.Position - mMoveWallDir * mSelectedWall.Length;
                        }
                        // After the merge, the list entry points at the surviving snap corner, so
                        // the later wall gathering uses the corner that now exists.
                        walls = CmdUtil.MergeCornerByCmd(mMoveCornerList[0], adsorbCorner0, ref pathPointsV2List);
                        mMoveCornerList[0] = adsorbCorner0;
                        // The command records the move to leftOrRightPos, and SetCornerPosition
                        // rebuilds the corner and its neighbours there.
                        CmdUtil.MoveWallCornerByCmd(mMoveCornerList[1],
                            leftOrRightPos - mMoveCornerList[1].Position);
                        SetCornerPosition(mMoveCornerList[1], leftOrRightPos);
                    }
                    else if (adsorbCorner0 == null && adsorbCorner1 != null)
                    {
                        // This mirrors the case above for a snap on the end side only: the end
                        // corner merges and the start corner is placed one wall length away.
                        Vector3 leftOrRightPos;
                        if (mMoveCornerList[1].Equals(mSelectedWall.StartCorner))
                        {
                            leftOrRightPos = adsorbCorner1.Position + mMoveWallDir * mSelectedWall.Length;
                        }
                        else
                        {
                            leftOrRightPos = adsorbCorner1.Position - mMoveWallDir * mSelectedWall.Length;
                        }
                        walls = CmdUtil.MergeCornerByCmd(mMoveCornerList[1], adsorbCorner1, ref pathPointsV2List);
                        mMoveCornerList[1] = adsorbCorner1;
                        CmdUtil.MoveWallCornerByCmd(mMoveCornerList[0],
                            leftOrRightPos - mMoveCornerList[0].Position);
                        SetCornerPosition(mMoveCornerList[0], leftOrRightPos);
                    }
                    else if (adsorbCorner0 != null && adsorbCorner1 != null)
                    {
                        // Both sides snapped. If the line between the two snap corners has a dot
                        // product of exactly 0 with the normal, both corners merge; otherwise only
                        // one side merges.
                        Vector3 dir = adsorbCorner1.Position - adsorbCorner0.Position;
                        dir.Normalize();
                        if (Vector3.Dot(dir,mPerpendicularWallDir).Equals(0.0f))
                        {
                            walls = CmdUtil.MergeCornerByCmd(mMoveCornerList[0], adsorbCorner0, ref pathPointsV2List);
                            walls = CmdUtil.MergeCornerByCmd(mMoveCornerList[1], adsorbCorner1,ref pathPointsV2List);
                            mMoveCornerList[1] = adsorbCorner1;
                            mMoveCornerList[0] = adsorbCorner0;
                        }
                        else
                        {
                            // Only the nearer snap is used. For example, dist0 0.3 and dist1 0.1
                            // merge corner 1 and place corner 0 one wall length away.
                            float dist0 = Vector3.Distance(adsorbCorner0.Position, mMoveCornerList[0].Position);
                            float dist1 = Vector3.Distance(adsorbCorner1.Position, mMoveCornerList[1].Position);
                            if(dist0> dist1)
                            {
                                Vector3 leftOrRightPos;
                                if (mMoveCornerList[1].Equals(mSelectedWall.StartCorner))
                                {
                                    leftOrRightPos = adsorbCorner1.Position + mMoveWallDir * mSelectedWall.Length;
                                }
                                else
                                {
                                    leftOrRightPos = adsorbCorner1.Position - mMoveWallDir * mSelectedWall.Length;
                                }
                                walls = CmdUtil.MergeCornerByCmd(mMoveCornerList[1], adsorbCorner1, ref pathPointsV2List);
                                mMoveCornerList[1] = adsorbCorner1;
                                CmdUtil.MoveWallCornerByCmd(mMoveCornerList[0],
                                    leftOrRightPos - mMoveCornerList[0].Position);
                                SetCornerPosition(mMoveCornerList[0], leftOrRightPos);
                            }
                            else
                            {
                                Vector3 leftOrRightPos;
                                if (mMoveCornerList[0].Equals(mSelectedWall.StartCorner))
                                {
                                    leftOrRightPos = adsorbCorner0.Position + mMoveWallDir * mSelectedWall.Length;
                                }
                                else
                                {
                                    leftOrRightPos = adsorbCorner0.Position - mMoveWallDir * mSelectedWall.Length;
                                }
                                walls = CmdUtil.MergeCornerByCmd(mMoveCornerList[0], adsorbCorner0, ref pathPointsV2List);
                                mMoveCornerList[0] = adsorbCorner0;
                                CmdUtil.MoveWallCornerByCmd(mMoveCornerList[1],
                                    leftOrRightPos - mMoveCornerList[1].Position);
                                SetCornerPosition(mMoveCornerList[1], leftOrRightPos);
                            }
                        }
                    }
                    // Gathers the walls at the final corners, which may be merged targets, and
                    // regenerates rooms from them inside the same command group.
                    List<Wall> oldWalls = new List<Wall>();
                    for (int i = 0; i < mMoveCornerList.Count; ++i)
                    {
                        oldWalls = Util.MergeList(oldWalls, mMoveCornerList[i].Walls);
                    }
                    CmdUtil.GenerateAllRoomsByCmd(oldWalls);
                    // 对不适合的门窗进行清除
                    for (int i=0;i< mMoveWallList.Count;++i)
                    {
                        // Doors or windows whose position no longer lies on a moved wall are
                        // destroyed.
                        ClearUnFitDoorOrWins(mMoveWallList[i]);
                    }
                    CommandManager.Instance.Commit();
                    // Cleared after commit so a later release with no fresh init moves nothing.
                    mMoveWallList.Clear();
                }
                // With something still selected, the flow returns to the icon selection state;
                // otherwise it falls back to plain selection.
                if (Selector.Instance.SelectedList.Count != 0)
                {
                    ToolBoxPanel.Instance.ChangePreSelectButtonState();
                    StateManager.Instance.ChangeState("SelectMoveWallIconState");
                }
                else
                {
                    StateManager.Instance.ChangeState("SelectState");
                }
            }
        }
        /// <summary>
        /// Per-frame handler for HORIZONTAL drags: slides the one grabbed corner along the wall's
        /// own direction, tints blocked walls, and on release rolls back or commits with at most
        /// one merge.
        /// </summary>
        private void ProcessHorizontalMoveWall()
        {
            PuttingCursor.Instance.Show(true, CursorType.HAND, mPickedPos);
            mPickedPos = GetHorizontalPickPos();
            // Vector3.zero is what GetHorizontalPickPos returns when the ray misses the floor
            // plane, so that frame is skipped entirely, including any release.
            if (mPickedPos.Equals(Vector3.zero))
            {
                return;
            }
            Vector3 delta = mPickedPos - mStartMovePos;
            mCannotMove = false;
            if (mLimitMoveCorner)
            {
                // This check runs before this frame's move, so it judges the corner's walls at the
                // previous frame's positions.
                WallCorner corner = mMoveCornerList[0];
                for (int i = 0; i < corner.Walls.Count; ++i)
                {
                    Wall overlapWall = FloorPlan.current.GetOverlapWall(corner.Walls[i]);
                    if (overlapWall != null && !overlapWall.Equals(corner.Walls[i]))
                    {
                        mCannotMove = true;
                        break;
                    }
                }
                if(!mCannotMove)
                {
                    Dictionary<Wall, List<Vector3>> intersected = WallsAlgorithm.CalIntersectedInfo(corner.Walls);
                    if (intersected.Count > 0)
                    {
                        mCannotMove = true;
                    }
                }
                // Every wall at the corner is tinted each frame, red if blocked and white
                // otherwise, so the tint tracks the current state.
                for (int i = 0; i < corner.Walls.Count; ++i)
                {
                    Wall wall = corner.Walls[i];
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
            //移动
            if (Input.GetMouseButton(0) && delta.magnitude > 0.01f && mMoveWallList.Count > 0)
            {
                // Only the part of the drag along the wall counts. For example, dir (1,0,0) and
                // delta (0.5,0,2) give (0.5,0,0), which lengthens or shortens the wall.
                Vector3 deltaMoveWallDir;
                Vector3 dir = delta;
                deltaMoveWallDir = Vector3.Project(dir, mMoveWallDir);
                for (int i = 0; i < mMoveCornerList.Count; ++i)
                {
                    SetCornerPosition(mMoveCornerList[i], mCornerPosList_StartMove[i] + deltaMoveWallDir);
                }
                delta = deltaMoveWallDir;
                Wall.UpdateIconsPos(mSelectedWall);
            }
            Vector3 nextposition = mPickedPos;
            // 如果墙相交或是靠近另一面墙，颜色红色
            if (mLimitMoveWall)
            {
                // The same limit checks as in the vertical handler, run only when mLimitMoveWall
                // is set.
                Wall overlapWall = FloorPlan.current.GetOverlapWall(mSelectedWall);
                if (overlapWall != null && !overlapWall.Equals(mSelectedWall))
                {
                    mCannotMove = true;
                }
                for (int i = 0; i < mSelectedWall.StartCorner.Walls.Count; ++i)
                {
                    overlapWall = FloorPlan.current.GetOverlapWall(mSelectedWall.StartCorner.Walls[i]);
                    if (overlapWall != null && !overlapWall.Equals(mSelectedWall.StartCorner.Walls[i]))
                    {
                        mCannotMove = true;
                        break;
                    }
                }
                if (!mCannotMove)
                {
                    for (int i = 0; i < mSelectedWall.EndCorner.Walls.Count; ++i)
                    {
                        overlapWall = FloorPlan.current.GetOverlapWall(mSelectedWall.EndCorner.Walls[i]);
                        if (overlapWall != null && !overlapWall.Equals(mSelectedWall.EndCorner.Walls[i]))
                        {
                            mCannotMove = true;
                            break;
                        }
                    }
                }
                if (!mCannotMove)
                {
                    Dictionary<Wall, List<Vector3>> intersected = WallsAlgorithm.CalIntersectedInfo(mSelectedWall.StartCorner.Walls);
                    if (intersected.Count > 0)
                    {
                        mCannotMove = true;
                    }
                }
                //交叉的话不允许移动
                if (!mCannotMove)
                {
                    Dictionary<Wall, List<Vector3>> intersected = WallsAlgorithm.CalIntersectedInfo(mSelectedWall.EndCorner.Walls);
                    if (intersected.Count > 0)
                    {
                        mCannotMove = true;
                    }
                }
                if (!mCannotMove)
                {
                    if (AdsorbManager_Ex.GetAdsorbObj<WallCorner>(mMoveCornerList[0].Position) != null || AdsorbManager_Ex.GetAdsorbObj<WallCorner>(mMoveCornerList[1].Position) != null)
                    {
                        mCannotMove = true;
                    }
                }
            }
            // Applied every frame here, unlike the vertical handler, which tints only inside the
            // limit block.
            if (mCannotMove)
            {
                mSelectedWall.SetColor(Color.red);
            }
            else
            {
                mSelectedWall.OnSelect();
            }
            if (Input.GetMouseButtonUp(0))
            {
                // Rollback also resets the corner's walls to white, since the per-frame tint may
                // have left them red.
                if(mCannotMove)
                {
                    for (int i = 0; i < mMoveCornerList.Count; ++i)
                    {
                        SetCornerPosition(mMoveCornerList[i], mCornerPosList_StartMove[i]);
                    }
                    mSelectedWall.StartCorner.PickEnabled = true;
                    mSelectedWall.EndCorner.PickEnabled = true;
                    mSelectedWall.PickEnabled = true;
                    WallCorner corner = mMoveCornerList[0];
                    for (int i = 0; i < corner.Walls.Count; ++i)
                    {
                        Wall wall = corner.Walls[i];
                        wall.SetColor(Color.white);
                    }
                    mSelectedWall.OnSelect();
                }
                else if (mMoveCornerList.Count > 0)
                {
                    mStartMovePos = Vector3.zero;
                    CommandManager.Instance.Begin("Move Wall");
                    for (int i = 0; i < mMoveCornerList.Count; ++i)
                    {
                        // Records the grabbed corner's total offset as a command, as in the
                        // vertical commit.
                        CmdUtil.MoveWallCornerByCmd(mMoveCornerList[i], mMoveCornerList[i].Position - mCornerPosList_StartMove[i]);
                    }
                    BuildCornersRelateInfo(mMoveCornerList);
                    List<Wall> walls = new List<Wall>();
                    List<Vector2[]> pathPointsV2List = new List<Vector2[]>();
                    // Only the grabbed corner can snap in this mode, and it is filtered with the
                    // same 0-or-1 dot test against the normal.
                    WallCorner adsorbCorner = AdsorbManager_Ex.GetAdsorbObj<WallCorner>(mMoveCornerList[0].Position);
                    //计算是否不移动吸附到其他墙上
                    if (adsorbCorner != null)
                    {
                        Vector3 adsorbWallDir = adsorbCorner.Position - mCornerPosList_StartMove[0];
                        adsorbWallDir.Normalize();
                        float deltaAngle = Vector3.Dot(adsorbWallDir, mPerpendicularWallDir);
                        if (!deltaAngle.Equals(0.0f) && !deltaAngle.Equals(1.0f))
                        {
                            adsorbCorner = null;
                        }
                    }
                    mSelectedWall.StartCorner.PickEnabled = true;
                    mSelectedWall.EndCorner.PickEnabled = true;
                    mSelectedWall.PickEnabled = true;
                    mSelectedWall.OnSelect();
                    //是否发生了合并
                    if (adsorbCorner != null)
                    {
                        Vector3 leftOrRightPos;
                        if (mMoveCornerList[0].Equals(mSelectedWall.StartCorner))
                        {
                            leftOrRightPos = adsorbCorner.Position + mMoveWallDir * mSelectedWall.Length;
                        }
                        else
                        {
                            leftOrRightPos = adsorbCorner.Position - mMoveWallDir * mSelectedWall.Length;
                        }
                        // The grabbed corner merges into the snap corner, and the list entry is
                        // switched to the survivor for the room rebuild below.
                        walls = CmdUtil.MergeCornerByCmd(mMoveCornerList[0], adsorbCorner, ref pathPointsV2List);
                        mMoveCornerList[0] = adsorbCorner;
                    }
                    List<Wall> oldWalls = new List<Wall>();
                    for (int i = 0; i < mMoveCornerList.Count; ++i)
                    {
                        oldWalls = Util.MergeList(oldWalls, mMoveCornerList[i].Walls);
                    }
                    // Rooms are regenerated from the walls at the final corner within the same
                    // "Move Wall" group.
                    CmdUtil.GenerateAllRoomsByCmd(oldWalls);
                    // 对不适合的门窗进行清除
                    for (int i = 0; i < mMoveWallList.Count; ++i)
                    {
                        ClearUnFitDoorOrWins(mMoveWallList[i]);
                    }
                    CommandManager.Instance.Commit();
                    mMoveWallList.Clear();
                }
                // Leaves the state the same way as the vertical handler, by whether a selection
                // remains.
                if(Selector.Instance.SelectedList.Count != 0)
                {
                    StateManager.Instance.ChangeState("SelectMoveWallIconState");
                }
                else
                {
                    StateManager.Instance.ChangeState("SelectState");
                }
            }
        }
        /// <summary>
        /// Casts the mouse ray onto a horizontal plane through the floor plan's origin. For
        /// example, a ray from (0,10,0) pointing straight down onto a plane at height 0 hits at
        /// distance 10, giving (0,0,0). A miss returns Vector3.zero.
        /// </summary>
        private Vector3 GetHorizontalPickPos()
        {
            Vector3 pos = Input.mousePosition;
            pos.z= 0.0f;
            Ray ray = Global.mainCamera.ScreenPointToRay(pos);
            Vector3 hitPos=Vector3.zero;
            Plane floorPlane = new Plane(Vector3.up, FloorPlan.current.transform.position);
            float distance = 0.0f;//这个距离是射线开始到击中点的距离
            //当指定射线击中平面时，该方法返回 true；否则返回 false
            if (floorPlane.Raycast(ray, out distance))
            {
                //获取射线碰撞点
                hitPos = ray.GetPoint(distance);
            }
            return hitPos;
        }
        /// <summary>
        /// Collects the doors and windows that no longer lie on the wall first, then destroys each
        /// one with a command. The scan reads the list before any command runs, and the destroys
        /// join the open command group.
        /// </summary>
        private void ClearUnFitDoorOrWins(Wall wall)
        {
            List<DoorOrWindow> doorOrWins =wall.doorOrWinList;
            List<DoorOrWindow> failDoorOrWins = new List<DoorOrWindow>();
            for (int i = doorOrWins.Count - 1; i > -1; --i)
            {
                if (!wall.IsPointOnWall(doorOrWins[i].Position))
                {
                    failDoorOrWins.Add(doorOrWins[i]);
                }
            }
            for (int i = 0; i < failDoorOrWins.Count; ++i)
            {
                CommandManager.Instance.Execute(new CmdDestroyDoorOrWin(failDoorOrWins[i]));
            }
        }
        /// <summary>
        /// Refreshes the pick point and the snap wall and corner every frame. While the mouse is
        /// over the GUI, dragging is skipped and the alignment, cursor and snap state are cleared.
        /// </summary>
        private void Update()
        {
            StateUtil.UpdateWallsTextPos();
            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mPickedPos = mPickedInfo.PickedPos;
            mPickedOrgPos = mPickedInfo.PickedOrgPos;
            mAdsorbWall =StateUtil.GetAdsorbWall(mPickedPos);
            mAdsorbWallCorner = StateUtil.GetAdsorbWallCorner(mPickedPos) as WallCorner;
            bool mouseOverGUI = GUIManager.Instance.IsMouseOverAny();
            if(!mouseOverGUI)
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
        /// Shows the hand cursor only when a wall or corner is in snap range. The drag handlers
        /// then show it again at the pick point on every frame they run.
        /// </summary>
        private void UpdateCursor()
        {
            //显示颜色球
            if (mAdsorbWallCorner!=null||mAdsorbWall!=null)
            {
                PuttingCursor.Instance.Show(true, CursorType.HAND, mPickedPos);
            }
            else
            {
                PuttingCursor.Instance.Show(false);
            }
        }
        /// <summary>
        /// Drops the selected wall while the selector is drawing a rectangle, then sends the frame
        /// to the handler for the current moveType.
        /// </summary>
        protected void _Update()
        {
            if (Selector.Instance.drawRectangle)
            {
                mSelectedWall = null;
            }
            UpdateCursor();
            if (moveType == MoveType.VERTICAL)
            {
                ProcessVerticalMoveWall();
            }
            else
            {
                ProcessHorizontalMoveWall();
            }
        }
        #region 移动墙的部分参数定义
        /// <summary>
        /// Latest pick result; Update refreshes it each frame from StateUtil.
        /// </summary>
        private PickedInfo mPickedInfo;
        /// <summary>
        /// Current pick point used for the cursor and the snap queries. The handlers overwrite it
        /// with the floor-plane hit point.
        /// </summary>
        private Vector3 mPickedPos;
        private Vector3 mPickedOrgPos;
        /// <summary>
        /// The wall being dragged, resolved to a parent wall for node or element picks, and cleared
        /// on disable.
        /// </summary>
        private Wall mSelectedWall;
        /// <summary>
        /// Wall in snap range of the pick point. The vertical handler aligns onto it when it is
        /// parallel to the selected wall.
        /// </summary>
        private Wall mAdsorbWall;
        private WallCorner mAdsorbWallCorner;
        /// <summary>
        /// Floor-plane point where the drag started. The drag offset is the current point minus
        /// this, and it is reset to zero on commit.
        /// </summary>
        private Vector3 mStartMovePos = Vector3.zero;
        private Vector3 startScreenPos = Vector3.zero;
        /// <summary>
        /// Set during a frame when the move is blocked; on release it decides between rollback and
        /// commit.
        /// </summary>
        private bool mCannotMove = false;
        private GameObject iconObj;
        #endregion
    }
}
