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
        }

        public override void UnExecute() { }

        public override void FromJson(JsonData jsonData) { }
    }
}
