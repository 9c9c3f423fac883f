/*
 * Drives the property menu for one selected door or window. Init picks the Chinese or English
 * parameter panel by Language.language, finds its input fields, button and toggle by child path,
 * and wires their events, replacing whatever those public fields held. Show binds the shown object
 * as the door. OnParam fills the fields from the door when the parameter toggle turns on. Each
 * numeric edit parses the text, checks a limit, writes the value onto the door, calls Build, and
 * then rebuilds the attached wall's door and window info. The handlers use the controls Init found
 * and read the door that Show bound.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Dranonor;

namespace QuameLor
{
    //门窗属性菜单
    public class DoorMenu : BaseMenu
    {
        /// <summary>
        /// Both language variants come from the scene. Init copies one of them into panelParam, and
        /// every other method uses panelParam.
        /// </summary>
        public GameObject panelParam_cn;
        public GameObject panelParam_en;
        public GameObject panelParam;
        /// <summary>
        /// OnParam reads isOn from the toggle it receives to decide between opening and closing.
        /// CloseParamPanel turns this toggle off instead of hiding the panel directly.
        /// </summary>
        public Toggle toggleParam;

        public InputField txtUserID;    //用户自定义编码
        public InputField txtAbove;     //离地高度
        public InputField txtWidth;
        public InputField txtHeight;
        public InputField txtThick;
        public Button btnType;			//开启动线类型
		public Toggle tglOpen;			//是否开启开门动画

        /// <summary>
        /// Show sets this from the shown object. It is null while hidden, after OnDelete, or when
        /// the object is not a DoorOrWindow.
        /// </summary>
        DoorOrWindow door;
        /// <summary>
        /// OnParam takes this snapshot when the panel opens, and AcceptModify compares it with the
        /// door's current parameters when the panel closes.
        /// </summary>
        DoorOrWinDecorateParam oldParam;    //保存原来的参数

        /// <summary>
        /// The panel is chosen before the lookups because the Find paths are relative to it, so
        /// both variants need the same child names. The ID field commits on end-edit. The numeric
        /// fields react to every value change, so each typed character that parses is applied and
        /// rebuilt at once.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            menuTag = "DoorOrWindow";

            if (Language.language == "cn")
            {
                panelParam = panelParam_cn;
            }
            else
            {
                panelParam = panelParam_en;
            }

            txtUserID = panelParam.transform.Find("txt_userID/input").GetComponent<InputField>();
            txtAbove = panelParam.transform.Find("txt_above/input").GetComponent<InputField>();
            btnType = panelParam.transform.Find("txt_type/btn").GetComponent<Button>();
			tglOpen = panelParam.transform.Find("txt_open/onoff").GetComponent<Toggle>();
            txtWidth = panelParam.transform.Find("txt_size_w/input").GetComponent<InputField>();
            txtHeight = panelParam.transform.Find("txt_size_h/input").GetComponent<InputField>();
            txtThick = panelParam.transform.Find("txt_size_t/input").GetComponent<InputField>();

            txtUserID.onEndEdit.AddListener(OnUserIDChange);
            txtAbove.onValueChange.AddListener(OnChangeAbove);
            txtWidth.onValueChange.AddListener(OnChangeWidth);
            txtHeight.onValueChange.AddListener(OnChangeHeight);
            txtThick.onValueChange.AddListener(OnChangeThick);
            btnType.onClick.AddListener(OnClickType);
			tglOpen.onValueChanged.AddListener(OnChangeOpen);
        }

        /// <summary>
        /// The panel starts hidden and is shown only through OnParam.
        /// </summary>
        void Start()
        {
            panelParam.SetActive(false);
        }

        /// <summary>
        /// Any open parameter panel is closed before the door is replaced, so the close path still
        /// sees the previous door. Returns show unchanged.
        /// </summary>
        public override bool Show(bool show, BaseObject obj)
        {
            base.Show(show, obj);

            CloseParamPanel();

            if (show)
            {
                // The as cast gives null for objects that are not doors. That case is only logged,
                // and door stays null.
                door = obj as DoorOrWindow;
                if (door == null)
                {
                    Debug.Log("door == null");
                }
            }
            else
            {
                door = null;
            }

            return show;
        }

        /// <summary>
        /// Does nothing when the panel is already hidden.
        /// </summary>
        void CloseParamPanel()
        {
            if (panelParam.activeSelf)
            {
                toggleParam.isOn = false;
            }
        }

        /// <summary>
        /// Returns early when no door is bound. Otherwise it compares the snapshot from panel
        /// opening with the door's current decorate parameters.
        /// </summary>
        void AcceptModify()
        {
            if (door == null)
            {
                return;
            }

            DoorOrWinDecorateParam newParam = door.GetDecorateParam();
            if (NeedUpdate(oldParam, newParam))
            {

            }
        }

        /// <summary>
        /// A mismatch in any one of the six properties makes the result true. The result is false
        /// only when all six are equal.
        /// </summary>
        bool NeedUpdate(DoorOrWinDecorateParam d1, DoorOrWinDecorateParam d2)
        {
            return !(d1.IsClosed == d2.IsClosed && d1.Size == d2.Size && d1.OpenDirIndex == d2.OpenDirIndex && d1.BundleID == d2.BundleID && d1.SuspendPercent == d2.SuspendPercent && d1.IsWindow == d2.IsWindow);
        }

        /// <summary>
        /// Setting InputField.text raises its value-change event, so each number written here is
        /// passed back through its handler. Values are rounded to F2 first. For example, a width of
        /// 0.8567 is shown as 0.86 and written back to the door as 0.86.
        /// </summary>
        public void OnParam(Toggle toggle)
        {
            if (toggle.isOn)
            {
                RectTransform rect = panelParam.transform as RectTransform;
                rect.anchoredPosition = GetDialogPos(rect);

                panelParam.SetActive(true);

                txtUserID.text = string.IsNullOrEmpty(door.UserID) ? string.Empty : door.UserID;
                oldParam = door.GetDecorateParam();
                txtAbove.text = door.Suspend.ToString("F2");
                txtWidth.text = door.Size.x.ToString("F2");
                txtHeight.text = door.Size.y.ToString("F2");
                txtThick.text = door.Size.z.ToString("F2");
				// This raises OnChangeOpen, which does nothing because the new toggle value
				// already matches the door's state.
				tglOpen.isOn = !oldParam.IsClosed;
            }
            else
            {
                AcceptModify();

				// MiniMenu hides the panel at the end of the frame, after AcceptModify has run.
				StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(panelParam));
            }
        }

        public void OnCopy()
        {
            // The panel is closed first. The switch to the edit state happens only when a door is
            // bound.
            CloseParamPanel();

            if (door != null)
            {
                StateManager.Instance.ChangeState("EditDoorOrWinState");
            }
        }

        /// <summary>
        /// Only closes the panel and drops the reference. The door object itself is not changed
        /// here.
        /// </summary>
        public void OnDelete()
        {
            CloseParamPanel();

            door = null;
        }

        /// <summary>
        /// The ID is trimmed. An empty result clears the user ID through a command. A non-empty ID
        /// is applied only when no object owns it. If another object owns it, the field reverts to
        /// the door's ID, a message is shown, and that object gets a ColorFlash tagged with its ID.
        /// If the owner is this door, nothing happens.
        /// </summary>
        public void OnUserIDChange(string newID)
        {
            string newDataID = newID.Trim();
            if (string.IsNullOrEmpty(newDataID))
            {
                if (door.UserID != newDataID)
                {
                    CommandManager.Instance.Execute(new CmdChangeUserID(door, string.Empty));
                }

                return;
            }

            BaseObject obj = UserObjectManager.Instance.FindObject(newDataID);
            if (obj == null)
            {
                if (door.UserID != newDataID)
                {
                    CommandManager.Instance.Execute(new CmdChangeUserID(door, newDataID));
                }
            }
            else if (obj != door)
            {
                txtUserID.text = string.IsNullOrEmpty(door.UserID) ? string.Empty : door.UserID;

                if (InfoPushPanel.Instance != null)
                {
                    InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + newDataID, 3f);
                }
                else
                {
                    Debug.Log("存在同名的UserID : " + newDataID);
                }

                ColorFlash cf = obj.gameObject.AddComponent<ColorFlash>();
                cf.id = obj.ID;
            }
        }

        private void OnChangeAbove(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }

            float height;
            if (float.TryParse(input, out height))
            {
                // The check keeps h, the input height plus the door's height, between 0 and the
                // wall height. For a door on a slope, the vertical door height is projected onto
                // InclineDir and only the y of that projection is added. For example, wall 3.0,
                // door 2.1 and input 1.0 give h = 3.1, which is rejected.
                Wall wall = door.AttachWall;
                float h;
                // 跨坡门
                if (door.InclineDir != Vector3.zero)
                {
                    h = height + Vector3.Project(door.Size.y * Vector3.up, door.InclineDir).y;
                }
                else
                {
                    h = height + door.Size.y;
                }
                
                if (h > wall.Height || h < 0f)
                {
                    PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.ExceedHeight));
                    return;
                }

                // An empty message clears any earlier prompt.
                PromptPanel.Instance.ShowInfo(string.Empty);

                door.Suspend = height;
                door.Build();

                // The wall info is rebuilt after door.Build so it uses the door's new position.
                wall.BuildAboutDoorOrWinsInfo();
            }
        }

        /// <summary>
        /// Accepts widths from 0 to 100 inclusive. Out-of-range input shows the prompt and leaves
        /// the door unchanged.
        /// </summary>
        private void OnChangeWidth(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }
            float width;
            if (float.TryParse(input, out width))
            {
                Wall wall = door.AttachWall;

                // 门允许长度宽度限制value（val < 100）
                if (width < 0f || width >100f)
                {
                    PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.ExceedHeight));
                    return;
                }

                PromptPanel.Instance.ShowInfo(string.Empty);

                // Size is a Vector3 struct, so a copy is edited and the whole vector is assigned
                // back.
                Vector3 s = door.Size;
                s.x = width;
                door.Size = s;
                door.Build();

                wall.BuildAboutDoorOrWinsInfo();
            }
        }

        /// <summary>
        /// Works like the width handler, but on the Y component. This limit does not involve the
        /// wall height or Suspend.
        /// </summary>
        private void OnChangeHeight(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }
            float height;
            if (float.TryParse(input, out height))
            {
                Wall wall = door.AttachWall;

                if (height < 0f || height > 100f)
                {
                    PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.ExceedHeight));
                    return;
                }

                PromptPanel.Instance.ShowInfo(string.Empty);

                Vector3 s = door.Size;
                s.y = height;
                door.Size = s;
                door.Build();

                wall.BuildAboutDoorOrWinsInfo();
            }
        }

        /// <summary>
        /// Works like the width handler, but on the Z component.
        /// </summary>
        private void OnChangeThick(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }
            float thick;
            if (float.TryParse(input, out thick))
            {
                Wall wall = door.AttachWall;

                if (thick < 0f || thick > 100f)
                {
                    PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.ExceedHeight));
                    return;
                }

                PromptPanel.Instance.ShowInfo(string.Empty);

                Vector3 s = door.Size;
                s.z = thick;
                door.Size = s;
                door.Build();

                wall.BuildAboutDoorOrWinsInfo();
            }
        }

        private void OnClickType()
        {
            // Delegates to the door. No panel field is refreshed afterwards.
            door.ChangeOpenDir();
        }

		/// <summary>
		/// Open or Close is called only when the toggle differs from the door's current state, so a
		/// toggle that already matches does nothing.
		/// </summary>
		private void OnChangeOpen(bool toggle)
		{
			if (toggle && door.IsClosed)
			{
                door.Open();
			}
			else if (!toggle && !door.IsClosed)
			{
                door.Close();
			}
        }
    }
}
