/*
 * Draws a horizontal strip of IMGUI buttons along the top of the screen, just below the main
 * panel, for moving between world, building, floor and room levels and for opening PlanPanel's
 * list of buildings, floors, rooms or tools. Start loads the textures, adding a language suffix to
 * their names, and builds the button styles, so it must run before the first OnDraw. OnDraw picks
 * which buttons to draw from the class of LevelManager's current object. It chains helpers that
 * each draw at x and return the next free x, and the final x becomes the panel width. All buttons
 * share PlanPanel.Instance's PlanType and enabled state. The back button changes level through
 * CommandManager and raises OnChangeObjLevel.
 */
namespace QuameLor
{
    using UnityEngine;
    using Dranonor;

    /// <summary>
    /// 图层面板.
    /// </summary>
    public class LevelPanel : GUIPanel
    {
        /// <summary>
        /// 背景样式.
        /// </summary>
        private GUIStyle backgroundStyle;

        /// <summary>
        /// Background drawn after the tools button while PlanPanel is enabled; backgroundStyle is
        /// used when it is closed.
        /// </summary>
        private GUIStyle longBackgroundStyle;

        /// <summary>
        /// 分隔线样式.
        /// </summary>
        private GUIStyle separatorStyle;

        /// <summary>
        /// Marker that locationBox draws under the button of the level currently shown.
        /// </summary>
        private GUIStyle locationStyle;

        /// <summary>
        /// Back button style with normal and hover textures; its normal texture's width is the slot
        /// width BackButton always advances by.
        /// </summary>
        private GUIStyle buttonBack;

        /// <summary>
        /// Greyed back graphic, drawn as a plain box rather than a button when already at world
        /// level.
        /// </summary>
        private GUIStyle buttonDeprecatedBack;

        private GUIStyle buttonTools;

        private GUIStyle buttonFloor;

        private GUIStyle buttonBuilding;

        private GUIStyle buttonRoom;

        /// <summary>
        /// Grouped in threes per button (floor 0–2, building 3–5, room 6–8, tool 9–11): a is
        /// normal, b is hover, c is the pressed look while that list is open. Only indices 0 to 11
        /// are assigned in Start.
        /// </summary>
        private Texture2D[] images;

        /// <summary>
        /// Seconds added up in Update; it stops growing once it reaches ten times
        /// delayClonePlanMax, 5 seconds with the default 0.5.
        /// </summary>
        private float delayClonePlan;

        private float delayClonePlanMax = 0.5f;            //延迟复制最大值

        /// <summary>
        /// Signature for OnChangeObjLevel; BackButton passes the object the view moves up to.
        /// </summary>
        public delegate void ChangeObjLevelDelegate(BaseObject obj);

        public event ChangeObjLevelDelegate OnChangeObjLevel;

        public bool ShowStruct;

        public bool EditFacade = false;

        public bool tempShowToggle = false;

        /// <summary>
        /// Singleton reference set in Awake so other components can reach this panel.
        /// </summary>
        public static LevelPanel Instance
        {
            get;
            private set;
        }

        #region unity method
        private void Awake()
        {
            LevelPanel.Instance = this;
        }

        private void Start()
        {
            // With the "en" language the suffix "_en" is appended, e.g. "btn_back_a" becomes
            // "btn_back_a_en". The background, separator and location textures are never suffixed.
            string language = string.Empty;

            if (Language.language.Equals("en"))
            {
                language = "_en";
            }

            //backgroundstyle
            backgroundStyle = new GUIStyle();
            backgroundStyle.normal.background = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_bg_right");

            //backgroundstyle
            longBackgroundStyle = new GUIStyle();
            longBackgroundStyle.normal.background = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_bg_chang_right");

            buttonBack = new GUIStyle();
            buttonBack.normal.background = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_back_a" + language);
            buttonBack.hover.background = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_back_b" + language);

            buttonDeprecatedBack = new GUIStyle();
            buttonDeprecatedBack.normal.background = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_back_d" + language);

            //seperatorstyle
            separatorStyle = new GUIStyle();
            separatorStyle.normal.background = Resources.Load<Texture2D>("GUI/NewLayerPanel/img_shu");

            //locationstyle
            locationStyle = new GUIStyle();
            locationStyle.normal.background = Resources.Load<Texture2D>("GUI/NewLayerPanel/img_heng");

            images = new Texture2D[33];
            images[0] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_floor_a" + language);
            images[1] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_floor_b" + language);
            images[2] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_floor_c" + language);

            images[3] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_building_a" + language);
            images[4] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_building_b" + language);
            images[5] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_building_c" + language);

            images[6] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_room_a" + language);
            images[7] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_room_b" + language);
            images[8] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_room_c" + language);

            images[9] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_tool_a" + language);
            images[10] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_tool_b" + language);
            images[11] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_tool_c" + language);



            // Each style starts with its a/b pair; the draw helpers swap in the c image while the
            // matching list is open.
            buttonFloor = new GUIStyle();
            buttonFloor.normal.background = images[0];
            buttonFloor.hover.background = images[1];

            buttonBuilding = new GUIStyle();
            buttonBuilding.normal.background = images[3];
            buttonBuilding.hover.background = images[4];

            buttonRoom = new GUIStyle();
            buttonRoom.normal.background = images[6];
            buttonRoom.hover.background = images[7];

            buttonTools = new GUIStyle();
            buttonTools.normal.background = images[9];
            buttonTools.hover.background = images[10];

            // Initial size comes from the back button texture; OnDraw replaces the width with the
            // real drawn width on its first pass.
            panelWidth = buttonBack.normal.background.width;
            panelHeight = buttonBack.normal.background.height;

            CalculateRect();
        }

