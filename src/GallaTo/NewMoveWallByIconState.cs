/*
 * Runs the drag that starts when the user grabs one of a selected wall's move icons, and turns it
 * into an undoable wall edit. OnEnable reads the icon name from StateManager.Instance.Param and
 * picks a mode. A "Left" or "Right" icon slides both corners of the wall sideways. A "Start" or
 * "End" icon slides one corner along the wall. The matching Init method records the moving corners
 * with their starting positions as parallel lists. Each frame Update refreshes the pick point and
 * snap targets, then _Update hands off to ProcessVerticalMoveWall or ProcessHorizontalMoveWall.
 * These move corners live, and on mouse release either restore them or commit one "Move Wall"
 * command, then switch state.
 */
using UnityEngine;
using System.Collections.Generic;
using Dranonor;
using System.Linq;

namespace GallaTo
{
	public class NewMoveWallByIconState : MonoBehaviour
	{
		/// <summary>
		/// When set, both Process methods run the full check for overlaps, intersections and nearby
		/// corners, which can block the move.
		/// </summary>
		bool mLimitMoveWall = false;
		/// <summary>
		/// When set, ProcessHorizontalMoveWall checks the walls at the dragged corner for overlap
		/// or intersection before moving it, and colours them red or white.
		/// </summary>
		bool mLimitMoveCorner = true;
		/// <summary>
		/// Set from the icon name in OnEnable; _Update uses it each frame to choose which Process
		/// method runs.
		/// </summary>
		MoveType moveType = MoveType.VERTICAL;
		PickedInfo mPickedInfo;
		Vector3 mPickedPos;
		Vector3 mPickedOrgPos;
		Wall mSelectedWall;
		/// <summary>
		/// Snap targets near the pick point, refreshed every frame in Update; mAdsorbWall drives
		/// the parallel-wall snap in vertical mode.
		/// </summary>
		Wall mAdsorbWall = null;
		WallCorner mAdsorbWallCorner = null;
		/// <summary>
		/// Floor-plane point where the drag started; each frame's offset is the current pick point
		/// minus this.
		/// </summary>
		Vector3 mStartMovePos = Vector3.zero;
		Vector3 startScreenPos;
		/// <summary>
		/// Parallel to mMoveCornerList by index: entry i is the start position of corner i, used to
		/// build offsets, restore on a blocked move and compute command deltas.
		/// </summary>
		List<Vector3> mCornerPosList_StartMove = new List<Vector3>();
		List<WallCorner> mMoveCornerList = new List<WallCorner>();
		List<Wall> mMoveWallList = new List<Wall>();
		/// <summary>
		/// One entry per wall in mMoveWallList, in the same order, taken from each wall's
		/// PathPointsV2 when the drag begins.
		/// </summary>
		List<Vector2[]> mMoveWallPathPointsV2List = new List<Vector2[]>();
		Vector3 mMoveWallDir = Vector3.zero;
		/// <summary>
		/// Cross(dir, up), normalised; for a wall along (1,0,0) this gives (0,0,1), the axis of a
		/// vertical move. ProcessVerticalMoveWall may flip its sign.
		/// </summary>
		Vector3 mPerpendicularWallDir = Vector3.zero;
		/// <summary>
		/// Reset to false every frame, then set by the checks; on mouse release it chooses restore
		/// or commit.
		/// </summary>
		bool mCannotMove = false;
		GameObject iconObj;

		/// <summary>
		/// VERTICAL moves the whole wall perpendicular to itself; the two HORIZONTAL values move
		/// only the start or end corner along the wall's direction.
		/// </summary>
		enum MoveType
		{
			VERTICAL,
			HORIZONTAL_START,
			HORIZONTAL_END,
		}

		/// <summary>
		/// Expects at least one selected object and a string Param naming the icon. Index [0] of
		/// SelectedList and IndexOf on Param both need them.
		/// </summary>
		void OnEnable()
		{
			// The snapshot is taken before the selector is disabled, while the current selection
			// still stands.
			Selector.Instance.Snapshot();

			SelectMoveWallIconState.UpdatePickPos(FloorPlan.current as FloorPlan, out mPickedInfo);
			mPickedPos = mPickedInfo.PickedPos;
			mPickedOrgPos = mPickedInfo.PickedOrgPos;

			Selector.Instance.enabled = false;
			Selector.Instance.EnableRectangle = false;
			mSelectedWall = Selector.Instance.SelectedList[0].GetComponent<Wall>();
			StateUtil.InitRegisterEvent();
			StateUtil.ShowWallLengthText(true);
			Wall.EnableAllLengthText = true;

			string iconStr = StateManager.Instance.Param as string;
			// "Right" and "Left" are tested first, so a name holding both "Left" and "Start" gives
			// a vertical move; any other name without "Start" means the end corner.
			if (iconStr.IndexOf("Right") != -1
				|| iconStr.IndexOf("Left") != -1)
			{
				moveType = MoveType.VERTICAL;
				InitVerticalMoveWall();
			}
			else
			{
				if (iconStr.IndexOf("Start") != -1)
					moveType = MoveType.HORIZONTAL_START;
				else
					moveType = MoveType.HORIZONTAL_END;
				InitHorizontalMoveWall();
			}

			// Icons are shown and placed only after Init has resolved mSelectedWall, so they sit
			// on the wall actually being moved.
			Wall.ShowIcons(true);
			Wall.UpdateIconsPos(mSelectedWall);                                                             
			// The dragged icon is found by its name and grows to 1.5 times Wall.OrgScale over 0.2
			// seconds.
			iconObj = GameObject.Find(iconStr);
			Vector3 oldScale = Wall.OrgScale;
			iTween.ScaleTo(iconObj, 1.5f * oldScale, 0.2f);
			// Runs after Init, because the highlight loop walks mMoveWallList, which Init fills.
			ShowMoveWallSelectCube(true);
			// Left-button camera input is turned off so dragging the icon does not orbit the view;
			// OnDisable turns it back on.
			OrbitCamera.Instance.enableLBInput = false;
		}

