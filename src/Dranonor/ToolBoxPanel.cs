using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// The editor's tool box, a column of buttons at the left edge under the main panel. Each
    /// button is a stage that switches the editor to a state:
    /// -2 select, -1 pick walls for rooms, 0 draw walls, 1 draw rectangle walls, 2 draw
    /// rectangle enclosures, 3 insert corners, 4 delete walls and corners.
    /// CurrentStage is the lit button alone; CurrentStageAndAction lights a button and switches
    /// to its state. A tool that runs for a while records the lit button
    /// (RecordLastSelectButtonState) and, when done, returns to it
    /// (ChangePreSelectButtonState).
    /// </summary>
    public class ToolBoxPanel : GUIPanel
    {
        public static ToolBoxPanel Instance { get; private set; }

        struct StageButton
        {
            public int stage;
            public string tip;
            public string state;
            public object param;

            public StageButton(int stage, string tip, string state, object param)
            {
                this.stage = stage;
                this.tip = tip;
                this.state = state;
                this.param = param;
            }
        }

        static readonly StageButton[] buttons = new StageButton[]
        {
            new StageButton(-2, "选择", "SelectState", null),
            new StageButton(-1, "选择墙生成房间", "MultiSelectWallState", null),
            new StageButton(0, "画墙", "DrawNormalWallState", null),
            new StageButton(1, "画矩形墙", "DrawRectWallState", null),
            new StageButton(2, "圈地", "DrawRectWallState", "true"),
            new StageButton(3, "添加墙角", "InsertCornerState", null),
            new StageButton(4, "删除墙或者墙角", "DelWallState", null),
        };

        const int buttonSize = 40;

        int currentStage = -2;
        int lastStage = -2;

        /// <summary>
        /// The lit button. Setting it changes no state.
        /// </summary>
        public int CurrentStage
        {
            get { return currentStage; }
            set { currentStage = value; }
        }

        /// <summary>
        /// Lights the button of the stage and switches the editor to its state. A stage with no
        /// button only lights nothing.
        /// </summary>
        public int CurrentStageAndAction
        {
            get { return currentStage; }
            set
            {
                currentStage = value;
                for (int i = 0; i < buttons.Length; i++)
                {
                    if (buttons[i].stage == value)
                    {
                        if (buttons[i].param != null)
                            StateManager.Instance.ChangeState(buttons[i].state, buttons[i].param);
                        else
                            StateManager.Instance.ChangeState(buttons[i].state);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Remembers the lit button, for ChangePreSelectButtonState.
        /// </summary>
        public void RecordLastSelectButtonState()
        {
            lastStage = currentStage;
        }

        /// <summary>
        /// Returns to the button recorded last, and to its state.
        /// </summary>
        public void ChangePreSelectButtonState()
        {
            CurrentStageAndAction = lastStage;
        }

        void Awake()
        {
            Instance = this;
            panelWidth = buttonSize;
            panelHeight = buttonSize * buttons.Length;
        }

        public override void CalculateRect()
        {
            int top = BaseApp.Instance != null ? BaseApp.Instance.GetMainPanelHeight() : 0;
            rcPanel = new Rect(0, top, panelWidth, panelHeight);
        }

        public override void DrawGUI()
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                Rect rc = new Rect(0, i * buttonSize, buttonSize, buttonSize);
                string tip = Language.get(buttons[i].tip);
                bool lit = buttons[i].stage == currentStage;
                bool on = GUI.Toggle(rc, lit, new GUIContent(buttons[i].stage.ToString(), tip), GUI.skin.button);
                if (on && !lit)
                {
                    CurrentStageAndAction = buttons[i].stage;
                }
            }

            if (TooltipPanel.Instance != null && !string.IsNullOrEmpty(GUI.tooltip))
            {
                TooltipPanel.Instance.ToolTip = GUI.tooltip;
            }
        }
    }
}
