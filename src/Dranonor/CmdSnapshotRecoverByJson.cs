/*
 * Command that restores a snapshot from JSON read under the json key. FromJson turns that value
 * into a JsonData tree, and Execute passes the tree to SnapshotManager.Recover.
 */
using LitJson;

namespace Dranonor
{
    class CmdSnapshotRecoverByJson : BaseCommand {
        JsonData data;

        public CmdSnapshotRecoverByJson()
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

            // A string value is parsed as serialized JSON; any other value is used directly as the
            // snapshot tree.
            if (jsonData["json"].IsString)
            {
                data = JsonMapper.ToObject(jsonData["json"].ToString());
            }
            else
            {
                data = jsonData["json"];
            }
        }
    }
}
