/*
 * Context menu for a selected curve line. Show stores the line, and the parameter panel edits its
 * width, texture offset and tiling, flow animation, user ID and hidden flag. The numeric fields
 * write straight to the line and rebuild it on each change. A snapshot of the decorate parameters
 * taken when the panel opens is compared with the line's parameters when it closes, and one
 * CmdChangeCurveLineDecorateParam is pushed only if they differ. Add and Delete run insert-vertex
 * and destroy commands against the line that Show stored. The edit handlers use the line without
 * checking it, so they rely on Show having set it.
 */
using Dranonor;
using UnityEngine;
using UnityEngine.UI;

namespace GallaTo
{
    public class CurvelineMenu : BaseMenu
    {
        public GameObject panelParam_cn = null;
        public GameObject panelParam_en = null;
        /// <summary>
        /// Init chooses this panel from the two language variants, and the rest of the class uses
        /// only panelParam.
        /// </summary>
        public GameObject panelParam = null;
        /// <summary>
        /// Toggle that opens and closes the parameter panel. CloseParamPanel turns it off instead
        /// of hiding the panel itself.
        /// </summary>
        public Toggle toggleParam = null;

        public InputField txtUserID = null;
        public InputField txtLineW = null;
        public InputField txtTexOffsetX = null;
        public InputField txtTexOffsetY = null;
        public InputField txtTexScaleX = null;
        public InputField txtTexScaleY = null;
        public Toggle tglFlowable = null;

        public Toggle tglViewHidden = null;

        /// <summary>
        /// World position that was picked when the menu was shown. OnAdd uses it to find the
        /// segment that receives the new vertex.
        /// </summary>
        private Vector3 pickedPos;
        private CurveLine line;
        /// <summary>
        /// Decorate parameters captured by OnParam when the panel opens. AcceptModify compares them
        /// with the line's current parameters.
        /// </summary>
        private CurveLineDecorateParam oldParam;
        protected override void Init()
        {
            base.Init();
            this.menuTag = "CurveLine";

            // Any language other than "cn" falls back to the English panel.
            if (Language.language == "cn")
            {
                this.panelParam = this.panelParam_cn;
            }
            else {
                this.panelParam = this.panelParam_en;
            }

            // Controls are found by child path under the chosen panel, so both language panels
            // need the same hierarchy names.
            txtUserID = panelParam.transform.FindChild("txt_texUserID/input").GetComponent<InputField>();

            this.txtLineW = this.panelParam.transform.FindChild("txt_lineW/input").GetComponent<InputField>();
            this.txtTexOffsetX = this.panelParam.transform.FindChild("txt_texOffsetX/input").GetComponent<InputField>(); ;
            this.txtTexOffsetY = this.panelParam.transform.FindChild("txt_texOffsetY/input").GetComponent<InputField>(); ;
            this.txtTexScaleX = this.panelParam.transform.FindChild("txt_texScaleX/input").GetComponent<InputField>(); ;
            this.txtTexScaleY = this.panelParam.transform.FindChild("txt_texScaleY/input").GetComponent<InputField>(); ;
            this.tglFlowable = this.panelParam.transform.FindChild("txt_open/onoff").GetComponent<Toggle>();
            this.tglViewHidden = this.panelParam.transform.FindChild("tgl_viewVisible").GetComponent<Toggle>();

            // The numeric fields react to every value change, so the line updates while the user
            // types. The user ID reacts only at end of edit, because it triggers a lookup and a
            // command.
            this.txtLineW.onValueChange.AddListener(this.OnLineWidthChange);
            this.txtTexOffsetX.onValueChange.AddListener(this.OnTexOffsetXChange);
            this.txtTexOffsetY.onValueChange.AddListener(this.OnTexOffsetYChange);
            this.txtTexScaleX.onValueChange.AddListener(this.OnTexScaleXChange);
            this.txtTexScaleY.onValueChange.AddListener(this.OnTexScaleYChange);
            this.txtUserID.onEndEdit.AddListener(this.OnUserIDChange);
            this.tglFlowable.onValueChanged.AddListener(this.OnChangeOpen);
                 
            this.tglViewHidden.onValueChanged.AddListener(this.OnViewHidden);  
        }

        public override bool CheckType(BaseObject bo)
        {
            // Arrow lines are accepted here as well. Show still casts to CurveLine, so line is
            // null for any accepted object that is not one.
            return bo.TagString == "CurveLine" || bo.TagString == "ArrowLine" || bo.ClsID == ObjectFactory.CLSID_ARROWDATALINE;
        }