		/// <summary>
		/// Undoes what OnEnable set up. The select cubes are hidden before mMoveWallList is
		/// cleared, because once the list is empty ShowMoveWallSelectCube would reach no walls.
		/// </summary>
		void OnDisable()
		{
			ShowMoveWallSelectCube(false);
			mSelectedWall = null;
			mMoveWallList.Clear();
			PuttingCursor.Instance.Show(false);
			StateUtil.ClearAlign();
			StateUtil.ClearRegisterEvent();
			Selector.Instance.EnableRectangle = true;
			Selector.Instance.enabled = true;
			StateUtil.ShowWallLengthText(false);
			Wall.EnableAllLengthText = false;
			Wall.ShowIcons(false);

			if (MiniMenu.Instance != null)
			{ 
				MiniMenu.Instance.UpdateWallMenuPos();
			}
			OrbitCamera.Instance.enableLBInput = true;
		}

		/// <summary>
		/// Prepares a one-corner drag: mMoveCornerList and mCornerPosList_StartMove each get a
		/// single entry, and the moving walls are that corner's walls.
		/// </summary>
		void InitHorizontalMoveWall()
		{
			mMoveWallList.Clear();
			mMoveCornerList.Clear();
			mMoveWallPathPointsV2List.Clear();
			mCornerPosList_StartMove.Clear();
			mStartMovePos = GetHorizontalPickPos();
			// Screen position at drag start, stored only in this mode.
			startScreenPos = Input.mousePosition;
			if(Selector.Instance.SelectedList.Count > 0)
			{
				Wall selectedWall = Selector.Instance.SelectedList[0].GetComponent<Wall>();
				// If the selected object is a left or right select cube, its parent wall is used
				// instead, so the corners always come from a real wall.
				if(selectedWall.ClsID == ClsID.WALL_SELECTCUBE_LEFT 
					|| selectedWall.ClsID == ClsID.WALL_SELECTCUBE_RIGHT)
				{
					mSelectedWall = selectedWall.ParentObject as Wall;
				}
				else
				{
					mSelectedWall = selectedWall;
				}
				mSelectedWall.PickEnabled = false;
			}

			if(moveType == MoveType.HORIZONTAL_START)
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
			// The wall and both its corners are made unpickable so picking during the drag does
			// not hit the objects being moved; the release branches turn picking back on.
			mSelectedWall.PickEnabled = false;
			mSelectedWall.StartCorner.PickEnabled = false;
			mSelectedWall.EndCorner.PickEnabled = false;
			for(int i = 0; i < mMoveWallList.Count; ++i)
			{
				Wall wall = mMoveWallList[i];
				mMoveWallPathPointsV2List.Add(wall.PathPointsV2);
			}
			// The wall direction is read here, before any corner moves, so the drag axis stays
			// fixed for the whole drag.
			mMoveWallDir = mSelectedWall.GetDirection();
			mPerpendicularWallDir = Vector3.Cross(mMoveWallDir, Vector3.up);
			mPerpendicularWallDir.Normalize();
		}

		/// <summary>
		/// Prepares a two-corner drag: mMoveCornerList holds StartCorner at index 0 and EndCorner
		/// at index 1, with start positions in the same order.
		/// </summary>
		void InitVerticalMoveWall()
		{
			mMoveWallList.Clear();
			mMoveCornerList.Clear();
			mMoveWallPathPointsV2List.Clear();
			mCornerPosList_StartMove.Clear();
			mStartMovePos = GetHorizontalPickPos();
			if(Selector.Instance.SelectedList.Count > 0)
			{
				Wall selectedWall = Selector.Instance.SelectedList[0].GetComponent<Wall>();
				if(selectedWall.ClsID == ClsID.WALL_SELECTCUBE_LEFT 
					|| selectedWall.ClsID == ClsID.WALL_SELECTCUBE_RIGHT)
				{
					mSelectedWall = selectedWall.ParentObject as Wall;
				}
				else
				{
					mSelectedWall = selectedWall;
				}
				mSelectedWall.PickEnabled = false;
			}
			mMoveWallList = mSelectedWall.StartCorner.Walls;
			mMoveCornerList.Add(mSelectedWall.StartCorner as WallCorner);
			mCornerPosList_StartMove.Add(mSelectedWall.StartCorner.Position);
			mCornerPosList_StartMove.Add(mSelectedWall.EndCorner.Position);
			mMoveCornerList.Add(mSelectedWall.EndCorner as WallCorner);
			mSelectedWall.PickEnabled = false;
			mSelectedWall.StartCorner.PickEnabled = false;
			mSelectedWall.EndCorner.PickEnabled = false;
			// Adds end-corner walls not already present, so a wall joined to both corners, such as
			// the selected wall, appears only once.
			for(int i = 0; i < mSelectedWall.EndCorner.Walls.Count; ++i)
			{
				Wall wall = mSelectedWall.EndCorner.Walls[i];
				if(!mMoveWallList.Contains(wall))
					mMoveWallList.Add(wall);
			}
			for(int i = 0; i < mMoveWallList.Count; ++i)
			{
				Wall wall = mMoveWallList[i];
				mMoveWallPathPointsV2List.Add(wall.PathPointsV2);
			}
			mMoveWallDir = mSelectedWall.GetDirection();
			mPerpendicularWallDir = Vector3.Cross(mMoveWallDir, Vector3.up);
			mPerpendicularWallDir.Normalize();
		}
		/// <summary>
		/// Turns the select cube on or off for every moving wall except the selected one.
		/// </summary>
		void ShowMoveWallSelectCube(bool flag)
		{
			for(int i = 0; i < mMoveWallList.Count; ++i)
			{
				if(mSelectedWall == mMoveWallList[i])
					continue;
				mMoveWallList[i].ShowSelectCube(flag);
			}
		}

