using UnityEngine;
using Dranonor;

namespace QuameLor
{
    /// <summary>
    /// Base of the viewer's context menus that MiniMenu hosts. A menu answers for the objects
    /// whose tag matches menuTag, sits at the screen point of GetWorldPos, and pops its button
    /// fan, the PopupMenu on its child "menu", when shown.
    /// </summary>
    [Beebyte.Obfuscator.Skip]
    public class BaseMenu : MonoBehaviour
    {
        public string menuTag = string.Empty;
        protected RectTransform rectTrans;
        protected bool show;
        private PopupMenu popupMenu;

        /// <summary>
        /// Records the state; showing also pops the button fan. Returns whether the menu shows.
        /// </summary>
        public virtual bool Show(bool show, BaseObject obj)
        {
            this.show = show;
            if (this.show && popupMenu != null)
            {
                popupMenu.ShowMenu();
            }
            return show;
        }

        public bool IsShow()
        {
            return show;
        }

        public void SetPos(Vector2 showPos)
        {
            if (rectTrans != null)
            {
                rectTrans.anchoredPosition = showPos;
            }
        }

        void Awake()
        {
            Init();
        }

        /// <summary>
        /// Finds the child "menu" with its PopupMenu, making them when the menu's prefab lacks
        /// them.
        /// </summary>
        protected virtual void Init()
        {
            rectTrans = GetComponent<RectTransform>();
            if (rectTrans == null)
                rectTrans = gameObject.AddComponent<RectTransform>();

            popupMenu = GUIPanel.FindOrMake<PopupMenu>(transform, "menu");
        }

        /// <summary>
        /// The point the menu follows: by default the centre of the selection.
        /// </summary>
        public virtual Vector3 GetWorldPos()
        {
            return Selector.Instance.CalculateSelectedCenter();
        }

        public virtual bool CheckType(string tag)
        {
            return menuTag == tag;
        }

        public virtual bool CheckType(BaseObject bo)
        {
            return menuTag == bo.TagString;
        }

        /// <summary>
        /// Whether the mouse is over the shown button fan, which is centred on the menu's
        /// position.
        /// </summary>
        public virtual bool IsMouseOver()
        {
            if (!show || rectTrans == null || popupMenu == null)
                return false;
            Rect body = popupMenu.RectBody;
            Vector2 pos = rectTrans.anchoredPosition;
            body.center = pos;
            return body.Contains(new Vector2(Input.mousePosition.x, Input.mousePosition.y));
        }

        #region Utility
        /// <summary>
        /// Returns the first collider point under the mouse, or defPos when the ray hits nothing.
        /// </summary>
        protected Vector3 GetClickPos(Vector3 defPos)
        {
            Vector3 pos = defPos;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, float.PositiveInfinity))
            {
                pos = hit.point;
            }
            return pos;
        }

        /// <summary>
        /// Places a dialog beside the menu and keeps it on screen, the catalog panel's strip on
        /// the right excluded. The result is relative to the menu's anchored position. A dialog
        /// that would leave the bottom edge is raised and put to the side of the button fan that
        /// has more room; otherwise it is only pushed back inside the left or right edge.
        /// </summary>
        protected Vector2 GetDialogPos(RectTransform dialog)
        {
            Rect rcBody = popupMenu != null ? popupMenu.RectBody : new Rect(0, 0, 0, 0);
            Vector2 dialogHalf = new Vector2(dialog.rect.width / 2, dialog.rect.height / 2);
            Vector2 menuPos = rectTrans.anchoredPosition;
            Vector2 dialogPos = new Vector2(menuPos.x, menuPos.y - dialogHalf.y);

            float sw = Screen.width;
            if (CatalogPanel.Instance != null)
            {
                sw -= CatalogPanel.Instance.PanelRect.width;
            }

            if (dialogPos.y < dialogHalf.y + 20)
            {
                dialogPos.y += dialogHalf.y - dialogPos.y + 20;
                if (dialogPos.x < sw / 2)
                {
                    dialogPos.x += rcBody.width / 2 + dialogHalf.x;
                }
                else
                {
                    dialogPos.x -= dialogHalf.x + rcBody.width / 2;
                }
            }
            else if (dialogPos.x < dialogHalf.x)
            {
                dialogPos.x += dialogHalf.x - dialogPos.x;
            }
            else if (sw - dialogPos.x < dialogHalf.x)
            {
                dialogPos.x -= dialogHalf.x - (sw - dialogPos.x);
            }

            return dialogPos - menuPos;
        }
        #endregion
    }
}
