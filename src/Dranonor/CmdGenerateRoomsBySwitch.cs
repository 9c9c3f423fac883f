using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Generates rooms when only rooms for new walls are wanted (the "only new wall rooms"
    /// setting): the room outlines are detected from the walls, an existing room whose outline is
    /// still there is left alone, a room is created for each new outline, and rooms whose outline
    /// is gone are destroyed. A new room that covers the centre of a destroyed one takes over that
    /// room's settings. Everything is decided in the constructor; Execute and undo replay it.
    /// </summary>
    public class CmdGenerateRoomsBySwitch : BaseCommand
    {
        public static string CmdName = "GenerateRoomsBySwitch";

        private List<BaseCommand> mCmds = new List<BaseCommand>();

        public CmdGenerateRoomsBySwitch()
        {
        }

        public CmdGenerateRoomsBySwitch(BaseObject mEnteredObj)
        {
            FloorPlan floorPlan = mEnteredObj as FloorPlan;
            if (floorPlan == null)
            {
                return;
            }

            List<RoomAlgoritmData> roomDatas;
            RoomAlgorithm.AutoDetectRoomCorners(floorPlan.wallList, floorPlan.cornerList, out roomDatas);

            List<Room> oldRooms = new List<Room>(floorPlan.roomList);
            List<Room> keptRooms = new List<Room>();
            List<RoomAlgoritmData> newDatas = new List<RoomAlgoritmData>();

            for (int i = 0; i < roomDatas.Count; i++)
            {
                Room same = null;
                for (int j = 0; j < oldRooms.Count; j++)
                {
                    if (!keptRooms.Contains(oldRooms[j]) && SameCorners(oldRooms[j].room_algorithm_data.mSurroundCorners, roomDatas[i].mSurroundCorners))
                    {
                        same = oldRooms[j];
                        break;
                    }
                }
                if (same != null)
                {
                    keptRooms.Add(same);
                }
                else
                {
                    newDatas.Add(roomDatas[i]);
                }
            }

            List<Room> goneRooms = new List<Room>();
            for (int j = 0; j < oldRooms.Count; j++)
            {
                if (!keptRooms.Contains(oldRooms[j]))
                {
                    goneRooms.Add(oldRooms[j]);
                }
            }

            List<CmdCreateRoom> createCmds = new List<CmdCreateRoom>();
            for (int i = 0; i < newDatas.Count; i++)
            {
                CmdCreateRoom create = new CmdCreateRoom("Room", newDatas[i], Ceiling.DefaultBlockSize.x, Ceiling.DefaultBlockSize.y, null, floorPlan);
                createCmds.Add(create);
                mCmds.Add(create);
            }

            // Settings move from a destroyed room to the new room that covers its centre.
            Vector3 planPos = floorPlan.transform.position;
            for (int j = 0; j < goneRooms.Count; j++)
            {
                Room gone = goneRooms[j];
                Vector3 center = gone.Center;
                for (int i = 0; i < newDatas.Count; i++)
                {
                    if (Contains(newDatas[i].SurroundPointsV3, center - planPos))
                    {
                        mCmds.Add(new CmdRoomCopyParam(gone.ID, createCmds[i].GetID()));
                        break;
                    }
                }
            }

            if (goneRooms.Count > 0)
            {
                mCmds.Add(new CmdDestroyRooms(goneRooms));
            }
        }

        /// <summary>
        /// Outlines are the same when they join the same corners, in any order.
        /// </summary>
        private static bool SameCorners(List<string> a, List<string> b)
        {
            if (a == null || b == null || a.Count == 0 || a.Count != b.Count)
            {
                return false;
            }
            HashSet<string> set = new HashSet<string>(a);
            for (int i = 0; i < b.Count; i++)
            {
                if (!set.Contains(b[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Point-in-polygon test on the horizontal plane (x, z).
        /// </summary>
        private static bool Contains(List<Vector3> poly, Vector3 p)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                Vector3 a = poly[i];
                Vector3 b = poly[j];
                if (((a.z > p.z) != (b.z > p.z)) &&
                    (p.x < (b.x - a.x) * (p.z - a.z) / (b.z - a.z) + a.x))
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        public override void Execute()
        {
            for (int i = 0; i < mCmds.Count; i++)
            {
                mCmds[i].Execute();
            }
        }

        public override void UnExecute()
        {
            for (int i = mCmds.Count - 1; i >= 0; i--)
            {
                mCmds[i].UnExecute();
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
            for (int i = 0; i < mCmds.Count; ++i)
            {
                jsonWriter.Write(mCmds[i].ToJson());
            }
            jsonWriter.WriteArrayEnd();
            jsonWriter.WriteObjectEnd();
            return jsonWriter.ToString();
        }

        /// <summary>
        /// Reads back what ToJson wrote: CreateRoom, RoomCopyParam and DestroyRooms entries, each
        /// a JSON string.
        /// </summary>
        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);
            mCmds.Clear();
            LitJson.JsonData jsonCmds = jsonData["cmds"];
            for (int i = 0; i < jsonCmds.Count; ++i)
            {
                LitJson.JsonData item = jsonCmds[i];
                if (item.IsString)
                {
                    item = LitJson.JsonMapper.ToObject(item.ToString());
                }
                string cmdName = item["cmd"].ToString();
                BaseCommand cmd = null;
                if (cmdName == CmdCreateRoom.CmdName) cmd = new CmdCreateRoom();
                else if (cmdName == CmdRoomCopyParam.CmdName) cmd = new CmdRoomCopyParam();
                else if (cmdName == CmdDestroyRooms.CmdName) cmd = new CmdDestroyRooms();
                if (cmd == null)
                {
                    continue;
                }
                cmd.FromJson(item);
                mCmds.Add(cmd);
            }
        }
    }
}
