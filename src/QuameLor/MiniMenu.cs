/*
 * Hosts the context menus found among its children and shows one at a time for the current
 * selection. Selector's selection-complete event drives the choice. A single object gets the menu
 * matching its type, and a multi-selection gets a shared menu keyed by the first object's class.
 * Outside editing or deploying, no menu is chosen. Each frame, Update projects worldPos to the
 * screen and places the menu there. It also hides the menu during rectangle selection, camera
 * control, or when the selector is disabled, except for the "PosPoint" menu. LateUpdate re-reads
 * the anchor after clicks on surface objects. target, curMenu, worldPos and show are the shared
 * state.
 */
using System.Collections;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using Dranonor;
using UnityEngine;

namespace QuameLor
{
    [Skip]
    public class MiniMenu : MonoBehaviour
    {
        private int frameCount = 0;

        private BaseObject target;
        private BaseMenu curMenu;

        private Vector3 worldPos;

        private bool updateWallPos = false;

        /// <summary>
        /// Child menus captured in Awake; lookups take the first entry that accepts a tag or
        /// object.
        /// </summary>
        private List<BaseMenu> subMenus = new List<BaseMenu>();
        private Vector2 showPos = Vector2.zero;

        /// <summary>
        /// When false, Update keeps hiding the current menu every frame until Show(true) or
        /// CloseMenu resets it.
        /// </summary>
        private bool show = true;

        /// <summary>
        /// While true, HideCurMenu does nothing, so the current menu stays visible.
        /// </summary>
        public static bool IsStartCoroutine = false;
        public static MiniMenu Instance
        {
            get;
            private set;
        }

        public Vector3 WorldPos
        {
            get { return worldPos; }
            set { worldPos = value; }
        }

        /// <summary>
        /// Re-reads the anchor from the current menu and moves the SimpleHandle centre to the same
        /// point.
        /// </summary>
        public void UpdateWorldPos()
        {
            if (curMenu != null)
            {
                worldPos = curMenu.GetWorldPos();
            }
            if (SimpleHandle.Instance != null)
                SimpleHandle.Instance.SetCenterPos(worldPos);
        }

        public void Show(bool show)
        {
            this.show = show;
            if (!this.show)
            {
                HideCurMenu();
            }
        }

        public void ReShow()
        {
        }

        /// <summary>
        /// Reports whether a menu is assigned, not whether its object is active.
        /// </summary>
        public bool IsShow()
        {
            return curMenu != null;
        }

        /// <summary>
        /// Sets a one-shot flag that the next ShowCurMenu call consumes and clears.
        /// </summary>
        public void UpdateWallMenuPos()
        {
            updateWallPos = true;
        }