        /// <summary>
        /// 计算矩形位置(放置到主面板下)
        /// </summary>
        public override void CalculateRect()
        {
            // Places the strip below the main panel. A non-zero main panel height is reduced by 5
            // so the strip overlaps its bottom edge, e.g. height 60 gives y = panelY + 55. A
            // height of 0 leaves y at panelY.
            int panelOffsetY = BaseApp.Instance.GetMainPanelHeight();

            if (panelOffsetY != 0)
            {
                panelOffsetY -= 5;
            }

            rcPanel = new Rect(panelX, panelY + panelOffsetY, panelWidth, panelHeight);
        }


        private void Update()
        {
            // Stops adding time once the cap is reached, so the value stays bounded.
            if (delayClonePlan < delayClonePlanMax * 10)
            {
                delayClonePlan += Time.deltaTime;
            }

            CheckGUIPanel();
        }

        private void CheckGUIPanel()
        {
            // A left click that lands on no GUI panel closes PlanPanel. This runs from Update,
            // separately from the IMGUI drawing.
            if (Input.GetMouseButtonDown(0))
            {
                if (!GUIManager.Instance.IsMouseOverAny())
                {
                    PlanPanel.Instance.enabled = false;
                }
            }
        }

        /// <summary>
        /// 绘制面板
        /// </summary>
        public override void OnDraw()
        {
            // Running left edge; each helper draws at it and returns the edge after what it drew.
            int posX = 0;

            //楼层
            if (LevelManager.Instance && LevelManager.Instance.CurBaseObj && LevelManager.Instance.CurBaseObj.ClsID == CLS.FLOOR)
            {
                posX = BackButton(posX, "floor");
                posX = BuildingButton(posX);
                posX = FloorButton(posX);

                locationBox(posX);

                posX = RoomButton(posX);
                posX = BackgroundBox(posX);
            }
            //建筑
            else if (LevelManager.Instance && LevelManager.Instance.CurBaseObj && LevelManager.Instance.CurBaseObj.ClsID == CLS.BUILDING)
            {
                posX = BackButton(posX, "building");
                posX = BuildingButton(posX);

                locationBox(posX);

                posX = FloorButton(posX);

                posX = BackgroundBox(posX);
            }
            //房间
            else if (LevelManager.Instance && LevelManager.Instance.CurBaseObj && LevelManager.Instance.CurBaseObj.ClsID == CLS.ROOM)
            {
                posX = BackButton(posX, "room");
                posX = BuildingButton(posX);
                posX = FloorButton(posX);

                posX = RoomButton(posX);

                locationBox(posX);

                posX = BackgroundBox(posX);
            }
            else
            {
                posX = BackButton(posX, "world");
                posX = BuildingButton(posX);

                posX = BackgroundBox(posX);
            }

            // The rectangle is recomputed only when the drawn width changes. For example, three
            // slots of 80 plus a 200-wide background give 440.
            if (panelWidth != posX)
            {
                panelWidth = posX;
                CalculateRect();
            }

            // GUI.tooltip holds the tooltip of the control under the mouse; only the back and
            // tools buttons supply one through GUIContent.
            TooltipPanel.Instance.ToolTip = GUI.tooltip.ToString();
        }

