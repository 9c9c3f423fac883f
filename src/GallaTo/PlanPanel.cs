/*
 * Draws a dropdown-style list of buildings, of the current building's floors, or of the current
 * floor's buildable rooms, chosen by the PlanType string, and positions it under LevelPanel. Each
 * draw counts the entries, sizes the panel to fit up to 312 px, paints a six-piece frame, and
 * lists the entries in a scroll view with the current one highlighted. Clicking a building or
 * floor runs a CmdChangeObjectLevel through CommandManager. Clicking a room moves OrbitCamera to
 * the room's saved view or frames its floor bounds. Entry names are passed to TooltipPanel as
 * tooltips.
 */
using UnityEngine;
using System.Collections.Generic;
using Dranonor;

namespace GallaTo
{
	public class PlanPanel : GUIPanel
	{
        public static PlanPanel Instance { get; private set; }

        /// <summary>
        /// The six backgrounds form the frame: left, centre and right columns above a bottom strip
        /// made of bottom-left, bottom and bottom-right pieces.
        /// </summary>
        private GUIStyle cBackgroundStyle = new GUIStyle();
        private GUIStyle lBackgroundStyle = new GUIStyle();
        private GUIStyle rBackgroundStyle = new GUIStyle();
        private GUIStyle lbBackgroundStyle = new GUIStyle();
        private GUIStyle cbBackgroundStyle = new GUIStyle();
        private GUIStyle rbBackgroundStyle = new GUIStyle();
        /// <summary>
        /// It shows the first image on hover. Its normal background is switched per row, to the
        /// second image for the current entry and to none for the rest.
        /// </summary>
        private GUIStyle textButtonStyle = new GUIStyle();
        private GUIStyle inputTextStyle = new GUIStyle();
        private GUIStyle labelStyle = new GUIStyle();
        private GUISkin curSkin, guiSkin;
        private Texture2D[] images;
        private Vector2 scrollViewVector = Vector2.zero;
        private int textHeight = 26;
        /// <summary>
        /// These hold the scroll content size, but inside the row loop practicalPanelHeight is
        /// reused as the row height.
        /// </summary>
        private int practicalPanelWidth;
        private int practicalPanelHeight;
        /// <summary>
        /// Expected values are "building", "floor" and "room". Any other value gives an empty list.
        /// </summary>
        private string planType = "floor";
        private List<Room> curRoomList = new List<Room>();

        public string PlanType
        {
            get { return planType; }
            set { planType = value; }
        }

        void Awake()
        {
            panelWidth = 120;
            panelHeight = 312;
            images = new Texture2D[2];
            images[0] = Resources.Load("GUI/PlanPanel/img_bg_select") as Texture2D;
            images[1] = Resources.Load("GUI/PlanPanel/img_bg_selected") as Texture2D;
            textButtonStyle.hover.background = images[0];
            lBackgroundStyle.normal.background = Resources.Load("GUI/PlanPanel/img_bg_left") as Texture2D;
            cBackgroundStyle.normal.background = Resources.Load("GUI/PlanPanel/img_bg") as Texture2D;
            rBackgroundStyle.normal.background = Resources.Load("GUI/PlanPanel/img_bg_right") as Texture2D;
            lbBackgroundStyle.normal.background = Resources.Load("GUI/PlanPanel/img_bg_bottomLeft") as Texture2D;
            cbBackgroundStyle.normal.background = Resources.Load("GUI/PlanPanel/img_bg_bottom") as Texture2D;
            rbBackgroundStyle.normal.background = Resources.Load("GUI/PlanPanel/img_bg_bottomRight") as Texture2D;
            inputTextStyle.alignment = TextAnchor.MiddleLeft;
            inputTextStyle.imagePosition = ImagePosition.TextOnly;
            inputTextStyle.normal.textColor = Color.black;
            inputTextStyle.clipping = TextClipping.Clip;

            guiSkin = UnityEngine.Resources.Load<GUISkin>("GUI/CatalogTable/GUISkin");

            PlanPanel.Instance = this;
        }

        public override void CalculateRect()
        {
            float x1 = 0;
            // Each list type has its own x offset, 75, 150 or 225. When the needed current object
            // is missing, the panel follows LevelPanel's effectPosX instead.
            if (planType == "building")
            {
                x1 = 75;
            }
            else if (planType == "floor" && Building.current != null)
            {
                x1 = 150;
            }
            else if (planType == "room" && FloorPlan.current != null)
            {
                x1 = 225;
            }
            else
            {
                x1 = LevelPanel.Instance ? LevelPanel.Instance.effectPosX : 0;
            }

            // The panel top sits at LevelPanel's bottom edge, or at half its own height when
            // LevelPanel is absent, and is then shifted 10 px left and 6 px up.
            float x2 = LevelPanel.Instance ? LevelPanel.Instance.PanelRect.y + LevelPanel.Instance.PanelHeight : panelHeight / 2;
            rcPanel = new Rect(x1 - 10, x2 - 6, panelWidth, panelHeight);
        }

