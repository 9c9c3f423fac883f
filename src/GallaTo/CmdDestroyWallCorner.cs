/*
 * Deletes a wall corner together with every wall attached to it and restores them on undo. The
 * constructors snapshot the corner and create one CmdDestroyWall for each wall attached at that
 * moment. Execute runs those destroys first and then destroys the corner if it still exists.
 * UnExecute recreates the corner from its memento when it is missing, before undoing the wall
 * destroys, because each wall restore looks up its corners by ID.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using Dranonor;

namespace GallaTo
{
	public class CmdDestroyWallCorner : BaseCommand
	{
		public static string CmdName = "DestroyWallCorner";

		public CmdDestroyWallCorner(){mMemoCorner = new GallaTo.WallCorner.WallCornerMemento();}
		public CmdDestroyWallCorner(string id)
		{
			mID = id;

			WallCorner corner = ObjectManager.Instance.FindObject<WallCorner>(id);
			mMemoCorner = corner.CreateMemento();

			for(int i = 0; i < corner.Walls.Count; i ++)
			{
				mDestroyWallsCmd.Add(new CmdDestroyWall(corner.Walls[i]));
			}
		}

		public CmdDestroyWallCorner(WallCorner corner)
		{
			mID = corner.ID;
			mMemoCorner = corner.CreateMemento();
			
			for(int i = 0; i < corner.Walls.Count; i ++)
			{
				mDestroyWallsCmd.Add(new CmdDestroyWall(corner.Walls[i]));
			}
		}

		public override void Execute()
		{
			for(int i = 0; i < mDestroyWallsCmd.Count; i ++)
			{
				mDestroyWallsCmd[i].Execute();
			}
			
			WallCorner corner = ObjectManager.Instance.FindObject<WallCorner>(mID);
			// The null check allows for the corner having already been removed while its walls
			// were destroyed.
			if(corner != null)
			{
				ObjectManager.Instance.DestroyObject(corner);
			}
		}
		
		public override void UnExecute()
		{
			WallCorner corner = ObjectManager.Instance.FindObject<WallCorner>(mID);
			if(corner == null)
			{
				// The parent and the corner ID both come from the memento, so the corner is
				// recreated in its original place in the hierarchy.
				BaseObject parentObj = ObjectManager.Instance.FindObject<BaseObject>(mMemoCorner.GetParentID());
				corner = ObjectManager.Instance.CreateObject<WallCorner>(mMemoCorner.GetID(), parentObj);
				corner.RestoreMemento(mMemoCorner);
			}
			
			// The wall destroys are undone in the same forward order in which Execute ran them.
			for(int i = 0; i < mDestroyWallsCmd.Count; i ++)
			{
				mDestroyWallsCmd[i].UnExecute();
			}
		}

		string mID;
		IMemento mMemoCorner;
		List<BaseCommand> mDestroyWallsCmd = new List<BaseCommand>();
		
		#region serialize to json
		public override string ToJson( )
		{
			JsonWriter json = new JsonWriter();
			json.WriteObjectStart();
			json.WritePropertyName("cmd"); json.Write(CmdName);
			json.WritePropertyName("id"); json.Write(mID);
			json.WritePropertyName("mem"); json.WriteObjectStart(); mMemoCorner.SerializeToJson(json); json.WriteObjectEnd();
			// The cmds array is written even when it is empty, because FromJson reads it without
			// checking first.
			json.WritePropertyName("cmds"); json.WriteArrayStart();
			for(int i = 0; i < mDestroyWallsCmd.Count; i ++)
			{
				json.Write(mDestroyWallsCmd[i].ToJson());
			}
			json.WriteArrayEnd();
			json.WriteObjectEnd();
			return json.ToString();
		}
		
		public override void FromJson(JsonData jsonData)
		{
			mDestroyWallsCmd.Clear();
			mID = jsonData["id"].ToString();
			mMemoCorner.DeseriallizeFromJson(jsonData["mem"]);
			JsonData jsonArray  = jsonData["cmds"];
			for(int i = 0; i < jsonArray.Count; i ++)
			{
				// Each element is a string produced by CmdDestroyWall.ToJson, so it is parsed into
				// JSON again before being loaded.
				CmdDestroyWall cmd = new CmdDestroyWall();
				cmd.FromJson(JsonMapper.ToObject(jsonArray[i].ToString()));
				mDestroyWallsCmd.Add(cmd);
			}
		}
		#endregion
	}
}
