/*
 * Forwards a widget name, a prefixed property name and a raw JSON value to
 * WidgetManager.SetProperty, all of them read earlier by FromJson.
 */
using UnityEngine;
using LitJson;

namespace Dranonor {
    internal class CmdSetWidgetProperty : BaseCommand {

        /// <summary>
        /// Keys missing from the JSON leave name, property and value null.
        /// </summary>
        protected string name;
        protected string property;
        protected JsonData value;

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute() {
            WidgetManager.Instance.SetProperty(name, property, value);
        }

        public override void UnExecute() {
        }

        public override void FromJson(JsonData jsonData) {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("name")) {
                name = jsonData["name"].ToString();
            }
            // The given text is appended unchanged after the prefix, so a property of color
            // becomes Externalcolor with no change of case.
            if (jsonData.ContainsKey("property")) {
                // External prefix is needed, because PlacemarkWidget.Eval require a "External" prefix
                property = "External" + jsonData["property"].ToString();
            }
            if (jsonData.ContainsKey("value")) {
                value = jsonData["value"];
            }
        }
    }
}
