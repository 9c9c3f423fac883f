/*
 * A transform gizmo for Unity that lets the user move, scale or rotate one or more selected
 * GameObjects by dragging handle parts with the left mouse button. It does not move the targets
 * itself: each frame's mouse input is turned into a TransParam and passed to the BeginDrag,
 * UpdateDrag and EndDrag events, with a helper transform that fixes the drag frame. UpdateProcess
 * must be called each frame by the owner: it reads hotkeys, hides handles that point at the
 * camera, raycasts the "CtrlHandle" layer, and runs the drag for the current mode. LateUpdate
 * places the gizmo at the centre of the targets and draws it through a second camera so its size
 * on screen stays the same.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Dranonor{

public class CtrlHandle : MonoBehaviour {
	/// <summary>
	/// Anchor, AMove and ARot form a separate mode family that SetTransMode keeps when Move or Rot
	/// is asked for; dragging in these modes does nothing in UpdateProcess.
	/// </summary>
	public enum TransMode { None=0, Move, Rot, Zoom, Anchor, AMove, ARot }
	public enum ReferAxis { Free, X, Y, Z, XY, XZ, YZ, XYZ }
	public enum ReferSpace { Self=0, World, View, ReferPlane}

	/// <summary>
	/// Results sent with the drag events: offset is the move in rawTrans local axes, zoom holds the
	/// per-axis scale factors, point, axis and angle describe the rotation measured from the drag
	/// start, and rotAngle sums the rotation frame by frame so it can pass 180 degrees.
	/// </summary>
	public struct TransParam {
		public Vector3 offset;
		public Vector3 zoom;
		public Vector3 point;
		public Vector3 axis;
		public float angle;
		public float rotAngle;
	}

	public TransMode transMode = TransMode.Rot;
	public ReferAxis referAxis;
	public ReferSpace referSpace;
	public GameObject referPlane;
	
	public Transform worldTrans;	
	/// <summary>
	/// Events get the target list, the mode, a copy of transParam (it is a struct) and rawTrans,
	/// whose position and rotation set the frame the values are expressed in.
	/// </summary>
	public delegate void DragHander(List<GameObject> objs, TransMode transMode, TransParam transParam, Transform referTrans);
	public event DragHander BeginDrag;
	public event DragHander EndDrag;
	public event DragHander UpdateDrag;

	/// <summary>
	/// Plane fixed at the drag start; each frame the mouse ray is intersected with it to find the
	/// dragged point.
	/// </summary>
	private Plane dragPlane = new Plane();
	private bool isDrag = false;
	private Transform rawTrans;
	/// <summary>
	/// Holds a screen position for uniform zoom, a rawTrans-local point for move and axis zoom, and
	/// a world point for rotation.
	/// </summary>
	private Vector3 startPos;
	private TransParam transParam = new TransParam();
	/// <summary>
	/// Tangent at the start point in the positive rotation direction, used to give a sign to the
	/// unsigned angles from Vector3.Angle.
	/// </summary>
	private Vector3 rotDir;
	private Vector3 prevRotDir;
	private Vector3 prevRotPos;

	/// <summary>
	/// Pose the gizmo follows; SetAnchor fills it from the targets and LateUpdate applies it.
	/// </summary>
	private Vector3 anchorPos;
	private Quaternion anchorRot;
	private Vector3 anchorOffsetPos;
	private Vector3 anchorOffsetRot;

	private GameObject xMove;
	private GameObject yMove;
	private GameObject zMove;

	private GameObject xZoom;
	private GameObject yZoom;
	private GameObject zZoom;
	private GameObject xyzZoom;

	private GameObject xAxis;
	private GameObject yAxis;
	private GameObject zAxis;

	private GameObject xRot;
	private GameObject yRot;
	private GameObject zRot;

	private GameObject xOrbit;
	private GameObject yOrbit;
	private GameObject zOrbit;

	private GameObject[] moveArr;
	private GameObject[] zoomArr;
	private GameObject[] axisArr;
	private GameObject[] rotArr;
	private GameObject[] orbitArr;

	public GameObject handles;
	public Camera cam;
	/// <summary>
	/// The handle part now tinted yellow and enlarged, or null; only one part is highlighted at a
	/// time.
	/// </summary>
	protected GameObject highLightObj;

	public float zoomAllSpeed = 0.01f;

	public Texture2D zoomCursorIcon;
	public Texture2D moveCursorIcon;
	public Texture2D rotCursorIcon;

	/// <summary>
	/// The camera's left-button input setting saved when a drag starts, so it can be restored when
	/// the button is released.
	/// </summary>
	private bool CamEnableLBInput;
	private List<GameObject> target = new List<GameObject>();  //兼容传入多个对象
	
	protected Color restoreColor = Color.white;
	/// <summary>
	/// Cursor hot spot in pixels, used for all three custom cursor icons.
	/// </summary>
	private Vector2 cursorHotSpot = new Vector2(16f, 16f);

	/// <summary>
	/// The single axis whose handles UpdateHandle has moved to the hidden layer because they point
	/// at the camera, or Free when none is.
	/// </summary>
	private ReferAxis orthAxis = ReferAxis.Free;    // 仅仅用于模型展示的单轴锁定
	

	/// <summary>
	/// Set in Awake, so if several instances exist the last to wake is the one returned.
	/// </summary>
	public static CtrlHandle Instance {
		get;
		private set;
	}
	
	// 射线是否点中handle
	public bool IsPicked() {
		// Returns true only when the gizmo is active and the mouse ray hits a collider on the
		// "CtrlHandle" layer; frozen parts sit on another layer and are not picked.
		if (Instance.IsShow()) {
			Ray ray = Instance.cam.ScreenPointToRay(Input.mousePosition);
			RaycastHit hitInfo;
			if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, 1 << LayerMask.NameToLayer("CtrlHandle"))) {
				return true;
			}
		}
		return false;
	}

	// 是否正在拖动handle
	public bool IsDraging(){
		return isDrag;
	}

	/// <summary>
	/// Collects each object's GameObject and passes the list on to the other overload.
	/// </summary>
	public void SetTargets(List<BaseObject> boList)
	{
		List<GameObject> objList = new List<GameObject> ();
		for (int i = 0; i < boList.Count; i++) 
		{
			objList.Add(boList[i].gameObject);
		}
		SetTargets (objList);	
	}
	
	public void SetTargets(List<GameObject> objs) 
	{
		// The caller's list is kept by reference, so later edits to it change the targets.
		target = objs;
		
		// With no targets the gizmo is hidden; otherwise it is shown and the anchor is moved to
		// the new targets at once, before the next LateUpdate.
		if(target.Count == 0)
			Show(false);
		else {
			Show(true);
			SetAnchor();
		}	
	}

        public bool IsShow()
        {
            return gameObject.activeSelf;
        }

        public void Show(bool show) 
	{
		gameObject.SetActive(show);
	}
	
	public void SetTransMode(string cmd) 
	{		
		// A string not listed here leaves the mode unchanged.
		switch(cmd) {
			case "None":
				transMode = TransMode.None;
				break;
			// In the anchor family, Move becomes AMove and Rot becomes ARot, so the mode stays in
			// that family.
			case "Move":
				if(transMode == TransMode.Anchor || transMode == TransMode.AMove || transMode == TransMode.ARot)
					transMode = TransMode.AMove;
				else
					transMode = TransMode.Move;
				break;
			case "Rot":
				if(transMode == TransMode.Anchor || transMode == TransMode.AMove || transMode == TransMode.ARot)
					transMode = TransMode.ARot;
				else
					transMode = TransMode.Rot;
				break;
			case "Zoom":
				transMode = TransMode.Zoom;
				break;
		}
	}
	
	//冻结指定操作轴的操作
	public void FreezeAxis(ReferAxis axis, bool bMove, bool bZoom,  bool bRot) 
	{
		// Parts are frozen by moving them to the "RenderHide" layer: they stay active, but the
		// "CtrlHandle" raycasts no longer hit them.
		int hideLayer = LayerMask.NameToLayer("RenderHide");

		// ax picks entries of moveArr, axisArr and zoomArr (0 is X, 1 is Y, 2 is Z); ax_r picks
		// the rotation rings of the other axes, which are seen edge-on when the frozen axis points
		// at the camera.
		int[] ax;
		int[] ax_r;
		switch(axis) {
			case ReferAxis.X:
				ax = new int[]{0};
				ax_r = new int[]{1, 2};
				break;
			case ReferAxis.Y:
				ax = new int[]{1};
				ax_r = new int[]{0, 2};
				break;
			case ReferAxis.Z:
				ax = new int[]{2};
				ax_r = new int[]{0, 1};
				break;
			case ReferAxis.XY:
				ax = new int[]{0, 1};
				ax_r = new int[]{2};
				break;
			case ReferAxis.XZ:
				ax = new int[]{0, 2};
				ax_r = new int[]{1};
				break;
			case ReferAxis.YZ:
				ax = new int[]{1, 2};
				ax_r = new int[]{0};
				break;
			case ReferAxis.XYZ:
				ax = new int[]{0, 1, 2};
				ax_r = new int[]{0, 1, 2};
				break;
			default:
				return;
		}

		for(int i = 0; i < ax.Length; i++) {
			if(bMove)
			{
				moveArr[ax[i]].layer = hideLayer;
				axisArr[ax[i]].layer = hideLayer;
			}
			if(bZoom)
				zoomArr[ax[i]].layer = hideLayer;
		}
		if(bRot)
		{
			for(int i = 0; i < ax_r.Length; i++)
				rotArr[ax_r[i]].layer = hideLayer;
		}
	}
	
	//解冻指定操作轴的操作
	public void UnfreezeAxis(ReferAxis axis, bool bMove, bool bZoom,  bool bRot) 
	{
		// Mirrors FreezeAxis with the same index tables, putting the parts back on the
		// "CtrlHandle" layer so they can be picked again.
		int handleLayer = LayerMask.NameToLayer("CtrlHandle");

		int[] ax;
		int[] ax_r;
		switch(axis) {
			case ReferAxis.X:
				ax = new int[]{0};
				ax_r = new int[]{1, 2};
				break;
			case ReferAxis.Y:
				ax = new int[]{1};
				ax_r = new int[]{0, 2};
				break;
			case ReferAxis.Z:
				ax = new int[]{2};
				ax_r = new int[]{0, 1};
				break;
			case ReferAxis.XY:
				ax = new int[]{0, 1};
				ax_r = new int[]{2};
				break;
			case ReferAxis.XZ:
				ax = new int[]{0, 2};
				ax_r = new int[]{1};
				break;
			case ReferAxis.YZ:
				ax = new int[]{1, 2};
				ax_r = new int[]{0};
				break;
			case ReferAxis.XYZ:
				ax = new int[]{0, 1, 2};
				ax_r = new int[]{0, 1, 2};
				break;
			default:
				return;
		}

		for(int i = 0; i < ax.Length; i++) {
			if(bMove)
			{
				moveArr[ax[i]].layer = handleLayer;
				axisArr[ax[i]].layer = handleLayer;
			}
			if(bZoom)
				zoomArr[ax[i]].layer = handleLayer;
		}
		if(bRot)
		{
			for(int i = 0; i < ax_r.Length; i++)
				rotArr[ax_r[i]].layer = handleLayer;
		}
	}

	//冻结指定操作类型的操作
	public void FreezeTransform(TransMode mode) 
	{
	}

	public bool UpdateProcess() {
		// Returns true when the gizmo did not use the mouse this frame and false while a drag is
		// running or has just ended.
		if(target.Count == 0) {
                        return true;
		}

		// Hotkeys and axis freezing run before the raycast, so parts hidden this frame can't be
		// picked by it.
		ProcessKeyCode();
		
		UpdateHandle();

		bool LBDown = Input.GetMouseButtonDown(0);
		bool LBUp = Input.GetMouseButtonUp(0);

		Vector3 mousePos = Input.mousePosition;

		// 判断鼠标是不是点中了handle
		Ray ray = cam.ScreenPointToRay(mousePos);
		RaycastHit hitInfo;
		// Only the "CtrlHandle" layer is tested, so scene objects in front of the gizmo do not
		// block it.
		if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, 1 << LayerMask.NameToLayer("CtrlHandle"))) {
			if(hitInfo.collider) {
				// handle高亮显示
				if(!isDrag) HighLightHandle(hitInfo.collider.name, hitInfo.transform);

				// 点中才需要Hold住
				if(LBDown) {
					// HoldHandle sets the axis, mode, drag plane and start point before the flag
					// is set, so the drag code has a valid start on the next frame.
					HoldHandle(hitInfo.collider.name, hitInfo.point);
					isDrag = true;
					// The camera's left-button input is turned off while dragging so the same drag
					// does not also orbit the view.
					CamEnableLBInput = OrbitCamera.Instance.enableLBInput;
					OrbitCamera.Instance.enableLBInput = false;
				}
			}
			else
				LostLightHandle();
		}
		else if (!isDrag)
		{
			LostLightHandle();
		}

		// 如果鼠标抬起
		if(LBUp && isDrag) {
			// The end event gets the transParam from the last update, and the camera's saved input
			// setting is restored.
			isDrag = false;
			if(EndDrag != null) EndDrag(target, transMode, transParam, rawTrans);
			OrbitCamera.Instance.enableLBInput = CamEnableLBInput;
			return false;
		}

		// 根据拖动参数处理对象的变换
		if(isDrag) {
			switch(transMode) {
				case TransMode.Move:
					DragMoveTarget();
					break;
				case TransMode.Zoom:
					DragZoomTarget();
					break;
				case TransMode.Rot:
					DragRotateTarget();
					break;
				case TransMode.Anchor:
					break;
				case TransMode.AMove:
					DragMoveAnchor();
					break;
				case TransMode.ARot:					
					DragRotateAnchor();
					break;
			}
			return false;
		}

                return true;
	}

	// 冻结指向摄像机的操作轴
	private void UpdateHandle() {
		// Vector3.Angle returns 0 to 180 degrees, so an axis that points at the camera or straight
		// away from it gives close to 0 or close to 180.
		float fwAngle = Vector3.Angle(handles.transform.forward, cam.transform.forward);
		float upAngle = Vector3.Angle(handles.transform.up, cam.transform.forward);
		float rightAngle = Vector3.Angle(handles.transform.right, cam.transform.forward);

		// 检测与摄像机垂直的操作轴
		float offset = 10.0f;//10度
		// For example fwAngle 173 is within 10 of 180, so Z is frozen; the axis frozen before is
		// unfrozen first, so only one axis is frozen at a time.
		if(Approximately(fwAngle, 0.0f, offset) || Approximately(fwAngle, 180.0f, offset)) {
			if(orthAxis != ReferAxis.Z)
			{
				if(orthAxis == ReferAxis.X) UnfreezeAxis(ReferAxis.X, true, true, true);
				if(orthAxis == ReferAxis.Y) UnfreezeAxis(ReferAxis.Y, true, true, true);
				FreezeAxis(ReferAxis.Z, true, true, true);
				orthAxis = ReferAxis.Z;
			}			
		}
		else if(Approximately(upAngle, 0.0f, offset) || Approximately(upAngle, 180.0f, offset)){
			if(orthAxis != ReferAxis.Y)
			{
				if(orthAxis == ReferAxis.X) UnfreezeAxis(ReferAxis.X, true, true, true);
				if(orthAxis == ReferAxis.Z) UnfreezeAxis(ReferAxis.Z, true, true, true);
				FreezeAxis(ReferAxis.Y, true, true, true);
				orthAxis = ReferAxis.Y;
			}
		}
		else if(Approximately(rightAngle, 0.0f, offset) || Approximately(rightAngle, 180.0f, offset)){
			if(orthAxis != ReferAxis.X)
			{
				if(orthAxis == ReferAxis.Y) UnfreezeAxis(ReferAxis.Y, true, true, true);
				if(orthAxis == ReferAxis.Z) UnfreezeAxis(ReferAxis.Z, true, true, true);
				FreezeAxis(ReferAxis.X, true, true, true);
				orthAxis = ReferAxis.X;
			}
		}
		else {
			// No axis points along the view, so any frozen axis is restored.
			if(orthAxis == ReferAxis.X) UnfreezeAxis(ReferAxis.X, true, true, true);
			if(orthAxis == ReferAxis.Y) UnfreezeAxis(ReferAxis.Y, true, true, true);
			if(orthAxis == ReferAxis.Z) UnfreezeAxis(ReferAxis.Z, true, true, true);
			orthAxis = ReferAxis.Free;
		}
	}

	/// <summary>
	/// Strict test: Approximately(172, 180, 10) is true, Approximately(170, 180, 10) is false.
	/// </summary>
	bool Approximately(float v0, float v1, float epsilon){
		if(Mathf.Abs(v0 - v1) < epsilon)
			return true;
		return false;
	}

	//拖动操作手柄，在不同的状态下得到不同的操作 ，比如操作某一个坐标轴
	private void HoldHandle(string handleName, Vector3 hitPoint) {
		// Plain axis names keep the current mode, prefixed names also switch it, "Anchor" sets
		// anchor mode, and an unknown name returns with no drag set up.
		switch(handleName) {
			case "X":
				referAxis = ReferAxis.X;
				break;
			case "Y":
				referAxis = ReferAxis.Y;
				break;
			case "Z":
				referAxis = ReferAxis.Z;
				break;
			case "XY":
				referAxis = ReferAxis.XY;
				break;
			case "YZ":
				referAxis = ReferAxis.YZ;
				break;
			case "XZ":
				referAxis = ReferAxis.XZ;
				break;

			case "MoveX":
				referAxis = ReferAxis.X;
				SetTransMode("Move");
				break;
			case "MoveY":
				referAxis = ReferAxis.Y;
				SetTransMode("Move");
				break;
			case "MoveZ":
				referAxis = ReferAxis.Z;
				SetTransMode("Move");
				break;
			case "MoveXY":
				referAxis = ReferAxis.XY;
				SetTransMode("Move");
				break;
			case "MoveYZ":
				referAxis = ReferAxis.YZ;
				SetTransMode("Move");
				break;
			case "MoveXZ":
				referAxis = ReferAxis.XZ;
				SetTransMode("Move");
				break;

			case "ZoomX":
				referAxis = ReferAxis.X;
				SetTransMode("Zoom");
				break;
			case "ZoomY":
				referAxis = ReferAxis.Y;
				SetTransMode("Zoom");
				break;
			case "ZoomZ":
				referAxis = ReferAxis.Z;
				SetTransMode("Zoom");
				break;
			case "ZoomXY":
				referAxis = ReferAxis.XY;
				SetTransMode("Zoom");
				break;
			case "ZoomYZ":
				referAxis = ReferAxis.YZ;
				SetTransMode("Zoom");
				break;
			case "ZoomXZ":
				referAxis = ReferAxis.XZ;
				SetTransMode("Zoom");
				break;
			case "ZoomXYZ":
				referAxis = ReferAxis.XYZ;
				SetTransMode("Zoom");
				break;

			case "RotX":
				referAxis = ReferAxis.X;
				SetTransMode("Rot");
				break;
			case "RotY":
				referAxis = ReferAxis.Y;
				SetTransMode("Rot");
				break;
			case "RotZ":
				referAxis = ReferAxis.Z;
				SetTransMode("Rot");
				break;
			case "Anchor":
				transMode = TransMode.Anchor;
				break;
			default:
				return;
		}

		// 确定拖动平面
		float angle;
		// The drag plane and start point use Camera.main, while picking uses cam.
		Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
		Vector3 planeNormal = Vector3.zero;
		switch(transMode) {	
			case TransMode.Move:
			case TransMode.Zoom:
				switch(referAxis) {
				case ReferAxis.X:
					// The normal is perpendicular to the axis, so the axis lies in the plane; if
					// the camera looks at that plane from the side (75 to 105 degrees), it is
					// edge-on and the ray hits would jump, so axis × camera right is used instead.
					Vector3 dirX = Vector3.Cross(transform.right, Camera.main.transform.up);
					angle = Vector3.Angle(Camera.main.transform.forward, dirX);
					if(angle > 75 && angle < 105)
						planeNormal = Vector3.Cross(transform.right, Camera.main.transform.right);
					else
						planeNormal = dirX;
					break;
				case ReferAxis.Y:
					Vector3 dirY = Vector3.Cross(transform.up, Camera.main.transform.up);
					angle = Vector3.Angle(Camera.main.transform.forward, dirY);
					if(angle > 75 && angle < 105)
						planeNormal =  Vector3.Cross(transform.up, Camera.main.transform.right);
					else
						planeNormal = dirY;
					break;
				case ReferAxis.Z:
					Vector3 dirZ = Vector3.Cross(transform.forward, Camera.main.transform.up);
					angle = Vector3.Angle(Camera.main.transform.forward, dirZ);
					if(angle > 75 && angle < 105)
						planeNormal = Vector3.Cross(transform.forward, Camera.main.transform.right);
					else
						planeNormal = dirZ;
					break;
				case ReferAxis.XY:
					planeNormal = transform.forward;
					break;
				case ReferAxis.XZ:
					planeNormal = transform.up;
					break;
				case ReferAxis.YZ:
					planeNormal = transform.right;
					break;
				case ReferAxis.XYZ:
					planeNormal = Camera.main.transform.forward;
					break;
				}

				// Uniform zoom measures screen-space mouse movement, so it needs no plane.
				if(referAxis == ReferAxis.XYZ)
					startPos = Input.mousePosition;
				else {
					// rawTrans copies the gizmo pose at the start so the drag frame stays fixed
					// while the targets move.
					rawTrans.position = transform.position;
					rawTrans.rotation = transform.rotation;
					dragPlane.SetNormalAndPosition(planeNormal, transform.position);
					startPos = PlaneRayIntersection (dragPlane, ray);
		
					// Stored in rawTrans local space so that each component of later offsets lies
					// along one handle axis.
					startPos = rawTrans.InverseTransformPoint(startPos);
				}

				if(BeginDrag != null) BeginDrag(target, transMode, transParam, rawTrans);

				break;
			case TransMode.Rot:
				// Self uses the gizmo axes and World uses the world axes with an identity
				// rawTrans, so rawTrans.right, up and forward in the rotate step are the matching
				// axes; other spaces keep a zero normal and the rawTrans pose from earlier.
				if(referSpace == ReferSpace.Self) {
					switch(referAxis) {
					case ReferAxis.X:
						planeNormal = transform.right;
						break;
					case ReferAxis.Y:
						planeNormal = transform.up;
						break;
					case ReferAxis.Z:
						planeNormal = transform.forward;
						break;
					}
					rawTrans.position = transform.position;
					rawTrans.rotation = transform.rotation;
				}
				else if(referSpace == ReferSpace.World) {
					switch(referAxis) {
					case ReferAxis.X:
						planeNormal = Vector3.right;
						break;
					case ReferAxis.Y:
						planeNormal = Vector3.up;
						break;
					case ReferAxis.Z:
						planeNormal = Vector3.forward;
						break;
					}
                                        
					rawTrans.position = transform.position;
					rawTrans.rotation = Quaternion.identity;
                                       
				}
				dragPlane.SetNormalAndPosition(planeNormal, transform.position);
				startPos = PlaneRayIntersection(dragPlane, ray);
				// Normal × radius gives the direction a positive rotation moves the start point.
				rotDir = Vector3.Cross(dragPlane.normal, startPos - rawTrans.position);

				prevRotPos = startPos;
				prevRotDir = rotDir;
				
				// The summed angle starts at zero for each rotate drag.
				transParam.rotAngle = 0.0f;

				if(BeginDrag != null) BeginDrag(target, transMode, transParam, rawTrans);
				break;
		}
	}

	// 移动目标对象
	private void DragMoveTarget() {

		Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
		Vector3 hitPoint = PlaneRayIntersection (dragPlane, ray);
		// The offset is taken in rawTrans local space so axis locks can keep components by index.
		Vector3 now = rawTrans.InverseTransformPoint(hitPoint);
		Vector3 offset = now - startPos;
		
		// Components off the locked axes are zeroed; for example with X locked, a local offset
		// (0.5, 0.2, 0) becomes (0.5, 0, 0). Free and XYZ keep all three.
		switch(referAxis) {
			case ReferAxis.X:
				offset = new Vector3(offset.x, 0, 0);
				break;
			case ReferAxis.Y:
				offset = new Vector3(0, offset.y, 0);
				break;
			case ReferAxis.Z:
				offset = new Vector3(0, 0, offset.z);
				break;
			case ReferAxis.XY:
				offset = new Vector3(offset.x, offset.y, 0);
				break;
			case ReferAxis.XZ:
				offset = new Vector3(offset.x, 0, offset.z);
				break;
			case ReferAxis.YZ:
				offset = new Vector3(0, offset.y, offset.z);
				break;
		}	
									
		// 拖动后更新数值
		transParam.offset = offset;
		// The offset is measured from the drag start, not the last frame, so handlers apply it to
		// the pose the targets had at the start.
		if(UpdateDrag != null) UpdateDrag(target, transMode, transParam, rawTrans);
	}

	// 缩放目标对象
	private void DragZoomTarget() {
		Vector3 zoom = Vector3.one;
		if(referAxis == ReferAxis.XYZ) {
			// The larger of the two screen moves sets the factor: a move of (50, 20) pixels gives
			// k = 50 × 0.01 = 0.5 and a zoom of (1.5, 1.5, 1.5); moving left or down shrinks.
			Vector3 offset = Input.mousePosition - startPos;
			float k = (Mathf.Abs(offset.x) > Mathf.Abs(offset.y))? offset.x : offset.y;
			k *= zoomAllSpeed;
			zoom = new Vector3(1 + k, 1 + k, 1 + k);
		}
		else {
			Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
			Vector3 hitPoint = PlaneRayIntersection (dragPlane, ray);
			Vector3 now = rawTrans.InverseTransformPoint(hitPoint);
		
			// Plane drags scale both axes by the ratio of distances from the centre: a start 2
			// units out and a current point 3 units out gives k = 1.5.
			float k = now.magnitude / startPos.magnitude;

			switch(referAxis) {
				case ReferAxis.X:
				// A single axis uses the ratio of that local component, so start x 2 and now x 3
				// gives a scale of 1.5 on X; crossing the centre makes it negative.
				zoom.x *= (now.x / startPos.x);
					break;
				case ReferAxis.Y:
				zoom.y *= (now.y / startPos.y);
					break;
				case ReferAxis.Z:
				zoom.z *= (now.z / startPos.z);
					break;
				case ReferAxis.XY:
					zoom.x *= k; zoom.y *= k;
					break;
				case ReferAxis.XZ:
					zoom.x *= k; zoom.z *= k;
					break;
				case ReferAxis.YZ:
					zoom.y *= k; zoom.z *= k;
					break;
			}	
		}
		
		// 拖动后更新数值
		transParam.zoom = zoom;
		if(UpdateDrag != null) UpdateDrag(target, transMode, transParam, rawTrans);
	}

	// 旋转目标对象
	private void DragRotateTarget() {
		Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
		Vector3 hitPoint = PlaneRayIntersection (dragPlane, ray);

		// Vector3.Angle has no sign, so the side of the current point relative to the tangent
		// rotDir decides it: more than 90 degrees from rotDir means the point went the negative
		// way.
		float sign = 1;
		if(Vector3.Angle(rotDir, hitPoint - rawTrans.position) > 90)
			sign = -1;
		
		// Angle from the drag start to the current point about the centre, from -180 to 180.
		float angle = Vector3.Angle(startPos - rawTrans.position, hitPoint - rawTrans.position) * sign;

		Vector3 axis = Vector3.up;
		switch(referAxis) {
			case ReferAxis.X:
				axis = rawTrans.right;
				break;
			case ReferAxis.Y:
				axis = rawTrans.up;
				break;
			case ReferAxis.Z:
				axis = rawTrans.forward;
				break;
			case ReferAxis.Free:
				break;
		}

		// 拖动后更新数值
		transParam.point = rawTrans.position;
		transParam.axis = axis;
		transParam.angle = angle;
		if(UpdateDrag != null) UpdateDrag(target, transMode, transParam, rawTrans);

        //更新累积角度
        sign = 1;
		// The same sign test against the previous frame's point gives a small step that is added
		// up, so rotAngle can follow a full turn that the start-based angle cannot.
		if(Vector3.Angle(prevRotDir, hitPoint - rawTrans.position) > 90)
			sign = -1;
		float angleStep = Vector3.Angle(prevRotPos - rawTrans.position, hitPoint - rawTrans.position) * sign;
		transParam.rotAngle += angleStep;
		while(transParam.rotAngle >= 360.0f) transParam.rotAngle -= 360.0f;
		while(transParam.rotAngle <= -360.0f) transParam.rotAngle += 360.0f;
		// Wraps into the open range -360 to 360: a sum of 370 becomes 10.
		prevRotPos = hitPoint;
		prevRotDir = Vector3.Cross(dragPlane.normal, prevRotPos - rawTrans.position);       

	}

	// 移动锚点
	private void DragMoveAnchor() {
	}

	// 旋转锚点
	private void DragRotateAnchor() {
	}

	// handle高亮显示
	private void HighLightHandle(string handleName, Transform transform) {
		// Move and plain axis parts get the move cursor, zoom parts the zoom cursor, and rotation
		// rings also show their orbit plane, which LostLightHandle hides again.
		switch(handleName) {
			case "X":
			case "Y":
			case "Z":
			case "XY":
			case "YZ":
			case "XZ":
			case "MoveX":
			case "MoveY":
			case "MoveZ":
			case "MoveXY":
			case "MoveYZ":
			case "MoveXZ":
				SetCursor(TransMode.Move);
				HighLightHandle(transform.gameObject);
				break;

			case "ZoomX":
			case "ZoomY":
			case "ZoomZ":
			case "ZoomXY":
			case "ZoomYZ":
			case "ZoomXZ":
			case "ZoomXYZ":
				SetCursor(TransMode.Zoom);
				HighLightHandle(transform.gameObject);
				break;

			case "RotX":
				SetCursor(TransMode.Rot);
				HighLightHandle(transform.gameObject);
				xOrbit.SetActive(true);
				break;
			case "RotY":
				SetCursor(TransMode.Rot);
				HighLightHandle(transform.gameObject);
				yOrbit.SetActive(true);
				break;
			case "RotZ":
				SetCursor(TransMode.Rot);
				HighLightHandle(transform.gameObject);
				zOrbit.SetActive(true);
				break;
			case "Anchor":
				break;
			default:
				return;
		}
	}

	// handle高亮显示
	private void HighLightHandle(GameObject go) {
		// LostLightHandle runs before the new part is stored, so the old part gets its colour and
		// scale back first.
		if(highLightObj != go) {
			LostLightHandle();
			highLightObj = go;

			// The colour is saved before tinting so that LostLightHandle can restore it.
			Renderer render = highLightObj.GetComponent<Renderer>();
			restoreColor = render.material.color;
			render.material.color = Color.yellow;

			// iTween grows the part to 1.4 times size over 0.05 seconds with no loop.
			Hashtable hash = new Hashtable();
			hash.Add("scale", Vector3.one * 1.4f);
			hash.Add("time", 0.05f);
			hash.Add("delay", 0.0f);
			hash.Add("looptype", iTween.LoopType.none);
			hash.Add("easetype", iTween.EaseType.easeInOutQuad);
			iTween.ScaleTo(highLightObj, hash); 
		}
	}

	// handle取消高亮
	private void LostLightHandle() {
		// Shrinks the part back to scale 1 over 0.05 seconds and restores its saved colour.
		if(highLightObj != null) {
			Hashtable hash = new Hashtable();
			hash.Add("scale", Vector3.one);
			hash.Add("time", 0.05f);
			hash.Add("delay", 0.0f);
			hash.Add("looptype", iTween.LoopType.none);
			hash.Add("easetype", iTween.EaseType.easeInOutQuad);
			iTween.ScaleTo(highLightObj, hash); 

			Renderer render = highLightObj.GetComponent<Renderer>();
			render.material.color = restoreColor;
			highLightObj = null;
		}
		// The orbit planes and cursor are reset on every call, even with nothing highlighted,
		// which happens each frame the mouse is off the gizmo and no drag is running.
		xOrbit.SetActive(false);
		yOrbit.SetActive(false);
		zOrbit.SetActive(false);
		SetCursor(TransMode.None);
	}

	//绘制偏移量干涉线
	private void DrawOffsetLine(Vector3 from, Vector3 to) {
	}

	//控制操作手柄的显示
	private void ShowParts(bool move, bool zoom, bool rot) {
		// The axis lines show when either move or zoom handles are shown.
		xAxis.SetActive(move || zoom);
		yAxis.SetActive(move || zoom);
		zAxis.SetActive(move || zoom);

		xMove.SetActive(move);
		yMove.SetActive(move);
		zMove.SetActive(move);

		xZoom.SetActive(zoom);
		yZoom.SetActive(zoom);
		zZoom.SetActive(zoom);
		xyzZoom.SetActive(zoom);

		xRot.SetActive(rot);
		yRot.SetActive(rot);
		zRot.SetActive(rot);
	}

	//获取控制手柄的各个组成部分
	private void CreateParts() {
		// The handles object must have children at each of these paths; the arrays are indexed X,
		// Y, Z by FreezeAxis and UnfreezeAxis, and zoomArr has a fourth entry for uniform zoom.
		xAxis = handles.transform.FindChild("Axis/X").gameObject;
		yAxis = handles.transform.FindChild("Axis/Y").gameObject;
		zAxis = handles.transform.FindChild("Axis/Z").gameObject;
		axisArr = new GameObject[]{ xAxis, yAxis, zAxis };

		xMove = handles.transform.FindChild("Move/MoveX").gameObject;
		yMove = handles.transform.FindChild("Move/MoveY").gameObject;
		zMove = handles.transform.FindChild("Move/MoveZ").gameObject;
		moveArr = new GameObject[]{ xMove, yMove, zMove };

		xZoom = handles.transform.FindChild("Zoom/ZoomX").gameObject;
		yZoom = handles.transform.FindChild("Zoom/ZoomY").gameObject;
		zZoom = handles.transform.FindChild("Zoom/ZoomZ").gameObject;
		xyzZoom = handles.transform.FindChild("Zoom/ZoomXYZ").gameObject;
		zoomArr = new GameObject[]{ xZoom, yZoom, zZoom, xyzZoom };
		
		xOrbit = handles.transform.FindChild("Plane/PlaneX").gameObject;
		yOrbit = handles.transform.FindChild("Plane/PlaneY").gameObject;
		zOrbit = handles.transform.FindChild("Plane/PlaneZ").gameObject;
		orbitArr = new GameObject[]{ xOrbit, yOrbit, zOrbit };

		xRot = handles.transform.FindChild("Rot/RotX").gameObject;
		yRot = handles.transform.FindChild("Rot/RotY").gameObject;
		zRot = handles.transform.FindChild("Rot/RotZ").gameObject;
		rotArr = new GameObject[]{xRot, yRot, zRot};

		// Orbit planes start hidden and are shown only while a rotation ring is highlighted.
		xOrbit.SetActive(false);
		yOrbit.SetActive(false);
		zOrbit.SetActive(false);
	}

	void Awake () { 
		Instance = this;
	} 
	
	/// <summary>
	/// Parts are looked up before the first call that needs them.
	/// </summary>
	void Start() {			
		CreateParts();

		// 创建一个rawTrans对象，用于不同坐标系下的拖动
		GameObject rawTransGo = new GameObject("RawTrans");
		// rawTrans is a sibling under the same parent, so its pose is not changed by this object's
		// own transform.
		rawTransGo.transform.parent = transform.parent;
		rawTrans = rawTransGo.transform;

		// The gizmo stays hidden until SetTargets gives it targets.
		Show(false);
    }

	void LateUpdate () 
	{
		// The anchor is refreshed each frame so the gizmo follows targets moved by drag handlers
		// or other code.
		SetAnchor();

		// 绘制Anchor
		transform.position = anchorPos + anchorOffsetPos;
		transform.rotation = anchorRot * Quaternion.Euler(anchorOffsetRot);

		// 设置当前显示摄像机的状态
		if(Camera.main.orthographic != cam.orthographic) cam.orthographic = Camera.main.orthographic;
		// The handle camera copies the main camera's viewport rect, projection type and rotation
		// so the gizmo is drawn over the same screen area with the same view direction.
		cam.rect = Camera.main.rect;

		cam.transform.rotation = Camera.main.transform.rotation;

		// The anchor's screen spot in the main camera is placed 7 units in front of cam, so the
		// handles sit on the anchor on screen and keep the same size however far away the targets
		// are.
		Vector3 viewportPos = Camera.main.WorldToViewportPoint(anchorPos + anchorOffsetPos);
		viewportPos.z = 7f;
		Vector3 s =  cam.ViewportToWorldPoint(viewportPos);
		
		handles.transform.position = s;
		// Only Self and World set the handle rotation; other spaces leave it as it was.
		switch(referSpace) {
			case ReferSpace.Self:
				handles.transform.rotation = anchorRot * Quaternion.Euler(anchorOffsetRot);
				break;
			case ReferSpace.World:
				handles.transform.rotation = Quaternion.identity;
				break;
		}
	}
	
	/// <summary>
	/// Does nothing with no targets, so the last anchor stays.
	/// </summary>
	private void SetAnchor() {
		if(target.Count == 0) return;
		anchorPos = GetObjectsCenter(target);
		// In Self space the first target's rotation is used for the whole group.
		if(referSpace == ReferSpace.Self)
			anchorRot = target[0].transform.rotation;
		else
			anchorRot = Quaternion.identity;
		anchorOffsetPos = Vector3.zero;
		anchorOffsetRot = Vector3.zero;
	}

	// 射线与平面的交点
	public static Vector3 PlaneRayIntersection(Plane plane, Ray ray) {
		// Returns Vector3.zero when the ray misses the plane, so callers get the origin as the hit
		// point.
		var hitPos = Vector3.zero;

		float enter;
		// Unity's Plane.Raycast returns false both for a parallel ray, with enter 0, and for a
		// plane behind the ray origin, with a negative enter, which is what the branches below
		// tell apart.
		if (plane.Raycast (ray, out enter))
			hitPos = ray.GetPoint (enter);
		else {
			if (enter == 0) {
				Debug.Log ("ray parallel to plane");
			} else {
				Debug.Log ("ray is pointing in the opposite direction than the plane");
			}
		}
		return hitPos;
	}

	/// <summary>
	/// The else-if chain handles at most one key per frame, in the order Q, W, E, R, T.
	/// </summary>
	private void ProcessKeyCode() {
		if(Input.GetKeyDown(KeyCode.Q)) {
			SetTransMode("None");
			ShowParts(true, true, true);
		}
		else if(Input.GetKeyDown(KeyCode.W)) {
			SetTransMode("Move");
			ShowParts(true, false, false);
		}
		else if(Input.GetKeyDown(KeyCode.E)) {
			SetTransMode("Rot");
			ShowParts(false, false, true);
		}
		else if(Input.GetKeyDown(KeyCode.R)) {
			SetTransMode("Zoom");
			ShowParts(false, true, false);
		}
		else if(Input.GetKeyDown(KeyCode.T)) {
			// T switches between World and Self; from any other space it goes to World.
			if(referSpace == ReferSpace.World)
				referSpace = ReferSpace.Self;
			else {
				referSpace = ReferSpace.World;
			}
		}
	}

	private static bool Between(float value, float min, float max) {
		return (value >= min && value <= max);
	}

	/// <summary>
	/// Plain average of positions: (0,0,0) and (2,4,0) give (1,2,0); an empty list gives the
	/// origin.
	/// </summary>
	private static Vector3 GetObjectsCenter(List<GameObject> objs) {
		Vector3 center = Vector3.zero;
		if(objs.Count == 0) return center;

		for(int i = 0;i < objs.Count;i++) {
			center += objs[i].transform.position;
		}
		return center / objs.Count;
	}

	/// <summary>
	/// The centre from the last SetAnchor, without anchorOffsetPos.
	/// </summary>
	public Vector3 GetAnchorPosition(){
		return anchorPos;
	}

	private void SetCursor(TransMode transMode) {
		// Cursor changes are skipped on the OSX web player platform.
		if(Application.platform != RuntimePlatform.OSXWebPlayer) {
			switch(transMode) {
			case CtrlHandle.TransMode.Move:
				Cursor.SetCursor(moveCursorIcon, cursorHotSpot, CursorMode.Auto);
				break;
			case CtrlHandle.TransMode.Zoom:
				Cursor.SetCursor(zoomCursorIcon, cursorHotSpot, CursorMode.Auto);
				break;
			case CtrlHandle.TransMode.Rot:
				Cursor.SetCursor(rotCursorIcon, cursorHotSpot, CursorMode.Auto);
				break;
			default:
				// Any other mode, including None, restores the system cursor.
				Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
				break;
			}
		}
	}
}

}
