using Jurassic.Library;
using LitJson;

namespace Dranonor {

    /// <summary>
    /// Cmd hide prop list panel.
    /// </summary>
    internal class CmdHidePropListPanel : BaseCommand {

        /// <summary>
        /// Execute this command.
        /// </summary>
        public override void Execute() {
            // Dereferences PropListPanel.Instance without a null check.
            PropListPanel.Instance.Show(false);
        }

        public override void UnExecute() { }

        public override void FromJson(JsonData jsonData) { }
    }
}
