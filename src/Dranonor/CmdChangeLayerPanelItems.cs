using UnityEngine;
using LitJson;

namespace Dranonor {
    /// <summary>
    /// Change items state of layerPanel.
    /// 设置图层ToggleItem状态
    /// </summary>
    internal class CmdChangeLayerPanelItems : BaseCommand {

        /// <summary>
        /// Change state for point.
        /// 在点标注中的失活/激活标点
        /// all: 所有标点
        /// # #{index}: 单个#，默认
        /// ## #{range}: 两个#号，范围
        /// eg: #10##20
        /// name: 名称，名称会忽略#号
        /// </summary>
        protected JsonData json;

        /// <summary>
        /// Change state for point.
        /// 是否有除去。即except为true时，设置除去items列表中的项之外的图层状态
        /// 默认为: false
        /// </summary>
        protected bool except = false;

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
            // Unknown layer names are logged and nothing changes.
            if (PlacemarkManager.Instance.LayerPanelDict.ContainsKey(name)) {
                // If "items" was never given, json stays null and no items are listed. Each entry is
                // passed to ChangeItem as its string form.
                if (except == false) {
                    LayerPanel layerPanel = PlacemarkManager.Instance.LayerPanelDict[name];
                    for (int i = 0; json != null && i < json.Count; i++) {
                        layerPanel.ChangeItem(json[i].ToString(), state);
                    }
                } else {
                    LayerPanel layerPanel = PlacemarkManager.Instance.LayerPanelDict[name];
                    // Except mode sets every toggle key not listed in items, so an empty items
                    // list sets them all.
                    foreach (string itemStr in layerPanel.ToggleDic.Keys) {
                        bool isListed = false;
                        for (int i = 0; json != null && i < json.Count; i++) {
                            if (itemStr == json[i].ToString()) {
                                isListed = true;
                            }
                        }
                        if (isListed == false) {
                            layerPanel.ChangeItem(itemStr, state);
                        }
                    }
                }
            } else {
                Debug.LogError("Layer [" + name + "] Not found");
            }
        }

        public override void UnExecute() {
        }

        public override void FromJson(JsonData jsonData) {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("items")) {
                json = jsonData["items"];
            }
            if (jsonData.ContainsKey("state")) {
                // bool.Parse throws on values other than true/false, unlike the TryParse used for
                // "except".
                state = bool.Parse(jsonData["state"].ToString());
            }
            if (jsonData.ContainsKey("except")) {
                bool.TryParse(jsonData["except"].ToString(), out except);
            }
            if (jsonData.ContainsKey("name")) {
                name = jsonData["name"].ToString();
            }
        }
    }
}
