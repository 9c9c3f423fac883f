/*
 * Right-docked property panel that shows the selected scene object through PropMenu. Awake stores
 * the instance, loads the skin and subscribes to the selector, so the shown object follows each
 * completed selection. CalculateRect places the panel below the main panel, and DrawGUI draws it.
 */
using UnityEngine;

namespace Dranonor
{
    public class PropPanel : GUIPanel
    {
        public GUISkin guiSkin;
        public static PropPanel Instance { get; private set; }
        public Rect panelRect = new Rect(0, 0, 285, 600);
        public float border = 6;

        private PropMenu propMenu;
        private BaseObject target;

        void Awake()
        {
            Instance = this;
            propMenu = new PropMenu();
            panelRect.height = Screen.height;
            this.panelHeight = (int)panelRect.height;
            this.panelWidth = (int)panelRect.width;
            guiSkin = Resources.Load<GUISkin>("GUI/PropPanel/GUISkin");
            if (Selector.Instance != null)
                Selector.Instance.OnSelectedComplete += GetTargetProperty;
            this.enabled = false;
        }

        public override void CalculateRect()
        {
            float px = 0;
            int mainPanelH = BaseApp.Instance.GetMainPanelHeight();
            if (mainPanelH != 0)
            {
                // Example: a 60-pixel main panel gives a top of 55, so this panel overlaps it by 5
                // pixels and fills the rest of the screen height.
                px = mainPanelH - 5;
            }
            panelRect = new Rect(Screen.width - panelRect.width, px, panelRect.width, Screen.height - px);
            this.panelHeight = (int)panelRect.height;
            this.panelWidth = (int)panelRect.width;
            rcPanel = panelRect;
        }

        public override void DrawGUI()
        {
            GUI.skin = guiSkin;
            Rect popupRect = new Rect(0, 0, rcPanel.width, rcPanel.height);
            GUI.Box(popupRect, string.Empty);
            propMenu.DrawProperty(target, popupRect);
        }

        /// <summary>
        /// No selection clears the target and one selected object becomes the target. With two or
        /// more, the previous target is kept.
        /// </summary>
        private void GetTargetProperty()
        {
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
