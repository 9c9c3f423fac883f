/*
 * Draws an on-screen gizmo around a projected world point, with buttons to lift (3D only), move on
 * the ground plane, and rotate about the world up axis. Show and SetCenterPos supply the world
 * centre and an optional target. Each GUI frame, DrawGUI projects the centre and lays out the icon
 * rectangles. It starts a drag when a RepeatButton fires with the left button held, then turns
 * mouse motion into world deltas each frame. Calls run in order: ProcessStart, then ProcessUp,
 * ProcessMove or ProecessRot every frame, then PorecessEnd, which records the accumulated totals
 * as commands. These methods share the doing and show flags, pickPlane and pickStart, and the
 * heightValue, moveOffset and rotAngle totals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dranonor;
namespace GallaTo
{
	
	/// <summary>
	/// The panel acts on target when one is set and it is not tagged Placement, PlacementGroup,
	/// Facade or Loft; otherwise it acts on every object in Selector.Instance.SelectedList.
	/// </summary>
	public class SimpleHandle : GUIPanel
	{
		public SimpleHandle() { }
		/// <summary>
		/// Assigned in Awake, so it is null until this component has awoken.
		/// </summary>
		public static SimpleHandle Instance { get; private set; }

		/// <summary>
		/// Enabling only takes effect while a target is set, so after Hide, or after Show with a
		/// null object, Enabled(true) leaves the panel off.
		/// </summary>
		public void Enabled(bool en)
		{
			if(en)
			{
				if(target != null)
				{
					this.enabled = true;	
				}
			}
			else
			{
				this.enabled = false;
			}
			
		}
		/// <summary>
		/// Clears target as well as disabling, so a later Enabled(true) is ignored until Show
		/// receives an object.
		/// </summary>
		public void Hide()
		{
			target = null;
			this.enabled = false;
		}

		private bool Visible{
			get{
				return visible;
			}
			set{
				visible=value;
			}
		}

		/// <summary>
		/// target is cleared on every call. With show true but a null obj, the panel is enabled
		/// with no target, and the drags then apply to the whole selection.
		/// </summary>
		public void Show(bool show, GameObject obj, Vector3 pos)
		{
			target = null;

			this.enabled = show;
			if(show && obj != null)
			{
				target = obj.GetComponent<BaseObject>();
			}

			centerPos = pos;

		}

		/// <summary>
		/// Only stores the world point; DrawGUI reprojects it to the screen every frame.
		/// </summary>
		public void SetCenterPos(Vector3 pos)
		{
			centerPos = pos;
		}


		/// <summary>
		/// Each style gets normal, hover and active backgrounds in Awake, except centerStyle, which
		/// gets only a normal background.
		/// </summary>
		GUIStyle centerStyle = new GUIStyle();
		GUIStyle upStyle = new GUIStyle();
		GUIStyle rotStyle = new GUIStyle();
		GUIStyle moveStyle = new GUIStyle();

		/// <summary>
		/// Starting any drag clears the show flags of the other two buttons, so only one drag can
		/// begin until the mouse is released.
		/// </summary>
		bool doingUp;
		bool doingRot;
		bool doingMove;

		bool showUp = true;
		bool showRot = true;
		bool showMove = true;


		/// <summary>
		/// Holds the projected screen position for lift and move, but the world-space selection
		/// centre for rotation, which also becomes rotAnchor.
		/// </summary>
		Vector3 startPos;

		/// <summary>
		/// In lift and move, startMouse is advanced to the latest panel-space mouse every frame. In
		/// rotation it stays at the press point, while prevMouse tracks the previous frame.
		/// </summary>
		Vector2 startMouse;
		Vector2 prevMouse;

		Vector2 rotCenter;

		Rect moveRect;
		Rect upRect;
		Rect rotRect;
		Rect centerRect;
		bool heighLight;


		/// <summary>
		/// Distance in pixels from the projected centre to the rotate and lift icons.
		/// </summary>
		float rotRadius = 60.0f;

		/// <summary>
		/// Degrees from straight down at which the rotate and lift icons sit in 3D mode; 2D mode
		/// uses layoutAngle2D instead.
		/// </summary>
		float layoutAngle = 45;

		/// <summary>
		/// Every icon rectangle is sized from the Center texture, so that texture must load or
		/// Awake fails.
		/// </summary>
		int iconW;
		int iconH;

		/// <summary>
		/// Loads all icon textures from Resources, then calls Hide so the panel starts disabled
		/// with no target.
		/// </summary>
		private void Awake()
		{
			Instance = this;
			Texture2D cent = Resources.Load<Texture2D>("GUI/SimpleHandle/Center");
			centerStyle.normal.background = cent;

			upStyle.normal.background = Resources.Load<Texture2D>("GUI/SimpleHandle/up");
			upStyle.hover.background = Resources.Load<Texture2D>("GUI/SimpleHandle/upHover");
			upStyle.active.background = Resources.Load<Texture2D>("GUI/SimpleHandle/upActive");

			rotStyle.normal.background = Resources.Load<Texture2D>("GUI/SimpleHandle/rot");
			rotStyle.hover.background = Resources.Load<Texture2D>("GUI/SimpleHandle/rotHover");
			rotStyle.active.background = Resources.Load<Texture2D>("GUI/SimpleHandle/rotActive");

			moveStyle.normal.background = Resources.Load<Texture2D>("GUI/SimpleHandle/move");
			moveStyle.hover.background = Resources.Load<Texture2D>("GUI/SimpleHandle/moveHover");
			moveStyle.active.background = Resources.Load<Texture2D>("GUI/SimpleHandle/moveActive");

			iconW = cent.width;
			iconH = cent.height;

			infoStyle = new GUIStyle();

			Hide();
		}

		/// <summary>
		/// Restores all three buttons and clears the drag flags without calling PorecessEnd, so no
		/// command is pushed for a drag in progress.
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
		/// Screen-space projection of centerPos in pixels, with its origin at the bottom left and z
		/// as depth.
		/// </summary>
		Vector3 targetPos;
		Vector3 centerPos;
		/// <summary>
		/// Reports a hit only while the left button is held, on the rotate, move or lift rect; the
		/// centre marker is not tested. The point is converted to panel space first, because the
		/// rects are stored in panel coordinates.
		/// </summary>
		public override bool IsPointOver (Vector2 point){
			if(fadeValue <= 0.0f || !this.enabled || !Visible)
				return false;


			if(!Input.GetMouseButton(0))
				return false;

			bool is3DMode = Switch3DPanel.Instance.Toggle3D ;

			point = GuiToPanelPoint( point);

			bool inside = rotRect.Contains(point ); 
			inside = inside || moveRect.Contains( point);
			inside = inside || upRect.Contains(point );

			return inside;
		}

		/// <summary>
		/// The panel spans the screen below the main panel and left of the catalog panel. For
		/// example, a 1920x1080 screen with a main height of 80 and a catalog width of 300 gives
		/// (0, 80, 1620, 1000).
		/// </summary>
		public override void CalculateRect ()
		{
			int mainPanelHeight = Dranonor.BaseApp.Instance.GetMainPanelHeight();
			int width = Screen.width - Dranonor.BaseApp.Instance.GetCatalogPanelWidth();
			int height = Screen.height - mainPanelHeight;
			rcPanel = new Rect(0, mainPanelHeight, width, height);
		}


		float rotAngle;
		float deltaAngle;



		GUIStyle infoStyle;

		const float layoutAngle2D = 22;

		Vector3 moveOffset = Vector3.zero;

		Vector3 rotAnchor = Vector3.up;
		Vector3 rotAxis = Vector3.up;
		BaseObject target ;
		bool visible;

		/// <summary>
		/// Runs each GUI pass: visibility test, projection, icon layout or drag tracking, button
		/// handling, release handling, then applying this frame's delta.
		/// </summary>
		public override void DrawGUI ()
		{
			// A POS_POINT target always shows the handle. Otherwise the selection must be
			// non-empty, no rectangle select or camera control may be running, and the current
			// state must be SelectState.
			if(!(target != null && target.ClsID == TYPE_DEF.POS_POINT) &&
			   (Selector.Instance.SelectedList.Count == 0 || Selector.Instance.drawRectangle || OrbitCamera.Instance.isControlling || !StateManager.Instance.CompareCurState("SelectState")))
			{
				Visible = false;
				return;
			}

			Visible = true;

			var tempPos = Camera.main.WorldToScreenPoint(centerPos);
			// A negative z means the point is behind the camera, so x is pushed far off-screen to
			// move the icons out of view.
			if(tempPos.z < 0f)
			{
				tempPos.x = 1E+5f;
			}

			if(!Mathf.Approximately(tempPos.x, targetPos.x) ||
			    !Mathf.Approximately(tempPos.y, targetPos.y)){
				targetPos = tempPos;
			}

			bool is3DMode = Switch3DPanel.Instance.Toggle3D ;

			float layoutAngleValue;

			layoutAngleValue = is3DMode ? layoutAngle : layoutAngle2D;



			// Signed degrees the mouse has swept around rotCenter since the last frame; it stays 0
			// when no rotation drag is running.
			float stepAngle = 0;
			// During a lift only the y of upRect follows the mouse; its x stays where the drag
			// began.
			if(doingUp)
			{
				// Input.mousePosition has its origin at the bottom left and GUI at the top left,
				// so y is flipped before the panel conversion.
				var mouse = GuiToPanelPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
				upRect.y = upRect.y + mouse.y - startMouse.y;

				startMouse =mouse;
			}
			else if(doingMove)
			{
				var mouse = GuiToPanelPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
				moveRect.x = moveRect.x + mouse.x - startMouse.x;
				moveRect.y = moveRect.y + mouse.y - startMouse.y;

				startMouse =mouse;
			}
			else if(doingRot)
			{
				var mouse = GuiToPanelPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
				Vector2 vDelta = prevMouse - rotCenter;
				Vector2 vCurr = mouse -  rotCenter;

				if(vDelta != vCurr)
				{
					// Vector2.Angle is unsigned (0 to 180), so the sign comes from the z of the
					// cross product. For example, prev (1,0) and current (0,1) give z = 1 and a
					// step of +90, a clockwise turn on the y-down GUI screen.
					stepAngle = Vector2.Angle(vDelta, vCurr);

					Vector3 rst = Vector3.Cross(new Vector3(vDelta.x, vDelta.y, 0),new Vector3(vCurr.x,vCurr.y,0));
					if(rst.z < 0)
					{
						stepAngle *=-1;
					}	
				}	

				prevMouse =mouse;

				// deltaAngle collects the sweep until the rotation step below uses it, which may
				// take only whole 30 degree parts.
				deltaAngle += stepAngle;


				// Places the rotate icon on the circle at the press angle plus the sweep. Adding
				// 90 plus the layout angle matches the resting layout: with 45 and r 60, a sweep
				// of 0 gives 135 degrees, an offset of (-42.4, 42.4).
				var startVec2 = startMouse - rotCenter;
				float startAngle = Vector2.Angle(startVec2, vCurr);
				Vector3 rst2 = Vector3.Cross(startVec2,vCurr);
				if(rst2.z < 0)
				{
					startAngle *= -1;
				}

				startAngle  += 90 + layoutAngleValue;

				startAngle *= Mathf.Deg2Rad;					
				Vector2 v = rotCenter + new Vector2( rotRadius * Mathf.Cos(startAngle), rotRadius * Mathf.Sin(startAngle));
				rotRect = new Rect(v.x - iconW/2f, v.y - iconH /2f, iconW, iconH);
			}
			else{
				// Resting layout, with the projected centre flipped into panel space. With a 3D
				// centre at (500, 300), the rotate icon is centred at (457.6, 342.4) and lift at
				// (542.4, 342.4), both below it on screen; move is centred at x 500 at the same
				// height as rotate.
				var mouse = new Vector2( targetPos.x, Screen.height - targetPos.y - PanelRect.y);
				float r = rotRadius;
				float angle = Mathf.Deg2Rad * layoutAngleValue;
				Vector2 v = new Vector2(  Mathf.Sin(-angle) * r, Mathf.Cos(-angle)* r) + mouse;
				rotRect =new Rect(v.x - iconW / 2f, v.y - iconH / 2f, iconW, iconH);


				v = new Vector2( Mathf.Sin(angle) * r, Mathf.Cos(angle)* r) + mouse;
				upRect =new Rect(v.x - iconW / 2f, v.y - iconH / 2f, iconW, iconH);

				moveRect = new Rect(mouse.x - iconW * 0.5f ,rotRect.y, iconW, iconH);
				// In 2D the lift button is never drawn, so the move button takes its slot.
				if(!is3DMode)
				{					
					moveRect = upRect;
				}
			}

			if(is3DMode && showUp)
			{
				// RepeatButton returns true every frame while held, so the doingUp check makes the
				// start block run once per drag.
				if(GUI.RepeatButton(upRect, new GUIContent(string.Empty, Language.get("拖动调整上下位置")), upStyle) )
				{
					if(doingUp == false && Input.GetMouseButton(0))
					{
						doingUp = true;
						showUp =true;
						showRot =false;
						showMove = false;


						startMouse = GuiToPanelPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
						startPos = targetPos;

						MiniMenu.Instance.Show(false);

						heightValue = 0.0f;

						// The three points define a vertical plane through the centre that
						// contains the up axis and the horizontal direction Cross(up, camera
						// forward). Later lift frames take height deltas from successive picks on
						// this plane.
						var planeCenter = centerPos;
						var normal = planeCenter + Vector3.up;
						var dir = Vector3.Cross(Vector3.up, Camera.main.transform.forward);

						pickPlane = new Plane(planeCenter, normal, dir + planeCenter);
						pickStart = Mouse.PickupPoint(pickPlane, startPos);

						
						ProcessStart();
					}
				}

				if(doingUp)
				{
					// When target is null, SelectedList[0] exists, because the visibility test
					// above demands a non-empty selection in that case.
					string str = string.Format("{0}：{1,6:F1}", Language.get("离地高度"), 
					                           target != null ? target.transform.position.y: Selector.Instance.SelectedList[0].transform.position.y );
					GUI.Label(new Rect(upRect.x - 30, upRect.y + upRect.height, 200, upRect.height), str, infoStyle);
				}

			}

			if(showMove)
			{
				if(GUI.RepeatButton(moveRect, new GUIContent(string.Empty, Language.get("拖动调整位置")), moveStyle) )
				{
					if(doingMove == false && Input.GetMouseButton(0))
					{
						doingMove = true;

						showMove = true;
						showUp =false;
						showRot = false;

						startMouse = GuiToPanelPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
						startPos = targetPos;
						
						MiniMenu.Instance.Show(false);
						
						
						moveOffset = Vector3.zero;
						// Moves are picked on the horizontal plane y = 0, and each frame adds the
						// difference between successive picks.
						pickPlane = new Plane(Vector3.up, Vector3.zero);
						pickStart = Mouse.PickupPoint(pickPlane, startPos);
						
						ProcessStart();
					}
				}

				if(doingMove)
				{
					string str = string.Format("{0}：({1,6:F1}, {2,6:F1})", Language.get("移动"),  
					                           moveOffset.x, moveOffset.z );
					GUI.Label(new Rect(moveRect.x - 30, moveRect.y + moveRect.height, 200, moveRect.height), str, infoStyle);
				}
			}


			if(showRot)
			{
				if(doingRot)
				{
					// Shows the absolute accumulated angle modulo 360, so -400 is shown as 40.
					string str = string.Format("{0}：{1,3:F0}", Language.get("旋转角度"), Mathf.Abs(rotAngle) % 360 );
					GUI.Box(centerRect, string.Empty, centerStyle);
					
					GUI.Label(new Rect(centerRect.x - 20, centerRect.y + centerRect.height, 200, centerRect.height), str, infoStyle);
				}
				else if(heighLight)
				{
					GUI.Box(centerRect, string.Empty, centerStyle);		
				}



				bool cloked = false;
				if(doingRot)
				{
					cloked = GUI.RepeatButton(rotRect, new GUIContent(string.Empty, Language.get("拖动调整旋转角度")), rotStyle );
				}
				else
				{
					cloked = GUI.RepeatButton(rotRect, new GUIContent(string.Empty, Language.get("拖动调整旋转角度")), rotStyle );
				}
				if(cloked)
				{
					if(doingRot == false && Input.GetMouseButton(0))
					{
						doingRot = true;
						showMove = false;
						showRot = true;
						showUp =false;

						startMouse = GuiToPanelPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
						prevMouse = startMouse;
						
						// The rotation pivot is the world centre of the selection, not centerPos.
						startPos = Selector.Instance.CalculateSelectedCenter();
						
						rotCenter = new Vector2(targetPos.x, Screen.height - targetPos.y- PanelRect.y);
						// The centre marker is half the icon size and centred on rotCenter.
						centerRect = new Rect(rotCenter.x - iconW/4f, rotCenter.y - iconH/4f, iconW/ 2f, iconH/2f);

						MiniMenu.Instance.Show(false);
						
						// Both accumulators restart, so the label and the final CmdRotation cover
						// only this drag.
						deltaAngle = 0.0f;
						rotAngle = 0.0f;

						rotAnchor = startPos;
						rotAxis = Vector3.up;
						
						ProcessStart();
					}
				}

				// GUI.tooltip holds the tooltip of the control under the mouse. When it equals
				// "rot", the centre marker is drawn on later frames and its position is refreshed.
				if(GUI.tooltip.Equals("rot")){
					heighLight = true;
					
					rotCenter = new Vector2(targetPos.x, Screen.height - targetPos.y- PanelRect.y);
					centerRect = new Rect(rotCenter.x - iconW/4f, rotCenter.y - iconH/4f, iconW/ 2f, iconH/2f);
				}
				else{
					heighLight = false;
				}
				
			}

			if(Input.GetMouseButtonUp(0))
			{
				// PorecessEnd must run before the flags are cleared, because it reads doingUp,
				// doingMove and doingRot to choose which commands to push.
				if(doingUp || doingRot || doingMove)
				{
					PorecessEnd();

					doingUp = false;
					doingRot = false;
					doingMove = false;
					showUp = true;
					showRot =true;
					showMove = true;

					MiniMenu.Instance.UpdateWorldPos();
					MiniMenu.Instance.Show(true);
                    
                    // ProcessStart turned canUpdate off on selected video probes; here the whole
                    // selection is handed to VideoProbe.ProcessVideoProbe.
                    ProcessVideoProbe(Selector.Instance.SelectedList);
				}
			}


			if(doingUp)
			{
				// Each frame's height change is the difference from the previous pick. heightValue
				// sums these into the total that PorecessEnd records.
				var v = Mouse.PickupPoint(pickPlane, startPos);
				var deltaH = v.y - pickStart.y;
				pickStart = v;
				ProcessUp(deltaH);
				heightValue += deltaH;
			}
			
			if(doingMove)
			{
				var v = Mouse.PickupPoint(pickPlane, startPos);
				var p = v - pickStart;
				pickStart = v;
				
				ProcessMove(p);
				moveOffset += p;
			}

			if(doingRot)
			{
				float deltaRot = 0;
				// With Shift held, only whole 30 degree steps are applied and the rest stays in
				// deltaAngle. For example, 75 applies 60 and keeps 15, while exactly 30 waits for
				// more movement. Without Shift, the whole sweep is applied.
				if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) )
				{
					while(deltaAngle > 30.0f)
					{
						deltaRot += 30;
						deltaAngle -= 30;
					}
					
					while(deltaAngle < -30.0f)
					{
						deltaRot -= 30;
						deltaAngle += 30;
					}
				}
				else 
				{
					deltaRot = deltaAngle;
					deltaAngle = 0.0f;
				}

				ProecessRot(rotAnchor, rotAxis, deltaRot);
				// rotAngle is the running total shown in the label and pushed as CmdRotation.
				rotAngle += deltaRot;

			}

            // The tooltip is only forwarded while the left button is up, so it does not change
            // mid-drag.
            if (!Input.GetMouseButton(0))
            {
                TooltipPanel.Instance.ToolTip = GUI.tooltip.ToString();
            }
		

		}

		Vector3 pickStart;
		Plane pickPlane;
		float heightValue;

		/// <summary>
		/// Parameters of a Text3D target captured when a drag starts; PorecessEnd pairs them with
		/// the values after the drag in CmdChangeTextParam.
		/// </summary>
		Dictionary<string, object> text3DParamMap;
		/// <summary>
		/// Called once when a drag starts. It stops selected video probes from updating and takes
		/// the Text3D snapshot.
		/// </summary>
		void ProcessStart()
		{


			var objs = Selector.Instance.SelectedList;
			for (int i=0;i< objs.Count; ++i)
			{
				var obj = objs[i];
				if(obj.ClsID == TYPE_DEF.VIDEOPROBE)
				{
					var p = obj as Dranonor.VideoProbe;
					p.canUpdate = false;
				}
			}

			if(target != null)
			{
				if(target.ClsID == TYPE_DEF.TEXT_3D)
				{
					var text3D = target as Text3D;
					text3DParamMap=	text3D.GetParamInfo();
				}
			}
		}




		/// <summary>
		/// Branch order matters: a null target, or one tagged Placement, PlacementGroup, Facade or
		/// Loft, lifts every selected object. Only after that is the target's class id checked.
		/// </summary>
		void ProcessUp(float deltaH)
		{
			if(target == null || target.TagString == "Placement" || target.TagString == "PlacementGroup" || target.TagString == "Facade" ||target.CompareTag("Loft") )
			{
				for (int i=0;i< Selector.Instance.SelectedList.Count; ++i)
				{
					var obj = Selector.Instance.SelectedList[i];
					obj.transform.Translate(0,deltaH, 0, Space.World);
				}
			}
			else if(target.ClsID == TYPE_DEF.LOFT_POINT)
			{
				LoftPoint point = target as LoftPoint;
				var pos = point.GetPosition();

				// Route points move the point, rebuild the parent shape, then report the new
				// position to MoveRoutePointState.
				point.SetPosition( pos + new Vector3(0,deltaH,0));
				
				Loft loft = point.ParentObject as Loft;
				loft.Build();

				var routeState = StateManager.Instance.GetState("MoveRoutePointState") as MoveRoutePointState;
				routeState.CheckPointInWhichPlanUpdate( point.GetPosition() );
			}
			else if(target.ClsID == TYPE_DEF.CURVELINE_POINT || target.ClsID == TYPE_DEF.CURVELINECONTROL_POINT)
			{
				CurveLinePoint point = target as CurveLinePoint;
				var oldPos = point.GetPosition();

				var newPos = oldPos + new Vector3(0, deltaH, 0);
				point.SetPosition( newPos );

				CurveLine line = point.ParentObject as CurveLine;
				line.RefreshVeticesByPoints();
				line.Build();

				var routeState = StateManager.Instance.GetState("MoveRoutePointState") as MoveRoutePointState;
				routeState.CheckPointInWhichPlanUpdate( point.GetPosition() );
			}
			else if(target.ClsID == TYPE_DEF.CURVE_LINE
			        || target.ClsID == TYPE_DEF.CURVE_LINE_TEST
			        || target.ClsID == TYPE_DEF.CURVE_LINE_LAMP)
			{
				CurveLine line = target as CurveLine;
				var pos = line.transform.position;

				var newPos = pos + new Vector3(0, deltaH, 0);
				line.transform.position = newPos;
			}
			else if(target.ClsID == TYPE_DEF.POS_POINT)
			{
				var pos = target as PosPoint;
				pos.transform.Translate(0,deltaH, 0, Space.World);

				// updateFunc is optional and, when set, is called with the point's index after
				// each step.
				if(pos.updateFunc != null)
					pos.updateFunc(21, pos.index, pos);	
			}
			else if(target.ClsID == TYPE_DEF.TEXT_3D)
			{
				var text3D = target as Text3D;
				// A Text3D lifts through its Suspend value and is rebuilt, not translated.
				text3D.Suspend += deltaH;
				text3D.Build();
			}
		}

		/// <summary>
		/// Same dispatch as ProcessUp, with a full world offset; a Text3D is moved through
		/// SetPosition.
		/// </summary>
		void ProcessMove(Vector3 deltaOffset)
		{
			if(target == null|| target.TagString == "Placement" || target.TagString == "PlacementGroup" || target.TagString == "Facade" ||target.CompareTag("Loft") )
			{
				for (int i=0;i< Selector.Instance.SelectedList.Count; ++i)
				{
					var obj  = Selector.Instance.SelectedList[i];
					obj.transform.Translate(deltaOffset, Space.World);
				}
			}
			else if(target.ClsID == TYPE_DEF.LOFT_POINT)
			{
				LoftPoint point = target as LoftPoint;
				var oldPos = point.GetPosition();

				point.SetPosition(oldPos + deltaOffset);
				
				Loft loft = point.ParentObject as Loft;
				loft.Build();

				var routeState = StateManager.Instance.GetState("MoveRoutePointState") as MoveRoutePointState;
				routeState.CheckPointInWhichPlanUpdate( point.GetPosition() );
			}
            //线型
			else if(target.ClsID == TYPE_DEF.CURVE_LINE
			        || target.ClsID == TYPE_DEF.CURVE_LINE_TEST
			        || target.ClsID == TYPE_DEF.CURVE_LINE_LAMP)
			{
				CurveLine line = target as CurveLine;
				var pos = line.transform.position;
				var newPos = pos + deltaOffset;
				line.transform.position = newPos;
			}
            //线型点
			else if(target.ClsID == TYPE_DEF.CURVELINE_POINT || target.ClsID == TYPE_DEF.CURVELINECONTROL_POINT)
			{
				CurveLinePoint point = target as CurveLinePoint;
				var oldPos = point.GetPosition();
				
				var newPos = oldPos + deltaOffset;
				point.SetPosition( newPos );
				
				CurveLine line = point.ParentObject as CurveLine;
				line.RefreshVeticesByPoints();
				line.Build();
				
				var routeState = StateManager.Instance.GetState("MoveRoutePointState") as MoveRoutePointState;
				routeState.CheckPointInWhichPlanUpdate( point.GetPosition() );
			}
			else if(target.ClsID == TYPE_DEF.POS_POINT)
			{
				var pos = target as PosPoint;
				pos.transform.Translate(deltaOffset, Space.World);
				
				if(pos.updateFunc != null)
					pos.updateFunc(21, pos.index, pos);	
			}
			else if(target.ClsID == TYPE_DEF.TEXT_3D)
			{
				var	textPoint = target as Text3D ;
				
				textPoint.SetPosition( textPoint.GetPosition() + deltaOffset);
			}
		}

		/// <summary>
		/// Rotates the whole selection around the anchor for a null target or the Placement,
		/// PlacementGroup or Facade tags; a Text3D gains Y rotation. Other targets do not rotate.
		/// </summary>
		void ProecessRot(Vector3 anchor, Vector3 axis, float angle)
		{
			if(target == null|| target.TagString == "Placement" || target.TagString == "PlacementGroup" || target.TagString == "Facade")
			{
				for (int i=0;i< Selector.Instance.SelectedList.Count; ++i)
				{
					var obj  = Selector.Instance.SelectedList[i];
					obj.transform.RotateAround(anchor, axis, angle);
				}
			}
			else if(target.ClsID == TYPE_DEF.TEXT_3D)
			{
				var text3D = target as Text3D;
				text3D.RotateY += angle;
				text3D.Build();
			}
			
		}

		/// <summary>
		/// Objects were already changed live, and this records the drag's totals (heightValue,
		/// moveOffset, rotAngle) as commands for the target's kind. When a deploy is running, it
		/// also fires DeployObjects.
		/// </summary>
		void PorecessEnd()
		{

			if(target == null|| target.TagString == "Placement" || target.TagString == "PlacementGroup" || target.TagString == "Facade" || target.CompareTag("Loft"))
			{
				if(doingUp)
				{
					CommandManager.Instance.Push(
						new CmdMovePositon(Selector.Instance.SelectedList,new Vector3(0, heightValue, 0)));
				}

				// No rotation command is pushed for a Loft-tagged target.
				if(doingRot && (target == null || !target.CompareTag("Loft")))
				{
					CommandManager.Instance.Push( new CmdRotation(Selector.Instance.SelectedList, rotAnchor, rotAxis, rotAngle));						
				}
				
				if(doingMove)
				{
					CommandManager.Instance.Push( new CmdMovePositon(Selector.Instance.SelectedList, moveOffset));						
				}

				if(doingUp || doingRot || doingMove)
				{
					if(DeployManager.Instance && DeployManager.Instance.IsDeploying)
					{
						EventManager.Instance.FireEvent(null, Dranonor.EventType.DeployObjects, new EventParamsDeployObjects(Selector.Instance.SelectedList));
					}
				}
			}
			else if(target.ClsID == TYPE_DEF.LOFT_POINT)
			{
				LoftPoint point = target as LoftPoint;
				var currPos = point.GetPosition();
				if(doingUp)
				{
					CommandManager.Instance.Push(new CmdMoveLoftPoint(point, new Vector3(0, heightValue, 0)));						
				}
				
				if(doingMove)
				{
					CommandManager.Instance.Push(new CmdMoveLoftPoint(point, moveOffset));						
				}

				// DeployManager.Instance is tested as a Unity object before IsDeploying is read.
				if(DeployManager.Instance && DeployManager.Instance.IsDeploying)
				{
					EventManager.Instance.FireEvent(null, Dranonor.EventType.DeployObjects,
					                                     new EventParamsDeployObjects( new List<BaseObject>{target} ));
				}


				// Route point drags end by clearing the position reported during ProcessUp and
				// ProcessMove.
				var routeState = StateManager.Instance.GetState("MoveRoutePointState") as MoveRoutePointState;
				routeState.ClearPointInWhichPlanUpdate();
			}
			else if(target.ClsID == TYPE_DEF.CURVE_LINE 
			        || target.ClsID == TYPE_DEF.CURVE_LINE_TEST
			        || target.ClsID == TYPE_DEF.CURVE_LINE_LAMP)
			{
				var line = target as  CurveLine; 
				var currPos = line.transform.position;
				if(doingUp)
				{
					CommandManager.Instance.Push(new CmdMoveCurveLine(line, new Vector3(0, heightValue, 0)));						
				}
				
				if(doingMove)
				{
					CommandManager.Instance.Push(new CmdMoveCurveLine(line, moveOffset));						
				}

				if(DeployManager.Instance && DeployManager.Instance.IsDeploying)
				{
					EventManager.Instance.FireEvent(null, Dranonor.EventType.DeployObjects,
					                                     new EventParamsDeployObjects( new List<BaseObject>{target} ));
				}
			}
			else if(target.ClsID == TYPE_DEF.CURVELINE_POINT 
			        || target.ClsID == TYPE_DEF.CURVELINECONTROL_POINT)
			{
				var point = target as CurveLinePoint; 
				
				if(doingUp)
				{
					CommandManager.Instance.Push(new CmdMoveCurveLinePoint(point, new Vector3(0, heightValue, 0)));						
				}
				
				if(doingMove)
				{
					CommandManager.Instance.Push(new CmdMoveCurveLinePoint(point, moveOffset));						
				}

				if(DeployManager.Instance && DeployManager.Instance.IsDeploying)
				{
					EventManager.Instance.FireEvent(null, Dranonor.EventType.DeployObjects,
					                                     new EventParamsDeployObjects( new List<BaseObject>{target} ));
				}

				var routeState = StateManager.Instance.GetState("MoveRoutePointState") as MoveRoutePointState;
				routeState.ClearPointInWhichPlanUpdate();
			}
			else if(target.ClsID == TYPE_DEF.POS_POINT)
			{
				var point = target as PosPoint; 
				if(doingUp)
				{
					// POS_POINT totals go through Execute rather than Push.
					CommandManager.Instance.Execute(new CmdMovePosPoint(point,new Vector3(0, heightValue, 0)));						
				}
				
				if(doingMove)
				{
					CommandManager.Instance.Execute(new CmdMovePosPoint(point, moveOffset));			
				}

				if(DeployManager.Instance && DeployManager.Instance.IsDeploying)
				{
					EventManager.Instance.FireEvent(null, Dranonor.EventType.DeployObjects,
					                                     new EventParamsDeployObjects( new List<BaseObject>{target} ));
				}
				
			}
			else if(target.ClsID == TYPE_DEF.TEXT_3D)
			{
				var text3D = target as Text3D; 
				if(doingMove)
				{
					CommandManager.Instance.Push(new CmdMove3DText(text3D.ID, moveOffset));						
				}
				
				// Lift and rotation both change Text3D parameters, so both are recorded as one
				// before and after parameter command.
				if(doingRot ||  doingUp)
				{
					CommandManager.Instance.Push(
						new CmdChangeTextParam(text3D.ID,text3DParamMap, text3D.GetParamInfo()));					
				}
			}
			
			if(doingUp || doingMove || doingRot)
			{
				// Any finished drag marks the selection dirty.
				Selector.Instance.HasDirty = true;
			}

		}

		/// <summary>
		/// 视频探针
		/// </summary>
		/// <param name="objs"></param>
        private void ProcessVideoProbe(List<BaseObject> objs)
        {
            // Copies the objects into a queue in selection order.
            Queue<BaseObject> coneQueue = new Queue<BaseObject>();
            for (int i = 0; i < objs.Count; i++)
            {
                coneQueue.Enqueue(objs[i]);
            }
            VideoProbe.ProcessVideoProbe(coneQueue);
        }
	}
}
