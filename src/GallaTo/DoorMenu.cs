/*
 * Context menu for doors and windows. It has a parameter panel and a panel of custom key/value
 * properties, and opening either one through CloseOthersPanel closes the other. Suspend height and
 * size fields are checked against limits and applied to the door live, rebuilding the door and its
 * wall's door/window info. When the parameter panel closes, the snapshot taken at opening is
 * compared with the current decorate parameters, and one CmdChangeDoorOrWinParam is pushed if they
 * differ. Copy clones the door through a command, moves the selection to the clone and switches to
 * the door editing state. Property buttons are rebuilt from door.propertyDict.
 */
using System.Collections.Generic;
using Dranonor;
using UnityEngine;
using UnityEngine.UI;

namespace GallaTo
{
    //Door，Window之类的物体的菜单
    public class DoorMenu : BaseMenu
    {
        public GameObject panelParam_cn = null;
        public GameObject panelParam_en = null;
        public GameObject panelProperty_cn = null;
        public GameObject panelProperty_en = null;


        /// <summary>
        /// The active panels, chosen in Init from the language variants.
        /// </summary>
        public GameObject panelParam = null;
        public GameObject panelProperty = null;
        public Toggle toggleParam = null;
        public Toggle toggleProperty = null;


        public InputField txtUserID = null;
        public InputField txtAbove = null;
        public InputField txtWidth = null;
        public InputField txtHeight = null;
        public InputField txtThick = null;
   
        public Button btnType = null;
        public Toggle tglOpen = null;
        /// <summary>
        /// Prefab instantiated once for each property, under propertyItemTrans.
        /// </summary>
        public GameObject propertyButtonPrefab = null;
        /// <summary>
        /// Child "items" of the property panel, which holds one button per property.
        /// </summary>
        private Transform propertyItemTrans;

        DoorOrWindow door;
        /// <summary>
        /// Decorate parameters captured when the parameter panel opens. AcceptModify uses them as
        /// the baseline.
        /// </summary>
        DoorOrWinDecorateParam oldParam;

        protected override void Init()
        {
            base.Init();
            this.menuTag = "DoorOrWindow";

            if (Language.language == "cn")
            {
                this.panelParam = this.panelParam_cn;
                this.panelProperty = this.panelProperty_cn;
            }
            else {
                this.panelParam = this.panelParam_en;
                this.panelProperty = this.panelProperty_en;
            }

            propertyItemTrans = this.panelProperty.transform.FindChild("items");

            // Child paths must exist in both language variants of the panel.
            txtUserID = panelParam.transform.Find("txt_userID/input").GetComponent<InputField>();
            txtAbove = panelParam.transform.Find("txt_above/input").GetComponent<InputField>();
            btnType = panelParam.transform.Find("txt_type/btn").GetComponent<Button>();
            tglOpen = panelParam.transform.Find("txt_open/onoff").GetComponent<Toggle>();

            txtWidth = panelParam.transform.Find("txt_size_w/input").GetComponent<InputField>();
            txtHeight = panelParam.transform.Find("txt_size_h/input").GetComponent<InputField>();
            txtThick = panelParam.transform.Find("txt_size_t/input").GetComponent<InputField>();

            this.txtUserID.onEndEdit.AddListener(this.OnUserIDChange);
            // Numeric fields apply on every change; the user ID applies only at end of edit.
            this.txtAbove.onValueChange.AddListener(this.OnChangeAbove);
            this.txtWidth.onValueChange.AddListener(this.OnChangeWidth);
            this.txtHeight.onValueChange.AddListener(this.OnChangeHeight);
            this.txtThick.onValueChange.AddListener(this.OnChangeThick);
            this.btnType.onClick.AddListener(this.OnClickType);
            this.tglOpen.onValueChanged.AddListener(this.OnChangeOpen);
        }

        private void Start() {
            // Only the parameter panel is hidden at start.
            panelParam.SetActive(false);
        }

        public override bool Show(bool show, BaseObject obj) {
            base.Show(show, obj);

            CloseParamPanel();

            if (show) {
                door = obj as DoorOrWindow;
                if (door == null) {
                    Debug.Log("door == null");
                }
            }
            else {
                door = null;
            }

            return show;
        }

