/*
 * Right-click menu for a ceiling. Show binds the picked Ceiling and saves its block size, offset,
 * height, angle and visibility. The parameter panel's text handlers parse floats and write them
 * straight into the ceiling, rebuilding the room after size and height edits. When the parameter
 * toggle is switched off, AcceptModify compares the live values with the saved ones and, if any
 * differ, pushes one CmdFloorParam carrying the old values. The hide toggle changes the visibility
 * of the ceiling and its room's roof directly, with no command.
 */
using UnityEngine;
using UnityEngine.UI;
using Dranonor;
using QuameLor;

namespace QuameLor
{
    /// <summary>
    /// 吊顶右键菜单
    /// </summary>
    public class CeilingMenu : BaseMenu
    {
        /// <summary>
        /// Two language variants of the parameter panel; Init copies one of them into panelParam,
        /// which the rest of the class uses.
        /// </summary>
        public GameObject panelParam_cn;
        public GameObject panelParam_en;
        public GameObject panelParam;
        /// <summary>
        /// CloseParamPanel clears this toggle instead of deactivating the panel itself.
        /// </summary>
        public Toggle toggleParam;
        public Toggle hideToggle;
        /// <summary>
        /// These six fields are reassigned in Init from the chosen panel's children, so any values
        /// set in the Inspector are replaced.
        /// </summary>
        public InputField txtTexW;
        public InputField txtTexH;
        public InputField txtOffX;
        public InputField txtOffY;
        public InputField txtAbove;
        public InputField txtRot;

        private Ceiling ceiling;

        /// <summary>
        /// Saved in Show and again each time the panel opens; AcceptModify passes them to
        /// CmdFloorParam as the state before the edits.
        /// </summary>
        private Vector2 oldGridSize;
        private Vector2 oldGridOffset;
        private float oldAboveHeight;
        private float oldRotAngle;
        /// <summary>
        /// Visibility at Show time; it is copied to the hide toggle and handed to the command, but
        /// NeedUpdate does not compare it.
        /// </summary>
        private bool oldShow;
        /// <summary>
        /// True while OnParam writes the panel text, so the change handlers skip the events those
        /// writes raise.
        /// </summary>
        private bool fillingParamText;

        protected override void Init()
        {
            base.Init();
            menuTag = "Ceiling";

            // Any language value other than "cn" gets the English panel.
            if (Language.language == "cn")
            {
                panelParam = panelParam_cn;
            }
            else
            {
                panelParam = panelParam_en;
            }
            // Each path is relative to the chosen panel, so both language panels need the same
            // child names.
            txtTexW = panelParam.transform.Find("txt_texW/input").GetComponent<InputField>();
            txtTexH = panelParam.transform.Find("txt_texH/input").GetComponent<InputField>();
            txtOffX = panelParam.transform.Find("txt_offX/input").GetComponent<InputField>();
            txtOffY = panelParam.transform.Find("txt_offY/input").GetComponent<InputField>();
            txtAbove = panelParam.transform.Find("txt_above/input").GetComponent<InputField>();
            txtRot = panelParam.transform.Find("txt_rot/input").GetComponent<InputField>();

            // Bound to onValueChange, so every keystroke that leaves a parsable float is applied
            // to the ceiling at once.
            txtTexH.onValueChange.AddListener(OnChangeTextureHeight);
            txtTexW.onValueChange.AddListener(OnChangeTextureWidth);
            txtOffX.onValueChange.AddListener(OnChangeOffsetX);
            txtOffY.onValueChange.AddListener(OnChangeOffsetY);
            txtAbove.onValueChange.AddListener(OnChangeAbove);
            txtRot.onValueChange.AddListener(OnChangeRotation);

        }

        void Start()
        {
            // The panel starts hidden and is only shown from OnParam.
            panelParam.SetActive(false);
        }

        public override bool Show(bool show, BaseObject obj)
        {
            base.Show(show, obj);

            // This runs before ceiling is reassigned, so whatever clearing the toggle triggers
            // still sees the previous ceiling.
            CloseParamPanel();

            if (show)
            {
                ceiling = obj as Ceiling;
                if (ceiling == null)
                {
                    Debug.Log("ceiling == null");
                }

                oldGridSize = ceiling.BlockSize;
                oldGridOffset = ceiling.BlockOffset;
                oldAboveHeight = ceiling.Height;
                oldRotAngle = ceiling.BlockAngle;
                oldShow = ceiling.StateShow;
                // The toggle now matches the ceiling, so OnHide's comparison finds nothing to
                // change if this raises its event.
                hideToggle.isOn = oldShow;
            }
            else
            {
                ceiling = null;
            }
            return show;
        }

        public override Vector3 GetWorldPos()
        {
            if (ceiling == null)
            {
                return base.GetWorldPos();
            }
            // The menu sits at the mouse point on a horizontal plane at ceiling height over the
            // room centre. Example: a centre at y 0 with Height 2.8 gives a plane at y 2.8. If the
            // ray is parallel to the plane or points away from it, Raycast fails and the plane
            // point itself is returned.
            Vector3 planePos = ceiling.GetRoom().Center;
            planePos.y += ceiling.Height;
            Plane pl = new Plane(Vector3.up, planePos);
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            float hit;
            Vector3 pos = planePos;
            if (pl.Raycast(ray, out hit))
            {
                pos = ray.GetPoint(hit);
            }
            return pos;
        }

