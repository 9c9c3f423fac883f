/*
 * Holds three room-generation paths for a floor plan. ReGenerateAllRooms detects room outlines
 * from the walls and corners and builds each room directly, outside undo. CmdGenerateAllRooms has
 * two modes. When the setting limits generation to rooms of new walls, it delegates to
 * CmdGenerateRoomsBySwitch. Otherwise it detects outlines, asks the floor plan to generate the
 * rooms and records one CmdCreateRoom per room. Its JSON form lists child commands by their "cmd"
 * name. CmdGenerateAllRooms_New runs its child list forward on Execute and on UnExecute.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dranonor
{
    /// <summary>
    /// 房间分析的GenerateRooms老方法
    /// </summary>
    public class ReGenerateAllRooms
    {
        public ReGenerateAllRooms()
        {

        }

        public static void GenerateAllRooms(FloorPlan floorPlan)
        {
			List<RoomAlgoritmData> roomPoints;
            RoomAlgorithm.AutoDetectRoomCorners(floorPlan.wallList, floorPlan.cornerList, out roomPoints);

			for (int i = 0; i < roomPoints.Count; ++i)
			{
				Room room = ObjectManager.Instance.CreateObject<Room>(ObjectManager.Instance.GenObjectID(), floorPlan);
				// Every detected room gets 0.6 by 0.6 tiles and no texture bundle.
				room.BuildParam(roomPoints[i], 0.6f, 0.6f, null);
			}
        }
    }

    /// <summary>
    /// 房间分析的GenerateRooms新方法
    /// </summary>
    public class CmdGenerateAllRooms_New : BaseCommand
    {
        List<BaseCommand> mCmds = new List<BaseCommand>();

        public CmdGenerateAllRooms_New(List<Wall> newWalls,List<Vector2[]> inserted_wall_segments,FloorPlan mManager)
        {
        }

        public override void Execute()
        {
            for (int i = 0; i < mCmds.Count; ++i)
            {
                mCmds[i].Execute();
            }
        }

        public override void UnExecute()
        {
            for (int i = 0; i < mCmds.Count; ++i)
            {
                mCmds[i].UnExecute();
            }
        }
    }

	public class CmdGenerateAllRooms : BaseCommand
	{
        /// <summary>
        /// Set only when OnlyGenerateNewWallRooms is on; when it is set, Execute and UnExecute
        /// delegate entirely to it.
        /// </summary>
        BaseCommand selectedGenerateRoomCmd = null;
		List<BaseCommand> mCmds = new List<BaseCommand>();

        /// <summary>
        /// Execute fills this list from the results of the recorded CmdCreateRoom commands.
        /// </summary>
        public List<Room> newRooms = new List<Room>();

		public static string CmdName = "GenerateAllRooms";

        List<CmdCreateRoom> newRoomCmd = new List<CmdCreateRoom>();

		public CmdGenerateAllRooms()
		{
		}

        public CmdGenerateAllRooms(BaseObject mEnteredObj)
        {
            if (SettingManager.Instance.OnlyGenerateNewWallRooms)
            {
                selectedGenerateRoomCmd = new CmdGenerateRoomsBySwitch(mEnteredObj);
            }
            else
            {
                // mEnteredObj is cast with as, so it must be a FloorPlan on this path.
                FloorPlan floorPlan = mEnteredObj as FloorPlan;
               

                List<Room> rooms = new List<Room>();

                List<RoomAlgoritmData> roomDatas;
                floorPlan.AutoDetectRoomCorners(floorPlan.wallList, floorPlan.cornerList, out roomDatas);
                // roomDatas and rooms are paired by index: room i goes with outline i. The
                // CmdCreateRoom for it copies that room's name, tile size and texture bundle.
                rooms = floorPlan.GenerateRoom(roomDatas);

                for (int i = 0; i < rooms.Count; ++i)
                {
                    newRoomCmd.Add(new CmdCreateRoom(rooms[i].name,
                    roomDatas[i],
                    rooms[i].mBlockWidth,rooms[i].mBlockHeight,rooms[i].mTexBundleID, mEnteredObj));
                }
            }
        }

		public override void Execute()
		{
            if (selectedGenerateRoomCmd != null)
            {
                selectedGenerateRoomCmd.Execute();
            }
            else
            {
                for (int i = 0; i < mCmds.Count; ++i)
                {
                    mCmds[i].Execute();
                }
                for (int i = 0; i < newRoomCmd.Count; ++i)
                {
                    // GetResult returns the room that each CmdCreateRoom made in its latest
                    // Execute, or null if it has not run.
                    newRooms.Add(newRoomCmd[i].GetResult());
                }
            }
		}


		public override void UnExecute()
		{
            if (selectedGenerateRoomCmd != null)
            {
                selectedGenerateRoomCmd.UnExecute();
            }
            else
            {
                // Undo runs in reverse order, so each child is reversed before the children that
                // ran ahead of it.
                for (int i = mCmds.Count - 1; i >= 0; --i)
                {
                    mCmds[i].UnExecute();
                }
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
			for (int i = 0; i < mCmds.Count;++i )
			{
				LitJson.JsonMapper.ToObject(mCmds[i].ToJson()).ToJson(jsonWriter);
			}
			jsonWriter.WriteArrayEnd();

			jsonWriter.WriteObjectEnd();
			return jsonWriter.ToString();
		}

		public override void FromJson(LitJson.JsonData jsonData)
		{
			base.FromJson(jsonData);
			LitJson.JsonData jsonCmds = jsonData["cmds"];
			mCmds.Clear();
			for (int i = 0; i < jsonCmds.Count;++i )
			{
				BaseCommand cmd = null;
				// Each child is picked by its "cmd" name, matched against CmdCreateRoom,
				// CmdRoomCopyParam or CmdDestroyRooms. Any other name leaves cmd null, and the
				// FromJson call below then throws.
				string cmdName = jsonCmds[i]["cmd"].ToString();
				if (cmdName == CmdCreateRoom.CmdName) cmd = new CmdCreateRoom();
				else if (cmdName == CmdRoomCopyParam.CmdName) cmd = new CmdRoomCopyParam();
                else if (cmdName == CmdDestroyRooms.CmdName) cmd = new CmdDestroyRooms();

				cmd.FromJson(jsonCmds[i]);
				mCmds.Add(cmd);
			}
		}
	}
}
