/*
 * Deletes one room and can bring it back. The memento and parent ID are captured when the command
 * is built or loaded, not when it runs. Execute destroys the room by ID. UnExecute recreates a
 * room with that ID under the same parent, restores the memento and rebuilds it. ToJson and
 * FromJson carry the ID, the parent ID and the memento, so a command loaded from JSON can also
 * undo.
 */
using UnityEngine;

namespace Dranonor
{
    public class CmdDestroyRoom : BaseCommand
    {
        private string mID;
        private IMemento mRoomMemo;
        private string mParentId;

        public static string CmdName = "DestroyRoom";

        /// <summary>
        /// Leaves every field null; FromJson must run before Execute or ToJson.
        /// </summary>
        public CmdDestroyRoom()
        {
        }
        public CmdDestroyRoom(string id)
        {
            // The room must exist and have a parent at this point, and its state is captured now.
            Room obj = ObjectManager.Instance.FindObject<Room>(id);
            mRoomMemo = obj.CreateMemento();
            mID = id;
            mParentId = obj.ParentObject.ID;
        }
        
        public CmdDestroyRoom(Room room)
        {
            mID = room.ID;
            mParentId = room.ParentObject.ID;
            mRoomMemo = room.CreateMemento();
        }

        public override void Execute()
        {
            ObjectManager.Instance.DestroyObject(mID);
        }

        public override void UnExecute()
        {
            BaseObject parent = ObjectManager.Instance.FindObject<BaseObject>(mParentId);
            Room obj = ObjectManager.Instance.CreateObject<Room>(mID, parent);
            obj.RestoreMemento(mRoomMemo);
            obj.Build();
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
            jsonWriter.Write(mParentId);

            jsonWriter.WritePropertyName("mem");
            jsonWriter.WriteObjectStart();
            mRoomMemo.SerializeToJson(jsonWriter);
            jsonWriter.WriteObjectEnd();

            jsonWriter.WriteObjectEnd();
            return jsonWriter.ToString();
        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);
            mID = jsonData["id"].ToString();
            mParentId = jsonData["pID"].ToString();
            mRoomMemo = new Room.RoomMemento();
            mRoomMemo.DeseriallizeFromJson(jsonData["mem"]);
        }
    }
}
