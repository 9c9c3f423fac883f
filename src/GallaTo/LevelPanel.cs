/*
 * Draws a horizontal strip of image buttons with Unity's immediate-mode GUI; which buttons appear
 * depends on the class ID of LevelManager's current object: floor plan, building, room, or
 * anything else, which is drawn as the world level. OnDraw calls the button methods left to right.
 * Each one takes the current x offset and returns that offset plus its own width, and the final
 * total becomes panelWidth so CalculateRect can resize rcPanel. Start must run before the first
 * OnDraw, because it loads every texture and style the drawing methods read. The building, floor
 * and room buttons share PlanPanel's PlanType and enabled flags, and the copy and new-floor
 * buttons share the delayClonePlan timer that Update advances.
 */
using System;
using UnityEngine;
using Dranonor;

namespace GallaTo
{
    /// <summary>
	/// 这个UI控件的位置默认在屏幕的左下角，在这个UI控件的上方有三个按钮可供玩家选择。
	/// 这三个按钮用于控制当前编辑的对象是什么。如果玩家选择了建筑物或者房间，
	/// 那么在这个UI控件的右方会出现一些其它的辅助按钮，供玩家进行方便的编辑操作。
	/// </summary>
    public class LevelPanel : GUIPanel
    {
        /// <summary>
        /// Styles for pieces that take no clicks: the closing background, a longer variant used
        /// while PlanPanel is open, a vertical separator, and a marker that sits under the button
        /// of the current level.
        /// </summary>
        private GUIStyle backgroundStyle;
        private GUIStyle longBackgroundStyle;
        private GUIStyle separatorStyle;
        private GUIStyle locationStyle;

        /// <summary>
        /// One style per button. Several of these have their normal and hover backgrounds replaced
        /// every frame by the draw methods, so the button shows an active look while its toggle is
        /// on.
        /// </summary>
        private GUIStyle buttonBack;
        private GUIStyle buttonDeprecatedBack;
        private GUIStyle buttonTools;
        private GUIStyle buttonFloor;
        private GUIStyle buttonBuilding;
        private GUIStyle buttonRoom;
        private GUIStyle buttonCopy;
        private GUIStyle buttonNew;
        private GUIStyle buttonHung;
        private GUIStyle buttonRoof;
        private GUIStyle buttonSetting;
        private GUIStyle buttonDelete;
        private GUIStyle buttonFacade;
        private GUIStyle buttonStruct;
        private GUIStyle buttonFloorEye;
        private GUIStyle buttonBuildEye;

        // 按钮贴图数组
        private Texture2D[] images;

        // 是否显示墙结构
        public bool ShowStruct = false;
        // 是否正在编辑外立面
        public bool EditFacade = false;

        // 有效的重复创建新平面的时延
        private float delayClonePlanMax = 0.5f;
        /// <summary>
        /// Seconds since the last copy or new-floor action. Copy and new act only once this exceeds
        /// delayClonePlanMax, and both reset it to 0 afterwards.
        /// </summary>
        private float delayClonePlan = 0;

        public int effectPosX = 0;

        /// <summary>
        /// Unity runs Awake before any Start, so other components can already read Instance from
        /// their own Start.
        /// </summary>
        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Set in Awake and holds the last LevelPanel to wake. Other panels and this class reach
        /// the strip through it.
        /// </summary>
        public static LevelPanel Instance
        {
            get; 
            private set;
        }

        /// <summary>
        /// Raised by BackButton after it moves the editing level up one step. The argument is the
        /// object that is now being edited.
        /// </summary>
        public delegate void ChangeObjLevelDelegate(BaseObject obj);
        public event ChangeObjLevelDelegate OnChangeObjLevel;

