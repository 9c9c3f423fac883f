using UnityEngine;
using LitJson;

namespace Dranonor {
    /// <summary>
    /// Cmd hide layer panel.
    /// 负责关闭LayerPanel，用于隐藏图层功能列表面板，使用命令触发
    /// </summary>
    internal class CmdHideLeyerPanel : BaseCommand {

        /// <summary>
        /// Initializes a new instance of the <see cref="CmdHideLeyerPanel"/> class.
        /// </summary>
        public CmdHideLeyerPanel() {
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute() {
            // Same action as CmdHideLevelPanel. It calls SetLevelPanelEnable(false), not a
            // layer-panel method.
            BaseApp.Instance.SetLevelPanelEnable(false);
        }
        public override void UnExecute() {
        }
        public override void FromJson(JsonData jsonData) { }
    }
}
