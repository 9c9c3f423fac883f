/*
 * A popup menu entry that draws as an icon button, or as a text button when it has no icon, and
 * passes param to onAction when clicked; only type 0 is drawn, and show=false hides it.
 */
using System;
using UnityEngine;

namespace Dranonor {
    public class UIMenuItem {
        private GUIStyle style;

        public string name;
        public Texture2D icon;
        public Texture2D icon2; // used as hover pattern
        public Action<object> onAction;
        public object param;
        /// <summary>
        /// Only type 0 is drawn by OnDraw.
        /// </summary>
        public int type;
        public bool show;

        public UIMenuItem(string name, Texture2D icon, Texture2D icon2, Action<object> onAction, object param) {
            this.name = name;
            this.icon = icon;
            this.icon2 = icon2;
            this.onAction = onAction;
            this.param = param;
            type = 0;
            show = true;
            // The style is built only when there is an icon; hover falls back to the normal icon
            // when icon2 is null.
            if(this.icon != null) {
                style = new GUIStyle();
                style.normal.background = this.icon;
                style.hover.background = this.icon2;
                if(this.icon2 == null) {
                    style.hover.background = this.icon;
                }
            }
        }

        /// <summary>
        /// GUI.Button only works during a GUI pass, so this must be called from OnGUI-time drawing.
        /// </summary>
        public void OnDraw(Rect rect) {
            if(!show) {
                return;
            }
            if(type == 0) {
                bool toggled = false;
                if(style != null) {
                    toggled = GUI.Button(rect, string.Empty, style);
                } else {
                    toggled = GUI.Button(rect, name);
                }
                if(toggled && onAction != null) {
                    onAction(param);
                }
            }
        }
    }
}
