/*
 * Drives the property menu for a multi-selection of doors and windows. Show stores every
 * DoorOrWindow in Selector's selected list in selObjs, together with its decorate parameters, and
 * skips other object types. The numeric, type and open handlers apply one value to every stored
 * door and call Build on each. After the numeric edits, RebuildWalls refreshes each affected wall
 * once. The panel opens with blank fields, so no door changes until the user types.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Dranonor;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace QuameLor
{
    //门窗属性菜单
    public class DoorMuiltMenu : BaseMenu
    {
        public GameObject panelParam_cn;
        public GameObject panelParam_en;
        public GameObject panelParam;
        /// <summary>
        /// OnParam reads isOn from the toggle it receives. CloseParamPanel turns this toggle off to
        /// close the panel.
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
        /// Set while the panel's opening resets the open toggle, so OnChangeOpen ignores that event.
        /// </summary>
        private bool first;

        /// <summary>
        /// Keys are the selected doors. Values are their parameters as captured when Show last ran.
        /// </summary>
        Dictionary<DoorOrWindow, DoorOrWinDecorateParam> selObjs = new Dictionary<DoorOrWindow, DoorOrWinDecorateParam>();    //保存原来的参数

        /// <summary>
        /// Uses the same panel choice and lookup paths as the single-door menu, with a different
        /// menuTag.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            menuTag = "MuiltDoor";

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

        void Start()
        {
            panelParam.SetActive(false);
        }

        /// <summary>
        /// Any open panel is closed before selObjs is rebuilt, so AcceptModify still sees the
        /// previous set.
        /// </summary>
        public override bool Show(bool show, BaseObject obj)
        {
            base.Show(show, obj);

            CloseParamPanel();

            if (show)
            {
                selObjs.Clear();
                for (int i = 0; i < Selector.Instance.SelectedList.Count; i++)
                {
                    // Selected objects that are not doors give null from the as cast and are
                    // skipped.
                    DoorOrWindow door = Selector.Instance.SelectedList[i] as DoorOrWindow;
                    if (door != null)
                    {
                        selObjs.Add(door, door.GetDecorateParam());
                    }
                }
            }
            else
            {
                selObjs.Clear();
            }

            return show;
        }

        void CloseParamPanel()
        {
            if (panelParam.activeSelf)
            {
                toggleParam.isOn = false;
            }
        }

        /// <summary>
        /// The snapshots come from Show, not from panel opening. Any change made since the menu
        /// appeared therefore counts.
        /// </summary>
        void AcceptModify()
        {
            foreach (var item in selObjs)
            {
                DoorOrWinDecorateParam newParam = item.Key.GetDecorateParam();
                if (NeedUpdate(item.Value, newParam))
                {
                    
                }
            }
        }

        bool NeedUpdate(DoorOrWinDecorateParam d1, DoorOrWinDecorateParam d2)
        {
            return !(d1.IsClosed == d2.IsClosed && d1.Size == d2.Size && d1.OpenDirIndex == d2.OpenDirIndex && d1.BundleID == d2.BundleID && d1.SuspendPercent == d2.SuspendPercent && d1.IsWindow == d2.IsWindow);
        }

        void RebuildWalls()
        {
            // HashSet.Add returns false for a wall already seen, so that wall is not rebuilt
            // again. For example, three doors on two walls cause two rebuilds.
            HashSet<Wall> walls = new HashSet<Wall>();
            foreach (var item in selObjs)
            {
                if (walls.Add(item.Key.AttachWall))
                    item.Key.AttachWall.BuildAboutDoorOrWinsInfo();
            }
        }

        /// <summary>
        /// Opening clears the numeric fields instead of showing one door's values, because the
        /// doors may differ. The toggle reset may raise OnChangeOpen, which first tells it to
        /// ignore. The flag is lowered right after in case no event fired because the toggle was
        /// already off.
        /// </summary>
        public void OnParam(Toggle toggle)
        {
            if (toggle.isOn)
            {
                RectTransform rect = panelParam.transform as RectTransform;
                rect.anchoredPosition = GetDialogPos(rect);

                panelParam.SetActive(true);

                // Empty text makes the value-change handlers return at once, so clearing the
                // fields does not touch any door.
                txtAbove.text = string.Empty;
                txtWidth.text = string.Empty;
                txtHeight.text = string.Empty;
                txtThick.text = string.Empty;
                first = true;
				tglOpen.isOn = false;
                first = false;
            }
            else
            {
                AcceptModify();

				StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(panelParam));
            }
        }

        public void OnCopy()
        {

        }

        public void OnDelete()
        {
            // Closes the panel, then forgets the selection, so later handlers loop over nothing.
            CloseParamPanel();

            selObjs.Clear();
        }

        public void OnUserIDChange(string newID)
        {

        }

        /// <summary>
        /// The limit is checked against every door and its own wall, and the same height is then
        /// applied to every door.
        /// </summary>
        private void OnChangeAbove(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }

            float height;
            if (float.TryParse(input, out height))
            {
                DoorOrWindow door = null;
                bool exceed = false;
                // Unlike the single-door check, h adds the plain door height with no slope
                // projection. One failing door blocks the change for all of them. For example,
                // input 1.0 with doors of 2.1 and 1.8 on walls of height 3.0 gives 3.1 for the
                // first door, so neither door changes.
                foreach (var item in selObjs)
                {
                    door = item.Key;
                    float h = height + door.Size.y;
                    if (h > door.AttachWall.Height || height < 0f)
                        exceed = true;
                }

                if (exceed)
                {
                    PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.ExceedHeight));
                    return;
                }

                PromptPanel.Instance.ShowInfo(string.Empty);

                foreach (var item in selObjs)
                {
                    item.Key.Suspend = height;
                    item.Key.Build();

                    door = item.Key;
                }

                // Each wall holding a selected door is rebuilt once.
                RebuildWalls();
            }
        }

        private void OnChangeWidth(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }
            float width;
            if (float.TryParse(input, out width))
            {
                // Only negative input is rejected. Any non-negative width is applied to every
                // selected door.
                if (width < 0f)
                {
                    PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.ExceedHeight));
                    return;
                }

                PromptPanel.Instance.ShowInfo(string.Empty);

                DoorOrWindow door = null;
                foreach (var item in selObjs)
                {
                    // Each door's own Size is copied, so every door keeps its own Y and Z while X
                    // is overwritten with the shared value.
                    Vector3 s = item.Key.Size;
                    s.x = width;
                    item.Key.Size = s;
                    item.Key.Build();

                    door = item.Key;
                }

                RebuildWalls();
            }
        }

        private void OnChangeHeight(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }
            float height;
            if (float.TryParse(input, out height))
            {
                // Works like the width handler, but on Y. Each door keeps its own X and Z.
                if (height < 0f)
                {
                    PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.ExceedHeight));
                    return;
                }

                PromptPanel.Instance.ShowInfo(string.Empty);

                DoorOrWindow door = null;
                foreach (var item in selObjs)
                {
                    Vector3 s = item.Key.Size;
                    s.y = height;
                    item.Key.Size = s;
                    item.Key.Build();

                    door = item.Key;
                }

                RebuildWalls();
            }
        }

        private void OnChangeThick(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }
            float thick;
            if (float.TryParse(input, out thick))
            {
                // Works like the width handler, but on Z. Each door keeps its own X and Y.
                if (thick < 0f)
                {
                    PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.ExceedHeight));
                    return;
                }

                PromptPanel.Instance.ShowInfo(string.Empty);

                DoorOrWindow door = null;
                foreach (var item in selObjs)
                {
                    Vector3 s = item.Key.Size;
                    s.z = thick;
                    item.Key.Size = s;
                    item.Key.Build();

                    door = item.Key;
                }

                RebuildWalls();
            }
        }

        private void OnClickType()
        {
            // ChangeOpenDir is called once per door from that door's current state. The doors are
            // not set to one shared direction.
            foreach (var item in selObjs)
            {
                item.Key.ChangeOpenDir();
            }
        }

        /// <summary>
        /// While first is set, the event raised by OnParam's reset is swallowed and the flag is
        /// cleared. Otherwise closed doors are opened, or open doors closed, to match the toggle.
        /// Doors that already match are left alone.
        /// </summary>
        void OnChangeOpen(bool toggle)
        {
            if (first)
            {
                first = false;

                return;
            }

            foreach (var item in selObjs)
            {
                if (toggle)
                {
                    if (item.Key.IsClosed)
                    {
                        item.Key.Open();
                    }
                }
                else
                {
                    if (!item.Key.IsClosed)
                    {
                        item.Key.Close();
                    }
                }
            }
        }
    }
}