        /// <summary>
        /// 关闭参数面板
        /// </summary>
        void CloseParamPanel()
        {
            // Acts only while the panel is visible, so a hidden panel raises no toggle change.
            if (panelParam.activeSelf)
            {
                toggleParam.isOn = false;
            }
        }

        void AcceptModify()
        {
            if (ceiling == null)
            {
                return;
            }

            // The ceiling already holds the new values from the live handlers; the command gets
            // only the old ones.
            if (NeedUpdate())
            {
                CommandManager.Instance.Begin("floorParam");
                CommandManager.Instance.Push(new CmdFloorParam(ceiling, oldGridSize, oldGridOffset, oldAboveHeight, oldRotAngle, oldShow));
                CommandManager.Instance.Commit();
            }
        }

        bool NeedUpdate()
        {
            // Exact float equality: returning every field to its starting value skips the command,
            // and any leftover difference, however small, triggers it.
            return  !( oldGridSize == ceiling.BlockSize &&
                oldGridOffset == ceiling.BlockOffset &&
                oldAboveHeight == ceiling.Height &&
                oldRotAngle == ceiling.BlockAngle);
        }

        /// <summary>
        /// Switching on places the panel with GetDialogPos, shows it and fills it. Switching off
        /// commits the edits and closes the panel at the end of the frame.
        /// </summary>
        public void OnParam(Toggle toggle)
        {
            if (toggle.isOn)
            {
                RectTransform rt = panelParam.transform as RectTransform;
                rt.anchoredPosition = GetDialogPos(rt);
                panelParam.SetActive(true);

                // The snapshot is refreshed on each opening, so the undo step covers only edits
                // made while the panel was open. The text is set with "F2" while the change
                // handlers ignore it, so a stored size of 1.234 is shown as 1.23 but kept as is.
                fillingParamText = true;
                oldGridSize = ceiling.BlockSize;
                txtTexW.text = oldGridSize.x.ToString("F2");
                txtTexH.text = oldGridSize.y.ToString("F2");

                oldGridOffset = ceiling.BlockOffset;
                txtOffX.text = oldGridOffset.x.ToString("F2");
                txtOffY.text = oldGridOffset.y.ToString("F2");

                 oldAboveHeight = ceiling.Height;
                 txtAbove.text = oldAboveHeight.ToString("F2");

                oldRotAngle = ceiling.BlockAngle;
                txtRot.text = oldRotAngle.ToString("F2");
                fillingParamText = false;
            }
            else
            {
                AcceptModify();
                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(panelParam));
            }
        }

        public void OnHide(Toggle toggle)
        {
            // Closing the panel first commits any pending parameter edits before the visibility
            // changes.
            CloseParamPanel();
            if (toggle.isOn != ceiling.StateShow)
            {
                ceiling.StateShow = toggle.isOn;
                // The room's roof follows the ceiling's visibility.
                ceiling.GetRoom().GetRoof().StateShow = ceiling.StateShow;
            }
        }

        /// <summary>
        /// Empty or unparsable text is ignored and the last applied value stays. Example: typing
        /// "-" fails TryParse, so nothing changes until "-2".
        /// </summary>
        void OnChangeTextureWidth(string input)
        {
            if (fillingParamText || string.IsNullOrEmpty(input))
            {
                return;
            }

            float newValue;

            if (float.TryParse(input, out newValue))
            {
                Vector2 newGridSize = ceiling.BlockSize;
                newGridSize.x = newValue;
                ceiling.BlockSize = newGridSize;
                // Size and height changes rebuild the room; the offset and angle handlers do not
                // call Build.
                ceiling.GetRoom().Build();
            }

        }

        void OnChangeTextureHeight(string input)
        {
            if (fillingParamText || string.IsNullOrEmpty(input))
            {
                return;
            }

            float newValue;
            if (float.TryParse(input, out newValue))
            {
                Vector2 newGridSize = ceiling.BlockSize;
                newGridSize.y = newValue;
                ceiling.BlockSize = newGridSize;
                ceiling.GetRoom().Build();
            }
        }
        void OnChangeOffsetX(string input)
        {
            if (fillingParamText || string.IsNullOrEmpty(input))
            {
                return;
            }

            float newValue;
            if (float.TryParse(input, out newValue))
            {
                Vector2 newGridOffset = ceiling.BlockOffset;
                newGridOffset.x = newValue;
                // Only the offset is set here, with no room rebuild.
                ceiling.BlockOffset = newGridOffset;
            }
        }

        void OnChangeOffsetY(string input)
        {
            if (fillingParamText || string.IsNullOrEmpty(input))
            {
                return;
            }

            float newValue;
            if (float.TryParse(input, out newValue))
            {
                Vector2 newGridOffset = ceiling.BlockOffset;
                newGridOffset.y = newValue;
                ceiling.BlockOffset = newGridOffset;
            }
        }

        void OnChangeAbove(string input)
        {
            if (fillingParamText || string.IsNullOrEmpty(input))
            {
                return;
            }

            float newValue;
            if (float.TryParse(input, out newValue))
            {
                // Height changes the geometry, so the room is rebuilt.
                ceiling.Height = newValue;
                ceiling.GetRoom().Build();
            }
        }

        void OnChangeRotation(string input)
        {
            if (fillingParamText || string.IsNullOrEmpty(input))
            {
                return;
            }

            float newValue;
            if (float.TryParse(input, out newValue))
            {
                // The angle is written directly, with no rebuild.
                ceiling.BlockAngle = newValue;
            }
        }
    }
}
