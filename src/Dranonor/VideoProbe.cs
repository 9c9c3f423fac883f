/*
 * Models a camera placement's view as a pyramid-shaped frustum and tests which scene objects fall
 * inside it. CreateViewFrustum poses one shared hidden Camera from the probe's aspect, field of
 * view, view length and pitch. It caches the apex and far corners as keyPoints and derives
 * bounding planes from them. CheckViewFrustum tests other objects in the same floor plan against
 * those planes, with a line-of-sight raycast; Update runs it each frame while the frustum is shown
 * and fires an event when the result changes. A solid or ray FrustumBody, picked by showType,
 * draws the frustum, and the Show/Set methods cache display settings and push them to that body.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using Jurassic;
using Jurassic.Library;

namespace Dranonor
{
	public class VideoProbe : Placement {

		#region Definition

		// base properties
		public string url = string.Empty;

		/// <summary>
		/// Base view parameters read by CreateViewFrustum. Assigning these fields directly, as
		/// LoadJson and Clone do, does not rebuild the frustum; the properties below do.
		/// </summary>
		public float aspect = 1f;
		public float fieldOfView = 40f;
		public float viewLength = 20f;
		
		// extra properties
		public GameObject frustumObj;
		/// <summary>
		/// Shared by every probe and kept disabled, so it never renders; each CreateViewFrustum
		/// call overwrites its pose and lens before reading corners and planes from it.
		/// </summary>
		public static Camera cam;
		/// <summary>
		/// 0 tests collider bounds plus an occlusion raycast against the camera's own planes; 1
		/// tests only the object's transform position against five planes built from keyPoints.
		/// With any other value, planes is left unchanged and CheckViewFrustum(BaseObject) returns
		/// false.
		/// </summary>
		public int checkMethod = 0;
		private Plane[] planes;
		/// <summary>
		/// Index 0 is the probe's transform position (the apex). Indices 1 to 4 are the far corners
		/// at viewport (0,0), (1,0), (1,1) and (0,1), in world space.
		/// </summary>
		private Vector3[] keyPoints;
		/// <summary>
		/// ChangeFrustumBody creates a SolidFrustumBody for 0 and a RayFrustumBody otherwise;
		/// holding Space and pressing B toggles between 0 and 1.
		/// </summary>
		private int showType = 1;	//显示类型   0：面      1：射线  默认延用以前的射线显示样式
		public float pitch = 30f;		//欧拉角  main，少动
		
		/// <summary>
		/// Passed to FrustumBody.UpdateBody every frame while shown; ProcessVideoProbe sets it back
		/// to true.
		/// </summary>
		public bool canUpdate = true;

		/// <summary>
		/// These flags and the colours and widths below are cached here and reapplied by
		/// SetFrustumBodyProperty whenever the body is created or shown.
		/// </summary>
		private bool showBody = true;
		private bool showBorder = true;

		/// <summary>
		/// Plane, laser and outline settings reach the body only when it is a RayFrustumBody.
		/// </summary>
		private bool showPlane = false;
		private bool showLaser = false;
		private bool showOutline = true;

		public Color bodyColor = new Color(0, 0.7294118f, 1, 0.05f);	//Plane
		public Color borderColor = new Color(1, 1, 0, 0.8f);	//Laser
		public Color planeColor = new Color(0, 0.7294118f, 1, 0.1f);		//Paper
		public Color laserColor = new Color(1, 0, 0, 1);	//Border  40    204
		public Color outlineColor = new Color(1, 1, 1, 1);  //Outline
		public Color lineColor = new Color(0.35f, 0.35f, 0.35f, 1);		//线框平面（探针轮廓选中时的颜色）
		public Color normalColor = new Color(0, 0.45490196f, 0.09019608f, 0.2f);		//探针平面的默认颜色
		public Color forcusColor = new Color(1, 0, 0, 0.7f);	//探针平面本身处于焦点的颜色

		/// <summary>
		/// SetRayCount also writes the static RayFrustumBody.rayCount, which every probe shares.
		/// </summary>
		public int rayCount = 100;
		private float borderWidth = 20f;
		private float laserWidth = 20f;
		private float outlineWidth = 10f;
		
		/// <summary>
		/// Loaded once, by the first Awake that finds bodyMat null; that one null check guards the
		/// whole group of shared assets.
		/// </summary>
		public static Material bodyMat;
		public static Material planeMat;

		private Material flowMat;

		public static Material laserMat;
		public static Material borderMat;
		public static Material outlineMat;		//探针平面内矩形框的材质
		public static Texture2D lineTex;
		public static Texture2D borderTex;
		public static string FrustumTag = "frustum";

		private Material focusMat;

		/// <summary>
		/// Child of realObject named by FrustumTag, found in AfterSetup. It gives CreateViewFrustum
		/// its rotation; while it is null, the probe's own rotation is used.
		/// </summary>
		private Transform anchor;
		//视域内有测目标
		private bool actived = false;

		//探针所在的楼层
		private BaseObject floorPlan;

		//视频窗口是否已开启
		public bool opened = false;

		//是否显示视域棱台
		private bool showFrustum = false;

		//视域棱台
		private FrustumBody frustumBody;

		private bool bDirt;

		public override string Cls{ get { return "VideoProbe"; }}

		public override int ClsID { get { return ObjectFactory.CLSID_VIDEOPROBE; } }

		//视频URL
		public string URL {
			get{ return url; }
			set{ url = value; }
		}

		//俯仰角
		public float Pitch {
			get{ return pitch; }
			set{
				pitch = value;
				CreateViewFrustum();
			}
		}

		//画幅比例
		public float Aspect {
			get{ return aspect; }
			set{
				aspect = value;
				CreateViewFrustum();
			}
		}

		//视野角度
		public float FieldOfView {
			get{ return fieldOfView; }
			set{
				fieldOfView = value;
				CreateViewFrustum();
			}
		}
		
		//监控长度
		public float  ViewLength {
			get{ return viewLength; }
			set{
				viewLength = value;
				CreateViewFrustum();
			}
		}
		#endregion

		#region Interface
		/// <summary>
		/// Snapshot holds aspect, field of view, length, pitch and URL on top of what
		/// PlacementMemento captures.
		/// </summary>
		public override IMemento CreateMemento()
		{
			IMemento mem = new VideoProbeMemento(this);
			return mem;
		}

		/// <summary>
		/// Expects a VideoProbeMemento; it applies the stored values through
		/// VideoProbeMemento.Restore.
		/// </summary>
		public override void RestoreMemento(IMemento mem)
		{
			VideoProbeMemento vpmem = mem as VideoProbeMemento;
			vpmem.Restore(this);
		}

		/// <summary>
		/// The type entry is added only when absent, so a second Build does not add the key twice;
		/// the frustum is then rebuilt from the current fields.
		/// </summary>
		public override void Build(){
			base.Build ();

			if(!propertyDict.ContainsKey(Language.get("物体类型"))){
				propertyDict.Add(Language.get("物体类型"), Language.get("摄像头"));
			}

			CreateViewFrustum ();
		}

		/// <summary>
		/// Undoes the pickable registration made in Start and releases the drawn body, so a later
		/// show has to create a new one.
		/// </summary>
		public override void Clear ()
		{
			base.Clear ();

			//删除显示属性
			SceneLoader.Instance.GetDisplaySetting().SetPickable(ID, false);

			//移除视域棱台
			if (frustumBody != null) {
				frustumBody.ClearBody();
				frustumBody = null;
			}
		}

		/// <summary>
		/// Moves frustumObj to the model's anchor point so that CreateViewFrustum places the camera
		/// there. It returns early with no model or no anchor, which leaves frustumObj at the
		/// probe's origin.
		/// </summary>
		protected override void AfterSetup()
		{
			base.AfterSetup();
			if (realObject == null)
			{
				return;
			}
			anchor = realObject.transform.Find(FrustumTag);
			if (anchor == null)
			{
				return;
			}

			frustumObj.transform.position = anchor.position;

			CreateViewFrustum ();
		}

		#endregion

		/// <summary>
		/// Copies the view fields directly, bypassing the setters, so the clone's frustum is not
		/// rebuilt here.
		/// </summary>
		public override BaseObject Clone(string cloneId, BaseObject cloneParent)
		{
			BaseObject bo = base.Clone(cloneId, cloneParent);
			VideoProbe vp = bo as VideoProbe;
			vp.aspect = this.aspect;
			vp.fieldOfView = this.fieldOfView;
			vp.viewLength = this.viewLength;
			vp.pitch = this.pitch;
			vp.URL = this.URL;

			return vp;
		}

		public override Placement CloneCreatePlacement(string cloneId, BaseObject cloneParent)
		{
			Placement newPlacement = manager.CreateObject<VideoProbe>(cloneId, cloneParent);
			return newPlacement;
		}

		#region Json
		public override void SaveJson(JsonWriter jsonWriter)
		{
			SaveJson(jsonWriter, false);
		}

		/// <summary>
		/// The key "ascept" is spelled this way; LoadJson and the memento read the same key, so all
		/// three must change together. The URL is left out when it is empty.
		/// </summary>
		public override void SaveJson(JsonWriter jsonWriter, bool deploy) {
			base.SaveJson (jsonWriter, deploy);

			jsonWriter.WritePropertyName("ascept");
			jsonWriter.Write(this.aspect);

			jsonWriter.WritePropertyName("field");
			jsonWriter.Write(this.fieldOfView);

			jsonWriter.WritePropertyName("length");
			jsonWriter.Write(this.viewLength);

			jsonWriter.WritePropertyName("pitch");
			jsonWriter.Write(this.pitch);

			if (!string.IsNullOrEmpty(URL))
			{
				jsonWriter.WritePropertyName("url");
				jsonWriter.Write(this.URL);
			}
		}

		public override void LoadJson(JsonData jsonData)
		{
			LoadJson(jsonData, false);
		}

		/// <summary>
		/// "ascept", "field" and "length" are read unconditionally, while "pitch" and "url" are
		/// optional. Without "pitch", the current value (30 by default) is kept. Fields are
		/// assigned directly, so no frustum rebuild happens here.
		/// </summary>
		public override void LoadJson(JsonData jsonData, bool deploy) {
			base.LoadJson (jsonData, deploy);

			this.aspect = float.Parse(jsonData ["ascept"].ToString ());
			this.fieldOfView = float.Parse (jsonData ["field"].ToString ());
			this.viewLength = float.Parse (jsonData ["length"].ToString ());
			//用以兼容老的数据
			if (jsonData.ContainsKey ("pitch")) {
				this.pitch = float.Parse (jsonData ["pitch"].ToString ());
			}

			if(jsonData.ContainsKey("url"))
				this.URL = jsonData ["url"].ToString ();
		}

		#endregion

		#region CallBack
		/// <summary>
		/// Hiding always hides the frustum, but showing restores it only when opened. A frustum
		/// shown through ShowFrustumBody without open(true) therefore stays hidden after a
		/// hide/show cycle.
		/// </summary>
		public override void Show(bool bShow)
		{
			base.Show(bShow);
			if (!isShown)
			{
				if (this.opened || this.showFrustum)
				{
					HideFrustumBody();
				}
			}
			else
			{
				if (this.opened)
				{
					ShowFrustumBody();
				}
			}
		}

		/// <summary>
		/// Creates the tagged "Frustum" child at the probe's local origin. It creates the shared
		/// camera and loads the shared assets only if another probe has not already done so. It
		/// ends hidden; frustumBody is still null here, so this only deactivates frustumObj.
		/// </summary>
		private void Awake() {
			// create indepandent transform
			//创建了Unity工作区中子物体Frustum来存储棱台拓扑信息
			frustumObj = new GameObject("Frustum");
			frustumObj.tag = FrustumTag;
			frustumObj.transform.parent = this.transform;
			frustumObj.transform.localPosition = Vector3.zero;
			frustumObj.transform.localRotation = Quaternion.identity;

			if (cam == null) {
				GameObject camObject = new GameObject ("cam");
				cam = camObject.AddComponent<Camera> ();
				cam.enabled = false;
			}
			if (bodyMat == null) {
				bodyMat = Resources.Load<Material> ("VideoProbe/body");
				borderMat = Resources.Load<Material> ("VideoProbe/border");
				laserMat = Resources.Load<Material> ("VideoProbe/laser");
				flowMat = Resources.Load<Material>("VideoProbe/FlowMat");
				planeMat = Resources.Load<Material> ("VideoProbe/plane");
				outlineMat = Resources.Load<Material> ("VideoProbe/outline");
				lineTex = Resources.Load<Texture2D> ("VideoProbe/GlowBig");
				borderTex = Resources.Load<Texture2D> ("VideoProbe/LightFlaw_A");
			}
			HideFrustumBody ();
		}

		/// <summary>
		/// Registers the probe as pickable; Clear reverses this.
		/// </summary>
		private void Start(){
			// enable display setting
			SceneLoader.Instance.GetDisplaySetting().SetPickable(ID, true);
		}

		/// <summary>
		/// Does nothing unless the frustum is shown. Example: in frame 1 an object comes into view
		/// while actived is false, so VideoProbeDetective fires and actived becomes true. In frame
		/// 2 the object is still visible and nothing fires. In frame 3 nothing is visible, so
		/// VideoProbeEmpty fires.
		/// </summary>
		private void Update(){
			if (!IsShowFrustumBody ())
				return;
			bool anyObjectInView = false;
			// Stops at the first visible object, since only "any" matters.
			for (int i = 0; i < UserObjectManager.Instance.objectList.Count; i++) {
				BaseObject bo = UserObjectManager.Instance.objectList [i];
				if (CheckViewFrustum (bo)) {
					anyObjectInView = true;
					break;
				}
			}
			if (anyObjectInView && !actived) {
				actived = true;
				EventParamsVideoProbeDetective vEvent = new EventParamsVideoProbeDetective(null);
				EventManager.Instance.FireEvent(null, EventType.VideoProbeDetective, vEvent);
			}
			if (!anyObjectInView && actived) {
				actived = false;
				EventParamsVideoProbeEmpty vEvent = new EventParamsVideoProbeEmpty(null);
				EventManager.Instance.FireEvent(null, EventType.VideoProbeEmpty, vEvent);
			}
			// Redraws the body from the current keyPoints every frame it is shown.
			if (showFrustum && frustumBody != null) {
				frustumBody.UpdateBody (keyPoints, canUpdate);
			}
			// Space must be held and B pressed in this frame; SetShowType swaps the body type at
			// once.
			if (Input.GetKey (KeyCode.Space)) {
				if(Input.GetKeyDown(KeyCode.B)){
					if(this.showType == 0){
						this.SetShowType(1);
					}else{
						this.SetShowType(0);
					}
				}
			}
		}
		#endregion

		#region Event Function
		//只可以看到同一楼块的物体
		private static BaseObject FindFloorPlan(BaseObject bo)
		{
			// Walks ParentObject upward. It returns bo itself when bo is a floor plan and null
			// when no ancestor is one.
			BaseObject floorPlan = bo;
			while(floorPlan != null)
			{
				if (floorPlan.ClsID == ObjectFactory.CLSID_FLOORPLAN)
				{
					break;
				}
				floorPlan = floorPlan.ParentObject;
			}
			return floorPlan;
		}

		/// <summary>
		/// The probe never sees itself, and it sees only objects whose floor plan matches the
		/// cached one.
		/// </summary>
		public bool CheckViewFrustum(BaseObject bo)
		{
			//首先判断两者是否在同一建筑内，如果在建筑外，则完全不需要考虑遮挡的问题
			if (bo == this)
			{
				return false;
			}
			else if (FindFloorPlan(bo) != floorPlan)
			{
				return false;
			}
			
			GameObject go = bo.gameObject;

			// Each collider's bounding box is tested against the six camera planes. A collider
			// that intersects them counts only if its centre is inside and also in line of sight.
			// The first collider that passes returns true; an object with no colliders returns
			// false.
			if (this.checkMethod == 0) {
				Collider[] colliders = go.GetComponentsInChildren<Collider> ();
				for (int i = 0; i < colliders.Length; i++) {
					//测试当前物体是否在视域棱台内.
					if (GeometryUtility.TestPlanesAABB (planes, colliders [i].bounds)) {
						//视域棱台内的物体是否被遮挡.
						if (CheckViewFrustumByPosition (colliders [i].bounds.center, colliders)) {
							return true;
						}
					}
				}
				return false;
			} else if (this.checkMethod == 1) {
				for (int i = 0; i < planes.Length; i++) {
					Vector3 pos = go.transform.position;
					if (!planes [i].GetSide (pos)) {
						return false;
					}
				}
				return true;
			}

			return false;
		}
			
		/// <summary>
		/// The ray starts at keyPoints[0], the probe's origin, and stops at the point. If nothing
		/// is hit, the point counts as visible. If the first hit is one of the target's own
		/// colliders, it also counts as visible; any other hit blocks the view.
		/// </summary>
		protected bool CheckViewFrustumByPosition(Vector3 pos, Collider[] colliders)
		{
			for (int i = 0; i < planes.Length; i++) {
				if (!planes [i].GetSide (pos)) {
					return false;
				}
			}
			Vector3 dir = pos - keyPoints[0];
			Ray ray = new Ray(keyPoints[0], dir);
			RaycastHit hitInfo;
			float rayDist = dir.magnitude;
			if (Physics.Raycast (ray, out hitInfo, rayDist))
			{
				for (int i = 0; i < colliders.Length; i++) {
					if(colliders[i] ==  hitInfo.collider){
						return true;
					}
				}
				return false ;
			}

			return true;
		}

		/// <summary>
		/// Any hit before the point counts as blocked, because there are no target colliders to
		/// exempt.
		/// </summary>
		public bool CheckViewFrustum(Vector3 pos) {
			for (int i = 0; i < planes.Length; i++) {
				if (!planes [i].GetSide (pos)) {
					return false;
				}
			}
			Vector3 dir = pos - keyPoints[0];
			Ray ray = new Ray(keyPoints[0], dir);
			RaycastHit hitInfo;
			float rayDist = dir.magnitude;
			if (Physics.Raycast (ray, out hitInfo, rayDist))
			{
				return false ;
			}
			return true;
		}
		#endregion

		//针对遍历地址簇的方法html方式遍历地址簇的方法
		//参数：探针列表，id    返回值：探针列表
		public static List<VideoProbe> CheckViewFrustumByID(List<VideoProbe> videoProbeList, string id)
		{
			BaseObject bo = ObjectManager.Instance.FindObject(id);
			return CheckViewFrustum(videoProbeList, bo);
		}


		//本地方式遍历地址簇的方法 
		public static List<VideoProbe> CheckViewFrustumByUID(List<VideoProbe> videoProbeList, string uid)
		{
			BaseObject bo = UserObjectManager.Instance.FindObject(uid);
			return CheckViewFrustum(videoProbeList, bo);
		}

		//静态方法，遍历视频探针数组，返回视域内能看到该物体的探针
		public static List<VideoProbe> CheckViewFrustum(List<VideoProbe> videoProbeList, BaseObject bo)
		{
			List<VideoProbe> videoProbes = new List<VideoProbe>();
			if (bo != null)
			{
				for (int i = 0; i < videoProbeList.Count; i++)
				{
					if (videoProbeList[i].CheckViewFrustum(bo))
					{
						videoProbes.Add(videoProbeList[i]);
					}
				}
			}
			return videoProbes;
		}

		#region Viewshed
		/// <summary>
		/// Breadth-first walk that empties the given queue. Groups add their subgroups and
		/// placements to the queue. Each probe's frustum is rebuilt and its body recreated. Objects
		/// of any other class are dropped.
		/// </summary>
		public static void ProcessVideoProbe(Queue<BaseObject> objs)
		{
			while (objs.Count > 0)
			{
				BaseObject cur = objs.Dequeue();
				if (cur.ClsID == ObjectFactory.CLSID_VIDEOPROBE)
				{
					VideoProbe vp = cur as VideoProbe;
					vp.CreateViewFrustum();
					vp.ResetShow();
					vp.canUpdate = true;
				}
				else if (cur.ClsID == ObjectFactory.CLSID_PLACEMENTGROUP)
				{
					PlacementGroup group = cur as PlacementGroup;
					for (int i = 0; i < group.groupList.Count; i++)
					{
						objs.Enqueue(group.groupList[i]);
					}
					for (int i = 0; i < group.placementList.Count; i++)
					{
						objs.Enqueue(group.placementList[i]);
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Does nothing until Awake has created cam and frustumObj. The near plane is fixed at 0.1.
		/// </summary>
		public void CreateViewFrustum()
		{
			if (cam == null || frustumObj == null) {
				return;
			}

			cam.aspect = this.aspect;
			cam.fieldOfView = this.fieldOfView;
			cam.farClipPlane = this.viewLength;
			cam.nearClipPlane = 0.1f;
			cam.transform.position = this.frustumObj.transform.position;
			// Pitch then replaces only the X Euler angle, so yaw and roll still come from the
			// anchor or the probe.
			cam.transform.rotation = anchor == null ? transform.rotation : anchor.rotation;
            Vector3 angle = cam.transform.eulerAngles;
            angle.x = this.pitch;
            cam.transform.eulerAngles = angle;

			// The apex is the probe's transform position, while the camera sits at frustumObj,
			// which AfterSetup may have moved to the anchor. Corner z is the distance along the
			// view axis. Example: fov 40, aspect 1, length 20 gives a half height of 20·tan 20° ≈
			// 7.28, so the far face is about 14.56 by 14.56.
			var org = transform.position;
			Vector3[] corners = new Vector3[]{
				org,
				cam.ViewportToWorldPoint(new Vector3(0, 0, viewLength)),
				cam.ViewportToWorldPoint(new Vector3(1, 0, viewLength)),
				cam.ViewportToWorldPoint(new Vector3(1, 1, viewLength)),
				cam.ViewportToWorldPoint(new Vector3(0, 1, viewLength))
			};

			// After the first build, the same array instance is reused and overwritten in place.
			if(keyPoints == null || keyPoints.Length != corners.Length){
				keyPoints = new Vector3[corners.Length];
			}
			for(int i = 0; i < corners.Length; i++){
				keyPoints [i] = corners [i];
			}
				
			// Method 0 takes the camera's six planes. Method 1 builds four side planes through the
			// apex plus one far plane.
			if (this.checkMethod == 0) {
				planes = GeometryUtility.CalculateFrustumPlanes (cam);
			} else if (this.checkMethod == 1) {
				planes = new Plane[]{
				new Plane (corners [0], corners [1], corners [2]),
				new Plane (corners [0], corners [2], corners [3]),
				new Plane (corners [0], corners [3], corners [4]),
				new Plane (corners [0], corners [4], corners [1]),
				new Plane (corners [1], corners [3], corners [2]),
				};
			}

			// Leaves frustumObj unrotated in world space, whatever the probe's rotation is.
			this.frustumObj.transform.rotation = Quaternion.identity;

			// Refreshed only here, so after moving the probe to another floor, the frustum must be
			// rebuilt before the same-floor check is correct.
			this.floorPlan = FindFloorPlan(this);
		}

		//是否显示视域棱台
		public bool IsShowFrustumBody()
		{
			return this.showFrustum;
		}

		//隐藏视域棱台
		public void HideFrustumBody()
		{
			this.showFrustum = false;
			if (this.frustumObj != null) {
				this.frustumObj.SetActive (false);
			}
			if (this.frustumBody != null) {
				this.frustumBody.Hide ();
			}
		}

		//显示视域棱台
		public void ShowFrustumBody()
		{
			// Does nothing while the placement is hidden, so showFrustum stays false. The first
			// show creates the body through ChangeFrustumBody.
			if (!isShown) return;

			this.showFrustum = true;
			if (this.frustumObj != null) {
				this.frustumObj.SetActive(true);
			}
			if (frustumBody != null) {
				frustumBody.Show ();
				SetFrustumBodyProperty ();
			} else {
				ChangeFrustumBody (false);
			}
		}

		/// <summary>
		/// Rebuilds the body immediately, even when the frustum is hidden; its settings are applied
		/// later, on show.
		/// </summary>
		public void SetShowType(int type)
		{
			this.showType = type;
			ChangeFrustumBody (false);
		}

		/// <summary>
		/// Forces a clear and recreate even when the type is unchanged.
		/// </summary>
		public void ResetShow()
		{
			ChangeFrustumBody (true);
		}
			
		/// <summary>
		/// Only this probe's ray body is rebuilt with the new count. Other probes' existing bodies
		/// are not rebuilt here.
		/// </summary>
		public void SetRayCount(int cnt)
		{
			this.rayCount = cnt;
			if (RayFrustumBody.rayCount != cnt) {
				RayFrustumBody.rayCount = cnt;
			}
			if(this.showType == 1 && frustumBody != null){
				frustumBody.ClearBody();
				frustumBody = new RayFrustumBody();
				frustumBody.CreateBody (this.frustumObj.transform);
				SetFrustumBodyProperty ();
			}
		}

		public void SetBodyColor(Color clr)
		{
			this.bodyColor = clr;
			if (frustumBody != null) {
				this.frustumBody.SetBodyColor (clr);
			}
		}

		public void SetBorderColor(Color clr)
		{
			this.borderColor = clr;
			if (frustumBody != null) {
				this.frustumBody.SetBorderColor (clr);
			}
		}

		/// <summary>
		/// A solid body ignores this, but the value is kept and applied if the type later switches
		/// to ray.
		/// </summary>
		public void SetPlaneColor(Color clr)
		{
			this.planeColor = clr;
			if (frustumBody != null) {
				if(frustumBody is RayFrustumBody){
					RayFrustumBody body = frustumBody as RayFrustumBody;
					body.SetPlaneColor (clr);
				}
			}
		}

		public void SetLaserColor(Color clr)
		{
			this.laserColor = clr;
			if (frustumBody != null) {
				if(frustumBody is RayFrustumBody){
					RayFrustumBody body = frustumBody as RayFrustumBody;
					body.SetLaserColor (clr);
				}
			}
		}

		public void SetOutlineColor(Color clr)
		{
			this.outlineColor = clr;
			if (frustumBody != null) {
				if(frustumBody is RayFrustumBody){
					RayFrustumBody body = frustumBody as RayFrustumBody;
					body.SetOutlineColor (clr);
				}
			}
		}

		/// <summary>
		/// Returns early when the value is unchanged, so no redundant push happens.
		/// </summary>
		public void ShowBody(bool show)
		{
			if (this.showBody == show) {
				return;
			}
			this.showBody = show;
			if (showFrustum && frustumBody != null) {
				this.frustumBody.ShowBody (show);
			}
		}

		public void ShowBorder(bool show)
		{
			if (this.showBorder == show) {
				return;
			}
			this.showBorder = show;
			if (showFrustum && frustumBody != null) {
				this.frustumBody.ShowBorder (show);
			}
		}

		public void ShowPlane(bool show)
		{
			if (this.showPlane == show) {
				return;
			}
			this.showPlane = show;
			if (showFrustum && frustumBody != null) {
				if(frustumBody is RayFrustumBody){
					RayFrustumBody body = frustumBody as RayFrustumBody;
					body.ShowPlane (show);
				}
			}
		}

		public void ShowLaser(bool show)
		{
			if (this.showLaser == show) {
				return;
			}
			this.showLaser = show;
			if (showFrustum && frustumBody != null) {
				if(frustumBody is RayFrustumBody){
					RayFrustumBody body = frustumBody as RayFrustumBody;
					body.ShowLaser (show);
				}
			}
		}

		public void ShowOutline(bool show)
		{
			if (this.showOutline == show) {
				return;
			}
			this.showOutline = show;
			if (showFrustum && frustumBody != null) {
				if(frustumBody is RayFrustumBody){
					RayFrustumBody body = frustumBody as RayFrustumBody;
					body.ShowOutline (show);
				}
			}
		}

		public void SetBorderWidth(float width)
		{
			if (this.borderWidth == width) {
				return;
			}
			this.borderWidth = width;
			if (showFrustum && frustumBody != null) {
				this.frustumBody.SetBoderWidth (width);
			}
		}

		public void SetLaserWidth(float width)
		{
			if (this.laserWidth == width) {
				return;
			}
			this.laserWidth = width;
			if (showFrustum && frustumBody != null) {
				if(frustumBody is RayFrustumBody){
					RayFrustumBody body = frustumBody as RayFrustumBody;
					body.SetLaserWidth (width);
				}
			}
		}

		public void SetOutlineWidth(float width)
		{
			if (this.outlineWidth == width) {
				return;
			}
			this.outlineWidth = width;
			if (showFrustum && frustumBody != null) {
				if(frustumBody is RayFrustumBody){
					RayFrustumBody body = frustumBody as RayFrustumBody;
					body.SetOutlineWidth (width);
				}
			}
		}

		/// <summary>
		/// Rebuilds the body only while it is shown.
		/// </summary>
		public void ResetScan()
		{
			if (showFrustum && frustumBody != null) {
				ChangeFrustumBody (true);
			}
		}

		/// <summary>
		/// With no body, it creates one by showType. When the body's type no longer matches
		/// showType, it clears the old body and creates the other type. When the type matches, it
		/// rebuilds only if bReset is set. The new body is parented to frustumObj, and settings are
		/// always reapplied, though that step does nothing while hidden.
		/// </summary>
		private void ChangeFrustumBody(bool bReset)
		{
			bool needsCreate = false;
			if (frustumBody == null) {
				if (this.showType == 0) {
					frustumBody = new SolidFrustumBody ();
				} else {
					frustumBody = new RayFrustumBody ();
				}
				needsCreate = true;
			} else if (frustumBody is RayFrustumBody && this.showType == 0) {
				frustumBody.ClearBody ();
				frustumBody = new SolidFrustumBody ();
				needsCreate = true;
			} else if (frustumBody is SolidFrustumBody && this.showType == 1) {
				frustumBody.ClearBody ();
				frustumBody = new RayFrustumBody ();
				needsCreate = true;
			} else if(bReset){
				frustumBody.ClearBody ();
				needsCreate = true;
			}
			if (needsCreate) {
				frustumBody.CreateBody (this.frustumObj.transform);
			}
			SetFrustumBodyProperty ();
		}

		/// <summary>
		/// The ray-only settings cast by showType == 1, relying on ChangeFrustumBody having already
		/// created a body of the matching type.
		/// </summary>
		private void SetFrustumBodyProperty()
		{
			if (frustumBody != null && showFrustum) {
				this.frustumBody.SetBodyColor (this.bodyColor);
				this.frustumBody.SetBorderColor (this.borderColor);
				this.frustumBody.ShowBorder (this.showBorder);
				this.frustumBody.ShowBody (this.showBody);
				this.frustumBody.SetBoderWidth (this.borderWidth);

				if (this.showType == 1) {
					RayFrustumBody body = frustumBody as RayFrustumBody;
					body.SetPlaneColor (this.planeColor);
					body.SetLaserColor (this.laserColor);
					body.SetOutlineColor (this.outlineColor);
					body.ShowPlane (this.showPlane);
					body.ShowLaser (this.showLaser);
					body.ShowOutline (this.showOutline);
					body.SetLaserWidth (this.laserWidth);
					body.SetOutlineWidth (this.outlineWidth);
				}
			}
		}

		//用于重新确定一下棱台位置
		public void repair() {
			Queue<BaseObject> objs = new Queue<BaseObject>();
			objs.Enqueue(this);
			ProcessVideoProbe(objs);
		}

		public bool isOpen(){
			return this.opened;
		}

		/// <summary>
		/// Acts only when the requested state differs from the shown state. If the placement is
		/// hidden, ShowFrustumBody returns early but opened still becomes true, so a later
		/// Show(true) displays the frustum.
		/// </summary>
		public void open(bool toggle){
			if (this.IsShowFrustumBody() != toggle) {
				if (toggle) {
					ShowFrustumBody();
				}else{
					HideFrustumBody();
				}

				this.opened = toggle;
			}
		}

		public float getAngle(){
			return fieldOfView;
		}

		/// <summary>
		/// Same as the FieldOfView setter, but it skips the rebuild when the value is unchanged.
		/// </summary>
		public void setAngle(float angle){
			if (angle != fieldOfView) {
					fieldOfView = angle;
					CreateViewFrustum();				
			}
		}

		public float getLength(){
			return viewLength;
		}

		public void setLength(float len){
			if (len != viewLength) {
				viewLength = len;
				CreateViewFrustum ();
			}
		}

		public float getPitch(){
			return Pitch;
		}
			
		/// <summary>
		/// The Pitch setter already rebuilds, so a changed pitch builds the frustum twice.
		/// </summary>
		public void setPitch(float pitch){
			if (pitch != Pitch) {
				Pitch = pitch;
				CreateViewFrustum ();
			}
		}

		public string getUrl() {
			return URL;
		}

		public void setUrl(string url) {
			URL = url;
		}
		
		#region VideoProbeMemento

		/// <summary>
		/// Holds the same view fields that Clone copies.
		/// </summary>
		public class VideoProbeMemento : PlacementMemento
		{
			protected string url;
			protected float aspect;
			protected float fieldOfView;
			protected float viewLength;
			protected float pitch;

			public VideoProbeMemento() : base()
			{

			}

			public VideoProbeMemento(VideoProbe vp) : base(vp)
			{
				aspect = vp.aspect;
				fieldOfView = vp.fieldOfView;
				viewLength = vp.viewLength;
				pitch = vp.pitch;
				url = vp.URL;
			}

			public override string MementoType()
			{
				return "VideoProbe";
			}

			/// <summary>
			/// Always writes "url", even when empty, unlike SaveJson. DeseriallizeFromJson reads
			/// all five keys unconditionally, including "pitch" and "url".
			/// </summary>
			public void SerializeToJson(JsonWriter jsonWriter) {
				base.SerializeToJson (jsonWriter);

				jsonWriter.WritePropertyName("ascept");
				jsonWriter.Write(this.aspect);

				jsonWriter.WritePropertyName("field");
				jsonWriter.Write(this.fieldOfView);

				jsonWriter.WritePropertyName("length");
				jsonWriter.Write(this.viewLength);

				jsonWriter.WritePropertyName("pitch");
				jsonWriter.Write(this.pitch);

				jsonWriter.WritePropertyName("url");
				jsonWriter.Write(this.url);
			}

			public void DeseriallizeFromJson(JsonData jsonData) {
				base.DeseriallizeFromJson (jsonData);

				this.aspect = float.Parse(jsonData ["ascept"].ToString ());
				this.fieldOfView = float.Parse (jsonData ["field"].ToString ());
				this.viewLength = float.Parse (jsonData ["length"].ToString ());
				this.pitch = float.Parse (jsonData ["pitch"].ToString ());
				this.url = jsonData ["url"].ToString ();
			}

			/// <summary>
			/// Aspect, field of view and length are set directly. Pitch goes through the setter
			/// last, so the single rebuild it triggers already uses all restored values.
			/// </summary>
			public void Restore(VideoProbe vp)
			{
				base.Restore(vp);
				vp.aspect = aspect;
				vp.fieldOfView = fieldOfView;
				vp.viewLength = viewLength;
				vp.Pitch = pitch;
				vp.URL = this.url;
			}
		}
		#endregion
	}
}
