/*
 * Draws an on-screen gizmo of three draggable icons (lift, move and rotate) around the screen
 * projection of the selection's center, and turns mouse drags into changes to the selected
 * objects. Selector's selection-complete event runs DefualtCheck, which uses the registered ID and
 * class-name list to decide whether to show the gizmo and which single target, if any, to bind,
 * then recenters it. Each DrawGUI call lays out the icons, starts a drag when one is pressed,
 * converts mouse motion into world deltas through a pick plane, and passes them to ProcessUp,
 * ProcessMove or ProecessRot, which dispatch on the target's class. Releasing the left button ends
 * the drag, marks the selection dirty, shows the popup menu again and fires OnComplete.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Dranonor {
    public class UIHandle : GUIPanel {
        /// <summary>
        /// Assigned in Awake, so it is null until this component has woken.
        /// </summary>
        public static UIHandle Instance { get; private set; }

        /// <summary>
        /// Written by DrawGUI on every call and read by IsPointOver, so hit testing reflects the
        /// most recent drawn frame.
        /// </summary>
        private bool Visible {
            get {
                return visible;
            }
            set {
                visible = value;
            }
        }

        /// <summary>
        /// Invoked with Selector's selected list each time a lift, move or rotate drag ends.
        /// </summary>
        public Action<List<BaseObject>> OnComplete;

        private GUIStyle centerStyle = new GUIStyle();
        private GUIStyle upStyle = new GUIStyle();
        private GUIStyle rotStyle = new GUIStyle();
        private GUIStyle moveStyle = new GUIStyle();
        /// <summary>
        /// Which drag is in progress; all three are cleared on left-button release or by Reset.
        /// </summary>
        private bool doingUp;
        private bool doingRot;
        private bool doingMove;

        /// <summary>
        /// Which handles are drawn; starting a drag hides the other two until the drag ends.
        /// </summary>
        private bool showUp = true;
        private bool showRot = true;
        private bool showMove = true;

        /// <summary>
        /// For lift and move this holds the screen position targetPos, but for rotation it holds
        /// the world-space selection center.
        /// </summary>
        private Vector3 startPos;
        /// <summary>
        /// For lift and move it is re-read every frame as the previous mouse point; for rotation it
        /// stays at the point where the drag began.
        /// </summary>
        private Vector2 startMouse;
        private Vector2 prevMouse;
        /// <summary>
        /// Panel-space gizmo center, captured when rotation starts or while the rotate tooltip is
        /// active.
        /// </summary>
        private Vector2 rotCenter;
        private Rect moveRect;
        private Rect upRect;
        private Rect rotRect;
        private Rect centerRect;
        private bool heighLight;
        /// <summary>
        /// Size of every handle icon, taken from the Center texture.
        /// </summary>
        private int iconW, iconH;
        private float heightValue;
        /// <summary>
        /// Pixel distance from the gizmo center to the rotate and lift icons.
        /// </summary>
        private float rotRadius = 50;
        /// <summary>
        /// Angle from straight down at which the rotate and lift icons sit in 3D mode; 2D mode uses
        /// 22 degrees instead.
        /// </summary>
        private float layoutAngle = 55f;
        /// <summary>
        /// Total rotation applied during the current drag, shown in the label.
        /// </summary>
        private float rotAngle;
        /// <summary>
        /// Mouse rotation collected but not yet applied; shift snapping applies it only in
        /// 30-degree steps.
        /// </summary>
        private float deltaAngle;

        private Vector3 moveOffset = Vector3.zero;
        private Vector3 rotAnchor = Vector3.up;
        private Vector3 rotAxis = Vector3.up;
        /// <summary>
        /// Plane that mouse positions are projected onto; it is rebuilt at the start of each lift
        /// or move drag.
        /// </summary>
        private Plane pickPlane;
        private Vector3 pickStart;
        private Vector3 targetPos;
        /// <summary>
        /// World-space selection center set by UpdatePos; targetPos holds its screen projection.
        /// </summary>
        private Vector3 centerPos;

        private GUIStyle infoStyle;
        private BaseObject target;
        private bool visible;
        /// <summary>
        /// Snapshot of a Text3D target's parameters, taken by ProcessStart.
        /// </summary>
        private Dictionary<string, object> text3DParamMap;
        /// <summary>
        /// IDs or class names that permit the gizmo; DefualtCheck tests objects against this list.
        /// </summary>
        private List<string> showTypeList = new List<string>();

        /// <summary>
        /// Loads the handle textures, sizes the icons, starts hidden and subscribes to selection
        /// completion, so Selector.Instance must already exist at this point.
        /// </summary>
        private void Awake() {
            Instance = this;

            Texture2D cecent = Resources.Load<Texture2D>("GUI/SimpleHandle/Center");
            centerStyle.normal.background = cecent;
            upStyle.normal.background = Resources.Load<Texture2D>("GUI/SimpleHandle/up");
            upStyle.hover.background = Resources.Load<Texture2D>("GUI/SimpleHandle/upHover");
            upStyle.active.background = Resources.Load<Texture2D>("GUI/SimpleHandle/upActive");
            rotStyle.normal.background = Resources.Load<Texture2D>("GUI/SimpleHandle/rot");
            rotStyle.hover.background = Resources.Load<Texture2D>("GUI/SimpleHandle/rotHover");
            rotStyle.active.background = Resources.Load<Texture2D>("GUI/SimpleHandle/rotActive");
            moveStyle.normal.background = Resources.Load<Texture2D>("GUI/SimpleHandle/move");
            moveStyle.hover.background = Resources.Load<Texture2D>("GUI/SimpleHandle/moveHover");
            moveStyle.active.background = Resources.Load<Texture2D>("GUI/SimpleHandle/moveActive");

            iconW = cecent.width;
            iconH = cecent.height;

            infoStyle = new GUIStyle();

            Hide();
            Selector.Instance.OnSelectedComplete += GetTargetCalback;
        }

        /// <summary>
        /// Enabling only takes effect when a single target is bound, so a multi-selection, where
        /// target is null, stays disabled; disabling always applies.
        /// </summary>
        public void Enabled(bool en) {
            if(en) {
                if(target != null) {
                    enabled = true;
                }
            } else {
                enabled = false;
            }
        }

        /// <summary>
        /// Clearing target as well as disabling means a later Enabled(true) will not bring the
        /// gizmo back.
        /// </summary>
        public void Hide() {
            target = null;
            this.enabled = false;
        }

        /// <summary>
        /// A null obj leaves target null, which the Process methods treat as acting on the whole
        /// selected list.
        /// </summary>
        public void Show(bool show, GameObject obj) {
            target = null;
            this.enabled = show;
            if(show && obj != null) {
                target = obj.GetComponent<BaseObject>();
            }
        }

        public void SetCenterPos(Vector3 pos) {
            centerPos = pos;
        }

        /// <summary>
        /// Clears drag state without marking the selection dirty or firing OnComplete.
        /// </summary>
        public void Reset() {
            showUp = true;
            showRot = true;
            showMove = true;
            doingUp = false;
            doingMove = false;
            doingRot = false;
        }

        /// <summary>
        /// Reports a hit only while the left button is held over the rotate, move or lift icon,
        /// after converting the point into panel coordinates.
        /// </summary>
        public override bool IsPointOver(Vector2 point) {
            if(fadeValue <= 0 || !enabled || !Visible) {
                return false;
            }
            if(!Input.GetMouseButton(0)) {
                return false;
            }
            bool toggle3d = Switch3DPanel.Instance.Toggle3D;
            Vector2 panelPoint = GuiToPanelPoint(point);

            bool over = rotRect.Contains(panelPoint);
            over |= moveRect.Contains(panelPoint);
            over |= upRect.Contains(panelPoint);
            return over;
        }

        /// <summary>
        /// The panel spans the full screen height and leaves out a strip the width of the catalog
        /// panel on the right.
        /// </summary>
        public override void CalculateRect() {
            var titleHeight = 0;
            var width = Screen.width - BaseApp.Instance.GetCatalogPanelWidth();
            var height = Screen.height - titleHeight;
            rcPanel = new Rect(0, titleHeight, width, height);
        }

        /// <summary>
        /// Runs once per GUI pass: it lays out or drags the icons, handles presses, applies this
        /// frame's deltas, and ends the drag on button release.
        /// </summary>
        public override void DrawGUI() {
            // A position-point target keeps the gizmo visible even when the selection is empty or
            // the user is rectangle-selecting or orbiting the camera.
            bool select = ((target != null) && (target.ClsID == Define.CLS_POSTPOINT));
            if (!select) {
                if (Selector.Instance.SelectedList.Count == 0 || Selector.Instance.drawRectangle || OrbitCamera.Instance.isControlling) {
                    Visible = false;
                    return;
                }
            }
            Visible = true;
            // Screen coordinates have their origin at the bottom left, and z below zero means the
            // point is behind the camera, so x is pushed far off-screen to hide the icons.
            Vector3 curPos = Camera.main.WorldToScreenPoint(centerPos);
            if(curPos.z < 0) {
                curPos.x = 100000;
            }
            if(!Mathf.Approximately(curPos.x, targetPos.x) || !Mathf.Approximately(curPos.y, targetPos.y)) {
                targetPos = curPos;
            }
            bool toggle3d = Switch3DPanel.Instance.Toggle3D;
            // Example: in 3D the icons sit 55 degrees from straight down; in 2D they sit 22
            // degrees from it.
            float offsetAngle = toggle3d ? layoutAngle : 22f;
            float stepAngle = 0;
            if (doingUp) {
                // The y value is flipped because Input.mousePosition counts from the bottom while
                // GUI coordinates count from the top.
                Vector2 p = GuiToPanelPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
                upRect.y += p.y - startMouse.y;
                startMouse = p;
            } else if (doingMove) {
                Vector2 p = GuiToPanelPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
                moveRect.x += p.x - startMouse.x;
                moveRect.y += p.y - startMouse.y;
                startMouse = p;
            } else if (doingRot) {
                Vector2 p = GuiToPanelPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
                // Each frame's step is the unsigned angle between the previous and current vectors
                // from the center, signed by the z of their cross product. Example: v1=(1,0) and
                // v2=(0,1) give 90 degrees with cross z=1, so the step stays +90, which is
                // clockwise on the y-down screen.
                Vector2 v1 = prevMouse - rotCenter;
                Vector2 v2 = p - rotCenter;
                if(v1 != v2) {
                    stepAngle = Vector2.Angle(v1, v2);
                    Vector3 cross = Vector3.Cross(new Vector3(v1.x, v1.y, 0), new Vector3(v2.x, v2.y, 0));
                    if(cross.z < 0) {
                        stepAngle = -stepAngle;
                    }
                }
                prevMouse = p;
                this.deltaAngle += stepAngle;
                // The icon is placed by the total angle from the drag's start point to the cursor,
                // so it orbits the center and follows the mouse.
                Vector2 tp = startMouse - rotCenter;
                float startAngle = Vector2.Angle(tp, v2);
                Vector3 startCross = Vector3.Cross(tp, v2);
                if(startCross.z < 0) {
                    startAngle = -startAngle;
                }
                // Adding 90+offsetAngle matches the resting layout: with no rotation, cos and sin
                // of (90+a) give (-sin a, cos a), which is the rotate icon's rest position.
                startAngle += 90 + offsetAngle;
                startAngle *= Mathf.Deg2Rad;
                Vector2 r = rotCenter + new Vector2(rotRadius * Mathf.Cos(startAngle), rotRadius * Mathf.Sin(startAngle));
                rotRect = new Rect(r.x - iconW / 2f, r.y - iconH / 2f, iconW, iconH);
            } else {
                // Converts targetPos into panel coordinates by flipping y and removing the panel's
                // top offset.
                Vector2 center = new Vector2(targetPos.x, Screen.height - targetPos.y - PanelRect.y);
                float radius = rotRadius;
                float angle = Mathf.Deg2Rad * offsetAngle;
                // Example with a=55 and r=50: rotate sits at about (-41.0, +28.7) from the center,
                // lift mirrors it at (+41.0, +28.7), and move sits at the same height directly
                // below the center; in 2D, move takes the lift icon's spot.
                Vector2 r = new Vector2(Mathf.Sin(-angle) * radius, Mathf.Cos(-angle) * radius) + center;
                rotRect = new Rect(r.x - iconW / 2f, r.y - iconH / 2f, iconW, iconH);
                r = new Vector2(Mathf.Sin(angle) * radius, Mathf.Cos(angle) * radius) + center;
                upRect = new Rect(r.x - iconW / 2f, r.y - iconH / 2f, iconW, iconH);
                moveRect = new Rect(center.x - iconW * 0.5f, rotRect.y, iconW, iconH);
                if(!toggle3d) {
                    moveRect = upRect;
                }
            }

            // The lift handle exists only in 3D mode.
            if (toggle3d && showUp) {
                // RepeatButton returns true on every frame it is held, so the !doingUp check makes
                // the setup run once per drag.
                if (GUI.RepeatButton(upRect, new GUIContent(string.Empty, Language.get("拖动调整上下位置")), upStyle)
                    && !doingUp && Input.GetMouseButton(0)) {
                    doingUp = true;
                    showUp = true;
                    showRot = false;
                    showMove = false;
                    startMouse = GuiToPanelPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
                    startPos = targetPos;
                    heightValue = 0;
                    Vector3 center = centerPos;
                    Vector3 tp1 = center + Vector3.up;
                    Vector3 tp2 = Vector3.Cross(Vector3.up, Camera.main.transform.forward);
                    // The plane passes through the center and contains world up and the camera's
                    // horizontal side vector, so it stands vertically facing the camera and
                    // vertical mouse motion maps to height.
                    pickPlane = new Plane(center, tp1, tp2 + center);
                    // First pick point; each later frame takes the difference from the previous
                    // one.
                    pickStart = Mouse.PickupPoint(pickPlane, startPos);
                    PopMenu.Instance.Show(false);
                    ProcessStart();
                }
                if (doingUp) {
                    // The height shown is the bound target's y, or the first selected object's y
                    // when no target is bound.
                    string info = string.Format("{0}：{1,6:F1}", Language.get("离地高度"),
                        target != null ? target.transform.position.y : Selector.Instance.SelectedList[0].transform.position.y);
                    GUI.Label(new Rect(upRect.x - 30, upRect.y + upRect.height, 200, upRect.height), info, infoStyle);
                }
            }

            if (showMove) {
                if (GUI.RepeatButton(moveRect, new GUIContent(string.Empty, Language.get("拖动调整位置")), moveStyle)
                    && !doingMove && Input.GetMouseButton(0)) {
                    doingMove = true;
                    showMove = true;
                    showUp = false;
                    showRot = false;
                    startMouse = GuiToPanelPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
                    startPos = targetPos;
                    moveOffset = Vector3.zero;
                    // The ground plane y=0 keeps moves horizontal.
                    pickPlane = new Plane(Vector3.up, Vector3.zero);
                    pickStart = Mouse.PickupPoint(pickPlane, startPos);
                    PopMenu.Instance.Show(false);
                    ProcessStart();
                }
                if (doingMove) {
                    // Shows the accumulated x and z offset of the drag.
                    string info = string.Format("{0}：({1,6:F1}, {2,6:F1})", Language.get("移动"), moveOffset.x, moveOffset.z);
                    GUI.Label(new Rect(moveRect.x - 30, moveRect.y + moveRect.height, 200, moveRect.height), info, infoStyle);
                }
            }

            if (showRot) {
                if (doingRot) {
                    // Example: a rotAngle of -390 is shown as 30.
                    string info = string.Format("{0}：{1,3:F0}", Language.get("旋转角度"), Mathf.Abs(rotAngle) % 360);
                    GUI.Box(centerRect, string.Empty, centerStyle);
                    GUI.Label(new Rect(centerRect.x - 20, centerRect.y + centerRect.height, 200, centerRect.height), info, infoStyle);
                } else {
                    if (heighLight) {
                        GUI.Box(centerRect, string.Empty, centerStyle);
                    }
                }
                bool click = false;
                if (doingRot) {
                    click = GUI.RepeatButton(rotRect, new GUIContent(string.Empty, Language.get("拖动调整旋转角度")), rotStyle);
                } else {
                    click = GUI.RepeatButton(rotRect, new GUIContent(string.Empty, Language.get("拖动调整旋转角度")), rotStyle);
                }
                if (click && !doingRot && Input.GetMouseButton(0)) {
                    doingRot = true;
                    showRot = true;
                    showUp = false;
                    showMove = false;
                    startMouse = GuiToPanelPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
                    prevMouse = startMouse;
                    // The world-space selection center becomes the fixed pivot for the whole
                    // rotation.
                    startPos = Selector.Instance.CalculateSelectedCenter();
                    rotCenter = new Vector2(targetPos.x, Screen.height - targetPos.y - PanelRect.y);
                    // Center marker at half icon size, centered on rotCenter.
                    centerRect = new Rect(rotCenter.x - iconW / 4f, rotCenter.y - iconH / 4f, iconW / 2f, iconH / 2f);
                    deltaAngle = 0;
                    rotAngle = 0;
                    rotAnchor = startPos;
                    rotAxis = Vector3.up;
                    PopMenu.Instance.Show(false);
                    ProcessStart();
                }
                // GUI.tooltip holds the tooltip of the control under the mouse, which turns the
                // center marker on or off.
                if (GUI.tooltip.Equals("rot")) {
                    heighLight = true;
                    rotCenter = new Vector2(targetPos.x, Screen.height - targetPos.y - PanelRect.y);
                    centerRect = new Rect(rotCenter.x - iconW / 4f, rotCenter.y - iconH / 4f, iconW / 2f, iconH / 2f);
                } else {
                    heighLight = false;
                }
            }

            // PorecessEnd runs before the flags are cleared because it checks them.
            if(Input.GetMouseButtonUp(0)) {
                if(doingUp || doingRot || doingMove) {
                    PorecessEnd();
                    PopMenu.Instance.Show(true);
                    doingUp = false;
                    doingRot = false;
                    doingMove = false;
                    showUp = true;
                    showRot = true;
                    showMove = true;
                    if(OnComplete != null) {
                        OnComplete(Selector.Instance.SelectedList);
                    }
                }
            }
            // Height change is the difference in y between this frame's pick point and the last
            // one, so it can be applied incrementally.
            if(doingUp) {
                Vector3 ray = Mouse.PickupPoint(pickPlane, startPos);
                float delta = ray.y - pickStart.y;
                pickStart = ray;
                ProcessUp(delta);
                heightValue += delta;
            }
            if(doingMove) {
                Vector3 ray = Mouse.PickupPoint(pickPlane, startPos);
                Vector3 delta = ray - pickStart;
                pickStart = ray;
                ProcessMove(delta);
                moveOffset += delta;
            }
            if(doingRot) {
                float delta = 0;
                // With shift held, only whole 30-degree steps are applied and the remainder is
                // kept. Example: deltaAngle 75 applies 60 and keeps 15; a value of exactly 30
                // applies nothing because the test is strict.
                if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
                    while(deltaAngle > 30) {
                        delta += 30;
                        deltaAngle -= 30;
                    }
                    while(deltaAngle < -30) {
                        delta -= 30;
                        deltaAngle += 30;
                    }
                } else {
                    // Without shift, all of the collected rotation is applied at once.
                    delta = deltaAngle;
                    deltaAngle = 0;
                }
                ProecessRot(rotAnchor, rotAxis, delta);
                rotAngle += delta;
            }
            // The tooltip is handed to TooltipPanel only while the left button is up.
            if(!Input.GetMouseButton(0)) {
                TooltipPanel.Instance.ToolTip = GUI.tooltip.ToString();
            }
        }

        /// <summary>
        /// Sets canUpdate to false on every selected video probe and, for a Text3D target,
        /// snapshots its parameters.
        /// </summary>
        private void ProcessStart() {
            var objso = Selector.Instance.SelectedList;
            for (int i = 0; i< objso.Count; i++)
            {
                BaseObject obj = objso[i];
                if(obj.ClsID == Define.CLS_VIDEOPROBE) {
                    VideoProbe video = obj as VideoProbe;
                    video.canUpdate = false;
                }
            }
            if(target != null && target.ClsID == Define.CLS_TEXT3D) {
                Text3D t3d = target as Text3D;
                text3DParamMap = t3d.GetParamInfo();
            }
        }

        /// <summary>
        /// With no bound target or a placement, facade or Loft tag, every selected object is raised
        /// in world space; otherwise a single edit point is moved and its parent rebuilt, or a
        /// line, polygon, position point or Text3D is raised by its own means.
        /// </summary>
        private void ProcessUp(float deltaH) {
            // deal with multiple selected objects
            if(target == null || target.TagString == "Placement"
                || target.TagString == "PlacementGroup" || target.TagString == "Facade" 
                || target.CompareTag("Loft")) {
                for(int i = 0; i < Selector.Instance.SelectedList.Count; ++i) {
                    BaseObject obj = Selector.Instance.SelectedList[i];
                    obj.transform.Translate(0, deltaH, 0, Space.World);
                }
            } else if(target.ClsID == Define.CLS_LOFT_POINT) {
                LoftPoint point = target as LoftPoint;
                Vector3 orgPos = point.GetPosition();
                point.SetPosition(orgPos + new Vector3(0, deltaH, 0));
                // The loft shape is rebuilt from its points after one of them moves.
                Loft loft = point.ParentObject as Loft;
                loft.Build();
            } else if (target.ClsID == Define.CLS_CURVE_LINE_POINT || target.ClsID == Define.CLS_CLOSED_CURVE_LINE_POINT) {
                CurveLinePoint point = target as CurveLinePoint;
                Vector3 orgPos = point.GetPosition();
                Vector3 newPos = orgPos + new Vector3(0, deltaH, 0);
                point.SetPosition(newPos);
                CurveLine line = point.ParentObject as CurveLine;
                // Vertices are refreshed from the points before Build so the rebuilt line matches
                // the moved point.
                line.RefreshVeticesByPoints();
                line.Build();
            } else if (target.ClsID == Define.CLS_CURVE_LINE || target.ClsID == Define.CLS_CLOSED_CURVE_LINE || target.ClsID == Define.CLS_PIPE_LINE) {
                CurveLine line = target as CurveLine;
                Vector3 orgPos = line.transform.position;
                Vector3 newPos = orgPos + new Vector3(0, deltaH, 0);
                line.transform.position = newPos;
            } else if (target.ClsID == Define.CLS_POLYGON) {
                Polygon polygon = target as Polygon;
                Vector3 orgPos = polygon.transform.position;
                Vector3 newPos = orgPos + new Vector3(0, deltaH, 0);
                polygon.transform.position = newPos;
            } else if (target.ClsID == Define.CLS_POLYGON_POINT) {
                PolygonEditPoint point = target as PolygonEditPoint;
                Vector3 orgPos = point.GetPosition();
                point.SetPosition(orgPos + new Vector3(0, deltaH, 0));
                Polygon polygon = point.ParentObject as Polygon;
                polygon.RefreshVeticesByPoints();
                polygon.Build();
            } else if(target.ClsID == Define.CLS_POSTPOINT) {
                PosPoint point = target as PosPoint;
                point.transform.Translate(0, deltaH, 0, Space.World);
                // Notifies the position point's owner through its callback after the move.
                if(point.updateFunc != null) {
                    point.updateFunc(Define.EVENT_POSTPOINT, point.index, point);
                }
            } else if(target.ClsID == Define.CLS_TEXT3D) {
                Text3D t3d = target as Text3D;
                // Text3D height is changed through Suspend rather than its transform.
                t3d.Suspend += deltaH;
                t3d.Build();
            }
        }

        /// <summary>
        /// Same dispatch as ProcessUp, but it applies a full 3D offset; for Text3D it moves the
        /// text's own position.
        /// </summary>
        private void ProcessMove(Vector3 deltaOffset) {
            // deal with multiple selected objects
            if(target == null || target.TagString == "Placement"
                || target.TagString == "PlacementGroup" || target.TagString == "Facade" 
                || target.CompareTag("Loft")) {
                for(int i = 0; i < Selector.Instance.SelectedList.Count; ++i) {
                    BaseObject obj = Selector.Instance.SelectedList[i];
                    obj.transform.Translate(deltaOffset, Space.World);
                }
            } else if(target.ClsID == Define.CLS_LOFT_POINT) {
                LoftPoint point = target as LoftPoint;
                Vector3 orgPos = point.GetPosition();
                point.SetPosition(orgPos + deltaOffset);
                Loft loft = point.ParentObject as Loft;
                loft.Build();
            } else if (target.ClsID == Define.CLS_CURVE_LINE || target.ClsID == Define.CLS_CLOSED_CURVE_LINE || target.ClsID == Define.CLS_PIPE_LINE) {
                CurveLine line = target as CurveLine;
                Vector3 orgPos = line.transform.position;
                Vector3 newPos = orgPos + deltaOffset;
                line.transform.position = newPos;
            } else if (target.ClsID == Define.CLS_CURVE_LINE_POINT || target.ClsID == Define.CLS_CLOSED_CURVE_LINE_POINT) {
                CurveLinePoint point = target as CurveLinePoint;
                Vector3 orgPos = point.GetPosition();
                Vector3 newPos = orgPos + deltaOffset;
                point.SetPosition(newPos);
                CurveLine line = point.ParentObject as CurveLine;
                line.RefreshVeticesByPoints();
                line.Build();
            } else if (target.ClsID == Define.CLS_POLYGON) {
                Polygon polygon = target as Polygon;
                Vector3 orgPos = polygon.transform.position;
                Vector3 newPos = orgPos + deltaOffset;
                polygon.transform.position = newPos;
            } else if (target.ClsID == Define.CLS_POLYGON_POINT) {
                PolygonEditPoint point = target as PolygonEditPoint;
                Vector3 orgPos = point.GetPosition();
                point.SetPosition(orgPos + deltaOffset);
                Polygon polygon = point.ParentObject as Polygon;
                polygon.RefreshVeticesByPoints();
                polygon.Build();
            } else if(target.ClsID == Define.CLS_POSTPOINT) {
                PosPoint point = target as PosPoint;
                point.transform.Translate(deltaOffset, Space.World);
                if(point.updateFunc != null) {
                    point.updateFunc(Define.EVENT_POSTPOINT, point.index, point);
                }
            } else if(target.ClsID == Define.CLS_TEXT3D) {
                Text3D t3d = target as Text3D;
                t3d.SetPosition(t3d.GetPosition() + deltaOffset);
            }
        }

        /// <summary>
        /// Multi-selections and placement or facade tags rotate every selected object about the
        /// anchor; a Text3D target changes RotateY; other targets are not rotated.
        /// </summary>
        private void ProecessRot(Vector3 anchor, Vector3 axis, float angle) {
            if(target == null || target.TagString == "Placement"
                || target.TagString == "PlacementGroup" || target.TagString == "Facade") {
                for(int i = 0; i < Selector.Instance.SelectedList.Count; ++i) {
                    BaseObject obj = Selector.Instance.SelectedList[i];
                    obj.transform.RotateAround(anchor, axis, angle);
                }
            } else if(target.ClsID == Define.CLS_TEXT3D) {
                Text3D t3d = target as Text3D;
                t3d.RotateY += angle;
                t3d.Build();
            } 
        }

        /// <summary>
        /// Marks the selection dirty only if a drag was active.
        /// </summary>
        private void PorecessEnd() {
            if (doingUp || doingMove || doingRot) {
                Selector.Instance.HasDirty = true;
            }
        }

        /// <summary>
        /// Copies the objects into a queue in list order and passes it to
        /// VideoProbe.ProcessVideoProbe.
        /// </summary>
        private void ProcessVideoProbe(List<BaseObject> objs) {
            Queue<BaseObject> probes = new Queue<BaseObject>();
            for(int i = 0; i < objs.Count; ++i) {
                probes.Enqueue(objs[i]);
            }
            VideoProbe.ProcessVideoProbe(probes);
        }

        /// <summary>
        /// Ignored while a rectangle selection is being drawn.
        /// </summary>
        private void GetTargetCalback() {
            if(Selector.Instance.drawRectangle) {
                return;
            }
            DefualtCheck(Selector.Instance.SelectedList);
        }

        /// <summary>
        /// Duplicate names are skipped.
        /// </summary>
        public void AddShowType(string typeName) {
            if(showTypeList.Contains(typeName)) {
                return;
            }
            showTypeList.Add(typeName);
        }

        /// <summary>
        /// An empty selection hides the gizmo. A multi-selection shows it with no bound target only
        /// if every object matches by ID or class name. A single object binds it if either matches.
        /// The center is always recomputed, and the method always returns true.
        /// </summary>
        public bool DefualtCheck(List<BaseObject> objs) {
            if(objs.Count == 0) {
                Hide();
            } else if(objs.Count > 1) {
                bool showFlag = true;
                for(int i = 0; i < objs.Count; ++i) {
                    if(!CheckShow(objs[i].ID) && !CheckShow(objs[i].Cls)) {
                        showFlag = false;
                        break;
                    }
                }
                if(showFlag) {
                    Show(true, null);
                } else {
                    Hide();
                }
            } else {
                // This local shadows the target field; Show assigns the field.
                BaseObject target = objs[0];
                if(!CheckShow(target.ID)) {
                    if(CheckShow(target.Cls)) {
                        Show(true, target.gameObject);
                    } else {
                        Hide();
                    }
                } else {
                    Show(true, target.gameObject);
                }

            }
            // Recenters even after Hide, so centerPos follows the selection whether or not the
            // gizmo is shown.
            UpdatePos();
            return true;
        }

        private bool CheckShow(string check) {
            return showTypeList.Contains(check);
        }

        private void UpdatePos() {
            Vector3 pos = Selector.Instance.CalculateSelectedCenter();
            SetCenterPos(pos);
        }
    }
}
