/*
 * Swaps a wall's decoration parameters and can swap them back, finding the wall by ID each time so
 * it still works after the object was recreated. One constructor reads the wall's current params
 * as the old value, while the other takes both values explicitly. Execute and UnExecute each apply
 * a param set, rebuild the walls at both corners, refresh door and window info and match the 3D
 * state of the wall and its sub-corners to the camera. Params are stored as nested objects, and
 * their "tp" field picks the param class on load.
 */
using UnityEngine;
using LitJson;
using Dranonor;

namespace GallaTo
{
	public class CmdChangeWallDecorate : BaseCommand
	{
		public static string CmdName = "ChangeWallDecorate";

		public CmdChangeWallDecorate(){}
		public CmdChangeWallDecorate(Wall wall, WallDecorateParam param)
		{
			mID = wall.ID;
			mOldParam = wall.GetDecorateParam();
			mNewParam = param;
		}
		public CmdChangeWallDecorate(Wall wall, WallDecorateParam oldParam, WallDecorateParam newParam)
		{
			mID = wall.ID;
			mOldParam = oldParam;
			mNewParam = newParam;
		}

		public override void Execute()
		{
			Wall destObj = ObjectManager.Instance.FindObject<Wall>(mID);
			destObj.SetWallDecorateParam(mNewParam);
			// Rebuilding at both corners updates every wall that meets this one at either end.
			destObj.StartCorner.ReBuildAllWalls();
			destObj.EndCorner.ReBuildAllWalls();
			destObj.BuildAboutDoorOrWinsInfo();
			destObj.Switch3D(!Global.mainCamera.orthographic);
			
			for(int i = 0; i < destObj.subCornerList.Count; i ++)
			{
				destObj.subCornerList[i].Switch3D(!Global.mainCamera.orthographic);
			}
		}

		public override void UnExecute()
		{
			Wall destObj = ObjectManager.Instance.FindObject<Wall>(mID);
			destObj.SetWallDecorateParam(mOldParam);
			// Undo builds this wall itself first and refreshes its openings before the corners, an
			// order that differs from Execute.
			destObj.Build();
			destObj.BuildAboutDoorOrWinsInfo();
			destObj.StartCorner.ReBuildAllWalls();
			destObj.EndCorner.ReBuildAllWalls();
			
			destObj.Switch3D(!Global.mainCamera.orthographic);
			for(int i = 0; i < destObj.subCornerList.Count; i ++)
			{
				destObj.subCornerList[i].Switch3D(!Global.mainCamera.orthographic);
			}
		}

		string mID;
		WallDecorateParam mOldParam;
		WallDecorateParam mNewParam;


		#region serialize to json
		public override string ToJson() {
			JsonWriter json = new JsonWriter();
			json.WriteObjectStart();
			
			json.WritePropertyName("cmd"); json.Write(CmdName);
			json.WritePropertyName("id"); json.Write(mID);
			// Each param is written inside its own object, so SerializeToJson only has to add
			// properties.
			json.WritePropertyName("oP"); json.WriteObjectStart();mOldParam.SerializeToJson(json); json.WriteObjectEnd();
			json.WritePropertyName("nP"); json.WriteObjectStart();mNewParam.SerializeToJson(json); json.WriteObjectEnd();
			
			json.WriteObjectEnd();
			return json.ToString();
		}
		
		public override void FromJson(JsonData jsonData)
		{
			mID = jsonData["id"].ToString();
			// A missing oP or nP key leaves that param unchanged, which is null on a freshly
			// constructed command.
			if(jsonData.ContainsKey("oP"))
			{
				JsonData paramData = jsonData["oP"];
			string tp =paramData ["tp"].ToString ();
			// Only the exact string "StraightManualWall" yields a straight param; any other tp
			// value, including an unknown one, yields a prefab param.
			if(tp.Equals("StraightManualWall"))
					{
				mOldParam = new StraightWallDecorateParam ();
			}
			else  {
				mOldParam = new PrefabWallDecorateParam ();
			}
				mOldParam.DeseriallizeFromJson(paramData);
			}
			if(jsonData.ContainsKey("nP"))
			{
				JsonData paramData = jsonData["nP"];
			string tp =paramData ["tp"].ToString ();
			if(tp.Equals("StraightManualWall"))
					{
				mNewParam = new StraightWallDecorateParam ();
			}
			else  {
				mNewParam = new PrefabWallDecorateParam ();
			}
				mNewParam.DeseriallizeFromJson(paramData);
			}
		}
		#endregion
	}
}
