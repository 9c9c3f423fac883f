/*
 * Moves one object, found by id, between two stored world poses: Execute applies the new position
 * and rotation, and UnExecute applies the old ones. Both poses are kept as fields, so the command
 * can be written to and read from JSON and replayed later. The object is looked up again on every
 * call, not held by reference.
 */
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Moves an object to a world position and rotation. The old ones are taken at construction,
    /// so undo puts the object back where it was then.
    /// </summary>
    public class CmdTranslate : BaseCommand
    {
        public static string CmdName = "Translate";

        private string objId;
        private Vector3 oldPos;
        private Quaternion oldRot;
        private Vector3 newPos;
        private Quaternion newRot;

        public CmdTranslate()
        {
        }

        /// <summary>
        /// The old pose is read from the object now, so it must already stand where undo should
        /// return it before this command is built.
        /// </summary>
        public CmdTranslate(BaseObject obj, Vector3 pos, Quaternion rot)
        {
            objId = obj.ID;
            oldPos = obj.transform.position;
            oldRot = obj.transform.rotation;
            newPos = pos;
            newRot = rot;
        }

        /// <summary>
        /// Looks the object up by id each time, so the command still works if the object was
        /// replaced under the same id. An unknown id does nothing.
        /// </summary>
        private void Set(Vector3 pos, Quaternion rot)
        {
            BaseObject obj = ObjectManager.Instance.FindObject<BaseObject>(objId);
            if (obj == null)
            {
                return;
            }
            obj.transform.position = pos;
            obj.transform.rotation = rot;
        }

        public override void Execute()
        {
            Set(newPos, newRot);
        }

        public override void UnExecute()
        {
            Set(oldPos, oldRot);
        }

        /// <summary>
        /// Writes both poses, so a command read back with FromJson can still be undone.
        /// </summary>
        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("cmd");
            writer.Write(CmdName);
            writer.WritePropertyName("id");
            writer.Write(objId);
            writer.WritePropertyName("oPos");
            writer.Write(StringConverter.ToString(oldPos));
            writer.WritePropertyName("oRot");
            writer.Write(StringConverter.ToString(oldRot));
            writer.WritePropertyName("nPos");
            writer.Write(StringConverter.ToString(newPos));
            writer.WritePropertyName("nRot");
            writer.Write(StringConverter.ToString(newRot));
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            objId = jsonData["id"].ToString();
            oldPos = StringConverter.ParseVector3(jsonData["oPos"].ToString());
            oldRot = StringConverter.ParseQuaternion(jsonData["oRot"].ToString());
            newPos = StringConverter.ParseVector3(jsonData["nPos"].ToString());
            newRot = StringConverter.ParseQuaternion(jsonData["nRot"].ToString());
        }
    }
}