        /// <summary>
        /// Left edge of the tools button, recorded each time BackgroundBox draws.
        /// </summary>
        public int effectPosX;

        /// <summary>
        /// 工具容器
        /// </summary>
        private int BackgroundBox(int x)
        {
            if (effectPosX != x)
            {
                effectPosX = x;
            }

            if (GUI.Button(new Rect(x, 0, buttonTools.normal.background.width, buttonTools.normal.background.height), new GUIContent(string.Empty, Language.@get("工具")),buttonTools))
            {
                // When a different list is open, switching PlanType first forces the panel closed
                // so the toggle below opens it. Clicking the same type again just toggles it. The
                // room, floor and building buttons follow the same pattern.
                if (PlanPanel.Instance.PlanType != "tools")
                {
                    PlanPanel.Instance.PlanType = "tools";
                    PlanPanel.Instance.enabled = false;

                }
                PlanPanel.Instance.enabled = !PlanPanel.Instance.enabled;
            }

            x += buttonTools.normal.background.width;

            // The box width follows whether PlanPanel is open, but its height is always taken from
            // backgroundStyle's texture.
            GUI.Box(new Rect(
                             x,
                             0,
                             PlanPanel.Instance.enabled ? longBackgroundStyle.normal.background.width : backgroundStyle.normal.background.width,
                             backgroundStyle.normal.background.height),
                    string.Empty,
                    PlanPanel.Instance.enabled ? longBackgroundStyle : backgroundStyle);

            // Returned edge includes the background box, so panelWidth covers the whole strip.
            return x + (PlanPanel.Instance.enabled ? longBackgroundStyle.normal.background.width : backgroundStyle.normal.background.width);
        }

        /// <summary>
        /// 返回按钮
        /// </summary>
        private int BackButton(int x, string type)
        {
            // World has no level above it, so a non-clickable box replaces the button.
            if (type == "world")
            {
                GUI.Box(new Rect(x,
                        0,
                        buttonDeprecatedBack.normal.background.width,
                        buttonDeprecatedBack.normal.background.height)
                        , string.Empty, buttonDeprecatedBack);
            }
            else
            {
                if (GUI.Button(new Rect(x,
                    0,
                    buttonBack.normal.background.width,
                    buttonBack.normal.background.height), new GUIContent(string.Empty, Language.@get("返回")), buttonBack) == true)
                {
                    // The list is closed before moving to another level.
                    if (PlanPanel.Instance.enabled)
                    {
                        PlanPanel.Instance.enabled = false;
                    }

                    if (type == "room")
                    {
                        // From a room the view moves to the room's parent object.
                        CommandManager.Instance.Execute(new CmdChangeObjectLevel(Room.current.ParentObject));
                        if (Switch3DPanel.Instance)
                        {
                            Switch3DPanel.Instance.Reset();
                        }

                        if (OnChangeObjLevel != null)
                        {
                            OnChangeObjLevel(Room.current.ParentObject);
                        }
                    }
                    else if (type == "building")
                    {
                        // From a building the view moves straight to the world.
                        CommandManager.Instance.Execute(new CmdChangeObjectLevel(World.current));
                        if (Switch3DPanel.Instance)
                        {
                            Switch3DPanel.Instance.Reset();
                        }
                        if (OnChangeObjLevel != null)
                        {
                            OnChangeObjLevel(World.current);
                        }
                    }
                    else if (type == "floor")
                    {
                        if (Switch3DPanel.Instance)
                        {
                            Switch3DPanel.Instance.Reset();
                        }
                        // A building that is empty or has exactly one plan is skipped and the view
                        // goes to the world; otherwise it goes to the building. In this branch
                        // Switch3DPanel is reset before the command runs, unlike the other two
                        // branches.
                        if (Building.current.IsEmpty() || Building.current.planList.Count == 1)
                        {
                            CommandManager.Instance.Execute(new CmdChangeObjectLevel(World.current));

                            if (OnChangeObjLevel != null)
                            {
                                OnChangeObjLevel(World.current);
                            }
                        }
                        else
                        {
                            CommandManager.Instance.Execute(new CmdChangeObjectLevel(Building.current));

                            if (OnChangeObjLevel != null)
                            {
                                OnChangeObjLevel(Building.current);
                            }
                        }
                    }
                }
            }

            // Advances by the back button width in both branches, including the greyed box.
            return x + buttonBack.normal.background.width;
        }

