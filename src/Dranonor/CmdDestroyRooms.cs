/*
 * Deletes several rooms as one step by wrapping one CmdDestroyRoom per room, and each child
 * captures its room when the list is built. Execute and UnExecute run the children in list order.
 * ToJson nests each child's JSON in a "cmds" array, and FromJson reads that array back into new
 * children.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dranonor
{
    /// <summary>
    /// 批量删除房间命令
    /// </summary>
    public class CmdDestroyRooms : BaseCommand
    {
        private List<CmdDestroyRoom> mCmdList = new List<CmdDestroyRoom>();

        public static string CmdName = "DestroyRooms";

        public CmdDestroyRooms()
        {
        }
        public CmdDestroyRooms(List<Room> rooms)
        {
            for (int i = 0; i < rooms.Count;++i )
            {
                mCmdList.Add(new CmdDestroyRoom(rooms[i]));
            }
        }

        public override void Execute()
        {
            for (int i = 0; i < mCmdList.Count; ++i)
            {
                mCmdList[i].Execute();
            }
        }


        public override void UnExecute()
        {
            for (int i = 0; i < mCmdList.Count; ++i)
            {
                mCmdList[i].UnExecute();
            }
        }

        public override string ToJson()
        {
            LitJson.JsonWriter jsonWriter = new LitJson.JsonWriter();
            jsonWriter.WriteObjectStart();

            jsonWriter.WritePropertyName("cmd");
            jsonWriter.Write(CmdName);

            jsonWriter.WritePropertyName("cmds");
            jsonWriter.WriteArrayStart();
            for (int i = 0; i < mCmdList.Count; ++i)
            {
                // Each child's JSON text is parsed back into JsonData and written to this writer.
                // It therefore appears as a nested object rather than as an escaped string.
                LitJson.JsonMapper.ToObject(mCmdList[i].ToJson()).ToJson(jsonWriter);
            }
            jsonWriter.WriteArrayEnd();

            jsonWriter.WriteObjectEnd();
            return jsonWriter.ToString();
        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);
            // Clearing first means that loading twice does not duplicate the children.
            mCmdList.Clear();
            LitJson.JsonData cmds = jsonData["cmds"];
            for (int i = 0; i < cmds.Count;++i )
            {
                CmdDestroyRoom cmd = new CmdDestroyRoom(); 
                cmd.FromJson(cmds[i]);

                mCmdList.Add(cmd);
            }
        }
    }
}
