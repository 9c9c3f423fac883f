using UnityEngine;
using Dranonor;

namespace GallaTo
{
    /// <summary>
    /// The editor's top bar across the screen. Its height is what the other panels and the
    /// camera viewport leave free at the top (EditApp.GetMainPanelHeight). It holds the buttons
    /// that open the save, setting, screenshot and export panels, and the DCV export panel when the
    /// page allows it (UserInfo.exportToDCV).
    /// </summary>
    public class MainPanel : Dranonor.GUIPanel
    {
        public static MainPanel Instance { get; private set; }

        const int barHeight = 60;
        const int buttonWidth = 80;
        const int buttonHeight = 40;

        void Awake()
        {
            Instance = this;
            panelWidth = Screen.width;
            panelHeight = barHeight;
        }

        public override void CalculateRect()
        {
            panelWidth = Screen.width;
            panelHeight = barHeight;
            rcPanel = new Rect(0, 0, panelWidth, panelHeight);
        }

        public override void DrawGUI()
        {
            GUI.Box(new Rect(0, 0, rcPanel.width, rcPanel.height), string.Empty);

            float y = (barHeight - buttonHeight) / 2;
            float x = rcPanel.width - (UserInfo.exportToDCV ? 5 : 4) * (buttonWidth + 10);
            if (GUI.Button(new Rect(x, y, buttonWidth, buttonHeight), Language.get("保存")))
            {
                BaseApp.Instance.SetSavePanelEnable(true);
            }
            x += buttonWidth + 10;
            if (GUI.Button(new Rect(x, y, buttonWidth, buttonHeight), Language.get("设置")))
            {
                BaseApp.Instance.SettingPanelShow(true);
            }
            x += buttonWidth + 10;
            if (GUI.Button(new Rect(x, y, buttonWidth, buttonHeight), Language.get("截图")))
            {
                WebWork.Instance.ShowPrintScreenPanel();
            }
            x += buttonWidth + 10;
            if (GUI.Button(new Rect(x, y, buttonWidth, buttonHeight), Language.get("导出")))
            {
                if (ExportPanel.Instance != null)
                    ExportPanel.Instance.enabled = true;
            }
            x += buttonWidth + 10;
            if (UserInfo.exportToDCV && GUI.Button(new Rect(x, y, buttonWidth, buttonHeight), Language.get("导出uDCV")))
            {
                BaseApp.Instance.ExportPanelShow(true);
                BaseApp.Instance.ExportPanelType(UserInfo.exportToType);
            }
        }
    }
}
