using Jurassic.Library;
using LitJson;

namespace Dranonor {

    /// <summary>
    /// Cmd hide key value panel.
    /// </summary>
    internal class CmdHideKeyValuePanel : BaseCommand {

        /// <summary>
        /// Execute this command.
        /// </summary>
        public override void Execute() {
            KeyValuePanel.Instance.Show(false);
        }

        public override void UnExecute() { }

        public override void FromJson(JsonData jsonData) { }
    }
}