        /// <summary>
        /// Chooses a language suffix, builds every style from textures loaded from Resources, takes
        /// an initial panel size from the back button, and then positions the panel.
        /// </summary>
        void Start()
        {
            // With language "en", a path such as "btn_back_a" becomes "btn_back_a_en". The copy,
            // add, ceiling, setup, delete, facade, structure, eye and hung textures are loaded
            // without the suffix, so both languages share them.
            string suffix_ = "";
            if (Language.language.Equals("en"))
                suffix_ = "_en";

            backgroundStyle = new GUIStyle();
            backgroundStyle.normal.background = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_bg_right");
            longBackgroundStyle = new GUIStyle();
            longBackgroundStyle.normal.background = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_bg_chang_right");
            buttonBack = new GUIStyle();
            buttonBack.normal.background = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_back_a" + suffix_);
            buttonBack.hover.background = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_back_b" + suffix_);
            buttonDeprecatedBack = new GUIStyle();
            buttonDeprecatedBack.normal.background = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_back_d" + suffix_);
            separatorStyle = new GUIStyle();
            separatorStyle.normal.background = Resources.Load<Texture2D>("GUI/NewLayerPanel/img_shu");
            locationStyle = new GUIStyle();
            locationStyle.normal.background = Resources.Load<Texture2D>("GUI/NewLayerPanel/img_heng");

            // The textures come in groups of three per button. Index 3k is the normal image, 3k+1
            // the hover image, and 3k+2 the active image shown while that button's toggle is on;
            // for example, the room group is 6, 7 and 8. Where a group has no separate active
            // file, its third slot points at another texture from the same group.
            images = new Texture2D[42];
            images[0] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_floor_a" + suffix_);//楼层1A
            images[1] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_floor_b" + suffix_);//楼层1B
            images[2] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_floor_c" + suffix_);//楼层2
            images[3] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_building_a" + suffix_);//建筑1A
            images[4] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_building_b" + suffix_);//建筑1B
            images[5] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_building_c" + suffix_);//建筑2
            images[6] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_room_a" + suffix_);//房间1A
            images[7] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_room_b" + suffix_);//房间1B
            images[8] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_room_c" + suffix_);//房间2
            images[9] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_tool_a" + suffix_);
            images[10] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_tool_b" + suffix_);
            images[11] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_tool_c" + suffix_);
            images[12] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_copy_a");
            images[13] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_copy_b");
            images[14] = images[13];
            images[15] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_add_a");
            images[16] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_add_b");
            images[17] = images[16];
            images[18] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_ceiling_a");
            images[19] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_ceiling_b");
            images[20] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_ceiling_c");
            images[21] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_setup_a");
            images[22] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_setup_b");
            images[23] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_setup_c");
            images[24] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_delete_a");
            images[25] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_delete_b");
            images[26] = images[25];
            images[27] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_Facade_a");
            images[28] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_Facade_b");
            images[29] = images[28];
            images[30] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_structure_a");
            images[31] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_structure_b");
            images[32] = images[31];
            images[33] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_flooreye_a");
            images[34] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_flooreye_b");
            images[35] = images[34];
            images[36] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_buildeye_a");
            images[37] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_buildeye_b");
            images[38] = images[36];

            images[39] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_hung_a");
            images[40] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_hung_b");
            images[41] = Resources.Load<Texture2D>("GUI/NewLayerPanel/btn_hung_c");

            // Each style starts with the normal and hover images of its group. The draw methods
            // swap in the third image when needed.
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

            buttonCopy = new GUIStyle();
            buttonCopy.normal.background = images[12];
            buttonCopy.hover.background = images[13];

            buttonNew = new GUIStyle();
            buttonNew.normal.background = images[15];
            buttonNew.hover.background = images[16];

            buttonRoof = new GUIStyle();
            buttonRoof.normal.background = images[18];
            buttonRoof.hover.background = images[19];

            buttonSetting = new GUIStyle();
            buttonSetting.normal.background = images[21];
            buttonSetting.hover.background = images[22];

            buttonDelete = new GUIStyle();
            buttonDelete.normal.background = images[24];
            buttonDelete.hover.background = images[25];

            buttonFacade = new GUIStyle();
            buttonFacade.normal.background = images[27];
            buttonFacade.hover.background = images[28];

            buttonStruct = new GUIStyle();
            buttonStruct.normal.background = images[30];
            buttonStruct.hover.background = images[31];

            buttonFloorEye = new GUIStyle();
            buttonFloorEye.normal.background = images[33];
            buttonFloorEye.hover.background = images[34];

            buttonBuildEye = new GUIStyle();
            buttonBuildEye.normal.background = images[36];
            buttonBuildEye.hover.background = images[37];

            buttonHung = new GUIStyle();
            buttonHung.normal.background = images[39];
            buttonHung.hover.background = images[40];

            // This first size covers only the back button. OnDraw sets panelWidth to the width of
            // the whole strip on its first frame.
            panelWidth = buttonBack.normal.background.width;
            panelHeight = buttonBack.normal.background.height;

            CalculateRect();
        }

