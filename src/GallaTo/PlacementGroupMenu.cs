/*
 * Drives the context menu for a placement group with three panels: parameters, properties and
 * upload. Opening any of them switches the other two off through their toggles. Show caches the
 * group from the selected object. Panel edits write straight to the group or to the scene display
 * settings, except the user ID, which goes through a command after a uniqueness check. Buttons run
 * ungroup, edit, batch, copy, mirror, delete and bundle-upload actions.
 */
using UnityEngine;
using System;
using Dranonor;
using System.Collections.Generic;

using UnityEngine.UI;
using Jurassic;

namespace GallaTo
{
    public class PlacementGroupMenu : BaseMenu
    {
        /// <summary>
        /// Set by Show when it displays and cleared when it hides or after OnDelete.
        /// </summary>
        private PlacementGroup group;

        public GameObject panelParam_cn, panelParam_en;
        public GameObject panelProperty_cn, panelProperty_en;
        public GameObject panelUpload_cn, panelUpload_en;
        /// <summary>
        /// Init chooses the cn or en variant of each panel by whether Language.language equals
        /// "cn".
        /// </summary>
        protected GameObject panelParam, panelProperty, panelUpload;
        public Toggle toggleParam, toggleProperty, toggleUpload;

        protected InputField txtName, txtUserID, txtDesc;
        protected Toggle tglViewHidden, tglViewPick;
        /// <summary>
        /// oldDesc and oldUserID are recorded each time the parameter panel opens.
        /// </summary>
        string oldDesc;
        string oldUserID;
        string oldName;

        /// <summary>
        /// These keep the hide and pick toggle states from when the parameter panel opened.
        /// </summary>
        bool oldViewShown;
        bool oldViewPick;

        /// <summary>
        /// One instance is created per property row under propertyItemTrans.
        /// </summary>
        public GameObject propertyButtonPrefab;
        private Transform propertyItemTrans;

        protected InputField txtModelName;
        protected Button btnUpload;

        public PlacementGroupMenu()
        {
        }

        /// <summary>
        /// Resolves the language panels and then looks up every control by child path. The hide
        /// toggle comes from "tgl_viewVisible".
        /// </summary>
        protected override void Init()
        {
            base.Init();
            this.menuTag = typeof(PlacementGroup).Name;

            if (Language.language == "cn")
            {
                this.panelParam = this.panelParam_cn;
                this.panelProperty = this.panelProperty_cn;
                this.panelUpload = this.panelUpload_cn;
            }
            else
            {
                this.panelParam = this.panelParam_en;
                this.panelProperty = this.panelProperty_en;
                this.panelUpload = this.panelUpload_en;
            }

            this.propertyItemTrans = this.panelProperty.transform.FindChild("items");
            this.txtName = panelParam.transform.FindChild("txt_name/input").GetComponent<InputField>();
            this.txtUserID = panelParam.transform.FindChild("txt_userID/input").GetComponent<InputField>();
            this.txtDesc = this.panelParam.transform.FindChild("txt_descrip/input").GetComponent<InputField>();
            this.tglViewHidden = this.panelParam.transform.FindChild("tgl_viewVisible").GetComponent<Toggle>();
            this.tglViewPick = this.panelParam.transform.FindChild("tgl_viewPickup").GetComponent<Toggle>();

            this.txtModelName = this.panelUpload.transform.FindChild("txt_modelName/input").GetComponent<InputField>();
            this.btnUpload = this.panelUpload.transform.FindChild("btn_upload").GetComponent<Button>();

            // Text fields report on onEndEdit, so a value is applied once editing ends, not on
            // each keystroke.
            this.txtUserID.onEndEdit.AddListener(OnUserIDChange);
            this.txtName.onEndEdit.AddListener(OnNameChange);
            this.txtDesc.onEndEdit.AddListener(OnParamDescriptionChange);
            this.tglViewHidden.onValueChanged.AddListener(OnViewHidden);
            this.tglViewPick.onValueChanged.AddListener(OnViewSelect);
            this.btnUpload.onClick.AddListener(OnClickUpload);
        }

