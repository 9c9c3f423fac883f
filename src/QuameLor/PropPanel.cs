/*
 * Right-docked property window that shows the editable properties of the single selected object.
 * Awake registers the singleton, loads the skin, and subscribes GetTargetProperty to Selector's
 * completed-selection event. CalculateRect fits the panel below the main panel, and DrawGUI hands
 * the current target to PropMenu on each GUI pass.
 */
using Dranonor;
using UnityEngine;


namespace QuameLor
{
    public class PropPanel : GUIPanel
    {
        public static PropPanel Instance { get; private set; }

        public GUISkin guiSkin;

        PropMenu propMenu;
        BaseObject target;
        public Rect panelRect = new Rect(0, 0, 285, 600);

        public float border = 6;
        public PropPanel()
        {

        }

        void Awake()
        {
            Instance = this;

            propMenu = new PropMenu();
            panelRect.height = Screen.height;
            panelHeight = (int)panelRect.height;
            panelWidth = (int)panelRect.width;

            guiSkin = Resources.Load("GUI/PropPanel/GUISkin", typeof(GUISkin)) as GUISkin;
            // The event is only hooked if Selector already exists when Awake runs.
            if (Selector.Instance != null)
            {
                Selector.Instance.OnSelectedComplete += GetTargetProperty;
            }

            this.enabled = false;
        }

        /// <summary>
        ///  计算面板的位置大小
        /// </summary>
        public override void CalculateRect()
        {
            float top = 0f;
            int height = BaseApp.Instance.GetMainPanelHeight();
            if (height != 0)
            {
                // The panel overlaps the main panel by 5 pixels: a main panel of height 60 puts
                // the top at 55 and the height at Screen.height - 55. A height of 0 keeps the top
                // at 0.
                top = height - 5;
            }

            panelRect = new Rect(Screen.width - panelRect.width, top, panelRect.width, Screen.height - top);
            panelHeight = (int)panelRect.height;
            panelWidth = (int)panelRect.width;
            rcPanel = panelRect;
        }

        /// <summary>
        ///  显示属性窗口
        /// </summary>
        public override void DrawGUI()
        {
            GUI.skin = guiSkin;
            Rect rcLeft = new Rect(0, 0, rcPanel.width, rcPanel.height);
            GUI.Box(rcLeft, string.Empty);
            propMenu.DrawProperty(target, rcLeft);
        }

        void GetTargetProperty()
        {
            // No selection clears the target, and one selected object becomes the target. A
            // multi-selection leaves the previous target shown.
            int count = Selector.Instance.SelectedList.Count;

            if (count == 0)
            {
                target = null;
            }
            else if (count == 1)
            {
                target = Selector.Instance.SelectedList[0];
            }
            else
            {
            }
        }
    }
}