        void ShowCurMenu(bool updatePos)
        {
            // Nothing happens unless the menu's Show accepts the target by returning true.
            if (curMenu != null && curMenu.Show(true, target))
            {
                if (updatePos)
                {
                    worldPos = curMenu.GetWorldPos();
                    curMenu.SetPos(GetShowPos());
                }

                if (updateWallPos)
                {
                    if (target != null)
                    {
                        if (target.CompareTag("Wall"))
                        {
                            // Assumes the menu chosen for a "Wall" target is a WallMenu.
                            var wallMenu = curMenu as WallMenu;
                            worldPos = wallMenu.GetBuffPos();
                        }
                        else if (target.CompareTag("WallCorner"))
                        {
                            worldPos = curMenu.GetWorldPos();
                            curMenu.SetPos(GetShowPos());
                        }
                    }
                    updateWallPos = false;
                }

                curMenu.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Tells the menu it is hidden at once, but deactivates its object at end of frame through
        /// the coroutine.
        /// </summary>
        void HideCurMenu()
        {
            if (curMenu != null)
            {
                if (IsStartCoroutine)
                    return;
                curMenu.Show(false, target);
                StartCoroutine(CloseMenuOnEndFrame(curMenu.gameObject));
                Tooltips.Instance.HideTooltip();
            }
        }

        /// <summary>
        /// Also used by submenus to close their parameter panels once the frame has finished.
        /// </summary>
        public IEnumerator CloseMenuOnEndFrame(GameObject bo)
        {
            yield return new WaitForEndOfFrame();
            bo.SetActive(false);
        }

        private void ResetHandleState()
        {
            if (SimpleHandle.Instance != null)
                SimpleHandle.Instance.Hide();

            if (CtrlHandle.Instance != null)
                CtrlHandle.Instance.Show(false);

            if (SelectState.Instance != null)
                SelectState.Instance.showHandle = false;
        }

        private void Awake()
        {
            Instance = this;

            Selector.Instance.OnSelectedComplete += GetTargetCalback;

            subMenus.Clear();
            // GetComponentsInChildren skips inactive children by default, so submenus must be
            // active at Awake to be registered. Start then hides them.
            subMenus.AddRange(GetComponentsInChildren<BaseMenu>());
        }

        void Start()
        {
            for (int i = 0; i < subMenus.Count; i++)
            {
                if (subMenus[i] == null)
                    continue;

                if (subMenus[i].gameObject.activeSelf)
                {
                    subMenus[i].Show(false, target);
                    subMenus[i].gameObject.SetActive(false);
                }

                // Includes inactive tooltip triggers and replaces each tip text with its
                // Language.get result once at startup.
                var tips = subMenus[i].GetComponentsInChildren<TooltipTrigger>(true);
                for (var t = 0; t < tips.Length; t++)
                {
                    tips[t].tips = Language.get(tips[t].tips);
                }
            }
        }

        void Update()
        {
            // Rectangle selection, orbit-camera control or a disabled selector hide every menu
            // except "PosPoint". Update runs again each frame, so the menu comes back once these
            // conditions clear.
            if (curMenu != null && curMenu.menuTag != "PosPoint")
            {
                if (Selector.Instance.drawRectangle || OrbitCamera.Instance.isControlling || !Selector.Instance.enabled)
                {
                    HideCurMenu();
                    return;
                }
            }

            if (curMenu == null)
            {
                return;
            }

            if (!show)
            {
                HideCurMenu();
                return;
            }
            GetShowPos();

            curMenu.SetPos(showPos);

            // A menu hidden earlier is re-shown here without recomputing its anchor.
            if (!curMenu.gameObject.activeSelf)
            {
                ShowCurMenu(false);
            }
        }



        void LateUpdate()
        {
            // On left-button release outside the GUI, surface-type targets re-read their anchor.
            // Their menus, such as the floor's, derive it from the mouse position.
            if (Input.GetMouseButtonUp(0) && !GUIManager.Instance.IsMouseOverAny() && Selector.Instance.SelectedList.Count > 0)
            {
                if (target == Selector.Instance.SelectedList[0] && curMenu != null)
                    switch (target.tag)
                    {
                        case "Wall":
                        case "Floor":
                        case "Ceiling":
                        case "Roof":
                        case "FloorPlan":
                            worldPos = curMenu.GetWorldPos();
                            break;
                    }
            }
        }

        /// <summary>
        /// Clears the selection state and re-enables showing, so the next selection starts fresh.
        /// </summary>
        void CloseMenu()
        {
            if (curMenu != null)
            {
                ResetHandleState();
                HideCurMenu();
            }

            target = null;
            curMenu = null;
            show = true;
        }

        /// <summary>
        /// Projects worldPos only while something is selected; otherwise the last showPos is
        /// reused. If the x falls past the catalog panel's x, or past the screen width when no
        /// catalog exists, x becomes 100000. For example, with the catalog at 1600 and a projected
        /// x of 1700, the menu goes far past the right edge.
        /// </summary>
        Vector2 GetShowPos()
        {
            if (Selector.Instance.SelectedList.Count != 0)
            {
                Vector3 screenPos = UnityEngine.Camera.main.WorldToScreenPoint(worldPos);

                showPos = new Vector2(screenPos.x, screenPos.y);
            }

            float sx = CatalogPanel.Instance != null ? CatalogPanel.Instance.PanelRect.x : Screen.width;
            if (showPos.x > sx)
            {
                showPos.x = 100000;
            }
            return showPos;
        }

        /// <summary>
        /// Rectangle-drag selections are ignored. An empty selection closes the menu. Several
        /// objects pick a shared menu by the first object's class. A new single object switches
        /// menus. Reselecting the same object only refreshes the anchor, unless the mouse is over
        /// the GUI.
        /// </summary>
        void GetTargetCalback()
        {
            if (Selector.Instance.drawRectangle)
                return;

            if (Selector.Instance.SelectedList.Count == 0)
            {
                CloseMenu();
            }
            // 选中多个对象时的
            else if (Selector.Instance.SelectedList.Count > 1)
            {
                if (!(BaseApp.Instance.IsEditing || (DeployManager.Instance && DeployManager.Instance.IsDeploying)))
                    return;

                // Placement-type and video-probe classes map to "MuiltItem" and doors or windows
                // to "MuiltDoor". Every other class keeps "MuiltWall".
                string sType = "MuiltWall";
                BaseObject bo = Selector.Instance.SelectedList[0];
                if (bo.ClsID == ObjectFactory.CLSID_PLACEMENT || bo.ClsID == ObjectFactory.CLSID_PLACEMENTGROUP || bo.ClsID == ObjectFactory.CLSID_FACADE || bo.ClsID == ObjectFactory.CLSID_VIDEOPROBE)
                {
                    sType = "MuiltItem";
                }
                else if (bo.ClsID == ObjectFactory.CLSID_DOORORWINDOW) // 门
                {
                    sType = "MuiltDoor";
                }

                BaseMenu newMenu = GetCurrentMenu(sType);
                // The menu is swapped only when the type changes. Either way it is re-shown and
                // re-anchored, since the selection set may have changed.
                if (curMenu != newMenu)
                {
                    ResetHandleState();
                    HideCurMenu();
                    target = null;
                    curMenu = newMenu;
                }
                ShowCurMenu(true);
                show = true;
                worldPos = curMenu.GetWorldPos();

                // 显示手柄控件
                if (sType == "MuiltItem")
                {
                    // In the multi-item case, the handle is shown without a target object, at the
                    // menu's anchor.
                    if (SimpleHandle.Instance != null)
                        SimpleHandle.Instance.Show(true, null, worldPos);
                }
            }
            // 选中单对象时的
            else
            {
                BaseObject bo = Selector.Instance.SelectedList[0];
                if (target != bo)
                {
                    ResetHandleState();
                    HideCurMenu();
                    target = bo;
                    curMenu = GetCurrentMenuByTarget();

                    if (curMenu == null)
                        return;

                    ShowCurMenu(true);
                    show = true;
                    switch (target.tag)
                    {
                        case "Placement":
                        case "PlacementGroup":
                        case "Facade":
                        case "Loft":
                        case "LoftPoint":
                        case "PosPoint":
                        case "Text3D":
                        case "CurveLine":
                        case "CurveLinePoint":
                        case "ArrowLine":
                        case "ArrowDataLine":
                            if (SimpleHandle.Instance != null)
                                SimpleHandle.Instance.Show(true, target.gameObject, worldPos);
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    if (!GUIManager.Instance.IsMouseOverAny())
                    {
                        UpdateWorldPos();
                    }
                }
            }
        }

        /// <summary>
        /// Returns null outside editing and deploying, which leaves the single-object path without
        /// a menu.
        /// </summary>
        BaseMenu GetCurrentMenuByTarget()
        {
            BaseMenu menu = null;

            if (!(BaseApp.Instance.IsEditing || (DeployManager.Instance && DeployManager.Instance.IsDeploying)))
                return menu;

            BaseObject bo = target.GetComponent<BaseObject>();
            menu = GetCurrentMenu(bo);

            return menu;
        }

        BaseMenu GetCurrentMenu(string tag)
        {
            if (string.IsNullOrEmpty(tag))
                return null;

            for (int i = 0; i < subMenus.Count; i++)
            {
                if (subMenus[i] != null && subMenus[i].CheckType(tag))
                    return subMenus[i];
            }

            return null;
        }

        BaseMenu GetCurrentMenu(BaseObject bo)
        {
            if (bo == null)
                return null;

            for (int i = 0; i < subMenus.Count; i++)
            {
                if (subMenus[i] != null && subMenus[i].CheckType(bo))
                    return subMenus[i];
            }


            return null;
        }

        /// <summary>
        /// Switches to a menu chosen by tag for a given object, rather than from the selection. Its
        /// SimpleHandle tag list leaves out PosPoint, Text3D and ArrowDataLine, which the selection
        /// path includes.
        /// </summary>
        public void SetCurrentMenu(string tag, BaseObject obj)
        {
            ResetHandleState();
            HideCurMenu();
            target = obj;
            curMenu = GetCurrentMenu(tag);

            if (curMenu == null)
                return;

            ShowCurMenu(true);
            show = true;
            worldPos = curMenu.GetWorldPos();
            switch (target.tag)
            {
                case "Placement":
                case "PlacementGroup":
                case "Facade":
                case "Loft":
                case "LoftPoint":
                case "CurveLine":
                case "CurveLinePoint":
                case "ArrowLine":
                    if (SimpleHandle.Instance != null)
                        SimpleHandle.Instance.Show(true, target.gameObject, worldPos);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns false when no menu is current; otherwise it asks that menu whether the mouse is
        /// over it.
        /// </summary>
        bool CheckMouseOverUI()
        {
            if (curMenu == null)
                return false;

            return curMenu.IsMouseOver();
        }
    }
}
