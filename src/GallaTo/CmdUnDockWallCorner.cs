/*
 * Removes a corner joined by exactly two walls, and replaces them with one wall between their far
 * corners when needed. The constructor decides whether to create that wall and prepares destroy
 * commands for both old walls. Execute creates the joining wall first, applies the first wall's
 * decoration to it, then destroys the two old walls. UnExecute reverses this order.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Dranonor;
namespace GallaTo {
	public class CmdUnDockWallCorner : BaseCommand {
		WallDecorateParam mParam;

		List<BaseCommand> mDestroyWallCmds = new List<BaseCommand>();
		BaseCommand mNewWallCmd;
		string mNewWallID;
		public CmdUnDockWallCorner() {
			// Gives FromJson an instance to deserialize into; FromJson sets it to null when the
			// JSON has no joining wall.
			mNewWallCmd = new CmdCreateWall();
		}
		public CmdUnDockWallCorner(WallCorner corner) {
			if (corner.Walls.Count != 2) {
				throw new Exception("the count of wall in corner should be 2");
			}
			var wall1 = corner.Walls[0];
			var wall2 = corner.Walls[1];
			// corner1 and corner2 are the far ends of the two walls, and any joining wall runs
			// between them.
			var corner1 = (wall1.GetAnothorCorner(corner)) as WallCorner;
			var corner2 = (wall2.GetAnothorCorner(corner)) as WallCorner;
			mNewWallID = ObjectManager.Instance.GenObjectID();

	
			mParam = wall1.GetDecorateParam();
			BaseObject parent = wall1.ParentObject;
			FloorPlan parentFP = parent as FloorPlan;
			Vector3[] segment = { corner1.Position, corner2.Position };
			List<Wall> walls = parentFP.GetWallsBySegment(segment);
			bool shouldCreateNew = false;
			// A joining wall is created only if no wall lies on the far-corner segment, or the
			// only walls found there are the two being removed; otherwise mNewWallCmd stays null.
			if (walls.Count == 0) {
				shouldCreateNew = true;
			} else if (walls.Count == 2 && walls.Contains(wall1) && walls.Contains(wall2)) {
				shouldCreateNew = true;
			}
			if (shouldCreateNew) {
				if (wall1 is StraightManualWall) {
					StraightWallDecorateParam param = mParam as StraightWallDecorateParam;
					mNewWallCmd = new CmdCreateWall(mNewWallID, corner1, corner2, parent, param);
				} else if (wall1 is PrefabWall) {
					PrefabWallDecorateParam param = mParam as PrefabWallDecorateParam;
					mNewWallCmd = new CmdCreateWall(mNewWallID, corner1, corner2, parent, param);
				}
			}
			
			mDestroyWallCmds.Add(new CmdDestroyWall(wall1));
			mDestroyWallCmds.Add(new CmdDestroyWall(wall2));
		}

		public static string CmdName = "UnDockWallCorner";
		public Wall GetResult() {
			// Looks the wall up by its recorded ID, so the result reflects whatever the scene
			// holds at the time of the call.
			var ret = ObjectManager.Instance.FindObject<Wall>(mNewWallID);
			return ret;
		}
		public override void Execute() {
			if (mNewWallCmd != null) {
				mNewWallCmd.Execute();
				Wall newWall = ObjectManager.Instance.FindObject<Wall>(mNewWallID);

				// The decoration is applied explicitly after creation, using the first wall's
				// parameters.
				newWall.SetWallDecorateParam(mParam);
			}

			mDestroyWallCmds[0].Execute();
			mDestroyWallCmds[1].Execute();
		}

		public override void UnExecute() {
			// Undo restores the walls in reverse of their destruction order, then removes the
			// joining wall.
			mDestroyWallCmds[1].UnExecute();
			mDestroyWallCmds[0].UnExecute();
			if (mNewWallCmd != null) {
				mNewWallCmd.UnExecute();
			}
		}
		public override string ToJson() {
			JsonWriter writer = new JsonWriter ();
			writer.WriteObjectStart ();

			writer.WritePropertyName("nWID");
			writer.Write(mNewWallID);
			writer.WritePropertyName("cmd");
			writer.Write(CmdName);
			if (mNewWallCmd != null) {
				writer.WritePropertyName("cWCmd");
				writer.Write(mNewWallCmd.ToJson());
			}
			writer.WritePropertyName("param");
			writer.WriteObjectStart();
			mParam.SerializeToJson(writer);
			writer.WriteObjectEnd();

			if (mDestroyWallCmds.Count > 0) {
				writer.WritePropertyName("dWCmds");
				writer.WriteArrayStart();
				for (int i = 0; i < mDestroyWallCmds.Count; i++) {
					writer.Write(mDestroyWallCmds[i].ToJson());
				}
				writer.WriteArrayEnd();
			}

			writer.WriteObjectEnd ();
			return writer.ToString ();
		}

		public override void FromJson(JsonData jsonData) {
			mDestroyWallCmds.Clear();
			mNewWallID = jsonData["nWID"].ToString();
			if (jsonData.ContainsKey("cWCmd")) {
				mNewWallCmd.FromJson(JsonMapper.ToObject(jsonData["cWCmd"].ToString()));
			} else {
				mNewWallCmd = null;
			}
			if (jsonData.ContainsKey("param")) {
				JsonData paramJson = jsonData["param"];
				// The param type comes from its tp field: "StraightManualWall" gives a
				// straight-wall param, and any other value gives a prefab-wall param.
				string tp = paramJson["tp"].ToString();
				if (tp.Equals("StraightManualWall")) {
					mParam = new StraightWallDecorateParam();
				} else {
					mParam = new PrefabWallDecorateParam();
				}
				mParam.DeseriallizeFromJson(paramJson);
			}

			// dWCmds is read unconditionally, and each destroy command is rebuilt from its own
			// JSON string.
			JsonData dWCmds = jsonData["dWCmds"];
			int dWCmdCount = dWCmds.Count;
			for (int i = 0; i < dWCmdCount; i++) {
				CmdDestroyWall cmd = new CmdDestroyWall();
				cmd.FromJson(JsonMapper.ToObject(dWCmds[i].ToString()));
				mDestroyWallCmds.Add(cmd);
			}
		}
	}
}