        /// <summary>
        /// All three panels are closed before the group reference changes. The branch tests the
        /// inherited show field, not the argument.
        /// </summary>
        public override bool Show(bool show, BaseObject obj)
        {
            base.Show(show, obj);
            CloseParamPanel();
            ClosePropertyPanel();
            CloseUploadPanel();

            if (this.show)
            {
                group = obj as PlacementGroup;
                if (group == null)
                {
                    // A non-group object only logs an error here, and group stays null.
                    Debug.LogError("group == null");
                }
            }
            else
            {
                group = null;
            }
            return show;
        }

        private void Start()
        {
            this.panelParam.SetActive(false);
            this.panelProperty.SetActive(false);
        }

        /// <summary>
        /// Closes by switching the toggle off, which routes through the toggle's handler rather
        /// than deactivating the panel directly.
        /// </summary>
        protected void CloseParamPanel()
        {
            if (this.panelParam.activeSelf)
            {
                this.toggleParam.isOn = false;
            }
        }

        protected void ClosePropertyPanel()
        {
            if (this.panelProperty.activeSelf)
            {
                this.toggleProperty.isOn = false;
            }
        }

        protected void CloseUploadPanel()
        {
            if (this.panelUpload.activeSelf)
            {
                this.toggleUpload.isOn = false;
            }
        }

        protected virtual void AcceptModify()
        {
            if (group == null)
                return;
        }

        /// <summary>
        /// Switching on closes the other panels, places this one 25 units below the dialog position
        /// and fills the fields from the group. A null UserID or description is shown as empty.
        /// </summary>
        public void OnParam(Toggle toggle)
        {
            if (toggle.isOn)
            {
                ClosePropertyPanel();
                CloseUploadPanel();

                RectTransform rectRaw = this.panelParam.transform as RectTransform;
                rectRaw.anchoredPosition = GetDialogPos(rectRaw) + new Vector2(0f, -25f);
                this.panelParam.SetActive(true);

                this.txtName.text = group.name;
                this.txtUserID.text = string.IsNullOrEmpty(group.UserID) ? string.Empty : group.UserID;
                this.oldUserID = group.UserID;
                this.txtDesc.text = string.IsNullOrEmpty(group.description) ? string.Empty : group.description;
                this.oldDesc = group.description;

                // Setting Toggle.isOn fires onValueChanged when the value changes, so OnViewSelect
                // and OnViewHidden write the same value back to the display settings.
                this.tglViewPick.isOn = SceneLoader.Instance.GetDisplaySetting().GetPickable(group.ID);
                this.tglViewHidden.isOn = SceneLoader.Instance.GetDisplaySetting().GetHidden(group.ID);
                this.oldViewPick = this.tglViewPick.isOn;
                this.oldViewShown = this.tglViewHidden.isOn;

                // The handle is disabled while a panel is open and enabled again when it closes.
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
        /// Every time it opens, the property rows are rebuilt from the group's propertyDict.
        /// </summary>
        public void OnProperty(Toggle toggle)
        {
            if (toggle.isOn)
            {
                CloseParamPanel();
                CloseUploadPanel();

                RectTransform rectRaw = this.panelProperty.transform as RectTransform;
                rectRaw.anchoredPosition = GetDialogPos(rectRaw) + new Vector2(0f, -25f);
                this.panelProperty.SetActive(true);
                ResetPropertyButtons();

                if (SimpleHandle.Instance)
                    SimpleHandle.Instance.Enabled(false);
            }
            else
            {
                AcceptModify();
                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(this.panelProperty));

                if (SimpleHandle.Instance)
                    SimpleHandle.Instance.Enabled(true);
            }
        }

        public void OnUpload(Toggle toggle)
        {
            if (toggle.isOn)
            {
                CloseParamPanel();
                ClosePropertyPanel();

                RectTransform rectRaw = this.panelUpload.transform as RectTransform;
                rectRaw.anchoredPosition = GetDialogPos(rectRaw) + new Vector2(0f, -25f);
                this.panelUpload.SetActive(true);
                // The model name is cleared on every open, so OnClickUpload needs a fresh name
                // each time.
                this.txtModelName.text = string.Empty;

                if (SimpleHandle.Instance)
                    SimpleHandle.Instance.Enabled(false);
            }
            else
            {
                AcceptModify();
                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(this.panelUpload));

                if (SimpleHandle.Instance)
                    SimpleHandle.Instance.Enabled(true);
            }
        }

