/*
 * Creates a 3D text object at a position under a parent object as an undoable command. The new
 * object's ID is made at construction, so Execute and UnExecute create and destroy the same ID
 * each time.
 */
using Dranonor;
using UnityEngine;

namespace GallaTo
{
    class CmdCreateText3D : BaseCommand
    { 
        string mID = string.Empty;
        Vector3 mPos;
        Text3D mText3D;
        string mParentID;

        public CmdCreateText3D()
        {
        }

        public static string CmdName = "CreateText";

        /// <summary>
        /// Only the parent's ID is kept. Execute looks the parent up again, so it must still exist
        /// at that point.
        /// </summary>
        public CmdCreateText3D(Vector3 pos, BaseObject parent)
        {
            mPos = pos;
            mID = ObjectManager.Instance.GenObjectID();
            mParentID = parent.ID;
        }

        /// <summary>
        /// Returns the object made by the latest Execute; before any Execute it is unset.
        /// </summary>
        public Text3D GetResult()
        {
            return mText3D;
        }

        public override void Execute()
        {
            BaseObject parent = ObjectManager.Instance.FindObject<BaseObject>(mParentID);
            mText3D = Text3D.Create(mID, mPos, parent);
        }

        public override void UnExecute()
        {
            ObjectManager.Instance.DestroyObject(mID);
        }

        public override string ToJson()
        {
            LitJson.JsonWriter w = new LitJson.JsonWriter();
            w.WriteObjectStart();
            w.WritePropertyName("cmd");
            w.Write( CmdName );
            w.WritePropertyName("id");
            w.Write(mID);
            w.WritePropertyName("pID");
            w.Write(mParentID);
            w.WritePropertyName("pos");
            w.Write(StringConverter.ToString(mPos));
            w.WriteObjectEnd();
            return w.ToString();
        }

        /// <summary>
        /// Restores the ID, the parent ID and the position; the text object itself is made only by
        /// Execute.
        /// </summary>
        public override void FromJson(LitJson.JsonData jsonData)
        {
            mID = jsonData["id"].ToString();
            mParentID = jsonData["pID"].ToString();
            mPos = StringConverter.ParseVector3(jsonData["pos"].ToString());
        }
    }
}