        private void CloseParamPanel() {
            if (panelParam.activeSelf)
            {
                toggleParam.isOn = false;
            }
        }

        /// <summary>
        /// Closes the panel by turning its toggle off, and only while the panel is active.
        /// </summary>
        protected void ClosePropertyPanel()
        {
            if (panelProperty.activeSelf)
            {
                toggleProperty.isOn = false;
            }
        }

        private void AcceptModify() {
            if (door == null) {
                return;
            }
            DoorOrWinDecorateParam newParam = door.GetDecorateParam();

            // A command is pushed only when at least one compared field differs.
            if (NeedUpdate(oldParam,newParam)) {
                CommandManager.Instance.Push(new CmdChangeDoorOrWinParam(this.door, this.oldParam,
                    newParam));
            }
        }

        //判断装饰参数是否改变
        private bool NeedUpdate(DoorOrWinDecorateParam d1, DoorOrWinDecorateParam d2) {
            // Any one differing field makes the result true. Size is compared as a whole vector.
            return !(d1.IsClosed == d2.IsClosed && d1.Size == d2.Size && d1.OpenDirIndex == d2.OpenDirIndex &&
                d1.BundleID == d2.BundleID && d1.SuspendPercent == d2.SuspendPercent && d1.IsWindow == d2.IsWindow);
        }

        /// <summary>
        /// Closes whichever of the two panels is not showPanel, then places and shows showPanel.
        /// Passing null just closes both.
        /// </summary>
        protected virtual void CloseOthersPanel(GameObject showPanel)
        {
            if (this.panelParam != showPanel)
            {
                this.CloseParamPanel();
            }
            if (this.panelProperty != showPanel)
            {
                this.ClosePropertyPanel();
            }

            if (showPanel!=null)
            {
                RectTransform rt = showPanel.transform as RectTransform;
                rt.anchoredPosition = this.GetDialogPos(rt);
                showPanel.SetActive(true);
            }   
        }

        public void OnParam(Toggle toggle)
        {
            if (toggle.isOn)
            {
                // Opening the parameter panel closes the property panel first.
                this.CloseOthersPanel(this.panelParam);

                // Uses door without checking it, so Show must have set it.
                this.txtUserID.text = string.IsNullOrEmpty(this.door.UserID) ? string.Empty : this.door.UserID;

                this.oldParam = this.door.GetDecorateParam();
                // Values are shown with two decimals, so a height of 1.5 appears as "1.50".
                this.txtAbove.text = this.door.Suspend.ToString("F2");
                this.txtWidth.text = this.door.Size.x.ToString("F2");
                this.txtHeight.text = this.door.Size.y.ToString("F2");
                this.txtThick.text = this.door.Size.z.ToString("F2");
                // The toggle shows "open", which is the inverse of IsClosed. OnChangeOpen acts
                // only when the two disagree, so this assignment does not itself open or close the
                // door.
                tglOpen.isOn = !this.oldParam.IsClosed;
            }
            else
            {
                // Edits are committed before the panel closes, while oldParam still belongs to
                // this door.
                this.AcceptModify();
                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(this.panelParam));
            }
        }