        /// <summary>
        /// 房间按钮
        /// </summary>
        private int RoomButton(int x)
        {
            // While the room list is open, both normal and hover use the c image so hovering does
            // not change the look.
            if (PlanPanel.Instance.enabled == true && PlanPanel.Instance.PlanType == "room")
            {
                buttonRoom.normal.background = images[8];
                buttonRoom.hover.background = images[8];
            }
            else
            {
                buttonRoom.normal.background = images[6];
                buttonRoom.hover.background = images[7];
            }
            if (GUI.Button(new Rect(x,
                0,
                buttonRoom.normal.background.width,
                buttonRoom.normal.background.height), string.Empty, buttonRoom) == true)
            {
                // The click does nothing without a current floor plan or when PlanPanel's room
                // list is empty.
                if (FloorPlan.current)
                {
                    int planCount = PlanPanel.Instance.GetRoomList().Count;

                    if (planCount != 0)
                    {
                        if (PlanPanel.Instance.PlanType != "room")
                        {
                            PlanPanel.Instance.PlanType = "room";
                            PlanPanel.Instance.enabled = false;

                        }
                        PlanPanel.Instance.enabled = !PlanPanel.Instance.enabled;
                    }
                }
            }

            return x + buttonRoom.normal.background.width;
        }

        /// <summary>
        /// 楼层按钮
        /// </summary>
        private int FloorButton(int x)
        {
            // Same state swap as RoomButton, for the floor list.
            if (PlanPanel.Instance.enabled == true && PlanPanel.Instance.PlanType == "floor")
            {
                buttonFloor.normal.background = images[2];
                buttonFloor.hover.background = images[2];

            }
            else
            {
                buttonFloor.normal.background = images[0];
                buttonFloor.hover.background = images[1];
            }

            if (GUI.Button(new Rect(x,
                0,
                buttonFloor.normal.background.width,
                buttonFloor.normal.background.height), string.Empty, buttonFloor) == true)
            {
                // Requires a current building with at least one entry in planList.
                if (Building.current && Building.current.planList.Count != 0)
                {
                    if (PlanPanel.Instance.PlanType != "floor")
                    {
                        PlanPanel.Instance.PlanType = "floor";
                        PlanPanel.Instance.enabled = false;
                    }
                    PlanPanel.Instance.enabled = !PlanPanel.Instance.enabled;
                }
            }

            return x + buttonFloor.normal.background.width;
        }

        /// <summary>
        /// 建筑按钮
        /// </summary>
        private int BuildingButton(int x)
        {
            // Same state swap as RoomButton, for the building list.
            if (PlanPanel.Instance.enabled == true && PlanPanel.Instance.PlanType == "building")
            {
                buttonBuilding.normal.background = images[5];
                buttonBuilding.hover.background = images[5];
            }
            else
            {
                buttonBuilding.normal.background = images[3];
                buttonBuilding.hover.background = images[4];
            }

            if (GUI.Button(new Rect(
                           x,
                           0,
                           buttonBuilding.normal.background.width,
                           buttonBuilding.normal.background.height),
                string.Empty,
                buttonBuilding) == true)
            {
                // Requires the world to contain at least one building.
                if (World.current.buildingList.Count != 0)
                {
                    if (PlanPanel.Instance.PlanType != "building")
                    {
                        PlanPanel.Instance.PlanType = "building";
                        PlanPanel.Instance.enabled = false;

                    }
                    PlanPanel.Instance.enabled = !PlanPanel.Instance.enabled;
                }

            }

            return x + buttonBuilding.normal.background.width;
        }

        /// <summary>
        /// 位置标识
        /// </summary>
        private void locationBox(int x)
        {
            // x minus the greyed back width gives the left edge of the slot just drawn. y =
            // separator height − 6 − marker height, so the marker's bottom edge sits 6 pixels
            // above the separator texture's bottom.
            GUI.Box(new Rect(x - buttonDeprecatedBack.normal.background.width,
                         separatorStyle.normal.background.height - 6 - locationStyle.normal.background.height,
                         locationStyle.normal.background.width,
                         locationStyle.normal.background.height),
                    string.Empty,
                    locationStyle);
        }

        /// <summary>
        /// Draws the separator with its right edge at x, starting at the top of the strip and as
        /// tall as its texture.
        /// </summary>
        private void SeparatorBox(int x)
        {
            GUI.Box(new Rect(x - separatorStyle.normal.background.width,
                         0,
                         separatorStyle.normal.background.width,
                         separatorStyle.normal.background.height),
                    string.Empty,
                    separatorStyle);
        }

        #endregion
    }
}
