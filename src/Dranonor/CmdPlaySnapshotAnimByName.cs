/*
 * Command that starts a snapshot animation chosen by name. FromJson has to fill the name before
 * Execute hands it to SnapshotAnimTools.
 */
using LitJson;

namespace Dranonor
{
    class CmdPlaySnapshotAnimByName : BaseCommand {
        string name;

        public CmdPlaySnapshotAnimByName()
        {
        }

        public override void Execute()
        {
            SnapshotAnimTools.Instance.PlayByName(name,false);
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
            // Reads the name key as its string value, which Execute passes on unchanged.
            name = jsonData["name"].ToString();
        }
    }
}
