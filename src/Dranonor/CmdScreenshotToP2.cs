/*
 * Requests a screenshot through the WebWork singleton with a type read from JSON and clamped to
 * 0..2. Nothing happens when no WebWork instance exists.
 */
using UnityEngine;
using LitJson;

namespace Dranonor {
    internal class CmdScreenshotToP2 : BaseCommand {

        private int screenshotType = 0;

        public CmdScreenshotToP2() {
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute() {
            if (WebWork.Instance) {
                WebWork.Instance.ScreenshotToP2(screenshotType);
            }
        }

        public override void UnExecute() {
        }

        public override void FromJson(JsonData jsonData) {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("type")) {
                // A non-numeric type leaves 0 from TryParse, and out-of-range values are clamped,
                // so 5 becomes 2 and -1 becomes 0.
                int.TryParse(jsonData["type"].ToString(), out screenshotType);
                if (screenshotType > 2) {
                    screenshotType = 2;
                } else if (screenshotType < 0) {
                    screenshotType = 0;
                }
            }
        }
    }
}
