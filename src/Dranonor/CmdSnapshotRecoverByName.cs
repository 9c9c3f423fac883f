/*
 * Command that restores a snapshot kept under a name. FromJson reads the name, then Execute asks
 * SnapshotManager to recover the snapshot by that name.
 */
using LitJson;

namespace Dranonor
{
    class CmdSnapshotRecoverByName : BaseCommand {
        public static string CmdName = "SnapshotRecoverByName";
        string name;

        public CmdSnapshotRecoverByName()
        {
        }

        public override void Execute()
        {
            SnapshotManager.Instance.RecoverByName(name);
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
            // Expects a name key, whose string value is passed through unchanged.
            name = jsonData["name"].ToString();
        }
    }
}
