using UnityEngine;
using LitJson;

namespace Dranonor {
    /// <summary>
    /// Command to Hide screenshot panel
    /// </summary>
    internal class CmdHideScreenshotPanel : BaseCommand {

        /// <summary>
        /// Takes no parameters. It only clears the panel's state flag, and does so only when the
        /// panel exists.
        /// </summary>
        public CmdHideScreenshotPanel() {
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute() {
            if (PrintScreenPanel.Instance) {
                PrintScreenPanel.Instance.state = false;
            }
        }

        public override void UnExecute() {
        }

        public override void FromJson(JsonData jsonData) {
        }
    }
}