        /// <summary>
        /// Places the panel at panelX/panelY, pushed down by the main panel's header height less 5
        /// pixels. A header of 40 gives a shift of 35, and a header of 0 gives no shift at all,
        /// because the subtraction is skipped.
        /// </summary>
        public override void CalculateRect()
        {
            int panelHeaderHeight = BaseApp.Instance.GetMainPanelHeight();
            if (panelHeaderHeight != 0)
            {
                panelHeaderHeight -= 5;
            }
            rcPanel = new Rect(panelX, panelY + panelHeaderHeight, panelWidth, panelHeight);
        }

        // Update is called once per frame
        void Update()
        {
            // Only a value above 0.5 s matters, so growth stops once it reaches 5 s (0.5 × 10).
            // The value then stays bounded instead of growing for the whole session.
            if (delayClonePlan < delayClonePlanMax * 10)
            {
                delayClonePlan += Time.deltaTime;
            }
            CheckGUIPanel();
        }

        private void CheckGUIPanel()
        {
            // 如果鼠标不处在所有GUI面板上时，需要隐藏可能显示着的GUI面板
            if (Input.GetMouseButtonDown(0) && !GUIManager.Instance.IsMouseOverAny())
            {
                // This hides only PlanPanel. It runs on the frame of a left click that lands
                // outside every registered GUI panel.
                PlanPanel.Instance.enabled = false;
            }
        }

        /// <summary>
        /// The order of calls in each branch sets the left-to-right layout. locationBox and
        /// SeparatorBox draw relative to x but do not advance it.
        /// </summary>
        public override void OnDraw()
        {
            // 绘制各GUI元素
            int x = 0;
            // Floor-plan level: back, building and floor buttons, then room, then the floor tools.
            // The marker is drawn right after FloorButton, so it sits under the floor button.
            if (LevelManager.Instance && LevelManager.Instance.CurBaseObj && LevelManager.Instance.CurBaseObj.ClsID == ObjectFactory.CLSID_FLOORPLAN)
            {
                // The string passed here selects what the back button returns to.
                x = BackButton(x, "floor");
                x = BuildingButton(x);
                
                x = FloorButton(x);
                locationBox(x);

                x = RoomButton(x);
                // The separator is drawn so that it ends at x, overlapping the right edge of the
                // room button just drawn.
                SeparatorBox(x);
                x = CopyButton(x);
                x = NewButton(x);
                x = RoofButton(x);
                x = SettingButton(x);
                x = PlanEyeButton(x);
                x = DeleteButton(x);
                x = BackgroundBox(x);
            }
            else if (LevelManager.Instance && LevelManager.Instance.CurBaseObj && LevelManager.Instance.CurBaseObj.ClsID == ObjectFactory.CLSID_BUILDING)
            {
                x = BackButton(x, "building");
                x = BuildingButton(x);

                // locationBox comes before FloorButton here, so the marker falls under the
                // building button, the level being edited.
                locationBox(x);
                x = FloorButton(x);

                SeparatorBox(x);
                x = FacadeButton(x);
                x = BuildEyeButton(x);
                x = BackgroundBox(x);
            }
            else if (LevelManager.Instance && LevelManager.Instance.CurBaseObj && LevelManager.Instance.CurBaseObj.ClsID == ObjectFactory.CLSID_ROOM)
            {
                x = BackButton(x, "room");
                x = BuildingButton(x);
                x = FloorButton(x);
                x = RoomButton(x);

                // At room level the marker is placed under the room button, which is the last
                // navigation button.
                locationBox(x);
                SeparatorBox(x);
                x = CopyButton(x);
                x = NewButton(x);
                x = HungButton(x);
                x = RoofButton(x);
                x = SettingButton(x);
                x = DeleteButton(x);
                x = BackgroundBox(x);
            }
            else
            {
                // At world level the back button is drawn as a plain box with no click handling,
                // and only the building button follows it.
                x = BackButton(x, "world");
                x = BuildingButton(x);
                x = BackgroundBox(x);
            }

            // 如果面板长度有变化时，重新计算面板的UnityEngine.rect
            if (panelWidth != x)
            {
                // CalculateRect runs only when the strip's total width changes. This happens, for
                // example, when opening PlanPanel switches BackgroundBox to the long background,
                // or when the level changes.
                panelWidth = x;
                CalculateRect();
            }

            // After the buttons are drawn, GUI.tooltip holds the tooltip from the GUIContent of
            // the hovered control, or an empty string. It is passed to TooltipPanel every frame.
            TooltipPanel.Instance.ToolTip = GUI.tooltip.ToString();
        }

