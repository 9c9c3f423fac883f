/*
 * Moves a set of wall corners by one offset and rebuilds everything the move touches, then
 * destroys doors and windows that no longer fit on their walls. Execute shifts each corner and
 * collects its walls, builds the moved corners, and builds each unmoved corner at the far end of
 * those walls while adding that corner's walls too. It then builds every collected wall and its
 * opening info. UnExecute makes the same pass with the offset subtracted, restores the destroyed
 * openings newest first and checks again.
 */
using UnityEngine;
using System.Collections.Generic;
using Dranonor;

namespace GallaTo
{
	public class CmdMoveMultiWallCorner : BaseCommand
	{
		public static string CmdName = "MoveMultiWallCorner";

		private List<string> cornersID = new List<string>();
		private Vector3 offSetMove;

		List<BaseCommand> mDelDoorOrWinCmds = new List<BaseCommand>();
		/// <summary>
		/// Destroys, right away, every door or window on this corner's walls whose start or end no
		/// longer lies on its wall. The commands are added to the list so undo can restore them.
		/// </summary>
		private void CheckDoorOrWinCorrect(WallCorner corner)
		{
			List<Wall> walllist = corner.Walls;
			// Openings are gathered first and destroyed afterwards, so the destroy calls run only
			// after the loops over the walls have finished.
			List<DoorOrWindow> doorOrWinList = new List<DoorOrWindow>();

			foreach(Wall wall in walllist)
			{
				for(int i = 0; i < wall.doorOrWinList.Count; i++)
				{
					DoorOrWindow doorOrWin = wall.doorOrWinList[i];
					Vector3 startPos = doorOrWin.GetStartPos();
					Vector3 endPos = doorOrWin.GetEndPos();

					// An opening is removed if either its start or its end lies off the wall.
					if(wall.IsPointOnWall(startPos) == false 
					   || wall.IsPointOnWall(endPos) == false)
					{
						doorOrWinList.Add(doorOrWin);
					}
				}
			}
			
			for(int i = 0; i < doorOrWinList.Count; i ++)
			{
				BaseCommand cmd = new CmdDestroyDoorOrWin(doorOrWinList[i]);
				mDelDoorOrWinCmds.Add(cmd);
				cmd.Execute();
			}
		}

		public CmdMoveMultiWallCorner(){}
		public CmdMoveMultiWallCorner(List<Dranonor.WallCorner> corners, Vector3 offset)
		{
			cornersID.Clear();
			for(int i = 0; i < corners.Count; i ++)
			{
				cornersID.Add(corners[i].ID);
			}
			offSetMove = offset;
		}
		public override void Execute()
		{
			//移动墙角
			List<WallCorner> movedCornerList = new List<WallCorner>();
			List<Wall> movedWallList = new List<Wall>();
			for(int i = 0; i < cornersID.Count; i ++)
			{
				WallCorner corner = ObjectManager.Instance.FindObject<WallCorner>(cornersID[i]);
				// For example, a corner at (2,0,0) with offset (1,0,0) moves to (3,0,0), and
				// UnExecute subtracts the same offset to bring it back to (2,0,0).
				corner.Position = corner.Position + offSetMove;
				movedCornerList.Add(corner);
				foreach(Wall wall in corner.Walls)
				{
					// The Contains check keeps a wall shared by two moved corners in the list only
					// once.
					if(movedWallList.Contains(wall) == false)
					{
						movedWallList.Add(wall);
					}
				}
			}

			//重建墙角
			for(int i = 0; i < movedCornerList.Count; i ++)
			{
				// All moved corners are built in their own pass before any neighbouring corner is
				// built.
				movedCornerList[i].Build();
			}
			//重建连接的墙角
			for(int i = 0; i < movedCornerList.Count; i ++)
			{
				WallCorner corner = movedCornerList[i];
				foreach( Wall wall in corner.Walls)
				{
					WallCorner tempcorner = wall.GetAnothorCorner(corner) as WallCorner;
					// A neighbour that was itself moved has already been built above, so it is
					// skipped.
					if(movedCornerList.Contains(tempcorner) == false)
					{
						tempcorner.Build();

						// The neighbour's other walls are collected as well, so they are rebuilt
						// in the final pass.
						foreach(Wall tempwall in tempcorner.Walls)
						{
							if(movedWallList.Contains(tempwall) == false)
							{
								movedWallList.Add(tempwall);
							}
						}
					}
				}
			}
			//重建墙
			for(int i = 0; i < movedWallList.Count; i ++)
			{
				Wall wall = movedWallList[i];
				wall.Build();
				wall.BuildAboutDoorOrWinsInfo();
			}
			
			// Clearing before the checks means the list holds only the openings destroyed by this
			// Execute.
			mDelDoorOrWinCmds.Clear();
			for(int i = 0; i < movedCornerList.Count; i ++)
			{
				CheckDoorOrWinCorrect(movedCornerList[i]);
			}
		}

		public override void UnExecute()
		{
			//移动墙角
			List<WallCorner> movedCornerList = new List<WallCorner>();
			List<Wall> movedWallList = new List<Wall>();
			for(int i = 0; i < cornersID.Count; i ++)
			{
				WallCorner corner = ObjectManager.Instance.FindObject<WallCorner>(cornersID[i]);
				corner.Position = corner.Position - offSetMove;
				movedCornerList.Add(corner);
				foreach(Wall wall in corner.Walls)
				{
					if(movedWallList.Contains(wall) == false)
					{
						movedWallList.Add(wall);
					}
				}
			}

			//重建墙角
			for(int i = 0; i < movedCornerList.Count; i ++)
			{
				movedCornerList[i].Build();
			}
			//重建连接的墙角
			for(int i = 0; i < movedCornerList.Count; i ++)
			{
				WallCorner corner = movedCornerList[i];
				foreach( Wall wall in corner.Walls)
				{
					WallCorner tempcorner = wall.GetAnothorCorner(corner) as WallCorner;
					if(movedCornerList.Contains(tempcorner) == false)
					{
						tempcorner.Build();

						foreach(Wall tempwall in tempcorner.Walls)
						{
							if(movedWallList.Contains(tempwall) == false)
							{
								movedWallList.Add(tempwall);
							}
						}
					}
				}
			}
			//重建墙
			for(int i = 0; i < movedWallList.Count; i ++)
			{
				Wall wall = movedWallList[i];
				wall.Build();
				wall.BuildAboutDoorOrWinsInfo();
			}
			
			// Openings are restored newest first, the reverse of the order in which they were
			// destroyed.
			for(int i = mDelDoorOrWinCmds.Count - 1; i >= 0; i --)
			{
				mDelDoorOrWinCmds[i].UnExecute();
			}
			mDelDoorOrWinCmds.Clear();
			// The check runs again on the moved-back corners, and any opening that still does not
			// fit is destroyed and recorded afresh.
			for(int i = 0; i < movedCornerList.Count; i ++)
			{
				CheckDoorOrWinCorrect(movedCornerList[i]);
			}
		}
	}
}
