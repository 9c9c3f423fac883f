using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Centre dialog for uploads. showUploadPanel shows a busy message while a save or a
    /// screenshot goes to the server; showSuccess replaces it with the result and a button that
    /// closes the dialog; hideUploadPanel closes it.
    /// </summary>
    public class UploadPanel : GUIPanel
    {
        public static UploadPanel Instance { get; private set; }

        string info = string.Empty;
        string buttonText = string.Empty;
        bool show;
        bool success;

        GUIStyle infoStyle;

        void Awake()
        {
            Instance = this;
            panelWidth = 320;
            panelHeight = 120;

            infoStyle = new GUIStyle();
            infoStyle.alignment = TextAnchor.MiddleCenter;
            infoStyle.wordWrap = true;
            infoStyle.fontSize = 14;
            infoStyle.normal.textColor = Color.white;
        }

        public override void CalculateRect()
        {
            rcPanel = new Rect((Screen.width - panelWidth) / 2, (Screen.height - panelHeight) / 2, panelWidth, panelHeight);
        }

        /// <summary>
        /// Shows info as the busy message, with no button.
        /// </summary>
        public void showUploadPanel(string info)
        {
            this.info = info;
            this.success = false;
            this.buttonText = string.Empty;
            this.show = true;
            CalculateRect();
        }

        public void hideUploadPanel()
        {
            this.show = false;
            this.success = false;
            this.info = string.Empty;
        }

        /// <summary>
        /// Shows the result with an OK button.
        /// </summary>
        public void showSuccess(string info)
        {
            showSuccess(info, "确定");
        }

        /// <summary>
        /// Shows the result with a button of the given text; the button closes the dialog.
        /// </summary>
        public void showSuccess(string info, string buttonText)
        {
            this.info = info;
            this.buttonText = buttonText;
            this.success = true;
            this.show = true;
            CalculateRect();
        }

        public override bool IsPointOver(Vector2 point)
        {
            return show && base.IsPointOver(point);
        }

        public override void DrawGUI()
        {
            if (!show)
                return;

            Rect rc = new Rect(0, 0, rcPanel.width, rcPanel.height);
            GUI.Box(rc, string.Empty);
            if (!success)
            {
                GUI.Label(rc, info, infoStyle);
                return;
            }

            GUI.Label(new Rect(0, 0, rc.width, rc.height - 40), info, infoStyle);
            if (GUI.Button(new Rect((rc.width - 100) / 2, rc.height - 35, 100, 25), Language.get(buttonText)))
            {
                hideUploadPanel();
            }
        }
    }
}