        private void Start() {
            panelParam.SetActive(false);
        }

        public override bool Show(bool show, BaseObject obj) {
            base.Show(show, obj);

            // Closes any parameter panel left open from the previous object before the new one is
            // taken.
            CloseParamPanel();

            // The picked position is read on both show and hide.
            pickedPos = PickManager.Instance.PickedPos;
            if (show) {
                line = obj as CurveLine;
                if (line == null) {
                    Debug.Log("line == null");
                }
            }
            else {
                line = null;
            }

            return show;
        }

        public override Vector3 GetWorldPos()
        {
            if (line == null) {
                return base.GetWorldPos();
            }
            // When a line is present, the menu is anchored to its center instead of the base
            // position.
            return line.Center;
        }

        private void CloseParamPanel() {
            // The toggle is cleared only while the panel is visible, so a closed panel is left
            // alone.
            if (panelParam.activeSelf)
            {
                toggleParam.isOn = false;
            }
        }

        private void AcceptModify() {
            if (line == null) {
                return;
            }
            // Reads the line's parameters after all the live edits. Comparing them with oldParam
            // shows whether anything changed while the panel was open.
            CurveLineDecorateParam newParam = this.line.GetDecorateParam();

            if (NeedUpdate(oldParam, newParam))
            {
                // Both snapshots go into a single command, so all the live edits made while the
                // panel was open are recorded together.
                CommandManager.Instance.Push(new CmdChangeCurveLineDecorateParam(this.line, this.oldParam,
                    newParam));
            }
        }

        //判断装饰属性参数是否发生改变
        private bool NeedUpdate(CurveLineDecorateParam p1, CurveLineDecorateParam p2)
        {
            // Returns false only if every listed field is equal. Color and TexBundleID are
            // compared as well, although this menu never edits them.
            return !(p1.Color == p2.Color && p1.TexBundleID == p2.TexBundleID && p1.Width == p2.Width
                && p1.TextureTiling == p2.TextureTiling && p1.TextureOffset == p2.TextureOffset && p1.EnableAnim == p2.EnableAnim);
        }

        public void OnParam(Toggle toggle)
        {
            if (toggle.isOn)
            {
                // The panel is placed with GetDialogPos before it is activated.
                RectTransform rt = this.panelParam.transform as RectTransform;
                rt.anchoredPosition = this.GetDialogPos(rt);
                this.panelParam.SetActive(true);
                // Unity object test. A null or destroyed line skips filling the fields, but the
                // panel still opens.
                if(line)
                {
                    // This snapshot is the baseline that AcceptModify compares against when the
                    // panel closes.
                    oldParam = this.line.GetDecorateParam();
                    txtUserID.text = string.IsNullOrEmpty(line.UserID) ? string.Empty : line.UserID;
                    txtLineW.text = oldParam.Width.ToString();
                    txtTexOffsetX.text = oldParam.TextureOffset.x.ToString();
                    txtTexOffsetY.text = oldParam.TextureOffset.y.ToString();
                    txtTexScaleX.text = oldParam.TextureTiling.x.ToString();
                    txtTexScaleY.text = oldParam.TextureTiling.y.ToString();
                    tglFlowable.isOn = oldParam.EnableAnim;
                    // The hidden state is kept by the scene's display setting, keyed by line ID,
                    // and not on the line itself.
                    tglViewHidden.isOn = SceneLoader.Instance.GetDisplaySetting().GetHidden(line.ID);
                }
                if (SimpleHandle.Instance)
                {
                    //启动与关闭分枝的焦点操作柄
                    SimpleHandle.Instance.Enabled(false);
                }
            }
            else
            {
                // Edits are committed before the panel closes, while line and oldParam still refer
                // to the same object.
                this.AcceptModify();
                // Closing the panel is left to a coroutine from MiniMenu that acts at the end of
                // the frame.
                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(this.panelParam));
                if (SimpleHandle.Instance)
                {
                    SimpleHandle.Instance.Enabled(true);
                }
            }
        }

        public void OnAdd()
        {
            this.CloseParamPanel();
            if (line != null) {
                // Finds the segment nearest the picked position. Example: a pick on the segment
                // between vertices 2 and 3 gives index 2, and the new vertex goes in at index 3.
                int index = line.GetSegmentIndexByPos(pickedPos);
                // Midpoint of the segment plus the line's position. With vertices (0,0,0) and
                // (2,0,0) and the line at (10,0,0), this gives (11,0,0).
                Vector3 pos = (line.Vertices[index] + line.Vertices[index + 1]) / 2 + line.transform.position;
                CommandManager.Instance.Execute(new CmdInsertVerticeToCurveLine(pos, line, index + 1));
            }
        }

