/*
 * Right-click menu for curve lines. It also accepts arrow lines by tag and arrow data lines by
 * class ID. Show records the picked world position and binds the line, and OnAdd uses that
 * position to insert a midpoint vertex into the segment under it. Opening the parameter panel
 * saves the line's decoration in oldParam, fills the fields and disables SimpleHandle until the
 * panel closes. The width, texture offset and tiling handlers write parsed floats into the line
 * and rebuild it, while the user ID field commits through CmdChangeUserID only when the ID is not
 * held by another object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Dranonor;
using QuameLor;
using QuameLor.Deploy;

namespace QuameLor
{
    public class CurvelineMenu : BaseMenu
    {
        public GameObject panelParam_cn;
        public GameObject panelParam_en;

        public GameObject panelParam;
        public Toggle toggleParam;
        /// <summary>
        /// These fields are reassigned in Init from children of the chosen panel.
        /// </summary>
        public InputField txtUserID;
        public InputField txtLineW;
        public InputField txtTexOffsetX;
        public InputField txtTexOffsetY;
        public InputField txtTexScaleX;
        public InputField txtTexScaleY;
        public Toggle tglFlowable;

        /// <summary>
        /// World position picked when the menu was shown; OnAdd uses it to find the segment.
        /// </summary>
        private Vector3 pickedPos;

        private CurveLine line;

        /// <summary>
        /// Decoration saved when the panel opens; AcceptModify compares it with the line's current
        /// decoration.
        /// </summary>
        private CurveLineDecorateParam oldParam;

        protected override void Init()
        {
            base.Init();
            menuTag = "CurveLine";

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
            txtUserID = panelParam.transform.FindChild("txt_texUserID/input").GetComponent<InputField>();
            txtLineW = panelParam.transform.FindChild("txt_lineW/input").GetComponent<InputField>();
            txtTexOffsetX = panelParam.transform.FindChild("txt_texOffsetX/input").GetComponent<InputField>();
            txtTexOffsetY = panelParam.transform.FindChild("txt_texOffsetY/input").GetComponent<InputField>();
            txtTexScaleX = panelParam.transform.FindChild("txt_texScaleX/input").GetComponent<InputField>();
            txtTexScaleY = panelParam.transform.FindChild("txt_texScaleY/input").GetComponent<InputField>();
            tglFlowable = panelParam.transform.FindChild("txt_open/onoff").GetComponent<Toggle>();
            txtLineW.onValueChange.AddListener(OnLineWidthChange);
            txtTexOffsetX.onValueChange.AddListener(OnTexOffsetXChange);
            txtTexOffsetY.onValueChange.AddListener(OnTexOffsetYChange);
            txtTexScaleX.onValueChange.AddListener(OnTexScaleXChange);
            txtTexScaleY.onValueChange.AddListener(OnTexScaleYChange);
            // The user ID commits on onEndEdit rather than per keystroke, because each accepted
            // value runs a duplicate lookup and a command.
            txtUserID.onEndEdit.AddListener(OnUserIDChange);
            tglFlowable.onValueChanged.AddListener(OnChangeOpen);
        }

        public override bool CheckType(BaseObject bo)
        {
            // Matches by tag or by class ID, so Show may get objects whose cast to CurveLine gives
            // null; Show then only logs.
            return bo.TagString == "CurveLine" 
                || bo.TagString == "ArrowLine"
                || bo.ClsID == ObjectFactory.CLSID_ARROWDATALINE;
        }

        void Start()
        {
            panelParam.SetActive(false);
        }

        public override bool Show(bool show, BaseObject obj)
        {
            base.Show(show, obj);

            CloseParamPanel();

            // The picked position is read on both show and hide.
            pickedPos = PickManager.Instance.PickedPos;

            if (show)
            {
                line = obj as CurveLine;
                if (line == null)
                {
                    Debug.Log("line == null");
                }
            }
            else
            {
                line = null;
            }
            return show;
        }


        public override Vector3 GetWorldPos()
        {
            if (line == null)
            {
                return base.GetWorldPos();
            }
            // The menu is anchored at the line's centre, not under the mouse.
            return line.Center;
        }

        /// <summary>
        /// 关闭参数面板
        /// </summary>
        void CloseParamPanel()
        {
            if (panelParam.activeSelf)
            {
                toggleParam.isOn = false;
            }
        }

        void AcceptModify()
        {
            if (line == null)
            {
                return;
            }

            CurveLineDecorateParam param = line.GetDecorateParam();

            if (NeedUpdate(oldParam, param))
            {
            }
        }

        bool NeedUpdate(CurveLineDecorateParam p1, CurveLineDecorateParam p2)
        {
            // Compares colour, texture bundle, width, tiling and offset; EnableAnim is not part of
            // the check.
            return !(p1.Color == p2.Color &&
            p1.TexBundleID == p2.TexBundleID &&
            p1.Width == p2.Width &&
            p1.TextureTiling == p2.TextureTiling &&
            p1.TextureOffset == p2.TextureOffset);
        }

        public void OnParam(Toggle toggle)
        {
            if (toggle.isOn)
            {
                RectTransform rt = panelParam.transform as RectTransform;
                rt.anchoredPosition = GetDialogPos(rt);
                panelParam.SetActive(true);

                // Unity's bool conversion is false for a null or destroyed line, so the fields
                // then keep their previous text.
                if (line)
                {
                    oldParam = line.GetDecorateParam();
                    // Plain ToString with no format, so a value such as 0.125 is shown in full
                    // rather than rounded.
                    txtLineW.text = oldParam.Width.ToString();
                    txtTexOffsetX.text = oldParam.TextureOffset.x.ToString();
                    txtTexOffsetY.text = oldParam.TextureOffset.y.ToString();
                    txtTexScaleX.text = oldParam.TextureTiling.x.ToString();
                    txtTexScaleY.text = oldParam.TextureTiling.y.ToString();

                    tglFlowable.isOn = oldParam.EnableAnim;

                    // A null UserID is shown as an empty field.
                    txtUserID.text = string.IsNullOrEmpty(line.UserID) ? string.Empty : line.UserID;
                }
                if (SimpleHandle.Instance)
                {
                    // The null check covers scenes with no SimpleHandle instance; the handle is
                    // turned back on when the panel closes.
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

        public void OnAdd()
        {
            CloseParamPanel();

            if (line != null)
            {
                // Example: a pick on the third segment gives index 2. The midpoint of vertices 2
                // and 3, moved by the line's transform position (no rotation or scale), is
                // inserted at index 3.
                int index = line.GetSegmentIndexByPos(pickedPos);
                Vector3 insertPos = (line.Vertices[index] + line.Vertices[index + 1]) / 2f + line.transform.position;

                CommandManager.Instance.Execute(new CmdInsertVerticeToCurveLine(insertPos, line, index + 1));
            }
        }

        public void OnDelete()
        {
            CloseParamPanel();

            if (line != null)
            {
                CommandManager.Instance.Execute(new CmdDestoryCurveLine(line));
            }
        }

        public void OnUserIDChange(string newID)
        {
            // Whitespace is trimmed, so " pipe " is stored as "pipe" and an all-space entry clears
            // the ID.
            string newStr = newID.Trim();

            if (string.IsNullOrEmpty(newStr))
            {
                // Clearing runs a command only when the stored ID differs from the empty string.
                if (line.UserID != newStr)
                {
                    CommandManager.Instance.Execute(new CmdChangeUserID(line, string.Empty));
                }

                return;
            }

            // Lookup uses the trimmed ID. If the hit is this same line, nothing happens.
            BaseObject foundObj = UserObjectManager.Instance.FindObject(newStr);

            if (foundObj == null)
            {//没有重名
                if (line.UserID != newStr)
                {
                    CommandManager.Instance.Execute(new CmdChangeUserID(line, newStr));
                }
            }
            else
            {//有重名
                // Another object owns the ID, so the field reverts to the line's current ID. A
                // message shows for 3 seconds, or is logged when there is no panel, and a
                // ColorFlash added to the owner marks it.
                if (foundObj != line)
                {
                    txtUserID.text = string.IsNullOrEmpty(line.UserID) ? string.Empty : line.UserID;
                    if (Dranonor.InfoPushPanel.Instance != null)
                    {
                        Dranonor.InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + newStr, 3f);
                    }
                    else
                    {
                        Debug.Log("存在同名的UserID : " + newStr);
                    }
                    
                    ColorFlash flash = foundObj.gameObject.AddComponent<ColorFlash>();
                    flash.id = foundObj.ID;
                }
            }
        }

        void OnLineWidthChange(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }

            float newValue;
            if (float.TryParse(input, out newValue))
            {
                // Width is applied and the line rebuilt on every parsable keystroke; changes are
                // only compared against oldParam later, in AcceptModify.
                line.Width = newValue;
                line.Build();
            }
        }

        void OnTexOffsetXChange(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }

            float newValue;
            if (float.TryParse(input, out newValue))
            {
                Vector2 newOffset = line.TextureOffset;
                newOffset.x = newValue;
                line.TextureOffset = newOffset;
                line.Build();
            }
        }

        void OnTexOffsetYChange(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }

            float newValue;
            if (float.TryParse(input, out newValue))
            {
                Vector2 newOffset = line.TextureOffset;
                newOffset.y = newValue;
                line.TextureOffset = newOffset;
                line.Build();
            }
        }
        void OnTexScaleXChange(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }

            float newValue;
            if (float.TryParse(input, out newValue))
            {
                Vector2 newTiling = line.TextureTiling;
                newTiling.x = newValue;
                line.TextureTiling = newTiling;
                line.Build();
            }
        }

        void OnTexScaleYChange(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }

            float newValue;
            if (float.TryParse(input, out newValue))
            {
                Vector2 newTiling = line.TextureTiling;
                newTiling.y = newValue;
                line.TextureTiling = newTiling;
                line.Build();
            }
        }

        void OnChangeOpen(bool toggle)
        {
            // The animation flag is set directly, with no rebuild and no command.
            line.EnableAnim = toggle;
        }

    }
}
