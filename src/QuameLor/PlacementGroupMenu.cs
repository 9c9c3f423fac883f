/*
 * Provides the popup menu for a placement group, with three mutually exclusive panels for
 * parameters, key/value properties and upload, plus actions for ungroup, edit, batch, copy, mirror
 * and delete. Show stores the group, and each panel handler closes the other two panels before
 * positioning and filling its own. The field listeners wired in Init write changes back to the
 * group, some through CommandManager commands and some directly. The copy action groups cloning,
 * reselection and an offset move into one command batch.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using Dranonor;
using LitJson;

namespace QuameLor
{
    public class PlacementGroupMenu : BaseMenu
    {
        /// <summary>
        /// Set from the object passed to Show and cleared on hide or delete; the field handlers all
        /// dereference it, so they expect the menu to be showing a group.
        /// </summary>
        PlacementGroup group;
        /// <summary>
        //群组参数
        /// </summary>

        #region 参数
        public GameObject panelParam_cn;
        public GameObject panelParam_en;
        public GameObject panelProperty_cn;
        public GameObject panelProperty_en;
        public GameObject panelUpload_cn;
        public GameObject panelUpload_en;
        protected GameObject panelParam;
        protected GameObject panelProperty;
        protected GameObject panelUpload;

        //Toggle组件
        public Toggle toggleParam;

        public Toggle toggleProperty;

        public Toggle toggleUpload;
        #endregion

        #region 群组参数那一堆东西

        protected InputField txtName;

        protected InputField txtUserID;

        protected InputField txtDesc;

        protected Toggle tglViewHidden;

        protected Toggle tglViewPick;
        #endregion

        #region
        //记录旧值
        string oldDesc;
        string oldUserID;
        string oldName;
        bool oldViewShown, oldViewPick;

        //属性

        public GameObject propertyButtonPrefab;//属性按钮显示
        Transform propertyItemTrans;//属性显示位置

        protected InputField txtModelName;

        protected InputField txtCheckCode;

        protected Button btnUpload;
        #endregion

        // Use this for initialization
        protected override void Init()
        {
            base.Init();

            menuTag = "PlacementGroup";
            // Each of the three panels is chosen by language, and every field lookup that follows
            // is made inside the chosen panel.
            if (Language.language == "cn")
            {
                panelParam = panelParam_cn;
                panelProperty = panelProperty_cn;
                panelUpload = panelUpload_cn;
            }
            else
            {
                panelParam = panelParam_en;
                panelProperty = panelProperty_en;
                panelUpload = panelUpload_en;
            }
            propertyItemTrans = panelProperty.transform.FindChild("items");

            txtName = panelParam.transform.FindChild("txt_name/input").GetComponent<InputField>();
            txtUserID = panelParam.transform.FindChild("txt_userID/input").GetComponent<InputField>();
            txtDesc = panelParam.transform.FindChild("txt_descrip/input").GetComponent<InputField>();
            tglViewHidden = panelParam.transform.FindChild("tgl_viewVisible").GetComponent<Toggle>();
            tglViewPick = panelParam.transform.FindChild("tgl_viewPickup").GetComponent<Toggle>();

            txtModelName = panelUpload.transform.FindChild("txt_modelName/input").GetComponent<InputField>();
            txtCheckCode = panelUpload.transform.FindChild("txt_checkCode/input").GetComponent<InputField>();
            btnUpload = panelUpload.transform.FindChild("btn_upload").GetComponent<Button>();

            // Text fields report on onEndEdit, once per finished edit; the toggles report on every
            // value change.
            txtUserID.onEndEdit.AddListener(OnUserIDChange);
            txtName.onEndEdit.AddListener(OnNameChange);
            txtDesc.onEndEdit.AddListener(OnParamDescriptionChange);
            tglViewHidden.onValueChanged.AddListener(OnViewHidden);
            tglViewPick.onValueChanged.AddListener(OnViewSelect);

            btnUpload.onClick.AddListener(OnClickUpload);
        }

        public override bool Show(bool show, BaseObject obj)
        {
            base.Show(show, obj);

            CloseParamPanel();
            ClosePropertyPanel();
            CloseUploadPanel();

            // Reads the field set by base.Show rather than the parameter; a non-group object logs
            // an error and leaves group null.
            if (this.show)
            {
                group = obj as PlacementGroup;

                if (group == null)
                {
                    Debug.LogError("group == null");
                }
            }
            else
            {
                group = null;
            }

            return show;
        }

        void Start()
        {
            panelParam.SetActive(false);
            panelProperty.SetActive(false);
        }

        /// <summary>
        /// Only the toggle is switched off, so its listeners do the closing; when the panel is
        /// already inactive nothing changes.
        /// </summary>
        protected void CloseParamPanel()
        {
            if (panelParam.activeSelf)
            {
                toggleParam.isOn = false;
            }
        }

        protected void ClosePropertyPanel()
        {
            if (panelProperty.activeSelf)
            {
                toggleProperty.isOn = false;
            }
        }

        protected void CloseUploadPanel()
        {
            if (panelUpload.activeSelf)
                toggleUpload.isOn = false;
        }

        /// <summary>
        /// Returns early when no group is set; otherwise compares the group's current description,
        /// user ID and name against the values recorded in OnParam.
        /// </summary>
        protected virtual void AcceptModify()
        {
            if (this.group == null)
            {
                return;
            }

            List<BaseCommand> list = new List<BaseCommand>();
            if (group.description != oldDesc)
            {
            }

            if (group.UserID != oldUserID)
            {
            }

            if (group.name != oldName)
            {
            }

        }

        //参数菜单打开
        public void OnParam(Toggle toggle)
        {
            if (toggle.isOn)
            {
                ClosePropertyPanel();
                CloseUploadPanel();
                RectTransform t = this.panelParam.transform as RectTransform;
                // The panel is moved 25 units down from the base dialog position; the property and
                // upload panels use the same offset.
                t.anchoredPosition = GetDialogPos(t) + new Vector2(0, -25);
                this.panelParam.SetActive(true);
                this.txtName.text = this.group.name;
                // Null or empty IDs and descriptions are shown as an empty field.
                this.txtUserID.text = string.IsNullOrEmpty(group.UserID) ? string.Empty : group.UserID;
                oldUserID = group.UserID;
                this.txtDesc.text = string.IsNullOrEmpty(group.description) ? string.Empty : group.description;
                oldDesc = group.description;

                // Setting isOn fires the toggle listeners when the value changes, which write the
                // value just read back into the display setting.
                tglViewPick.isOn = SceneLoader.Instance.GetDisplaySetting().GetPickable(group.ID);
                tglViewHidden.isOn = SceneLoader.Instance.GetDisplaySetting().GetHidden(group.ID);

                oldViewPick = tglViewPick.isOn;
                // The hidden flag is what is stored in oldViewShown.
                oldViewShown = tglViewHidden.isOn;
                if (SimpleHandle.Instance) SimpleHandle.Instance.Enabled(false);
            }
            else
            {
                AcceptModify();
                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(panelParam));
                if (SimpleHandle.Instance) SimpleHandle.Instance.Enabled(true);
            }
        }

        //属性菜单打开
        public void OnProperty(Toggle toggle)
        {
            if (toggle.isOn)
            {
                CloseParamPanel();
                CloseUploadPanel();

                RectTransform t = this.panelProperty.transform as RectTransform;
                t.anchoredPosition = GetDialogPos(t) + new Vector2(0, -25);
                this.panelProperty.SetActive(true);
                // The property list is rebuilt from the group each time the panel opens.
                ResetPropertyButtons();
                if (SimpleHandle.Instance) SimpleHandle.Instance.Enabled(false);
            }
            else
            {
                AcceptModify();
                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(panelProperty));
                if (SimpleHandle.Instance) SimpleHandle.Instance.Enabled(true);
            }
        }

        //　上传　
        public void OnUpload(Toggle toggle)
        {
            if (toggle.isOn)
            {
                CloseParamPanel();
                ClosePropertyPanel();

                RectTransform t = this.panelUpload.transform as RectTransform;
                t.anchoredPosition = GetDialogPos(t) + new Vector2(0, -25);
                this.panelUpload.SetActive(true);
                // Both upload fields start empty on every opening.
                txtCheckCode.text = string.Empty;
                txtModelName.text = string.Empty;

                if (SimpleHandle.Instance) SimpleHandle.Instance.Enabled(false);
            }
            else
            {
                AcceptModify();
                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(panelUpload));
                if (SimpleHandle.Instance) SimpleHandle.Instance.Enabled(true);
            }
        }

        public void OnUngroup()
        {
            CommandManager.Instance.Execute(new CmdUngroup(group));
        }

        public void OnEdit()
        {
            SelectState.Instance.showHandle = true;
            CtrlHandle.Instance.SetTargets(Selector.Instance.SelectedList);
            SimpleHandle.Instance.Hide();
            MiniMenu.Instance.Show(false);
        }

        public void OnBatch()
        {
            if (Selector.Instance.IsSingleSelected())
            {
                BaseObject selectedOne = Selector.Instance.SelectedList[0];
                StateManager.Instance.ChangeState(typeof(BatchObjectState).Name, selectedOne.ID);
            }
        }

        public void OnCopy()
        {
            // Begin and Commit group the clone, the selection change and the move into one command
            // batch named Clone Selection.
            CommandManager.Instance.Begin("Clone Selection");
            CmdCloneSelection cmd_clone_selection = new CmdCloneSelection();
            CommandManager.Instance.Execute(cmd_clone_selection);
            List<BaseObject> clones = cmd_clone_selection.GetResultList();

            // While deploying, each clone is registered with the deploy manager and then a single
            // event is fired for the whole list.
            if (DeployManager.Instance && DeployManager.Instance.IsDeploying)
            {
                for (int i = 0; i < clones.Count; ++i)
                    DeployManager.Instance.OnCreateObject(clones[i]);
                EventManager.Instance.FireEvent(null, Dranonor.EventType.DeployObjects,
                    new EventParamsDeployObjects(clones));
            }

            CommandManager.Instance.Execute(new CmdChangeSelection(Selector.Instance.SelectedList, clones));

            // The bounds are taken after the selection switched to the clones, which still sit
            // where the originals are.
            Bounds bounds = Selector.Instance.CalculateSelectedBounds();
            Vector3 delta = Vector3.zero;
            // Offsets the clones by half the extents: bounds extents of (2, 1, 4) give a move of
            // (1, 0, -2), so copies do not land exactly on the originals.
            delta.x = bounds.extents.x * 0.5f;
            delta.z = -bounds.extents.z * 0.5f;
            CommandManager.Instance.Execute(new CmdMoveObjects(clones, delta));
            CommandManager.Instance.Commit();
        }

        public void OnMirror()
        {
            CommandManager.Instance.Execute(new CmdMirrorSelection());
        }

        public void OnDelete()
        {
            CommandManager.Instance.Execute(new CmdDestroySelection());
            group = null;
        }

        public void OnNameChange(string input)
        {
            // The name is assigned directly, not through a command.
            if (input != group.name)
            {
                group.name = input;
            }
        }

        public void OnUserIDChange(string newID)
        {
            // Surrounding spaces are removed, so input "  A1 " is handled as "A1".
            string userID = newID.Trim();
            if (string.IsNullOrEmpty(userID))
            {
                // A blank ID clears the group's ID with a command; a group whose ID is null also
                // gets the command, since null differs from the empty string.
                if (group.UserID != userID)
                {
                    CommandManager.Instance.Execute(new CmdChangeUserID(group, string.Empty));
                }
                return;
            }
            // A free ID is applied by command; an ID held by another object is refused: the field
            // reverts to the group's current ID, a message shows for three seconds and the other
            // object gets a ColorFlash. An ID already on this group changes nothing.
            BaseObject obj = UserObjectManager.Instance.FindObject(userID);
            if (obj == null)
            {
                if (group.UserID != userID)
                {
                    CommandManager.Instance.Execute(new CmdChangeUserID(group, userID));
                }
            }
            else if (obj != group)
            {
                txtUserID.text = string.IsNullOrEmpty(group.UserID) ? string.Empty : group.UserID;
                InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + userID, 3.0f);
                ColorFlash flash = obj.gameObject.AddComponent<ColorFlash>();
                flash.id = obj.ID;
            }
        }

        public void OnParamDescriptionChange(string input)
        {
            group.description = input;
        }

        public void OnViewSelect(bool togle)
        {
            // Changes the display setting at once, without a command.
            SceneLoader.Instance.GetDisplaySetting().SetPickable(group.ID, togle);
        }

        public void OnViewHidden(bool togle)
        {
            SceneLoader.Instance.GetDisplaySetting().SetHidden(group.ID, togle);
        }
        public void OnClickAddPorpertyButton()
        {
            AddPropertyButton(Language.get("属性"), Language.get("属性值"), group);
        }

        public void OnClickSubPorpertyButton()
        {
            // Removes only the first selected property button, then stops; when none is selected
            // only a log message is written.
            bool colid = false;//查找有没鼠标选择的
            for (int i = 0; i < (propertyItemTrans.childCount); ++i)
            {
                PropertyButton cpb = propertyItemTrans.GetChild(i).GetComponent<PropertyButton>();
                if (cpb != null && cpb.isSelected)
                {
                    bool resetNeed = false;
                    // The list is rebuilt only when RemoveProperty reports true; otherwise just
                    // the destroyed button leaves the list.
                    if (cpb.RemoveProperty())
                    {
                        resetNeed = true;
                    }
                    Destroy(cpb.gameObject);
                    colid = true;
                    if (resetNeed) ResetPropertyButtons();
                    break;
                }
            }
            if (!colid)
            {
                Debug.Log("请先选择需要移除的属性!");
            }
        }

        /// <summary>
        /// 产生一个属性按钮变成属性项目中的一个
        /// </summary>
        void AddPropertyButton(string k, string v, PlacementGroup p)
        {
            // The button is parented under the items list, and a PropertyButton is added when the
            // prefab lacks one before its index and key/value are set.
            GameObject newButton = UnityEngine.Object.Instantiate(propertyButtonPrefab);
            newButton.transform.SetParent(propertyItemTrans);
            PropertyButton pro = newButton.GetComponent<PropertyButton>();
            if (pro == null)
            {
                pro = newButton.AddComponent<PropertyButton>();
            }
            pro.ResetIndex();
            pro.SetKeyValue(k, v, p);
        }

        /// <summary>
        /// Destroy takes effect only at the end of the frame, so DetachChildren removes the old
        /// buttons from the list at once and the rebuilt buttons are its only children.
        /// </summary>
        private void ResetPropertyButtons()
        {
            for (int i = 0; i < propertyItemTrans.GetChildCount(); ++i)
            {
                Destroy(propertyItemTrans.GetChild(i).gameObject);
            }
            propertyItemTrans.DetachChildren();

            // One button per entry in the group's property dictionary.
            foreach (var kv in group.propertyDict)
            {
                AddPropertyButton(kv.Key, kv.Value, group);
            }
        }

        //上传
        public void OnClickUpload()
        {
            // Only shows the message for two seconds and closes the upload panel; the entered
            // model name and check code are not read.
            InfoPushPanel.Instance.ShowInfo(Language.get("部署下不能使用这个功能！"), 2);
            CloseUploadPanel();
        }
    }
}
