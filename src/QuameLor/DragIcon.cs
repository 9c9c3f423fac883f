/*
 * While showIcon is set, draws the dragged bundle's icon at 64x64 with its top-left at the mouse,
 * on the top GUI depth. When AllowedIconOutside is false the icon is drawn only while the pointer
 * is over the catalog panel.
 */
using UnityEngine;

using Dranonor;

namespace QuameLor {
    public class DragIcon : MonoBehaviour
    {
        public bool showIcon = false;

        [HideInInspector]
        public BundleObj bundleObj = null;

        bool allowedIconOutside = true;
        public bool AllowedIconOutside{
            get{
                return allowedIconOutside;
            }
            set{
                allowedIconOutside = value;
            }
        }

        public static DragIcon Instance {
            get;
            private set;
        }
    
        void Awake()
        {
            DragIcon.Instance = this;
        }

        /// <summary>
        /// Toggles visibility while keeping the current bundle.
        /// </summary>
        public void ShowIcon(bool b) {
            ShowIcon(b, bundleObj);
        }

        public void ShowIcon(bool bShow, BundleObj bd) {
            showIcon = bShow;
            bundleObj = bd;
        }

        void OnGUI()
        {
            if(!showIcon) return; 
            // Input.mousePosition has its origin at the bottom-left and GUI at the top-left, so y
            // is flipped, e.g. mouse y 80 on a 1080-high screen gives 1000.
            Vector2 uiPos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            if (!allowedIconOutside && !CatalogPanel.Instance.IsPointOver(uiPos)) {
                return;
            }

            if(bundleObj != null && bundleObj.icon != null) {
                int width = 64;
                int height = 64;
                Rect rt = new Rect(
                    uiPos.x,
                    uiPos.y,
                    width,
                    height
                );

                GUI.depth = GUIPanel.TopDepth;
                GUI.DrawTexture(rt, bundleObj.icon);
            }
        }
    }
}