		//设置某个位置
		protected void SetCornerPosition(WallCorner corner, Vector3 pos)
		{
			corner.Position = pos;
			for(int i = 0; i < corner.Walls.Count; ++i)
			{
				corner.Walls[i].CalSelectCubeInfo();
				corner.Walls[i].UpdateLenTextContent();
			}
		}

		/// <summary>
		/// Rebuilds geometry around moved corners. It gathers each given corner plus the far corner
		/// of every wall on it, builds all those corners first, then builds every wall on them
		/// along with its door and window info. A corner reached twice is built twice.
		/// </summary>
		protected void BuildCornersRelateInfo(List<WallCorner> corners)
		{
			List<WallCorner> retCorners = new List<WallCorner>();
			for(int i = 0; i < corners.Count; ++i)
			{
				WallCorner corner = corners[i];
				retCorners.Add(corner);
				for(int j = 0; j < corner.Walls.Count; ++j)
				{
					Wall wall = corner.Walls[j];
					retCorners.Add(wall.GetAnothorCorner(corner) as WallCorner);
				}
			}
			for(int i = 0; i < retCorners.Count; ++i)
			{
				retCorners[i].Build();
			}
			for(int i = 0; i < retCorners.Count; ++i)
			{
				List<Wall> temp = retCorners[i].Walls;
				for(int j = 0; j < temp.Count; ++j)
				{
					temp[j].Build();
					temp[j].BuildAboutDoorOrWinsInfo();
				}
			}
		}

