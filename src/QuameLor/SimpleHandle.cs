/*
 * Draws three screen-space drag handles (raise/lower, move, rotate) around a world point projected
 * onto the screen, and turns left-button drags on them into edits of the current selection or of
 * one target object. Each frame, DrawGUI lays out the handle rectangles and starts a drag when a
 * handle is pressed: it sets one doing flag, hides the other handles, records a pick plane or
 * start angle and calls ProcessStart. On later frames it turns mouse motion into a small delta and
 * hands it to ProcessUp, ProcessMove or ProecessRot, which choose what to change from the target's
 * tag and ClsID. The totals heightValue, moveOffset and rotAngle build up over the drag. On
 * release, PorecessEnd turns those totals into commands while the doing flags are still set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuameLor
{
	/// <summary>
	/// 操作上下左右移动的UI，可做屏幕导航类使用
	/// 只做屏幕导航操作，不负责需要控制的：怎么调用导航。。。
	/// </summary>
	public class SimpleHandle:Dranonor.GUIPanel
	{
		/// <summary>
		/// Assigned in Awake, so it refers to whichever instance ran Awake most recently.
		/// </summary>
		public static SimpleHandle Instance { get; private set;}
		/// <summary>
		/// Backgrounds are loaded in Awake; the three handle styles get normal, hover and active
		/// textures, while the center style only gets a normal one.
		/// </summary>
		private GUIStyle centerStyle = new GUIStyle();
		private GUIStyle upStyle = new GUIStyle();
		private GUIStyle rotStyle = new GUIStyle();
		private GUIStyle moveStyle = new GUIStyle();	

		//导航
		private bool doingUp = false;//否正上下调整
		private bool doingRot = false;//是否在旋转操作
		private bool doingMove = false;//是否在移动操作

        /// <summary>
        /// These decide which handles are drawn. A drag start leaves only its own handle true, and
        /// mouse release or Reset sets all three back to true.
        /// </summary>
        private bool showUp = true;
        private bool showRot = true;
        private bool showMove = true;

        /// <summary>
        /// Pixel distance from the projected center to the rotate and up icons, and also the radius
        /// of the circle the rotate icon follows while dragged.
        /// </summary>
        private float rotRadius = 60;
		/// <summary>
		/// Used only in 3D mode; 2D mode lays the icons out at 22 degrees instead.
		/// </summary>
		private float layoutAngle = 45f; // 屏幕导航图标布局角度

        /// <summary>
        /// For up and move drags this holds targetPos, a screen point with depth, passed to
        /// PickupPoint. For rotation it holds the selection center in world space.
        /// </summary>
        private Vector3 startPos;//操作后存储的开始位置
		/// <summary>
		/// Up and move drags overwrite this every frame so it acts as the previous mouse point. A
		/// rotate drag leaves it fixed at the press point.
		/// </summary>
		private Vector2 startMouse;//操作时存储的开始位置
		/// <summary>
		/// Only used by rotation: the mouse point from the previous frame, in panel coordinates.
		/// </summary>
		private Vector2 prevMouse;

		//旋转
		private Vector2 rotCenter = new Vector2();//旋转中心点坐标
		private Rect moveRect = new Rect();

		/// <summary>
		/// Recomputed at the top of every DrawGUI call; IsPointOver reads the value from the last
		/// draw.
		/// </summary>
		private bool visible = false;
		private bool Visible
		{
			get { return visible; }	
			set { visible = value; }
		}

		private Rect upRect = new Rect();
		private Rect rotRect = new Rect();
		private Rect centerRect = new Rect();

		/// <summary>
		/// True only while GUI.tooltip equals "rot"; it makes the small center box draw when no
		/// rotation is in progress.
		/// </summary>
		private bool heighLight = false;
		private int iconW, iconH;
		/// <summary>
		/// Sum of vertical world deltas over one up drag. ProcessUp has already applied it step by
		/// step; PorecessEnd only records it.
		/// </summary>
		private float heightValue =0;
		/// <summary>
		/// Degrees actually applied during the current rotate drag; shown in the label and used for
		/// the rotation command.
		/// </summary>
		private float rotAngle;
		/// <summary>
		/// Mouse rotation not yet applied. With Shift held, any remainder under 30 degrees stays
		/// here between frames.
		/// </summary>
		private float deltaAngle;
		/// <summary>
		/// Last stored screen projection of centerPos; x and y are in pixels from the bottom-left
		/// corner.
		/// </summary>
		private Vector3 targetPos;
		/// <summary>
		/// World point the handles are anchored to, set through Show or SetCenterPos.
		/// </summary>
		private Vector3 centerPos;
		/// <summary>
		/// Accumulated world-space translation over one move drag.
		/// </summary>
		private Vector3 moveOffset = Vector3.zero; // 摄像机平移的偏移
		private Vector3 rotAnchor = Vector3.up; // 旋转锚点
		private Vector3 rotAxis = Vector3.up; // 旋转轴
		/// <summary>
		/// Built when an up or move drag starts; each frame the mouse is picked against it and
		/// compared with pickStart.
		/// </summary>
		private Plane pickPlane; // 摄像机平移或升降的拾取平面
		private Vector3 pickStart; // 摄像机平移或升降的拾取初始点

		private GUIStyle infoStyle;
		/// <summary>
		/// Filled by ProcessStart from a Text3D target's GetParamInfo when a drag begins.
		/// </summary>
		private Dictionary<string, object> text3DParamMap;

		/// <summary>
		/// The icon size for all handle rectangles comes from the center texture, so that texture
		/// must load or the width read throws. Hide runs last so the panel starts disabled with no
		/// target.
		/// </summary>
		void Awake()
		{
			Instance = this;

			Texture2D centerTex = Resources.Load<Texture2D>("GUI/SimpleHandle/Center");
			centerStyle.normal.background = centerTex;

			upStyle.normal.background = Resources.Load<Texture2D>("GUI/SimpleHandle/up");
			upStyle.hover.background = Resources.Load<Texture2D>("GUI/SimpleHandle/upHover");
			upStyle.active.background = Resources.Load<Texture2D>("GUI/SimpleHandle/upActive");

			rotStyle.normal.background = Resources.Load<Texture2D>("GUI/SimpleHandle/rot");
			rotStyle.hover.background = Resources.Load<Texture2D>("GUI/SimpleHandle/rotHover");
			rotStyle.active.background = Resources.Load<Texture2D>("GUI/SimpleHandle/rotActive");

			moveStyle.normal.background = Resources.Load<Texture2D>("GUI/SimpleHandle/move");
			moveStyle.hover.background = Resources.Load<Texture2D>("GUI/SimpleHandle/moveHover");
			moveStyle.active.background = Resources.Load<Texture2D>("GUI/SimpleHandle/moveActive");

			iconW = centerTex.width;
			iconH =centerTex.height;

			infoStyle = new GUIStyle();
			Hide();
		}

		/// <summary>
		/// Enabling only takes effect when a target is set, so after Hide this cannot turn the
		/// panel back on until Show supplies an object. Disabling always applies.
		/// </summary>
		public void Enabled(bool en)
		{		
			if(en)
			{
				if (target != null)
				{
					enabled = true;
				}
			}else
			{
				enabled =false;
			}
		}

		//隐藏
		public void Hide()
		{
			target = null;
			enabled = false;
		}

		//显示
		//通过指定的物体来进行调整
		Dranonor.BaseObject target;
        /// <summary>
        /// The target is cleared first and only reassigned when showing with a non-null object. A
        /// null target sends every drag down the whole-selection branches of the Process methods.
        /// centerPos is updated even when hiding.
        /// </summary>
        public void Show(bool show, GameObject obj, Vector3 pos)
        {
            target = null;
            enabled = show;
            if (show && obj != null)
            {
                target = obj.GetComponent<Dranonor.BaseObject>();
            }

            centerPos = pos;
        }

		public void SetCenterPos(Vector3 pos)
		{
			centerPos = pos;
		}

		/// <summary>
		/// Clears the drag flags directly without calling PorecessEnd, so a drag cut short this way
		/// pushes no command. The accumulated totals stay as they are until the next drag start
		/// resets them.
		/// </summary>
		public void Reset()
		{
            showUp = true;
            showRot = true;
            showMove = true;

            doingUp = false;
            doingMove = false;
            doingRot = false;
		}

		/// <summary>
		/// Reports a hit only while the left button is down and the point lies on one of the three
		/// handle rectangles. With no button held, the panel never claims the point.
		/// </summary>
		public override bool IsPointOver(Vector2 point)
		{
			if (fadeValue <= 0)
				return false;

			if (!enabled)
				return false;

			if (!Visible)
				return false;

			//不在调整过程中不处理
			if (!Input.GetMouseButton(0))
			{
				return false;
			}

			bool is3D = Dranonor.Switch3DPanel.Instance.Toggle3D;
			// The handle rectangles are kept in panel coordinates, so the GUI point is converted
			// before the test.
			Vector2 p = GuiToPanelPoint(point);
			return rotRect.Contains(p) || moveRect.Contains(p) || upRect.Contains(p); // 这三个面板不遮挡面板框选操作
		}

		//重新计算矩形
		public override void CalculateRect()
		{
			// The panel spans the full screen height and the width left of the catalog panel. For
			// example, a 1920-pixel screen with a 300-pixel catalog gives width 1620.
			int y = 0;
			int x = Screen.width - (CatalogPanel.Instance == null ? 0 : CatalogPanel.Instance.PanelWidth);
			int h = Screen.height - y;
			rcPanel = new Rect(0, y, x, h);
		}

		public override void DrawGUI()
		{
			// 摄像机或探针不受选择状态限制
			if ((target == null || target.ClsID != ObjectFactory.CLSID_POSPOINT) &&
				(Dranonor.Selector.Instance.SelectedList.Count == 0 || Dranonor.Selector.Instance.drawRectangle
                || Dranonor.OrbitCamera.Instance.isControlling || !Dranonor.StateManager.Instance.CompareCurState("SelectState")))
			{
				Visible = false;
				return;
			}

			Visible = true;

			// pos为centerPos在屏幕上的位置
			Vector3 pos = Camera.main.WorldToScreenPoint(centerPos);
			if(pos.z < 0)
				pos.x =100000;

			// Only x or y changes are stored, so targetPos.z keeps the depth from the last frame
			// in which x or y moved.
			if(!Mathf.Approximately(pos.x, targetPos.x) || !Mathf.Approximately(pos.y, targetPos.y))
			{
				targetPos = pos;
			}

			bool is3D = Dranonor.Switch3DPanel.Instance.Toggle3D;
			// 2D局部俯视旋转角度不同
			float layoutOffset = is3D ? layoutAngle : 22f;

			//旋转参数
			float angle = 0;

			// While raising or lowering, the up icon follows the cursor vertically only.
			// startMouse is replaced so the next frame adds just the new motion.
			if (doingUp)
			{
				// Input.mousePosition has its origin at the bottom-left; subtracting y from
				// Screen.height gives the top-left GUI convention before the panel conversion.
				Vector2 pt = GuiToPanelPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
				upRect.y += pt.y - startMouse.y; // 只在y方向上改变
				startMouse = pt;
			}
			else if (doingMove)
			{
				// While moving, the move icon follows the cursor on both axes by the per-frame
				// mouse delta.
				Vector2 pt = GuiToPanelPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
				moveRect.x += pt.x - startMouse.x;
				moveRect.y += pt.y - startMouse.y;
				startMouse = pt;
			}
			else if (doingRot)
			{
				Vector2 curMouse = GuiToPanelPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));

				//旋转
				Vector2 dirPre = prevMouse - rotCenter;
				Vector2 dirCur = curMouse - rotCenter;

				// Vector2.Angle is unsigned, from 0 to 180, so the sign comes from the z of the
				// cross product. For example, dirPre (1,0) and dirCur (0,1) give 90 with cross z =
				// 1, so the step stays +90.
				if (dirPre != dirCur)
				{
					angle = Vector2.Angle(dirPre, dirCur); // 鼠标拖动产生的夹角 angle --> θ

					//判断方向
					if (Vector3.Cross(new Vector3(dirPre.x, dirPre.y, 0), new Vector3(dirCur.x, dirCur.y, 0)).z < 0)
					{
						angle *= -1;
					}
				}

				prevMouse = curMouse;

				// The signed per-frame steps build up here. The rotation block near the end of
				// this method consumes them in the same frame.
				deltaAngle += angle;

				// The icon position uses the total angle from the press point rather than the
				// summed steps, so it cannot drift. At the start a is 0; in 3D it becomes 135
				// degrees, which puts the icon at offset (-42.4, 42.4) with radius 60, the same
				// spot as the idle layout.
				Vector2 firstDir = startMouse - rotCenter;
				float a = Vector2.Angle(firstDir, dirCur); // 初始鼠标与当前鼠标夹角 a --> 2θ
				if (Vector3.Cross(firstDir, dirCur).z < 0)
				{
					a *= -1;
				}

				// 由于转换到的新坐标系，x'对应y初始坐标，y'对应x初始坐标，转换后需要加90°
				a += 90.0f + layoutOffset; // 2θ + 90 + 布局角度
				a *= Mathf.Deg2Rad;

				Vector2 newPos = rotCenter + new Vector2(rotRadius * Mathf.Cos(a), rotRadius * Mathf.Sin(a));
				rotRect = new Rect(newPos.x - iconW / 2f, newPos.y - iconH / 2f, iconW, iconH);
			}
			else
			{
				//调整控件位置，重新绘制
				Vector2 pos2 = new Vector2(targetPos.x, Screen.height - targetPos.y - PanelRect.y);
				float dis = rotRadius;
				float angleF = Mathf.Deg2Rad * layoutOffset;
				Vector2 offen = new Vector2(Mathf.Sin(-angleF) * dis, Mathf.Cos(-angleF) * dis);
				Vector2 answerPos = offen + pos2;
				rotRect = new Rect(answerPos.x - iconW / 2f, answerPos.y - iconH / 2f, iconW, iconH);

				offen = new Vector2(Mathf.Sin(angleF) * dis, Mathf.Cos(angleF) * dis);
				answerPos = offen + pos2;
				upRect = new Rect(answerPos.x - iconW / 2f, answerPos.y - iconH / 2f, iconW, iconH);

				moveRect = new Rect(pos2.x - iconW * 0.5f, rotRect.y, iconW, iconH);
				// In 2D the up handle is never drawn, so the move icon takes its place.
				if (!is3D)
					moveRect = upRect;
			}

			//2D界面不显示上加按钮
			if (is3D && showUp)
			{
				// RepeatButton returns true on every frame the button is held over the rect, so
				// the !doingUp test limits the setup to the first frame of a drag.
				if (GUI.RepeatButton(upRect, new GUIContent(string.Empty, Language.get("拖动调整上下位置")), upStyle) && !doingUp && Input.GetMouseButton(0))
				{		
					doingUp = true;
                    showUp = true;
                    showRot = false;
                    showMove = false;
					startMouse = GuiToPanelPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
					startPos = targetPos;
					MiniMenu.Instance.Show(false);
					
					heightValue = 0;

					// The plane is vertical, passes through centerPos and contains a horizontal
					// direction perpendicular to the camera's forward vector, so it faces the
					// camera. Picking on it turns vertical mouse motion into world height.
					Vector3 pointOne = centerPos;
					Vector3 pointTwo = pointOne + Vector3.up;
					Vector3 dir = Vector3.Cross(Vector3.up, Camera.main.transform.forward);
					pickPlane = new Plane(pointOne, pointTwo, dir + pointOne);
					pickStart = Dranonor.Mouse.PickupPoint(pickPlane, startPos);
					ProcessStart();
				}
				
				if(doingUp)
				{
					// When target is null, the early return in this method guarantees at least one
					// selected object, so index 0 exists.
					string info = string.Format("{0}：{1,6:F1}", Language.get("离地高度"), target!=null ? target.transform.position.y : Dranonor.Selector.Instance.SelectedList[0].transform.position.y);
					GUI.Label(new Rect(upRect.x - 30f, upRect.y + upRect.height, 200f, upRect.height), info, infoStyle);
				}
			}

            if (showMove)
            {
                if (GUI.RepeatButton(moveRect, new GUIContent(string.Empty, Language.get("拖动调整位置")), moveStyle) && !doingMove && Input.GetMouseButton(0))
				{		
					doingMove = true;
                    showMove = true;
                    showUp = false;
                    showRot = false;
					startMouse = GuiToPanelPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
					startPos =  targetPos;
					MiniMenu.Instance.Show(false);
					
					moveOffset = Vector3.zero;
					// The move plane is the horizontal plane y = 0 through the origin, so move
					// deltas come from points on that plane.
					pickPlane = new Plane(Vector3.up, Vector3.zero);
					pickStart = Dranonor.Mouse.PickupPoint(pickPlane, startPos);
					ProcessStart();
				}
				
				if(doingMove)
				{
					// Only the x and z parts of the offset are shown, matching the plane the drag
					// picks on.
					string info = string.Format("{0}：({1,6:F1}, {2,6:F1})", Language.get("移动"), moveOffset.x, moveOffset.z);
					GUI.Label(new Rect(moveRect.x - 30f, moveRect.y + moveRect.height, 200f, moveRect.height), info, infoStyle);
				}
			}

            if (showRot)
            {
                if (doingRot)
                {
                    // The absolute value modulo 360 is displayed; for example, -30 shows as 30 and
                    // 370 shows as 10.
                    string text = string.Format("{0}：{1,3:F0}", Language.get("旋转角度"), Mathf.Abs(rotAngle) % 360);
                    GUI.Box(centerRect, string.Empty, centerStyle);
                    GUI.Label(new Rect(centerRect.x - 20f, centerRect.y + centerRect.height, 200f, centerRect.height), text, infoStyle);
                }
                else if (heighLight)
                {
                    GUI.Box(centerRect, string.Empty, centerStyle);
                }

                bool isClicked = false;
                if (doingRot)
                {
                    isClicked = GUI.RepeatButton(rotRect, new GUIContent(string.Empty, Language.get("拖动调整旋转角度")), rotStyle);
                }
                else
                {
                    isClicked = GUI.RepeatButton(rotRect, new GUIContent(string.Empty, Language.get("拖动调整旋转角度")), rotStyle);
                }

                if (isClicked && !doingRot && Input.GetMouseButton(0))
                {		
                    doingRot = true;
                    showRot = true;
                    showUp = false;
                    showMove = false;
                    startMouse = GuiToPanelPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)); // 获取鼠标在面板中的坐标
                    prevMouse = startMouse;
                    // The rotation pivots on the world center of the selection rather than on
                    // centerPos, and the axis is fixed to world up.
                    startPos = Dranonor.Selector.Instance.CalculateSelectedCenter();

                    rotCenter = new Vector2(targetPos.x, Screen.height - targetPos.y - PanelRect.y);

                    // The center marker is half the icon size, centered on the projected pivot.
                    centerRect = new Rect(rotCenter.x - iconW / 4f, rotCenter.y - iconH / 4f, iconW / 2f, iconH / 2f);
                    MiniMenu.Instance.Show(false);

                    deltaAngle = 0;
                    rotAngle = 0;
                    rotAnchor = startPos;
                    rotAxis = Vector3.up;
                    ProcessStart();
                }

                if (GUI.tooltip.Equals("rot"))
                {
                    heighLight = true;
                    rotCenter = new Vector2(targetPos.x, Screen.height - targetPos.y - PanelRect.y);

                    centerRect = new Rect(rotCenter.x - iconW / 4f, rotCenter.y - iconH / 4f, iconW / 2f, iconH / 2f);
                }
                else
                {
                    heighLight = false;
                }
            }

			if (Input.GetMouseButtonUp(0))
			{
				// PorecessEnd reads the doing flags to pick which commands to push, so it has to
				// run before they are cleared.
				if (doingUp || doingRot || doingMove)
				{
					PorecessEnd();

					doingUp = doingRot = doingMove =false;

                    showUp = showRot = showMove = true;

                    MiniMenu.Instance.UpdateWorldPos();
                    MiniMenu.Instance.Show(true);

                    // The whole selection is handed to VideoProbe.ProcessVideoProbe after every
                    // finished drag of any kind.
                    ProcessVideoProbe(Dranonor.Selector.Instance.SelectedList);
				}
			}

			// These blocks run after the release check, so on the release frame the flags are
			// already false and no further delta is applied.
			if (doingUp)
			{
				// The height step is the y difference between successive picks on the plane. It is
				// applied at once and also added to heightValue for the command.
				Vector3 pt = Dranonor.Mouse.PickupPoint(pickPlane, startPos);
				float delta = pt.y - pickStart.y;
				pickStart = pt;
				ProcessUp(delta);
				heightValue += delta;
			}

			if (doingMove)
			{
				Vector3 pt = Dranonor.Mouse.PickupPoint(pickPlane, startPos);
				Vector3 delta = pt - pickStart;
				pickStart = pt;
				ProcessMove(delta);
				moveOffset += delta;
			}

			if (doingRot)
			{
				float delta = 0;
				// With Shift held, only whole 30-degree steps are applied and the remainder stays
				// pending. For example, deltaAngle 75 applies 60 and keeps 15. Because the tests
				// are strict, exactly 30 also stays pending. Without Shift, everything pending is
				// applied at once.
				if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
				{
					while (deltaAngle > 30)
					{
						delta += 30;
						deltaAngle -= 30;
					}

					while (deltaAngle < -30)
					{
						delta -= 30;
						deltaAngle += 30;
					}
				}
				else
				{
					delta = deltaAngle;
					deltaAngle = 0;
				}
				
				ProecessRot(rotAnchor, rotAxis, delta);
				rotAngle += delta;
			}

			// The tooltip panel is only updated while the left button is up.
			if (!Input.GetMouseButton(0))
				Dranonor.TooltipPanel.Instance.ToolTip = GUI.tooltip.ToString();
		}

		/// <summary>
		/// 处理物体操作开始前的逻辑
		/// </summary>
		private void ProcessStart()
		{
			List<Dranonor.BaseObject> list = Dranonor.Selector.Instance.SelectedList;
			for (int i = 0; i < list.Count; i++)
			{
				Dranonor.BaseObject obj = list[i];
				switch (obj.ClsID)
				{
					case ObjectFactory.CLSID_VIDEOPROBE:
						Dranonor.VideoProbe videoProbe = obj as Dranonor.VideoProbe;
						videoProbe.canUpdate = false;
						break;
				}
			}

			if(target != null && target.ClsID == ObjectFactory.CLSID_TEXT3D)
            {
                Dranonor.Text3D text3D = target as Dranonor.Text3D;
                text3DParamMap = text3D.GetParamInfo();
            }
		}

		/// <summary>
		/// 处理上下操作
		/// </summary>
		private void ProcessUp(float deltaH)
        {
            if (target == null ||// 多选
                target.TagString == "Placement" ||
                target.TagString == "PlacementGroup" ||
                target.TagString == "Facade" ||
                target.CompareTag("Loft"))// 部件或单拷
            {
                for (int idx = 0; idx < Dranonor.Selector.Instance.SelectedList.Count; ++idx)
                {
                    Dranonor.BaseObject obj = Dranonor.Selector.Instance.SelectedList[idx];
                    obj.transform.Translate(0, deltaH, 0, Space.World);
                }
            }
            else if (target.ClsID == ObjectFactory.CLSID_LOFTPOINT)
            {// loft点
                Dranonor.LoftPoint point = target as Dranonor.LoftPoint;
                Vector3 pt = point.GetPosition();
                point.SetPosition(pt + new Vector3(0, deltaH, 0));

                Dranonor.Loft loft = point.ParentObject as Dranonor.Loft;
                loft.Build();
            }
            else if (target.ClsID == ObjectFactory.CLSID_CURVELINEPOINT ||
                target.ClsID == ObjectFactory.CLSID_ARROWDATALINEPOINT)
            {// 曲线点
                Dranonor.CurveLinePoint point = target as Dranonor.CurveLinePoint;
                Vector3 pt = point.GetPosition();
                Vector3 newPt = pt + new Vector3(0, deltaH, 0);
                point.SetPosition(newPt);

                Dranonor.CurveLine line = point.ParentObject as Dranonor.CurveLine;
                line.RefreshVeticesByPoints();
                line.Build();
            }
            else if (target.ClsID == ObjectFactory.CLSID_CURVELINE ||
                target.ClsID == ObjectFactory.CLSID_ARROWLINE ||
                target.ClsID == ObjectFactory.CLSID_ARROWDATALINE)
            {// 曲线
                Dranonor.CurveLine line = target as Dranonor.CurveLine;
                Vector3 pt = line.transform.position;
                Vector3 newPt = pt + new Vector3(0, deltaH, 0);
                line.transform.position = newPt;
            }
            else if (target.ClsID == ObjectFactory.CLSID_POSPOINT)
            {// 摄像机或探针
                Dranonor.PosPoint point = target as Dranonor.PosPoint;
                point.transform.Translate(0, deltaH, 0, Space.World);

                if (point.updateFunc != null)
                {
                    point.updateFunc(21, point.index, point);
                }
            }
            else if (target.ClsID == ObjectFactory.CLSID_TEXT3D)
            {// 文本
                Dranonor.Text3D txt = target as Dranonor.Text3D;
                // Text objects are raised through their Suspend value and rebuilt, instead of
                // through their transform.
                txt.Suspend += deltaH;
                txt.Build();
            }
		}

		/// <summary>
		/// 处理移动操作
		/// </summary>
		/// <param name="deltaOffset">Delta offset.</param>
        private void ProcessMove(Vector3 deltaOffset)
        {
            if (target == null ||// 多选
                target.TagString == "Placement" ||
                target.TagString == "PlacementGroup" ||
                target.TagString == "Facade" ||
                target.CompareTag("Loft"))// 部件或单拷
            {
                for (int idx = 0; idx < Dranonor.Selector.Instance.SelectedList.Count; ++idx)
                {
                    Dranonor.BaseObject obj = Dranonor.Selector.Instance.SelectedList[idx];
                    obj.transform.Translate(deltaOffset, Space.World);
                }
            }
            else if (target.ClsID == ObjectFactory.CLSID_LOFTPOINT)
            {// loft点
                Dranonor.LoftPoint point = target as Dranonor.LoftPoint;
                Vector3 pt = point.GetPosition();
                point.SetPosition(pt + deltaOffset);

                Dranonor.Loft loft = point.ParentObject as Dranonor.Loft;
                loft.Build();
            }
            else if (target.ClsID == ObjectFactory.CLSID_CURVELINE ||
                target.ClsID == ObjectFactory.CLSID_ARROWLINE ||
                target.ClsID == ObjectFactory.CLSID_ARROWDATALINE)
            {// 曲线
                Dranonor.CurveLine line = target as Dranonor.CurveLine;
                Vector3 pt = line.transform.position;
                Vector3 newPt = pt + deltaOffset;
                line.transform.position = newPt;
            }
            else if (target.ClsID == ObjectFactory.CLSID_CURVELINEPOINT ||
                target.ClsID == ObjectFactory.CLSID_ARROWDATALINEPOINT)
            {// 曲线点
                Dranonor.CurveLinePoint point = target as Dranonor.CurveLinePoint;
                Vector3 pt = point.GetPosition();
                Vector3 newPt = pt + deltaOffset;
                point.SetPosition(newPt);

                Dranonor.CurveLine line = point.ParentObject as Dranonor.CurveLine;
                line.RefreshVeticesByPoints();
                line.Build();
            }
            else if (target.ClsID == ObjectFactory.CLSID_POSPOINT)
            {// 摄像机或探针
                Dranonor.PosPoint point = target as Dranonor.PosPoint;
                point.transform.Translate(deltaOffset, Space.World);

                if (point.updateFunc != null)
                {
                    point.updateFunc(21, point.index, point);
                }
            }
            else if (target.ClsID == ObjectFactory.CLSID_TEXT3D)
            {// 文本
                Dranonor.Text3D txt = target as Dranonor.Text3D;
                txt.SetPosition(txt.GetPosition() + deltaOffset);
            }
		}

		/// <summary>
		/// 处理旋转操作
		/// </summary>
		/// <param name="anchor">Anchor.</param>
		/// <param name="axis">Axis.</param>
		/// <param name="angle">Angle.</param>
		private void ProecessRot(Vector3 anchor, Vector3 axis, float angle)
        {
            if (target == null ||
                target.TagString == "Placement" ||
                target.TagString == "PlacementGroup" ||
                target.TagString == "Facade")
            {
                for (int idx = 0; idx < Dranonor.Selector.Instance.SelectedList.Count; ++idx)
                {
                    Dranonor.BaseObject obj = Dranonor.Selector.Instance.SelectedList[idx];
                    obj.transform.RotateAround(anchor, axis, angle);
                }
            }
            else if (target.ClsID == ObjectFactory.CLSID_TEXT3D)
            {// 文本
                Dranonor.Text3D txt = target as Dranonor.Text3D;
                txt.RotateY += angle;
                txt.Build();
            }
		}

		/// <summary>
		/// The objects have already been moved step by step during the drag, so this only records
		/// the totals as commands and may fire a deploy event. Curve lines and curve points get
		/// move commands only, loft points and Text3D get none, and the PosPoint branch calls
		/// Execute rather than Push.
		/// </summary>
		private void PorecessEnd()
		{
            if (target == null ||// 多选
                target.TagString == "Placement" ||
                target.TagString == "PlacementGroup" ||
                target.TagString == "Facade" ||
                target.CompareTag("Loft"))// 部件或单拷
			{
				if (doingUp)
					Dranonor.CommandManager.Instance.Push(new Dranonor.CmdMovePositon(Dranonor.Selector.Instance.SelectedList, new Vector3(0, heightValue, 0)));
				if (doingRot)
					Dranonor.CommandManager.Instance.Push(new Dranonor.CmdRotation(Dranonor.Selector.Instance.SelectedList, rotAnchor, rotAxis, rotAngle));
				if (doingMove)
					Dranonor.CommandManager.Instance.Push(new Dranonor.CmdMovePositon(Dranonor.Selector.Instance.SelectedList, moveOffset));

				// In the whole-selection branch the deploy event needs an active drag; the
				// per-object branches below fire it whenever deployment is running.
				if (doingUp || doingRot || doingMove)
				{
					if (Dranonor.DeployManager.Instance && Dranonor.DeployManager.Instance.IsDeploying)
						Dranonor.EventManager.Instance.FireEvent(null, Dranonor.EventType.DeployObjects,
							new Dranonor.EventParamsDeployObjects(Dranonor.Selector.Instance.SelectedList));
				}
			}
			else if (target.ClsID == ObjectFactory.CLSID_CURVELINE ||
				target.ClsID == ObjectFactory.CLSID_ARROWLINE)
			{// 贝塞尔曲线
				Dranonor.CurveLine line = target as Dranonor.CurveLine;

				if (doingUp)
					Dranonor.CommandManager.Instance.Push(new Deploy.CmdMoveCurveLine(line, new Vector3(0, heightValue, 0)));
				if (doingMove)
					Dranonor.CommandManager.Instance.Push(new Deploy.CmdMoveCurveLine(line, moveOffset));

				//部署
				if (Dranonor.DeployManager.Instance && Dranonor.DeployManager.Instance.IsDeploying)
					Dranonor.EventManager.Instance.FireEvent(null, Dranonor.EventType.DeployObjects,
						new Dranonor.EventParamsDeployObjects(new List<Dranonor.BaseObject>{ target }));
			}
			else if (target.ClsID == ObjectFactory.CLSID_CURVELINEPOINT)
			{// 贝塞尔点
				Dranonor.CurveLinePoint point = target as Dranonor.CurveLinePoint;

				if (doingUp)
					Dranonor.CommandManager.Instance.Push(new Deploy.CmdMoveCurveLinePoint(point, new Vector3(0, heightValue, 0)));
				if (doingMove)
					Dranonor.CommandManager.Instance.Push(new Deploy.CmdMoveCurveLinePoint(point, moveOffset));

				//部署
				if (Dranonor.DeployManager.Instance && Dranonor.DeployManager.Instance.IsDeploying)
					Dranonor.EventManager.Instance.FireEvent(null, Dranonor.EventType.DeployObjects,
						new Dranonor.EventParamsDeployObjects(new List<Dranonor.BaseObject> { target }));
			}
            else if (target.ClsID == ObjectFactory.CLSID_POSPOINT)
            {// 摄像机或探针
                Dranonor.PosPoint point = target as Dranonor.PosPoint;

                if (doingUp)
                {
                    Dranonor.CommandManager.Instance.Execute(new Dranonor.CmdMovePosPoint(point, new Vector3(0, heightValue, 0)));
                }
                if (doingMove)
                {
                    Dranonor.CommandManager.Instance.Execute(new Dranonor.CmdMovePosPoint(point, moveOffset));
                }

                //部署
                if (Dranonor.DeployManager.Instance && Dranonor.DeployManager.Instance.IsDeploying)
                    Dranonor.EventManager.Instance.FireEvent(null, Dranonor.EventType.DeployObjects,
                        new Dranonor.EventParamsDeployObjects(new List<Dranonor.BaseObject> { target }));
            }

			if(doingUp || doingMove || doingRot)
			{
                // Any drag marks the selection dirty, including targets for which no command was
                // pushed.
                Dranonor.Selector.Instance.HasDirty = true;
			}
		}

		/// <summary>
		/// 视频探针数据刷新
		/// </summary>
        private void ProcessVideoProbe(List<Dranonor.BaseObject> objs)
        {
            Queue<Dranonor.BaseObject> queue = new Queue<Dranonor.BaseObject>();
            for (int i = 0; i < objs.Count; ++i)
            {
                queue.Enqueue(objs[i]);
            }
            Dranonor.VideoProbe.ProcessVideoProbe(queue);
        }
	}
}