        public void OnProperty(Toggle toggle)
        {
            if (toggle.isOn)
            {
                this.CloseOthersPanel(this.panelProperty);
                // Buttons are rebuilt from the door every time the panel opens.
                this.ResetPropertyButtons();
                if (SimpleHandle.Instance)
                {
                    //启动与关闭分枝的焦点操作柄
                    SimpleHandle.Instance.Enabled(false);
                }
            }
            else
            {
                // Closing is left to MiniMenu's end-of-frame coroutine, and the handle is turned
                // back on.
                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(this.panelProperty));
                if (SimpleHandle.Instance)
                {
                    //启动与关闭分枝的焦点操作柄
                    SimpleHandle.Instance.Enabled(true);
                }
            }
        }
        public void OnCopy() {

            CloseParamPanel();

            if (door != null)
            {
                // Starts a named command group before the clone command runs.
                CommandManager.Instance.Begin("Clone doorOrWin");
                CmdCloneDoorOrWin cmdClone = new CmdCloneDoorOrWin(door);
                CommandManager.Instance.Execute(cmdClone);
                // The clone is read from the command after Execute has run it. It is built and
                // then selected in place of the original.
                DoorOrWindow result =  cmdClone.GetResult();
                result.Build();
                Selector.Instance.Unselect(door);
                Selector.Instance.Select(result);
                StateManager.Instance.ChangeState("EditDoorOrWinState");
            }
        }

        public void OnDelete() {
            this.CloseParamPanel();
            if (door != null) {
                CommandManager.Instance.Execute(new CmdDestroyDoorOrWin(this.door));
            }
            // door is cleared even if it was already null, so later handlers see no door.
            door = null;
        }

        public void OnUserIDChange(string newID)
        {
            string str = newID.Trim();
            if (string.IsNullOrEmpty(str))
            {
                // An ID that is empty after trimming clears the door's ID, but only if the stored
                // ID differs from empty.
                if (this.door.UserID != str)
                {
                    CommandManager.Instance.Execute(new CmdChangeUserID(this.door, string.Empty));
                }
                return;
            }

            BaseObject bo = UserObjectManager.Instance.FindObject(str);
            if (bo == null)
            {
                // A free ID is set by command only when it differs from the current one.
                if (this.door.UserID != str)
                {
                    CommandManager.Instance.Execute(new CmdChangeUserID(this.door, str));
                }
            }
            else
            {
                if (bo != this.door)//id重复
                {
                    //撤回,还原为UserID旧值
                    this.txtUserID.text = string.IsNullOrEmpty(this.door.UserID) ? string.Empty : this.door.UserID;
                    if (InfoPushPanel.Instance != null)
                    {
                        InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + str, 3f);
                    }
                    else {
                        Debug.Log("存在同名的UserID : " + str);
                    }

                    // The object that already holds the ID gets a ColorFlash so it can be found.
                    ColorFlash cf = bo.gameObject.AddComponent<ColorFlash>();
                    cf.id = bo.ID;
                }
            }
        }

        //改变高度
        private void OnChangeAbove(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }
            float v;
            if (float.TryParse(input, out v))
            {
                // The attached wall provides the height limit and is refreshed after the change.
                Wall w = door.AttachWall;
                float suspendHeight;
                if (door.InclineDir!=Vector3.zero)
                {
                    // For a tilted door, the vertical height is projected onto InclineDir and only
                    // its y part is added. With a unit direction whose y is 0.6 and a Size.y of 2,
                    // that adds 2 × 0.36 = 0.72. An upright door adds the full Size.y.
                    suspendHeight = v + Vector3.Project(door.Size.y * Vector3.up, door.InclineDir).y;
                }
                else
                {
                   suspendHeight= v + door.Size.y;
                }

                // The top of the opening must stay within 0 and the wall height. Example: Suspend
                // 0.9 with Size.y 2 gives 2.9, which is refused on a 2.8 wall; the prompt shows
                // and Suspend is unchanged.
                if (suspendHeight > w.Height||suspendHeight<0)
                {
                    PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.ExceedHeight));
                    return;
                }
                else
                {
                    // An accepted value clears the prompt.
                    PromptPanel.Instance.ShowInfo(string.Empty);
                }

                door.Suspend = v;
                door.Build();

                // Wall info is rebuilt after the door so that it sees the new placement.
                w.BuildAboutDoorOrWinsInfo();
            }

        }

        //改变宽度
        private void OnChangeWidth(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }
            float v;
            if (float.TryParse(input, out v))
            {
                Wall w = door.AttachWall;

                // Width is limited to the range 0 to 100. Input outside it shows the prompt and
                // leaves the size as it is.
                if (v<0||v > 100)
                {
                    PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.ExceedHeight));
                    return;
                }
                else
                {
                    PromptPanel.Instance.ShowInfo(string.Empty);
                }

                // Size is copied, one component is changed and the whole vector is assigned back.
                Vector3 size = door.Size;
                size.x = v;
                door.Size = size;
                door.Build();

                w.BuildAboutDoorOrWinsInfo();
            }
        }

        //改变高度
        private void OnChangeHeight(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }
            float v;
            if (float.TryParse(input, out v))
            {
                Wall w = door.AttachWall;
                // Height uses the same 0 to 100 limit as width.
                if (v < 0 || v > 100)
                {
                    PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.ExceedHeight));
                    return;
                }
                else
                {
                    PromptPanel.Instance.ShowInfo(string.Empty);
                }
                Vector3 size = door.Size;
                size.y = v;
                door.Size = size;
                door.Build();

               w.BuildAboutDoorOrWinsInfo();
            }

        }

        //改变厚度
        private void OnChangeThick(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }
            float v;
            if (float.TryParse(input, out v))
            {
                Wall w = door.AttachWall;
                // Thickness uses the same 0 to 100 limit.
                if (v < 0 || v > 100)
                {
                    PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.ExceedHeight));
                    return;
                }
                else
                {
                    PromptPanel.Instance.ShowInfo(string.Empty);
                }
                Vector3 size = door.Size;
                size.z = v;
                door.Size = size;
                door.Build();

                w.BuildAboutDoorOrWinsInfo();
            }
        }

        //改变门和窗户的方向
        private void OnClickType()
        {
            // Changes the opening direction on the door. OpenDirIndex is among the compared
            // fields, so the change counts when the panel closes.
            door.ChangeOpenDir();     
        }

        /// <summary>
        /// 开门和关门
        /// </summary>
        private void OnChangeOpen(bool toggle) {

            // Open and Close are called only when the toggle differs from the door's current
            // state.
            if (toggle && door.IsClosed)
            {
                door.Open();
            }
            else if (!toggle && !door.IsClosed)
            {
                door.Close();
            }
        }

        public void OnClickAddPorpertyButton()
        {
            // Adds a button with localized placeholder key and value for the current door.
            this.AddPropertyButton(Language.get("属性"), Language.get("属性值"), door);
        }

        public void OnClickSubPorpertyButton()
        {
            bool done = false;
            // Only the first selected button is handled; the loop stops after it.
            for (int index = 0; index < propertyItemTrans.childCount; index++)
            {
                PropertyButton pb = propertyItemTrans.GetChild(index).GetComponent<PropertyButton>();
                if (pb != null && pb.isSelected)
                {
                    bool changetoApp = false;
                    // When RemoveProperty returns true, the whole list is rebuilt from the door's
                    // dictionary.
                    if (pb.RemoveProperty())
                    {
                        changetoApp = true;
                    }
                    Destroy(pb.gameObject);
                    done = true;
                    if (changetoApp)
                    {
                        this.ResetPropertyButtons();
                    }
                    break;
                }
            }
            if (!done)
            {
                // No button was selected, so only a log entry is written.
                Debug.Log("请先选择需要移除的属性!");
            }
            // The scene is marked dirty even when nothing was removed.
            CommandManager.Instance.DirtyScene = true;
        }

        private void AddPropertyButton(string k, string v, DoorOrWindow p)
        {
            GameObject item = Object.Instantiate(propertyButtonPrefab);
            // Parented to the items container. A prefab without a PropertyButton gets one added.
            item.transform.SetParent(propertyItemTrans);
            PropertyButton pb = item.GetComponent<PropertyButton>();
            if (pb == null)
            {
                pb = item.AddComponent<PropertyButton>();
            }
            // ResetIndex runs before SetKeyValue binds the key, the value and the door to the
            // button.
            pb.ResetIndex();
            pb.SetKeyValue(k, v, p);
            CommandManager.Instance.DirtyScene = true;
        }


        private void ResetPropertyButtons()
        {
            // Destroy takes effect only at the end of the frame. DetachChildren then empties the
            // container at once, so the old buttons stay out of childCount and out of the new
            // list.
            for (int index = 0; index < this.propertyItemTrans.childCount; index++)
            {
                Object.Destroy(this.propertyItemTrans.GetChild(index).gameObject);
            }
            this.propertyItemTrans.DetachChildren();
            // One button for each entry of door.propertyDict, in its enumeration order.
            foreach (KeyValuePair<string, string> pair in door.propertyDict)
            {
                this.AddPropertyButton(pair.Key, pair.Value, door);
            }
        }
    }
}