		/// <summary>
		/// Each frame it projects the mouse offset onto the perpendicular axis and moves both
		/// corners. It may snap them onto a parallel wall and may flag the move as blocked. On
		/// release it either restores the corners or commits the move, merging any corners it
		/// snapped to.
		/// </summary>
		void ProcessVerticalMoveWall()
		{
			PuttingCursor.Instance.Show(true, CursorType.HAND, mPickedPos);
			mPickedPos = GetHorizontalPickPos();
			Vector3 offser = mPickedPos - mStartMovePos;
			mCannotMove = false;
			// Corners move only while the left button is held, the offset exceeds 0.01 units and
			// there are walls to move.
			if(Input.GetMouseButton(0)
			   && offser.magnitude > 0.01f
			   && mMoveWallList.Count > 0)
			{
				//再根据阵列方向，计算一个限定的移动距离offser，保证只能沿着客厅阵列的方向移动
				Vector3 projectedOffset;
				Vector3 limitOffset = offser;
				//如果projectCutOffset向量方向跟墙体法线向量的夹角大于90度那么
				//说明方向相反，需要计算其反向向量
				if(Vector3.Angle(limitOffset, mPerpendicularWallDir) >= 90)
				{
					mPerpendicularWallDir = -mPerpendicularWallDir;
				}
				projectedOffset = Vector3.Project(limitOffset, mPerpendicularWallDir);

				// Snaps only to a wall other than the selected one, compared by ID.
				if(mAdsorbWall != null 
				   && !mAdsorbWall.ID.Equals(mSelectedWall.ID))
				{
					//判断吸附墙体与修改墙体是否平行
					float parellelValue = Mathf.Abs(Vector3.Dot(mSelectedWall.GetDirection(),
					                                           mAdsorbWall.GetDirection()));
					// An absolute dot of about 1 means the walls are parallel, so both corners are
					// projected onto the target wall's line and the moved wall lands on it.
					if(Util.IsFloat3ApproximatelyEqual(parellelValue, 1.0f))
					{
						// 修改形状墙体与目标墙体平行，则会修改两个端点的位置，来实现移动
						SetCornerPosition(mMoveCornerList[0],
						                  mAdsorbWall.ProjectWithOutLimit(mMoveCornerList[0].Position));
						SetCornerPosition(mMoveCornerList[1],
						                  mAdsorbWall.ProjectWithOutLimit(mMoveCornerList[1].Position));
					}
					else
					{
						//不平行，则采用原来的移动函数
						for(int i = 0; i < mMoveCornerList.Count; ++i)
						{
							SetCornerPosition(mMoveCornerList[i], mCornerPosList_StartMove[i] + projectedOffset);
						}
					}
				}
				else
				{
					for(int i = 0; i < mMoveCornerList.Count; ++i)
					{
						SetCornerPosition(mMoveCornerList[i], mCornerPosList_StartMove[i] + projectedOffset);
					}
				}
				offser = projectedOffset;
				Wall.UpdateIconsPos(mSelectedWall);
			}

			Vector3 splitPoint = mPickedPos;

			// Any overlap, any intersection among walls at either corner, or a corner snap target
			// near either moved corner blocks the move; the selected wall's cube turns red if
			// blocked and white if not.
			if (mLimitMoveWall)
			{
				//判断是否有重叠墙体
				Wall overlapWall = null;
				overlapWall = FloorPlan.current.GetOverlapWall(mSelectedWall);

				if(overlapWall != null
				   && !overlapWall.Equals(mSelectedWall))
				{
					mCannotMove = true;                                  
				}

				for(int i = 0; i < mSelectedWall.StartCorner.Walls.Count; ++i)
				{
					overlapWall = FloorPlan.current.GetOverlapWall(mSelectedWall.StartCorner.Walls[i]);
					if(overlapWall != null
					   && !overlapWall.Equals(mSelectedWall.StartCorner.Walls[i]))
					{
						mCannotMove = true;
						break;
					}
				}
				if(!mCannotMove)
				{
					for(int i = 0; i < mSelectedWall.EndCorner.Walls.Count; ++i)
					{
						overlapWall = FloorPlan.current.GetOverlapWall(mSelectedWall.EndCorner.Walls[i]);
						if(overlapWall != null
						   && !overlapWall.Equals(mSelectedWall.EndCorner.Walls[i]))
						{
							mCannotMove = true;
							break;
						}
					}
				}

				//判断是否与其他墙体相交
				//---找出相交的墙体-和交点
				if(!mCannotMove)
				{
					Dictionary<Wall, List<Vector3>> intersectPoints_startCorner = WallsAlgorithm.CalIntersectedInfo(mSelectedWall.StartCorner.Walls);
					if(intersectPoints_startCorner.Count > 0)
					{
						mCannotMove = true;
					}
				}
				if(!mCannotMove)
				{
					Dictionary<Wall, List<Vector3>> intersectPoints_endCorner = WallsAlgorithm.CalIntersectedInfo(mSelectedWall.EndCorner.Walls);
					if(intersectPoints_endCorner.Count > 0)
					{
						mCannotMove = true;
					}
				}
				#region 判断是否吸附到拐角
				if(!mCannotMove)
				{
					WallCorner adsorbWallCornerStart = AdsorbManager_Ex.GetAdsorbObj<WallCorner>(mMoveCornerList[0].Position) as WallCorner;
					WallCorner adsorbWallCornerEnd = AdsorbManager_Ex.GetAdsorbObj<WallCorner>(mMoveCornerList[1].Position) as WallCorner;

					if(adsorbWallCornerStart != null || adsorbWallCornerEnd != null)
					{
						mCannotMove = true;
					}
				}

				#endregion
				if(mCannotMove)
				{
					mSelectedWall.SetSelectCubeColor(Color.red);
				}
				else
				{
					mSelectedWall.SetSelectCubeColor(Color.white);
				}
			}

			#region 鼠标松开操作
			// A release while blocked puts both corners back at their start positions and
			// re-enables picking. A release while free records the move, handles corner merges and
			// rebuilds rooms, all in one command group.
			if(Input.GetMouseButtonUp(0))
			{
				//不是正常的放置墙体，则恢复到原始的mStartMovePos值
				if(mCannotMove)
				{
					for(int i = 0; i < mMoveCornerList.Count; ++i)
					{
						SetCornerPosition(mMoveCornerList[i], mCornerPosList_StartMove[i]);
					}
					mSelectedWall.OnSelect();
					mSelectedWall.StartCorner.PickEnabled = true;
					mSelectedWall.EndCorner.PickEnabled = true;
					mSelectedWall.PickEnabled = true;
				}
				else
				{
					if(mMoveCornerList.Count > 0)
					{
						mStartMovePos = Vector3.zero;
						
						CommandManager.Instance.Begin("Move Wall");
						for(int i = 0; i < mMoveCornerList.Count; ++i)
						{
							// Each corner is already at its new spot from the preview; the command
							// gets the delta from its start position to where it is now.
							CmdUtil.MoveWallCornerByCmd(mMoveCornerList[i], mMoveCornerList[i].Position - mCornerPosList_StartMove[i]);
						}
						//因为会影响到影响范围内墙体参数计算，故需在其余计算操作之前进行初始化
						BuildCornersRelateInfo(mMoveCornerList);
						//===========在cmd里面把发生合并前的墙体拐角数据记录，方便undo操作
						List<Wall> cornerMovedWalls = new List<Wall>();
						List<Vector2[]> sourceCornerMovedPathPointsList = new List<Vector2[]>();
						// Looks for existing corners near the new start and end positions that
						// could be merged.
						WallCorner adsorbWallCornerStart = AdsorbManager_Ex.GetAdsorbObj<WallCorner>(mMoveCornerList[0].Position) as WallCorner;
						WallCorner adsorbWallCornerEnd = AdsorbManager_Ex.GetAdsorbObj<WallCorner>(mMoveCornerList[1].Position) as WallCorner;

						if(adsorbWallCornerStart != null)
						{
							// The target is kept only when the unit direction from the corner's
							// start to it gives a dot of exactly 0 or 1 with the drag axis, so it
							// lies along the wall line or straight along the drag. A zero vector
							// normalises to zero and gives 0, so a target at the start position is
							// kept.
							Vector3 dir = adsorbWallCornerStart.Position - mCornerPosList_StartMove[0];
							dir.Normalize();
							float result = Vector3.Dot(dir, mPerpendicularWallDir);
							if(!result.Equals(0) && !result.Equals(1))
							{
								adsorbWallCornerStart = null;
							}
						}

						if(adsorbWallCornerEnd != null)
						{
							Vector3 dir = adsorbWallCornerEnd.Position - mCornerPosList_StartMove[1];
							dir.Normalize();
							float result = Vector3.Dot(dir, mPerpendicularWallDir);
							if(!result.Equals(0) && !result.Equals(1))
							{
								adsorbWallCornerEnd = null;
							}
						}

						mSelectedWall.StartCorner.PickEnabled = true;
						mSelectedWall.EndCorner.PickEnabled = true;
						mSelectedWall.PickEnabled = true;

						// Only the start end snapped. The start merges into the target, and the
						// other corner is placed one wall length away along mMoveWallDir so the
						// length is unchanged. A target at (2,0,0), direction (1,0,0) and length 3
						// give (5,0,0) when the moving corner is the wall's StartCorner.
						if(adsorbWallCornerStart != null 
						   && adsorbWallCornerEnd == null)
						{
							Vector3 endPos;
							if(mMoveCornerList[0].Equals(mSelectedWall.StartCorner))
							{
								endPos = adsorbWallCornerStart.Position + mMoveWallDir * mSelectedWall.Length;
							}
							else
							{
								endPos = adsorbWallCornerStart.Position - mMoveWallDir * mSelectedWall.Length;
							}
							//首先去合并墙体端点
							cornerMovedWalls = CmdUtil.MergeCornerByCmd(mMoveCornerList[0], adsorbWallCornerStart, ref sourceCornerMovedPathPointsList);
							//然后为合并操作创建重建墙体的程序提供准确的操作对象（这里要将页面上合并之后产生的垃圾拐角对象替换掉）
							mMoveCornerList[0] = adsorbWallCornerStart;
							CmdUtil.MoveWallCornerByCmd(mMoveCornerList[1], endPos - mMoveCornerList[1].Position);
							SetCornerPosition(mMoveCornerList[1], endPos);
						}
						else if(adsorbWallCornerEnd != null && adsorbWallCornerStart == null)
						{
							Vector3 startPos;
							if(mMoveCornerList[1].Equals(mSelectedWall.StartCorner))
							{
								startPos = adsorbWallCornerEnd.Position + mMoveWallDir * mSelectedWall.Length;
							}
							else
							{
								startPos = adsorbWallCornerEnd.Position - mMoveWallDir * mSelectedWall.Length;
							}
							//首先去合并墙体端点
							cornerMovedWalls = CmdUtil.MergeCornerByCmd(mMoveCornerList[1], adsorbWallCornerEnd, ref sourceCornerMovedPathPointsList);
							//然后为合并操作创建重建墙体的程序提供准确的操作对象（这里要将页面上合并之后产生的垃圾拐角对象替换掉）
							mMoveCornerList[1] = adsorbWallCornerEnd;
							CmdUtil.MoveWallCornerByCmd(mMoveCornerList[0], startPos - mMoveCornerList[0].Position);
							SetCornerPosition(mMoveCornerList[0], startPos);
						}
						else if(adsorbWallCornerStart != null && adsorbWallCornerEnd != null)
						{
							//一定会有一头，是位置不变的，另一头移动到合适的咬合位置
							Vector3 tempDir = (adsorbWallCornerEnd.Position - adsorbWallCornerStart.Position);
							tempDir.Normalize();

							if(Vector3.Dot(tempDir, mPerpendicularWallDir).Equals(0))
							{
								cornerMovedWalls = CmdUtil.MergeCornerByCmd(mMoveCornerList[0], adsorbWallCornerStart, ref sourceCornerMovedPathPointsList);
								cornerMovedWalls = CmdUtil.MergeCornerByCmd(mMoveCornerList[1], adsorbWallCornerEnd, ref sourceCornerMovedPathPointsList);
								mMoveCornerList[1] = adsorbWallCornerEnd;
								mMoveCornerList[0] = adsorbWallCornerStart;
							}
							else
							{
								float start_offset = Vector3.Distance(adsorbWallCornerStart.Position, mMoveCornerList[0].Position);
								float end_offset = Vector3.Distance(adsorbWallCornerEnd.Position, mMoveCornerList[1].Position);

								//拐角那一侧偏移量大
								if(start_offset > end_offset)
								{
									Vector3 startPos;
									if(mMoveCornerList[1].Equals(mSelectedWall.StartCorner))
									{
										startPos = adsorbWallCornerEnd.Position + mMoveWallDir * mSelectedWall.Length;
									}
									else
									{
										startPos = adsorbWallCornerEnd.Position - mMoveWallDir * mSelectedWall.Length;
									}
									//首先去合并墙体端点
									cornerMovedWalls = CmdUtil.MergeCornerByCmd(mMoveCornerList[1], adsorbWallCornerEnd, ref sourceCornerMovedPathPointsList);
									//然后为合并操作创建重建墙体的程序提供准确的操作对象（这里要将页面上合并之后产生的垃圾拐角对象替换掉）
									mMoveCornerList[1] = adsorbWallCornerEnd;
									CmdUtil.MoveWallCornerByCmd(mMoveCornerList[0], startPos - mMoveCornerList[0].Position);
									SetCornerPosition(mMoveCornerList[0], startPos);
								}
								else
								{
									Vector3 endPos;
									if(mMoveCornerList[0].Equals(mSelectedWall.StartCorner))
									{
										endPos = adsorbWallCornerStart.Position + mMoveWallDir * mSelectedWall.Length;
									}
									else
									{
										endPos = adsorbWallCornerStart.Position - mMoveWallDir * mSelectedWall.Length;
									}
									//首先去合并墙体端点
									cornerMovedWalls = CmdUtil.MergeCornerByCmd(mMoveCornerList[0], adsorbWallCornerStart, ref sourceCornerMovedPathPointsList);
									//然后为合并操作创建重建墙体的程序提供准确的操作对象（这里要将页面上合并之后产生的垃圾拐角对象替换掉）
									mMoveCornerList[0] = adsorbWallCornerStart;
									CmdUtil.MoveWallCornerByCmd(mMoveCornerList[1], endPos - mMoveCornerList[1].Position);
									SetCornerPosition(mMoveCornerList[1], endPos);
								}
							}
						}

						//===========重建合并影响到的墙体优化墙体拐角
						List<Wall> optimizeWalls = new List<Wall>();
						for(int i = 0; i < mMoveCornerList.Count; ++i)
						{
							optimizeWalls = Util.MergeList<Wall>(optimizeWalls, mMoveCornerList[i].Walls);
						}
						CmdUtil.GenerateAllRoomsByCmd(optimizeWalls);

						//根据墙体的长度,进行墙体上门窗的数量和位置的修正
						for(int i = 0; i < mMoveWallList.Count; ++i)
						{
							ClearUnFitDoorOrWins(mMoveWallList[i]);
						}

						//将墙体地板更新跟合并墙体包含在用在同一个undo/redo的命令对象里面
						CommandManager.Instance.Commit();
					}
				}
				// After any release the state ends; with a selection still present it returns to
				// icon selection, otherwise to plain selection.
				if(Selector.Instance.SelectedList.Count != 0)
				{
					ToolBoxPanel.Instance.ChangePreSelectButtonState();
					StateManager.Instance.ChangeState("SelectMoveWallIconState");
				}
				else
				{
					StateManager.Instance.ChangeState("SelectState");
				}
			}
			#endregion
		}

