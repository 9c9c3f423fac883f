/*
 * Merges one wall corner into another. Walls that join both corners are destroyed, every other
 * wall at the source corner is re-pointed to the target, and the source corner is then destroyed
 * unless it is tagged Finish. Only the two corner IDs are stored and serialized, and the destroy
 * commands and re-pointed wall IDs are gathered again on each Execute. UnExecute undoes the
 * destroys in reverse, points the recorded walls back to the source and rebuilds both corners and
 * their openings.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using Dranonor;

namespace GallaTo
{
	public class CmdMergeWallCorner : BaseCommand
	{
		public static string CmdName = "MergeWallCorner";

		List<BaseCommand> mDestroyCmdList = new List<BaseCommand>();
		List<string> ChangeWallsIDList = new List<string>();
		List<Vector2[]> mDelWallSegs = new List<Vector2[]>();
		List<Wall> mNewWalls = new List<Wall>();
		public List<Vector2[]> GetDelWallSegs()
		{
			return mDelWallSegs;
		}
		public List<Wall> GetResult()
		{
			return mNewWalls;
		}

		public CmdMergeWallCorner(){}
		public CmdMergeWallCorner(WallCorner fromCorner, WallCorner toCorner)
		{
			mFromCornerID = fromCorner.ID;
			mToCornerID = toCorner.ID;
		}

		string mFromCornerID;
		string mToCornerID;

		public override void Execute()
		{
			mDestroyCmdList.Clear();

			WallCorner fromCorner = ObjectManager.Instance.FindObject<WallCorner>(mFromCornerID);
			WallCorner toCorner = ObjectManager.Instance.FindObject<WallCorner>(mToCornerID);

			bool isThisWallDestroy = false;
			List<Wall> notDestroyWalls = new List<Wall>();
			// A wall that appears in both corners' lists links the two corners and would end up
			// with both of its ends on toCorner, so it is queued for destruction instead.
			for (int i = 0; i < fromCorner.Walls.Count; i++)
			{
				isThisWallDestroy = false;
				Wall removeWall = fromCorner.Walls [i];
				for (int j = 0; j < toCorner.Walls.Count; j++)
				{
					Wall addWall = toCorner.Walls [j];
					if (removeWall.ID.Equals (addWall.ID))
					{
						BaseCommand cmdDestroyWall = new CmdDestroyWall (removeWall);
						mDestroyCmdList.Add (cmdDestroyWall);

						isThisWallDestroy = true;
					}
				}
				if (!isThisWallDestroy)
				{
					notDestroyWalls.Add (fromCorner.Walls [i]);
				}
			}

			for(int i = 0; i < notDestroyWalls.Count; i ++)
			{
				Wall updateWall = notDestroyWalls[i];
				// For example, a wall running from fromCorner to C becomes toCorner to C, and its
				// ID is recorded for undo.
				if(updateWall.StartCorner.Equals(fromCorner))
				{
					updateWall.StartCorner = toCorner;
				}
				
				else if(updateWall.EndCorner.Equals(fromCorner))
				{
					updateWall.EndCorner = toCorner;
				}
				
				ChangeWallsIDList.Add(updateWall.ID);
			}

			//earase from corners
			for(int i = 0; i < mDestroyCmdList.Count; i ++)
			{
				// These destroy commands took their snapshots in the loop above, before any wall
				// was re-pointed.
				mDestroyCmdList[i].Execute();
			}
			// A source corner tagged "Finish" is kept, and only its walls are moved away.
			if(!fromCorner.CompareTag("Finish"))
			{
				CmdDestroyWallCorner cmd_Destroy_Corner = new CmdDestroyWallCorner(fromCorner);
				cmd_Destroy_Corner.Execute();
				// Because it is added last, the reverse loop in UnExecute recreates this corner
				// before any wall destroy is undone.
				mDestroyCmdList.Add(cmd_Destroy_Corner);
			}

			//rebuild all walls
			toCorner.ReBuildAllWalls();

			//rebuild all door or windows
			for(int i = 0; i < toCorner.Walls.Count; i ++)
			{
				toCorner.Walls[i].BuildAboutDoorOrWinsInfo();
			}
		}

		public override void UnExecute()
		{
			//undo the destroys
			for(int i = mDestroyCmdList.Count - 1; i > -1; i --)
			{
				mDestroyCmdList[i].UnExecute();
			}
			
			//change back
			WallCorner updateCorner = ObjectManager.Instance.FindObject<WallCorner>(mToCornerID);
			// The corners are looked up only after the undo loop, since the source corner may just
			// have been recreated.
			WallCorner changedToCorner = ObjectManager.Instance.FindObject<WallCorner>(mFromCornerID);
			for(int i = 0; i < ChangeWallsIDList.Count; i ++)
			{
				Wall updateWall = ObjectManager.Instance.FindObject<Wall>(ChangeWallsIDList[i]);
				
				if(updateWall.StartCorner.Equals(updateCorner))
				{
					updateWall.StartCorner = changedToCorner;
				}
				
				else if(updateWall.EndCorner.Equals(updateCorner))
				{
					updateWall.EndCorner = changedToCorner;
				}
			}
			// Both corners are rebuilt because each one has lost or regained walls.
			changedToCorner.ReBuildAllWalls();
			updateCorner.ReBuildAllWalls();

			//rebuild all door or windows
			for(int i = 0; i < changedToCorner.Walls.Count; i ++)
			{
				changedToCorner.Walls[i].BuildAboutDoorOrWinsInfo();
			}
			for(int i = 0; i < updateCorner.Walls.Count; i ++)
			{
				updateCorner.Walls[i].BuildAboutDoorOrWinsInfo();
			}
			// Clearing lets a later Execute record a fresh list.
			ChangeWallsIDList.Clear();
		}

		#region serialize to json ...
		public override string ToJson()
		{
			JsonWriter json = new JsonWriter();
			json.WriteObjectStart();
			json.WritePropertyName("cmd"); json.Write(CmdName);
			json.WritePropertyName("fID"); json.Write(mFromCornerID);
			json.WritePropertyName("tID"); json.Write(mToCornerID);
			
			json.WriteObjectEnd();
			return json.ToString();
		}
		
		public override void FromJson(JsonData jsonData)
		{
			mFromCornerID = jsonData["fID"].ToString();
			mToCornerID = jsonData["tID"].ToString();
		}
		#endregion
	}
}
