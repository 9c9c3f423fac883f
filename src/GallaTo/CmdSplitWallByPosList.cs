/*
 * Splits one wall into consecutive segments at a list of points. The constructor sorts the points
 * along the wall and prepares one CmdCreateWall per segment. Execute runs them and recreates each
 * door or window of the old wall on the segment that contains it. It then rebuilds the affected
 * corners and door data, and destroys the old wall. FromJson restores the prepared create commands
 * from JSON instead of recomputing them, so a replay does not need the old wall's geometry.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Dranonor;
namespace GallaTo {
	/// <summary>
	/// 根据候选点列表拆墙
	/// </summary>
	public class CmdSplitWallByPosList : BaseCommand {
		string mWallID;
		List<Vector3> mPosList = new List<Vector3>();

		CmdDestroyWall mDesWallCmd;
		List<CmdCreateWall> mCmds = new List<CmdCreateWall>();
		List<Wall> mNewWalls = new List<Wall>();
		public CmdSplitWallByPosList() {

		}
		public CmdSplitWallByPosList(Wall wall, List<Vector3> posList) {
			mWallID = wall.ID;
			// Sorting has to come before SplitWall, which links the start corner to the first
			// point and the last point to the end corner.
			mPosList = SortPosByWall(wall, posList);
			SplitWall(wall, mPosList);
			mDesWallCmd = new CmdDestroyWall(wall.ID);
		}
		public static string CmdName = "SplitWallByPosList";
		public List<Wall> GetResult() {
			return mNewWalls;
		}
		public override void Execute() {
			List<Dranonor.WallCorner> updateCorners = new List<Dranonor.WallCorner>();
			for (int i = 0; i < mCmds.Count; i++) {
				mCmds[i].Execute();
				Wall newWall = mCmds[i].GetResult();
				mNewWalls.Add(newWall);
				// Corners shared by adjacent segments are collected only once, so each is built
				// once below.
				if (!updateCorners.Contains(newWall.StartCorner)) {
					updateCorners.Add(newWall.StartCorner);
				}
				if (!updateCorners.Contains(newWall.EndCorner)) {
					updateCorners.Add(newWall.EndCorner);
				}
			}
			var wall = ObjectManager.Instance.FindObject<Wall>(mWallID);
			int doorNum = wall.doorOrWinList.Count;
			if (doorNum > 0) {
				for (int i = 0; i < doorNum; i++) {
					var door = wall.doorOrWinList[i];
					for (int j = 0; j < mNewWalls.Count; j++) {
						var tmpWall = mNewWalls[j];
						// Each door is recreated, with a new ID and the old decoration, on the
						// first segment that contains its world position; a door on no segment is
						// not recreated.
						if (tmpWall.IsPointOnWall(door.transform.position)) {
							BaseCommand cmd = new CmdCreateDoorOrWin(ObjectManager.Instance.GenObjectID(), door.Position, tmpWall.ID, door.GetDecorateParam());
							cmd.Execute();
							break;
						}
					}
				}
			}
			// Corners and door data are built only after every segment and door exists, and the
			// old wall is destroyed last.
			for (int i = 0; i < updateCorners.Count; i++) {
				updateCorners[i].Build();
			}
			for (int i = 0; i < mNewWalls.Count; i++) {
				Wall newWall = mNewWalls[i];

				newWall.BuildAboutDoorOrWinsInfo();
			}
			mDesWallCmd.Execute();
		}

		public override void UnExecute() {
			for (int i = 0; i < mCmds.Count; i++) {
				mCmds[i].UnExecute();
			}
			mDesWallCmd.UnExecute();
			mNewWalls.Clear();
		}

		List<Vector3> SortPosByWall(Wall wall, List<Vector3> posList) {
			// With fewer than two points the input list itself is returned unsorted.
			if (posList.Count < 2) {
				return posList;
			}
			List<Vector3> ret = new List<Vector3>();
			if (wall is StraightManualWall || wall is PrefabWall) {
				Vector3 direction = wall.GetDirection();
				ret.Add(posList[0]);
				for (int i = 1; i < posList.Count; i++) {
					int insertIndex = -1;
					for (int j = 0; j < ret.Count; j++) {
						var dir = posList[i] - ret[j];
						// A point is inserted before the first sorted point it lies behind along
						// the wall direction. For example, with direction (1,0,0) and x values 5,
						// 2, 8: the list starts as [5]; 2−5 is negative, giving [2,5]; 8 lies
						// behind neither point, giving [2,5,8].
						if (Vector3.Dot(dir, direction) < 0) {
							insertIndex = j;
							break;
						}
					}
					if (insertIndex != -1) {
						ret.Insert(insertIndex, posList[i]);
					} else {
						ret.Add(posList[i]);
					}
				}
			} else {
				throw new Exception(wall.name + "is not wall type!");
			}
			return ret;
		}
		void SplitWall(Wall wall, List<Vector3> posList) {
			WallDecorateParam param = wall.GetDecorateParam();
			int count = posList.Count;
			for (int i = 0; i < count; i++) {
				Vector3 pos = posList[i];
				// A leading segment from the start corner is added only when the first point is
				// more than 0.01 from the wall's first path point.
				if (i == 0 && Vector3.Distance(wall.PathPoints[0], pos) > 0.01f) {
					mCmds.Add(new CmdCreateWall(wall.StartCorner, posList[i], wall.ParentObject, param, true));
				}
				Vector3 startPos = pos;
				Vector3 endPos;
				// Each point starts a segment that ends at the next point, or at the end corner
				// for the last point; segments of 0.01 or less are skipped. For points 3 and 7 on
				// a wall from 0 to 10 this gives 0→3, 3→7 and 7→10.
				if (i == posList.Count - 1) {
					endPos = wall.EndCorner.Position;
				} else {
					endPos = posList[i + 1];
				}
				if (Vector3.Distance(startPos, endPos) > 0.01f) {
					mCmds.Add(new CmdCreateWall(startPos, endPos, wall.ParentObject, param, true));
				}
			}
		}
		public override string ToJson() {
			JsonWriter writer = new JsonWriter ();
			writer.WriteObjectStart ();

			writer.WritePropertyName ("cmd");
			writer.Write (CmdName);

			writer.WritePropertyName ("id");
			writer.Write (mWallID);
			writer.WritePropertyName("posList");
			writer.WriteArrayStart();
			int count = mPosList.Count;
			for (int i = 0; i < count; i++) {
				writer.Write(StringConverter.ToString(mPosList[i]));
			}
			writer.WriteArrayEnd();

			if (mCmds.Count > 0) {
				writer.WritePropertyName("cWCmds");
				writer.WriteArrayStart();
				for (int i = 0; i < mCmds.Count; i++) {
					writer.Write(mCmds[i].ToJson());
				}
				writer.WriteArrayEnd();
			}

			writer.WriteObjectEnd ();
			return writer.ToString ();
		}

		public override void FromJson(JsonData jsonData) {
			mCmds.Clear();
			mPosList.Clear();
			mWallID = jsonData["id"].ToString();
			mDesWallCmd = new CmdDestroyWall(mWallID);
			mNewWalls.Clear();
			JsonData poss = jsonData["posList"];
			for (int i = 0; i < poss.Count; i++) {
				JsonData pos = poss[i];
				mPosList.Add(StringConverter.ParseVector3(pos.ToString()));
			}
			if (jsonData.ContainsKey("cWCmds")) {
				JsonData cWCmds = jsonData["cWCmds"];
				for (int i = 0; i < cWCmds.Count; i++) {
					CmdCreateWall cmd = new CmdCreateWall();
					// Each create command was written as a JSON string, so it is parsed again
					// before its own FromJson runs.
					cmd.FromJson(JsonMapper.ToObject(cWCmds[i].ToString()));
					mCmds.Add(cmd);
				}
			}

		}
	}
}
