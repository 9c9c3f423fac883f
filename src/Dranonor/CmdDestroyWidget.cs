/*
 * Passes the widget name read from JSON to WidgetManager for destruction. Without a name key, the
 * empty default name is passed.
 */
using UnityEngine;
using LitJson;

namespace Dranonor {
    /// <summary>
    /// Cmd destroy widget.
    /// </summary>
    internal class CmdDestroyWidget : BaseCommand {

        protected string name = string.Empty;

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute() {
            WidgetManager.Instance.DestroyWidget(name);
        }

        public override void UnExecute() {
        }

        public override void FromJson(JsonData jsonData) {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("name")) {
                name = jsonData["name"].ToString();
            }
        }
    }
}