        /// <summary>
        /// 背景图片框
        /// </summary>
        private int BackgroundBox(int x)
        {
            // 绘制背景
            GUI.Box(new Rect(x, 
                0, 
                PlanPanel.Instance.enabled ? longBackgroundStyle.normal.background.width : backgroundStyle.normal.background.width,
                backgroundStyle.normal.background.height),
                string.Empty,
                PlanPanel.Instance.enabled ? longBackgroundStyle : backgroundStyle);

            // The returned advance uses the same width choice as the drawn box: the long
            // background while PlanPanel is open, otherwise the short one. The height always comes
            // from the short style.
            return x + (PlanPanel.Instance.enabled ? longBackgroundStyle.normal.background.width : backgroundStyle.normal.background.width);
        }

        /// <summary>
        /// 后退按钮
        /// </summary>
        private int BackButton(int x, string type)
        {
            // 后退按钮
            if (type == "world")
            {
                // 绘制背景
                GUI.Box(new Rect(x,
                                0,
                                buttonDeprecatedBack.normal.background.width,
                                buttonDeprecatedBack.normal.background.height),
                                string.Empty,
                                buttonDeprecatedBack);
            }
            else if (GUI.Button(new Rect(x,
                                0,
                                buttonBack.normal.background.width,
                                buttonBack.normal.background.height),
                                new GUIContent(string.Empty, Language.get("返回")),
                                buttonBack))
            {
                // PlanPanel is closed before the level changes.
                if (PlanPanel.Instance.enabled)
                    PlanPanel.Instance.enabled = false;

                if (type == "room")
                {
                    // Moving up from a room goes through CommandManager to the room's parent
                    // object. Switch3DPanel is then reset if it exists, and listeners of
                    // OnChangeObjLevel are told the new object.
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
                    // Moving up from a building always goes to the world.
                    CommandManager.Instance.Execute(new CmdChangeObjectLevel(World.current as BaseObject));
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
                    // Moving up from a floor skips the building level when the building is empty
                    // or has only one floor. With three floors it goes to the building; with one
                    // floor it goes straight to the world.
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

            // The advance always uses buttonBack's width, including in the world case where the
            // box uses the deprecated style.
            return x + buttonBack.normal.background.width;
        }

        /// <summary>
        /// 区域按钮
        /// </summary>
        private int RoomButton(int x)
        {
            // The active image (index 8) shows while PlanPanel is open and listing rooms.
            // Otherwise normal and hover are 6 and 7.
            if (PlanPanel.Instance.enabled && PlanPanel.Instance.PlanType == "room")
            {
                buttonRoom.normal.background = images[8];
                buttonRoom.hover.background = images[8];
            }
            else
            {
                buttonRoom.normal.background = images[6];
                buttonRoom.hover.background = images[7];
            }

            // 房间按钮
            if (GUI.Button(new Rect(x,
                                0,
                                buttonRoom.normal.background.width,
                                buttonRoom.normal.background.height),
                                string.Empty,
                                buttonRoom) && FloorPlan.current)
            {
                // A click does something only when FloorPlan.current exists and PlanPanel reports
                // at least one room. If the panel showed another type, it is first set to "room"
                // and closed, and the toggle below then opens it. So a click coming from another
                // type always opens the room list, and a second click on the room button closes
                // it.
                int roomCount = PlanPanel.Instance.GetRoomList().Count;
                if (roomCount != 0)
                {
                    if (PlanPanel.Instance.PlanType != "room")
                    {
                        PlanPanel.Instance.PlanType = "room";
                        PlanPanel.Instance.enabled = false;
                    }
                    PlanPanel.Instance.enabled = !PlanPanel.Instance.enabled;
                }
            }

            return x + buttonRoom.normal.background.width;
        }

        /// <summary>
        /// 层按钮
        /// </summary>
        private int FloorButton(int x)
        {
            // Same toggle pattern for the floor list. A click acts only when Building.current
            // exists and has at least one floor.
            if (PlanPanel.Instance.enabled && PlanPanel.Instance.PlanType == "floor")
            {
                buttonFloor.normal.background = images[2];
                buttonFloor.hover.background = images[2];
            }
            else
            {
                buttonFloor.normal.background = images[0];
                buttonFloor.hover.background = images[1];
            }

            // 楼层按钮
            if (GUI.Button(new Rect(x,
                                0,
                                buttonFloor.normal.background.width,
                                buttonFloor.normal.background.height),
                                string.Empty,
                                buttonFloor) && Building.current && Building.current.planList.Count != 0)
            {
                // For example, when PlanPanel is open on "building", a click here sets the type to
                // "floor" and closes the panel, and the next line opens it, so the panel stays
                // open with the floor list.
                if (PlanPanel.Instance.PlanType != "floor")
                {
                    PlanPanel.Instance.PlanType = "floor";
                    PlanPanel.Instance.enabled = false;
                }
                PlanPanel.Instance.enabled = !PlanPanel.Instance.enabled;
            }

            return x + buttonFloor.normal.background.width;
        }

        /// <summary>
        /// 建筑按钮
        /// </summary>
        private int BuildingButton(int x)
        {
            // Same toggle pattern for the building list. A click acts only when the world holds at
            // least one building.
            if (PlanPanel.Instance.enabled && PlanPanel.Instance.PlanType == "building")
            {
                buttonBuilding.normal.background = images[5];
                buttonBuilding.hover.background = images[5];
            }
            else
            {
                buttonBuilding.normal.background = images[3];
                buttonBuilding.hover.background = images[4];
            }

            // 建筑按钮
            if (GUI.Button(new Rect(x,
                                0,
                                buttonBuilding.normal.background.width,
                                buttonBuilding.normal.background.height),
                                string.Empty,
                                buttonBuilding) && World.current.buildingList.Count != 0)
            {
                if (PlanPanel.Instance.PlanType != "building")
                {
                    PlanPanel.Instance.PlanType = "building";
                    PlanPanel.Instance.enabled = false;
                }
                PlanPanel.Instance.enabled = !PlanPanel.Instance.enabled;
            }

            return x + buttonBuilding.normal.background.width;
        }

        /// <summary>
        /// 隐藏墙立面按钮
        /// </summary>
        private int FacadeButton(int x)
        {
            // The active image shows while facade editing is on.
            if (EditFacade)
            {
                buttonFacade.normal.background = images[29];
                buttonFacade.hover.background = images[29];
            }
            else
            {
                buttonFacade.normal.background = images[27];
                buttonFacade.hover.background = images[28];
            }

            if (GUI.Button(new Rect(x,
                                0,
                                buttonFacade.normal.background.width,
                                buttonFacade.normal.background.height),
                                new GUIContent(string.Empty, Language.get(EditFacade ? Language.get("关闭编辑外立面") : Language.get("开始编辑外立面"))),
                                buttonFacade))
            {
                // Toggling EditFacade immediately tells Building.current to show or hide its
                // facade.
                EditFacade = !EditFacade;
                if (EditFacade)
                {
                    Building.current.ShowFacade();
                }
                else
                {
                    Building.current.HideFacade();
                }
            }

            x += buttonFacade.normal.background.width;
            // The structure toggle appears only once the current building reports its facade as
            // shown. Otherwise the method returns after the facade button alone, so the strip is
            // one button narrower.
            if (Building.current == null || Building.current.FacadeShow == false)
                return x;

            if (ShowStruct)
            {
                buttonStruct.normal.background = images[32];
                buttonStruct.hover.background = images[32];
            }
            else
            {
                buttonStruct.normal.background = images[30];
                buttonStruct.hover.background = images[31];
            }

            if (GUI.Button(new Rect(x,
                                0,
                                buttonStruct.normal.background.width,
                                buttonStruct.normal.background.height),
                                new GUIContent(string.Empty, Language.get(ShowStruct ? Language.get("建筑结构显示") : Language.get("建筑结构隐藏"))),
                                buttonStruct))
            {
                ShowStruct = !ShowStruct;
                // ShowStruct is kept on the panel and pushed into the current building on each
                // click.
                Building.current.StructShow = ShowStruct;
            }

            return x + buttonStruct.normal.background.width;
        }

        /// <summary>
        /// 复制按钮
        /// </summary>
        private int CopyButton(int x)
        {
            if (GUI.Button(new Rect(x,
                                0,
                                buttonCopy.normal.background.width,
                                buttonCopy.normal.background.height),
                                new GUIContent(string.Empty, Language.get("复制当前楼层")),
                                buttonCopy))
            {
                // While a command group is still open, the click is ignored and the method only
                // returns the advance, so the copy never nests inside another group.
                if (!CommandManager.Instance.IsCommitted())
                {
                    return x + buttonCopy.normal.background.width;
                }

                // An empty floor is not copied; a prompt is shown for one second instead.
                if (FloorPlan.current.IsEmpty())
                {
                    PromptPanel.Instance.ShowInfo(Language.get("本层无对象可以复制"), 1f);
                }
                else
                {
                    // The copy happens only when more than 0.5 s have passed since the last copy
                    // or new floor. The timer resets to 0 afterwards, so a quick double click
                    // makes one floor.
                    if (delayClonePlan > delayClonePlanMax)
                    {
                        CommandManager.Instance.Begin("Clone FloorPlan");
                        // The copy goes on top of the building: the highest floor offset plus the
                        // top floor's height. An offset of 6 with a top floor 3 high places it at
                        // 9.
                        float oldHeight = Building.current.GetHeightestOffset() + Building.current.GetTopPlan().Height;
                        // Cloning and the switch to the clone are committed as one "Clone
                        // FloorPlan" group, so editing moves to the new floor as part of the same
                        // command.
                        CommandManager.Instance.Execute(new CmdChangeObjectLevel(
                            BaseApp.Instance.CloneFloorPlanByCmd(Building.current, oldHeight, FloorPlan.current)));
                        CommandManager.Instance.Commit();
                        delayClonePlan = 0;
                    }
                }
            }

            return x + buttonCopy.normal.background.width;
        }

        /// <summary>
        /// 新增按钮
        /// </summary>
        private int NewButton(int x)
        {
            if (GUI.Button(new Rect(x,
                                0,
                                buttonNew.normal.background.width,
                                buttonNew.normal.background.height),
                                new GUIContent(string.Empty, Language.get("新楼层")),
                                buttonNew))
            {
                // Same guard as CopyButton: while a command group is open, the click only returns
                // the advance.
                if (!CommandManager.Instance.IsCommitted())
                {
                    return x + buttonNew.normal.background.width;
                }

                if (delayClonePlan > delayClonePlanMax)
                {
                    // A building with no floors starts the new floor at height 0. Otherwise it
                    // stacks on top, the same way as a copy.
                    float oldHeight = 0;
                    if (Building.current.planList.Count > 0)
                    {
                        oldHeight = Building.current.GetHeightestOffset() + Building.current.GetTopPlan().Height;
                    }

                    CommandManager.Instance.Begin("New FloorPlan");
                    // The floor is created, and editing moves to it, only when there is a current
                    // floor whose IsInner flag is set. Begin, Commit and the timer reset run
                    // either way.
                    if (FloorPlan.current && FloorPlan.current.IsInner)
                    {
                        CommandManager.Instance.Execute(new CmdChangeObjectLevel(
                            BaseApp.Instance.CreateFloorPlanByCmd(Language.get("新楼层"), oldHeight, Building.current)));
                    }
                    CommandManager.Instance.Commit();
                    delayClonePlan = 0;
                }
            }

            return x + buttonNew.normal.background.width;
        }

        /// <summary>
        /// 暖管按钮
        /// </summary>
        private int HungButton(int x)
        {
            if (FloorPlan.current == null)
            {
                return 0;
            }

            // Chooses the hung textures from FloorPlan.current.tempShowHung: index 41 while it is
            // on, 39 and 40 otherwise. x then advances by the button's width.
            if (FloorPlan.current.tempShowHung)
            {
                buttonHung.normal.background = images[41];
                buttonHung.hover.background = images[41];
            }
            else
            {
                buttonHung.normal.background = images[39];
                buttonHung.hover.background = images[40];
            }
            return x + buttonHung.normal.background.width;
        }

        /// <summary>
        /// 设置按钮
        /// </summary>
        private int SettingButton(int x)
        {
            if (GUI.Button(new Rect(x,
                                0,
                                buttonSetting.normal.background.width,
                                buttonSetting.normal.background.height),
                                new GUIContent(string.Empty, Language.get("属性设置")),
                                buttonSetting))
            {
                // Hands the floor currently being edited to PlanSettingPanel.
                PlanSettingPanel.Instance.SetFloorPlan(FloorPlan.current as FloorPlan);
            }

            return x + buttonSetting.normal.background.width;
        }

        /// <summary>
        /// 天花板按钮
        /// </summary>
        private int RoofButton(int x)
        {
            if (FloorPlan.current == null)
            {
                return 0;
            }

            // The active ceiling image (20) shows while the floor's tempShowRoof flag is on, and
            // the tooltip text follows the same flag.
            if (FloorPlan.current.tempShowRoof)
            {
                buttonRoof.normal.background = images[20];
                buttonRoof.hover.background = images[20];
            }
            else
            {
                buttonRoof.normal.background = images[18];
                buttonRoof.hover.background = images[19];
            }

            // 天花板按钮
            if (GUI.Button(new Rect(x,
                                0,
                                buttonRoof.normal.background.width,
                                buttonRoof.normal.background.height),
                                new GUIContent(string.Empty, Language.get(FloorPlan.current.tempShowRoof ? "隐藏天花板" : "显示天花板")),
                                buttonRoof))
            {
                // After flipping the flag, the floor refreshes the items of all its rooms and the
                // editor switches to "SelectState".
                FloorPlan.current.tempShowRoof = !FloorPlan.current.tempShowRoof;
                FloorPlan.current.ShowAllRoomsItems();
                
                StateManager.Instance.ChangeState("SelectState");
            }

            return x + buttonRoof.normal.background.width;
        }

        /// <summary>
        /// 删除按钮
        /// </summary>
        private int DeleteButton(int x)
        {
            if (GUI.Button(new Rect(x,
                                0,
                                buttonDelete.normal.background.width,
                                buttonDelete.normal.background.height),
                                new GUIContent(string.Empty, Language.get("删除当前楼层")),
                                buttonDelete))
            {
                // Same guard as the other command buttons: nothing is deleted while a command
                // group is open.
                if (!CommandManager.Instance.IsCommitted())
                {
                    return x + buttonDelete.normal.background.width;
                }

                // 上级对象是建筑
                if (FloorPlan.current.ParentObject.CompareTag(typeof(Building).Name))
                {
                    // The delete acts only when the current floor's parent object carries the tag
                    // named after the Building type.
                    Building parentObj_ = FloorPlan.current.ParentObject as Building;

                    int floorCnt = parentObj_.planList.Count;
                    FloorPlan topPlan_ = parentObj_.GetTopPlan() as FloorPlan;

                    // 删除的是顶部的楼层，且不止有一楼
                    if (FloorPlan.current.ID == topPlan_.ID && floorCnt > 1)
                    {
                        // 定位上级楼层
                        FloorPlan prevPlan_ = parentObj_.FindPrevPlan(FloorPlan.current) as FloorPlan;
                        // 记录当前楼层
                        FloorPlan deletePlan_ = FloorPlan.current as FloorPlan;

                        // The level change comes before CmdDestroyObject inside one group, so
                        // editing has already left the floor by the time it is destroyed, and the
                        // two steps are committed as one command.
                        CommandManager.Instance.Begin("Destroy Plan");
                        CommandManager.Instance.Execute(new CmdChangeObjectLevel(prevPlan_));
                        CommandManager.Instance.Execute(new CmdDestroyObject(deletePlan_));
                        CommandManager.Instance.Commit();
                    }
                    else
                    {
                        // BaseApp clears the floor through its own command.
                        BaseApp.Instance.ClearFloorPlanByCmd(FloorPlan.current);
                    }
                }
            }

            return x + buttonDelete.normal.background.width;
        }

        /// <summary>
        /// 定位框
        /// </summary>
        private void locationBox(int x)
        {
            // 绘制背景
            GUI.Box(new Rect(x - buttonDeprecatedBack.normal.background.width,
                separatorStyle.normal.background.height - 6 - locationStyle.normal.background.height,
                locationStyle.normal.background.width,
                locationStyle.normal.background.height),
                string.Empty,
                locationStyle);
        }

        /// <summary>
        /// 分割框
        /// </summary>
        private void SeparatorBox(int x)
        {
            // 绘制背景
            GUI.Box(new Rect(x - separatorStyle.normal.background.width,
                0,
                separatorStyle.normal.background.width,
                separatorStyle.normal.background.height),
                string.Empty,
                separatorStyle);
        }

        /// <summary>
        /// 楼层看点按钮
        /// </summary>
        private int PlanEyeButton(int x)
        {
            if (GUI.Button(new Rect(x,
                                0,
                                buttonFloorEye.normal.background.width,
                                buttonFloorEye.normal.background.height),
                                new GUIContent(string.Empty, Language.get("保存楼层看点")),
                                buttonFloorEye))
            {
                // 保存视角信息，下次进入楼层时按照该视角显示
                // 坐标转换到楼层的局部坐标中
                Vector3 camPos = OrbitCamera.Instance.cam.transform.position;
                Vector3 camLookAt = OrbitCamera.Instance.target.transform.position;

                // The camera position and its look target are stored in the floor's local space.
                // Index 0 of CamInfo is the camera and index 1 is the target, so the saved view
                // moves with the floor's transform.
                Vector3 camPosTrans = FloorPlan.current.transform.InverseTransformPoint(camPos);
                Vector3 camLookAtTrans = FloorPlan.current.transform.InverseTransformPoint(camLookAt);

                FloorPlan.current.CamInfo = new Vector3[2] { camPosTrans, camLookAtTrans };
            }
            return x + buttonFloorEye.normal.background.width;
        }

        /// <summary>
        /// 建筑看点按钮
        /// </summary>
        private int BuildEyeButton(int x)
        {
            if (GUI.Button(new Rect(x,
                                0,
                                buttonBuildEye.normal.background.width,
                                buttonBuildEye.normal.background.height),
                                new GUIContent(string.Empty, Language.get("保存建筑看点")),
                                buttonBuildEye))
            {
                // 保存视角信息，下次进入建筑时按照该视角显示
                // 坐标转换到建筑的局部坐标中
                Vector3 camPos = OrbitCamera.Instance.cam.transform.position;
                Vector3 camLookAt = OrbitCamera.Instance.target.transform.position;

                // Same as PlanEyeButton, but relative to Building.current's transform.
                Vector3 camPosTrans = Building.current.transform.InverseTransformPoint(camPos);
                Vector3 camLookAtTrans = Building.current.transform.InverseTransformPoint(camLookAt);

                Building.current.CamInfo = new Vector3[2] { camPosTrans, camLookAtTrans };
            }
            return x + buttonBuildEye.normal.background.width;
        }
    }
}
