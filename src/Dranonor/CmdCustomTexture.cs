using LitJson;

namespace Dranonor
{
    /// <summary>
    /// Gives a placement a custom texture: the texture bundle is resolved and loaded by the
    /// placement itself (Placement.SetCustomTexture). Undo puts back the custom texture it had
    /// before, or its bundle's own texture when it had none.
    /// </summary>
    public class CmdCustomTexture : BaseCommand
    {
        public static string CmdName = "CustomTexture";

        private string mID;
        private string mNewTexID;
        private string mOldTexID;

        public CmdCustomTexture()
        {
        }

        public CmdCustomTexture(string placementID, string texBundleID)
        {
            mID = placementID;
            mNewTexID = texBundleID;
            Placement pm = ObjectManager.Instance.FindObject<Placement>(placementID);
            mOldTexID = pm != null ? pm.GetCustomTextureID() : string.Empty;
        }

        private void SetTexture(string texID)
        {
            Placement pm = ObjectManager.Instance.FindObject<Placement>(mID);
            if (pm == null)
            {
                return;
            }
            // A pending download of another texture must not land after this change.
            if (!string.IsNullOrEmpty(pm.GetDownloadingCustomTexture()))
            {
                pm.cancelCustomTextureOp();
            }
            pm.SetCustomTexture(texID == null ? string.Empty : texID);
        }

        public override void Execute()
        {
            SetTexture(mNewTexID);
        }

        public override void UnExecute()
        {
            SetTexture(mOldTexID);
        }

        public override string ToJson()
        {
            JsonWriter json = new JsonWriter();
            json.WriteObjectStart();
            json.WritePropertyName("cmd"); json.Write(CmdName);
            json.WritePropertyName("id"); json.Write(mID);
            json.WritePropertyName("nTID"); json.Write(mNewTexID);
            json.WritePropertyName("oTID"); json.Write(mOldTexID);
            json.WriteObjectEnd();
            return json.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            mID = jsonData["id"].ToString();
            mNewTexID = jsonData["nTID"].ToString();
            mOldTexID = jsonData.ContainsKey("oTID") && jsonData["oTID"] != null ? jsonData["oTID"].ToString() : string.Empty;
        }
    }
}
