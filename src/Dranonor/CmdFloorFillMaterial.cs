/*
 * Execute and UnExecute share SetTexture and differ only in which bundle id they pass. SetTexture
 * looks up the floor by its stored id each time rather than holding a reference, and does nothing
 * if the floor cannot be found. ToJson and FromJson carry the floor id and both bundle ids under
 * the short keys "id", "nBID" and "oBID".
 */
using LitJson;

namespace Dranonor
{
    /// <summary>
    /// Sets the texture bundle of a floor-like surface (floor, ceiling, hung ceiling or roof) and
    /// rebuilds its room. Undo sets the texture it had before.
    /// </summary>
    public class CmdFloorFillMaterial : BaseCommand
    {
        public static string CmdName = "FloorFillMaterial";

        private string mID;
        private string mNewBundleID;
        private string mOldBundleID;

        public CmdFloorFillMaterial()
        {
        }

        public CmdFloorFillMaterial(Floor floor, string bundleID)
        {
            mID = floor.ID;
            mNewBundleID = bundleID;
            // The old bundle is read when the command is built, so the command must be constructed
            // before the floor's texture is changed.
            mOldBundleID = floor.TextureBundleID;
        }

        private void SetTexture(string bundleID)
        {
            Floor floor = ObjectManager.Instance.FindObject<Floor>(mID);
            if (floor == null)
            {
                return;
            }
            floor.TextureBundleID = bundleID;
            // A floor that belongs to a room is rebuilt through its room; a floor without a room
            // is built on its own.
            Room room = floor.GetRoom();
            if (room != null)
            {
                room.Build();
            }
            else
            {
                floor.Build();
            }
        }

        public override void Execute()
        {
            SetTexture(mNewBundleID);
        }

        public override void UnExecute()
        {
            SetTexture(mOldBundleID);
        }

        public override string ToJson()
        {
            JsonWriter json = new JsonWriter();
            json.WriteObjectStart();
            json.WritePropertyName("cmd"); json.Write(CmdName);
            json.WritePropertyName("id"); json.Write(mID);
            json.WritePropertyName("nBID"); json.Write(mNewBundleID);
            json.WritePropertyName("oBID"); json.Write(mOldBundleID);
            json.WriteObjectEnd();
            return json.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            mID = jsonData["id"].ToString();
            mNewBundleID = jsonData["nBID"].ToString();
            // A JSON null for "oBID" stays a null bundle id, so undo sets the texture bundle back
            // to null.
            mOldBundleID = jsonData["oBID"] != null ? jsonData["oBID"].ToString() : null;
        }
    }
}
