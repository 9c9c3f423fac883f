/*
 * Draws a centered save dialog with immediate-mode GUI for naming, describing, saving, privately
 * saving or purchasing the current scene. Awake loads all textures once, with an "_en" suffix when
 * the language is "en", and sizes the panel from its background image. CalculateRect centers it,
 * and DrawGUI places the controls from that rectangle on each GUI event. Name and description
 * edits go straight into static UserInfo fields. Save As, Save as Private and Purchase are drawn
 * only when the language is not "en". Every save path trims and checks the name before calling
 * WebWork.Instance.saveModel or uploadModel.
 */
using Dranonor;
using UnityEngine;
using LitJson;

namespace GallaTo
{
    /// <summary>
    /// 保存场景对话框
    /// </summary>
    public class SavePanelUdcb : GUIPanel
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
        protected GUIStyle btnSaveAsPrivateStyle; // 另存为私有场景
        protected GUIStyle btnPurchaseStyle; // 购买按钮
        protected GUIStyle inputStyle; //输入框
        protected GUIStyle inputNullStyle; //输入框
        protected GUIStyle inputTextAreaNullStyle; //输入框
        protected GUIStyle nullSaveAsStyle;

        /// <summary>
        /// Slots read by DrawGUI: 0 and 1 are the name box when empty and when focused or filled, 3
        /// and 4 hold the "_new_" description images in the same order, and 6 is the thumbnail
        /// cover.
        /// </summary>
        protected Texture2D[] inputTextures;

        /// <summary>
        /// 上传公共场景
        /// </summary>
        protected bool togglePublic = true;

        /// <summary>
        /// Recomputed only during Repaint and read at the start of the next DrawGUI call to choose
        /// the name box image, so a change appears one GUI event later.
        /// </summary>
        private bool inputANotNull = false;

        private bool inputBNotNull = false;

        /// <summary>
        /// Chooses the description box image by the same focus-or-text rule.
        /// </summary>
        private bool inputCNotNull = false;

        void Awake()
        {

            // Set in Awake, before Start disables the component, so Instance is usable while the
            // panel is hidden.
            Instance = this;

            string lan = string.Empty;
            if (Language.language.Equals("en"))
            {
                lan = "_en";
            }

            dialogStyle = new GUIStyle();
            dialogStyle.normal.background = Resources.Load<Texture2D>("GUI/SavePanel/SaveScenseBackGround" + lan); ;
            // The background image fixes the dialog size; if that asset is missing under the
            // chosen suffix, Resources.Load returns null and reading width throws.
            this.panelWidth = dialogStyle.normal.background.width;
            this.panelHeight = dialogStyle.normal.background.height;

            //保存按钮
            btnSaveStyle = new GUIStyle();
            btnSaveStyle.normal.background =
                Resources.Load<Texture2D>("GUI/SavePanel/SaveScenseButton_01" + lan); ;
            btnSaveStyle.hover.background =
                Resources.Load<Texture2D>("GUI/SavePanel/SaveScenseButton_01_On" + lan);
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

            // 另存为私有场景
            btnSaveAsPrivateStyle = new GUIStyle();
            // These images are loaded in every language but drawn only when the language is not
            // "en".
            btnSaveAsPrivateStyle.normal.background = Resources.Load<Texture2D>("GUI/SavePanel/Save-as-Private_01_None" + lan);
            btnSaveAsPrivateStyle.hover.background = Resources.Load<Texture2D>("GUI/SavePanel/Save-as-Private_01_Hover" + lan);
            btnSaveAsPrivateStyle.active.background = btnSaveAsPrivateStyle.hover.background;
            // 购买场景
            btnPurchaseStyle = new GUIStyle();
            btnPurchaseStyle.normal.background = Resources.Load<Texture2D>("GUI/SavePanel/Purchase-Downloadable-Scene_01_None" + lan);
            btnPurchaseStyle.hover.background = Resources.Load<Texture2D>("GUI/SavePanel/Purchase-Downloadable-Scene_01_Hover" + lan);
            btnPurchaseStyle.active.background = btnPurchaseStyle.hover.background;

            // The transparent text styles let the box images drawn underneath show through, and
            // they make the clear button invisible.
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
            int i = 0;

            inputTextures[i] = Resources.Load("GUI/SavePanel/SaveScenseInputA_01" + lan) as Texture2D;
            i++;

            inputTextures[i] = Resources.Load("GUI/SavePanel/SaveScenseInputA_02") as Texture2D;
            i++;

            inputTextures[i] = Resources.Load("GUI/SavePanel/SaveScenseInputA_04" + lan) as Texture2D;
            i++;

            inputTextures[i] = Resources.Load("GUI/SavePanel/SaveScensePleseInput_new_01" + lan) as Texture2D;
            i++;

            inputTextures[i] = Resources.Load("GUI/SavePanel/SaveScensePleseInput_new_02") as Texture2D;
            i++;

            // Skips slot 5 and leaves it null, so the cover lands at index 6.
            i++;

            inputTextures[i] = Resources.Load("GUI/SavePanel/TheCover" + lan) as Texture2D;

        }

