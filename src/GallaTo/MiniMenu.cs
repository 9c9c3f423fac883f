/*
 * Single host for the per-object context menus. It collects the BaseMenu components among its
 * children, listens for selection changes, and shows the menu whose CheckType accepts the selected
 * object or a multi-selection tag. The selection callback, SetCurrentMenu and CloseMenu set the
 * shared state (target, curMenu, worldPos, show), and Update reads it. Each frame Update projects
 * the menu's world anchor to the screen and passes it to SetPos. Menus are offered through
 * selection only while the app is editing or deploying. They hide during rectangle drawing, camera
 * control or while the selector is disabled, and Update reactivates them once those end.
 */
using LitJson;
using Scorpio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GallaTo {
    [Beebyte.Obfuscator.Skip]
    public class MiniMenu : MonoBehaviour {
        /// <summary>
        /// While true, HideCurMenu leaves the current menu untouched.
        /// </summary>
        public static bool IsStartCoroutine = false;
        /// <summary>
        /// Set in Awake, so the last MiniMenu to wake becomes the instance.
        /// </summary>
        public static MiniMenu Instance { get; private set; }
        int frameCount;
        List<BaseMenu> subMenus = new List<BaseMenu>();

        Dranonor.BaseObject target;
        BaseMenu curMenu;
        /// <summary>
        /// World point the menu anchors to; GetShowPos projects it to the screen.
        /// </summary>
        Vector3 worldPos;
        /// <summary>
        /// Last screen position, kept as it is when nothing is selected.
        /// </summary>
        Vector2 showPos = Vector2.zero;
        /// <summary>
        /// False makes Update hide the menu every frame without dropping curMenu or target.
        /// </summary>
        bool show = true;
        /// <summary>
        /// One-shot request set by UpdateWallMenuPos and cleared by the next ShowCurMenu that
        /// succeeds.
        /// </summary>
        bool updateWallPos = false;

        public Vector3 WorldPos {
            get { return this.worldPos; }
            set { this.worldPos = value; }
        }

        /// <summary>
        /// Refreshes the anchor from the current menu and moves the transform handle's center to
        /// it. With no menu, the previous anchor is reused.
        /// </summary>
        public void UpdateWorldPos() {
            if (null != this.curMenu) {
                this.worldPos = this.curMenu.GetWorldPos();
            }

            if (SimpleHandle.Instance != null) {
                SimpleHandle.Instance.SetCenterPos(this.worldPos);
            }
        }

        public void Show(bool show) {
            this.show = show;
            if (!this.show) {
                HideCurMenu();
            }
        }

        public void ReShow() {

        }
        /// <summary>
        /// True while a menu is assigned, even if it is currently hidden.
        /// </summary>
        public bool IsShow() {
            return this.curMenu != null;
        }

        public void UpdateWallMenuPos() {
            this.updateWallPos = true;
        }

        private void ShowCurMenu(bool updatePos) {
            // Nothing happens unless the menu's own Show accepts the target.
            if (this.curMenu != null && this.curMenu.Show(true, this.target)) {
                if (updatePos) {
                    this.worldPos = this.curMenu.GetWorldPos();
                    this.curMenu.SetPos(this.GetShowPos());
                }
                // For a Wall, the anchor comes from GetBuffPos after casting the current menu to
                // WallMenu. For a WallCorner, the anchor and screen position are recomputed. Other
                // tags only clear the flag.
                if (updateWallPos) {
                    if (target != null) {
                        if (target.tag == "Wall") {
                            WallMenu wm = this.curMenu as WallMenu;
                            this.worldPos = wm.GetBuffPos();
                        } else if (target.tag == "WallCorner") {
                            this.worldPos = this.curMenu.GetWorldPos();
                            this.curMenu.SetPos(this.GetShowPos());
                        }
                    }
                    updateWallPos = false;
                }
                this.curMenu.gameObject.SetActive(true);
            }
        }

        private void HideCurMenu() {
            if (this.curMenu != null) {
                // While IsStartCoroutine is set, the menu stays as it is, visible or not.
                if (IsStartCoroutine) {
                    return;
                }
                this.curMenu.Show(false, this.target);
				// Deactivation waits for end of frame; the menu's Show(false) has already run by
				// then.
				StartCoroutine(CloseMenuOnEndFrame(this.curMenu.gameObject));
                Dranonor.Tooltips.Instance.HideTooltip();
            }
        }

		/// <summary>
		/// Yields WaitForEndOfFrame, then deactivates the given object. LeakWaterLineMenu also uses
		/// it for its parameter panel.
		/// </summary>
		public IEnumerator CloseMenuOnEndFrame(GameObject bo) {
            yield return new WaitForEndOfFrame();
            bo.SetActive(false);
		}

        /// <summary>
        /// Hides the simple and control handles and clears SelectState's showHandle, each only if
        /// its instance exists.
        /// </summary>
        private void ResetHandleState() {
            if (SimpleHandle.Instance != null) {
                SimpleHandle.Instance.Hide();
            }
            if (Dranonor.CtrlHandle.Instance != null) {
                Dranonor.CtrlHandle.Instance.Show(false);
            }
            if(Dranonor.SelectState.Instance != null) {
                Dranonor.SelectState.Instance.showHandle = false;
            }
        }

        private void Awake() {
            Instance = this;
            // Selector.Instance must already exist here, since the callback is registered during
            // Awake.
            Dranonor.Selector.Instance.OnSelectedComplete += this.GetTargetCalback;
            this.subMenus.Clear();//Clear because of the sub menus might be destroied.
            // Without includeInactive, only menus active at this point are collected; Start then
            // hides them.
            this.subMenus.AddRange(this.transform.GetComponentsInChildren<BaseMenu>());
        }

        private void Start() {
            for (int i = 0; i < this.subMenus.Count; i++) {
                if (null != this.subMenus[i]) {
                    // Menus still active are told to hide and are deactivated, so none shows
                    // before a selection.
                    if (this.subMenus[i].gameObject.activeSelf) {
                        this.subMenus[i].Show(false, this.target);
                        this.subMenus[i].gameObject.SetActive(false);
                    }

                    Dranonor.TooltipTrigger[] btns = this.subMenus[i].GetComponentsInChildren<Dranonor.TooltipTrigger>(true);
                    for (int k = 0; k < btns.Length; ++k) {
                        // Tooltip texts are replaced once by their Language.get result, including
                        // those on inactive buttons.
                        btns[k].tips = Language.get(btns[k].tips);
                    }
                }
            }
        }

        private void Update() {
            // PosPoint menus skip this check and stay up during rectangle drawing and camera
            // control.
            if (null != this.curMenu && this.curMenu.menuTag != "PosPoint") {
                if (Dranonor.Selector.Instance.drawRectangle || Dranonor.OrbitCamera.Instance.isControlling || !Dranonor.Selector.Instance.enabled) {//绘制面积时隐藏按钮，相机缩放时隐藏按钮
                    HideCurMenu();
                    return;
                }
            }

            if (this.curMenu == null) {
                return;
            }

            // After Show(false), the menu is hidden again every frame until Show(true) is called.
            if (!this.show) {
                HideCurMenu();
                return;
            }
            
            //更新位置
            this.GetShowPos();
            this.curMenu.SetPos(this.showPos);

            // A menu hidden by the checks above returns here once they no longer apply, without
            // recomputing its anchor.
            if (!this.curMenu.gameObject.activeSelf) {
                ShowCurMenu(false);
            }
        }

        private void LateUpdate() {
            // After a left-button release outside any GUI, with this menu's target still first in
            // the selection, the anchor is refreshed for the listed surface and plan tags.
            if (Input.GetMouseButtonUp(0) && !Dranonor.GUIManager.Instance.IsMouseOverAny() && Dranonor.Selector.Instance.SelectedList.Count > 0 && Dranonor.Selector.Instance.SelectedList[0] == this.target && this.curMenu != null) {
                switch (target.tag) {
                    case "Wall":
                    case "Floor":
                    case "Ceiling":
                    case "HungCeiling":
                    case "Roof":
                    case "FloorPlan":
                        this.worldPos = this.curMenu.GetWorldPos();
                        break;
                }
            }
        }

        /// <summary>
        /// Full reset: hides the handles and the menu, forgets the target and menu, and sets show
        /// back to true for the next selection.
        /// </summary>
        private void CloseMenu() {
            if (this.curMenu != null) {
                this.ResetHandleState();
                this.HideCurMenu();
            }
            this.target = null;
            this.curMenu = null;
            this.show = true;
        }

        private Vector2 GetShowPos() {
            if (Dranonor.Selector.Instance.SelectedList.Count > 0) {
                Vector3 pos_vp = Camera.main.WorldToScreenPoint(this.worldPos);
                this.showPos.x = pos_vp.x;
                this.showPos.y = pos_vp.y;
            }
            // The right limit is the catalog panel's left edge when that panel exists and is open;
            // otherwise it is the screen width.
            float rightPosition = CatalogPanel.Instance != null ? (CatalogPanel.Instance.Closed ? Screen.width : CatalogPanel.Instance.PanelRect.x) : Screen.width;
            if(this.showPos.x > rightPosition) {
                // Example: on a screen 1920 wide with the catalog open at x 1500, an anchor
                // projected to x 1600 is moved to 100000, off screen.
                this.showPos.x = 100000;//这样做是为了防止按钮出现在列表的视野中
            }

            return this.showPos;
        }

        private void GetTargetCalback() {//初次选中的物体获取按钮对象

            if (Dranonor.Selector.Instance.drawRectangle) {
                return;//绘制面积中不显示!!
            }

            // No selection closes the menu, several selected objects pick a multi menu, and one
            // selected object picks that object's menu.
            if (Dranonor.Selector.Instance.SelectedList.Count == 0) {
                this.CloseMenu();
            } else if (Dranonor.Selector.Instance.SelectedList.Count > 1) {//多选的函数
                // Outside editing or deploying, a multi-selection leaves the current menu as it
                // is.
                if (!Dranonor.BaseApp.Instance.IsEditing && (Dranonor.DeployManager.Instance == null || !Dranonor.DeployManager.Instance.IsDeploying)) {
                    return;
                }
                // The first selected object's class picks the tag: placements, placement groups,
                // facades and video probes give MuiltItem, doors or windows give MuiltDoor, and
                // anything else gives MuiltWall.
                var muiltType = "MuiltWall";
                var muilt = Dranonor.Selector.Instance.SelectedList[0];
                if(muilt.ClsID == ObjectFactory.CLSID_PLACEMENT || muilt.ClsID == ObjectFactory.CLSID_PLACEMENTGROUP || muilt.ClsID == ObjectFactory.CLSID_FACADE || muilt.ClsID == ObjectFactory.CLSID_VIDEOPROBE) {
                    muiltType = "MuiltItem";
                }
                else if(muilt.ClsID == ObjectFactory.CLSID_DOORORWINDOW) {
                    muiltType = "MuiltDoor";
                }

                BaseMenu targetMenu = this.GetCurrentMenu(muiltType);
                // A different menu resets the handles and hides the old one; the same menu is
                // simply shown again.
                if (this.curMenu != targetMenu) {
                    this.ResetHandleState();
                    this.HideCurMenu();
                    this.target = null;
                    this.curMenu = targetMenu;
                }
                ShowCurMenu(true);
                this.show = true;
                this.worldPos = this.curMenu.GetWorldPos();
                // Only item multi-selections get a transform handle, with no object attached and
                // centered on the anchor.
                if (muiltType == "MuiltItem" && SimpleHandle.Instance != null) {
                    SimpleHandle.Instance.Show(true, null, this.worldPos);
                }
            } else {
                Dranonor.BaseObject target = Dranonor.Selector.Instance.SelectedList[0];
                // A newly selected object replaces the menu. Reselecting the same object only
                // refreshes its anchor, and only when the mouse is not over the GUI.
                if (this.target != target) {
                    this.ResetHandleState();
                    this.HideCurMenu();
                    this.target = target;
                    this.curMenu = this.GetCurrentMenuByTarget();
                    // With no matching menu, or when not editing or deploying, the target stays
                    // set but no menu shows.
                    if (this.curMenu == null) {
                        return;
                    }
                    ShowCurMenu(true);
                    this.show = true;
                    // These object types also get the transform handle, placed at the anchor.
                    switch (this.target.tag) {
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
                            if (SimpleHandle.Instance != null) {
                                SimpleHandle.Instance.Show(true, this.target.gameObject, this.worldPos);
                            }
                            break;
                        default:
                            break;
                    }
                } else {
                    if (!Dranonor.GUIManager.Instance.IsMouseOverAny()) {
                        UpdateWorldPos();
                    }
                }
            }
        }

        private BaseMenu GetCurrentMenuByTarget() {
            BaseMenu menu = null;
            // Returns null outside editing and deploying, so single selections then show no menu.
            if (!Dranonor.BaseApp.Instance.IsEditing && (Dranonor.DeployManager.Instance == null || !Dranonor.DeployManager.Instance.IsDeploying)) {
                return menu;
            }
            Dranonor.BaseObject bo = this.target.GetComponent<Dranonor.BaseObject>();
            menu = this.GetCurrentMenu(bo);
            return menu;
        }

        private BaseMenu GetCurrentMenu(string tag) {
            if (string.IsNullOrEmpty(tag)) {
                return null;
            }

            // The first menu whose CheckType accepts the tag wins, so child order decides
            // overlaps; the object overload below works the same way.
            for (int i = 0; i < this.subMenus.Count; i++) {
                if (this.subMenus[i] != null && this.subMenus[i].CheckType(tag)) {
                    return this.subMenus[i];
                }
            }

            return null;
        }

        private BaseMenu GetCurrentMenu(Dranonor.BaseObject bo) {
            if (bo == null) {
                return null;
            }

            for (int i = 0; i < this.subMenus.Count; i++) {
                if (this.subMenus[i] != null && this.subMenus[i].CheckType(bo)) {
                    return this.subMenus[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Switches directly to the menu for the given tag, without the editing or deploying gate
        /// of the selection path. obj must be non-null whenever a menu is found, because its tag is
        /// read below.
        /// </summary>
        public void SetCurrentMenu(string tag, Dranonor.BaseObject obj) {
            this.ResetHandleState();
            this.HideCurMenu();
            this.target = obj;
            this.curMenu = this.GetCurrentMenu(tag);
            if (this.curMenu == null) {
                return;
            }
            ShowCurMenu(true);
            this.show = true;
            this.worldPos = this.curMenu.GetWorldPos();
            // This handle tag list leaves out PosPoint, Text3D and ArrowDataLine, which the
            // selection path includes.
            switch (this.target.tag) {
                case "Placement":
                case "PlacementGroup":
                case "Facade":
                case "Loft":
                case "LoftPoint":
                case "CurveLine":
                case "CurveLinePoint":
                case "ArrowLine":
                    if (SimpleHandle.Instance != null) {
                        SimpleHandle.Instance.Show(true, this.target.gameObject, this.worldPos);
                    }
                    break;
                default:
                    break;
            }
        }

        //检测鼠标是否在菜单上
        private bool CheckMouseOverUI() {
            // False when no menu is assigned; otherwise the menu's own IsMouseOver decides.
            if (this.curMenu == null) {
                return false;
            }

            return this.curMenu.IsMouseOver();
        }
    }
}
