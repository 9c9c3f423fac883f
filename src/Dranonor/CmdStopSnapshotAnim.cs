/*
 * Command that stops the snapshot animation through SnapshotAnimTools; it reads no fields of its
 * own from JSON, and undoing it does nothing.
 */
using LitJson;

namespace Dranonor
{
    class CmdStopSnapshotAnim : BaseCommand {

        public CmdStopSnapshotAnim()
        {
        }

        public override void Execute()
        {
            SnapshotAnimTools.Instance.Stop();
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
        }
    }
}