		/// <summary>
		/// Each frame it slides a single corner along the wall's direction, checks the walls at
		/// that corner, and on release restores or commits the move. On release it merges the
		/// corner into a snap target found nearby.
		/// </summary>
		void ProcessHorizontalMoveWall()
		{
			PuttingCursor.Instance.Show(true, CursorType.HAND, mPickedPos);
			mPickedPos = GetHorizontalPickPos();
			// GetHorizontalPickPos returns Vector3.zero when the ray does not hit the floor plane
			// in front of the camera, and the frame is skipped then; a real hit exactly at the
			// origin is skipped as well.
			if(mPickedPos.Equals(Vector3.zero))
			{
				return;
			}
			Vector3 offser = mPickedPos - mStartMovePos;
			mCannotMove = false;
			//首先判断是否与其他墙体相交
			if(mLimitMoveCorner)
			{
				WallCorner corner = mMoveCornerList[0];
				
				for(int i = 0; i < corner.Walls.Count; ++i)
				{
					Wall overlapWall = FloorPlan.current.GetOverlapWall(corner.Walls[i]);
					if(overlapWall != null
					   && !overlapWall.Equals(corner.Walls[i]))
					{
						mCannotMove = true;
						break;
					}
				}
				//---找出相交的墙体-和交点
				if(!mCannotMove)
				{
					Dictionary<Wall, List<Vector3>> intersectPoints = WallsAlgorithm.CalIntersectedInfo(corner.Walls);
					if(intersectPoints.Count > 0)
					{
						mCannotMove = true;
					}
				}

				for(int i = 0; i < corner.Walls.Count; ++i)
				{
					Wall wall = corner.Walls[i];
					if(mCannotMove)
					{
						wall.SetSelectCubeColor(Color.red);
					}
					else
					{
						wall.SetSelectCubeColor(Color.white);
					}
				}
			}

			if(Input.GetMouseButton(0)
			   && offser.magnitude > 0.01f
			   && mMoveWallList.Count > 0)
			{
				Vector3 projectedOffset;
				Vector3 limitOffset = offser;
				// Only the part of the offset along the wall is kept: with direction (1,0,0), an
				// offset of (1.5,0,0.4) moves the corner by (1.5,0,0).
				projectedOffset = Vector3.Project(limitOffset, mMoveWallDir);
					
				for(int i = 0; i < mMoveCornerList.Count; ++i)
					SetCornerPosition(mMoveCornerList[i], mCornerPosList_StartMove[i] + projectedOffset);

				offser = projectedOffset;
				Wall.UpdateIconsPos(mSelectedWall);
			}

			Vector3 splitPoint = mPickedPos;

			//添加唯一的不可以被移动的限制约束条件
			if (mLimitMoveWall)
			{   
				//判断是否有重叠墙体
				Wall overlapWall = null;
				overlapWall = FloorPlan.current.GetOverlapWall(mSelectedWall);
				
				if(overlapWall != null
				   && !overlapWall.Equals(mSelectedWall))
				{
					mCannotMove = true;                                  
				}
				for(int i = 0; i < mSelectedWall.StartCorner.Walls.Count; ++i)
				{
					overlapWall = FloorPlan.current.GetOverlapWall(mSelectedWall.StartCorner.Walls[i]);
					if(overlapWall != null
					   && !overlapWall.Equals(mSelectedWall.StartCorner.Walls[i]))
					{
						mCannotMove = true;
						break;
					}
				}
				if(!mCannotMove)
				{
					for(int i = 0; i < mSelectedWall.EndCorner.Walls.Count; ++i)
					{
						overlapWall = FloorPlan.current.GetOverlapWall(mSelectedWall.EndCorner.Walls[i]);
						if(overlapWall != null
						   && !overlapWall.Equals(mSelectedWall.EndCorner.Walls[i]))
						{
							mCannotMove = true;
							break;
						}
					}
				}

				//判断是否与其他墙体相交
				//---找出相交的墙体-和交点
				if(!mCannotMove)
				{
					Dictionary<Wall, List<Vector3>> intersectPoints_startCorner = WallsAlgorithm.CalIntersectedInfo(mSelectedWall.StartCorner.Walls);
					if(intersectPoints_startCorner.Count > 0)
					{
						mCannotMove = true;
					}
				}
				if(!mCannotMove)
				{
					Dictionary<Wall, List<Vector3>> intersectPoints_endCorner = WallsAlgorithm.CalIntersectedInfo(mSelectedWall.EndCorner.Walls);
					if(intersectPoints_endCorner.Count > 0)
					{
						mCannotMove = true;
					}
				}
				#region 判断是否吸附到拐角
				if(!mCannotMove)
				{
					WallCorner adsorbWallCornerStart = AdsorbManager_Ex.GetAdsorbObj<WallCorner>(mMoveCornerList[0].Position) as WallCorner;
					WallCorner adsorbWallCornerEnd = AdsorbManager_Ex.GetAdsorbObj<WallCorner>(mMoveCornerList[1].Position) as WallCorner;
					
					if(adsorbWallCornerStart != null || adsorbWallCornerEnd != null)
					{
						mCannotMove = true;
					}
				}
				
				#endregion
			}
			// Unlike vertical mode, the selected wall's colour is set every frame here, whether or
			// not the full check ran.
			if(mCannotMove)
			{
				mSelectedWall.SetSelectCubeColor(Color.red);
			}
			else
			{
				mSelectedWall.SetSelectCubeColor(Color.white);
			}
			#region 鼠标松开操作
			// Same release flow as vertical mode, but with one corner. A blocked move also resets
			// the walls at that corner to white, because the corner check coloured them.
			if(Input.GetMouseButtonUp(0))
			{
				//不是正常的放置墙体，则恢复到原始的mStartMovePos值
				if(mCannotMove)
				{
					for(int i = 0; i < mMoveCornerList.Count; ++i)
					{
						SetCornerPosition(mMoveCornerList[i], mCornerPosList_StartMove[i]);
					}
					mSelectedWall.StartCorner.PickEnabled = true;
					mSelectedWall.EndCorner.PickEnabled = true;
					mSelectedWall.PickEnabled = true;
					WallCorner limitCorner = mMoveCornerList[0];
					List<Wall> limitWalls = limitCorner.Walls;
					for(int i = 0; i < limitWalls.Count; ++i)
					{
						Wall wall = limitWalls[i];
						wall.SetSelectCubeColor(Color.white);
					}
					mSelectedWall.OnSelect();
				}
				else
				{
					if(mMoveCornerList.Count > 0)
					{
						mStartMovePos = Vector3.zero;
						
						CommandManager.Instance.Begin("Move Wall");
						for(int i = 0; i < mMoveCornerList.Count; ++i)
						{
							CmdUtil.MoveWallCornerByCmd(mMoveCornerList[i], mMoveCornerList[i].Position - mCornerPosList_StartMove[i]);
						}
						//因为会影响到影响范围内墙体参数计算，故需在其余计算操作之前进行初始化
						BuildCornersRelateInfo(mMoveCornerList);
						//===========在cmd里面把发生合并前的墙体拐角数据记录，方便undo操作
						List<Wall> cornerMovedWalls = new List<Wall>();
						List<Vector2[]> sourceCornerMovedPathPointsList = new List<Vector2[]>();
						// Only index 0 exists in this mode, so only one snap target is looked up,
						// and it is kept under the same exact 0-or-1 dot test as in vertical mode.
						WallCorner adsorbWallCornerStart = AdsorbManager_Ex.GetAdsorbObj<WallCorner>(mMoveCornerList[0].Position) as WallCorner;

						if(adsorbWallCornerStart != null)
						{
							Vector3 dir = adsorbWallCornerStart.Position - mCornerPosList_StartMove[0];
							dir.Normalize();
							float result = Vector3.Dot(dir, mPerpendicularWallDir);
							if(!result.Equals(0) && !result.Equals(1))
							{
								adsorbWallCornerStart = null;
							}
						}
						
						mSelectedWall.StartCorner.PickEnabled = true;
						mSelectedWall.EndCorner.PickEnabled = true;
						mSelectedWall.PickEnabled = true;              
						mSelectedWall.OnSelect();
						
						if(adsorbWallCornerStart != null)
						{
							Vector3 endPos;
							if(mMoveCornerList[0].Equals(mSelectedWall.StartCorner))
							{
								endPos = adsorbWallCornerStart.Position + mMoveWallDir * mSelectedWall.Length;
							}
							else
							{
								endPos = adsorbWallCornerStart.Position - mMoveWallDir * mSelectedWall.Length;
							}
							//首先去合并墙体端点
							cornerMovedWalls = CmdUtil.MergeCornerByCmd(mMoveCornerList[0], adsorbWallCornerStart, ref sourceCornerMovedPathPointsList);
							//然后为合并操作创建重建墙体的程序提供准确的操作对象（这里要将页面上合并之后产生的垃圾拐角对象替换掉）
							mMoveCornerList[0] = adsorbWallCornerStart;
						}
						
						//===========重建合并影响到的墙体优化墙体拐角
						List<Wall> optimizeWalls = new List<Wall>();
						for(int i = 0; i < mMoveCornerList.Count; ++i)
						{
							optimizeWalls = Util.MergeList<Wall>(optimizeWalls, mMoveCornerList[i].Walls);
						}
						CmdUtil.GenerateAllRoomsByCmd(optimizeWalls);

						//根据墙体的长度,进行墙体上门窗的数量和位置的修正
						for(int i = 0; i < mMoveWallList.Count; ++i)
						{
							ClearUnFitDoorOrWins(mMoveWallList[i]);
						}

						//将墙体地板更新跟合并墙体包含在用在同一个undo/redo的命令对象里面
						CommandManager.Instance.Commit();
					}
				}
				if(Selector.Instance.SelectedList.Count != 0)
				{
					StateManager.Instance.ChangeState("SelectMoveWallIconState");
				}
				else
				{
					StateManager.Instance.ChangeState("SelectState");
				}
			}
			#endregion
		}

