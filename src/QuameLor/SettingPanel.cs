/*
 * Draws an immediate-mode settings window with an effects tab and a scene tab, and turns its
 * toggles and sliders into changes to lighting, camera and sky. Awake loads every texture and
 * style, reads saved flags from PlayerPrefs and applies them once through Effects, and
 * OnApplicationQuit writes the flags back. Each OnDraw call draws the tab that settingIdx selects
 * and recomputes panelHeight from what was shown. It then calls CalculateRect so the window
 * rectangle follows the new height. Slider values go straight into fields of the shared
 * SkyBoxManager instance, so the sky state lives there rather than in this panel.
 */
using UnityEngine;
using SkyBoxManager = GallaTo.SkyBoxManager;
using Dranonor;

namespace QuameLor
{
    public class SettingPanel : GUIPanel
    {
        /// <summary>
        /// Top, middle and bottom pieces of the window background; OnDraw stretches the middle
        /// piece to fill whatever height panelHeight leaves between the other two.
        /// </summary>
        private GUIStyle backgroundStyle;
        private GUIStyle backgroundStyle1;
        private GUIStyle backgroundStyle2;
        private GUIStyle closeStyle;
        /// <summary>
        /// One style object shared by every image button: its normal background is reassigned just
        /// before each button is drawn, so the button's size comes from whichever texture was
        /// assigned last.
        /// </summary>
        private GUIStyle buttonStyle;
		private GUIStyle button1Style;
        /// <summary>
        /// Background for the bar under the timeline slider; OnDraw sets it to slideColor[0].
        /// </summary>
        private GUIStyle timeStyle;
        private GUIStyle labelStyle;
        private GUIStyle resetStyle;
        /// <summary>
        /// Draws the filled part of each slider bar; OnDraw swaps its background between the blue,
        /// red and green bar textures as it goes down the list.
        /// </summary>
        private GUIStyle colorStyle;
        /// <summary>
        /// Passed as the slider track style, so the HorizontalSlider controls draw only their thumb
        /// while the visible grey and coloured bars are drawn separately as labels.
        /// </summary>
        private GUIStyle emptyStyle;
		private GUIStyle slideStyle;
		private GUIStyle thumbStyle;
        private GUIStyle newGuiStyle;
        private GUIStyle textStyle;
        private GUIStyle lineStyle;

        /// <summary>
        /// Slot 0 is the effects tab, slot 1 the scene tab, slot 2 is loaded from the bake
        /// textures, and slot 3 is the shadow toggle; the matching imagesHover entry is the look
        /// used when a tab is selected or a toggle is on.
        /// </summary>
        private Texture2D[] images;
        private Texture2D[] imagesHover;

        /// <summary>
        /// Slot 0 is the timeline bar, then the blue, red and green fills used by the sky sliders.
        /// </summary>
        private Texture2D[] slideColor;

        /// <summary>
        /// Slot 0 is the right-button-rotate toggle and slot 1 the color-correction toggle;
        /// sceneImages is shown while a flag is on and sceneImagesHover while it is off.
        /// </summary>
        private Texture2D[] sceneImages;
        private Texture2D[] sceneImagesHover;

        private Light directionalLight;

        /// <summary>
        /// Selected tab: 0 draws the effects tab and 1 the scene tab; any other value draws neither
        /// and only sets a fixed height.
        /// </summary>
        private int settingIdx = 0;

        /// <summary>
        /// Slot 0 drives the directional light's shadows through Effects; every slot is saved to
        /// PlayerPrefs on quit.
        /// </summary>
        public bool[] buttonOpened = new bool[3];

        /// <summary>
        /// Slot 0 drives OrbitCamera.enableLPMMRR and slot 1 the color correction curves; slot 1
        /// starts true, so color correction is on unless a saved value says otherwise.
        /// </summary>
        public bool[] buttonSceneOpened = new bool[2] { false, true };
        /// <summary>
        /// 0 shows the sun rows of sliders and 1 the moon and star rows; OnDraw sets it from the
        /// timeline hour on every call.
        /// </summary>
        private int showFlag = 0;

        private bool fogSetting = false;

        /// <summary>
        /// Multiplies the slider hit area height, so each slider covers five bar heights while its
        /// visible bar is only two thirds of one.
        /// </summary>
        private float slideWidth = 5;

