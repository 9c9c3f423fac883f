/*
 * Draws an IMGUI dropdown list, placed below the level panel when one exists, that shows the
 * buildings, the floors of the current building, the built rooms of the current floor, or a tools
 * menu, depending on planType. Each OnDraw counts the visible rows and sizes the panel from that
 * count, capped at 312 pixels. It then repositions the panel through CalculateRect, paints a
 * framed background, and lays out one highlighted button and label per row inside a scroll view.
 * Clicking a row changes the current level object, flies the orbit camera to a room, or runs a
 * tool; tool clicks also disable the component. Extra tool entries live in toolItemList, are
 * managed by name through the AddToolItem family, and appear after the four built-in tools.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Dranonor;

namespace QuameLor
{
    /// <summary>
    /// 导航栏 
    /// </summary>
    public class PlanPanel : GUIPanel
    {
        #region 背景
        /// <summary>
        /// Left, center and right pieces plus their bottom-row counterparts frame the panel; OnDraw
        /// stretches the center pieces to whatever width remains between the corner pieces.
        /// </summary>
        private GUIStyle cBackgroundStyle = new GUIStyle();//基于panelWidth的长度的背景
        private GUIStyle lBackgroundStyle = new GUIStyle();
        private GUIStyle rBackgroundStyle = new GUIStyle();
        private GUIStyle lbBackgroundStyle = new GUIStyle();
        private GUIStyle cbBackgroundStyle = new GUIStyle();
        private GUIStyle rbBackgroundStyle = new GUIStyle();
        #endregion end
        /// <summary>
        /// Shared by every row button: its normal background is rewritten per row in OnDraw to mark
        /// the current selection, while its hover background is set once in Awake.
        /// </summary>
        private GUIStyle textButtonStyle = new GUIStyle();
        private GUIStyle inputTextStyle = new GUIStyle();
        private GUIStyle labelStyle = new GUIStyle();

        private GUISkin curSkin;
        /// <summary>
        /// Loaded in Awake and made the active GUI.skin on each draw before the scroll view opens.
        /// </summary>
        private GUISkin guiSkin;

        /// <summary>
        /// Index 0 is the hover image; index 1 marks the row matching the current building, floor
        /// or room, or an active tool.
        /// </summary>
        private Texture2D[] images;
        private Vector2 scrollViewVector = Vector2.zero;//滚动条小方块的位置
        private int practicalPanelWidth;//实际的panel宽
        private int practicalPanelHeight;//实际的panel高

        /// <summary>
        /// Height of one row in pixels; used for the panel height, the scroll content height and
        /// the step between rows.
        /// </summary>
        private int textHeight = 26;//panel高

        /// <summary>
        /// Selects what OnDraw lists: "building", "floor", "room" or "tools"; any other value gives
        /// no rows and a 10-pixel panel. Comparisons are case sensitive, so only these lowercase
        /// spellings match.
        /// </summary>
        private string planType = "floor";       //Building （建筑） Floor（楼层） Room(房间)

        public string PlanType
        {
            get
            {
                return planType;
            }
            set
            {
                planType = value;
            }
        }

        /// <summary>
        /// Set in Awake; tool clicks use it to disable this component.
        /// </summary>
        public static PlanPanel Instance { get; private set; } 

        /// <summary>
        /// One flag per built-in tool, in the same order as buttonNameList and buttonSateList;
        /// OnDraw skips entries set to false and shrinks the panel to match.
        /// </summary>
        public bool[] ShowHideTools = new bool[] { true, true, true, true }; //Tools 相关面板是否显示
        private List<Room> curRoomList = new List<Room>();//当前area的Room列表
        /// <summary>
        /// Highlight state of each built-in tool, indexed like buttonNameList.
        /// </summary>
        private List<bool> buttonSateList = new List<bool>() { false, false, false, false };
        /// <summary>
        /// These names are both the keys passed to Language.get for display and the values OnDraw
        /// compares to pick a tool's action, so renaming one changes both.
        /// </summary>
        private List<string> buttonNameList = new List<string>() { "视点编辑", "视点快捷", "截屏", "场景配置" };

        /// <summary>
        /// A tool entry added from outside; on click, callback receives param, and show hides the
        /// row without removing it.
        /// </summary>
        public class ToolItem
        {
            public string name;
            public Action<object> callback;
            public object param;
            public bool show = true;
            public ToolItem(){
            }
            public ToolItem(string name, Action<object> callback, object param,bool show) {
                this.name = name;
                this.callback = callback;
                this.param = param;
                this.show = show;
            }
        }
        /// <summary>
        /// Listed after the built-in tools; names act as keys, since every accessor below works on
        /// the first entry with a given name.
        /// </summary>
        private List<ToolItem> toolItemList = new List<ToolItem>();

        /// <summary>
        /// Fixes the panel width at 120 and its starting height, loads the button and frame
        /// textures and the skin from Resources, and sets the label style to left-aligned, clipped
        /// black text.
        /// </summary>
        void Awake()
        {
            Instance = this;
            panelWidth = 120; //面板宽
            panelHeight = 312; //面板高
            images = new Texture2D[2];
            images[0] = Resources.Load<Texture2D>("GUI/PlanPanel/img_bg_select");
            images[1] = Resources.Load<Texture2D>("GUI/PlanPanel/img_bg_selected");
            textButtonStyle.hover.background = images[0];
            lBackgroundStyle.normal.background = Resources.Load<Texture2D>("GUI/PlanPanel/img_bg_left");
            cBackgroundStyle.normal.background = Resources.Load<Texture2D>("GUI/PlanPanel/img_bg");
            rBackgroundStyle.normal.background = Resources.Load<Texture2D>("GUI/PlanPanel/img_bg_right");
            lbBackgroundStyle.normal.background = Resources.Load<Texture2D>("GUI/PlanPanel/img_bg_bottomLeft");
            cbBackgroundStyle.normal.background = Resources.Load<Texture2D>("GUI/PlanPanel/img_bg_bottom");
            rbBackgroundStyle.normal.background = Resources.Load<Texture2D>("GUI/PlanPanel/img_bg_bottomRight");
            inputTextStyle.alignment = TextAnchor.MiddleLeft;
            inputTextStyle.imagePosition = ImagePosition.TextOnly;
            inputTextStyle.normal.textColor = Color.black;
            inputTextStyle.clipping = TextClipping.Clip;
            guiSkin = Resources.Load<GUISkin>("GUI/CatalogTable/GUISkin");

            // For this user type only the fourth built-in tool, 场景配置, stays visible.
            if (UserInfo.stype == "udcb_en")
            {
                ShowHideTools[0] = false;
                ShowHideTools[1] = false;
                ShowHideTools[2] = false;
            }
        }

        /// <summary>
        /// The x position steps by 75 pixels per level (building 75, floor 150, room 225) when the
        /// matching current object exists; the tools list and unmatched cases follow LevelPanel's
        /// effectPosX, or 0 without a LevelPanel.
        /// </summary>
        public override void CalculateRect()
        {
            float posX = 0f;
            if (planType == "building")
            {
                posX = 75f;
            }
            else if (planType == "floor" && Building.current)
            {
                posX = 150f;
            }
            else if (planType == "room" && FloorPlan.current)
            {
                posX = 225f;
            }
            else
            {
                posX = LevelPanel.Instance ? LevelPanel.Instance.effectPosX : 0;
            }

            // Places the panel directly under the LevelPanel's bottom edge; without one it falls
            // back to half the panel height.
            float posY = LevelPanel.Instance ? LevelPanel.Instance.PanelRect.y + LevelPanel.Instance.PanelHeight : panelHeight / 2;

            rcPanel = new Rect(posX - 10, posY - 6, panelWidth, panelHeight);
        }

        public override void OnDraw()
        {
            int rowCount = 0;
            int hideCount = 0;
            List<Dranonor.Building> bldList = null;

            if (planType == "building")
            {
                rowCount = World.current.buildingList.Count;
                bldList = World.current.buildingList;
                // bldList refers to the world's own list, so this sort reorders
                // World.current.buildingList in place by name on every draw; the click handler
                // relies on that when it indexes World.current.buildingList[i] with the displayed
                // row index.
                bldList.Sort((Dranonor.Building a, Dranonor.Building b) => { return a.name.CompareTo(b.name); });
            }
            else if (planType == "floor" && Building.current)
            {
                // rowCount stays 0 when the current building or floor is missing, so the loop bodies
                // that read Building.current or FloorPlan.current do not run. The panel is then 10
                // pixels high.
                rowCount = Building.current.planList.Count;
            }
            else if (planType == "room" && FloorPlan.current)
            {
                // Rebuilt every draw so the list follows room changes; only rooms with ShouldBuild
                // set are listed, and row indexes refer to this filtered list.
                curRoomList = GetRoomList();
                rowCount = curRoomList.Count;
            }
            else if (planType == "tools")
            {
                rowCount = ShowHideTools.Length;
                
                // hideCount starts at the full count and drops for each shown entry, so rowCount -
                // hideCount is the number of visible rows across built-in and added tools.
                hideCount = rowCount;
                for (int i = 0; i < rowCount; i++)
                {
                    if (ShowHideTools[i])
                        hideCount--;
                }

                // Added tool rows follow the built-in ones: indexes below ShowHideTools.Length are
                // built-in, and the rest map to toolItemList[i - ShowHideTools.Length].
                rowCount += toolItemList.Count;
                hideCount += toolItemList.Count;
                for (int k = 0; k < toolItemList.Count; k++)
                {
                    if (toolItemList[k].show)
                        hideCount--;
                }
            }

            // Example: all four built-in tools shown plus two added items, one of them hidden,
            // gives rowCount 6 and hideCount 1, so 5 * 26 + 10 = 140 pixels.
            panelHeight = (rowCount - hideCount) * textHeight + 10;

            //panelHeight太高会被遮住模式按钮，所以定最高高度
            if (panelHeight > 312)
            {
                // At 26 pixels per row, more than 11 visible rows reach the cap and the rest are
                // reached by scrolling; 20 floors would need 530 pixels and are clipped to 312.
                panelHeight = 312;
            }

            CalculateRect();

            #region 背景
            // Paints the frame as three columns down to the top of the bottom row, then the
            // bottom-left corner, the stretched bottom edge and the bottom-right corner; every
            // piece's vertical split uses the bottom-right texture's height.
            GUI.Box(new Rect(0, 0, lBackgroundStyle.normal.background.width, panelHeight - rbBackgroundStyle.normal.background.height), "", lBackgroundStyle);
            GUI.Box(new Rect(lBackgroundStyle.normal.background.width, 0, panelWidth - lBackgroundStyle.normal.background.width - rBackgroundStyle.normal.background.width, panelHeight - rbBackgroundStyle.normal.background.height), "", cBackgroundStyle);
            GUI.Box(new Rect(panelWidth - rBackgroundStyle.normal.background.width, 0, rBackgroundStyle.normal.background.width, panelHeight - rbBackgroundStyle.normal.background.height), "", rBackgroundStyle);

            GUI.Box(new Rect(0, panelHeight - rbBackgroundStyle.normal.background.height, lbBackgroundStyle.normal.background.width, lbBackgroundStyle.normal.background.height), "", lbBackgroundStyle);
            GUI.Box(new Rect(lbBackgroundStyle.normal.background.width, panelHeight - rbBackgroundStyle.normal.background.height, panelWidth - lbBackgroundStyle.normal.background.width - rbBackgroundStyle.normal.background.width, cbBackgroundStyle.normal.background.height), "", cbBackgroundStyle);
            GUI.Box(new Rect(panelWidth - rbBackgroundStyle.normal.background.width, panelHeight - rbBackgroundStyle.normal.background.height, rbBackgroundStyle.normal.background.width, rbBackgroundStyle.normal.background.height), "", rbBackgroundStyle);
            #region 分割线
            GUI.Box(new Rect(panelWidth - rbBackgroundStyle.normal.background.width, panelHeight - rbBackgroundStyle.normal.background.height + 30, rbBackgroundStyle.normal.background.width, rbBackgroundStyle.normal.background.height), "", rbBackgroundStyle);
            #endregion end
            #endregion end

            GUI.skin = guiSkin;
            // Scroll content height for the visible rows; with 20 floors it is 518 against a
            // 300-pixel view, so the view scrolls.
            practicalPanelHeight = (rowCount - hideCount) * textHeight - 2;//实际的panel高
            float padding = 5.2f;
            // The content width is practicalPanelWidth, which is only assigned inside the row loop
            // below, so each draw uses the value set during the previous draw (panelWidth - 20).
            scrollViewVector = GUI.BeginScrollView(new Rect(padding, 0, panelWidth - 9f, panelHeight - 12f), scrollViewVector, new Rect(0, 0, practicalPanelWidth, practicalPanelHeight), false, false);

            // j is the y offset of the next drawn row and grows only for rows actually drawn, so
            // hidden tools leave no gaps while i keeps indexing the underlying lists.
            int j = 0;
            for (int i = 0; i < rowCount; i++)
            {
                string hintTxt = null;
                string txt = null;
                if (planType == "building")
                {
                    hintTxt = bldList[i].name;
                    // Labels are a prefix letter plus a 1-based position, such as B1, F3 or R2,
                    // followed by the name, which also serves as the tooltip.
                    txt = "B" + (i + 1) + "  " + hintTxt;

                    // The shared style's background is set or cleared on every row; without the
                    // reset, one row's highlight would carry over to the rows after it.
                    if (Building.current && Building.current.ID.Equals(bldList[i].ID))
                    {
                        textButtonStyle.normal.background = images[1];
                    }
                    else
                    {
                        textButtonStyle.normal.background = null;
                    }
                }
                else if (planType == "floor")
                {
                    hintTxt = Building.current.planList[i].name;
                    txt = "F" + (i + 1) + "  " + hintTxt;

                    if (FloorPlan.current && FloorPlan.current.ID.Equals(Building.current.planList[i].ID))
                    {
                        textButtonStyle.normal.background = images[1];
                    }
                    else
                    {
                        textButtonStyle.normal.background = null;
                    }
                }
                else if (planType == "room")
                {
                    hintTxt = curRoomList[i].name;
                    txt = "R" + (i + 1) + "  " + hintTxt;
                    if (Room.current && Room.current.ID.Equals(curRoomList[i].ID))
                    {
                        textButtonStyle.normal.background = images[1];
                    }
                    else
                    {
                        textButtonStyle.normal.background = null;
                    }
                }
                else if (planType == "tools")
                {
                    ToolItem toolItem = null;
                    if (i < ShowHideTools.Length)
                    {
                        if (!ShowHideTools[i]) continue;
                        txt = Language.get(buttonNameList[i]);
                        hintTxt = txt;

                        if (buttonNameList[i] == "场景配置")
                        {
                            // The 场景配置 highlight is read from the settings panel's actual
                            // visibility on every draw rather than from the toggled flag.
                            buttonSateList[i] = BaseApp.Instance.SettingPanelGetShowState();
                        }

                        if (buttonSateList[i])
                        {
                            textButtonStyle.normal.background = images[1];
                        }
                        else
                        {
                            textButtonStyle.normal.background = null;
                        }
                    }
                    else
                    {
                        int k = i - ShowHideTools.Length;
                        toolItem = toolItemList[k];
                        
                        if (!toolItem.show) continue;
                        txt = toolItem.name;
                        // Added tools get an empty tooltip.
                        hintTxt = string.Empty;
                    }
                }
                if (txt != null)
                {
                #region 按钮
                practicalPanelHeight = textHeight;//实际的panel高
                        practicalPanelWidth = panelWidth - 20;
                    // The button is 70% of the row height and centered in it: with a 26-pixel row
                    // it is 18.2 pixels high and starts 3.9 pixels below j. It draws no text; the
                    // label drawn after it supplies the text and tooltip.
                    if (GUI.Button(new Rect(padding, j + practicalPanelHeight / 2 - practicalPanelHeight * (0.7f) / 2, practicalPanelWidth, practicalPanelHeight * (0.7f)), "", textButtonStyle))
                    {
                        if (planType == "building")
                        {
                            // World.current.buildingList was sorted above, so index i is the
                            // building shown on this row.
                            CommandManager.Instance.Execute(new CmdChangeObjectLevel(World.current.buildingList[i]));
                        }
                        else if (planType == "floor")
                        {
                            FloorPlan plan = Building.current.planList[i] as FloorPlan;
                            // 点击楼层列表中的按钮，将现有2d、3d面板置为3d
                            Switch3DPanel.Instance.Toggle3D = true;
                            LevelManager.Instance.ChangeObjLevel(plan);
                        }
                        else if (planType == "room")
                        {
                            // Room clicks force 3D mode before moving the camera.
                            if (!Switch3DPanel.Instance.Toggle3D)
                            {
                                Switch3DPanel.Instance.Toggle3D = true;
                            }

                            // When CamInfo is present, index 0 is the camera position and index 1
                            // the look-at target, both in room-local space and converted to world
                            // space here.
                            if (curRoomList[i].CamInfo != null)
                            {
                                Room curRoom = curRoomList[i];
                                Vector3 from = curRoom.transform.TransformPoint(curRoom.CamInfo[0]);
                                Vector3 target = curRoom.transform.TransformPoint(curRoom.CamInfo[1]);
                                OrbitCamera.Instance.FlyTo(from, target);
                            }
                            else
                            {
                                Bounds bounds = ObjectUtil.CalculateBounds(curRoomList[i].GetFloor().gameObject);
                                // Without a stored view, the camera looks at the floor's bounds
                                // center from a fixed diagonal direction scaled by the bounds'
                                // half-diagonal: an extents magnitude of 4 puts the camera at
                                // center + (-4, 6, -6).
                                Vector3 angle = new Vector3(-1f, 1.5f, -1.5f);
                                Vector3 roomCenter = bounds.center;
                                float multiple = bounds.extents.magnitude;
                                // A zero-size floor would put the camera on its target, so a
                                // distance factor of 10 is used instead.
                                if (multiple == 0) multiple = 10f;

                                Vector3 from = new Vector3(roomCenter.x + multiple * angle.x, roomCenter.y + multiple * angle.y, roomCenter.z + multiple * angle.z);
                                OrbitCamera.Instance.FlyTo(from, roomCenter);
                            }

                        }
                        else if (planType == "tools")
                        {
                            if (i < ShowHideTools.Length)
                            {
                                // Toggles the highlight by default; the branches below may
                                // override it.
                                buttonSateList[i] = !buttonSateList[i];

                                if (buttonNameList[i] == "截屏")
                                {
                                    // The screenshot entry acts as a one-shot action and never
                                    // stays highlighted.
                                    buttonSateList[i] = false;

                                    // When screenshotJavascriptCallback differs from string.Empty,
                                    // the screenshot panel opens directly; otherwise the request
                                    // goes through checkLogin with "screen".
                                    if (UserInfo.screenshotJavascriptCallback != string.Empty)
                                    {
                                        WebWork.Instance.ShowPrintScreenPanel();
                                    }
                                    else
                                    {
                                        WebWork.Instance.checkLogin("screen");
                                    }

                                }
                                else if (buttonNameList[i] == "场景配置")
                                {
                                    BaseApp.Instance.SettingPanelShow(!BaseApp.Instance.SettingPanelGetShowState());
                                }
                                else if (buttonNameList[i] == "视点编辑")
                                {
                                    // The highlight is set to the inverse of the viewpoint
                                    // editor's current visibility and then applied, so it stays in
                                    // step even if that UI was closed elsewhere.
                                    buttonSateList[i] = !ViewPointUI.Instance.IsShowViewPintUI();
                                    ViewPointUI.Instance.ShowVeiwPointUI(buttonSateList[i]);
                                }
                                else if (buttonNameList[i] == "视点快捷")
                                {
                                    // Shows or hides the preview panel according to the flag
                                    // toggled above.
                                    ViewPointUI.Instance.ShowViewPointPreviewPanel(buttonSateList[i]);
                                }
                                else if (buttonNameList[i] == "导出gltf场景")
                                {
                                    PromptPanel.Instance.ShowInfo(Language.get("导出中"));
                                    StartCoroutine(ExportGLTF());
                                }
                            }
                            else
                            {
                                int k = i - ShowHideTools.Length;
                                ToolItem toolItem = toolItemList[k];
                                // An item added without a callback only disables this panel when
                                // clicked.
                                if(toolItem.callback != null)
                                {
                                    toolItem.callback(toolItem.param);
                                }
                            }
                            // Every tools click, built-in or added, disables this component after
                            // its action runs.
                            Instance.enabled = false;
                        }
                    }
                #endregion end
                    // Drawn after the button across the full row height; its GUIContent carries
                    // hintTxt as the tooltip shown on hover.
                    GUI.Label(new Rect(padding + 6, j, practicalPanelWidth - 6, textHeight), new GUIContent(txt, hintTxt), inputTextStyle);
                    j += textHeight;
                }
            }

            GUI.EndScrollView();
            // Publishes the tooltip of whatever is hovered this frame; when nothing with a tooltip
            // is hovered, the string is empty.
            TooltipPanel.Instance.ToolTip = GUI.tooltip.ToString();
        }

        /// <summary>
        /// Coroutine that waits one second and then ends.
        /// </summary>
        IEnumerator ExportGLTF()
        {
            yield return new WaitForSeconds(1);
        }

        /// <summary>
        /// Replaces the current prompt with the 导出结束 message.
        /// </summary>
        void OnFinish()
        {
            PromptPanel.Instance.HidePanel();
            PromptPanel.Instance.ShowInfo(Language.get("导出结束"), 3f);
        }

        /// <summary>
        /// Returns a new list of the current floor's rooms that have ShouldBuild set, in roomList
        /// order; it is empty when there is no current floor.
        /// </summary>
        public List<Room> GetRoomList()
        {
            List<Room> curRoomList = new List<Room>();
            if (FloorPlan.current)
            {
                for (int i = 0; i < FloorPlan.current.roomList.Count; i++)
                {
                    Room room = FloorPlan.current.roomList[i];
                    if (room.ShouldBuild)
                    {
                        curRoomList.Add(room);
                    }
                }
            }

            return curRoomList;
        }

        #region 工具面板访问接口
        /// <summary>
        /// The shorter overloads forward to the four-argument version with a null param where none
        /// is given and with show set to true.
        /// </summary>
        public void AddToolItem(string name, Action<object> callback)
        {
            AddToolItem(name, callback, null, true);
        }
        public void AddToolItem(string name, Action<object> callback, object param)
        {
            AddToolItem(name, callback, param, true);
        }
        /// <summary>
        /// Acts as add-or-update: an existing item with this name gets its callback, param and show
        /// replaced in place and keeps its position; otherwise a new item is appended to the end of
        /// the tools list.
        /// </summary>
        public void AddToolItem(string name, Action<object> callback, object param, bool show)
        {
            ToolItem item = GetToolItem(name);
            if(item != null)
            {
                item.callback = callback;
                item.param = param;
                item.show = show;
            }
            else
            {
                toolItemList.Add(new ToolItem(name, callback, param, show));
            }
        }
        public void AddToolItem(string name)
        {
            AddToolItem(name, null, null, true);
        }
        /// <summary>
        /// Removes only the first item with this name; unknown names are ignored.
        /// </summary>
        public void RemoveToolItem(string name)
        {
            ToolItem item = GetToolItem(name);
            if(item != null)
            {
                toolItemList.Remove(item);
            }
        }
        /// <summary>
        /// Linear search by exact, case-sensitive name; returns null when nothing matches.
        /// </summary>
        public ToolItem GetToolItem(string name)
        {
            for (int i = 0; i < toolItemList.Count; i++)
            {
                if (toolItemList[i].name == name)
                    return toolItemList[i];
            }
            return null;
        }
        public bool HasToolItem(string name)
        {
            ToolItem item = GetToolItem(name);
            if (item != null)
            {
                return true;
            }
            return false;
        }
        public void SetToolItemShow(string name, bool show)
        {
            ToolItem item = GetToolItem(name);
            if(item != null)
            {
                item.show = show;
            }
        }
        /// <summary>
        /// Unknown names report false, the same as a hidden item.
        /// </summary>
        public bool IsToolItemShow(string name)
        {
            ToolItem item = GetToolItem(name);
            if (item != null)
            {
                return item.show;
            }
            return false;
        }
        /// <summary>
        /// Leaves param unchanged, while the three-argument overload replaces both; both overloads
        /// do nothing for unknown names.
        /// </summary>
        public void SetToolItemCallback(string name, Action<object> callback)
        {
            ToolItem item = GetToolItem(name);
            if(item != null)
            {
                item.callback = callback;
            }
        }
        public void SetToolItemCallback(string name, Action<object> callback, object param)
        {
            ToolItem item = GetToolItem(name);
            if (item != null)
            {
                item.callback = callback;
                item.param = param;
            }
        }
        #endregion
    }


}