		/// <summary>
		/// Casts a ray from the mouse through the main camera onto a horizontal plane at the floor
		/// plan's height, and returns the hit point, or Vector3.zero when the hit is not in front
		/// of the camera.
		/// </summary>
		Vector3 GetHorizontalPickPos()
		{
			Vector3 mp = Input.mousePosition;
			mp.z = 0;
			Ray ray = Global.mainCamera.ScreenPointToRay(mp);
			Vector3 calculatedPosition = Vector3.zero;
			Plane xy = new Plane(Vector3.up, FloorPlan.current.transform.position);
			float hitTime = 0;
			xy.Raycast(ray, out hitTime);
			if (hitTime > 0)
			{
				calculatedPosition = ray.GetPoint(hitTime);
			}
			return calculatedPosition;
		}

		/// <summary>
		/// 清除墙体上不合适位置的门窗
		/// </summary>
		/// <param name="wall">Wall.</param>
		void ClearUnFitDoorOrWins(Wall wall)
		{
			// Doors and windows are gathered first and deleted afterwards, so the deletions do not
			// change doorOrWinList while it is being walked; each deletion runs as its own command
			// through CommandManager.
			List<DoorOrWindow> doorOrWins = wall.doorOrWinList;
			List<DoorOrWindow> todel = new List<DoorOrWindow>();

			for(int i = doorOrWins.Count - 1; i >-1;--i )
			{
				if(!wall.IsPointOnWall(doorOrWins[i].Position))
				{
					todel.Add(doorOrWins[i]);
				}
			}
			for(int i = 0; i < todel.Count; ++i)
			{
				CommandManager.Instance.Execute(new CmdDestroyDoorOrWin(todel[i]));
			}
		}

