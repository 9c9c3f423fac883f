/*
 * Drives a menu that edits several selected doors or windows together. Show snapshots each
 * selected DoorOrWindow with its decorate parameters in selObjs. The parameter panel's input
 * handlers then apply typed values straight to every selected object, rebuild each one, and
 * rebuild each affected wall once. When the panel toggle turns off, AcceptModify compares every
 * snapshot with the object's current parameters and records one change command per object that
 * differs. Init has to run before Start and Show, because it picks the language panel and binds
 * the fields that those methods use.
 */
using System.Collections.Generic;
using Dranonor;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GallaTo
{
    public class DoorMuiltMenu : BaseMenu
    {
        public GameObject panelParam_cn;
        public GameObject panelParam_en;

        public GameObject panelParam;


        public Toggle toggleParam;

        public InputField txtUserID;
        public InputField txtAbove;
        public InputField txtWidth;
        public InputField txtHeight;
        public InputField txtThick;
        public Button btnType;
        public Toggle tglOpen;

        /// <summary>
        /// Keys are the selected doors or windows and values are their parameters as captured in
        /// Show. These snapshots are the "before" state that AcceptModify compares against, and
        /// they are only filled in Show.
        /// </summary>
        Dictionary<DoorOrWindow, DoorOrWinDecorateParam> selObjs = new Dictionary<DoorOrWindow, DoorOrWinDecorateParam>();
        /// <summary>
        /// Raised around the programmatic reset of tglOpen in OnParam, so that OnChangeOpen can
        /// drop that one event instead of opening or closing the selection.
        /// </summary>
        bool first;

        public DoorMuiltMenu()
        {

        }

        /// <summary>
        /// Picks the Chinese panel when Language.language is "cn" and the English one otherwise,
        /// then finds each control by child path under it. The child paths must match the panel
        /// hierarchy, because Find returns null for a missing child and the GetComponent call on it
        /// then throws. The size and height fields listen on every keystroke, while the user ID
        /// field listens only on end of edit.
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

        /// <summary>
        /// Hides whichever panel Init chose, so Init must already have assigned panelParam.
        /// </summary>
        void Start()
        {
            panelParam.SetActive(false);
        }
        public override bool Show(bool show, BaseObject obj)
        {
            base.Show(show, obj);
            // Runs before selObjs is cleared, so anything that reacts to toggleParam turning off
            // still sees the previous selection.
            CloseParamPanel();
            if (show)
            {
                selObjs.Clear();
                // Only DoorOrWindow entries of the selection are kept and other object types are
                // skipped. Dictionary.Add throws on a duplicate key, so each object may appear
                // only once in SelectedList.
                for (int i = 0; i < Selector.Instance.SelectedList.Count; i++)
                {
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
            // Returns the show argument unchanged, whatever the selection held.
            return show;
        }


        //关闭前面的参数面板
        void CloseParamPanel()
        {
            if (panelParam.activeSelf)
                toggleParam.isOn = false;
        }

        /// <summary>
        /// Reads each object's current parameters and pushes a CmdChangeDoorOrWinParam with the
        /// object, its Show-time snapshot and the new values. Objects whose values match their
        /// snapshot add no command.
        /// </summary>
        void AcceptModify()
        {
            foreach (KeyValuePair<DoorOrWindow, DoorOrWinDecorateParam> objs in selObjs)
            {
                DoorOrWinDecorateParam param = objs.Key.GetDecorateParam();
                if (NeedUpdate(objs.Value, param))
                {
                    CommandManager.Instance.Push(new CmdChangeDoorOrWinParam(objs.Key, objs.Value, param));
                }
            }
        }
        /// <summary>
        /// Returns true as soon as any one of the six compared fields differs between the two
        /// parameter sets.
        /// </summary>
        bool NeedUpdate(DoorOrWinDecorateParam d1, DoorOrWinDecorateParam d2)
        {
            return !(d1.IsClosed == d2.IsClosed &&
                   d1.Size == d2.Size &&
                   d1.OpenDirIndex == d2.OpenDirIndex &&
                   d1.BundleID == d2.BundleID &&
                   d1.SuspendPercent == d2.SuspendPercent &&
                   d1.IsWindow == d2.IsWindow);
        }
        /// <summary>
        /// HashSet.Add returns false for a wall already seen, so if three selected doors share one
        /// wall, that wall runs BuildAboutDoorOrWinsInfo once, not three times.
        /// </summary>
        void RebuildWalls()
        {
            HashSet<Wall> walls = new HashSet<Wall>();
            foreach (KeyValuePair<DoorOrWindow, DoorOrWinDecorateParam> objs in selObjs)
            {
                Wall wall = objs.Key.AttachWall;
                if (walls.Add(wall))
                    wall.BuildAboutDoorOrWinsInfo();
            }
        }
        //编辑上部面板相关
        public void OnParam(Toggle toggle)
        {
            // On opening, the panel is placed and shown and the four numeric fields are cleared.
            // On closing, pending edits are committed by AcceptModify before the panel closes at
            // the end of the frame.
            if (toggle.isOn)
            {
                RectTransform rtf = panelParam.transform as RectTransform;
                rtf.anchoredPosition = GetDialogPos(rtf);
                panelParam.SetActive(true);

                // Clearing these fields raises their change events with an empty string, which
                // every handler returns on, so no object is altered.
                txtAbove.text = string.Empty;
                txtWidth.text = string.Empty;
                txtHeight.text = string.Empty;
                txtThick.text = string.Empty;
                // OnChangeOpen skips the toggle event raised by resetting the toggle.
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
            CloseParamPanel();
            CommandManager.Instance.Begin("del mutil doorOrwin");
            foreach (KeyValuePair<DoorOrWindow, DoorOrWinDecorateParam> objs in selObjs)
            {
                CommandManager.Instance.Execute(new CmdDestroyDoorOrWin(objs.Key));
            }
            CommandManager.Instance.Commit();
            selObjs.Clear();

        }

        //改变ID
        public void OnUserIDChange(string newID)
        {           
        }
        void OnChangeAbove(string input)
        {
            // An empty field returns without touching the prompt, so a warning from an earlier
            // value stays visible.
            if (string.IsNullOrEmpty(input))
            {
                return;
            }
            float height;
            // Text that does not parse, such as a lone "-", is ignored until a valid number is
            // typed.
            if (float.TryParse(input, out height))
            {
                DoorOrWindow door = null;
                bool exceed = false;
                foreach (var item in selObjs)
                {
                    door = item.Key;
                    // The range is checked against every selected object and its own wall. For
                    // example, with a wall height of 3.0 and a door height of 2.1, values from 0
                    // up to 0.9 pass.
                    float upHight = height + door.Size.y;
                    if (upHight > door.AttachWall.Height || height < 0f)
                        exceed = true;
                }
                // If any single object would break the limit, no object is changed.
                if (exceed)
                {
                    PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.ExceedHeight));
                    return;
                }
                else
                {
                    // Clears a warning left by an earlier rejected value.
                    PromptPanel.Instance.ShowInfo(string.Empty);
                }
                foreach (KeyValuePair<DoorOrWindow, DoorOrWinDecorateParam> objs in selObjs)
                {
                    objs.Key.Suspend = height;
                    objs.Key.Build();
                    door = objs.Key;
                }
                // Each wall holding a selected object rebuilds its door and window information
                // once, after all objects are rebuilt.
                RebuildWalls();
            }
        }
        void OnChangeWidth(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }
            float width;
            if (float.TryParse(input, out width))
            {
                // Only negatives are rejected, and they reuse the height warning text. Zero is
                // accepted.
                if (width < 0f)
                {
                    PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.ExceedHeight));
                    return;
                }
                else
                {
                    PromptPanel.Instance.ShowInfo(string.Empty);
                }
                DoorOrWindow door = null;
                foreach (KeyValuePair<DoorOrWindow, DoorOrWinDecorateParam> objs in selObjs)
                {
                    // Only x is replaced, and each object keeps its own y and z. For example, a
                    // size of (0.9, 2.1, 0.2) with the input "1.2" becomes (1.2, 2.1, 0.2).
                    Vector3 size = objs.Key.Size;
                    size.x = width;
                    objs.Key.Size = size;
                    objs.Key.Build();
                    door = objs.Key;
                }
                // Rebuilds the door and window information of every wall that holds a selected
                // object.
                RebuildWalls();
            }
        }
        /// <summary>
        /// Sets only the y of each size. Unlike OnChangeAbove, the result is not checked against
        /// the wall height.
        /// </summary>
        void OnChangeHeight(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }
            float height;
            if (float.TryParse(input, out height))
            {
                if (height < 0f)
                {
                    PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.ExceedHeight));
                    return;
                }
                else
                {
                    PromptPanel.Instance.ShowInfo(string.Empty);
                }
                DoorOrWindow door = null;
                foreach (KeyValuePair<DoorOrWindow, DoorOrWinDecorateParam> objs in selObjs)
                {
                    Vector3 size = objs.Key.Size;
                    size.y = height;
                    objs.Key.Size = size;
                    objs.Key.Build();
                    door = objs.Key;
                }
                RebuildWalls();
            }
        }
        /// <summary>
        /// Sets only the z of each size. Negatives are rejected as in the width handler.
        /// </summary>
        void OnChangeThick(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }
            float thick;
            if (float.TryParse(input, out thick))
            {
                if (thick < 0f)
                {
                    PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.ExceedHeight));
                    return;
                }
                else
                {
                    PromptPanel.Instance.ShowInfo(string.Empty);
                }
                DoorOrWindow door = null;
                foreach (KeyValuePair<DoorOrWindow, DoorOrWinDecorateParam> objs in selObjs)
                {
                    Vector3 size = objs.Key.Size;
                    size.z = thick;
                    objs.Key.Size = size;
                    objs.Key.Build();
                    door = objs.Key;
                }
                RebuildWalls();
            }
        }

        /// <summary>
        /// Changes the opening direction at once and records no command here. The change is
        /// recorded when AcceptModify later sees OpenDirIndex differ from the snapshot.
        /// </summary>
        void OnClickType()
        {
            foreach (KeyValuePair<DoorOrWindow, DoorOrWinDecorateParam> objs in selObjs)
            {
                objs.Key.ChangeOpenDir();

            }
        }
        void OnChangeOpen(bool toggle)
        {
            // Consumes the flag so that only the one suppressed event is skipped.
            if (first)
            {
                first = false;
                return;
            }
            foreach (KeyValuePair<DoorOrWindow, DoorOrWinDecorateParam> objs in selObjs)
            {
                // Only closed objects are opened and only open ones are closed, so a mixed
                // selection ends up uniform.
                if (toggle)
                {
                    if (objs.Key.IsClosed)
                        objs.Key.Open();
                }
                else
                {
                    if (!objs.Key.IsClosed)
                        objs.Key.Close();
                }
            }
        }
    }
}
