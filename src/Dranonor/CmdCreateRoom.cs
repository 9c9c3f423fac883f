/*
 * Creates one room under a parent object and can undo and redo the creation. The full constructor
 * fixes a new object ID at once, so each redo recreates the room under that same ID; FromJson
 * fills the same fields from a saved command. The first Execute builds the room from outline data,
 * tile size and texture bundle. UnExecute takes a memento of the room before destroying it, and
 * later Executes rebuild from that memento, so the room's state at undo time is what comes back.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dranonor
{
    public class CmdCreateRoom : BaseCommand
    {
        private string mName;
        private string mID;

        /// <summary>
        /// Room outline data. The default constructor creates an empty instance so that FromJson
        /// can fill it through ReadJson.
        /// </summary>
        private RoomAlgoritmData roomData;

        private float mBlockWidth;
        private float mBlockHeight;

        private string mTexBundleID = null;

        private string mParentID;

        private Room mRoom;

        /// <summary>
        /// Null until the first UnExecute; once it is set, Execute takes the restore path.
        /// </summary>
        private IMemento roomMemo = null;

        public static string CmdName = "CreateRoom";

        public CmdCreateRoom()
            : base()
        {
            roomData = new RoomAlgoritmData();
        }

        public CmdCreateRoom(string name, RoomAlgoritmData roomData, 
            float paramBlockWidth, float paramBlockHeight, string paramTexBundleID, 
            BaseObject parent)
            : base()
        {
            mID = ObjectManager.Instance.GenObjectID();
            mName = name;
            this.roomData = roomData;
            mBlockWidth = paramBlockWidth;
            mBlockHeight = paramBlockHeight;
            mTexBundleID = paramTexBundleID;
            // parent must not be null here. Only its ID is kept, and Execute looks the parent up
            // again.
            mParentID = parent.ID;
        }

        /// <summary>
        /// Null until Execute has run; afterwards it holds the room made by the latest Execute.
        /// </summary>
        public Room GetResult()
        {
            return mRoom;
        }

        public string GetID()
        {
            return mID;
        }

        /// <summary>
        /// 执行。
        /// </summary>
        public override void Execute()
        {
            BaseObject parent = ObjectManager.Instance.FindObject<BaseObject>(mParentID);
            mRoom = ObjectManager.Instance.CreateObject<Room>(mID, parent);
            if (roomMemo != null)
            {
                mRoom.RestoreMemento(roomMemo);
                // The name is set after RestoreMemento, so mName takes precedence over whatever
                // the memento sets.
                mRoom.name = mName;
                mRoom.Build();
            } 
            else
            {
                mRoom.name = mName;
                mRoom.BuildParam(roomData, mBlockWidth, mBlockHeight, mTexBundleID);
            }
        }


        public override void UnExecute()
        {
            Room obj = ObjectManager.Instance.FindObject<Room>(mID);
            roomMemo = obj.CreateMemento();
            ObjectManager.Instance.DestroyObject(mID);
        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);
            // "id", "pID", "texID", "tileW" and "tileH" are read without a presence check, unlike
            // "name".
            mID = jsonData["id"].ToString();
            mParentID = jsonData["pID"].ToString();
            mTexBundleID = jsonData["texID"].ToString();
            mBlockWidth = float.Parse(jsonData["tileW"].ToString());
            mBlockHeight = float.Parse(jsonData["tileH"].ToString());

            mName = "Room";
            if (jsonData.ContainsKey("name"))
            {
                mName = jsonData["name"].ToString();
            }

            // Loading from JSON drops any memento, so the next Execute builds from parameters
            // rather than restoring.
            roomMemo = null; 
            roomData.ReadJson(jsonData["data"]);

        }

        public override string ToJson()
        {
            LitJson.JsonWriter jsonWriter = new LitJson.JsonWriter();
            jsonWriter.WriteObjectStart();

            jsonWriter.WritePropertyName("cmd");
            jsonWriter.Write(CmdName);

            jsonWriter.WritePropertyName("id");
            jsonWriter.Write(mID);

            jsonWriter.WritePropertyName("pID");
            jsonWriter.Write(mParentID);

            jsonWriter.WritePropertyName("texID");
            jsonWriter.Write(mTexBundleID);

            jsonWriter.WritePropertyName("tileW");
            // Tile sizes are written as text, to match the float.Parse of that text in FromJson.
            jsonWriter.Write(mBlockWidth.ToString());

            jsonWriter.WritePropertyName("tileH");
            jsonWriter.Write(mBlockHeight.ToString());

            if (!string.IsNullOrEmpty(mName))
            {
                jsonWriter.WritePropertyName("name");
                jsonWriter.Write(mName);
            }

            if (roomMemo != null)
            {
                jsonWriter.WritePropertyName("mem");
                jsonWriter.WriteObjectStart();
                roomMemo.SerializeToJson(jsonWriter);
                jsonWriter.WriteObjectEnd();
            }

            // The room data writes its own properties into the same JSON object, after "mem".
            roomData.WriteJson(jsonWriter);
            jsonWriter.WriteObjectEnd();

            return jsonWriter.ToString();
        }

    }

}