        public void OnUngroup()
        {
            CommandManager.Instance.Execute(new CmdUngroup(this.group));
        }

        /// <summary>
        /// Hands the current selection to CtrlHandle for direct editing, then hides SimpleHandle
        /// and the mini menu.
        /// </summary>
        public void OnEdit()
        {
            SelectState.Instance.showHandle = true;
            CtrlHandle.Instance.SetTargets(Selector.Instance.SelectedList);
            SimpleHandle.Instance.Hide();
            MiniMenu.Instance.Show(false);
        }

        public void OnBatch()
        {
            // Batch mode starts only for a single selection and receives that object's ID.
            if (Selector.Instance.IsSingleSelected())
            {
                BaseObject obj = Selector.Instance.SelectedList[0];
                StateManager.Instance.ChangeState(typeof(BatchObjectState).Name, obj.ID);
            }
        }

        /// <summary>
        /// The clone, optional deploy registration, selection change and move form one "Clone
        /// Selection" undo step.
        /// </summary>
        public void OnCopy()
        {
            CommandManager.Instance.Begin("Clone Selection");

            CmdCloneSelection command = new CmdCloneSelection();
            CommandManager.Instance.Execute(command);
            List<BaseObject> cloneResult = command.GetResultList();

            //DeployManager.Instance.IsDeploying -> true ,batch deploy the clone objects.
            if (DeployManager.Instance && DeployManager.Instance.IsDeploying)
            {
                for (var i = 0; i < cloneResult.Count; i++)
                {
                    DeployManager.Instance.OnCreateObject(cloneResult [i]);
                }
                EventManager.Instance.FireEvent(null, Dranonor.EventType.DeployObjects, new EventParamsDeployObjects(cloneResult));
            }
            CommandManager.Instance.Execute(new CmdChangeSelection(Selector.Instance.SelectedList, cloneResult));
            // The bounds are computed after the selection command. Bounds sized 4×2×6 give an
            // offset of (2, 0, 3), and holding LeftShift leaves the copies in place.
            Bounds boundsTmp = Selector.Instance._CalculateSelectedBounds();
            Vector3 ptOffset = Vector3.zero;
            ptOffset.x = boundsTmp.size.x * 0.5f;
            ptOffset.z = boundsTmp.size.z * 0.5f;

            if (Input.GetKey(KeyCode.LeftShift))
            {
                ptOffset = Vector3.zero;
            }
            //2016.5.9 调整复制的物体所在位置
            CommandManager.Instance.Execute(new CmdMoveObjects(cloneResult, ptOffset));
            CommandManager.Instance.Commit();
        }

        public void OnMirror()
        {
            CommandManager.Instance.Execute(new CmdMirrorSelection());
        }

        public void OnDelete()
        {
            CommandManager.Instance.Execute(new CmdDestroySelection());
            // The reference is dropped once the destroy command runs.
            this.group = null;
        }

        public void OnNameChange(string input)
        {
            if (input != group.name)
            {
                // The name is assigned directly, with no command.
                group.name = input;
            }
        }

        /// <summary>
        /// Input is trimmed first, so "  A1 " becomes "A1". Empty text clears the ID. An ID free of
        /// owners is applied through a command, and one the group already holds changes nothing.
        /// </summary>
        public void OnUserIDChange(string newID)
        {
            //process white space
            string info = newID.Trim();
            if (string.IsNullOrEmpty(info))
            {
                if (this.group.UserID != info)
                    CommandManager.Instance.Execute(new CmdChangeUserID(this.group, string.Empty));
            }
            else
            {
                BaseObject bo = UserObjectManager.Instance.FindObject(info);
                if (bo == null)
                {
                    if (this.group.UserID != info)
                        CommandManager.Instance.Execute(new CmdChangeUserID(this.group, info));
                }
                else if (bo != this.group)
                {
                    this.txtUserID.text = string.IsNullOrEmpty(this.group.UserID) ? string.Empty : this.group.UserID;
                    InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + info, 3f);
                    ColorFlash colorFlash = bo.gameObject.AddComponent<ColorFlash>();
                    colorFlash.id = bo.ID;
                }
            }
        }

