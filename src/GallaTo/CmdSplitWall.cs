/*
 * Splits one wall at a point into two walls that share a new corner, and records every sub-command
 * so the split can be undone. Execute creates the corner and two walls through CmdCreateWall and
 * copies the old wall's decoration onto both. It then moves each door or window to the new wall
 * that contains its position, and destroys the old wall. UnExecute undoes the recorded
 * sub-commands in reverse order. ToJson and FromJson carry the wall ID, the split point and all
 * three new IDs, so a replay recreates objects with the same IDs.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Dranonor;
namespace GallaTo {
	/// <summary>
	/// 将墙在指定位置拆分为两段墙
	/// </summary>
	public class CmdSplitWall : BaseCommand {
		string mWallID;
		Vector3 mPos;
		string mNewCornerID;

		List<BaseCommand> mCmds = new List<BaseCommand>();
		/// <summary>
		/// Both new wall IDs are generated when the object is built, even by the parameterless
		/// constructor; FromJson overwrites them so a replayed split reuses the recorded IDs.
		/// </summary>
		string[] mSplitWallsID = { ObjectManager.Instance.GenObjectID(), ObjectManager.Instance.GenObjectID() };
		List<Wall> mNewWalls = new List<Wall>();
		WallCorner mNewCorner;
		public CmdSplitWall() {

		}
		public CmdSplitWall(Wall wall, Vector3 pos) {
			mWallID = wall.ID;
			mPos = pos;
			mNewCornerID = ObjectManager.Instance.GenObjectID();
		}
		public static string CmdName = "SplitWall";

		public List<Wall> GetResult() {
			return mNewWalls;
		}
		public WallCorner GetNewWallCorner() {
			return mNewCorner;
		}
		public override void Execute() {
			// Cleared so that UnExecute only undoes sub-commands from the latest run.
			mCmds.Clear();

			var destroyWall = ObjectManager.Instance.FindObject<Wall>(mWallID);
			Vector3 targetPos = mPos;

			BaseObject parent = destroyWall.ParentObject;
			// The new corner sits at mPos under the same parent as the wall being split, and both
			// new walls attach to it.
			WallCorner newCorner = WallCorner.Create(mNewCornerID, mPos, parent);

			Wall wall1 = null;
			Wall wall2 = null;
			if (destroyWall is PrefabWall) {
				var cardObj = destroyWall as PrefabWall;
				var param = cardObj.GetDecorateParam() as PrefabWallDecorateParam;
				CmdCreateWall wallCmd1 = new CmdCreateWall(mSplitWallsID[0], destroyWall.StartCorner, newCorner, parent, param);
				mCmds.Add(wallCmd1);
				wallCmd1.Execute();
				wall1 = wallCmd1.GetResult();

				wallCmd1 = new CmdCreateWall(mSplitWallsID[1], newCorner, destroyWall.EndCorner, parent, param);
				mCmds.Add(wallCmd1);
				wallCmd1.Execute();
				wall2 = wallCmd1.GetResult();
			} else if (destroyWall is StraightManualWall) {
				var wallObj = destroyWall as StraightManualWall;
				var param = wallObj.GetDecorateParam() as StraightWallDecorateParam;
				CmdCreateWall wallCmd1 = new CmdCreateWall(mSplitWallsID[0], destroyWall.StartCorner, newCorner, parent, param);
				mCmds.Add(wallCmd1);
				wallCmd1.Execute();
				wall1 = wallCmd1.GetResult();

				wallCmd1 = new CmdCreateWall(mSplitWallsID[1], newCorner, destroyWall.EndCorner, parent, param);
				mCmds.Add(wallCmd1);
				wallCmd1.Execute();
				wall2 = wallCmd1.GetResult();
			}
			// Whichever branch ran, both halves then receive the old wall's decoration parameters
			// directly.
			wall1.SetWallDecorateParam(destroyWall.GetDecorateParam());
			wall2.SetWallDecorateParam(destroyWall.GetDecorateParam());
			mNewWalls.Add(wall1);
			mNewWalls.Add(wall2);

			// Taken from the floor plan by position once both walls exist, rather than from
			// newCorner itself.
			mNewCorner = parent.GetComponent<FloorPlan>().GetWallCornerByPos(targetPos);
			//门窗迁移到新墙上
			List<BaseCommand> tranDorCmds = new List<BaseCommand>();
			int count1 = destroyWall.doorOrWinList.Count;
			for (int i = 0; i < count1; i++) {
				DoorOrWindow door = destroyWall.doorOrWinList[i];
				// Each door is tested against wall1 first, so one that lies on both halves goes to
				// wall1; a door on neither half gets no move command.
				if (wall1.IsPointOnWall(door.Position)) {
					CmdChangeDoorOrWinParent cmdChange = new CmdChangeDoorOrWinParent(door, wall1);
					tranDorCmds.Add(cmdChange);
				} else if (wall2.IsPointOnWall(door.Position)) {
					CmdChangeDoorOrWinParent cmdChange = new CmdChangeDoorOrWinParent(door, wall2);
					tranDorCmds.Add(cmdChange);
				}
			}
			// Moves are only built during the scan and run afterwards, once count1 has been read
			// from the old wall's list.
			int count2 = tranDorCmds.Count;
			for (int i = 0; i < count2; i++) {
				tranDorCmds[i].Execute();
			}
			mCmds.AddRange(tranDorCmds);

			// The old wall is destroyed after its doors have been moved, and this command is
			// recorded last so UnExecute restores it first.
			CmdDestroyWall destroyCmd = new CmdDestroyWall(destroyWall);
			destroyCmd.Execute();
			mCmds.Add(destroyCmd);
		}

		public override void UnExecute() {
			int count1 = mCmds.Count;
			for (int i = count1 - 1; i > -1; i--) {
				mCmds[i].UnExecute();
			}
			mNewWalls.Clear();
		}
		public override string ToJson() {
			JsonWriter writer = new JsonWriter ();
			writer.WriteObjectStart ();

			writer.WritePropertyName ("cmd");
			writer.Write (CmdName);

			writer.WritePropertyName ("id");
			writer.Write (mWallID);
			writer.WritePropertyName("pos");
			writer.Write(StringConverter.ToString(mPos));
			writer.WritePropertyName("nCID");
			writer.Write(mNewCornerID);
			writer.WritePropertyName("nWID1");
			writer.Write(mSplitWallsID[0]);
			writer.WritePropertyName("nWID2");
			writer.Write(mSplitWallsID[1]);

			writer.WriteObjectEnd ();
			return writer.ToString ();
		}

		public override void FromJson(JsonData jsonData) {
			mWallID = jsonData["id"].ToString();
			mPos = StringConverter.ParseVector3(jsonData["pos"].ToString());
			mNewCornerID = jsonData["nCID"].ToString();
			mSplitWallsID[0] = jsonData["nWID1"].ToString();
			mSplitWallsID[1] = jsonData["nWID2"].ToString();
		}
	}
}
