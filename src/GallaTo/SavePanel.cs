/*
 * Draws a centered save dialog with immediate-mode GUI where the user names and describes the
 * current scene, then saves or uploads it. Awake loads every texture once, adding an "_en" suffix
 * to asset paths when the language is "en", and sizes the panel from its background image.
 * CalculateRect centers that size on screen, and DrawGUI places every control relative to the
 * result on each GUI event. The name and description are read from and written back to static
 * UserInfo fields. A valid save closes the panel, calls WebWork.Instance.ShowUI, and passes the
 * fields to saveModel or uploadModel.
 */
using Dranonor;
using UnityEngine;
using LitJson;

namespace GallaTo
{
    /// <summary>
    /// 保存场景对话框
    /// </summary>
    public class SavePanel : GUIPanel
    {
        public GUISkin guiSkin;

        //GUI样式
        protected Rect dialogRect; //窗口
        protected GUIStyle dialogStyle; // 底图  
        protected GUIStyle textFieldStyle; // 输入框
        protected GUIStyle btnSaveStyle; // 保存
        protected GUIStyle btnSaveAsStyle; // 另存为
        protected GUIStyle btnCancelStyle; // 取消（关闭窗口）
        protected GUIStyle btnCancel2Style; // 放弃
        protected GUIStyle inputStyle; //输入框
        protected GUIStyle inputNullStyle; //输入框
        protected GUIStyle inputTextAreaNullStyle; //输入框
        protected GUIStyle nullSaveAsStyle;

        /// <summary>
        /// Slots read by DrawGUI: 0 and 1 are the name box when empty and when focused or filled, 3
        /// and 4 are the same pair for the description, and 6 is the cover drawn over the
        /// thumbnail.
        /// </summary>
        protected Texture2D[] inputTextures;

        /// <summary>
        /// 上传公共场景
        /// </summary>
        protected bool togglePublic = true;

        /// <summary>
        /// Set only during Repaint in DrawGUI and read at the top of the next DrawGUI call to pick
        /// the name box texture, so a change in focus or content shows up one GUI event later.
        /// </summary>
        private bool inputANotNull = false;

        private bool inputBNotNull = false;

        /// <summary>
        /// Picks the description box texture by the same rule as inputANotNull.
        /// </summary>
        private bool inputCNotNull = false;

