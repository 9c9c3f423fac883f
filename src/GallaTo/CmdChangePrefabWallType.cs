/*
 * Changes which bundle a prefab wall uses, as an undoable command that round-trips through JSON.
 * The constructor captures the wall's ID with its current and new bundle IDs. Execute and
 * UnExecute look the wall up by that ID, assign the new or old bundle ID and rebuild it, and
 * ToJson and FromJson carry the same three values.
 */
using LitJson;
using Dranonor;

namespace GallaTo
{
    public class CmdChangePrefabWallType : BaseCommand
    {
        public static string CmdName = "ChangePrefabWallType";
        private string mID;
        private string mNewBundleID;


        private string mOldBundleID;

        public CmdChangePrefabWallType()
        {
        }

        public CmdChangePrefabWallType(PrefabWall wall, string bundleID)
        {
            mID = wall.ID;
            mNewBundleID = bundleID;
            // Captured at construction, so UnExecute restores the bundle the wall had when the
            // command was made, not whatever it holds when undo runs.
            mOldBundleID = wall.BundleID;
        }

        public override void Execute()
        {
            // Resolved by ID on every call rather than kept as a reference, so only the ID has to
            // survive serialization.
            var wall = ObjectManager.Instance.FindObject<PrefabWall>(mID);
            wall.BundleID = mNewBundleID;
            wall.BuildAboutDoorOrWinsInfo();
            wall.Build();
            // Passes true when the main camera uses perspective projection and false when it is
            // orthographic.
            wall.Switch3D(!Global.mainCamera.orthographic);
        }

        public override void UnExecute()
        {
            var wall = ObjectManager.Instance.FindObject<PrefabWall>(mID);
            wall.BundleID = mOldBundleID;
            wall.BuildAboutDoorOrWinsInfo();
            wall.Build();
            wall.Switch3D(!Global.mainCamera.orthographic);
        }

        public override string ToJson()
        {
            var writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("cmd");
            writer.Write(CmdName);
            writer.WritePropertyName("id");
            writer.Write(mID);
            writer.WritePropertyName("oBID");
            writer.Write(mOldBundleID);
            writer.WritePropertyName("nBID");
            writer.Write(mNewBundleID);

            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            mID = jsonData["id"].ToString();
            mOldBundleID = jsonData["oBID"].ToString();
            mNewBundleID = jsonData["nBID"].ToString();
        }
    }
}
