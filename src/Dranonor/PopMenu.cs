using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// The viewer's icon menus for the selection. Each UIMenu component on this panel's object
    /// is a menu; while objects are selected, the menus whose ShowCheck accepts the selection
    /// are drawn at the screen point of their ShowPos (the selection's centre when they have
    /// none). Show(false) takes them away, as the transform handle does while it is dragged.
    /// </summary>
    public class PopMenu : GUIPanel
    {
        public static PopMenu Instance { get; private set; }

        bool show = true;

        void Awake()
        {
            Instance = this;
        }

        public void Show(bool show)
        {
            this.show = show;
            if (!show)
            {
                UIMenu[] menus = GetComponents<UIMenu>();
                for (int i = 0; i < menus.Length; i++)
                {
                    menus[i].Reset();
                }
            }
        }

        public override void CalculateRect()
        {
            panelWidth = Screen.width;
            panelHeight = Screen.height;
            rcPanel = new Rect(0, 0, panelWidth, panelHeight);
        }

        /// <summary>
        /// Only the drawn menus take the mouse, not the whole screen the panel spans.
        /// </summary>
        public override bool IsPointOver(Vector2 point)
        {
            if (!show || !enabled)
                return false;

            Vector2 p = GuiToPanelPoint(point);
            UIMenu[] menus = GetComponents<UIMenu>();
            for (int i = 0; i < menus.Length; i++)
            {
                if (menus[i].visible && menus[i].IsPointOver(p))
                    return true;
            }
            return false;
        }

        public override void DrawGUI()
        {
            UIMenu[] menus = GetComponents<UIMenu>();
            List<BaseObject> selection = Selector.Instance != null ? Selector.Instance.SelectedList : null;
            bool any = show && selection != null && selection.Count > 0 && Camera.main != null;

            for (int i = 0; i < menus.Length; i++)
            {
                UIMenu menu = menus[i];
                if (!any || (menu.ShowCheck != null && !menu.ShowCheck(selection)))
                {
                    menu.Reset();
                    continue;
                }

                Vector3 world = menu.ShowPos != null ? menu.ShowPos(selection) : Selector.Instance.CalculateSelectedCenter();
                Vector3 screen = Camera.main.WorldToScreenPoint(world);
                if (screen.z < 0)
                {
                    // Behind the camera.
                    menu.Reset();
                    continue;
                }
                menu.showPos = new Vector2(screen.x, Screen.height - screen.y);
                menu.OnDraw();
            }
        }
    }
}
