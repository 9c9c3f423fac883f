/*
 * Replaces a straight wall with a prefab-built wall that keeps the same ID, corners and parent,
 * then recreates the old wall's doors and windows on it. The constructor captures everything from
 * the live wall up front as child commands: a wall destroy, a wall create carrying a
 * PrefabWallDecorateParam with the bundle ID, and one create per door or window. Execute runs them
 * in that order, so the new wall exists before openings are attached to it. UnExecute undoes the
 * create and then the destroy. ToJson nests each child's JSON as a string, and FromJson parses
 * those strings back into child commands.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using Dranonor;

namespace GallaTo
{
	public class CmdChangeToPrefabWall : BaseCommand
	{
		public static string CmdName = "ChangeToPrefabWall";

		public PrefabWall GetResult()
		{
			return mPrefabWall;
		}
		
		public CmdChangeToPrefabWall(){}
		public CmdChangeToPrefabWall(StraightManualWall wall, string bundleID)
		{
            mDestroyWallCmd = new CmdDestroyWall(wall);
            PrefabWallDecorateParam param = new PrefabWallDecorateParam();
            param.PrefabBundleID = bundleID;
            // Reusing wall.ID lets the door and window commands below, which name their wall by
            // this ID, find the new wall once the old one has been destroyed.
            mNewWallCmd = new CmdCreateWall(wall.ID, wall.StartCorner, wall.EndCorner, wall.ParentObject, param);
            mBundlID = bundleID;

            for (int i = 0; i < wall.doorOrWinList.Count; i++)
            {
                DoorOrWindow oldDoorOrWin = wall.doorOrWinList[i];
                // Each opening keeps its own ID, position and decoration, so it reappears
                // unchanged on the new wall.
                mICmdList.Add(new CmdCreateDoorOrWin(oldDoorOrWin.ID, oldDoorOrWin.Position, wall.ID, oldDoorOrWin.GetDecorateParam()));
            }
		}
		
		public override void Execute()
		{
			mDestroyWallCmd.Execute();
			mNewWallCmd.Execute();
			// Everything below relies on the create command having produced a PrefabWall.
			mPrefabWall = mNewWallCmd.GetResult() as PrefabWall;
			mPrefabWall.Build();
			// The wall is built before its openings are recreated, and their opening info is
			// computed only after all of them have been added.
			for (int i=0; i<mICmdList.Count; i++)
			{
				mICmdList[i].Execute();
			}
			mPrefabWall.BuildAboutDoorOrWinsInfo();
			// A perspective camera switches the wall to 3D and an orthographic one to 2D, so it
			// matches the current view.
			mPrefabWall.Switch3D(!Global.mainCamera.orthographic);
		}
		
		public override void UnExecute()
		{
			mNewWallCmd.UnExecute();
			mDestroyWallCmd.UnExecute();
		}
		
		BaseCommand mDestroyWallCmd;
		CmdCreateWall mNewWallCmd;
        string mBundlID;
		PrefabWall mPrefabWall;
		List<BaseCommand> mICmdList = new List<BaseCommand>();
		
		#region serialize to json
		public override string ToJson()
		{
			JsonWriter json = new JsonWriter();
			json.WriteObjectStart();
			json.WritePropertyName("cmd"); json.Write(CmdName);
            json.WritePropertyName("bID"); json.Write(mBundlID);
			json.WritePropertyName("dWCmd"); json.Write(mDestroyWallCmd.ToJson());
			json.WritePropertyName("cWCmd"); json.Write(mNewWallCmd.ToJson());
			// The cmds key is left out when the wall had no openings, which is why FromJson checks
			// ContainsKey before reading it.
			if(mICmdList.Count>0)
			{
				json.WritePropertyName("cmds"); json.WriteArrayStart();
				for(int i = 0; i < mICmdList.Count; i ++)
				{
					json.Write(mICmdList[i].ToJson());
				}
				json.WriteArrayEnd();
			}
			json.WriteObjectEnd();
			return json.ToString();
		}
		
		public override void FromJson(JsonData jsonData)
		{
			mICmdList.Clear();
            mBundlID = jsonData["bID"].ToString();
			mDestroyWallCmd = new CmdDestroyWall();
			// Each child was written as a JSON string, so it is parsed again before being handed
			// to the child's FromJson.
			mDestroyWallCmd.FromJson(JsonMapper.ToObject(jsonData["dWCmd"].ToString()));
			mNewWallCmd = new CmdCreateWall();
			mNewWallCmd.FromJson(JsonMapper.ToObject(jsonData["cWCmd"].ToString()));
			if(jsonData.ContainsKey("cmds"))
			{
				JsonData jsonArray  = jsonData["cmds"];
				for(int i = 0; i < jsonArray.Count; i ++)
				{
					CmdCreateDoorOrWin cmd = new CmdCreateDoorOrWin();
					cmd.FromJson(JsonMapper.ToObject(jsonArray[i].ToString()));
					mICmdList.Add(cmd);
				}
			}
		}
		#endregion
	}
}
