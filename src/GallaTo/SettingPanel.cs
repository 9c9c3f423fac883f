/*
 * Builds and runs an immediate-mode settings window with three tabs: sky and lighting effects,
 * scene camera options, and scene baking. Awake loads the button art, picking English textures
 * when the language is "en", reads saved toggles from PlayerPrefs and applies them through
 * Effects. OnDraw runs every GUI pass. It redraws the tabs and controls, writes slider values
 * straight into SkyBoxManager's fields, and resizes the panel to fit the active tab before
 * CalculateRect positions it. Effects and its helpers push the toggle states out to the
 * directional light, OrbitCamera and BaseApp. OnApplicationQuit writes the toggles back to
 * PlayerPrefs and asks SettingManager to save.
 */
using UnityEngine;
using Dranonor;

namespace GallaTo
{
    /// <summary>
    /// The panel's size comes from panelWidth and panelHeight, and its screen rectangle is rcPanel.
    /// OnDraw changes panelHeight on every pass, so the window grows or shrinks with the tab and
    /// with day or night.
    /// </summary>
    public class SettingPanel : GUIPanel {
        /// <summary>
        /// Set in Awake to the last instance that woke, so other code can reach the panel without a
        /// scene lookup.
        /// </summary>
        public static SettingPanel Instance { get; private set; }

        
        /// <summary>
        /// Three background pieces stack into one window: the top image, a middle strip stretched
        /// to fill the height, and the bottom image.
        /// </summary>
        GUIStyle backgroundStyle;
        GUIStyle backgroundStyle1;
        GUIStyle backgroundStyle2;
        GUIStyle closeStyle;
        /// <summary>
        /// One GUIStyle shared by the tabs and most toggle buttons. Its normal background is
        /// reassigned just before each button is drawn, so a button shows whatever texture was
        /// assigned last.
        /// </summary>
        GUIStyle buttonStyle;
        GUIStyle button1Style;
        GUIStyle timeStyle;
        GUIStyle labelStyle;
        GUIStyle resetStyle;
        GUIStyle colorStyle;
        /// <summary>
        /// Passed as the slider track style so the slider itself draws no bar. The grey bar and the
        /// coloured fill are drawn as separate labels underneath it.
        /// </summary>
        GUIStyle emptyStyle;
        /// <summary>
        /// The grey track texture. Its width and height also drive the size and position of every
        /// slider row.
        /// </summary>
        GUIStyle slideStyle;
        /// <summary>
        /// Thumb texture for every slider, fixed at 8.4 by 14.8 pixels in Awake.
        /// </summary>
        GUIStyle thumbStyle;
        GUIStyle newGuiStyle;
        GUIStyle textStyle;
        GUIStyle lineStyle;
        GUIStyle fpsCtrlStyle;

        /// <summary>
        /// Tab and toggle textures, indexed in load order: 0 effects tab, 1 scene tab, 2 bake tab,
        /// 3 shadow toggle. imagesHover holds the highlighted version for each index.
        /// </summary>
        Texture2D []images;
        Texture2D []imagesHover;

        /// <summary>
        /// Fill textures for the sliders: 0 for the time bar, 1 for most sliders and the blue
        /// wavelength, 2 for red and 3 for green.
        /// </summary>
        Texture2D []slideColor;

        /// <summary>
        /// Textures for the scene toggles: 0 right-button rotate, 1 colour correction, 2 floor
        /// switch. The plain "_a" texture is shown while a toggle is on and the "_b" texture while
        /// it is off.
        /// </summary>
        Texture2D []sceneImages;
        Texture2D []sceneImagesHover;

        /// <summary>
        /// Found by name in Awake. EffectShadow switches its shadows between Hard and None.
        /// </summary>
        Light directionalLight;

        /// <summary>
        /// Selected tab: 0 effects, 1 scene, 2 bake. It starts at 0 and only changes when a tab
        /// button is clicked.
        /// </summary>
        int settingIdx =0;

        public bool fpsNormal = true;//漫游模式

        /// <summary>
        /// Index 0 (shadows) is read and applied here. The saved values for indices 1 and 2 are
        /// also restored and written back on quit.
        /// </summary>
        public bool[] buttonOpened = new bool[3] { false, false, false };//阴影、SSAO、太阳光开关
        /// <summary>
        /// Index 0 drives OrbitCamera through EffectRightButtonRotate, and index 1 drives
        /// BaseApp.SetColorCorrectionCurves. Colour correction defaults to on when nothing is
        /// saved.
        /// </summary>
        public bool[] buttonSceneOpened = new bool[2] { false,true};//右键旋转、颜色校正开关
        /// <summary>
        /// Copied from SettingManager in Awake.
        /// </summary>
        bool autoGenerateRooms = true;//自动生成房间

