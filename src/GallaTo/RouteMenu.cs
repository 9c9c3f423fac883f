using UnityEngine;
using UnityEngine.UI;
using Dranonor;

namespace GallaTo
{
    /// <summary>
    /// Editor menu for lofts (routes). Its parameter panel edits the user ID and the hidden and
    /// pickable display settings. A leak-detection cable hands over to LeakWaterLineMenu once one
    /// of its segments is selected.
    /// </summary>
    public class RouteMenu : BaseMenu
    {
        public GameObject panelParam_cn;
        public GameObject panelParam_en;
        public GameObject panelParam;
        public Toggle toggleParam;

        protected Loft loft;
        protected LeakWaterLine waterLine;

        InputField txtUserID;
        protected Toggle tglViewShown;
        protected Toggle tglViewPick;

        protected override void Init()
        {
            base.Init();
            this.menuTag = "Loft";

            if (Language.language == "cn")
            {
                this.panelParam = this.panelParam_cn;
            }
            else
            {
                this.panelParam = this.panelParam_en;
            }

            this.txtUserID = this.panelParam.transform.Find("txt_userID/input").GetComponent<InputField>();
            // The uniqueness check runs once per finished edit, not per keystroke.
            this.txtUserID.onEndEdit.AddListener(this.OnChangeUserID);

            this.tglViewPick = this.panelParam.transform.Find("tgl_viewPickup").GetComponent<Toggle>();
            this.tglViewShown = this.panelParam.transform.Find("tgl_viewVisible").GetComponent<Toggle>();
            this.tglViewShown.onValueChanged.AddListener(this.OnViewVisible);
            this.tglViewPick.onValueChanged.AddListener(this.OnViewSelect);
        }

        void Start()
        {
            this.panelParam.SetActive(false);
        }

        /// <summary>
        /// Route points have a menu of their own, even when their tag matches.
        /// </summary>
        public override bool CheckType(BaseObject bo)
        {
            if (bo.ClsID == eCLS.IDC_ROUTE_POINT)
                return false;
            return this.menuTag == bo.TagString;
        }

        public override bool Show(bool show, BaseObject obj)
        {
            // Closed before the loft is replaced, so the close path still works on the old one.
            CloseParamPanel();

            base.Show(show, obj);

            if (show)
            {
                this.loft = obj as Loft;
                this.waterLine = obj as LeakWaterLine;
            }
            else
            {
                this.loft = null;
                this.waterLine = null;
            }
            return show;
        }

        public override Vector3 GetWorldPos()
        {
            return Selector.Instance.CalculateSelectedBoundsCenter();
        }

        protected void CloseParamPanel()
        {
            if (this.panelParam.activeSelf)
            {
                this.toggleParam.isOn = false;
            }
        }

        /// <summary>
        /// Called when the parameter panel closes. The route's own fields apply at once, so there
        /// is nothing left to record here; pipe menus record their radius.
        /// </summary>
        protected virtual void AcceptModify()
        {
        }

        public virtual void OnParam(Toggle toggle)
        {
            if (toggle.isOn)
            {
                // The hidden toggle shows the hidden flag, so on means hidden.
                this.tglViewPick.isOn = SceneLoader.Instance.GetDisplaySetting().GetPickable(this.loft.ID);
                this.tglViewShown.isOn = SceneLoader.Instance.GetDisplaySetting().GetHidden(this.loft.ID);
                this.txtUserID.text = string.IsNullOrEmpty(this.loft.UserID) ? string.Empty : this.loft.UserID;

                RectTransform rt = this.panelParam.transform as RectTransform;
                rt.anchoredPosition = GetDialogPos(rt);
                this.panelParam.SetActive(true);

                if (SimpleHandle.Instance)
                    SimpleHandle.Instance.Enabled(false);
            }
            else
            {
                AcceptModify();
                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(this.panelParam));
                if (SimpleHandle.Instance)
                    SimpleHandle.Instance.Enabled(true);
            }
        }

        /// <summary>
        /// A blank ID clears the user ID. Any other ID must be unique: if another object holds it,
        /// the field returns to the loft's ID, a notice shows and the holder flashes.
        /// </summary>
        void OnChangeUserID(string input)
        {
            string id = input.Trim();
            if (string.IsNullOrEmpty(id))
            {
                if (this.loft.UserID != id)
                {
                    CommandManager.Instance.Execute(new CmdChangeUserID(this.loft, string.Empty));
                }
                return;
            }

            BaseObject holder = UserObjectManager.Instance.FindObject(id);
            if (holder == null)
            {
                if (this.loft.UserID != id)
                {
                    CommandManager.Instance.Execute(new CmdChangeUserID(this.loft, id));
                }
            }
            else if (holder != this.loft)
            {
                this.txtUserID.text = string.IsNullOrEmpty(this.loft.UserID) ? string.Empty : this.loft.UserID;
                if (InfoPushPanel.Instance != null)
                {
                    InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + id, 3f);
                }
                ColorFlash flash = holder.gameObject.AddComponent<ColorFlash>();
                flash.id = holder.ID;
            }
        }

        public void OnViewSelect(bool togle)
        {
            SceneLoader.Instance.GetDisplaySetting().SetPickable(this.loft.ID, togle);
        }

        public void OnViewVisible(bool togle)
        {
            SceneLoader.Instance.GetDisplaySetting().SetHidden(this.loft.ID, togle);
        }

        void Update()
        {
            if (this.waterLine == null)
                return;

            // A selected segment hands the cable over to its own menu.
            if (this.waterLine.SegmentSelectedIndex != -1)
            {
                MiniMenu.Instance.SetCurrentMenu("LeakWaterLineMenu", this.waterLine);
            }
        }
    }
}
