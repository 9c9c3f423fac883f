using UnityEngine;
using LitJson;

namespace Dranonor {
    /// <summary>
    /// Cmd show hide layer panel.
    /// 负责各图层的显示和隐藏命令
    /// </summary>
    internal class CmdShowHideLayerPanel : BaseCommand {

        /// <summary>
        /// Change state for Layer.
        /// 在layers中失活/激活图层
        /// </summary>
        protected string name = "defaultLayer";

        /// <summary>
        /// Change state for Layer.
        /// 在layers中失活/激活图层
        /// </summary>
        protected bool state = true;

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute() {
            // An unknown layer name is ignored silently, unlike the destroy and item commands,
            // which log an error.
            if (PlacemarkManager.Instance.LayerPanelDict.ContainsKey(name)) {
                // 切换LayerPanel显示状态
                PlacemarkManager.Instance.LayerPanelDict[name].ShowPanel(state);
            }
        }

        public override void UnExecute() {
        }

        public override void FromJson(JsonData jsonData) {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("name")) {
                name = jsonData["name"].ToString();
            }
            // The toggle is resolved here, at parse time, from the panel's active state then, not
            // when Execute runs. A "state" that fails to parse becomes false.
            if (jsonData.ContainsKey("state")) {
                // JSON中包含state时，使用JSON设置激活状态
                bool.TryParse(jsonData["state"].ToString(), out state);
            } else if (PlacemarkManager.Instance.LayerPanelDict.ContainsKey(name)) {
                // 反转当前图层状态
                state = !PlacemarkManager.Instance.LayerPanelDict[name].ActiveSelf();
            }
        }
    }
}
