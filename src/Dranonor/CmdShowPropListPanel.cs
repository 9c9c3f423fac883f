/*
 * Command that opens the property list panel, titles it from the first object found, places it,
 * runs any initCmds from the config and sets up one button per item. Each item's name becomes the
 * button text. Each item's clickCmds are stored through a SetPlacemarkTemplateConfig command in
 * the matching button slot of a template. FromJson must set config, because Execute reads it
 * without a null check.
 */
using LitJson;
using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// 命令类：显示属性列表面板
    /// </summary>
	public class CmdShowPropListPanel : ObjectCommand
    {
        // 预设位置
        protected Vector3 presetPos;

        // 配置
        protected JsonData config;

        /// <summary>
        /// Holds the item count; it keeps its previous value when the config has no items.
        /// </summary>
        protected int buttonCount;
        
		public CmdShowPropListPanel()
        {

		}

        public override void Execute()
        {
            List<BaseObject> baseObjects = FindObjects();
            // Without any objects, the title is left as it was.
            if (baseObjects!=null&&baseObjects.Count>0)
            {
                PropListPanel.Instance.SetTitle(baseObjects[0].UserID);
            }
            PropListPanel.Instance.Show(true);
            PropListPanel.Instance.SetPresetPos(presetPos);
            // initCmds run after the panel is shown and positioned, and before the buttons are set
            // up.
            if (config.ContainsKey("initCmds"))
            {
                CommandManager.Instance.RunJson(config["initCmds"]);
            }

            if (config.ContainsKey("items"))
            {
                JsonData items = config["items"];
                buttonCount = items.Count;
                // Buttons are matched to items by index, so the panel must provide at least as
                // many buttons as there are items.
                List<WidgetButton> buttons = PropListPanel.Instance.GetButtons();
                for (int i = 0; i < items.Count; i++)
                {
                    JsonData item = items[i];
                    WidgetButton wButton = buttons[i];
                    if (item.ContainsKey("name"))
                    {
                        buttons[i].SetText(item["name"].ToString());
                    }
                    if (item.ContainsKey("clickCmds"))
                    {
                        // clickCmds are written into button slot i+1 of the template named 默认模版4,
                        // e.g. item 0 goes to path 按钮1/cmds.
                        JsonData clickCmd = new JsonData();
                        clickCmd["cmd"] = "SetPlacemarkTemplateConfig";
                        clickCmd["name"] = "默认模版4";
                        clickCmd["path"] = "按钮" + (i + 1) + "/cmds";
                        clickCmd["config"] = item["clickCmds"];
                        CommandManager.Instance.RunJson(clickCmd);
                    }
                }
            }

            // The count is set last, after the texts and commands are in place, and equals the
            // number of items.
            PropListPanel.Instance.SetButtonCount(buttonCount);
        }

        public override void UnExecute()
        {

        }

        /// <summary>
        /// 重载FromJson自定义命令数据的初始化
        /// </summary>
        /// <param name="jsonData"></param>
        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("config"))
            {
                config = jsonData["config"];
            }
            if (jsonData.ContainsKey("presetPos"))
            {
                JsonData posJson = jsonData["presetPos"];
                // Only x and y are read and z stays 0, e.g. [10,20,30] gives (10,20,0).
                presetPos = new Vector3(float.Parse(posJson[0].ToString()), float.Parse(posJson[1].ToString()));
            }
        }
    }
}