        void Awake()
        {
            
            // Awake runs before Start disables the component, so Instance is already set while the
            // panel is still hidden.
            Instance = this;

            string lan = string.Empty;   
            // Only the exact value "en" switches to the suffixed assets; any other language uses
            // the plain paths.
            if (Language.language.Equals("en"))
            {
                lan = "_en";
            }
             
            dialogStyle = new GUIStyle();
            dialogStyle.normal.background = Resources.Load<Texture2D>("GUI/SavePanel/SaveScenseBackGround"+lan); ;
            // The dialog takes the pixel size of the background image, so that asset must exist
            // under the chosen suffix; Resources.Load returns null otherwise, and reading width
            // then throws.
            this.panelWidth = dialogStyle.normal.background.width;
            this.panelHeight = dialogStyle.normal.background.height;

            //保存按钮
            btnSaveStyle = new GUIStyle();
            btnSaveStyle.normal.background =
                Resources.Load<Texture2D>("GUI/SavePanel/SaveScenseButton_01" + lan); ;
            btnSaveStyle.hover.background =
                Resources.Load<Texture2D>("GUI/SavePanel/SaveScenseButton_01_On" + lan);
            // The pressed state reuses the hover image.
            btnSaveStyle.active.background = btnSaveStyle.hover.background;

            //另存为按钮
            btnSaveAsStyle = new GUIStyle();
            btnSaveAsStyle.normal.background = Resources.Load<Texture2D>("GUI/SavePanel/SaveScenseButton_02" + lan);
            btnSaveAsStyle.hover.background = Resources.Load<Texture2D>("GUI/SavePanel/SaveScenseButton_02_On" + lan);
            btnSaveAsStyle.active.background = btnSaveAsStyle.hover.background;
            
            //另存为按钮 灰色
            nullSaveAsStyle = new GUIStyle();
            nullSaveAsStyle.normal.background = Resources.Load<Texture2D>("GUI/SavePanel/SaveScenseButton_02_None" + lan);

            //取消（关闭窗口）
            btnCancelStyle = new GUIStyle();
            btnCancelStyle.normal.background = Resources.Load<Texture2D>("GUI/SavePanel/Close");
            btnCancelStyle.hover.background = Resources.Load<Texture2D>("GUI/SavePanel/Close_Hover");
            btnCancelStyle.active.background = Resources.Load<Texture2D>("GUI/SavePanel/Close_Down");

            //放弃 工作窗口
            btnCancel2Style = new GUIStyle();
            btnCancel2Style.normal.background = Resources.Load<Texture2D>("GUI/SavePanel/Background02" + lan);
            btnCancel2Style.hover.background = Resources.Load<Texture2D>("GUI/SavePanel/Background03" + lan);
            btnCancel2Style.active.background = btnCancel2Style.hover.background;

            // These text styles have no background, so typed text shows on top of the box image
            // drawn just before; inputNullStyle also makes the clear button invisible.
            inputNullStyle = new GUIStyle();
            inputNullStyle.fontSize = 16;
            inputNullStyle.normal.textColor = Color.black;
            inputNullStyle.clipping = TextClipping.Clip;

            inputTextAreaNullStyle = new GUIStyle();
            inputTextAreaNullStyle.fontSize = 16;
            inputTextAreaNullStyle.wordWrap = true;
            inputTextAreaNullStyle.clipping = TextClipping.Clip;
            inputStyle = new GUIStyle();

            //输入框 展示
            inputTextures = new Texture2D[7];
            // Slots are filled by a running counter, so adding or removing a load shifts every
            // later index that DrawGUI reads by number.
            int i = 0;

            inputTextures[i] = Resources.Load("GUI/SavePanel/SaveScenseInputA_01" + lan) as Texture2D;
            i++;

            inputTextures[i] = Resources.Load("GUI/SavePanel/SaveScenseInputA_02") as Texture2D;
            i++;

            inputTextures[i] = Resources.Load("GUI/SavePanel/SaveScenseInputA_04" + lan) as Texture2D;
            i++;

            inputTextures[i] = Resources.Load("GUI/SavePanel/SaveScensePleseInput_01" + lan) as Texture2D;
            i++;

            inputTextures[i] = Resources.Load("GUI/SavePanel/SaveScensePleseInput_02") as Texture2D;
            i++;

            // The second increment skips slot 5 and leaves it null, which puts the cover at index
            // 6.
            i++;

            inputTextures[i] = Resources.Load("GUI/SavePanel/TheCover" + lan) as Texture2D;
            
        }

        // Use this for initialization
        void Start()
        {
            // The panel starts hidden. The close button, the cancel button and every successful
            // save below disable it again.
            this.enabled = false;
        }

        

        public static SavePanel Instance { get; private set; }

        /// <summary>
        /// 计算矩形区域
        /// </summary>
        public override void CalculateRect()
        {
            // With a 1920×1080 screen and a 600×500 background, the dialog starts at (660, 290).
            // DrawGUI places everything from dialogRect, so this must run before drawing.
            this.dialogRect = new Rect(Screen.width / 2 - panelWidth / 2, Screen.height / 2 - this.panelHeight / 2, panelWidth, panelHeight);
            this.rcPanel = new Rect(0, 0, Screen.width, Screen.height);

        }

