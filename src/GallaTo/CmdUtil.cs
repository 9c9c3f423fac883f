using System.Collections.Generic;
using UnityEngine;
using Dranonor;

namespace GallaTo
{
	/// <summary>
	/// Shortcuts the editing states use to run the wall, corner, room, route and leak-water-line
	/// commands through CommandManager, so each step joins the open command group and can be
	/// undone. New walls and lines go to the current floor plan.
	/// </summary>
	public class CmdUtil
	{
		/// <summary>
		/// The decorate parameter the wall brush gives: a prefab wall when a prefab bundle is
		/// chosen, otherwise a straight wall with the brush material on both sides.
		/// </summary>
		public static WallDecorateParam GetBrushWallParam()
		{
			WallDecorateParam wdp;
			if (string.IsNullOrEmpty(Brush.WALL_PREFAB_BUNDLEID))
			{
				StraightWallDecorateParam swdp = new StraightWallDecorateParam();
				if (!string.IsNullOrEmpty(Brush.WALL_MAT_BUNDLEID))
				{
					swdp.LeftTexBundleID = Brush.WALL_MAT_BUNDLEID;
					swdp.RightTexBundleID = Brush.WALL_MAT_BUNDLEID;
				}
				wdp = swdp;
			}
			else
			{
				PrefabWallDecorateParam pwdp = new PrefabWallDecorateParam();
				pwdp.PrefabBundleID = Brush.WALL_PREFAB_BUNDLEID;
				wdp = pwdp;
			}
			return wdp;
		}

		private static Wall RunCreateWall(CmdCreateWall cmd)
		{
			CommandManager.Instance.Execute(cmd);
			return cmd.GetResult();
		}

		/// <summary>
		/// A wall between two existing corners.
		/// </summary>
		public static Wall CreateWallByCmd(WallCorner startCorner, WallCorner endCorner)
		{
			return RunCreateWall(new CmdCreateWall(ObjectManager.Instance.GenObjectID(), startCorner, endCorner, FloorPlan.current, GetBrushWallParam()));
		}

		/// <summary>
		/// A wall from an existing corner to a position. With useExistCorner a corner already at
		/// the position is used, otherwise a new corner is made there.
		/// </summary>
		public static Wall CreateWallByCmd(WallCorner startCorner, Vector3 endPos, bool useExistCorner)
		{
			return RunCreateWall(new CmdCreateWall(startCorner, endPos, FloorPlan.current, GetBrushWallParam(), useExistCorner));
		}

		/// <summary>
		/// A wall between two positions, the corners chosen as in the overload above.
		/// </summary>
		public static Wall CreateWallByCmd(Vector3 startPos, Vector3 endPos, bool useExistCorner)
		{
			return RunCreateWall(new CmdCreateWall(startPos, endPos, FloorPlan.current, GetBrushWallParam(), useExistCorner));
		}

		/// <summary>
		/// Destroys a wall; its corners stay.
		/// </summary>
		public static void DestroyWallByCmd(Wall wall)
		{
			if (wall == null)
			{
				return;
			}
			CommandManager.Instance.Execute(new CmdDestroyWall(wall));
		}

		/// <summary>
		/// Records a move of a corner by offset. The editing states move corners while dragging,
		/// so the command is pushed, not executed: the corner already stands where it goes.
		/// </summary>
		public static void MoveWallCornerByCmd(WallCorner corner, Vector3 offset)
		{
			if (corner == null)
			{
				return;
			}
			CommandManager.Instance.Push(new CmdMoveWallCorner(corner, offset));
		}

