/*
 * Provides the context menu for Loft objects other than route points. Show remembers the selected
 * loft and, when it is a LeakWaterLine, keeps it as that too. Opening the parameter panel loads
 * the loft's pickable and hidden display settings and its user ID. The two toggles write straight
 * back to the scene's display settings, while the user ID is applied through commands on end of
 * edit after a uniqueness check. While a leak water line is shown, Update hands the menu over to
 * LeakWaterLineMenu once one of its segments is selected.
 */
using Dranonor;
using UnityEngine;
using System;
using UnityEngine.UI;
using Beebyte.Obfuscator;

namespace QuameLor
{
    /// <summary>
    /// Loft相关处理
    /// </summary>
    
    [Skip]
	public class RouteMenu:BaseMenu
    {
        /// <summary>
        /// Set by Show when the shown object is a Loft and cleared on hide; the toggle and user ID
        /// handlers dereference it, so they expect Show(true) with a Loft first.
        /// </summary>
        protected Loft loft;

        /// <summary>
        /// Non-null only while the shown loft is also a LeakWaterLine; Show resets it on every
        /// call.
        /// </summary>
        protected LeakWaterLine waterLine;

        public GameObject panelParam_cn;
        public GameObject panelParam_en;
        public GameObject panelParam;
        public Toggle toggleParam;

        private InputField txtUserID;

        protected Toggle tglViewShown;

        protected Toggle tglViewPick;

        // Use this for initialization
		protected override void Init()
        {
			base.Init();
			menuTag = "Loft";
			

			if (Language.language == "cn") {
				panelParam = panelParam_cn;
			}
			else {
				panelParam = panelParam_en;
			}

            txtUserID = panelParam.transform.Find("txt_userID/input").GetComponent<InputField>();

            txtUserID.onEndEdit.AddListener(OnChangeUserID);

            tglViewPick = panelParam.transform.FindChild("tgl_viewPickup").GetComponent<Toggle>();
            tglViewShown = panelParam.transform.FindChild("tgl_viewVisible").GetComponent<Toggle>();
            // Both display toggles write their setting on every value change, not when the panel
            // closes.
            tglViewShown.onValueChanged.AddListener(OnViewVisible);
            tglViewPick.onValueChanged.AddListener(OnViewSelect);
		}

		// Use this for initialization
		void Start()
        {
			panelParam.SetActive (false);
		}

        public override Boolean CheckType(BaseObject bo)
        {
            // Objects with class ID IDC_ROUTE_POINT are rejected even when their tag matches this
            // menu's Loft tag.
            if (bo.ClsID == eCLS.IDC_ROUTE_POINT) return false;
            return menuTag == bo.TagString;
        }

        public override Boolean Show(Boolean show, BaseObject obj)
        {
            CloseParamPanel();

            base.Show(show,obj);
			
			this.show = show;
			waterLine = null;
			
			if (show)
            {
				if (obj is Loft)
                {
                    // Reads the Loft component from the object's GameObject instead of using the
                    // cast obj itself.
                    loft = obj.GetComponent<Loft>();

                    if (obj is LeakWaterLine)
                    {
                        waterLine = obj as LeakWaterLine;
                    }
                }
            }
            else
            {
				loft = null;
			}
			
			return show;
		}

		public override Vector3 GetWorldPos ()
        {
            if (loft != null)
            {
                return Selector.Instance.CalculateSelectedBoundsCenter();
            }
            return Selector.Instance.CalculateSelectedBoundsCenter();
		}

		protected void CloseParamPanel()
        {
			if (panelParam.activeSelf)
            {
				toggleParam.isOn = false;
			}
		}

		protected virtual void AcceptModify()
        {
			if (waterLine == null)
				return ;
		}

		private Boolean NeedUpdate (float v1, float v2)
        {
			if (v1 != v2)
            {
				return true;
			}
			return false;
		}

        public virtual void OnParam(Toggle toggle)
        {
            if (toggle.isOn)
            {
                // tglViewShown is loaded from GetHidden and written back through SetHidden, so its
                // checked state is the stored hidden flag for this loft ID.
                tglViewPick.isOn = SceneLoader.Instance.GetDisplaySetting().GetPickable(loft.ID);
                tglViewShown.isOn = SceneLoader.Instance.GetDisplaySetting().GetHidden(loft.ID);
                txtUserID.text = string.IsNullOrEmpty(loft.UserID) ? string.Empty : loft.UserID; 

                RectTransform panelParamRect = panelParam.transform as RectTransform;

                panelParamRect.anchoredPosition = GetDialogPos(panelParamRect);
                panelParam.SetActive(true);

                // SimpleHandle is disabled while the panel is open and re-enabled when it closes;
                // the Instance check skips this when no handle exists.
                if (SimpleHandle.Instance) SimpleHandle.Instance.Enabled(false);
            }
            else
            {
                AcceptModify();
                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(panelParam));
                if (SimpleHandle.Instance) SimpleHandle.Instance.Enabled(true);
            }
        }

		public void OnAdd ()
        {
			CloseParamPanel ();
			
			if (loft != null) {
				Debug.Log ("TODO...");
			}
		}

		public void OnDelete ()
        {
		
		}

        private void OnChangeUserID(string input)
        {
            // The ID is trimmed first, so " A1 " is handled as "A1". An empty result clears the
            // user ID through a command, issued only when the loft's UserID is not already the
            // empty string.
            string id = input.Trim();
            if (string.IsNullOrEmpty(id))
            {
                if (loft.UserID != id)
                {
                    CommandManager.Instance.Execute(new CmdChangeUserID(loft, string.Empty));
                }
                return;
            }

            // A lookup miss means no object holds the ID, and it is applied through
            // CmdChangeUserID when it differs; if the ID already belongs to this same loft,
            // nothing happens.
            BaseObject p = UserObjectManager.Instance.FindObject(id);
            if (p == null)
            {
                if (loft.UserID != id)
                { 
                    CommandManager.Instance.Execute(new CmdChangeUserID(loft, id));
                }
            }
            else if (p != loft)
            {
                // Another object owns the ID: the field reverts to the loft's current ID, a
                // message is shown (or logged when there is no InfoPushPanel), and a ColorFlash
                // carrying the owner's ID is added to the owning object.
                txtUserID.text = string.IsNullOrEmpty(loft.UserID) ? string.Empty : loft.UserID;

                if (InfoPushPanel.Instance != null)
                {
                    InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + id, 3);
                }
                else
                {
                    Debug.Log("存在同名的UserID : " + id);
                }

                ColorFlash flash = p.gameObject.AddComponent<ColorFlash>();
                flash.id = p.ID;
            }
        }

         /// <summary>
        /// 是否可拾取
        /// </summary>
        /// <param name="togle"></param>
        public void OnViewSelect(Boolean togle)
        {
            SceneLoader.Instance.GetDisplaySetting().SetPickable(this.loft.ID, togle);
        }

        /// <summary>
        /// 是否显示
        /// </summary>
        /// <param name="togle"></param>
        public void OnViewVisible(Boolean togle)
        {
            SceneLoader.Instance.GetDisplaySetting().SetHidden(this.loft.ID, togle);
        }

        void Update()
        {
            if (waterLine == null) return;

            // An index of -1 counts as no segment selected; any other value switches the current
            // menu to LeakWaterLineMenu with the same water line.
            if (waterLine.SegmentSelectedIndex != -1)
            {
                MiniMenu.Instance.SetCurrentMenu("LeakWaterLineMenu", waterLine);
            }
        }
    }
}
