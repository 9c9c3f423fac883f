/*
 * Undoable command that moves a Text3D by a relative offset rather than to a fixed position, and
 * serializes its id and offset as JSON.
 */
using Dranonor;
using UnityEngine;
using LitJson;

namespace GallaTo
{
    class CmdMove3DText : Dranonor.BaseCommand
    {
        /// <summary>
        /// Leaves the offset at Vector3.zero until FromJson sets it.
        /// </summary>
        public CmdMove3DText()
        {
        }

        public CmdMove3DText(string textID, Vector3 offSet)
        {
            var text = ObjectManager.Instance.FindObject<Text3D>(textID);
            if (text != null)
            {
                this.id = textID;
                this.mOffSet = offSet;
            }
            else
                Debug.LogError("找不到" + textID + "的3DText,无法移动!");
        }

        public static string CmdName = "Move3DText";

        /// <summary>
        /// Adds the offset to the current position, and UnExecute subtracts it. Undo therefore
        /// returns to the start only if nothing else moved the text in between. For example, from
        /// (1,0,0) with offset (0,2,0), Execute gives (1,2,0) and UnExecute gives (1,0,0).
        /// </summary>
        public override void Execute()
        {
            var text = ObjectManager.Instance.FindObject<Text3D>(id);
            var pos = text.GetPosition();
            text.SetPosition(pos + mOffSet);
        }

        public override void UnExecute()
        {
            var text = ObjectManager.Instance.FindObject<Text3D>(id);
            var pos = text.GetPosition();
            text.SetPosition(pos - mOffSet);
        }

        public override string ToJson()
        {
            LitJson.JsonWriter writer = new LitJson.JsonWriter();
            {
                writer.WriteObjectStart();

                writer.WritePropertyName("cmd");
                writer.Write(CmdName);

                writer.WritePropertyName("id");
                writer.Write(id);

                writer.WritePropertyName("offset");
                // The offset is written as a single StringConverter string, which FromJson reads
                // back with ParseVector3.
                writer.Write(StringConverter.ToString(mOffSet));

                writer.WriteObjectEnd();
            }

            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            id = jsonData["id"].ToString();
            mOffSet = StringConverter.ParseVector3(jsonData["offset"].ToString());
        }

        private string id;//目标ID
        private Vector3 mOffSet;//摆放位置偏移量
    }
}
