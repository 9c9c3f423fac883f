/*
 * Serves as the base for context menus that match objects by a tag string. Awake runs Init, which
 * caches this menu's RectTransform and the PopupMenu on its child named "menu". Show records the
 * visible flag and opens the popup only when that flag is true. Subclasses override Init, Show,
 * CheckType and GetWorldPos and use the helpers for click points and dialog placement.
 */
using UnityEngine;

namespace GallaTo
{
    [Beebyte.Obfuscator.Skip]
    public class BaseMenu : MonoBehaviour
    {
        public string menuTag = string.Empty;
        protected RectTransform rectTrans;
        protected bool show;
        private PopupMenu popupMenu;

        /// <summary>
        /// Returns the flag it was given unchanged; obj is not used here.
        /// </summary>
        public virtual bool Show(bool show, Dranonor.BaseObject obj)
        {
            this.show = show;
            if(this.show)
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

        void Awake() {
            Init();
        }

        /// <summary>
        /// Logs a warning when the "menu" child has no PopupMenu component.
        /// </summary>
        protected virtual void Init()
        {
            rectTrans = GetComponent<RectTransform>();
            popupMenu = transform.FindChild("menu").GetComponent<PopupMenu>();
            if (popupMenu == null) {
                Debug.LogWarning("PopupMenu is null");
            }
        }

        

        public virtual Vector3 GetWorldPos() {
            return Dranonor.Selector.Instance.CalculateSelectedCenter();
        }

        /// <summary>
        /// A menu applies when its menuTag equals the given tag, or the object's TagString in the
        /// overload below, compared exactly.
        /// </summary>
        public virtual bool CheckType(string tag)
        {
            return menuTag == tag;
        }

        public virtual bool CheckType(Dranonor.BaseObject bo)
        {
            return menuTag == bo.TagString;
        }


        public virtual bool IsMouseOver() {
            Debug.Log(rectTrans.rect);
            return true;
        }

        

        #region Utility
        /// <summary>
        /// Casts a ray from the mouse through the main camera with no distance limit and returns
        /// the hit point, or defPos when nothing is hit.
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
        /// Returns an offset from this menu's anchored position at which a dialog fits on screen.
        /// The usable width is the screen minus the catalog panel. For example, a menu at (100,
        /// 50), a 200×100 dialog, a 1280 usable width and an 80-wide menu body give (140, 20).
        /// </summary>
        protected Vector2 GetDialogPos(RectTransform dialog)
        {
            //计算dialog位置
            Rect rcBody = popupMenu.RectBody;
            Vector2 dialogHalf = new Vector2(dialog.rect.width / 2, dialog.rect.height / 2);
            Vector2 dialogPos = new Vector2(rectTrans.anchoredPosition.x, rectTrans.anchoredPosition.y - dialogHalf.y);
            // When the dialog's center would sit less than half its height plus 20 from the
            // bottom, it is raised to exactly that height and moved beside the menu body, to the
            // right in the left half of the screen and to the left otherwise.
            if (dialogPos.y < dialogHalf.y + 20)
            {//上
                dialogPos.y += dialogHalf.y - dialogPos.y + 20;
                float sw = Screen.width;
                if (CatalogPanel.Instance != null)
                {
                    sw -= CatalogPanel.Instance.PanelRect.width;
                }
                if (dialogPos.x < ((sw) / 2))
                {//左
                    dialogPos.x += rcBody.width / 2 + dialogHalf.x;

                }
                else
                {//右
                    dialogPos.x -= dialogHalf.x + rcBody.width / 2;
                }
            }
            else if (dialogPos.x < dialogHalf.x)//上 左
            {
                dialogPos.x += dialogHalf.x - dialogPos.x;
            }
            else
            {//上 右
                float sw = Screen.width;
                if (CatalogPanel.Instance != null)
                {
                    sw -= CatalogPanel.Instance.PanelRect.width;
                }
                if (sw - dialogPos.x < dialogHalf.x)
                {
                    dialogPos.x -= dialogHalf.x - (sw - dialogPos.x);
                }
            }
            dialogPos -= rectTrans.anchoredPosition;

            return dialogPos;
        }
        #endregion
    }

}
