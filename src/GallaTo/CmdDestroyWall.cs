/*
 * Removes a wall and can rebuild it, along with either of its corners if they have since
 * disappeared, from mementos taken when the command was created. Init snapshots the wall, both
 * corners and the parent ID. Execute destroys the wall by ID and rebuilds the remaining walls at
 * each corner. UnExecute recreates any missing corner, recreates the wall as the memento's
 * recorded type under the same ID, and then rebuilds the walls at both corners and the wall's
 * opening info. The parameterless constructor allocates empty mementos for FromJson to fill.
 */
using UnityEngine;
using LitJson;
using Dranonor;

namespace GallaTo
{
	public class CmdDestroyWall : BaseCommand
	{
		public static string CmdName = "DestroyWall";
		
		public CmdDestroyWall()
		{
			// These mementos must exist before FromJson runs, because it deserializes into them
			// instead of creating new ones.
			mStartCornerMemo = new GallaTo.WallCorner.WallCornerMemento();
			mEndCornerMemo = new GallaTo.WallCorner.WallCornerMemento();
			mWallMemo = new Dranonor.Wall.WallMemento();
		}
		public CmdDestroyWall(string id)
		{
			Init(ObjectManager.Instance.FindObject<Wall>(id));
		}

		public CmdDestroyWall(Wall wall)
		{
			Init(wall);
		}
		void Init(Wall wall)
		{
			mID = wall.ID;
			
			mStartCornerID = wall.StartCorner.ID;
			mEndCornerID = wall.EndCorner.ID;
			// Snapshots are taken at construction rather than in Execute, so undo restores the
			// state as it was when the command was built.
			mWallMemo = wall.CreateMemento();
			
			mStartCornerMemo = wall.StartCorner.CreateMemento();
			mEndCornerMemo = wall.EndCorner.CreateMemento();
			mParentID = wall.ParentObject.ID;
		}

		public override void Execute()
		{
			Wall destroyedWall = ObjectManager.Instance.FindObject<Wall>(mID);
			
			WallCorner startCorner = destroyedWall.StartCorner as WallCorner;
			WallCorner endCorner = destroyedWall.EndCorner as WallCorner;
			
			ObjectManager.Instance.DestroyObject(destroyedWall);
			
			// A corner left with no walls is skipped here; this command does not destroy it.
			if(startCorner.Walls.Count != 0 )
			{
				startCorner.ReBuildAllWalls();
			}
			
			if(endCorner.Walls.Count!= 0)
			{
				endCorner.ReBuildAllWalls();
			}
		}
		public override void UnExecute()
		{
			WallCorner startCorner = ObjectManager.Instance.FindObject<WallCorner>(mStartCornerID);
			WallCorner endCorner = ObjectManager.Instance.FindObject<WallCorner>(mEndCornerID);
			//判断墙角是否被销毁
			BaseObject wallParentObj = ObjectManager.Instance.FindObject<BaseObject>(mParentID);

			// A corner may be missing if another command removed it, so it is recreated under its
			// old ID from its snapshot.
			if(startCorner == null)
			{
				startCorner = ObjectManager.Instance.CreateObject<WallCorner>(mStartCornerID, wallParentObj);
				startCorner.RestoreMemento(mStartCornerMemo);
				startCorner.name = "WallCorner";
			}
			if(endCorner == null)
			{
				endCorner = ObjectManager.Instance.CreateObject<WallCorner>(mEndCornerID, wallParentObj);
				endCorner.RestoreMemento(mEndCornerMemo);
				endCorner.name = "WallCorner";
			}

			// MementoType lets this one command recreate whichever wall subclass was destroyed.
			Wall recreateWall = ObjectManager.Instance.CreateObject(mID, wallParentObj, mWallMemo.MementoType()) as Wall;
			recreateWall.RestoreMemento(mWallMemo);
			// The corners are rebuilt only after the wall exists again, so their rebuilt walls
			// include it.
			startCorner.ReBuildAllWalls();
			endCorner.ReBuildAllWalls();

			recreateWall.BuildAboutDoorOrWinsInfo();
		}
		IMemento mWallMemo;
		IMemento mStartCornerMemo;
		IMemento mEndCornerMemo;

		string mID;
		string mParentID;
		string mStartCornerID;
		string mEndCornerID;

		#region serialize to json
		public override string ToJson()
		{
			JsonWriter json = new JsonWriter();
			json.WriteObjectStart();
			json.WritePropertyName("id"); json.Write(mID);
			json.WritePropertyName("sID"); json.Write(mStartCornerID);
			json.WritePropertyName("eID"); json.Write(mEndCornerID);
			json.WritePropertyName("pID"); json.Write(mParentID);
			json.WritePropertyName("wMem"); json.WriteObjectStart(); mWallMemo.SerializeToJson(json); json.WriteObjectEnd();
			json.WritePropertyName("sMem"); json.WriteObjectStart(); mStartCornerMemo.SerializeToJson(json); json.WriteObjectEnd();
			json.WritePropertyName("eMem"); json.WriteObjectStart(); mEndCornerMemo.SerializeToJson(json); json.WriteObjectEnd();

			json.WritePropertyName("cmd"); json.Write(CmdName);
			json.WriteObjectEnd();
			return json.ToString();
		}

		public override void FromJson(JsonData jsonData)
		{
			base.FromJson(jsonData);			
			mID = jsonData["id"].ToString();
			mStartCornerID = jsonData["sID"].ToString();
			mEndCornerID = jsonData["eID"].ToString();
			mParentID = jsonData ["pID"].ToString ();
			mWallMemo.DeseriallizeFromJson(jsonData["wMem"]);
			mStartCornerMemo.DeseriallizeFromJson(jsonData["sMem"]);
			mEndCornerMemo.DeseriallizeFromJson(jsonData["eMem"]);
		}
		#endregion
	}
}