        /// <summary>
        /// Multiplier for slider hit-area height. Each slider's rectangle is five times the track
        /// texture height, while the visible bar is only the height divided by 1.5, so the slider
        /// is easier to grab than it looks.
        /// </summary>
        float slideWidth = 5;  //滑动条宽度

        /// <summary>
        /// 0 shows the sun controls and 1 the moon and star controls. OnDraw recomputes it on each
        /// pass of the effects tab from the timeline hour.
        /// </summary>
        int showFlag;
        bool fogSetting;

        /// <summary>
        /// Reset button placement for the current day or night layout: 313 and 318 at night, 374
        /// and 399 by day. Only btnPos is used to place the button.
        /// </summary>
        float fogPos;
        float btnPos;
        /// <summary>
        /// Persists the toggles as 1 or 0 integers, because PlayerPrefs has no bool type. Awake
        /// turns them back into bools by comparing with 1, so any other stored integer reads as
        /// false.
        /// </summary>
        void OnApplicationQuit()
        {
            PlayerPrefs.SetInt("Setting.EnableShadow",buttonOpened[0]? 1:0);
            PlayerPrefs.SetInt("Setting.EnableFog",buttonOpened[1]? 1:0);
            PlayerPrefs.SetInt("EffectPanel_buttonOpened_3", buttonOpened[2] ? 1 : 0);

            PlayerPrefs.SetInt("Setting.RightButtonRotate",buttonSceneOpened[0]? 1:0);
            PlayerPrefs.SetInt("Setting.ColorCorrection",buttonSceneOpened[1]? 1:0);

            PlayerPrefs.SetInt("Setting.FPSMode",fpsNormal? 1:0);

            // Called after the PlayerPrefs writes so the manager's own settings are saved in the
            // same quit pass.
            SettingManager.Instance.Save();
        }

