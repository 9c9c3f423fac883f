using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Small bar of the editor that lines the selected objects up with the first one selected:
    /// along X, along Z, or on the same height. Each alignment is one undo step. Show and Hide
    /// switch the bar on and off.
    /// </summary>
    public class AlignPanel : GUIPanel
    {
        public static AlignPanel Instance { get; private set; }

        const int buttonWidth = 80;
        const int buttonHeight = 28;

        void Awake()
        {
            Instance = this;
            panelWidth = buttonWidth * 3;
            panelHeight = buttonHeight;
            enabled = false;
        }

        public void Show()
        {
            enabled = true;
        }

        public void Hide()
        {
            enabled = false;
        }

        public override void CalculateRect()
        {
            int top = BaseApp.Instance != null ? BaseApp.Instance.GetMainPanelHeight() : 0;
            rcPanel = new Rect((Screen.width - panelWidth) / 2, top + 5, panelWidth, panelHeight);
        }

        public override void DrawGUI()
        {
            if (GUI.Button(new Rect(0, 0, buttonWidth, buttonHeight), Language.get("X对齐")))
                Align(0);
            if (GUI.Button(new Rect(buttonWidth, 0, buttonWidth, buttonHeight), Language.get("Z对齐")))
                Align(2);
            if (GUI.Button(new Rect(buttonWidth * 2, 0, buttonWidth, buttonHeight), Language.get("高度对齐")))
                Align(1);
        }

        /// <summary>
        /// Gives every selected object the coordinate axis (0 x, 1 y, 2 z) of the first one.
        /// </summary>
        void Align(int axis)
        {
            List<BaseObject> selection = Selector.Instance.SelectedList;
            if (selection.Count < 2)
                return;

            float value = selection[0].transform.position[axis];
            CommandManager.Instance.Begin("Align");
            for (int i = 1; i < selection.Count; i++)
            {
                float delta = value - selection[i].transform.position[axis];
                if (delta == 0f)
                    continue;
                Vector3 offset = Vector3.zero;
                offset[axis] = delta;
                List<BaseObject> one = new List<BaseObject>();
                one.Add(selection[i]);
                CommandManager.Instance.Execute(new CmdMoveObjects(one, offset));
            }
            CommandManager.Instance.Commit();
        }
    }
}
