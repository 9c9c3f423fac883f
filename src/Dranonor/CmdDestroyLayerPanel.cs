/*
 * Destroys the layer panel registered under the given name in PlacemarkManager's layer panel
 * dictionary and then removes its entry, or logs an error when no such layer exists.
 */
using LitJson;
namespace Dranonor {

    /// <summary>
    /// Cmd destroy layer panel.
    /// 负责校检和清除图层
    /// </summary>
    internal class CmdDestroyLayerPanel : BaseCommand {

        /// <summary>
        /// 制定图层名称
        /// </summary>
        protected string name = "defaultLayer";

        #region implemented abstract members of Command
        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute() {
            // The built-in layer name clears the flag before the lookup, so the flag is reset even
            // when no panel with that name is registered.
            if (name == "_内置图层_") {
                // 当图层为内置图层时，设置初始图层未生成
                UserInfo.initDefaultLayerPanel = false;
            }
            if (PlacemarkManager.Instance.LayerPanelDict.ContainsKey(name)) {
                // 查询到图层，销毁
                PlacemarkManager.Instance.LayerPanelDict[name].DestroyLayerPanel();
                // Removal comes after destruction so the dictionary keeps no entry for a destroyed
                // panel. A second run with the same name then logs not found.
                PlacemarkManager.Instance.LayerPanelDict.Remove(name);
            } else {
                // 当制定名称的图层不存在时，Log提示。
                UnityEngine.Debug.LogError("Layer [" + name + "] Not found");
            }
        }
        public override void UnExecute() {
        }
        public override void FromJson(JsonData jsonData) {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("name")) {
                name = jsonData["name"].ToString();
            }
        }
        #endregion
    }
}