        void Awake()
        {
            // Assigned first so Instance is valid even if a later step in Awake throws.
            Instance = this;
            // The suffix is appended to every language-specific texture path, such as
            // "btn_effect_a" becoming "btn_effect_a_en". Any language other than "en" keeps the
            // base names.
            string lanStr = string.Empty;
            if (Language.language.Equals("en"))
            {
                lanStr = "_en";
            }
            timeStyle = new GUIStyle();
            colorStyle = new GUIStyle();

            emptyStyle = new GUIStyle();
            newGuiStyle = new GUIStyle();

            textStyle = new GUIStyle();
            textStyle.alignment = TextAnchor.MiddleCenter;

            buttonStyle = new GUIStyle();
            button1Style = new GUIStyle();

            // The bake tab's two buttons share this style. It has a normal and a hover texture but
            // no pressed texture.
            button1Style.normal.background = Resources.Load<Texture2D>("GUI/SettingPanel/btn_A");
            button1Style.hover.background = Resources.Load<Texture2D>("GUI/SettingPanel/btn_B");
            button1Style.alignment = TextAnchor.MiddleCenter;
            

            //背景
            backgroundStyle = new GUIStyle();
            backgroundStyle.normal.background = Resources.Load<Texture2D>("GUI/SettingPanel/img_mbBg1");
            backgroundStyle1 = new GUIStyle();
            backgroundStyle1.normal.background = Resources.Load<Texture2D>("GUI/SettingPanel/img_mbBg2");
            backgroundStyle2 = new GUIStyle();
            backgroundStyle2.normal.background = Resources.Load<Texture2D>("GUI/SettingPanel/img_mbBg3");

            //关闭
            closeStyle = new GUIStyle();

            closeStyle.normal.background = Resources.Load<Texture2D>("GUI/SettingPanel/btn_close_a");
            closeStyle.active.background = Resources.Load<Texture2D>("GUI/SettingPanel/btn_close_b");
            // Hover reuses the pressed texture, so the close button looks the same under the mouse
            // and while it is held.
            closeStyle.hover.background = closeStyle.active.background;

            // images and imagesHover are sized for six entries. The cnt counter below fills them
            // in order, so adding an entry means keeping that order in step with the indices
            // OnDraw uses.
            images = new Texture2D[6];
            imagesHover = new Texture2D[6];
            slideColor = new Texture2D[4];

            // The shadow toggle at index 3 loads "_b" as its plain image and "_a" as its
            // highlighted one.
            int cnt = 0;
            //特效
            images[cnt] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_effect_a"+lanStr);
            imagesHover[cnt] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_effect_b"+lanStr);
            cnt++;

            //场景
            images[cnt] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_scene_a"+lanStr);
            imagesHover[cnt] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_scene_b"+lanStr);
            cnt++;

            images[cnt] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_bake_a"+lanStr);
            imagesHover[cnt] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_bake_b"+lanStr);
            cnt++;
            //YY关闭
            images[cnt] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_yyclose_b"+lanStr);
            imagesHover[cnt] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_yyclose_a"+lanStr);
            cnt++;

            //slide color
            int colorCnt = 0;
            // Index 0 is the time-bar fill, assigned to timeStyle in OnDraw. The other three are
            // swapped into colorStyle as each slider row needs them.
            slideColor[colorCnt] = Resources.Load<Texture2D>("GUI/SettingPanel/img_sunshine_on");
            colorCnt++;
            slideColor[colorCnt] = Resources.Load<Texture2D>("GUI/SettingPanel/bar_blue");
            colorCnt++;
            slideColor[colorCnt] = Resources.Load<Texture2D>("GUI/SettingPanel/bar_red");
            colorCnt++;
            slideColor[colorCnt] = Resources.Load<Texture2D>("GUI/SettingPanel/bar_green");

            thumbStyle = new GUIStyle();
            thumbStyle.normal.background = Resources.Load<Texture2D>("GUI/SettingPanel/litterBar");
            thumbStyle.fixedWidth = 8.4f;
            thumbStyle.fixedHeight = 14.8f;
            

            lineStyle = new GUIStyle();
            lineStyle.normal.background = Resources.Load<Texture2D>("GUI/SettingPanel/img_line");

            // Width is fixed to the top background texture's width. The 300 height is replaced by
            // OnDraw on the first pass.
            panelWidth = backgroundStyle.normal.background.width;
            panelHeight = 300;

            labelStyle = new GUIStyle();
            labelStyle.normal.textColor = new Color(0.4f, 0.4f, 0.4f);
            labelStyle.fontSize = 15;
            //Slide
            slideStyle = new GUIStyle();
            slideStyle.normal.background = Resources.Load<Texture2D>("GUI/SettingPanel/bar_grey");

            resetStyle = new GUIStyle();
            resetStyle.normal.background = Resources.Load<Texture2D>("GUI/SettingPanel/btn_rest" + lanStr);
            resetStyle.hover.background = Resources.Load<Texture2D>("GUI/SettingPanel/btn_rest_on" + lanStr);
            resetStyle.active.background = Resources.Load<Texture2D>("GUI/SettingPanel/btn_rest_press" + lanStr);

            // Requires a scene object named exactly "Directional light" with a Light component. If
            // there is none, Find returns null and GetComponent throws, so Awake stops here.
            directionalLight = GameObject.Find("Directional light").GetComponent<Light>();

            // cnt is reused, now indexing sceneImages and sceneImagesHover from 0.
            cnt = 0;

            sceneImages = new Texture2D[3];
            sceneImagesHover = new Texture2D[3];
            sceneImages[cnt] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_RightButtonRotate_a" + lanStr);
            sceneImagesHover[cnt] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_RightButtonRotate_b" + lanStr);
            cnt++;

            sceneImages[cnt] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_ColorCorrection_a" + lanStr);
            sceneImagesHover[cnt] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_ColorCorrection_b" + lanStr);
            cnt++;

            sceneImages[cnt] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_floor_switch_a" + lanStr);
            sceneImagesHover[cnt] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_floor_switch_b" + lanStr);


            // Style for the walk-mode toggle. normal and active hold the off and pressed art.
            fpsCtrlStyle = new GUIStyle();
            fpsCtrlStyle.normal.background = Resources.Load<Texture2D>("GUI/SettingPanel/btn_FpsView_a" + lanStr);
            fpsCtrlStyle.active.background = Resources.Load<Texture2D>("GUI/SettingPanel/btn_FpsView_b" + lanStr);

            // The on states reuse the same two textures in reverse. A toggle that is on shows the
            // pressed art, and pressing it while on shows the plain art.
            fpsCtrlStyle.onNormal.background = fpsCtrlStyle.active.background;
            fpsCtrlStyle.onActive.background = fpsCtrlStyle.normal.background;

            // Each value is restored only when its key exists, so a first run keeps the field
            // defaults declared above.
            if (PlayerPrefs.HasKey("Setting.EnableShadow"))
            {
                buttonOpened[0]= PlayerPrefs.GetInt("Setting.EnableShadow")==1?true: false;
            }
            if (PlayerPrefs.HasKey("EffectPanel_buttonOpened_2"))
            {
                buttonOpened[1] = PlayerPrefs.GetInt("EffectPanel_buttonOpened_2") == 1 ? true : false;
            }
            if (PlayerPrefs.HasKey("EffectPanel_buttonOpened_3"))
            {
                buttonOpened[2] = PlayerPrefs.GetInt("EffectPanel_buttonOpened_3") == 1 ? true : false;
            }

            if (PlayerPrefs.HasKey("Setting.RightButtonRotate"))
            {
                buttonSceneOpened[0] = PlayerPrefs.GetInt("Setting.RightButtonRotate") == 1 ? true : false;
            }
            if (PlayerPrefs.HasKey("Setting.ColorCorrection"))
            {
                buttonSceneOpened[1] = PlayerPrefs.GetInt("Setting.ColorCorrection") == 1 ? true : false;
            }

            // Defaults to true before the optional saved value is read, so a missing key means
            // walk mode is on.
            fpsNormal = true;
            if (PlayerPrefs.HasKey("Setting.FPSMode"))
            {
                fpsNormal = PlayerPrefs.GetInt("Setting.FPSMode") == 1 ? true : false;
            }

            // Copied from SettingManager, unlike the other settings, which come from PlayerPrefs.
            autoGenerateRooms = SettingManager.Instance.OnlyGenerateNewWallRooms;

            // Applies the loaded toggles at startup so the light, camera and colour correction
            // match the saved state before the panel is first drawn.
            Effects();
        }

