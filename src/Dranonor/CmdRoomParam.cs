using LitJson;

namespace Dranonor
{
    /// <summary>
    /// Records a rename of a room. The floor menu renames the room while the user types and
    /// pushes this command afterwards with the name from before; the current name is the new one.
    /// </summary>
    public class CmdRoomParam : BaseCommand
    {
        public static string CmdName = "RoomParam";

        private string roomId;
        private string oldName;
        private string newName;

        public CmdRoomParam()
        {
        }

        public CmdRoomParam(Room room, string oldName)
        {
            roomId = room.ID;
            this.oldName = oldName;
            newName = room.name;
        }

        private void SetName(string name)
        {
            Room room = ObjectManager.Instance.FindObject<Room>(roomId);
            if (room != null)
            {
                room.name = name;
            }
        }

        public override void Execute()
        {
            SetName(newName);
        }

        public override void UnExecute()
        {
            SetName(oldName);
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("cmd");
            writer.Write(CmdName);
            writer.WritePropertyName("id");
            writer.Write(roomId);
            writer.WritePropertyName("oName");
            writer.Write(oldName);
            writer.WritePropertyName("nName");
            writer.Write(newName);
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            roomId = jsonData["id"].ToString();
            oldName = jsonData["oName"].ToString();
            newName = jsonData["nName"].ToString();
        }
    }
}
