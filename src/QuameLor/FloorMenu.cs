/*
 * Drives the floor's context menu and its parameter panel, which edit the owning room's user ID
 * and name and the floor's tile size, tile offset, height above the room and tile angle. Numeric
 * edits are applied to the floor live, as the user types. Values captured when the menu or panel
 * opens act as the baseline. When the panel closes, AcceptModify compares the current values with
 * that baseline and commits one grouped command carrying the old values. The fillingParamText flag
 * stops the panel's own text filling from being read back as user edits.
 */
using System;
using Dranonor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuameLor
{
    public class FloorMenu : BaseMenu
    {
        /// <summary>
        /// Language-specific variants of the parameter panel; Init copies one of them into
        /// panelParam.
        /// </summary>
        public GameObject panelParam_cn;
        public GameObject panelParam_en;
        public GameObject panelParam;
        public Toggle toggleParam;
        public Toggle hideToggle;
        /// <summary>
        /// These input references are replaced in Init with the inputs found under the chosen
        /// panel, unless that panel is null.
        /// </summary>
        public InputField txtUserID;
        public InputField txtName;
        public InputField txtTexW;
        public InputField txtTexH;
        public InputField txtOffX;
        public InputField txtOffY;
        public InputField txtAbove;
        public InputField txtRot;
        protected Toggle tglViewPick;
        private Floor floor;

        /// <summary>
        /// Baseline values taken in Show and OnParam; AcceptModify compares against them and passes
        /// them to the commands.
        /// </summary>
        private string oldUserID;
        private string oldName;
        private Vector2 oldGridSize;
        private Vector2 oldGridOffset;
        private float oldAboveHeight;
        private float oldRotAngle;
        private bool oldShow;
        /// <summary>
        /// True only while OnParam writes formatted numbers into the inputs, so the numeric change
        /// handlers ignore those writes.
        /// </summary>
        private bool fillingParamText;

        protected override void Init()
        {
            base.Init();

            menuTag = "Floor";

            // Any language other than "cn" gets the English panel.
            if (Language.language == "cn")
                panelParam = panelParam_cn;
            else
                panelParam = panelParam_en;

            // With no panel, the inputs keep their inspector values and no listeners are added, so
            // the parameter editing is inactive.
            if (panelParam == null)
                return;

            txtUserID = panelParam.transform.FindChild("txt_userID/input").GetComponent<InputField>();
            txtName = panelParam.transform.Find("txt_name/input").GetComponent<InputField>();
            txtTexW = panelParam.transform.Find("txt_texW/input").GetComponent<InputField>();
            txtTexH = panelParam.transform.Find("txt_texH/input").GetComponent<InputField>();
            txtOffX = panelParam.transform.Find("txt_offX/input").GetComponent<InputField>();
            txtOffY = panelParam.transform.Find("txt_offY/input").GetComponent<InputField>();
            txtAbove = panelParam.transform.Find("txt_above/input").GetComponent<InputField>();
            txtRot = panelParam.transform.Find("txt_rot/input").GetComponent<InputField>();
            tglViewPick = panelParam.transform.FindChild("tgl_viewPickup").GetComponent<Toggle>();

            // The user ID listens on end of edit rather than on every change, so the uniqueness
            // lookup and command run once per edit, not per keystroke.
            txtUserID.onEndEdit.AddListener(OnUserIDChange);
            // The remaining inputs apply on every change, so the floor updates while the user
            // types.
            txtName.onValueChange.AddListener(OnChangeName);
            txtTexH.onValueChange.AddListener(OnChangeTextureHeight);
            txtTexW.onValueChange.AddListener(OnChangeTextureWidth);
            txtOffX.onValueChange.AddListener(OnChangeOffsetX);
            txtOffY.onValueChange.AddListener(OnChangeOffsetY);
            txtAbove.onValueChange.AddListener(OnChangeAbove);
            txtRot.onValueChange.AddListener(OnChangeRotation);

            tglViewPick.onValueChanged.AddListener(OnViewSelect);
        }

        /// <summary>
        /// The parameter panel starts hidden and is only opened through OnParam.
        /// </summary>
        void Start()
        {
            if (panelParam)
                panelParam.SetActive(false);
        }

        public override bool Show(bool show, BaseObject obj)
        {
            base.Show(show, obj);

            // Closes any panel left open from a previous target before the new floor is bound.
            CloseParamPanel();
            if (show)
            {
                floor = obj as Floor;
                if (floor == null)
                    Debug.Log("floor == null");

                // Snapshots the room and floor state at selection time as the undo baseline.
                oldName = floor.GetRoom().name;
                oldGridSize = floor.BlockSize;
                oldGridOffset = floor.BlockOffset;
                oldAboveHeight = floor.Height;
                oldRotAngle = floor.BlockAngle;
                oldShow = floor.StateShow;
                hideToggle.isOn = oldShow;
            }
            else
                floor = null;

            return show;
        }

        /// <summary>
        /// Gets the point under the mouse on a horizontal plane at the room centre, raised by the
        /// floor height. For example, with centre (2, 0, 3) and height 0.1, the plane is y = 0.1.
        /// If the ray misses the plane, for example when parallel to it, the raised centre itself
        /// is returned.
        /// </summary>
        public override Vector3 GetWorldPos()
        {
            if (floor == null)
            {
                return base.GetWorldPos();
            }
            Vector3 one = floor.GetRoom().Center;
            one.y += floor.Height;
            Plane plan = new Plane(Vector3.up, one);
            float dis;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            Vector3 rst = one;
            if (plan.Raycast(ray, out dis))
                rst = ray.GetPoint(dis);

            return rst;
        }

        void CloseParamPanel()
        {
            // Turning the toggle off is what closes the panel, rather than deactivating it here,
            // so the panel only changes when it is actually open.
            if (panelParam && panelParam.activeSelf)
                toggleParam.isOn = false;
        }

        /// <summary>
        /// The edits are already on the floor, so the commands are built from the saved old values
        /// together with the live objects. Both commands go into a single "floorParam" group
        /// between Begin and Commit.
        /// </summary>
        void AcceptModify()
        {
            if (floor == null)
                return;

            if (NeedUpdate())
            {
                CommandManager.Instance.Begin("floorParam");
                CommandManager.Instance.Push(new CmdRoomParam(floor.GetRoom(), oldName));
                CommandManager.Instance.Push(new CmdFloorParam(floor, oldGridSize, oldGridOffset, oldAboveHeight, oldRotAngle, oldShow));
                CommandManager.Instance.Commit();
            }
        }

        /// <summary>
        /// Returns true if any compared field differs from its baseline. StateShow is not part of
        /// this check.
        /// </summary>
        bool NeedUpdate()
        {
            return !(oldUserID == floor.GetRoom().UserID &&
                    oldName == floor.GetRoom().name &&
                    oldGridSize == floor.BlockSize &&
                    oldGridOffset == floor.BlockOffset &&
                    oldAboveHeight == floor.Height &&
                    oldRotAngle == floor.BlockAngle);
        }

        /// <summary>
        /// Bound to the parameter toggle. Turning it on opens the panel at the dialog position and
        /// fills it from the current room and floor. Turning it off commits the edits and hides the
        /// panel at the end of the frame.
        /// </summary>
        public void OnParam(Toggle toggle)
        {
            if (toggle.isOn)
            {
                RectTransform rt = panelParam.transform as RectTransform;
                rt.anchoredPosition = GetDialogPos(rt);
                panelParam.SetActive(true);
                Room room = floor.GetRoom();
                oldName = room.name;
                oldUserID = room.UserID;
                txtName.text = string.IsNullOrEmpty(oldName) ? string.Empty : room.name;
                txtUserID.text = string.IsNullOrEmpty(oldUserID) ? string.Empty : room.UserID;

                // Setting the text fires onValueChange. Without the guard, the two-decimal
                // rounding would be written back, for example a width of 0.333 would become 0.33
                // through the "0.33" text.
                fillingParamText = true;
                oldGridSize = floor.BlockSize;
                txtTexW.text = oldGridSize.x.ToString("F2");
                txtTexH.text = oldGridSize.y.ToString("F2");

                oldGridOffset = floor.BlockOffset;
                txtOffX.text = oldGridOffset.x.ToString("F2");
                txtOffY.text = oldGridOffset.y.ToString("F2");

                oldAboveHeight = floor.Height;
                txtAbove.text = oldAboveHeight.ToString("F2");

                oldRotAngle = floor.BlockAngle;
                txtRot.text = oldRotAngle.ToString("F2");
                fillingParamText = false;

                // Syncs the pickable toggle with the stored display setting for this floor's ID.
                tglViewPick.isOn = SceneLoader.Instance.GetDisplaySetting().GetPickable(floor.ID);
            }
            else
            {
                AcceptModify();
                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(panelParam));
            }
        }

        public void OnHide(Toggle toggle)
        {
            CloseParamPanel();
            // Writes StateShow only when it actually differs from the toggle.
            if (toggle.isOn != floor.StateShow)
                floor.StateShow = toggle.isOn;
        }

        public void OnEntry()
        {
            CommandManager.Instance.Execute(new CmdChangeObjectLevel(floor.GetRoom()));
        }

        /// <summary>
        /// Trims the input first. An empty ID clears the room's ID. A non-empty ID is assigned only
        /// if no object has it yet. If a different object already owns it, the text reverts to the
        /// room's current ID, a three-second message names the clash, and a ColorFlash is added to
        /// the other object. If the owner is this room, nothing happens.
        /// </summary>
        public void OnUserIDChange(string newID)
        {
            string newId = newID.Trim();
            if (string.IsNullOrEmpty(newId))
            {
                // Skips the command when the room's ID already equals the empty string.
                if (floor.GetRoom().UserID != newId)
                    CommandManager.Instance.Execute(new CmdChangeUserID(floor.GetRoom(), string.Empty));
            }
            else
            {
                BaseObject bo = UserObjectManager.Instance.FindObject(newId);
                if (bo == null)
                {
                    if (floor.GetRoom().UserID != newId)
                        CommandManager.Instance.Execute(new CmdChangeUserID(floor.GetRoom(), newId));
                }
                else if (bo != (floor.GetRoom()))
                {
                    txtUserID.text = string.IsNullOrEmpty(floor.GetRoom().UserID) ? string.Empty : floor.GetRoom().UserID;
                    InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + newId, 3.0f);
                    ColorFlash flash = bo.gameObject.AddComponent<ColorFlash>();
                    flash.id = bo.ID;
                }
            }
        }

        /// <summary>
        /// Empty text or text that does not parse, such as "-" mid-typing, leaves the floor
        /// unchanged. A valid number replaces only the X component, and the room is rebuilt.
        /// </summary>
        void OnChangeTextureWidth(string input)
        {
            if (fillingParamText || string.IsNullOrEmpty(input))
                return;
            float number;
            if (float.TryParse(input, out number))
            {
                Vector2 b = floor.BlockSize;
                b.x = number;
                floor.BlockSize = b;
                floor.GetRoom().Build();
            }
        }

        /// <summary>
        /// Same as the width handler, but for the Y component of BlockSize.
        /// </summary>
        void OnChangeTextureHeight(string input)
        {
            if (fillingParamText || string.IsNullOrEmpty(input))
                return;
            float number;
            if (float.TryParse(input, out number))
            {
                Vector2 b = floor.BlockSize;
                b.y = number;
                floor.BlockSize = b;
                floor.GetRoom().Build();
            }
        }

        /// <summary>
        /// Offset changes are assigned without a room rebuild, unlike size and height.
        /// </summary>
        void OnChangeOffsetX(string input)
        {
            if (fillingParamText || string.IsNullOrEmpty(input))
                return;
            float number;
            if (float.TryParse(input, out number))
            {
                Vector2 b = floor.BlockOffset;
                b.x = number;
                floor.BlockOffset = b;
            }
        }

        void OnChangeOffsetY(string input)
        {
            if (fillingParamText || string.IsNullOrEmpty(input))
                return;
            float number;
            if (float.TryParse(input, out number))
            {
                Vector2 b = floor.BlockOffset;
                b.y = number;
                floor.BlockOffset = b;
            }
        }

        /// <summary>
        /// Height changes rebuild the room; rotation changes below do not.
        /// </summary>
        void OnChangeAbove(string input)
        {
            if (fillingParamText || string.IsNullOrEmpty(input))
                return;
            float number;
            if (float.TryParse(input, out number))
            {
                floor.Height = number;
                floor.GetRoom().Build();
            }
        }

        void OnChangeRotation(string input)
        {
            if (fillingParamText || string.IsNullOrEmpty(input))
                return;
            float number;
            if (float.TryParse(input, out number))
            {
                floor.BlockAngle = number;
            }
        }
        /// <summary>
        /// Unguarded and unparsed: every change, including OnParam's own fill, is written straight
        /// to the room's name.
        /// </summary>
        void OnChangeName(string input)
        {
            floor.GetRoom().name = input;
        }

        /// <summary>
        /// Stores pickability per object ID in the scene's display settings.
        /// </summary>
        public void OnViewSelect(bool togle)
        {
            SceneLoader.Instance.GetDisplaySetting().SetPickable(floor.ID, togle);
        }
    }


}