        /// <summary>
        /// 绘制GUI
        /// </summary>
        public override void DrawGUI()
        {
            // The cursor color lives on the shared GUI skin, so it is saved here and restored at
            // the end so that later panels keep their own color.
            Color color = GUI.skin.settings.cursorColor;
            // 光标的颜色
            GUI.skin.settings.cursorColor = Color.black;

            Rect rc = new Rect(this.dialogRect.x, this.dialogRect.y, panelWidth, panelHeight);
            GUI.Box(rc, string.Empty, dialogStyle); //a dialog


            // Places the close button 178 pixels right of the dialog center and 27 pixels below
            // its top. With the 600-pixel example that is x = 660 + 300 + 178 = 1138.
            rc = new Rect(this.dialogRect.x + this.dialogRect.width / 2 + 38, dialogRect.y + 27, 11, 11); //右上角关闭按钮
            rc.x += 140;
            if (GUI.Button(rc, string.Empty, btnCancelStyle))
            {
                this.enabled = false;
                //关闭上传框IU
                WebWork.Instance.ShowUI();
            }

            int x = 44;
            int y = 94;

            //缩略图
            inputStyle.normal.background = WebWork.Instance.printScreenSaveTexture;

            // The thumbnail is as wide as the cancel image and 170 pixels high. The cover and the
            // cancel button share its left edge and are drawn afterwards, so they appear on top of
            // it.
            rc = new Rect(this.dialogRect.x + x + 4, this.dialogRect.y + y + 4, btnCancel2Style.normal.background.width, 170);
            GUI.Box(rc, string.Empty, inputStyle);//a dialog

            inputStyle.normal.background = inputTextures[6];
            rc = new Rect(this.dialogRect.x + x + 4, this.dialogRect.y + y + 4, inputTextures[6].width, inputTextures[6].height);
            // 需要替换的材质
            GUI.Box(rc, string.Empty, inputStyle);//a dialog


            // 取消 返回工作区按钮
            rc = new Rect(this.dialogRect.x + x + 4, this.dialogRect.y + y + 137, btnCancel2Style.normal.background.width, btnCancel2Style.normal.background.height);
            if (GUI.Button(rc, string.Empty, btnCancel2Style))
            {
                this.enabled = false;
                //关闭上传框IU
                WebWork.Instance.ShowUI();
            }

            // The name row starts at y = 94 + 190 = 284 below the dialog top.
            y += 190;

            // 输入A
            inputStyle.normal.background = inputANotNull ? inputTextures[1] : inputTextures[0];

            rc = new Rect(this.dialogRect.x + x + 3, this.dialogRect.y + y, inputStyle.normal.background.width, inputStyle.normal.background.height);
            GUI.Box(rc, string.Empty, inputStyle);//a dialog

            rc = new Rect(this.dialogRect.x + x + 12, this.dialogRect.y + y + 10, inputStyle.normal.background.width - 28, 26);
            GUI.SetNextControlName("sceneNameInput");
            // Caps the name at 255 characters. SetNextControlName is what lets the focus checks
            // below find this field.
            UserInfo.sceneName = GUI.TextField(rc, UserInfo.sceneName, 255, inputNullStyle);

            // This 13×13 clear button sits near the right end of the name box. Its rectangle is
            // set here, but the button itself is drawn after the trim.
            rc = new Rect(this.dialogRect.x + x + inputStyle.normal.background.width - 26, this.dialogRect.y + y + 7, 13, 13);
            // This runs only while the name field is not focused, so spaces typed at either end
            // stay until focus leaves the field.
            if (GUI.GetNameOfFocusedControl() != "sceneNameInput")
                UserInfo.sceneName = UserInfo.sceneName.Trim();
            // 功能上的优化，剔除字符串左右两侧的空格；
            // 删除键按钮
            if (GUI.Button(rc, string.Empty, inputNullStyle))
            {
                // Clearing the name sets the name box back to texture 0 at the next Repaint,
                // unless the field has focus.
                UserInfo.sceneName = string.Empty;
            }


            // 输入C
            inputStyle.normal.background = inputCNotNull ? inputTextures[4] : inputTextures[3]; 

            y += 50;
            rc = new Rect(this.dialogRect.x + x + 3, this.dialogRect.y + y, inputStyle.normal.background.width, inputStyle.normal.background.height);
            GUI.Box(rc, string.Empty, inputStyle);//a dialog

            rc = new Rect(this.dialogRect.x + x + 12, this.dialogRect.y + y + 5, inputStyle.normal.background.width - 16, inputStyle.normal.background.height - 8);
            GUI.SetNextControlName("sceneDescInput");
            // Caps the description at 80 characters. The trim below drops a trailing space or
            // newline once focus leaves the field.
            UserInfo.sceneDesc = GUI.TextArea(rc, UserInfo.sceneDesc, 80, inputTextAreaNullStyle);
            if (GUI.GetNameOfFocusedControl() != "sceneDescInput")
                UserInfo.sceneDesc = UserInfo.sceneDesc.Trim();
    // 功能上的优化，剔除字符串左右两侧的空格；

            y += inputStyle.normal.background.height + 15;

            //另存为
            rc = new Rect(this.dialogRect.x + x, this.dialogRect.y + y, btnSaveAsStyle.normal.background.width, btnSaveAsStyle.normal.background.height);

            // Save As is offered only for an existing scene; for a new scene a grey image is drawn
            // in its place and cannot be clicked.
            if (!UserInfo.newScene)
            {
                if (GUI.Button(rc, string.Empty, btnSaveAsStyle))
                {
                    
                    // The name is trimmed here, so a name of only spaces arrives here empty
                    // and is rejected.
                    UserInfo.sceneName = UserInfo.sceneName.Trim();
                    // Both fields are trimmed before the check, so the values sent never start or
                    // end with whitespace.
                    UserInfo.sceneDesc = UserInfo.sceneDesc.Trim();
                    if (string.IsNullOrEmpty(UserInfo.sceneName))
                    {
                        // Shows the localized empty-name message and leaves the panel open.
                        InfoPushPanel.Instance.ShowInfo(Language.get("场景名不能为空" ), 3);
                    }
                    else
                    {
                        //关闭上传框IU
                        WebWork.Instance.ShowUI();
                        this.enabled = false;

                        // Save As calls saveModel with the current sceneID, the same call that
                        // Save makes for a new scene.
                        WebWork.Instance.saveModel(UserInfo.sceneID, UserInfo.sceneName, UserInfo.sceneTags, UserInfo.sceneDesc, togglePublic);

                    }
                }

            }
            else
            {
                GUI.Box(rc, string.Empty, nullSaveAsStyle); 
            }




            rc.x += 180;
            // 保存按钮
            if (GUI.Button(rc, string.Empty, btnSaveStyle))
            {
                UserInfo.sceneName = UserInfo.sceneName.Trim();
                UserInfo.sceneDesc = UserInfo.sceneDesc.Trim();
                if (string.IsNullOrEmpty(UserInfo.sceneName))
                {
                    InfoPushPanel.Instance.ShowInfo(Language.get("场景名不能为空"), 3);
                }
                else
                {
                    //关闭上传框IU
                    WebWork.Instance.ShowUI();
                    this.enabled = false;

                    // New scenes go through saveModel; existing ones go through uploadModel.
                    if (UserInfo.newScene)
                    {
                        //新的模型，直接保存
                        WebWork.Instance.saveModel(UserInfo.sceneID, UserInfo.sceneName, UserInfo.sceneTags, UserInfo.sceneDesc, togglePublic);
                    }
                    else
                    {
                        //之前的模型，上传
                        WebWork.Instance.uploadModel(UserInfo.sceneID, UserInfo.sceneName, UserInfo.sceneTags, UserInfo.sceneDesc, togglePublic);
                    }
                }
            }

           

            // Each flag becomes true when its field has focus or holds text. For example, an
            // empty, unfocused name gives false, which selects texture 0.
            if(Event.current.type == UnityEngine.EventType.Repaint)
            {
                if(GUI.GetNameOfFocusedControl().Equals("sceneNameInput"))
                {
                    this.inputANotNull = true;
                }
                else if(!string.IsNullOrEmpty(UserInfo.sceneName))
                {
                    this.inputANotNull = true;
                }
                else
                {
                    this.inputANotNull = false;
                }

                if (GUI.GetNameOfFocusedControl().Equals("sceneTagsInput"))
                {
                    this.inputBNotNull = true;
                }
                else if (!string.IsNullOrEmpty(UserInfo.sceneTags))
                {
                    this.inputBNotNull = true;
                }
                else
                {
                    this.inputBNotNull = false;
                }

                if (GUI.GetNameOfFocusedControl().Equals("sceneDescInput"))
                {
                    this.inputCNotNull = true;
                }
                else if (!string.IsNullOrEmpty(UserInfo.sceneDesc))
                {
                    this.inputCNotNull = true;
                }
                else
                {
                    this.inputCNotNull = false;
                }
            }

            GUI.skin.settings.cursorColor = color;
        }
    }
}