        public override void OnDraw()
        {
            int mNum = 0;
            List<Dranonor.Building> buildList = null;//ArrayList的buildingslist不要调用

            if (planType == "building")
            {
                mNum = World.current.buildingList.Count;
                buildList = World.current.buildingList;
                // List.Sort reorders World.current.buildingList itself, so index i in the click
                // handler below picks the same building as the row shown.
                buildList.Sort((a, b) => { return a.name.CompareTo(b.name); });
            }
            else if (planType == "floor" && Building.current != null)
            {
                mNum = Building.current.planList.Count;
            }
            else if (planType == "room" && FloorPlan.current != null)
            {
                curRoomList = GetRoomList();
                mNum = curRoomList.Count;
            }

            // Each row is 26 px plus 10 px of padding. Three floors give 88 px, and anything past
            // 11 rows (296 px) hits the 312 px cap and scrolls.
            panelHeight = mNum * textHeight + 10;
            if (panelHeight > 312)
                panelHeight = 312;
            // Called here so the rect uses the height just computed.
            CalculateRect();

            // All upper pieces share the height panelHeight minus the bottom-right image's height,
            // and the bottom strip starts at that y.
            GUI.Box(new Rect(0, 0, lBackgroundStyle.normal.background.width, panelHeight - rbBackgroundStyle.normal.background.height),
                string.Empty, lBackgroundStyle);
            GUI.Box(new Rect(lBackgroundStyle.normal.background.width, 0,
                panelWidth - lBackgroundStyle.normal.background.width - rBackgroundStyle.normal.background.width,
                panelHeight - rbBackgroundStyle.normal.background.height), string.Empty, cBackgroundStyle);
            GUI.Box(new Rect(panelWidth - rBackgroundStyle.normal.background.width, 0,
                rBackgroundStyle.normal.background.width, panelHeight - rbBackgroundStyle.normal.background.height),
                string.Empty, rBackgroundStyle);
            GUI.Box(new Rect(0, panelHeight - rbBackgroundStyle.normal.background.height,
                lbBackgroundStyle.normal.background.width, lbBackgroundStyle.normal.background.height),
                string.Empty, lbBackgroundStyle);
            GUI.Box(new Rect(lbBackgroundStyle.normal.background.width, panelHeight - rbBackgroundStyle.normal.background.height,
                panelWidth - lbBackgroundStyle.normal.background.width - rbBackgroundStyle.normal.background.width,
                cbBackgroundStyle.normal.background.height), string.Empty, cbBackgroundStyle);
            GUI.Box(new Rect(panelWidth - rbBackgroundStyle.normal.background.width,
                panelHeight - rbBackgroundStyle.normal.background.height,
                rbBackgroundStyle.normal.background.width, rbBackgroundStyle.normal.background.height),
                string.Empty, rbBackgroundStyle);

            GUI.skin = guiSkin;
            practicalPanelHeight = mNum * textHeight - 2;
            float x = 5.2f;

            // The view is 9 px narrower and 12 px shorter than the panel. The content width was
            // set by the previous draw's row loop as panelWidth - 20.
            scrollViewVector = GUI.BeginScrollView(new Rect(x, 0, panelWidth - 9,
                panelHeight - 12), scrollViewVector, new Rect(0, 0, practicalPanelWidth, practicalPanelHeight),
                false, false);

            int y = 0;
            for (int i = 0; i < mNum; i++)
            {
                string name = null;
                string textName = null;
                if (planType == "building")
                {
                    name = buildList[i].name;
                    // Rows are labelled with a letter and a 1-based index, such as "B1  name".
                    textName = "B" + (i + 1) + "  " + name;
                    if (Building.current != null && Building.current.ID.Equals(buildList[i].ID))
                    {
                        textButtonStyle.normal.background = images[1];
                    }
                    else
                        textButtonStyle.normal.background = null;
                }
                else if (planType == "floor")
                {
                    name = Building.current.planList[i].name;
                    textName = "F" + (i + 1) + "  " + name;
                    if (FloorPlan.current != null && FloorPlan.current.ID.Equals(Building.current.planList[i].ID))
                    {
                        textButtonStyle.normal.background = images[1];
                    }
                    else
                        textButtonStyle.normal.background = null;
                }
                else if (planType == "room")
                {
                    name = curRoomList[i].name;
                    textName = "R" + (i + 1) + "  " + name;
                    if (Room.current != null && Room.current.ID.Equals(curRoomList[i].ID))
                    {
                        textButtonStyle.normal.background = images[1];
                    }
                    else
                        textButtonStyle.normal.background = null;
                }

                if (textName != null)
                {
                    practicalPanelHeight = textHeight;
                    practicalPanelWidth = panelWidth - 20;

                    // The button is 70% of the row height and centred in it. With a 26 px row it
                    // is 18.2 px high, starting 3.9 px down. It has no text, because the label is
                    // drawn over it.
                    if (GUI.Button(new Rect(x, y + practicalPanelHeight / 2 - practicalPanelHeight * 0.7f / 2, practicalPanelWidth,
                            practicalPanelHeight * 0.7f), string.Empty, textButtonStyle))
                    {
                        if (planType == "building")
                        {
                            CommandManager.Instance.Execute(new CmdChangeObjectLevel(World.current.buildingList[i]));
                        }
                        else if (planType == "floor")
                        {
                            // Before changing to another floor, the 3D toggle is turned on and
                            // Switch3DPanel is reset.
                            var plan = Building.current.planList[i];
                            Switch3DPanel.Instance.Toggle3D = true;
                            if (Switch3DPanel.Instance)
                            {
                                Switch3DPanel.Instance.Reset();
                            }

                            CommandManager.Instance.Execute(new CmdChangeObjectLevel(plan));
                        }
                        else if (planType == "room")
                        {
                            // CamInfo[0] is the camera position and CamInfo[1] the look target,
                            // both in the room's local space.
                            if (curRoomList[i].CamInfo != null)
                            {
                                Room room = curRoomList[i];
                                Vector3 pos = room.transform.TransformPoint(room.CamInfo[0]);
                                Vector3 target = room.transform.TransformPoint(room.CamInfo[1]);
                                OrbitCamera.Instance.FlyTo(pos, target);
                            }
                            else
                            {
                                // Without a saved view, the camera is placed from the floor's
                                // bounds, at a distance scaled by the bounds' half-diagonal.
                                Bounds bounds = ObjectUtil.CalculateBounds(curRoomList[i].GetFloor().gameObject);
                                Vector3 direction = new Vector3(-1, 1.5f, -1.5f);
                                Vector3 target = bounds.center;
                                float size = bounds.extents.magnitude;
                                // Zero extents would put the camera on the target, so 10 is used
                                // instead.
                                if (size == 0)
                                    size = 10;
                                // An orthographic camera is moved straight above the centre at 1.5
                                // × size. With extents (3, 0, 4), size is 5: the camera goes 7.5
                                // up here, or to the centre plus (-5, 7.5, -7.5) in perspective.
                                if (OrbitCamera.Instance.cam.orthographic)
                                {
                                    Vector3 pos = new Vector3(target.x, target.y + size * direction.y, target.z);
                                    OrbitCamera.Instance.cam.transform.position = pos;
                                }
                                else
                                {
                                    Vector3 pos = new Vector3(target.x + size * direction.x, target.y + size * direction.y,
                                            target.z + size * direction.z);
                                    OrbitCamera.Instance.FlyTo(pos, target);
                                }
                            }
                        }
                    }
                    // The tooltip is the bare name without the prefix. GUI.tooltip picks it up
                    // when the mouse is over the label.
                    GUI.Label(new Rect(x + 6, y, practicalPanelWidth - 6, textHeight), new GUIContent(textName, name), inputTextStyle);
                    y += textHeight;
                }
            }

            GUI.EndScrollView();
            // The tooltip is passed on after the scroll view closes, so it is cleared when no
            // label is hovered.
            TooltipPanel.Instance.ToolTip = GUI.tooltip.ToString();
        }

        /// <summary>
        /// Returns only the current floor plan's rooms marked ShouldBuild, in their stored order.
        /// The list is empty when there is no current floor plan.
        /// </summary>
        public List<Room> GetRoomList()
        {
            List<Room> list = new List<Room>();
            if (FloorPlan.current)
            {
                for (int i = 0; i < FloorPlan.current.roomList.Count; i++)
                {
                    Room room = FloorPlan.current.roomList[i];
                    if (room.ShouldBuild)
                    {
                        list.Add(room);
                    }
                }
            }
            return list;
        }
	}
}