		/// <summary>
		/// Merges fromCorner into toCorner (CmdMergeWallCorner). The outlines of the walls the merge
		/// removed are added to delWallSegs. Returns the walls the merge reports.
		/// </summary>
		public static List<Wall> MergeCornerByCmd(WallCorner fromCorner, WallCorner toCorner, ref List<Vector2[]> delWallSegs)
		{
			if (delWallSegs == null)
			{
				delWallSegs = new List<Vector2[]>();
			}
			if (fromCorner == null || toCorner == null || fromCorner == toCorner)
			{
				return new List<Wall>();
			}
			CmdMergeWallCorner cmd = new CmdMergeWallCorner(fromCorner, toCorner);
			CommandManager.Instance.Execute(cmd);
			delWallSegs.AddRange(cmd.GetDelWallSegs());
			return cmd.GetResult();
		}

		/// <summary>
		/// Generates the rooms of the current floor plan again.
		/// </summary>
		public static void GenerateAllRoomsByCmd()
		{
			if (FloorPlan.current == null)
			{
				return;
			}
			CommandManager.Instance.Execute(new CmdGenerateAllRooms(FloorPlan.current));
		}

		/// <summary>
		/// Generates the rooms of the floor plan the given walls stand on (the current floor plan
		/// when no wall names one).
		/// </summary>
		public static void GenerateAllRoomsByCmd(List<Wall> walls)
		{
			BaseObject plan = null;
			if (walls != null)
			{
				for (int i = 0; i < walls.Count && plan == null; i++)
				{
					if (walls[i] != null && walls[i].ParentObject is Dranonor.FloorPlan)
					{
						plan = walls[i].ParentObject;
					}
				}
			}
			if (plan == null)
			{
				plan = FloorPlan.current;
			}
			if (plan == null)
			{
				return;
			}
			CommandManager.Instance.Execute(new CmdGenerateAllRooms(plan));
		}

		/// <summary>
		/// Removes what editing can leave broken on the current floor plan: walls whose two ends
		/// are the same corner or lie on one point, and corners that no wall uses any more.
		/// </summary>
		public static void CleanWrongData()
		{
			Dranonor.FloorPlan plan = FloorPlan.current;
			if (plan == null)
			{
				return;
			}

			List<Wall> badWalls = new List<Wall>();
			for (int i = 0; i < plan.wallList.Count; i++)
			{
				Wall wall = plan.wallList[i];
				if (wall == null || wall.StartCorner == null || wall.EndCorner == null)
				{
					continue;
				}
				if (wall.StartCorner == wall.EndCorner ||
					Vector3.Distance(wall.StartCorner.Position, wall.EndCorner.Position) < 0.01f)
				{
					badWalls.Add(wall);
				}
			}
			for (int i = 0; i < badWalls.Count; i++)
			{
				CommandManager.Instance.Execute(new CmdDestroyWall(badWalls[i]));
			}

			List<WallCorner> lonelyCorners = new List<WallCorner>();
			for (int i = 0; i < plan.cornerList.Count; i++)
			{
				WallCorner corner = plan.cornerList[i] as WallCorner;
				// Sub-wall corners belong to their wall, not to the plan's corner graph.
				if (corner == null || corner is SubWallCorner)
				{
					continue;
				}
				if (corner.Walls == null || corner.Walls.Count == 0)
				{
					lonelyCorners.Add(corner);
				}
			}
			for (int i = 0; i < lonelyCorners.Count; i++)
			{
				CommandManager.Instance.Execute(new CmdDestroyWallCorner(lonelyCorners[i]));
			}
		}

		public static Route CreateRouteByCmd(LoftSection.SectionType type, List<Vector3> path, Color color)
		{
			CmdCreateRoute cmd = new CmdCreateRoute(path, color, FloorPlan.current);
			CommandManager.Instance.Execute(cmd);
			return cmd.GetResult();
		}

		public static LeakWaterLine CreateLeakWaterLineByCmd(List<Vector3> path, Color color, Texture2D tex)
		{
			CmdCreateLeakWaterLine cmd = new CmdCreateLeakWaterLine(path, color, tex, FloorPlan.current);
			CommandManager.Instance.Execute(cmd);
			return cmd.GetResult();
		}
	}
}
