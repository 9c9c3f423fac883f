/*
 * An undoable command that changes the alarm length of one segment of a leak-water line, chosen by
 * line ID and segment index. The current length is read from the line when the command is built.
 * Execute writes the new value and UnExecute writes the saved one back. ToJson and FromJson
 * round-trip the ID, the index and both lengths.
 */
using UnityEngine;
using Dranonor;
using LitJson;

namespace GallaTo
{
    class CmdChangeLeakWaterLineAlarmLength : BaseCommand
    {
        string id;
        int index;

        float newAlarmLength;
        float oldAlarmLength;

        public static string CmdName = "ChangeLeakWaterLineAlarmLength ";

        /// <summary>
        /// The old length is taken at construction. If the command were built after the segment had
        /// already changed, undo would restore the changed value.
        /// </summary>
        public CmdChangeLeakWaterLineAlarmLength(LeakWaterLine lw, int idx, float len)
        {
            id = lw.ID;
            this.index = idx;
            this.newAlarmLength = len;
            this.oldAlarmLength = lw.GetAlarmLengthBySegIndex(idx);
        }

        public override void Execute()
        {
            BaseObject obj = ObjectManager.Instance.FindObject(id);
            LeakWaterLine lw = obj as LeakWaterLine;

            lw.SetAlarmLengthBySegIndex(index, newAlarmLength);
        }

        public override void UnExecute()
        {
            BaseObject obj = ObjectManager.Instance.FindObject(id);
            LeakWaterLine lw = obj as LeakWaterLine;

            lw.SetAlarmLengthBySegIndex(index, oldAlarmLength);
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();

            writer.WriteObjectStart();
            writer.WritePropertyName("id");
            writer.Write(id);
            writer.WritePropertyName("idx");
            writer.Write(index);
            writer.WritePropertyName("oldLen");
            writer.Write(oldAlarmLength);
            writer.WritePropertyName("newLen");
            writer.Write(newAlarmLength);
            writer.WritePropertyName("cmd");
            writer.Write(CmdName);
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        /// <summary>
        /// Each value is read by parsing its text form. Because no key is checked first, all four
        /// keys are expected in the JSON.
        /// </summary>
        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            id = jsonData["id"].ToString();
            index = int.Parse(jsonData["idx"].ToString());
            newAlarmLength = float.Parse(jsonData["newLen"].ToString());
            oldAlarmLength = float.Parse(jsonData["oldLen"].ToString());
        }
    }
}
