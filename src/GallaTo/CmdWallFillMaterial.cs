/*
 * Sets the texture bundle on one side of a straight wall and restores the previous bundle on undo.
 * The boolean picks the side, with true meaning the right side and false the left, and the old
 * bundle for that side is read at construction. Execute and UnExecute each set the bundle, refresh
 * door and window info and then rebuild the wall. The four fields are serialized flat.
 */
using UnityEngine;
using LitJson;
using Dranonor;

namespace GallaTo
{
	public class CmdWallFillMaterial : BaseCommand
	{
		public static string CmdName = "WallFillMaterial";

		public CmdWallFillMaterial(){}
		public CmdWallFillMaterial(StraightManualWall wall, bool rightOrLeft, string bundleID)
		{
			mID = wall.ID;
			mNewBundleID = bundleID;
			mIsRightOrLeft = rightOrLeft;
			// Capturing the old bundle here means undo restores the texture this side had when the
			// command was built.
			mOldBundleID = rightOrLeft ? wall.RightTextureBundleID : wall.LeftTextureBundleID;
		}
		
		public CmdWallFillMaterial(StraightManualWall wall, bool rightOrLeft, string bundleID, bool useShadow)
		{
			mID = wall.ID;
			mNewBundleID = bundleID;
			mIsRightOrLeft = rightOrLeft;
			mOldBundleID = rightOrLeft ? wall.RightTextureBundleID : wall.LeftTextureBundleID;
		}
		
		public override void Execute()
		{
			StraightManualWall wall = ObjectManager.Instance.FindObject<StraightManualWall>(mID);			
			if(mIsRightOrLeft)
			{
				wall.RightTextureBundleID = mNewBundleID;
			}
			else
			{
				wall.LeftTextureBundleID = mNewBundleID;
			}
			wall.BuildAboutDoorOrWinsInfo();
			wall.Build();
		}
		
		public override void UnExecute()
		{
			StraightManualWall wall = ObjectManager.Instance.FindObject<StraightManualWall>(mID);
			if(mIsRightOrLeft)
			{
				wall.RightTextureBundleID = mOldBundleID;
			}
			else
			{
				wall.LeftTextureBundleID = mOldBundleID;
			}
			
			wall.BuildAboutDoorOrWinsInfo();
			wall.Build();
		}
		
		string mID;
		string mNewBundleID;
		string mOldBundleID;
		bool mIsRightOrLeft;
		
		#region serialize to json
		public override string ToJson()
		{
			JsonWriter json = new JsonWriter();
			json.WriteObjectStart();
			json.WritePropertyName("cmd"); json.Write(CmdName);
			json.WritePropertyName("id"); json.Write(mID);
			json.WritePropertyName("nBID"); json.Write(mNewBundleID);
			json.WritePropertyName("oBID"); json.Write(mOldBundleID);
			// bool.ToString writes "True" or "False", which bool.Parse in FromJson reads back.
			json.WritePropertyName("rOrL"); json.Write(mIsRightOrLeft.ToString());
			
			json.WriteObjectEnd();
			return json.ToString();
		}
		
		public override void FromJson(JsonData jsonData)
		{
			mID = jsonData["id"].ToString();
			mNewBundleID = jsonData ["nBID"].ToString ();
			mOldBundleID = jsonData ["oBID"].ToString ();
			mIsRightOrLeft = bool.Parse(jsonData["rOrL"].ToString());
		}
		#endregion
	}
}
