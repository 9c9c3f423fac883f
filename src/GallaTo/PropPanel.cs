/*
 * Shows the property editor for the one selected object in a panel docked to the screen's right
 * edge. Awake registers the instance and hooks selection changes, which set target; DrawGUI passes
 * target and the panel area to PropMenu on each GUI pass.
 */
using UnityEngine;

namespace GallaTo
{
    using Dranonor;
    using Beebyte.Obfuscator;

    public class PropPanel : GUIPanel
    {
        public GUISkin guiSkin;

        public Rect panelRect = new Rect(0, 0, 285, 600);
        public float border = 6;

        PropMenu propMenu;

        public static PropPanel Instance { get; private set; }

        private BaseObject target;

        void Awake()
        {
            Instance = this;
            propMenu = new PropMenu();

            panelRect.height = Screen.height;
            base.panelHeight = (int)panelRect.height;
            base.panelWidth = (int)panelRect.width;

            guiSkin = Resources.Load("GUI/PropPanel/GUISkin") as GUISkin;
            // Selection updates reach this panel only if Selector exists before this Awake runs.
            if (Selector.Instance != null) Selector.Instance.OnSelectedComplete += GetTargetProperty;

            this.enabled = false;
        }

        public override void CalculateRect()
        {
            float y = 0;

            int mainPanelHeight = BaseApp.Instance.GetMainPanelHeight();
            if (mainPanelHeight != 0)
            {
                // Example: a 1080-high screen with a 60-high main panel gives y = 55, so the panel
                // overlaps it by 5 and is 1025 high.
                y = mainPanelHeight - 5; 
            }

            this.panelRect = new Rect(Screen.width - this.panelRect.width, y, this.panelRect.width, Screen.height - y);

            base.panelHeight = (int)panelRect.height;
            base.panelWidth = (int)panelRect.width;

            this.rcPanel = panelRect;
        }

        public override void DrawGUI()
        {
            GUI.skin = guiSkin;

            Rect panelRect = new Rect(0, 0, rcPanel.width, rcPanel.height);
            GUI.Box(panelRect, string.Empty);

            propMenu.DrawProperty(target, panelRect);
        }

        private void GetTargetProperty()
        {
            // With several objects selected, target keeps its previous value.
            int count = Selector.Instance.SelectedList.Count;
            if (count == 0) { target = null; return; }
            else if (count == 1) target = Selector.Instance.SelectedList[0];
        }
    }
}
