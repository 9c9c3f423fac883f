/*
 * Command that restores a snapshot from JSON carried inside the command. FromJson stores that JSON
 * and Execute passes it to SnapshotManager.Recover.
 */
using LitJson;

namespace Dranonor
{
    class CmdSnapshotRecoverByData : BaseCommand
    {
        public static string CmdName = "SnapshotRecoverByData";
        JsonData data;

        public CmdSnapshotRecoverByData()
        {
        }

        public override void Execute()
        {
            SnapshotManager.Instance.Recover(data);
        }

        public override void UnExecute()
        {
        }

        public override string ToJson()
        {
            return string.Empty;
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);

            // A string value is parsed as serialized JSON, while any other value is used directly:
            // the text {"a":1} and the object {"a":1} end up as the same tree.
            if (jsonData["data"].IsString)
            {
                data = JsonMapper.ToObject(jsonData["data"].ToString());
            }
            else
            {
                data = jsonData["data"];
            }
        }
    }
}
