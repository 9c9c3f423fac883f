/*
 * Replaces a wall with a new one that has the same ID, corners and parent but a default
 * straight-wall decoration, then re-adds each of the old wall's doors and windows. The constructor
 * builds a destroy command, a create command and one door-or-window command per opening. Execute
 * runs them in that order and keeps the created wall for GetResult. ToJson stores each child
 * command's JSON as a string value, which FromJson parses back into fresh child commands.
 */
using System.Collections.Generic;
using LitJson;
using Dranonor;
using UnityEngine;

namespace GallaTo
{
    public class CmdChangeToManualWall : BaseCommand
    {
        public static string CmdName = "ChangeToManualWall";
        private BaseCommand mDestroyWallCmd;
        private List<BaseCommand> mICmdList = new List<BaseCommand>();
        private CmdCreateWall mNewWallCmd;
        private Wall mWall;

        public CmdChangeToManualWall()
        {
        }

        public CmdChangeToManualWall(Wall wall)
        {
            mDestroyWallCmd = new CmdDestroyWall(wall);
            // No fields are set on this parameter object, so the old wall's decoration is not
            // carried over to the replacement.
            var param = new StraightWallDecorateParam();

            mNewWallCmd = new CmdCreateWall(
                wall.ID,
                wall.StartCorner,
                wall.EndCorner,
                wall.ParentObject,
                param);

            for (var i = 0; i < wall.doorOrWinList.Count; i++)
            {
                var curDoorOrWin = wall.doorOrWinList[i];

                // Each opening keeps its own ID, position and decoration parameters and targets
                // wall.ID, which the replacement wall reuses.
                mICmdList.Add(
                    new CmdCreateDoorOrWin(
                        curDoorOrWin.ID,
                        curDoorOrWin.Position,
                        wall.ID,
                        curDoorOrWin.GetDecorateParam()));
            }
        }

        public Wall GetResult()
        {
            return mWall;
        }

        public override void Execute()
        {
            // Destroy runs before create, so the old wall holding this ID is gone before the new
            // wall with the same ID is made; the openings follow because they name that ID.
            mDestroyWallCmd.Execute();
            mNewWallCmd.Execute();
            mWall = mNewWallCmd.GetResult();

            for (var i = 0; i < mICmdList.Count; i++) mICmdList[i].Execute();

            mWall.BuildAboutDoorOrWinsInfo();
            mWall.Switch3D(!Global.mainCamera.orthographic);
        }

        public override void UnExecute()
        {
            // Undo reverses the wall steps: the new wall is removed before the old one is
            // restored.
            mNewWallCmd.UnExecute();
            mDestroyWallCmd.UnExecute();
        }

        public override string ToJson()
        {
            var writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("cmd");
            writer.Write(CmdName);
            writer.WritePropertyName("dWCmd");
            writer.Write(mDestroyWallCmd.ToJson());
            writer.WritePropertyName("cWCmd");
            writer.Write(mNewWallCmd.ToJson());
            // The cmds key is written only when there are openings, which is why FromJson tests
            // for it with ContainsKey.
            if (mICmdList.Count > 0)
            {
                writer.WritePropertyName("cmds");
                writer.WriteArrayStart();
                for (var i = 0; i < mICmdList.Count; i++) writer.Write(mICmdList[i].ToJson());
                writer.WriteArrayEnd();
            }

            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            mICmdList.Clear();

            mDestroyWallCmd = new CmdDestroyWall();
            mDestroyWallCmd.FromJson(JsonMapper.ToObject(jsonData["dWCmd"].ToString()));

            mNewWallCmd = new CmdCreateWall();
            mNewWallCmd.FromJson(JsonMapper.ToObject(jsonData["cWCmd"].ToString()));

            if (jsonData.ContainsKey("cmds"))
            {
                var jd_cmd = jsonData["cmds"];
                for (var i = 0; i < jd_cmd.Count; i++)
                {
                    CmdCreateDoorOrWin cmd_createDW = new CmdCreateDoorOrWin();
                    cmd_createDW.FromJson(JsonMapper.ToObject(jd_cmd[i].ToString()));
                    mICmdList.Add(cmd_createDW);
                }
            }
        }
    }
}