		/// <summary>
		/// Pick point and snap targets are refreshed every frame. While the mouse is over a GUI
		/// element the drag logic is skipped and alignment, cursor and snap state are cleared, so a
		/// release over the GUI is not handled in that frame.
		/// </summary>
		void Update()
		{
			StateUtil.UpdateWallsTextPos();
			StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
			mPickedPos = mPickedInfo.PickedPos;
			mPickedOrgPos = mPickedInfo.PickedOrgPos;
			mAdsorbWall = StateUtil.GetAdsorbWall(mPickedPos);
			mAdsorbWallCorner = StateUtil.GetAdsorbWallCorner(mPickedPos) as WallCorner;

			bool isMouseOverAny = GUIManager.Instance.IsMouseOverAny();
			if (!isMouseOverAny)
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
		/// Shows the hand cursor at the pick point while a wall or corner snap target is under it,
		/// and hides it otherwise.
		/// </summary>
		void UpdateCursor()
		{
			if(mAdsorbWallCorner != null
				||mAdsorbWall != null)
				PuttingCursor.Instance.Show(true, CursorType.HAND, mPickedPos);
			else
				PuttingCursor.Instance.Show (false);
		}
		/// <summary>
		/// Drawing a selection rectangle clears mSelectedWall before the mode's Process method
		/// runs.
		/// </summary>
		protected void _Update()
		{
			if (Selector.Instance.drawRectangle)
				mSelectedWall = null;
			UpdateCursor();
			if(moveType == MoveType.VERTICAL)
				ProcessVerticalMoveWall();
			else
				ProcessHorizontalMoveWall();
		}
	}
}
