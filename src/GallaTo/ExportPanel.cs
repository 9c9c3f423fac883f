using UnityEngine;
using Dranonor;

namespace GallaTo
{
    /// <summary>
    /// Dialog for exporting the scene data: a file name and the export and cancel buttons.
    /// Export hands the name to the application's ExportToMaxData and closes the dialog.
    /// </summary>
    public class ExportPanel : Dranonor.GUIPanel
    {
        public static ExportPanel Instance { get; private set; }

        string fileName = string.Empty;

        void Awake()
        {
            Instance = this;
            panelWidth = 300;
            panelHeight = 110;
        }

        public override void CalculateRect()
        {
            rcPanel = new Rect((Screen.width - panelWidth) / 2, (Screen.height - panelHeight) / 2, panelWidth, panelHeight);
        }

        public override void DrawGUI()
        {
            GUI.Box(new Rect(0, 0, rcPanel.width, rcPanel.height), Language.get("导出"));
            GUI.Label(new Rect(10, 30, 70, 24), Language.get("文件名"));
            fileName = GUI.TextField(new Rect(80, 30, rcPanel.width - 90, 24), fileName);

            if (GUI.Button(new Rect(rcPanel.width / 2 - 110, 70, 100, 28), Language.get("导出")))
            {
                if (!string.IsNullOrEmpty(fileName.Trim()))
                {
                    BaseApp.Instance.ExportToMaxData(fileName.Trim());
                    enabled = false;
                }
            }
            if (GUI.Button(new Rect(rcPanel.width / 2 + 10, 70, 100, 28), Language.get("取消")))
            {
                enabled = false;
            }
        }
    }
}
