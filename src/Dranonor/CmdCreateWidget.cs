/*
 * Asks WidgetManager to create a widget with the name and raw config object that FromJson read
 * from the command JSON.
 */
using UnityEngine;
using LitJson;

namespace Dranonor {
    /// <summary>
    /// Cmd create widget.
    /// </summary>
    internal class CmdCreateWidget : BaseCommand {

        protected JsonData config;

        /// <summary>
        /// Stays empty when the JSON has no name key, and config stays null when the JSON has no
        /// config key.
        /// </summary>
        protected string name = string.Empty;

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute() {
            WidgetManager.Instance.CreateWidget(name, config);
        }

        public override void UnExecute() {
        }

        public override void FromJson(JsonData jsonData) {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("name")) {
                name = jsonData["name"].ToString();
            }
            if (jsonData.ContainsKey("config")) {
                config = jsonData["config"];
            }
        }
    }
}