        public void OnDelete() {
            this.CloseParamPanel();
            if (line != null) {
                CommandManager.Instance.Execute(new CmdDestoryCurveLine(line));
            }
        }

        public void OnUserIDChange(string newID)
        {
            // Whitespace is trimmed, so an entry made only of spaces clears the ID.
            string str = newID.Trim();
            if (string.IsNullOrEmpty(str))
            {
                // Clearing runs a command only when the stored ID differs from the empty string.
                if (this.line.UserID != str)
                {
                    CommandManager.Instance.Execute(new CmdChangeUserID(this.line, string.Empty));
                }
                return;
            }

            // Looks up the trimmed ID among user-ID objects. If the object found is this line, the
            // ID is unchanged and nothing happens.
            BaseObject bo = UserObjectManager.Instance.FindObject(str);
            if (bo == null)
            {
                if (this.line.UserID != str) {
                    CommandManager.Instance.Execute(new CmdChangeUserID(this.line, str));  
                }
            }
            else {
                if (bo != this.line)//ID重复
                {
                    //撤回,还原为UserID旧值
                    this.txtUserID.text = string.IsNullOrEmpty(this.line.UserID) ? string.Empty : this.line.UserID;
                    if (InfoPushPanel.Instance != null)
                    {
                        InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + str, 3f);
                    }
                    else
                    {
                        Debug.Log("存在同名的UserID : " + str);
                    }

                    // The object that already owns the ID gets a ColorFlash component carrying its
                    // ID, so the user can find it in the scene.
                    ColorFlash cf = bo.gameObject.AddComponent<ColorFlash>();
                    cf.id = bo.ID;
                }
            }
        }

        //线条宽度
        private void OnLineWidthChange(string input)
        {
            // Empty input is ignored, so clearing the field to retype leaves the line alone. Text
            // that does not parse, such as a lone "-", is skipped by TryParse.
            if (string.IsNullOrEmpty(input))
            {
                return;
            }
            float v;
            if (float.TryParse(input, out v))
            {
                // Width is applied directly and the line is rebuilt. It becomes a command only
                // when the panel closes through AcceptModify.
                this.line.Width = v;                
                this.line.Build();
            }
        }

        //更改纹理偏移x
        private void OnTexOffsetXChange(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }
            float v;
            if (float.TryParse(input, out v))
            {
                // The Vector2 offset is copied, changed and assigned back as a whole, which keeps
                // the y component as it was.
                Vector2 tempOffset = this.line.TextureOffset;
                tempOffset.x = v;
                this.line.TextureOffset = tempOffset;
                this.line.Build();
            }
        }

        //更改纹理偏移y
        private void OnTexOffsetYChange(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }
            float v;
            if (float.TryParse(input, out v))
            {
              
                // Same copy, change and assign steps as the X handler, keeping x.
                Vector2 tempOffset = this.line.TextureOffset;
                tempOffset.y = v;
                this.line.TextureOffset = tempOffset;
               
                this.line.Build();
            }
        }

        //纹理x缩放
        private void OnTexScaleXChange(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }
            float v;
            if (float.TryParse(input, out v))
            {
                //更改纹理x缩放
                Vector2 tempScale = this.line.TextureTiling;
                // Only the x tiling changes; y is kept from the copy.
                tempScale.x = v;
                this.line.TextureTiling = tempScale;
                //重建链路
                this.line.Build();
            }
        }

        //纹理y缩放
        private void OnTexScaleYChange(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }
            float v;
            if (float.TryParse(input, out v))
            {
                Vector2 tempScale = this.line.TextureTiling;
                // Only the y tiling changes; x is kept from the copy.
                tempScale.y = v;//更改纹理y缩放
                this.line.TextureTiling = tempScale;
                this.line.Build();//重建链路
            }
        }

        //链路流动属性
        private void OnChangeOpen(bool toggle)
        {
           // Only sets the flag and does not call Build. EnableAnim is one of the fields that
           // NeedUpdate compares.
           this.line.EnableAnim= toggle;
        }
        public void OnViewHidden(bool togle)
        {
            // The hidden flag goes straight to the display setting without a command. OnParam
            // reads it back from there.
            SceneLoader.Instance.GetDisplaySetting().SetHidden(line.ID, togle);
        }
    }
}
