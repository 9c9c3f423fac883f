/*
 * Two IMGUI buttons drawn in a fixed rectangle at the screen's bottom left, each enabled only when
 * CommandManager reports a step, with hover text passed on to TooltipPanel.
 */
using UnityEngine;
using Dranonor;

namespace GallaTo
{
    /// <summary>
    /// Undo and redo buttons at the bottom left of the editor. A button is live only while the
    /// command history has a step to take.
    /// </summary>
    public class UndoPanel : Dranonor.GUIPanel
    {
        public static UndoPanel Instance { get; private set; }

        const int buttonSize = 40;

        void Awake()
        {
            Instance = this;
            // Example: two 40-pixel buttons with a 4-pixel gap make the panel 84 by 40.
            panelWidth = buttonSize * 2 + 4;
            panelHeight = buttonSize;
        }

        public override void CalculateRect()
        {
            // Kept 10 pixels from the left and bottom edges: on a 768-high screen, the top is at
            // 718.
            rcPanel = new Rect(10, Screen.height - panelHeight - 10, panelWidth, panelHeight);
        }

        public override void DrawGUI()
        {
            CommandManager commands = CommandManager.Instance;
            if (commands == null)
                return;

            // The previous GUI.enabled is combined with each button's test and then restored, so
            // later drawing is unaffected.
            bool oldEnabled = GUI.enabled;
            GUI.enabled = oldEnabled && commands.CanUndo();
            if (GUI.Button(new Rect(0, 0, buttonSize, buttonSize), new GUIContent(Language.get("撤销"), Language.get("撤销"))))
            {
                commands.Undo();
            }
            GUI.enabled = oldEnabled && commands.CanRedo();
            if (GUI.Button(new Rect(buttonSize + 4, 0, buttonSize, buttonSize), new GUIContent(Language.get("重做"), Language.get("重做"))))
            {
                commands.Redo();
            }
            GUI.enabled = oldEnabled;

            // GUI.tooltip holds the hovered button's tooltip, so the label is passed on only while
            // a button is under the mouse.
            if (TooltipPanel.Instance != null && !string.IsNullOrEmpty(GUI.tooltip))
            {
                TooltipPanel.Instance.ToolTip = GUI.tooltip;
            }
        }
    }
}
