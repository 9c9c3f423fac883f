/*
 * Context menu for a water line that edits the alarm length of one selected segment through a
 * parameter panel. Show and OnParam load the line's selected segment index and its length into a
 * text field. Update watches the selected segment and, when it changes, applies any edit for the
 * previous segment before loading the new one. An edit becomes an undoable
 * CmdChangeLeakWaterLineAlarmLength command only when the typed value differs from the stored one.
 * The panel also carries pickable and hidden toggles that write per-object flags into the scene's
 * display settings.
 */
using UnityEngine;
using UnityEngine.UI;
using Dranonor;

namespace GallaTo {
    public class LeakWaterLineMenu : BaseMenu {
        public GameObject panelParam_cn;
        public GameObject panelParam_en;
        public GameObject panelParam;
        public Toggle toggleParam;
        /// <summary>
        /// Segment whose length the field shows. -1 means no line is shown, which disables the
        /// segment tracking in Update and the segment anchor in GetWorldPos.
        /// </summary>
        int oldSeg = -1;
        LeakWaterLine waterLine;
        float oldLen;
        InputField txtLen;

        protected Toggle tglViewHidden;
        protected Toggle tglViewPick;

        public LeakWaterLineMenu() : base() { }

        protected override void Init() {
            base.Init();
            this.menuTag = "LeakWaterLineMenu";

            //Param
            if (Language.language == "cn") {
                this.panelParam = this.panelParam_cn;
            } else {
                this.panelParam = this.panelParam_en;
            }

            // The same child paths are used for either language panel, so both must contain them.
            this.txtLen = this.panelParam.transform.Find("txt_warmlen/input").GetComponent<InputField>(); 
            this.txtLen.onValueChange.AddListener(OnChangeLen);

            this.tglViewPick = this.panelParam.transform.FindChild("tgl_viewPickup").GetComponent<Toggle>();
            this.tglViewHidden = this.panelParam.transform.FindChild("tgl_viewVisible").GetComponent<Toggle>();
            this.tglViewHidden.onValueChanged.AddListener(this.OnViewHidden);
            this.tglViewPick.onValueChanged.AddListener(this.OnViewSelect);
        }

        void Start() {
            this.panelParam.SetActive(false);
        }

        void Update() {
            if (oldSeg != -1 && oldSeg != waterLine.SegmentSelectedIndex) {
                // AcceptModify runs before oldSeg moves, so a pending edit lands on the segment it
                // was typed for rather than on the newly selected one.
                AcceptModify();
                oldSeg = waterLine.SegmentSelectedIndex;
                oldLen = waterLine.GetAlarmLengthBySegIndex(oldSeg);
                txtLen.text = oldLen.ToString("F2");
                // The menu anchor follows the new segment's center through GetWorldPos.
                MiniMenu.Instance.UpdateWorldPos();
            }
        }

        public override Vector3 GetWorldPos() {
            if (oldSeg != -1) {
                return waterLine.GetSegCenter(oldSeg);
            } else {
                return base.GetWorldPos();
            }
        }

        public override bool Show(bool show, BaseObject obj) {
            base.Show(show, obj);
            // Any open panel is closed first, on show and on hide alike.
            CloseParamPanel();
            if (show) {
                this.waterLine = obj as LeakWaterLine;
            } else {
                this.waterLine = null;
                this.oldSeg = -1;
            }

            // Returns true only for a LeakWaterLine; other objects leave the menu reporting false.
            if (this.waterLine != null) {
                this.oldSeg = this.waterLine.SegmentSelectedIndex;
                this.oldLen = this.waterLine.GetAlarmLengthBySegIndex(this.oldSeg);
                this.txtLen.text = this.oldLen.ToString("F2");
                return true;
            }

            return false;
        }

        private void CloseParamPanel() {
            if (this.panelParam.activeSelf) {
                // Switches the toggle off rather than the panel itself; the panel follows whatever
                // handles that toggle.
                this.toggleParam.isOn = false;
            }
        }

        private void AcceptModify() {
            if (this.waterLine == null) {
                return;
            }

            float fval;
            // Text that does not parse as a float is dropped without a command.
            if (!float.TryParse(this.txtLen.text, out fval)) {
                return;
            }

            // Compares with the stored length as the field shows it (two decimals), so an unedited
            // field changes nothing. Any difference issues an undoable change command.
            if (NeedUpdate(fval, float.Parse(waterLine.GetAlarmLengthBySegIndex(oldSeg).ToString("F2")))) {
                // Example: a stored 2.456 shows as 2.46. Typing 2.5 issues the command with 2.5
                // for oldSeg, while leaving 2.46 issues none.
                CommandManager.Instance.Execute(new CmdChangeLeakWaterLineAlarmLength(this.waterLine, oldSeg, fval));
            }
        }

        private bool NeedUpdate(float v1, float v2) {
            if (v1 != v2) {
                return true;
            } else {
                return false;
            }

        }

        public void OnParam(Toggle toggle) {
            if (toggle.isOn) {
                oldSeg = waterLine.SegmentSelectedIndex;
                oldLen = waterLine.GetAlarmLengthBySegIndex(oldSeg);
                this.txtLen.text = oldLen.ToString("F2");

                // Assigning isOn fires the toggles' listeners when the value changes, which writes
                // the same flag back through OnViewSelect and OnViewHidden.
                this.tglViewPick.isOn = SceneLoader.Instance.GetDisplaySetting().GetPickable(waterLine.ID);
                this.tglViewHidden.isOn = SceneLoader.Instance.GetDisplaySetting().GetHidden(waterLine.ID);

                MiniMenu.Instance.WorldPos = waterLine.GetSegCenter(oldSeg);
                RectTransform rt = panelParam.transform as RectTransform;
                rt.anchoredPosition = GetDialogPos(rt);
                this.panelParam.SetActive(true);
                // The transform handle is disabled while the panel is open and enabled again when
                // it closes.
                if (SimpleHandle.Instance) {
                    SimpleHandle.Instance.Enabled(false);
                }
            } else {
                AcceptModify();
                // The panel is deactivated at end of frame through MiniMenu's coroutine, after the
                // edit has been applied.
                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(this.panelParam));
                if (SimpleHandle.Instance) {
                    SimpleHandle.Instance.Enabled(true);
                }
            }
        }

        public void OnAdd() {
            CloseParamPanel();
            if (this.waterLine != null) {
                Debug.Log("TODO...");
            }
        }

        private void OnChangeLen(string input) {
            if (string.IsNullOrEmpty(input)) {
                return;
            }
            
            float fval;
            if (float.TryParse(input, out fval)) {
            }
        }

        /// <summary>
        /// Stores the pickable flag under the line's ID. A line must be shown, since waterLine is
        /// dereferenced.
        /// </summary>
        public void OnViewSelect(bool togle) {
            SceneLoader.Instance.GetDisplaySetting().SetPickable(this.waterLine.ID, togle);
        }

        /// <summary>
        /// 设置不可见
        /// </summary>
        public void OnViewHidden(bool togle) {
            SceneLoader.Instance.GetDisplaySetting().SetHidden(this.waterLine.ID, togle);
        }
    }
}