        /// <summary>
        /// Only used to derive btnPos, the vertical position of the reset button.
        /// </summary>
        private float fogPos = 0;

        private float btnPos;

        /// <summary>
        /// Set in Awake, so it refers to the most recently awakened panel.
        /// </summary>
        public static SettingPanel Instance { get; private set; }

        /// <summary>
        /// Flags are written only here, as 1 or 0, so a change made during a session is stored only
        /// if the application quits normally.
        /// </summary>
        void OnApplicationQuit()
        {
            //保存效果设置数据
            PlayerPrefs.SetInt("Setting.EnableShadow",buttonOpened[0] == true ? 1 : 0);
            PlayerPrefs.SetInt("Setting.EnableFog", buttonOpened[1] == true ? 1 : 0);
            PlayerPrefs.SetInt("EffectPanel_buttonOpened_3", buttonOpened[2] == true ? 1 : 0);
            //保存场景设置数据
            PlayerPrefs.SetInt("Setting.RightButtonRotate", buttonSceneOpened[0] == true ? 1 : 0);
            PlayerPrefs.SetInt("Setting.ColorCorrection", buttonSceneOpened[1] == true ? 1 : 0);
        }

        /// <summary>
        /// All textures and styles are set up before OnDraw can run, and the saved flags are
        /// applied at the end through Effects.
        /// </summary>
        void Awake()
        {
            Instance = this;

			string szName = string.Empty;
			// English adds an "_en" suffix to the path of every button texture that carries text;
			// other languages use the unsuffixed textures.
			if(Language.language.Equals("en"))
			{
				szName = "_en";
			}

            timeStyle = new GUIStyle();
            colorStyle = new GUIStyle();
            emptyStyle = new GUIStyle();
            newGuiStyle = new GUIStyle();
            textStyle = new GUIStyle();
            textStyle.alignment = TextAnchor.MiddleCenter;

            buttonStyle = new GUIStyle();

			button1Style = new GUIStyle();
			button1Style.normal.background = Resources.Load<Texture2D>("GUI/SettingPanel/btn_A");
			button1Style.hover.background = Resources.Load<Texture2D>("GUI/SettingPanel/btn_B");
			button1Style.alignment = TextAnchor.MiddleCenter;
            
			backgroundStyle = new GUIStyle();
            backgroundStyle.normal.background = Resources.Load<Texture2D>("GUI/SettingPanel/img_mbBg1");

            backgroundStyle1 = new GUIStyle();
            backgroundStyle1.normal.background = Resources.Load<Texture2D>("GUI/SettingPanel/img_mbBg2");

            backgroundStyle2 = new GUIStyle();
            backgroundStyle2.normal.background = Resources.Load<Texture2D>("GUI/SettingPanel/img_mbBg3");

            closeStyle = new GUIStyle();
            closeStyle.normal.background = Resources.Load<Texture2D>("GUI/SettingPanel/btn_close_a");
            closeStyle.active.background = Resources.Load<Texture2D>("GUI/SettingPanel/btn_close_b");
            closeStyle.hover.background = closeStyle.active.background;

            // 特效按钮和场景按钮
            images = new Texture2D[6];
            imagesHover = new Texture2D[6];
            slideColor = new Texture2D[4];

            int i = 0;
            images[i] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_effect_a" + szName);
            imagesHover[i] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_effect_b" + szName);
            i++;
            images[i] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_scene_a" + szName);
            imagesHover[i] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_scene_b" + szName);
            i++;
            images[i] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_bake_a" + szName);
            imagesHover[i] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_bake_b" + szName);
            i++;

            images[i] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_yyclose_b" + szName);
            imagesHover[i] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_yyclose_a" + szName);
            i++;
          
            int j = 0;
           
            slideColor[j] = Resources.Load<Texture2D>("GUI/SettingPanel/img_sunshine_on");
            j++;
            slideColor[j] = Resources.Load<Texture2D>("GUI/SettingPanel/bar_blue");
            j++;
            slideColor[j] = Resources.Load<Texture2D>("GUI/SettingPanel/bar_red");
            j++;
            slideColor[j] = Resources.Load<Texture2D>("GUI/SettingPanel/bar_green");
            
			thumbStyle = new GUIStyle ();
			thumbStyle.normal.background = Resources.Load<Texture2D>("GUI/SettingPanel/litterBar");
			thumbStyle.fixedWidth = 8.4f;
			thumbStyle.fixedHeight = 14.8f;

            lineStyle = new GUIStyle();
            lineStyle.normal.background = Resources.Load<Texture2D>("GUI/SettingPanel/img_line");

            // The window is as wide as its top background texture, and 300 is only the starting
            // height used by the first OnDraw before it recomputes panelHeight.
            panelWidth = backgroundStyle.normal.background.width;
			panelHeight = 300;

			labelStyle = new GUIStyle();
            labelStyle.normal.textColor = new Color(0.4f, 0.4f, 0.4f);
            labelStyle.fontSize = 15;

			slideStyle = new GUIStyle();
			slideStyle.normal.background = Resources.Load<Texture2D>("GUI/SettingPanel/bar_grey");

            resetStyle = new GUIStyle();
            resetStyle.normal.background = Resources.Load<Texture2D>("GUI/SettingPanel/btn_rest" + szName);
            resetStyle.hover.background = Resources.Load<Texture2D>("GUI/SettingPanel/btn_rest_on" + szName);
            resetStyle.active.background = Resources.Load<Texture2D>("GUI/SettingPanel/btn_rest_press" + szName);

            // Needs an active scene object named "Directional light"; GameObject.Find returns null
            // otherwise and GetComponent then throws, stopping Awake before the saved flags are
            // loaded.
            directionalLight = GameObject.Find("Directional light").GetComponent<Light>();

            // 图片
            i = 0;
            // Reuses i to fill the two scene toggle slots.
            sceneImages = new Texture2D[2];
            sceneImagesHover = new Texture2D[2];

            sceneImages[i] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_RightButtonRotate_a" + szName);
            sceneImagesHover[i] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_RightButtonRotate_b" + szName);
            i++;
            sceneImages[i] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_ColorCorrection_a" + szName);
            sceneImagesHover[i] = Resources.Load<Texture2D>("GUI/SettingPanel/btn_ColorCorrection_b" + szName);

            //读取效果设置数据
            if (PlayerPrefs.HasKey("Setting.EnableShadow"))
                buttonOpened[0] = PlayerPrefs.GetInt("Setting.EnableShadow") == 1 ? true : false;
            // Each flag is read only if its key exists, so a first run keeps the field defaults; a
            // stored 1 means on and any other integer means off.
            if (PlayerPrefs.HasKey("EffectPanel_buttonOpened_2"))
                buttonOpened[1] = PlayerPrefs.GetInt("EffectPanel_buttonOpened_2") == 1 ? true : false;
            if (PlayerPrefs.HasKey("EffectPanel_buttonOpened_3"))
                buttonOpened[2] = PlayerPrefs.GetInt("EffectPanel_buttonOpened_3") == 1 ? true : false;
            //读取场景设置数据
            if (PlayerPrefs.HasKey("Setting.RightButtonRotate"))
                buttonSceneOpened[0] = PlayerPrefs.GetInt("Setting.RightButtonRotate") == 1 ? true : false;
            if (PlayerPrefs.HasKey("Setting.ColorCorrection"))
                buttonSceneOpened[1] = PlayerPrefs.GetInt("Setting.ColorCorrection") == 1 ? true : false;

            // Applies the loaded flags right away, so shadows, camera rotation and color
            // correction match the saved state before the window is ever opened.
            Effects();
        }