        // Use this for initialization
        void Start()
        {
            // The panel starts hidden. The close button, the cancel button, successful saves and a
            // successful purchase call disable it again.
            this.enabled = false;
        }



        public static SavePanelUdcb Instance { get; private set; }

        /// <summary>
        /// 计算矩形区域
        /// </summary>
        public override void CalculateRect()
        {
            // With a 1920×1080 screen and a 600×500 image, dialogRect starts at (660, 290);
            // DrawGUI depends on this having run first.
            this.dialogRect = new Rect(Screen.width / 2 - panelWidth / 2, Screen.height / 2 - this.panelHeight / 2, panelWidth, panelHeight);
            this.rcPanel = new Rect(0, 0, Screen.width, Screen.height);

        }

        /// <summary>
        /// 绘制GUI
        /// </summary>
        public override void DrawGUI()
        {
            // The cursor color is a setting on the shared skin, so it is saved here and restored
            // at the end of the method.
            Color color = GUI.skin.settings.cursorColor;
            // 光标的颜色
            GUI.skin.settings.cursorColor = Color.black;

            Rect rc = new Rect(this.dialogRect.x, this.dialogRect.y, panelWidth, panelHeight);
            GUI.Box(rc, string.Empty, dialogStyle); //a dialog


            // Places the close button 178 pixels right of the dialog center, for example at x =
            // 1138 for the 600-pixel example.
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
            // cancel button are drawn later at the same left edge, so they overlay it.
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

            // The name row starts at y = 94 + 185 = 279 below the dialog top.
            y += 185;

            // 输入A， 场景名
            inputStyle.normal.background = inputANotNull ? inputTextures[1] : inputTextures[0];

            rc = new Rect(this.dialogRect.x + x + 3, this.dialogRect.y + y, inputStyle.normal.background.width, inputStyle.normal.background.height);
            GUI.Box(rc, string.Empty, inputStyle);//a dialog

            rc = new Rect(this.dialogRect.x + x + 12, this.dialogRect.y + y + 10, inputStyle.normal.background.width - 28, 26);
            GUI.SetNextControlName("sceneNameInput");
            // Caps the name at 255 characters; the control name set just above is what the focus
            // checks compare against.
            UserInfo.sceneName = GUI.TextField(rc, UserInfo.sceneName, 255, inputNullStyle);

            // The clear button's rectangle sits 26 pixels in from the right end of the name box;
            // the button itself is drawn after the trim.
            rc = new Rect(this.dialogRect.x + x + inputStyle.normal.background.width - 26, this.dialogRect.y + y + 7, 13, 13);
            // Leading spaces are removed on every GUI event; trailing spaces are removed once the
            // field loses focus, so words can be typed with spaces between them.
            UserInfo.sceneName = GUI.GetNameOfFocusedControl() == "sceneNameInput" ? UserInfo.sceneName.TrimStart() : UserInfo.sceneName.Trim();
            // 功能上的优化，剔除字符串左右两侧的空格；
            // 删除键按钮
            if (GUI.Button(rc, string.Empty, inputNullStyle))
            {
                // An emptied name makes the next Repaint switch the box back to texture 0, unless
                // the field has focus.
                UserInfo.sceneName = string.Empty;
            }


            // 输入C
            inputStyle.normal.background = inputCNotNull ? inputTextures[4] : inputTextures[3];

            // The description row starts at y = 279 + 45 = 324.
            y += 45;
            rc = new Rect(this.dialogRect.x + x + 3, this.dialogRect.y + y, inputStyle.normal.background.width, inputStyle.normal.background.height);
            GUI.Box(rc, string.Empty, inputStyle);//a dialog

            rc = new Rect(this.dialogRect.x + x + 12, this.dialogRect.y + y + 5, inputStyle.normal.background.width - 16, inputStyle.normal.background.height - 8);
            GUI.SetNextControlName("sceneDescInput");
            // Caps the description at 80 characters. The trim below drops a trailing space or
            // newline once the field loses focus.
            UserInfo.sceneDesc = GUI.TextArea(rc, UserInfo.sceneDesc, 80, inputTextAreaNullStyle);
            UserInfo.sceneDesc = GUI.GetNameOfFocusedControl() == "sceneDescInput" ? UserInfo.sceneDesc.TrimStart() : UserInfo.sceneDesc.Trim();
            // 功能上的优化，剔除字符串左右两侧的空格；

            y += 85;

            //另存为
            rc = new Rect(this.dialogRect.x + x, this.dialogRect.y + y, btnSaveAsStyle.normal.background.width, btnSaveAsStyle.normal.background.height);
            // In English none of the Save As controls are drawn, but Save is still placed 180
            // pixels to the right, so its position does not depend on the language.
            if (Language.language != "en")
            {
                // Save As works only for an existing scene; for a new scene a grey image is drawn
                // and cannot be clicked.
                if (!UserInfo.newScene)
                {
                    if (GUI.Button(rc, string.Empty, btnSaveAsStyle))
                    {

                        // The name is trimmed here, so a name of only spaces arrives here empty
                        // and is rejected.
                        UserInfo.sceneName = UserInfo.sceneName.Trim();
                        // The description is trimmed as well, so no surrounding whitespace reaches
                        // the save call.
                        UserInfo.sceneDesc = UserInfo.sceneDesc.Trim();
                        if (string.IsNullOrEmpty(UserInfo.sceneName))
                        {
                            // Shows the localized empty-name message and keeps the dialog open.
                            InfoPushPanel.Instance.ShowInfo(Language.get("场景名不能为空"), 3);
                        }
                        else
                        {

                            // This path starts saveModel before restoring the main UI and
                            // disabling the panel.
                            WebWork.Instance.saveModel(UserInfo.sceneID, UserInfo.sceneName, UserInfo.sceneTags, UserInfo.sceneDesc, togglePublic);

                            //关闭上传框IU
                            WebWork.Instance.ShowUI();
                            this.enabled = false;
                        }
                    }

                }
                else
                {
                    GUI.Box(rc, string.Empty, nullSaveAsStyle);
                }

            }
            // Save sits 180 pixels to the right of the Save As slot.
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


            // The private-save row sits 50 pixels below the Save row, at y = 459.
            y += 50;
            rc = new Rect(this.dialogRect.x + x , this.dialogRect.y + y, btnSaveAsPrivateStyle.normal.background.width, btnSaveAsPrivateStyle.normal.background.height);

            if (Language.language != "en")
            {
                if (GUI.Button(rc, string.Empty, btnSaveAsPrivateStyle))
                {

                    UserInfo.sceneName = UserInfo.sceneName.Trim();
                    UserInfo.sceneDesc = UserInfo.sceneDesc.Trim();
                    if (string.IsNullOrEmpty(UserInfo.sceneName))
                    {
                        InfoPushPanel.Instance.ShowInfo(Language.get("场景名不能为空"), 3);
                    }
                    else
                    {

                        // The private choice is passed only by clearing
                        // WebWork.Instance.isPublicScene before the call; togglePublic is passed
                        // unchanged, as in the other buttons.
                        WebWork.Instance.isPublicScene = false;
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

                        //关闭上传框IU
                        WebWork.Instance.ShowUI();
                        // The panel closes only when the name check passes; an empty name leaves
                        // it open with a message.
                        this.enabled = false;
                    }
                }


                rc.x += 180;
                // Purchase sits 180 pixels right of the private-save button.
                if (GUI.Button(rc, string.Empty, btnPurchaseStyle))
                {
                    // Purchase needs a non-empty sceneID and a scene with no pending changes. For
                    // example, a scene that was never saved has an empty sceneID and falls through
                    // to the message.
                    if (!string.IsNullOrEmpty(UserInfo.sceneID) && ! CommandManager.Instance.DirtyScene )
                    {
                        // Application.ExternalCall calls the named JavaScript function in the
                        // hosting page, passing "offline" and the scene id.
                        Application.ExternalCall("uModel.ExecuteJavaScript" , "offline" , UserInfo.sceneID);

                        //关闭上传框IU
                        WebWork.Instance.ShowUI();
                        this.enabled = false;
                    }
                    else
                    {
                        // Shows the localized message asking the user to save the scene, and
                        // leaves the panel open.
                        InfoPushPanel.Instance.ShowInfo(Language.get("请保存场景"), 2);
                    }
                }
            }




            // Each flag is true when its field has focus or holds text, so a focused, still-empty
            // field already shows its focused image.
            if (Event.current.type == UnityEngine.EventType.Repaint)
            {
                if (GUI.GetNameOfFocusedControl().Equals("sceneNameInput"))
                {
                    this.inputANotNull = true;
                }
                else if (!string.IsNullOrEmpty(UserInfo.sceneName))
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

            // Restores the cursor color saved at the start of the method.
            GUI.skin.settings.cursorColor = color;
        }
    }
}
