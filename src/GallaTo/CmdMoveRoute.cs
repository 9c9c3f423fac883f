/*
 * Command that moves a Loft by adding an offset to its transform position and undoes the move by
 * subtracting the same offset. The loft is found by ID each time. The ID and offset round-trip
 * through JSON, with the offset stored as a Vector3 string.
 */
using UnityEngine;
using Dranonor;

namespace GallaTo
{
    class CmdMoveRoute : BaseCommand
    {
        public static string CmdName = "MoveRoute";
        public CmdMoveRoute()
        {

        }

        public CmdMoveRoute(Loft route, Vector3 p_offset)
        {
            this.mID = route.ID;
            this.mOffset = p_offset;
        }

        public override void Execute()
        {
            Loft route = ObjectManager.Instance.FindObject<Loft>(mID);
            // Offsets add up: from (1,0,1) with an offset of (2,0,0) the loft moves to (3,0,1),
            // and UnExecute brings it back to (1,0,1).
            route.transform.position += mOffset;
        }

        public override void UnExecute()
        {
            Loft route = ObjectManager.Instance.FindObject<Loft>(mID);
            route.transform.position -= mOffset;
        }

        public override string ToJson()
        {
            LitJson.JsonWriter writer = new LitJson.JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("id");
            writer.Write(mID);
            writer.WritePropertyName("offset");
            writer.Write(StringConverter.ToString(mOffset));
            writer.WritePropertyName("cmd");
            writer.Write(CmdName);
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);
            mID = jsonData["id"].ToString();
            mOffset = StringConverter.ParseVector3(jsonData["offset"].ToString());
        }
        string mID;
        Vector3 mOffset;
    }
}
