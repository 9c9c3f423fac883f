/*
 * A context menu for a multi-object selection: it snapshots the selected objects when shown, then
 * applies batch edits to them through two pop-up panels. Init picks the Chinese or English panels,
 * finds every widget by child path and wires its listener, so Init must run before Show or any
 * handler. The parameter panel writes size, height above floor and rotation straight onto each
 * Placement, and renames user IDs in one of four modes picked by toggles and run by OnOKClick. The
 * property panel receives the same snapshot through PropertyPanel.SetTarget. Group, copy, mirror
 * and delete go through CommandManager commands.
 */
using UnityEngine;
using UnityEngine.UI;
using Dranonor;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GallaTo
{
    public class MuiltObjMenu : BaseMenu
    {
        /// <summary>
        /// 参数面板
        /// </summary>
        public GameObject panelParam_cn;
        /// <summary>
        /// Init copies either this or panelParam_cn into panelParam, depending on the language, and
        /// the rest of the code only uses panelParam.
        /// </summary>
        public GameObject panelParam_en;

        /// <summary>
        /// Only one of these two becomes panelProperty, and its PropertyPanel component is the one
        /// that receives the selection.
        /// </summary>
        public GameObject panelProperty_cn;
        public GameObject panelProperty_en;

        /// <summary>
        /// Set in Init; null until then, so every method that touches the widgets depends on Init
        /// having run.
        /// </summary>
        public GameObject panelParam;
        public GameObject panelProperty;
        /// <summary>
        /// 参数面板选项
        /// </summary>
        public Toggle toggleParam;
        /// <summary>
        /// Closing a panel from code sets its toggle's isOn to false rather than deactivating the
        /// panel directly.
        /// </summary>
        public Toggle toggleProperty;
        /// <summary>
        /// 参数面板输入
        /// </summary>
        protected InputField txtL;
        protected InputField txtW;
        protected InputField txtH;
        protected InputField txtAbove;
        protected InputField txtRot;

        /// <summary>
        /// Each of these four selects a rename mode and shows the matching page below.
        /// </summary>
        protected Toggle tglAdd;
        protected Toggle tglSub;
        protected Toggle tglReplace;
        protected Toggle tglResort;

        protected GameObject addPage;
        protected GameObject subPage;
        protected GameObject replacePage;
        protected GameObject resortPage;

        protected InputField txtAddPrefix;
        protected InputField txtAddSuffix;

        protected InputField txtSubPrefix;
        protected InputField txtSubSuffix;

        protected InputField txtSearch;
        protected InputField txtReplace;

        /// <summary>
        /// Root text and starting index for the renumbering mode; the index field is reset to "0"
        /// whenever the parameter panel opens.
        /// </summary>
        protected InputField txtUserID;
        protected InputField txtUIDIdx;

        protected Toggle tglViewHidden;
        protected Toggle tglViewPick;

        protected Toggle tglReceiveData;

        private PropertyPanel callbackPanel;

        /// <summary>
        /// 0 = add prefix/suffix, 1 = remove prefix/suffix, 2 = regex replace, 3 = renumber. It
        /// starts at 3, so OnOKClick renumbers until another mode toggle is turned on.
        /// </summary>
        private int operatorMode = 3;

        /// <summary>
        /// Snapshot of the selection taken in Show. Every handler works on this list, not on the
        /// live Selector, so selection changes made while the menu stays open are not seen.
        /// </summary>
        private List<BaseObject> selObjs = new List<BaseObject>();

        protected override void Init()
        {
            base.Init();
            menuTag = "MuiltItem";

            // Only the exact value "cn" picks the Chinese panels; any other language gets the
            // English ones.
            if (Language.language == "cn")
            {
                panelProperty = panelProperty_cn;
                panelParam = panelParam_cn;
            }
            else
            {
                panelParam = panelParam_en;
                panelProperty = panelProperty_en;
            }

            callbackPanel = panelProperty.GetComponent<PropertyPanel>();

            // All lookups rely on these exact child paths. FindChild gives null for a missing
            // child, and the GetComponent call that follows then throws, leaving the remaining
            // fields unset.
            tglAdd = panelParam.transform.FindChild("ToggleGroup/tgl_Add").GetComponent<Toggle>();
            tglSub = panelParam.transform.FindChild("ToggleGroup/tgl_Sub").GetComponent<Toggle>();
            tglReplace = panelParam.transform.FindChild("ToggleGroup/tgl_Replace").GetComponent<Toggle>();
            tglResort = panelParam.transform.FindChild("ToggleGroup/tgl_Resort").GetComponent<Toggle>();

            addPage = panelParam.transform.FindChild("Add").gameObject;
            subPage = panelParam.transform.FindChild("Sub").gameObject;
            replacePage = panelParam.transform.FindChild("Replace").gameObject;
            resortPage = panelParam.transform.FindChild("Resort").gameObject;

            tglViewHidden = panelParam.transform.FindChild("tgl_viewVisible").GetComponent<Toggle>();
            tglViewPick = panelParam.transform.FindChild("tgl_viewPickup").GetComponent<Toggle>();

            tglReceiveData = panelParam.transform.FindChild("tgl_receiveData").GetComponent<Toggle>();

            // The four mode toggles share a ToggleGroup path, and each listener both shows its
            // page and records the mode.
            tglAdd.onValueChanged.AddListener(ToggleOnAdd);
            tglSub.onValueChanged.AddListener(ToggleOnSub);
            tglReplace.onValueChanged.AddListener(ToggleOnReplace);
            tglResort.onValueChanged.AddListener(ToggleOnResort);

            tglViewHidden.onValueChanged.AddListener(OnViewHidden);
            tglViewPick.onValueChanged.AddListener(OnViewSelect);

            tglReceiveData.onValueChanged.AddListener(OnReceiveData);

            // The add, remove, replace and renumber fields are looked up under their own pages,
            // not under panelParam directly.
            txtAddPrefix = addPage.transform.FindChild("txt_Prefix/input").GetComponent<InputField>();
            txtAddSuffix = addPage.transform.FindChild("txt_Suffix/input").GetComponent<InputField>();

            txtSubPrefix = subPage.transform.FindChild("txt_Prefix/input").GetComponent<InputField>();
            txtSubSuffix = subPage.transform.FindChild("txt_Suffix/input").GetComponent<InputField>();

            txtSearch = replacePage.transform.FindChild("txt_SearchID/input").GetComponent<InputField>();
            txtReplace = replacePage.transform.FindChild("txt_ReplaceID/input").GetComponent<InputField>();

            txtUserID = resortPage.transform.FindChild("txt_userID/input").GetComponent<InputField>();
            txtUIDIdx = resortPage.transform.FindChild("txt_userIDStart/input").GetComponent<InputField>();

            
            // The dimension fields sit directly under panelParam, next to the view toggles.
            txtL = this.panelParam.transform.FindChild("txt_length/input").GetComponent<InputField>();
            txtW = this.panelParam.transform.FindChild("txt_width/input").GetComponent<InputField>();
            txtH = this.panelParam.transform.FindChild("txt_height/input").GetComponent<InputField>();
            txtAbove = this.panelParam.transform.FindChild("txt_above/input").GetComponent<InputField>();
            txtRot = this.panelParam.transform.FindChild("txt_rot/input").GetComponent<InputField>();

            txtL.onEndEdit.AddListener(OnParamLengthChange);
            txtW.onEndEdit.AddListener(OnParamWidthChange);
            txtH.onEndEdit.AddListener(OnParamHeightChange);
            txtAbove.onEndEdit.AddListener(OnParamAboveChange);
            txtRot.onEndEdit.AddListener(OnParamRotationChange);
        }

        private void Start()
        {
            // The parameter panel starts hidden; OnParam activates it when its toggle is turned
            // on.
            panelParam.SetActive(false);
        }

        /// <summary>
        /// Both panels are closed on every call, whether showing or hiding, so a panel never stays
        /// open over a stale selection.
        /// </summary>
        public override bool Show(bool show, BaseObject obj)
        {
            base.Show(show, obj);

            CloseParamPanel();
            ClosePropertyPanel();

            if (show)
            {
                // The list is rebuilt from scratch. Selected entries without a BaseObject
                // component are skipped, so selObjs can be shorter than SelectedList.
                selObjs.Clear();

                for (int i = 0; i < Selector.Instance.SelectedList.Count; ++i)
                {
                    BaseObject o = Selector.Instance.SelectedList[i].GetComponent<BaseObject>();
                    if (o != null)
                    {
                        selObjs.Add(o);
                    }
                }
            }
            else
            {
                selObjs.Clear();
            }

            // Returns the requested state unchanged, whatever the base call did.
            return show;
        }

        private void CloseParamPanel()
        {
            // The toggle is only touched when the panel is actually active, so calling this on a
            // closed panel changes nothing.
            if (panelParam.activeSelf)
            {
                toggleParam.isOn = false;
            }
        }
        
        private void ClosePropertyPanel()
        {
            if (panelProperty.activeSelf)
            {
                toggleProperty.isOn = false;
            }
        }

        private void AcceptModify()
        {
        }

        /// <summary>
        /// Toggle handler for the parameter panel. Turning it on closes the property panel, places
        /// the dialog and clears every input, so values from a previous session never carry over.
        /// Turning it off hands the panel to MiniMenu for closing. SimpleHandle is disabled while
        /// the panel is open and enabled again when it closes.
        /// </summary>
        public void OnParam(Toggle toggle)
        {
            if (toggle.isOn)
            {
                ClosePropertyPanel();

                var rect = panelParam.transform as RectTransform;
                rect.anchoredPosition = GetDialogPos(rect);
                
                panelParam.SetActive(true);

                txtAddPrefix.text = string.Empty;
                txtAddSuffix.text = string.Empty;

                txtSubPrefix.text = string.Empty;
                txtSubSuffix.text = string.Empty;

                txtSearch.text = string.Empty;
                txtReplace.text = string.Empty;

                txtUserID.text = string.Empty;
                // The renumbering index defaults to "0", so renumbering without editing it starts
                // the numbers at 0.
                txtUIDIdx.text = "0";

                txtL.text = string.Empty;
                txtW.text = string.Empty;
                txtH.text = string.Empty;
                txtAbove.text = string.Empty;
                txtRot.text = string.Empty;

                // Assigning isOn fires onValueChanged when the value really changes. If one of
                // these was on, its handler runs with false for every object in selObjs.
                tglViewPick.isOn = false;
                tglViewHidden.isOn = false;
                tglReceiveData.isOn = false;

                if (SimpleHandle.Instance)
                {
                    SimpleHandle.Instance.Enabled(false);
                }
            }
            else
            {
                AcceptModify();

                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(panelParam));
                if (SimpleHandle.Instance)
                {
                    SimpleHandle.Instance.Enabled(true);
                }
            }
        }

        /// <summary>
        /// Turning this on closes the parameter panel and hands selObjs to PropertyPanel before the
        /// panel is shown. Turning it off closes the panel the same way OnParam does.
        /// </summary>
        public void OnProperty(Toggle toggle)
        {
            if (toggle.isOn)
            {
                CloseParamPanel();
                callbackPanel.SetTarget(selObjs);

                var rect = panelProperty.transform as RectTransform;

                rect.anchoredPosition = GetDialogPos(rect);
                
                panelProperty.SetActive(true);

                if (SimpleHandle.Instance)
                {
                    SimpleHandle.Instance.Enabled(false);
                }
            }
            else
            {
                StartCoroutine( MiniMenu.Instance.CloseMenuOnEndFrame(panelProperty));
                if (SimpleHandle.Instance)
                {
                    SimpleHandle.Instance.Enabled(true);
                }
            }
        }

        public void OnGroup()
        {
            // This local list hides the selObjs field; the field is reached through this.selObjs
            // below.
            List<GameObject> selObjs = new List<GameObject>();
            for (int i = 0; i < this.selObjs.Count; ++i)
            {
                BaseObject obj = this.selObjs[i];
                // Only objects with one of these four class IDs are grouped; everything else in
                // the selection is left out silently.
                if ((obj.ClsID == ObjectFactory.CLSID_PLACEMENT) ||  // room
                    (obj.ClsID == ObjectFactory.CLSID_FACADE) ||  //generator
                    (obj.ClsID == ObjectFactory.CLSID_VIDEOPROBE) || // generator cable
                    (obj.ClsID == ObjectFactory.CLSID_PLACEMENTGROUP))  //cabinet
                {
                    selObjs.Add(obj.gameObject);
                }
            }
            // With nothing eligible, no command is issued at all.
            if (selObjs.Count > 0)
            {
                CommandManager.Instance.Execute(new CmdGroup(selObjs));
            }
        }

        public void OnCopy()
        {
            // Begin and Commit wrap the clone, the selection change and the move into one command
            // batch.
            CommandManager.Instance.Begin("Clone Selection(Muilt Objects)");
            CmdCloneSelection cmd = new CmdCloneSelection();
            CommandManager.Instance.Execute(cmd);
            List<BaseObject> newSelection = cmd.GetResultList();
            // While deploying, each clone is registered with DeployManager one by one, then a
            // single DeployObjects event carries the whole list.
            if (DeployManager.Instance && DeployManager.Instance.IsDeploying)
            {
                for (int i = 0; i < newSelection.Count; ++i)
                {
                    DeployManager.Instance.OnCreateObject(newSelection[i]);
                }
                EventManager.Instance.FireEvent(null, Dranonor.EventType.DeployObjects, new EventParamsDeployObjects(newSelection));
            }

            // The selection switches to the clones before the bounds are measured, so the offset
            // comes from the new selection.
            CommandManager.Instance.Execute(new CmdChangeSelection(Selector.Instance.SelectedList, newSelection));
            Bounds bounds = Selector.Instance._CalculateSelectedBounds();
            Vector3 move = Vector3.zero;
            // The clones move by half the bounds in x and z, and never in y. For example, bounds
            // of size 4 × 2 × 6 give a move of (2, 0, 3).
            move.x = bounds.size.x * 0.5f;
            move.z = bounds.size.z * 0.5f;

            // Holding left Shift keeps the move at zero.
            if (Input.GetKey(KeyCode.LeftShift))
            {
                move = Vector3.zero;
            }

            CommandManager.Instance.Execute(new CmdMoveObjects(newSelection, move));
            CommandManager.Instance.Commit();
        }

        public void OnMirror()
        {
            CommandManager.Instance.Execute(new CmdMirrorSelection());
        }

        public void OnDelete()
        {
            CommandManager.Instance.Execute(new CmdDestroySelection());
        }

        /// <summary>
        /// Empty input is ignored, so clearing the field leaves sizes unchanged. Otherwise the text
        /// must parse as a float. Length is written to BodySize.x of each Placement in the
        /// selection; other objects are skipped. The value is assigned directly, not through
        /// CommandManager.
        /// </summary>
        public void OnParamLengthChange(string input)
        {
            if (string.IsNullOrEmpty(input)) return;
            float length = float.Parse(input);

            for (int i = 0; i < selObjs.Count; ++i)
            {
                if (selObjs[i] is Placement)
                {
                    Placement d = selObjs[i] as Placement;
                    d.BodySize = new Vector3(length,d.BodySize.y,d.BodySize.z);
                }
            }
        }

        /// <summary>
        /// Width goes into BodySize.z, not y. The other two components are kept.
        /// </summary>
        public void OnParamWidthChange(string input)
        {
            if (string.IsNullOrEmpty(input)) return;
            float width = float.Parse(input);

            for (int i = 0; i < selObjs.Count; ++i)
            {
                if (selObjs[i] is Placement)
                {
                    Placement d = selObjs[i] as Placement;
                    d.BodySize = new Vector3(d.BodySize.x,d.BodySize.y, width);
                }
            }
        }

        /// <summary>
        /// Height goes into BodySize.y.
        /// </summary>
        public void OnParamHeightChange(string input)
        {
            if (string.IsNullOrEmpty(input)) return;
            float height = float.Parse(input);

            for (int i = 0; i < selObjs.Count; ++i)
            {
                if (selObjs[i] is Placement)
                {
                    Placement d = selObjs[i] as Placement;
                    d.BodySize = new Vector3(d.BodySize.x, height, d.BodySize.z);
                }
            }
        }

        /// <summary>
        /// Sets AboveFloor to the same value on every selected Placement.
        /// </summary>
        public void OnParamAboveChange(string input)
        {
            if (string.IsNullOrEmpty(input)) return;
            float above = float.Parse(input);

            for (int i = 0; i < selObjs.Count; ++i)
            {
                if (selObjs[i] is Placement)
                {
                    Placement d = selObjs[i] as Placement;
                    d.AboveFloor = above;
                }
            }
        }

        /// <summary>
        /// Sets RotYAngle to the same value on every selected Placement, so each one ends up with
        /// that rotation rather than being turned by it.
        /// </summary>
        public void OnParamRotationChange(string input)
        {
            if (string.IsNullOrEmpty(input)) return;
            float rot = float.Parse(input);

            for (int i = 0; i < selObjs.Count; ++i)
            {
                if (selObjs[i] is Placement)
                {
                    Placement d = selObjs[i] as Placement;
                    d.RotYAngle = rot;
                }
            }
        }

        /// <summary>
        /// The page is shown or hidden only if its state differs. The mode is set only when this
        /// toggle turns on, so turning it off leaves operatorMode as the next toggle sets it.
        /// </summary>
        private void ToggleOnAdd(bool toggle)
        {
            if (addPage.activeSelf != toggle)
            {
                addPage.SetActive(toggle);
            }
            if (toggle)
            {
                operatorMode = 0;
            }
        }

        private void ToggleOnSub(bool toggle)
        {
            if (subPage.activeSelf != toggle)
            {
                subPage.SetActive(toggle);
            }
            if (toggle)
            {
                operatorMode = 1;
            }
        }

        private void ToggleOnReplace(bool toggle)
        {
            if (replacePage.activeSelf != toggle)
            {
                replacePage.SetActive(toggle);
            }
            if (toggle)
            {
                operatorMode = 2;
            }
        }

        private void ToggleOnResort(bool toggle)
        {
            if (resortPage.activeSelf != toggle)
            {
                resortPage.SetActive(toggle);
            }
            if (toggle)
            {
                operatorMode = 3;
            }
        }

        /// <summary>
        /// Runs the rename mode chosen by the last toggle turned on. Any value outside 0–3 does
        /// nothing.
        /// </summary>
        public void OnOKClick()
        {
            switch (operatorMode)
            {
            case 0:
                AddContentToUserID();
                break;
            case 1:
                SubContentFromUserID();
                break;
            case 2:
                ReplaceUserID();
                break;
            case 3:
                ResrotSelectedUserID();
                break;
            }
        }

        /// <summary>
        /// 添加前缀或后缀
        /// </summary>
        private void AddContentToUserID()
        {
            // Surrounding whitespace is trimmed, and the rename only runs when at least one of the
            // two is non-empty.
            string prefix = txtAddPrefix.text.Trim();
            string suffix = txtAddSuffix.text.Trim();

            if (string.IsNullOrEmpty(prefix) && string.IsNullOrEmpty(suffix))
            {
                return;
            }

            // Candidate IDs are gathered first and applied only after every object has passed its
            // checks, so a failure part-way changes nothing.
            bool conflict = false;
            Dictionary<string, BaseObject> newIDs = new Dictionary<string, BaseObject>();

            for (int i = 0; i < selObjs.Count; ++i)
            {
                // An object with no user ID stops the whole operation. The user gets a message and
                // that object is flashed by adding a ColorFlash.
                if (string.IsNullOrEmpty(selObjs[i].UserID))
                {
                    InfoPushPanel.Instance.ShowInfo(Language.get("自定义ID 不能为空！"), 3);

                    ColorFlash cf = selObjs[i].gameObject.AddComponent<ColorFlash>();
                    cf.id = selObjs[i].ID;
                    return;
                }
                // With prefix "A-", user ID "12" and suffix "-B", the new ID is "A-12-B".
                string newID = string.Format("{0}{1}{2}", prefix, selObjs[i].UserID, suffix);
                BaseObject obj = UserObjectManager.Instance.FindObject(newID);
                // An existing owner of the new ID is accepted only if it is also in the selection,
                // since it is being renamed too.
                if (obj == null || selObjs.Contains(obj))
                {
                    newIDs.Add(newID, selObjs[i]);
                }
                else
                {
                    // The first clash stops the loop. The object that already holds the ID is
                    // flashed, and conflict blocks the apply step.
                    InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + newID, 3);

                    ColorFlash cf = obj.gameObject.AddComponent<ColorFlash>();
                    cf.id = obj.ID;

                    conflict = true;
                    break;
                }
            }

            if (!conflict)
            {
                // Every object in the batch is first removed from UserObjectManager, then
                // CmdChangeUserID applies the whole name-to-object map in one command.
                foreach (KeyValuePair<string, BaseObject> pair in newIDs)
                {
                    UserObjectManager.Instance.RemoveObject(pair.Value);
                }
                CommandManager.Instance.Execute(new CmdChangeUserID(newIDs));
                PromptPanel.Instance.ShowInfo(Language.get("修改成功!"), 3);
            }
        }

        /// <summary>
        /// 移除前缀或后缀
        /// </summary>
        private void SubContentFromUserID()
        {
            // Strips the prefix and/or suffix from each selected user ID, with the same empty-ID
            // abort, clash check and apply step as adding.
            bool conflict = false;

            string prefix = txtSubPrefix.text.Trim();
            string suffix = txtSubSuffix.text.Trim();

            if (string.IsNullOrEmpty(prefix) && string.IsNullOrEmpty(suffix))
            {
                return;
            }

            Dictionary<string, BaseObject> newIDs = new Dictionary<string, BaseObject>();

            for (int i = 0; i < selObjs.Count; ++i)
            {
                if (string.IsNullOrEmpty(selObjs[i].UserID))
                {
                    InfoPushPanel.Instance.ShowInfo(Language.get("自定义ID 不能为空！"), 3);

                    ColorFlash cf = selObjs[i].gameObject.AddComponent<ColorFlash>();
                    cf.id = selObjs[i].ID;
                    return;
                }

                bool canChange = false;
                string newID = selObjs[i].UserID;

                // The prefix is removed only when the ID is strictly longer than it, so an ID
                // equal to the prefix is left as it is and never becomes empty.
                if (!string.IsNullOrEmpty(prefix) &&
                    (newID.Length > prefix.Length) &&
                    (newID.Substring(0, prefix.Length) == prefix))
                {
                    newID = newID.Substring(prefix.Length);
                    canChange = true;
                }
                // The suffix is tested on the already shortened ID. For example, "A-12-B" with
                // prefix "A-" and suffix "-B" becomes "12-B", then "12".
                if (!string.IsNullOrEmpty(suffix) &&
                    (newID.Length > suffix.Length) &&
                    (newID.Substring(newID.Length - suffix.Length) == suffix))
                {
                    newID = newID.Substring(0, newID.Length - suffix.Length);
                    canChange = true;
                }

                // Objects where neither part matched are skipped and keep their ID.
                if (!canChange) continue;

                BaseObject obj = UserObjectManager.Instance.FindObject(newID);
                // Unlike the add mode, an existing owner passes here only when it is this same
                // object, not any other selected object.
                if (obj == null || obj == selObjs[i])
                {
                    newIDs.Add(newID, selObjs[i]);
                }
                else
                {
                    InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + newID, 3);

                    ColorFlash cf = obj.gameObject.AddComponent<ColorFlash>();
                    cf.id = obj.ID;

                    conflict = true;
                    break;
                }
            }

            if (!conflict)
            {
                foreach (KeyValuePair<string, BaseObject> pair in newIDs)
                {
                    UserObjectManager.Instance.RemoveObject(pair.Value);
                }
                CommandManager.Instance.Execute(new CmdChangeUserID(newIDs));
                PromptPanel.Instance.ShowInfo(Language.get("修改成功!"), 3);
            }
        }

        /// <summary>
        /// 替换
        /// </summary>
        private void ReplaceUserID()
        {
            // Both fields are required; if either is empty after trimming, a message is shown and
            // nothing changes.
            string search = txtSearch.text.Trim();
            string replace = txtReplace.text.Trim();

            if (string.IsNullOrEmpty(search) || string.IsNullOrEmpty(replace))
            {
                InfoPushPanel.Instance.ShowInfo(Language.get("搜索ID 或 替换ID 不能为空！"), 3);
                return;
            }

            // Identical search and replace text returns without any message.
            if (search == replace)
            {
                return;
            }

            bool conflict = false;
            Dictionary<string, BaseObject> newIDs = new Dictionary<string, BaseObject>();

            for (int i = 0; i < selObjs.Count; ++i)
            {
                // In this mode, objects with no user ID are skipped rather than stopping the
                // operation.
                if (string.IsNullOrEmpty(selObjs[i].UserID))
                {
                    continue;
                }

                // The search text is used as a regular expression, and the replacement follows
                // Regex substitution syntax. So "." matches any character and "$1" refers to a
                // group. With "R1-01", search "R1" and replace "R2" give "R2-01". IDs without a
                // match come back unchanged and are still added to the batch.
                string pattern = search;
                string newID = Regex.Replace(selObjs[i].UserID, pattern, replace);

                BaseObject obj = UserObjectManager.Instance.FindObject(newID);
                if (obj == null || selObjs.Contains(obj))
                {
                    // If two selected objects would end up with the same ID, the whole replace is
                    // abandoned before anything is applied.
                    if(newIDs.ContainsKey(newID))
                    {
                        InfoPushPanel.Instance.ShowInfo(Language.get("修改后存在同名的自定义ID，修改失败！"), 3);
                        return;
                    }
                    newIDs.Add(newID, selObjs[i]);
                }
                else
                {
                    InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + newID, 3);

                    ColorFlash cf = obj.gameObject.AddComponent<ColorFlash>();
                    cf.id = obj.ID;

                    conflict = true;
                    break;
                }
            }

            if (!conflict)
            {
                foreach (KeyValuePair<string, BaseObject> pair in newIDs)
                {
                    UserObjectManager.Instance.RemoveObject(pair.Value);
                }
                CommandManager.Instance.Execute(new CmdChangeUserID(newIDs));
                PromptPanel.Instance.ShowInfo(Language.get("修改成功!"), 3);
            }
        }

        /// <summary>
        /// 重排
        /// </summary>
        private void ResrotSelectedUserID()
        {
            // The root ID is checked before trimming. An empty index field is put back to "0".
            if (string.IsNullOrEmpty(txtUserID.text))
            {
                InfoPushPanel.Instance.ShowInfo(Language.get("自定义ID 不能为空！"), 3);
                return;
            }
            if (string.IsNullOrEmpty(txtUIDIdx.text))
            {
                txtUIDIdx.text = "0";
            }

            string rootUserID = txtUserID.text.Trim();
            string uIDIdxStr = txtUIDIdx.text.Trim();

            // The pattern ^00* takes the run of leading zeros typed in the index, or an empty
            // string when there are none. int.Parse then reads the number, and curWidth is its
            // digit count.
            string pre = Regex.Match(uIDIdxStr, @"^00*").ToString();
            int uIDIdx = int.Parse(uIDIdxStr);
            int curWidth = uIDIdx.ToString().Length;

            
            //取uIDIdx = 0情况下的pre，处理输入字符串不以0开头的情况,pre为0个或以上的0的字符串
            if (uIDIdx == 0)
            {
                //取消最开始输入的0
                if(pre.Length <= 1)
                {
                    pre = string.Empty;
                }
                else
                {
                    // When the index is 0, one of the typed zeros is the number itself, so one is
                    // dropped from pre. For example, "000" gives pre "00" and the number 0, so the
                    // first ID is root + "000".
                    pre = pre.Substring(0, pre.Length - 1);
                }
            }
            

            bool conflict = false;
            Dictionary<string, BaseObject> newIDs = new Dictionary<string, BaseObject>();

            // Objects get consecutive numbers in selection order, each formed as root + zero
            // padding + number. A clash with an object outside the selection stops the loop and
            // blocks the apply step.
            for (int i = 0; i < selObjs.Count; ++i)
            {
                string newID = string.Format("{0}{1}{2}", rootUserID, pre, uIDIdx.ToString());
                BaseObject obj = UserObjectManager.Instance.FindObject(newID);
                if (obj == null || selObjs.Contains(obj))
                {
                    newIDs.Add(newID, selObjs[i]);
                }
                else
                {
                    InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + newID, 3);

                    ColorFlash cf = obj.gameObject.AddComponent<ColorFlash>();
                    cf.id = obj.ID;

                    conflict = true;
                    break;
                }

                // When the number gains a digit, one padding zero is dropped, so the total width
                // stays as typed. For example, "07" gives root07, root08, root09, then root10.
                // With no padding, numbers simply grow: "5" gives root5, root6, and so on.
                uIDIdx++;
                //数值位数增加后，需要及时更新pre
                if (uIDIdx.ToString().Length > curWidth)
                {
                    //取消输入前几位0
                    if (pre.Length <= 1)
                    {
                        pre = string.Empty;
                    }
                    else
                    {
                        pre = pre.Substring(0, pre.Length - 1);
                    }
                    curWidth = uIDIdx.ToString().Length;
                }
            }

            // The apply step is the same as in the other modes: unregister every object first,
            // then run one CmdChangeUserID.
            if (!conflict)
            {
                foreach (KeyValuePair<string, BaseObject> pair in newIDs)
                {
                    UserObjectManager.Instance.RemoveObject(pair.Value);
                }
                CommandManager.Instance.Execute(new CmdChangeUserID(newIDs));
                PromptPanel.Instance.ShowInfo(Language.get("修改成功!"), 3);
            }
        }

        /// <summary>
        /// Sets the pickable flag, keyed by object ID, in the scene's display settings for every
        /// snapshot object, whatever its type.
        /// </summary>
        public void OnViewSelect(bool togle)
        {
            for (int i = 0; i < this.selObjs.Count; ++i)
            {
                SceneLoader.Instance.GetDisplaySetting().SetPickable(selObjs[i].ID, togle);
            }
        }

        /// <summary>
        /// Sets the hidden flag, keyed by object ID, in the display settings for every selected
        /// object.
        /// </summary>
        public void OnViewHidden(bool togle)
        {
            for (int i = 0; i < this.selObjs.Count; ++i)
            {
                SceneLoader.Instance.GetDisplaySetting().SetHidden(selObjs[i].ID, togle);
            }
        }

        /// <summary>
        /// Only Placement objects have ReceiveDataEnabled; the rest of the selection is skipped.
        /// </summary>
        public void OnReceiveData(bool togle)
        {
            for (int i = 0; i < this.selObjs.Count; ++i)
            {
                Placement d = selObjs[i] as Placement;
                if (d != null)
                {
                    d.ReceiveDataEnabled = togle;
                }
            }
        }
    }
}
