/*
 * Draws a right-hand side panel for editing the materials of the selected objects, and switches to
 * a colour-only view when a curve line is selected. Selection changes arrive through
 * OnChangeSelection, which picks the view, hands the selection to MatChanger and fills the item
 * and preset dropdowns. Choices in those dropdowns, the option sliders and the ColorPicker
 * callback are all passed on to MatChanger or, for a curve, written onto the curve itself. Pending
 * material edits are saved with MatChanger.Apply whenever the item, the selection or the panel's
 * enabled state changes, while a curve's colour change becomes an undo step only on the next
 * selection change or when the panel turns off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dranonor;

namespace GallaTo
{
    public class MaterialPanel : GUIPanel
    {
        /// <summary>
        /// Set in Awake, so other components can reach the panel before its Start has run.
        /// </summary>
        public static MaterialPanel Instance { get; private set; }

        public GUISkin skin;
        public GUISkin guiSkin;

        public float border = 16;
        public Rect wndRect = new Rect(0, 0, 285, 600);

        private Rect itemDownRect;
        private Rect itemListRect;
        /// <summary>
        /// Holds MatChanger's list itself, not a copy. It is null when the last selection had no
        /// editable materials, which DrawNoramlUI shows as a prompt instead of the dropdowns.
        /// </summary>
        private List<string> itemList;
        /// <summary>
        /// Used directly as an index into itemList when drawing, and reset to 0 on each new
        /// selection.
        /// </summary>
        private int curItem = 0;

        private Rect presetDownRect;
        private Rect presetListRect;
        private List<string> presetList;
        private int curPreset = 0;

        private int showList = 0; // 0：不显示 1：item 2：preset
        /// <summary>
        /// Stays true for the rest of the frame after a mouse press while a dropdown is open. It is
        /// cleared early when the press lands inside the open list, and otherwise closes the list
        /// at the end of DrawNoramlUI.
        /// </summary>
        private bool clickOnList = false;

        private Rect optionRect;
        private bool showColorPicker = false;
        private bool showOption = false;
        private int option = 0;
        /// <summary>
        /// The slider values are kept by the panel and are not read back from the material when the
        /// selection or preset changes.
        /// </summary>
        private float metal = 0f;
        private bool reflect = false;
        private float smooth = 0.5f;
        private float cutoff = 0.5f;

        private ColorPicker colorPicker = new ColorPicker();
        /// <summary>
        /// The first area shares the options block's top and is used when the options are hidden.
        /// The second sits below the options block.
        /// </summary>
        private Rect[] colorRect = new Rect[2];

        /// <summary>
        /// True while the first selected object is a CurveLine. DrawGUI then shows only the picker,
        /// and ChangeMatColor writes to the curve instead of the material.
        /// </summary>
        private bool onlyShowColorPanel = false;

        /// <summary>
        /// The curve being recoloured. While it is non-null, an undo step for its colour is still
        /// pending.
        /// </summary>
        private BaseObject lastChangeColorObj = null;

        void Awake()
        {
            Instance = this;

            wndRect.height = Screen.height;
            panelHeight = (int)wndRect.height;
            panelWidth = (int)wndRect.width;
            guiSkin = UnityEngine.Resources.Load<GUISkin>("GUI/CatalogTable/GUISkin");
        }

        void Start()
        {
            skin = Resources.Load<GUISkin>("GUI/ColorPanel/skin/Colorskin");

            // Needs MatChanger.Instance to exist by the time Start runs.
            presetList = MatChanger.Instance.presetShowList;

            // With top 14, textHeight 37 and mid_space 6, the item dropdown sits at y 14, the
            // preset dropdown at 57, the 111-high options block at 100, and the second colour area
            // at 100 + 111 + 6 = 217.
            float space = 15;
            float mid_space = 6;
            float leftBorder = space;
            float top = 14;
            float textHeight = 37;
            itemDownRect = new Rect(leftBorder, top, rcPanel.width - space * 2, textHeight);
            top += textHeight + mid_space;
            presetDownRect = new Rect(leftBorder, top, rcPanel.width - space * 2, textHeight);

            float itemHeight = 24;
            // The list opens directly under the preset dropdown. It is 24 px per row plus 10,
            // which covers the 5 px inset above the first row and below the last.
            presetListRect = new Rect(presetDownRect.x, presetDownRect.y + presetDownRect.height,
                presetDownRect.width, itemHeight * presetList.Count + 10);

            top += textHeight + mid_space;
            optionRect = new Rect(leftBorder, top, rcPanel.width - space * 2, textHeight * 3);
            colorRect[0] = new Rect(leftBorder, top, itemDownRect.width, itemDownRect.width);
            top += textHeight * 3 + mid_space;
            colorRect[1] = new Rect(leftBorder, top, itemDownRect.width, itemDownRect.width);

            colorPicker.Setup(colorRect[0]);
            // ChangeMatColor runs each time the picker reports a new colour.
            colorPicker.OnChangeColor += ChangeMatColor;

            // If Selector does not exist yet at Start, the panel only refreshes through Show and
            // OnEnable.
            if (Selector.Instance)
            {
                Selector.Instance.OnChangeSelection += OnChangeSelection;
            }
        }

        public override void CalculateRect()
        {
            float offsetY = 0;
            if (MainPanel.Instance)
            {
                offsetY = MainPanel.Instance.PanelRect.height - 5;
            }

            // The panel hangs from the right screen edge, starts 5 px above MainPanel's bottom so
            // the two overlap, and fills the rest of the screen height.
            wndRect = new Rect(Screen.width - wndRect.width, offsetY, wndRect.width, Screen.height - offsetY);

            panelHeight = (int)wndRect.height;
            panelWidth = (int)wndRect.width;

            rcPanel = wndRect;
        }

        private void DrawNoramlUI()
        {
            if (skin != null)
            {
                GUI.skin = skin;
            }

            GUI.Box(new Rect(0, 0, rcPanel.width, rcPanel.height), string.Empty);

            if (itemList == null)
            {
                GUI.Label(itemDownRect, Language.get("你需要选择带有材质的物体！"));
                return;
            }

            if (itemList.Count <= 0)
            {
                return;
            }

            // Input.GetMouseButtonDown stays true for the whole frame, but OnGUI runs several
            // times per frame for layout, repaint and input events. So clickOnList is held until
            // ResetClickOnList clears it at the end of the frame.
            bool mouseDown = Input.GetMouseButtonDown(0);

            if(showList != 0 && mouseDown)
            {
                clickOnList = true;
                StartCoroutine(ResetClickOnList());
            }

            // 参数
            if (showOption)
            {
                // The options and the picker are given clickOnList, so a press that closes an open
                // dropdown does not also change a value underneath it.
                DrawOption(clickOnList);
            }

            // 颜色选择面板
            if (showColorPicker)
            {
                colorPicker.DrawGUI(mouseDown, clickOnList);
            }

            // 选项
            bool itemToggle = showList == 1;
            itemToggle = GUI.Toggle(itemDownRect, itemToggle, itemList[curItem]);

            bool presetToggle = showList == 2;
            // The preset dropdown is not drawn while the item list is open, because that list
            // opens over the preset row.
            if(!itemToggle)
            {
                presetToggle = GUI.Toggle(presetDownRect, presetToggle, presetList[curPreset]);
            }            

            if (itemToggle)
            {
                showList = 1;
                // A press inside the open list is let through to its buttons. A press anywhere
                // else keeps clickOnList set, so the list closes at the end of this method.
                if (itemListRect.Contains(Event.current.mousePosition))
                {
                    clickOnList = false;
                }
                GUI.Box(itemListRect, string.Empty);
                float itemListX = itemListRect.x;
                float itemListY = itemListRect.y + 5;
                float itemHeight = 24;
                float itemWidth = itemDownRect.width;

                for (int i = 0; i < itemList.Count; ++i)
                {
                    if(curItem == i)
                    {
                        // The current row gets a 12 px marker, inset 6 px, drawn from the second
                        // custom style's background. The rows use the first custom style, so the
                        // skin needs at least two.
                        GUI.DrawTexture(new Rect(itemListX + 6, itemListY + i * itemHeight + 6, 12, 12), skin.customStyles[1].normal.background);
                    }

                    if (GUI.Button(new Rect(itemListX, itemListY + i * itemHeight, itemWidth, itemHeight), itemList[i], skin.customStyles[0]))
                    {
                        // Picking the item that is already current only closes the list.
                        if (curItem != i)
                        {
                            curItem = i;

                            // 不点应用也保存一遍
                            MatChanger.Instance.Apply();

                            // MatTargetChange also sets the preset back to the first entry.
                            MatTargetChange(curItem);
                        }

                        showList = 0;
                    }
                }
            }

            if(!itemToggle && presetToggle)
            {
                showList = 2;
                if (presetListRect.Contains(Event.current.mousePosition))
                {
                    clickOnList = false;
                }
                GUI.Box(presetListRect, string.Empty);
                float presetListX = presetListRect.x;
                float presetListY = presetListRect.y + 5;
                float itemHeight = 24;
                float itemWidth = presetDownRect.width;

                for (int i = 0; i < presetList.Count; ++i)
                {
                    if (curPreset == i)
                    {
                        GUI.DrawTexture(new Rect(presetListX + 6, presetListY + i * itemHeight + 6, 12, 12), skin.customStyles[1].normal.background);
                    }

                    if (GUI.Button(new Rect(presetListX, presetListY + i * itemHeight, itemWidth, itemHeight), presetList[i], skin.customStyles[0]))
                    {
                        if (curPreset != i)
                        {
                            curPreset = i;
                            MatPresetChange(curPreset);
                        }

                        showList = 0;
                    }
                }
            }

            // A press outside the open list closes it without choosing anything.
            if(clickOnList)
            {
                showList = 0;
            }
        }

        private void DrawColorUI()
        {
            if (skin != null)
            {
                GUI.skin = skin;
            }

            GUI.Box(new Rect(0, 0, rcPanel.width, rcPanel.height), string.Empty);

            if (Selector.Instance.SelectedList.Count == 0)
            {
                return;
            }

            // This view has no dropdowns, so the picker is never told to ignore a press.
            bool mouseDown = Input.GetMouseButtonDown(0);

            // 颜色选择面板
            colorPicker.DrawGUI(mouseDown, false);
        }

        public override void DrawGUI()
        {
            if (!onlyShowColorPanel)
            {
                DrawNoramlUI();
            }
            else
            {
                DrawColorUI();
            }
        }

        private void DrawOption(bool clickOnList)
        {
            GUI.Box(optionRect, string.Empty);

            // While a dropdown is open, or a closing press is still pending, only the empty box is
            // drawn, so the list can lie over this area without its clicks reaching the controls.
            if(clickOnList)
            {
                return;
            }
            
            if(showList != 0)
            {
                return;
            }

            Rect txRect = new Rect(optionRect.x, optionRect.y, optionRect.width, 23);
            string[] texts = new string[3] { "实体", "透明", "镂空" };
            // The grid indices 0, 1 and 2 map to Opaque, Fade and Cutout in the switch below.
            int v = GUI.SelectionGrid(txRect, option, texts, 3);
            if(v != option)
            {
                option = v;

                switch(option)
                {
                    case 0:
                        MatChanger.Instance.ChangeRenderingMode(MaterialWrapper.RenderingMode.Opaque);
                        break;
                    case 1:
                        MatChanger.Instance.ChangeRenderingMode(MaterialWrapper.RenderingMode.Fade);
                        break;
                    case 2:
                        MatChanger.Instance.ChangeRenderingMode(MaterialWrapper.RenderingMode.Cutout);
                        break;
                }
            }

            Rect metalRect = new Rect(optionRect.x, optionRect.y + 25, optionRect.width, 25);
            float newMetal = FloatValueSlider(metalRect, metal, " 金属度 ", 0, 1, 100);
            if(metal != newMetal)
            {
                metal = newMetal;
                MatChanger.Instance.ChangeMatProperty("_Metallic", 3, metal);
            }

            Rect smoothRect = new Rect(optionRect.x, optionRect.y + 50, optionRect.width, 25);
            float newSmooth = FloatValueSlider(smoothRect, smooth, " 光滑度 ", 0, 1, 100);
            if (smooth != newSmooth)
            {
                smooth = newSmooth;
                MatChanger.Instance.ChangeMatProperty("_Glossiness", 3, smooth);
            }

            // The threshold slider appears only in cutout mode. Because option starts at 0, no
            // _Cutoff value is sent until the user picks that mode.
            if(option == 2)
            {
                Rect cutoffRect = new Rect(optionRect.x, optionRect.y + 75, optionRect.width, 25);
                float newCutoff = FloatValueSlider(cutoffRect, cutoff, " 镂空阈值 ", 0, 1, 100);
                if (cutoff != newCutoff)
                {
                    cutoff = newCutoff;
                    MatChanger.Instance.ChangeMatProperty("_Cutoff", 3, cutoff);
                }
            }
        }

        public float FloatValueSlider(Rect rect, float value, string label, float minVal, float maxVal, float displayMax)
        {
            int txtWidth = 30;
            float labelWidth = GUI.skin.GetStyle("label").CalcSize(new GUIContent(label)).x;
            // The label width is measured with the current skin's label style, the text field is
            // 30 px wide, and the slider takes what is left minus the gaps.
            float sliderWidth = rect.width - (labelWidth + txtWidth) - 6;

            GUI.BeginGroup(rect);
            GUI.Label(new Rect(0, 0, labelWidth, rect.height), label);
            value = GUI.HorizontalSlider(new Rect(labelWidth + 3, 4, sliderWidth - 8, rect.height), value, minVal, maxVal);
            // With displayMax 100, a value of 0.5 is shown as 50.
            float displayVal = Mathf.Round(value * displayMax);
            Rect txtRect = new Rect(labelWidth + sliderWidth + 3, 0, txtWidth, rect.height);
            string valTxt = GUI.TextField(txtRect, displayVal.ToString());
            // GUI.changed is set by any control change in this pass, including the slider, so the
            // value is then re-read from the text. A slider at 0.537 shows "54" and returns 0.54,
            // which snaps it to hundredths. Typed "150" gives 1.5, clamped to 1 whatever minVal
            // and maxVal are. Text that fails to parse, such as an empty field, yields 0.
            if (GUI.changed)
            {
                try
                {
                    value = (float.Parse(valTxt)) / displayMax;
                    value = Mathf.Clamp01(value);
                }
                catch (System.Exception)
                {
                    value = 0;
                }
            }
            
            GUI.EndGroup();
            return value;
        }

        IEnumerator ResetClickOnList()
        {
            yield return new WaitForEndOfFrame();

            clickOnList = false;
        }

        /// <summary>
        /// Turning the panel on reloads it from the current selection. Hide saves pending edits as
        /// it turns the panel off.
        /// </summary>
        public void Show()
        {
            enabled = true;
            OnChangeSelection();
        }

        public void Hide()
        {
            enabled = false;
            MatChanger.Instance.Apply();
        }

        void OnEnable()
        {
            OnChangeSelection();
        }

        /// <summary>
        /// Any pending material edits are saved whenever the component is disabled, however that
        /// happens.
        /// </summary>
        void OnDisable()
        {
            MatChanger.Instance.Apply();
        }

        void Update()
        {
            if(showColorPicker)
            {
                // The picker only needs the mouse while it is shown. The position is turned from
                // screen into panel coordinates before it is passed on.
                Vector2 p = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                Vector2 wndPos = ScreenToPanelPoint(p);
                colorPicker.Update(wndPos);
            }
        }

        void ChangeSelection_Normal()
        {
            if (!enabled)
            {
                return;
            }

            // Only the first selected object decides whether the panel can edit. The whole
            // selection is then handed to MatChanger.
            BaseObject obj = Selector.Instance.SelectedList[0];
            itemList = null;

            // Only placements, pipelines and curve lines get past this check. The checks that
            // follow then exclude curve-line points, doors and windows, walls and wall corners.
            if (!(obj is Placement) && obj.ClsID != ObjectFactory.CLSID_PIPELINE && obj.ClsID != ObjectFactory.CLSID_CURVELINE)
            {
                return;
            }

            if (obj.ClsID == ObjectFactory.CLSID_CURVELINEPOINT)
            {
                return;
            }

            if(obj is DoorOrWindow)
            {
                return;
            }

            if(obj is Wall)
            {
                return;
            }

            if(obj is WallCorner)
            {
                return;
            }

            MatChanger.Instance.ChangeObjects(Selector.Instance.SelectedList);
            itemList = MatChanger.Instance.matShowList;
            presetList = MatChanger.Instance.presetShowList;

            // Every new selection starts at the first item, and through MatTargetChange at the
            // first preset.
            curItem = 0;
            MatTargetChange(curItem);

            float itemHeight = 24;
            // Sized the same way as presetListRect, once the item count is known.
            itemListRect = new Rect(itemDownRect.x, itemDownRect.y + itemDownRect.height,
                itemDownRect.width, itemHeight * itemList.Count + 10);
        }

        void OnChangeSelection()
        {
            // The pending curve colour undo step is committed whenever the panel is off, nothing
            // is selected, or a curve was being coloured. In practice that means on every call
            // after a curve was selected.
            if(!enabled || Selector.Instance.SelectedList.Count == 0 || lastChangeColorObj != null)
            {
                showColorPicker = false;

                // 最后验证是否之前选择了曲线进行改色
                if (lastChangeColorObj != null)
                {
                    if (lastChangeColorObj is CurveLine)
                    {
                        CurveLine curve = lastChangeColorObj as CurveLine;

                        CurveLineDecorateParam oldParam = curve.GetDecorateParam();
                        CurveLineDecorateParam newParam = curve.GetDecorateParam();

                        oldParam.Color = colorPicker.oldColor; 
                        newParam.Color = colorPicker.newColor; 

                        // The curve already carries the new colour from ChangeMatColor, so only an
                        // undo step holding the old and new colour is pushed. This happens once,
                        // when the selection changes or the panel turns off, and the reference
                        // is then dropped.
                        CommandManager.Instance.Push(new CmdChangeCurveLineDecorateParam(curve, oldParam, newParam));
                    }

                    lastChangeColorObj = null;
                }                
            }

            if(!enabled)
            {
                return;
            }

            // 保存改动
            MatChanger.Instance.Apply();

            // With an empty selection both lists are cleared. DrawNoramlUI stops at the null
            // itemList before presetList is read.
            if (Selector.Instance.SelectedList.Count == 0)
            {
                itemList = null;
                presetList = null;
                return;
            }

            BaseObject obj = Selector.Instance.SelectedList[0];

            if(obj is CurveLine)
            {
                CurveLine curve = obj as CurveLine;

                lastChangeColorObj = obj;

                onlyShowColorPanel = true;
                showColorPicker = true;

                // The colour before any editing is kept as oldColor, which becomes the old side of
                // the undo step pushed later.
                colorPicker.oldColor = curve.Color;
                colorPicker.newColor = curve.Color;
                colorPicker.AssignColor(curve.Color);
            }
            else
            {
                ChangeSelection_Normal();

                // ChangeSelection_Normal has already filled the lists, or left itemList null,
                // before the normal view is restored.
                onlyShowColorPanel = false;
            }
        }        

        /// <summary>
        /// Switching material item always returns to preset 0, which also hides the picker and
        /// options.
        /// </summary>
        public void MatTargetChange(int idx)
        {
            MatChanger.Instance.ChangeMatItem(idx);

            curPreset = 0;
            MatPresetChange(curPreset);
        }

        public void MatPresetChange(int idx)
        {
            MatChanger.Instance.ChangeMatPreset(idx);

            // Presets 0 and 1 hide both the picker and the options. Preset 2 shows only the
            // picker, placed where the options would be. Preset 3 shows both, with the picker
            // moved below the options. Any other index leaves the visibility as it was.
            if(idx == 0)
            {
                showColorPicker = false;
                showOption = false;
            }
            else if(idx == 1) 
            {
                showColorPicker = false;
                showOption = false;
            }
            else if(idx == 2)
            {
                showColorPicker = true;
                showOption = false;
                colorPicker.ResetRect(colorRect[0]);
            }
            else if (idx == 3)
            {
                showColorPicker = true;
                showOption = true;
                colorPicker.ResetRect(colorRect[1]);
            }
        }

        /// <summary>
        /// Called by the picker on each colour change. In the normal view it sets the material's
        /// _Color through MatChanger.
        /// </summary>
        void ChangeMatColor(Color clr)
        {
            if(!onlyShowColorPanel)
            {
                MatChanger.Instance.ChangeMatProperty("_Color", 0, clr);
            }
            else
            {
                // The curve is recoloured and rebuilt straight away, with no undo step here. That
                // step is pushed by OnChangeSelection.
                BaseObject obj = Selector.Instance.SelectedList[0];
                if(obj is CurveLine)
                {
                    CurveLine curve = obj as CurveLine;

                    curve.Color = clr;

                    curve.Build();
                }
            }
        }
    }
}
