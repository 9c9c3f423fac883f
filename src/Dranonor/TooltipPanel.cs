using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Draws the hints over every other panel, at the top depth. The panels hand over the
    /// tooltip of the control under the mouse each frame through ToolTip; Description is a
    /// longer help text and PlacemarkDescription the description of the placemark under the
    /// mouse. Each shows in a box beside the mouse while it is not empty. The panel covers the
    /// screen but never takes the mouse.
    /// </summary>
    public class TooltipPanel : GUIPanel
    {
        public static TooltipPanel Instance { get; private set; }

        public string ToolTip = string.Empty;
        public string Description = string.Empty;
        public string PlacemarkDescription = string.Empty;

        GUIStyle boxStyle;

        const float maxWidth = 300f;

        void Awake()
        {
            Instance = this;
            boxStyle = new GUIStyle();
            boxStyle.wordWrap = true;
            boxStyle.fontSize = 12;
            boxStyle.padding = new RectOffset(6, 6, 4, 4);
            boxStyle.normal.textColor = Color.black;
            boxStyle.normal.background = Texture2D.whiteTexture;
        }

        public override void CalculateRect()
        {
            panelWidth = Screen.width;
            panelHeight = Screen.height;
            rcPanel = new Rect(0, 0, panelWidth, panelHeight);
        }

        public override bool IsPointOver(Vector2 point)
        {
            return false;
        }

        public override void DrawGUI()
        {
            Vector2 mouse = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            float y = mouse.y + 20f;
            y = DrawTip(ToolTip, mouse.x, y);
            y = DrawTip(Description, mouse.x, y);
            DrawTip(PlacemarkDescription, mouse.x, y);
        }

        /// <summary>
        /// Draws a non-empty text in a box at (x, y), kept on screen; returns the y below it.
        /// </summary>
        float DrawTip(string text, float x, float y)
        {
            if (string.IsNullOrEmpty(text))
                return y;

            GUIContent content = new GUIContent(text);
            Vector2 size = boxStyle.CalcSize(content);
            float width = Mathf.Min(size.x, maxWidth);
            float height = Mathf.Max(boxStyle.CalcHeight(content, width), size.y);
            Rect rc = new Rect(Mathf.Min(x, Screen.width - width), Mathf.Min(y, Screen.height - height), width, height);
            GUI.Box(rc, content, boxStyle);
            return rc.yMax + 2f;
        }
    }
}