        /// <summary>
        /// Centres the window horizontally and pins its top 100 pixels from the top of the screen,
        /// using the current panelWidth and panelHeight.
        /// </summary>
        public override void CalculateRect()
        {
			rcPanel = new Rect(Screen.width / 2 - panelWidth / 2, 100, panelWidth, panelHeight);
        }


        public override void OnDraw()
        {
            // 主背景
            GUI.Box(new Rect(0,0,backgroundStyle.normal.background.width,backgroundStyle.normal.background.height),string.Empty,backgroundStyle);
            // The middle piece fills the gap between top and bottom; these boxes use the
            // panelHeight left by the previous OnDraw call, because this call only recomputes it
            // further down.
            GUI.Box(new Rect(0, backgroundStyle.normal.background.height, backgroundStyle1.normal.background.width, panelHeight - backgroundStyle.normal.background.height - backgroundStyle2.normal.background.height), string.Empty, backgroundStyle1);
			GUI.Box(new Rect(0,panelHeight - backgroundStyle2.normal.background.height,backgroundStyle2.normal.background.width,backgroundStyle2.normal.background.height),string.Empty,backgroundStyle2);

            // 关闭按钮
            if (GUI.Button(new Rect(backgroundStyle.normal.background.width - 31, 19, closeStyle.normal.background.width, closeStyle.normal.background.height), new GUIContent(string.Empty , Language.get("关闭")), closeStyle))
            {
                // Disabling this component is how the window closes; the tooltip text is carried
                // in the GUIContent so it can reach the shared tooltip panel.
                enabled = false;
            }

            // Walks through the images arrays in drawing order: 0 effects tab, 1 scene tab, then
            // the shadow toggle.
            int imgIndex = 0;
            // 特效按钮
            if (settingIdx == 0)
            {
                // The selected tab is drawn with its hover texture, so it stays highlighted while
                // the other tab shows the normal one.
                buttonStyle.normal.background = imagesHover[imgIndex];
            }
            else
            {
                buttonStyle.normal.background = images[imgIndex];
            }

            if (GUI.Button(new Rect(15, 30, buttonStyle.normal.background.width, buttonStyle.normal.background.height), string.Empty, buttonStyle))
            {
                settingIdx = 0;
            }
            imgIndex++;
            // 场景按钮
            if (settingIdx == 1)
            {
                buttonStyle.normal.background = imagesHover[imgIndex];
            }
            else
            {
                buttonStyle.normal.background = images[imgIndex];
            }

            // Placed directly to the right of the first tab, using the current texture's width as
            // the offset.
            if (GUI.Button(new Rect(15 + buttonStyle.normal.background.width, 30, buttonStyle.normal.background.width, buttonStyle.normal.background.height), string.Empty, buttonStyle))
            {
                settingIdx = 1;
            }
            imgIndex++;
            // Two steps move from slot 1 to slot 3, skipping slot 2 so the shadow toggle uses
            // images[3] and imagesHover[3].
            imgIndex++;
            // Base height for the effects tab; the day or night branch below adds to it, while the
            // scene tab and the fallback overwrite it.
            panelHeight = backgroundStyle.normal.background.height + backgroundStyle2.normal.background.height + 300;

            if (settingIdx == 0)
			{
                int pX = 30;
                int pY = 70;

			    if(buttonOpened[0])
			    {
				    buttonStyle.normal.background = imagesHover[imgIndex];
			    }
			    else
			    {
				    buttonStyle.normal.background = images[imgIndex];
			    }

			    // Flipping the flag and calling Effects at once makes the change show without
			    // waiting for another frame.
			    if(GUI.Button(new Rect(pX, pY, buttonStyle.normal.background.width, buttonStyle.normal.background.height),new GUIContent(string.Empty , Language.get("阴影")),buttonStyle))
			    {
				    buttonOpened[0] = !buttonOpened[0];
				    Effects();
			    }
			    imgIndex++;

                //高级渲染
                if (buttonSceneOpened[1])
                {
                    // Drawn in the effects tab but flips buttonSceneOpened[1], the same flag that
                    // is saved as the color correction setting.
                    buttonStyle.normal.background = sceneImages[1];
                }
                else
                {
                    buttonStyle.normal.background = sceneImagesHover[1];
                }

                if (GUI.Button(new Rect(145, pY, buttonStyle.normal.background.width, buttonStyle.normal.background.height), string.Empty, buttonStyle))
                {
                    buttonSceneOpened[1] = !buttonSceneOpened[1];
                    Effects();
                }

                // Night is before 5.83 or after 19.0 on the timeline; at 4.5 the moon rows show
                // and the reset button sits at 318, while at 12.0 the sun rows show and it sits at
                // 399.
                if (SkyBoxManager.Instance.timelineValue < 5.83f
				    || SkyBoxManager.Instance.timelineValue > 19f)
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
                int x = 0;

                int i = 0;

                // pY moves down by a fixed amount per row; every later row is laid out relative to
                // it, so changing one step shifts everything below.
                pY += 25;
                // 时间轴
                GUI.Box(new Rect(22 + x, pY + 5, lineStyle.normal.background.width, lineStyle.normal.background.height), string.Empty, lineStyle);

                timeStyle.normal.background = slideColor[i];
                pY += 20;
                // Coloured bar under the timeline; it is drawn before the slider so the thumb
                // appears on top.
                GUI.Label(new Rect(30 + x, pY + 24, slideStyle.normal.background.width * 1.5f + 13, slideStyle.normal.background.height), string.Empty, timeStyle);

				GUI.Label(new Rect(31 + x, pY -2, 40, 20), Language.get("时间轴"), labelStyle);

				// HorizontalSlider clamps to 0 to 23.99, so the timeline value always stays below
				// 24.
				SkyBoxManager.Instance.timelineValue = GUI.HorizontalSlider (new Rect (30 + x, pY + 19, slideStyle.normal.background.width * 1.5f + 13, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.timelineValue, 0, 23.99f, emptyStyle, thumbStyle)
				;

                // Copied to the sky every frame, so the sky follows the slider while it is being
                // dragged.
                SkyBoxManager.Instance.Sky.Timeline = SkyBoxManager.Instance.timelineValue;
                // The whole hours come first and the fractional part becomes minutes: 13.5 gives
                // "13:30" and 7.25 gives "7:15"; the hour is not zero-padded.
                string timeFlag = ((int)SkyBoxManager.Instance.timelineValue).ToString() + ":" + ((SkyBoxManager.Instance.timelineValue - (int)SkyBoxManager.Instance.timelineValue) * 60).ToString("00");
				GUI.Label(new Rect(225 + x, pY -2, 40, 20), timeFlag, labelStyle);
				
                i = 1;
                colorStyle.normal.background = slideColor[i];
                // 太阳方位
                pY += 46;
				GUI.Label(new Rect(30 + x, pY, 40, 20), showFlag == 0 ? Language.get("太阳方位") : Language.get("月亮方位"), labelStyle);
				GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, slideStyle.normal.background.width * 2 - 153, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
				// Fill width maps -180..180 onto the track: if bar_grey were 200 pixels wide, the
				// full span is 243.5, and a direction of 0 fills 121.75 pixels.
				GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, (SkyBoxManager.Instance.sunDirection + 180) / 360 * ((float)slideStyle.normal.background.width * 2 - 156.5f) - SkyBoxManager.Instance.sunDirection/360, slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
				// Range -180 to 180 degrees; the same row is labelled sun or moon direction
				// depending on showFlag.
				SkyBoxManager.Instance.sunDirection = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + x -20, pY, slideStyle.normal.background.width * 2 - 153, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.sunDirection, -180, 180, emptyStyle, thumbStyle);
         
                // Daytime rows write exposure, scattering, sun and wavelength values into
                // SkyBoxManager.
                if (showFlag == 0)
                {
					// 曝光
					pY += 27;
					GUI.Label(new Rect(30 + x, pY, 40, 20), Language.get("曝光"), labelStyle);
	                GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    // Fill is value over range maximum times the span, so an exposure of 2.5 out
                    // of 5 fills half the span.
                    GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, (SkyBoxManager.Instance.exposure/5) * (slideStyle.normal.background.width * 2 - 156.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
                    SkyBoxManager.Instance.exposure = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + x -20, pY, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.exposure, 0, 5, emptyStyle, thumbStyle);
                    // Exposure is the only value in this branch that is also pushed to Sky
                    // directly; the others are left to SkyBoxManager.
                    SkyBoxManager.Instance.Sky.Exposure = SkyBoxManager.Instance.exposure;
                    //// 大气散射
					pY += 27;
					GUI.Label(new Rect(30 + x, pY, 40, 20), Language.get("大气散射"), labelStyle);
		            GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, (SkyBoxManager.Instance.rayleigh/5) * (slideStyle.normal.background.width * 2 - 156.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
                    SkyBoxManager.Instance.rayleigh = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + x -20, pY, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.rayleigh, 0, 5, emptyStyle, thumbStyle);
                    //// 霾
					pY += 27;
					GUI.Label(new Rect(30 + x, pY, 40, 20), Language.get("霾"), labelStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, (SkyBoxManager.Instance.mie_Scattering/5) * (slideStyle.normal.background.width * 2 - 156.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
                    SkyBoxManager.Instance.mie_Scattering = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + x -20, pY, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.mie_Scattering, 0, 5, emptyStyle, thumbStyle);
                    //// 阳光系数
					pY += 27;
					GUI.Label(new Rect(30 + x, pY, 40, 20), Language.get("阳光系数"), labelStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    // The slider tops out at 0.9995 and the fill divides by the same value, so the
                    // maximum fills the whole span.
                    GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, (SkyBoxManager.Instance.sun_anisotropy_Factor/0.9995f) * (slideStyle.normal.background.width * 2 - 156.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
                    SkyBoxManager.Instance.sun_anisotropy_Factor = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + x -20, pY, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.sun_anisotropy_Factor, 0, 0.9995f, emptyStyle, thumbStyle);
                    //// 太阳尺寸
					pY += 27;
					GUI.Label(new Rect(30 + x, pY, 40, 20), Language.get("太阳尺寸"), labelStyle);
	                GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, (SkyBoxManager.Instance.sunSize/9.999f) * (slideStyle.normal.background.width * 2 - 156.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
                    // The lower limit is 0.001, so the sun size never reaches zero.
                    SkyBoxManager.Instance.sunSize = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + x -20, pY, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.sunSize, 0.001f, 10, emptyStyle, thumbStyle);

                    // 波长
                    // 红
					pY += 27;
                    i = 2;
                    colorStyle.normal.background = slideColor[i];
					GUI.Label(new Rect(30 + x, pY, 40, 20), Language.get("红"), labelStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    // Wavelengths run from 380 to 780; 580 gives (580 - 380) / 400 = 0.5, a
                    // half-filled bar.
                    GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, ((SkyBoxManager.Instance.wavelengths_X-380) / 400) * (slideStyle.normal.background.width * 2 - 156.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
                    SkyBoxManager.Instance.wavelengths_X = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + x -20, pY, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.wavelengths_X, 380, 780, emptyStyle, thumbStyle);
                    // 绿
					pY += 27;
                    i = 3;
                    colorStyle.normal.background = slideColor[i];
					GUI.Label(new Rect(30 + x, pY, 40, 20), Language.get("绿"), labelStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, ((SkyBoxManager.Instance.wavelengths_Y-380) / 400) * (slideStyle.normal.background.width * 2 - 156.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
                    SkyBoxManager.Instance.wavelengths_Y = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + x -20, pY, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.wavelengths_Y, 380, 780, emptyStyle, thumbStyle);
                    // 兰
					pY += 27;
                    // Blue reuses slot 1, the blue bar texture also used by the first rows.
                    i = 1;
                    colorStyle.normal.background = slideColor[i];
					GUI.Label(new Rect(30 + x, pY, 40, 20), Language.get("蓝"), labelStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, ((SkyBoxManager.Instance.wavelengths_Z-380) / 400) * (slideStyle.normal.background.width * 2 - 156.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
                    SkyBoxManager.Instance.wavelengths_Z = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + x -20, pY, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.wavelengths_Z, 380, 780, emptyStyle, thumbStyle);

                    // Adds room for the eight daytime rows beneath the timeline.
                    panelHeight += 100;
                }
                // Night rows control star, outer space and moon values.
                if (showFlag == 1)
                {
                    // 星星的亮度
                    pY += 27;
                    GUI.Label(new Rect(30 + x, pY, 40, 20), Language.get("星星的亮度"), labelStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, (SkyBoxManager.Instance.star_Intensity/5) * (slideStyle.normal.background.width * 2 - 156.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
                    SkyBoxManager.Instance.star_Intensity = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + x -20, pY, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.star_Intensity, 0, 5, emptyStyle, thumbStyle);

                    // 宇宙背景
                    pY += 27;
                    GUI.Label(new Rect(30 + x, pY, 40, 20), Language.get("宇宙背景"), labelStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    // Outer space intensity runs 0 to 2, so the fill divides by 2.
                    GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, (SkyBoxManager.Instance.outer_space_Intensity/2) * (slideStyle.normal.background.width * 2 - 156.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
                    SkyBoxManager.Instance.outer_space_Intensity = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + x -20, pY, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.outer_space_Intensity, 0, 2, emptyStyle, thumbStyle);

                    // 月亮尺寸
                    pY += 27;
                    GUI.Label(new Rect(30 + x, pY, 40, 20), Language.get("月亮尺寸"), labelStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, (SkyBoxManager.Instance.moonSize/1) * (slideStyle.normal.background.width * 2 - 156.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
                    SkyBoxManager.Instance.moonSize = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + x -20, pY, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.moonSize, 0, 1, emptyStyle, thumbStyle);

                    // 月亮内冕
                    pY += 27;
                    GUI.Label(new Rect(30 + x, pY, 40, 20), Language.get("月亮内冕"), labelStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, (SkyBoxManager.Instance.moon_Inner_Corona/1) * (slideStyle.normal.background.width * 2 - 156.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
                    SkyBoxManager.Instance.moon_Inner_Corona = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + x -20, pY, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.moon_Inner_Corona, 0, 1, emptyStyle, thumbStyle);

                    // 月亮外冕
                    pY += 27;
                    GUI.Label(new Rect(30 + x, pY, 40, 20), Language.get("月亮外冕"), labelStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height / 1.5f), string.Empty, slideStyle);
                    GUI.Label(new Rect(slideStyle.normal.background.width + x -20, pY + 5, (SkyBoxManager.Instance.moon_Outer_Corona/1) * (slideStyle.normal.background.width * 2 - 156.5f), slideStyle.normal.background.height / 1.5f), string.Empty, colorStyle);
                    SkyBoxManager.Instance.moon_Outer_Corona = GUI.HorizontalSlider(new Rect(slideStyle.normal.background.width + x -20, pY, slideStyle.normal.background.width * 2 -150, slideStyle.normal.background.height * slideWidth), SkyBoxManager.Instance.moon_Outer_Corona, 0, 1, emptyStyle, thumbStyle);

                    // The night rows need less extra height than the daytime ones.
                    panelHeight += 20;
                }

                // 一键重置
                imgIndex++;
				// Centred horizontally under the slider column, with its top at btnPos from the
				// day or night check.
				if (GUI.Button(new Rect(30 + x + (slideStyle.normal.background.width * 3 -180) / 2 - resetStyle.normal.background.width / 2, btnPos, resetStyle.normal.background.width, resetStyle.normal.background.height), string.Empty, resetStyle))
				{
					SkyBoxManager.Instance.ResetValue();
				}

				// Runs on every draw of the effects tab, not only when a slider moves, after all
				// slider values for this frame have been written.
				SkyBoxManager.Instance.UpdateValue();
			}
			else if(settingIdx == 1)
			{
				int pX = 30;
                int pY = 70;

                // The on flag shows sceneImages and the off flag shows the hover texture, the
                // reverse of the effects tab toggles.
                if (buttonSceneOpened[0])
			    {
				    buttonStyle.normal.background = sceneImages[0];
			    }
			    else
			    {
				    buttonStyle.normal.background = sceneImagesHover[0];
			    }

			    if(GUI.Button(new Rect(pX, pY, buttonStyle.normal.background.width, buttonStyle.normal.background.height), string.Empty, buttonStyle))
			    {
				    buttonSceneOpened[0] = !buttonSceneOpened[0];
				    Effects();
			    }
                pY += 30;

			    // The scene tab holds a single toggle, so it uses a fixed short height in place of
			    // the computed one.
			    panelHeight = 160;
			}
			else
			{
				panelHeight = 175;
			}

            // Must run after panelHeight is final, so the window rectangle matches the content
            // drawn in this call.
            CalculateRect();

            // GUI.tooltip holds the tooltip of the control under the mouse, so it is read only
            // after every control has been drawn.
            TooltipPanel.Instance.ToolTip = GUI.tooltip.ToString();

           
        }

		/// <summary>
		/// Pushes all stored flags to their targets; Awake and every toggle button call it, so it
		/// reapplies each setting and not just the one that changed.
		/// </summary>
		public void Effects()
		{
            // Shadows change only while the 3D switch panel exists and its 3D toggle is on;
            // otherwise the light keeps its current shadow mode.
            if (Switch3DPanel.Instance && Switch3DPanel.Instance.Toggle3D)
                EffectShadow(buttonOpened[0]);

            EffectRightButtonRotate(buttonSceneOpened[0]);
			BaseApp.Instance.SetColorCorrectionCurves(buttonSceneOpened[1]);
		}

        /// <summary>
        /// On means hard shadows and off means none; soft shadows are never chosen here.
        /// </summary>
        public void EffectShadow(bool isShow)
        {
            if (isShow)
            {
                directionalLight.shadows = LightShadows.Hard;
            }
            else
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
        /// Writes the right-button-rotate flag straight to the orbit camera singleton.
        /// </summary>
        public void EffectRightButtonRotate(bool isShow)
        {
            OrbitCamera.Instance.enableLPMMRR = isShow;
        }
    }
}
