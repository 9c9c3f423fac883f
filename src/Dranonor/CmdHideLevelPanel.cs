using UnityEngine;
using LitJson;

namespace Dranonor {
    /// <summary>
    /// Cmd hide level panel.
    /// 负责关闭LayerPanel，用于隐藏图层功能列表面板，使用命令触发
    /// </summary>
    internal class CmdHideLevelPanel : BaseCommand {

        /// <summary>
        /// Initializes a new instance of the <see cref="CmdHideLevelPanel"/> class.
        /// </summary>
        public CmdHideLevelPanel() {
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute() {
            // Same action as CmdHideLeyerPanel. It disables the level panel and takes no
            // parameters.
            BaseApp.Instance.SetLevelPanelEnable(false);
        }
        public override void UnExecute() {
        }
        public override void FromJson(JsonData jsonData) { }
    }
}