        public void OnParamDescriptionChange(string input)
        {
            this.group.description = input;
        }

        /// <summary>
        /// Each toggle change is written to the display settings at once, keyed by group ID.
        /// </summary>
        public void OnViewSelect(bool togle)
        {
            SceneLoader.Instance.GetDisplaySetting().SetPickable(group.ID, togle);
        }

        public void OnViewHidden(bool togle)
        {
            SceneLoader.Instance.GetDisplaySetting().SetHidden(group.ID, togle);
        }

        public void OnClickAddPorpertyButton()
        {
            // Adds a row with localized placeholder key and value texts bound to this group.
            this.AddPropertyButton(Language.get("属性"), Language.get("属性值"), this.group);
        }

        /// <summary>
        /// Removes only the first selected row. When RemoveProperty reports true, the rows are
        /// rebuilt from the dictionary. Without a selected row it only logs a message.
        /// </summary>
        public void OnClickSubPorpertyButton()
        {
            bool isSelect = false;
            for (int i = 0; i < propertyItemTrans.childCount; i++)
            {
                var propertyButton = propertyItemTrans.GetChild(i).GetComponent<PropertyButton>();
                if (propertyButton != null)
                {
                    if (propertyButton.isSelected)
                    {
                        bool bReset = false;
                        if (propertyButton.RemoveProperty())
                        {
                            bReset = true;
                        }
                        GameObject.Destroy(propertyButton.gameObject);
                        isSelect = true;
                        if (bReset)
                        {
                            ResetPropertyButtons();
                        }
                        break;
                    }
                }
            }

            if (!isSelect)
            {
                Debug.Log("请先选择需要移除的属性!");
            }
        }

        /// <summary>
        /// Parents the new row under the items container, then calls ResetIndex before SetKeyValue
        /// binds the key, the value and the group.
        /// </summary>
        private void AddPropertyButton(string k, string v, PlacementGroup p)
        {
            var buttonPrefab = Instantiate<GameObject>(this.propertyButtonPrefab);
            buttonPrefab.transform.SetParent(this.propertyItemTrans);
            var propertyButton = buttonPrefab.GetComponent<PropertyButton>();
            if (propertyButton == null)
            {
                propertyButton = buttonPrefab.AddComponent<PropertyButton>();
            }
            propertyButton.ResetIndex();
            propertyButton.SetKeyValue(k, v, p);
        }

        /// <summary>
        /// Destroy takes effect only at the end of the frame, so DetachChildren empties the
        /// container at once and the new rows are not mixed with the old ones.
        /// </summary>
        private void ResetPropertyButtons()
        {
            for (int i = 0; i < propertyItemTrans.GetChildCount(); i++)
            {
                GameObject.Destroy(propertyItemTrans.GetChild(i).gameObject);
            }
            propertyItemTrans.DetachChildren();

            foreach (var iter in this.group.propertyDict)
            {
                AddPropertyButton(iter.Key, iter.Value, this.group);
            }
        }

        /// <summary>
        /// An empty model name shows a 2-second message. Otherwise the group is converted to a
        /// bundle under that name with an empty second argument, and the panel closes.
        /// </summary>
        public void OnClickUpload()
        {
            string bundleName = this.txtModelName.text;
            if (string.IsNullOrEmpty(bundleName))
            {
                InfoPushPanel.Instance.ShowInfo(Language.get("模型名称不能为空！"), 2f);
            }
            else
            {
                CommandManager.Instance.Execute(new CmdConvertGroupToBundle(bundleName, string.Empty));
                CloseUploadPanel();
            }
        }
    }

}