        /// <summary>
        /// Centres the panel horizontally and fixes its top edge 100 pixels down. For example, on a
        /// 1280-wide screen with a 400-wide panel, x is 640 - 200 = 440.
        /// </summary>
        public override void CalculateRect()
        {
            rcPanel = new Rect(Screen.width / 2 - panelWidth / 2, 100, panelWidth, panelHeight);
        }

        /// <summary>
        /// Coordinates are relative to the panel. The order matters: background, close button,
        /// tabs, then the selected tab's controls, then the panel height and rectangle are
        /// recalculated, and finally the tooltip is forwarded.
        /// </summary>
        public override void OnDraw()
        {
            // Top piece at y 0. The middle piece starts at the top texture's height, and its
            // height is panelHeight minus the top and bottom texture heights, so the three pieces
            // always span exactly panelHeight.
            GUI.Box(new Rect(0, 0, backgroundStyle.normal.background.width, backgroundStyle.normal.background.height), string.Empty, backgroundStyle);
            GUI.Box(new Rect(0, backgroundStyle.normal.background.height, backgroundStyle1.normal.background.width, panelHeight - backgroundStyle.normal.background.height - backgroundStyle2.normal.background.height), string.Empty, backgroundStyle1);
            GUI.Box(new Rect(0, panelHeight - backgroundStyle2.normal.background.height, backgroundStyle2.normal.background.width, backgroundStyle2.normal.background.height), string.Empty, backgroundStyle2);


            // The tooltip text in GUIContent becomes GUI.tooltip while the mouse is over the
            // button, and is forwarded to TooltipPanel at the end of OnDraw. Clicking disables the
            // component, which stops its OnDraw from being called.
            if (GUI.Button(new Rect(backgroundStyle.normal.background.width - 31, 19, closeStyle.normal.background.width, closeStyle.normal.background.height), new GUIContent(string.Empty, Language.get("关闭")), closeStyle))
            {
                this.enabled = false;
            }

            //tab

            int cnt = 0;

            // The selected tab shows its highlighted texture and the others their plain one. The
            // texture must be set before GUI.Button reads the shared style.
            if (settingIdx == 0)
            {
                buttonStyle.normal.background = imagesHover[cnt];
            }
            else
            {
                buttonStyle.normal.background = images[cnt];
            }
            // Tab x positions are 15 plus the tab index times the current texture width, so all
            // tab textures are expected to share one width.
            if (GUI.Button(new Rect(15, 30, buttonStyle.normal.background.width, buttonStyle.normal.background.height), string.Empty, buttonStyle))
            {
                settingIdx = 0;
            }
            cnt++;

            if (settingIdx == 1)
            {
                buttonStyle.normal.background = imagesHover[cnt];
            }
            else
            {
                buttonStyle.normal.background = images[cnt];
            }
            if (GUI.Button(new Rect(15 + buttonStyle.normal.background.width, 30, buttonStyle.normal.background.width, buttonStyle.normal.background.height), string.Empty, buttonStyle))
            {
                settingIdx = 1;
            }
            cnt++;

            // The bake tab is hidden for English. cnt is still incremented afterwards, so the
            // shadow toggle keeps index 3 in either language.
            if (Language.language!="en")
            {
                if (settingIdx == 2)
                {
                    buttonStyle.normal.background = imagesHover[cnt];
                }
                else
                {
                    buttonStyle.normal.background = images[cnt];
                }
                if (GUI.Button(new Rect(15 + buttonStyle.normal.background.width * 2, 30, buttonStyle.normal.background.width, buttonStyle.normal.background.height), string.Empty, buttonStyle))
                {
                    settingIdx = 2;
                }
            }
            cnt++;

            // Base height for the effects tab: both end-piece heights plus 300. The day and night
            // branches add to it, while the scene and bake tabs overwrite it with fixed values.
            panelHeight = backgroundStyle.normal.background.height + backgroundStyle2.normal.background.height + 300;

            if (settingIdx == 0)
            {
                // 开启阴影
                int singleOptionStartX = 30;
                int singleOptionStartY = 70;

                // The shadow button carries a tooltip, and a click flips the flag and re-runs
                // Effects. Shadows are only applied to the light when Effects' 3D check passes.
                if (buttonOpened[0])
                {
                    buttonStyle.normal.background = imagesHover[cnt];
                }else {
                    buttonStyle.normal.background = images[cnt];
                }

                if (GUI.Button(new Rect(singleOptionStartX, singleOptionStartY, buttonStyle.normal.background.width, buttonStyle.normal.background.height), new GUIContent(string.Empty, Language.get("阴影")), buttonStyle))
                {
                    buttonOpened[0] = !buttonOpened[0];
                    Effects();
                }

                cnt++;

                //颜色校正
                if (buttonSceneOpened [1])
                {
                    buttonStyle.normal.background = sceneImages [1];
                }
                else {
                    buttonStyle.normal.background = sceneImagesHover [1];
                }
                    
                // Colour correction sits 115 pixels to the right of the shadow toggle on the same
                // row. It reuses buttonSceneOpened[1], the same flag the scene tab's settings use.
                if (GUI.Button(new Rect(singleOptionStartX + 115, singleOptionStartY, buttonStyle.normal.background.width, buttonStyle.normal.background.height), string.Empty, buttonStyle))
                {
                    buttonSceneOpened [1] = !buttonSceneOpened [1];
                    Effects();
                }

                // Hours before 5.83 or after 19 count as night. For example, a timeline of 20.5
                // selects the moon layout with the reset button at y 318, while 12 selects the sun
                // layout with it at y 399.
                if (SkyBoxManager.Instance.timelineValue < 5.83f || SkyBoxManager.Instance.timelineValue > 19)
                {
                    showFlag = 1;
                    fogPos = 313;
                    btnPos = fogPos + 5;
                   
                }
                else
                {
                    showFlag = 0;
                    fogPos = 374;
                    btnPos = fogPos + 25;
                }

                // Row layout: each slider row is 27 pixels below the previous one. Rows start from
                // singleOptionStartY, which is 70 plus 25 here and then plus 20 before the time
                // slider.
                int sliderStartX = 0;
                int InputFieldStartX = 0;

                singleOptionStartY += 25;

                // Divider line drawn between the toggle row and the sliders.
                GUI.Box(new Rect(sliderStartX + 22, singleOptionStartY + 5, lineStyle.normal.background.width, lineStyle.normal.background.height), string.Empty, lineStyle);

                cnt = 0;
                timeStyle.normal.background = slideColor[cnt];


                singleOptionStartY += 20;
                //Update slider value
                GUI.Label(new Rect(sliderStartX + 30, singleOptionStartY + 24, slideStyle.normal.background.width * 1.5f + 13, slideStyle.normal.background.height), string.Empty, timeStyle);
                GUI.Label(new Rect(sliderStartX + 31, singleOptionStartY - 2, 40, 20), Language.get("时间轴"), labelStyle);
                // The slider result is written straight back to SkyBoxManager every pass. The
                // value goes to Sky.Timeline on the next line as well, so the sky follows the
                // slider without waiting for UpdateValue.
                SkyBoxManager.Instance.timelineValue = GUI.HorizontalSlider(new Rect(sliderStartX + 30, singleOptionStartY + 19, slideStyle.normal.background.width * 1.5f + 13, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.timelineValue, 0, 23.99f, emptyStyle, thumbStyle);
                SkyBoxManager.Instance.Sky.Timeline = SkyBoxManager.Instance.timelineValue;


                // Whole hours come from the int cast, and minutes are the fraction times 60
                // formatted as two digits. For example, 13.5 gives "13:30" and 6.25 gives "6:15",
                // with no leading zero on the hour.
                string timelineTips = ((int)SkyBoxManager.Instance.timelineValue).ToString() + ":" + (((SkyBoxManager.Instance.timelineValue - (int)SkyBoxManager.Instance.timelineValue) * 60).ToString("00"));
                GUI.Label(new Rect(InputFieldStartX + 225, singleOptionStartY - 2, 40, 20), timelineTips, labelStyle);

                cnt = 1;
                colorStyle.normal.background = slideColor[cnt];
                singleOptionStartY += 46;

                //Sun or moon

                GUI.Label(new Rect(sliderStartX + 30, singleOptionStartY, 40, 20), showFlag == 0 ? Language.get("太阳方位") : Language.get("月亮方位"), labelStyle);
                // The sun/moon direction track is 3 pixels narrower than the other tracks (width*2
                // - 153 instead of - 150), but its fill uses the same width*2 - 156.5 scale.
                GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, slideStyle.normal.background.width * 2 - 153, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                // Fill width maps -180..180 onto 0..1 of the scaled bar, then subtracts
                // direction/360. With an effective bar width W, a value of 0 gives W/2, and 180
                // gives W - 0.5.
                GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, (SkyBoxManager.Instance.sunDirection + 180) / 360 * (slideStyle.normal.background.width * 2 - 153 - 3.5f) - SkyBoxManager.Instance.sunDirection / 360, slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);

                // The direction row is shown for both the sun and the moon. Only its label text
                // changes with showFlag.
                SkyBoxManager.Instance.sunDirection = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY, slideStyle.normal.background.width * 2 - 153, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.sunDirection, -180, 180, emptyStyle, thumbStyle);

                // Day-only rows: exposure, two scattering values, sun anisotropy, sun size and
                // three RGB wavelengths. Each row draws the grey track, a fill scaled by value
                // divided by the slider maximum, and then the invisible slider on top.
                if (showFlag == 0)
                {
                    singleOptionStartY += 27;
                    GUI.Label(new Rect(sliderStartX + 30, singleOptionStartY, 40, 20), Language.get("曝光"), labelStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    // Fill fraction is exposure / 5, matching the slider range 0..5. For example,
                    // 2.5 fills half of width*2 - 156.5.
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, (SkyBoxManager.Instance.exposure) / 5 * (slideStyle.normal.background.width * 2 - 153 - 3.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);

                    SkyBoxManager.Instance.exposure = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.exposure, 0, 5, emptyStyle, thumbStyle);
                    // Exposure is also pushed into Sky directly. The other day values are only
                    // stored on SkyBoxManager until UpdateValue runs at the end of this tab.
                    SkyBoxManager.Instance.Sky.Exposure = SkyBoxManager.Instance.exposure;

                    singleOptionStartY += 27;
                    GUI.Label(new Rect(sliderStartX + 30, singleOptionStartY, 40, 20), Language.get("大气散射"), labelStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, SkyBoxManager.Instance.rayleigh / 5 * (slideStyle.normal.background.width * 2 - 153 - 3.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);

                    SkyBoxManager.Instance.rayleigh = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.rayleigh, 0, 5, emptyStyle, thumbStyle);

                    singleOptionStartY += 27;
                    GUI.Label(new Rect(sliderStartX + 30, singleOptionStartY, 40, 20), Language.get("霾"), labelStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, SkyBoxManager.Instance.mie_Scattering / 5 * (slideStyle.normal.background.width * 2 - 153 - 3.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);

                    SkyBoxManager.Instance.mie_Scattering = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.mie_Scattering, 0, 5, emptyStyle, thumbStyle);

                    singleOptionStartY += 27;
                    GUI.Label(new Rect(sliderStartX + 30, singleOptionStartY, 40, 20), Language.get("阳光系数"), labelStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    // Anisotropy is capped at 0.9995, and the fill divides by the same cap, so the
                    // maximum value fills the bar.
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, SkyBoxManager.Instance.sun_anisotropy_Factor / 0.9995f * (slideStyle.normal.background.width * 2 - 153 - 3.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
                    SkyBoxManager.Instance.sun_anisotropy_Factor = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.sun_anisotropy_Factor, 0, 0.9995f, emptyStyle, thumbStyle);

                    singleOptionStartY += 27;
                    GUI.Label(new Rect(sliderStartX + 30, singleOptionStartY, 40, 20), Language.get("太阳尺寸"), labelStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, SkyBoxManager.Instance.sunSize / 9.999f * (slideStyle.normal.background.width * 2 - 153 - 3.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
                    // Sun size runs from 0.001 to 10, but the fill divides by 9.999.
                    SkyBoxManager.Instance.sunSize = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.sunSize, 0.001f, 10, emptyStyle, thumbStyle);

                    singleOptionStartY += 27;
                    // colorStyle is swapped to the red fill here, then green, then back to index 1
                    // for blue. Each swap must come before that row's fill label is drawn.
                    cnt = 2;
                    colorStyle.normal.background = slideColor[cnt];
                    GUI.Label(new Rect(sliderStartX + 30, singleOptionStartY, 40, 20), Language.get("红"), labelStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    // Wavelength sliders span 380..780, and the fill uses (value - 380) / 400. For
                    // example, 580 gives a fill of 0.5.
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, (SkyBoxManager.Instance.wavelengths_X - 380) / 400 * (slideStyle.normal.background.width * 2 - 153 - 3.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
                    SkyBoxManager.Instance.wavelengths_X = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.wavelengths_X, 380, 780, emptyStyle, thumbStyle);

                    singleOptionStartY += 27;
                    cnt = 3;
                    colorStyle.normal.background = slideColor[cnt];
                    GUI.Label(new Rect(sliderStartX + 30, singleOptionStartY, 40, 20), Language.get("绿"), labelStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, (SkyBoxManager.Instance.wavelengths_Y - 380) / 400 * (slideStyle.normal.background.width * 2 - 153 - 3.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
                    SkyBoxManager.Instance.wavelengths_Y = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.wavelengths_Y, 380, 780, emptyStyle, thumbStyle);

                    singleOptionStartY += 27;
                    // Index 1 is the blue bar texture, the same one used for the earlier sliders.
                    cnt = 1;
                    colorStyle.normal.background = slideColor[cnt];
                    GUI.Label(new Rect(sliderStartX + 30, singleOptionStartY, 40, 20), Language.get("蓝"), labelStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, (SkyBoxManager.Instance.wavelengths_Z - 380) / 400 * (slideStyle.normal.background.width * 2 - 153 - 3.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
                    SkyBoxManager.Instance.wavelengths_Z = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.wavelengths_Z, 380, 780, emptyStyle, thumbStyle);

                    // Adds 100 pixels so the background covers the extra day rows.
                    panelHeight += 100;
                }
                // Night-only rows: star brightness (0..5), outer space intensity (0..2), and moon
                // size plus inner and outer corona (each 0..1). Each fill divides by its slider
                // maximum.
                if (showFlag == 1)
                {
                    singleOptionStartY += 27;
                    GUI.Label(new Rect(sliderStartX + 30, singleOptionStartY, 40, 20), Language.get("星星的亮度"), labelStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, SkyBoxManager.Instance.star_Intensity / 5 * (slideStyle.normal.background.width * 2 - 153 - 3.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
                    SkyBoxManager.Instance.star_Intensity = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.star_Intensity, 0, 5, emptyStyle, thumbStyle);

                    singleOptionStartY += 27;
                    GUI.Label(new Rect(sliderStartX + 30, singleOptionStartY, 40, 20), Language.get("宇宙背景"), labelStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    // Fill uses outer_space_Intensity / 2 because this slider's range is 0..2.
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, SkyBoxManager.Instance.outer_space_Intensity / 2 * (slideStyle.normal.background.width * 2 - 153 - 3.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
                    SkyBoxManager.Instance.outer_space_Intensity = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.outer_space_Intensity, 0, 2, emptyStyle, thumbStyle);

                    singleOptionStartY += 27;
                    GUI.Label(new Rect(sliderStartX + 30, singleOptionStartY, 40, 20), Language.get("月亮尺寸"), labelStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, SkyBoxManager.Instance.moonSize / 1 * (slideStyle.normal.background.width * 2 - 153 - 3.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
                    SkyBoxManager.Instance.moonSize = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.moonSize, 0, 1, emptyStyle, thumbStyle);

                    singleOptionStartY += 27;
                    GUI.Label(new Rect(sliderStartX + 30, singleOptionStartY, 40, 20), Language.get("月亮内冕"), labelStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, SkyBoxManager.Instance.moon_Inner_Corona / 1 * (slideStyle.normal.background.width * 2 - 153 - 3.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
                    SkyBoxManager.Instance.moon_Inner_Corona = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.moon_Inner_Corona, 0, 1, emptyStyle, thumbStyle);

                    singleOptionStartY += 27;
                    GUI.Label(new Rect(sliderStartX + 30, singleOptionStartY, 40, 20), Language.get("月亮外冕"), labelStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY + 5, SkyBoxManager.Instance.moon_Outer_Corona / 1 * (slideStyle.normal.background.width * 2 - 153 - 3.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
                    SkyBoxManager.Instance.moon_Outer_Corona = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + sliderStartX - 20, singleOptionStartY, slideStyle.normal.background.width * 2 - 150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.moon_Outer_Corona, 0, 1, emptyStyle, thumbStyle);

                    // Night adds only 20 pixels, which matches the reset button sitting at 318
                    // instead of 399.
                    panelHeight += 20;
                }
                cnt++;
                // x centres the button on a span of 30 + (trackWidth*3 - 180)/2. For example, a
                // 200-wide track and an 80-wide button give 30 + 210 - 40 = 200. y comes from
                // btnPos, set above by the day/night check.
                if (GUI.Button(new Rect(sliderStartX + 30 + ((slideStyle.normal.background.width * 3f) - 180) / 2f - resetStyle.normal.background.width / 2f, btnPos, resetStyle.normal.background.width, resetStyle.normal.background.height), string.Empty, resetStyle))
                {
                    SkyBoxManager.Instance.ResetValue();
                }

                // Called after every effects-tab pass, including the one where ResetValue ran.
                // This lets SkyBoxManager apply whatever the sliders just wrote into its fields.
                SkyBoxManager.Instance.UpdateValue();
            }

            if (settingIdx == 1) {//场景

                // 右键旋转
                int singleOptionStartX = 30;
                int singleOptionStartY = 70;

                // Same "_a when on, _b when off" texture rule as colour correction. Clicking flips
                // the flag and re-runs Effects, which forwards it to OrbitCamera.
                if (buttonSceneOpened[0])
                {
                    buttonStyle.normal.background = sceneImages[0];
                }
                else
                {
                    buttonStyle.normal.background = sceneImagesHover[0];
                }

                if (GUI.Button(new Rect(singleOptionStartX, singleOptionStartY, buttonStyle.normal.background.width, buttonStyle.normal.background.height), string.Empty, buttonStyle))
                {
                    buttonSceneOpened[0] = !buttonSceneOpened[0];
                    Effects();
                }
                // The walk-mode toggle sits 30 pixels below. Its on/off art comes from
                // fpsCtrlStyle's swapped on-state textures, and the value is only saved on quit.
                singleOptionStartY += 30;

                //FpsVIewStyle
                fpsNormal = GUI.Toggle(new Rect(singleOptionStartX, singleOptionStartY, fpsCtrlStyle.normal.background.width, fpsCtrlStyle.normal.background.height), fpsNormal, string.Empty, fpsCtrlStyle);

                // The scene tab uses a fixed 190-pixel height, replacing the base height set
                // earlier in this pass.
                panelHeight = 190;
            }

            if (settingIdx == 2) {
                //烘焙
                int buttonX = 22;
                // The bake tab is only reachable when the language isn't "en", because its tab
                // button is hidden otherwise.
                int buttonY = 60;
                // Rich-text markup in the string colours the notice red, with centred alignment
                // coming from textStyle.
                GUI.Label(new Rect(0, buttonY, panelWidth, button1Style.normal.background.height), "<color=red>烘焙效果会在预览时候生效</color>",textStyle);
                buttonY += 40;
                if (GUI.Button(new Rect(buttonX, buttonY, button1Style.normal.background.width, button1Style.normal.background.height), Language.get("烘焙"),button1Style))
                {
                    // Baking needs a scene with no unsaved changes and a non-empty sceneID.
                    // Otherwise the user gets a two-second notice instead.
                    if (!CommandManager.Instance.DirtyScene && !string.IsNullOrEmpty(UserInfo.sceneID))
                    {
                        // Application.ExternalCall invokes a function in the hosting web page. It
                        // passes the scene id and the result of BaseApp.ExportToMax as arguments.
                        Application.ExternalCall("bakingScene", UserInfo.sceneID, BaseApp.Instance.ExportToMax());
                    }else
                    {
                        InfoPushPanel.Instance.ShowInfo(Language.get("请保存场景"), 2.0f);
                    }
                    // The panel closes after a click on the bake button, whether the bake request
                    // went out or the notice was shown.
                    this.enabled = false;
                }
                buttonX += button1Style.normal.background.width + 10;
                // The delete button sits one button width plus 10 pixels to the right. It closes
                // the panel and asks the page to delete the bake for the current sceneID, without
                // the save check used for baking.
                if (GUI.Button(new Rect(buttonX, buttonY, button1Style.normal.background.width, button1Style.normal.background.height), Language.get("删除"), button1Style))
                {
                    this.enabled = false;
                    Application.ExternalCall("deleteBaking", UserInfo.sceneID);
                }

                

                // The bake tab uses a fixed 175-pixel height.
                panelHeight = 175;
            }
            // Recomputed after the tab code has set panelHeight, so the rectangle matches this
            // pass's content.
            CalculateRect();

            // GUI.tooltip holds the tooltip of the control under the mouse from this pass, and is
            // empty when there is none. TooltipPanel receives it every frame.
            TooltipPanel.Instance.ToolTip = GUI.tooltip.ToString();
        }

        /// <summary>
        /// Pushes the current toggle flags to the scene. Awake calls it once, and OnDraw calls it
        /// after each toggle click. Shadows are only touched when Switch3DPanel exists and its
        /// Toggle3D is true. Camera rotation and colour correction are applied every time.
        /// </summary>
        public void Effects()
        {
            // The first check guards against a missing Switch3DPanel before Toggle3D is read. When
            // either check fails, the light keeps whatever shadow setting it had.
            if (Switch3DPanel.Instance && Switch3DPanel.Instance.Toggle3D)
            {
                EffectShadow(buttonOpened[0]);
            }

            EffectRightButtonRotate(buttonSceneOpened[0]);
            BaseApp.Instance.SetColorCorrectionCurves(buttonSceneOpened[1]);
        }

        /// <summary>
        /// Sets hard shadows when isShow is true and none otherwise. Soft shadows are never
        /// selected from here.
        /// </summary>
        public void EffectShadow(bool isShow)
        {
            if (isShow)
            {
                directionalLight.shadows = 	LightShadows.Hard;
            }else
            {
                directionalLight.shadows = LightShadows.None;
            }
        }

        public void EffectSSAO(bool isShow)
        {
            
        }

        public void EffectSun(bool isShow)
        {
            
        }

        /// <summary>
        /// Forwards the flag to OrbitCamera.Instance.enableLPMMRR, so OrbitCamera must exist
        /// whenever Effects runs.
        /// </summary>
        public void EffectRightButtonRotate(bool isShow)
        {
            OrbitCamera.Instance.enableLPMMRR = isShow;

        }

        
    }

}
