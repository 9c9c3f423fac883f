/*
 * Places one bundle-backed model in the scene and gives scripts a small API over it. Build applies
 * the stored init transform, finds or creates the bundle object and copies its props into the
 * property dictionary. It then either instantiates the prefab at once or shows a translucent
 * temporary cube until BundleCallback reports Ready. SetupPrefabObject and AfterSetup cache
 * renderers and colliders and replay the material, texture, color, transparency and animation
 * state that LoadJson, Clone or PlacementMemento.Restore stored beforehand. Those three only fill
 * fields, so Build must run after them. The lower-case methods are thin wrappers over the
 * transform, rigidbody, trail, animation and attach features.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Jurassic;
using Jurassic.Library;
using Scorpio;

namespace Dranonor
{
	/// <summary>
	/// Besides the model itself it owns a list of attached child placements, which are shown,
	/// hidden, stopped and destroyed together with it.
	/// </summary>
	public class Placement : BaseObject
	{

		// ====================================== //
		// attribute
		public string bundleId;					// bundle id
		/// <summary>
		/// Passed to FindOrCreateBundleObj in Build; LoadJson sets it from the scene's used-bundle
		/// table, or to empty when loading deploy data.
		/// </summary>
		protected string bundleVersion;
		/// <summary>
		/// Shared bundle descriptor that supplies props, size, color, prefab and the ready/request
		/// flags; Build looks one up only while this is null.
		/// </summary>
		protected BundleObj bundleObj;			//
		/// <summary>
		/// Either the prefab instance's direct child named "Body" or, when there is none, the
		/// prefab instance itself.
		/// </summary>
		protected GameObject bodyObj;			// object body object
		/// <summary>
		/// Null until the bundle is ready and its prefab has been instantiated; SetColor,
		/// SetTransparent, SetColorFlash and setMaterial test it to decide whether to apply now or
		/// store the request for AfterSetup.
		/// </summary>
		protected GameObject realObject;		// real 3d object
		/// <summary>
		/// Cube shown while the bundle is missing or still downloading; it is destroyed as soon as
		/// the prefab instance replaces it.
		/// </summary>
		protected GameObject dumpObject;
		/// <summary>
		/// Transparent material of the cube, whose alpha BundleCallback raises with download
		/// progress.
		/// </summary>
		protected Material dumpMaterial;
		/// <summary>
		/// Keeps BundleCallback from being added twice to the bundle's callback list; Clear removes
		/// it and resets the flag.
		/// </summary>
		protected bool regBundleCallback;
		/// <summary>
		/// Applied as local position, rotation and scale when Build runs; filled by BuildParam,
		/// LoadJson, Clone or PlacementMemento.Restore.
		/// </summary>
		public Vector3 initPos = Vector3.zero;					// initial postion
		public Quaternion initRot = Quaternion.identity;				// initial rotation
		public Vector3 initScale = Vector3.one;				// initial scale

		/// <summary>
		/// Looked up through Language.get once, when the class is first initialised.
		/// </summary>
		public static string DefaultName = Language.get("物体");
		private MonitorData monitorData;

		/// <summary>
		/// Static, so it switches the temporary cube off for every placement; with it false, a
		/// placement whose bundle is missing or loading has no visible geometry.
		/// </summary>
		private static bool useDumpCube = true;
		/// <summary>
		/// White means no pending color request; AfterSetup applies at most one of initColor,
		/// initColorFlash and initTransparency, in that order of preference.
		/// </summary>
		private Color initColor = Color.white;
		private Color initColorFlash = Color.white;
		/// <summary>
		/// -1 marks "no transparency requested", since 1.0 is a real value meaning opaque.
		/// </summary>
		private float initTransparency = -1;
		private string initAnimName;
		private Material initMaterial;
		protected bool shouldSaveJson = true;
		/// <summary>
		/// Size of the unscaled bounds, each axis clamped to [0.000001, 999999], so the BodySize
		/// setter never divides by zero.
		/// </summary>
		protected Vector3 bodySize;
		/// <summary>
		/// While true this placement is counted in LicenseManager.ReceiveDataCount: LoadJson
		/// increments the count and Clear decrements it.
		/// </summary>
		protected bool isReceiveDataEnabled;
		/// <summary>
		/// Two vectors; SaveJson and the memento write exactly elements 0 and 1.
		/// </summary>
		protected Vector3[] camInfo;
		public AnimInfo animInfo;

		/// <summary>
		/// Animation state read by LoadJson and held here until InitAnim has an Animator to apply
		/// it to.
		/// </summary>
		private float loadAnimSpeed = 1f;
		private bool loadAnimIsPlay = false;
		private string loadCurAnim = string.Empty;

		/// <summary>
		/// Raised by SetupPrefabObject and then set to null, so each subscription fires at most
		/// once.
		/// </summary>
		public event System.Action<Placement> OnBuildComplete;
		public System.Action<Placement> OnDeselectCallback;
		public System.Action<Placement> OnCloneOverCallback;

		protected LODGroup lodGroup;
		/// <summary>
		/// Property key that enables BuildLod; its value is parsed as the LOD transition height.
		/// </summary>
		private static string lodPropKey = "_lod_";

		// ====================================== //
		// BaseObject
		public Placement() : base()
		{
			// Created here because ClearAttachObjects, ShowAttchObjects, stopAnim and getAnimNames
			// iterate the list without a null check.
			attachObjs = new List<AttachObj>();
		}

		public override string Cls
		{
			get { return "Placement"; }
		}

		public override int ClsID 
		{
			get { return ObjectFactory.CLSID_PLACEMENT; }
		}
		
		public override string TagString
		{
			get { return "Placement"; }
		}

		public string BundleId
		{
			get { return bundleId; }
			set { bundleId= value; }
		}

		public BundleObj BundleObj
		{
			get { return bundleObj; }
			set { bundleObj = value; }
		}
		
		/**
	 * Get placement body.
	 * 
	 */
		public GameObject Body
		{
			get { return bodyObj; }
		}

		/**
		 * Get monitor data of placement.
		 * 
		 */
		public MonitorData MonitorDatas
		{
			// Unlike GetMonitorData, reading this property creates the monitor data when it does
			// not exist yet.
			get { return GetOrCreateMonitorData(); }
		}

		/**
		 * Get monitor data of placement.
		 * 
		 */
		public MonitorData GetMonitorData()
		{
			return monitorData;
		}

		/**
		 * Get monitor data of placement. Create a new one if not exist.
		 * 
		 */
		public MonitorData GetOrCreateMonitorData()
		{
			// Created at most once per placement and keyed by its ID; Clear destroys it again, and
			// SaveJson writes the "monitor" block only when it exists.
			if (monitorData == null)
			{
				monitorData = MonitorManager.Instance.CreateData(ID);
				monitorData.SetOwner(this);
			}
			return monitorData;
		}

		/**
		 * Billboard relevant.
		 * 
		 */
		public int BillboardIdx
		{
			// A value above zero registers the placement with BillboardConfiger in LoadJson and
			// Clone; any nonzero value makes SaveJson write the billboard fields.
			get;
			set;
		}

		public string BillboardTag
		{
			get;
			set;
		}

		public bool Billboard3D
		{
			get;
			set;
		}

		public bool BillboardShow
		{
			get;
			set;
		}

		public bool BillboardEditVisible
		{
			get;
			set;
		}


		public bool ShouldSaveJson
		{
			get { return shouldSaveJson; }
			set { shouldSaveJson = value; }
		}

		public Vector3 BodySize
		{
			set
			{
				// Converts a wanted size into a scale by dividing by the unscaled bodySize: with
				// bodySize (2,1,4) and value (4,1,2) the local scale becomes (2,1,0.5).
				transform.localScale = new Vector3(value.x / bodySize.x, value.y / bodySize.y, value.z / bodySize.z);
			}

			get
			{
				Vector3 curScale = transform.localScale;
				// Uses the local scale only, so the parents' scale is not included in the size.
				return new Vector3(bodySize.x * curScale.x, bodySize.y * curScale.y, bodySize.z * curScale.z);
			}
		}

		public float AboveFloor
		{
			// Height relative to the parent transform, not a world height.
			get { return transform.localPosition.y; }
			set
			{
				Vector3 p = transform.localPosition;
				p.y = value;
				transform.localPosition = p;
			}
		}

		public float RotYAngle
		{
			get { return this.transform.eulerAngles.y; }
			set
			{
				// Keeps the current world x and z Euler angles and replaces only the y angle.
				Vector3 e = this.transform.rotation.eulerAngles;
				e.y = value;
				this.transform.rotation = Quaternion.Euler(e);
			}
		}

		public static bool UseDumpCube
		{
			get { return useDumpCube; }
			set { useDumpCube = value; }
		}

		/**
		 * receive data from data control.
		 * 
		 */
		public bool ReceiveDataEnabled
		{
			set { isReceiveDataEnabled = value;}
			get { return isReceiveDataEnabled; }
		}

		public Vector3[] CamInfo {
			get {
				return camInfo;
			}
			set {
				camInfo = value;
			}
		}

		private void Update()
		{
			// Drives the animation completion callback once per frame.
			if (animInfo != null)
			{
				animInfo.UpdateAnim();
			}
		}

		private void Awake()
		{
		}

		// ====================================== //
		// action
		private bool isFromLoad;
		private bool isFromClone;
		private bool isFromMomo;
		/// <summary>
		/// Per-renderer material settings filled by LoadJson, Clone or a memento, and consumed by
		/// MatManager in AfterSetup.
		/// </summary>
		private Dictionary<string, MatManager.MatConfig> matCfgInfo = new Dictionary<string, MatManager.MatConfig>();
		/// <summary>
		/// Written by ReadJsonForRendererWrapper in LoadJson and applied through ReadyMatSetting in
		/// AfterSetup.
		/// </summary>
		private MatManager.MatSetting matSetInfo;
		/// <summary>
		/// Id of the texture currently applied over the bundle's own; AfterSetup reapplies it, and
		/// an id starting with "http:" is fetched as a URL texture.
		/// </summary>
		public string customTexID = string.Empty;
		protected BundleObj customTexObj;
		/// <summary>
		/// The texID passed to a download that is still pending, and the resolved id it became;
		/// both are cleared when that download completes or is cancelled.
		/// </summary>
		private string operatingCustomTexture;
		private string operatingCustomTextureUrl;
		/// <summary>
		/// Resolved ids whose pending Ready callback must do nothing; each entry is removed when
		/// its callback consumes it.
		/// </summary>
		private List<string> cancelCustomTextures = new List<string>();

		public Dictionary<string, MatManager.MatConfig> MatCfgInfo
		{
			get { return matCfgInfo; }
		}

		/// <summary>
		/// 得到自定义的贴图ID
		/// </summary>
		/// <returns></returns>
		public string GetCustomTextureID()
		{
			return customTexID;
		}

		/// <summary>
		/// 获取正在下载中的URL
		/// </summary>
		/// <returns>The downloading custom texture.</returns>
		public string GetDownloadingCustomTexture()
		{
			return operatingCustomTexture;
		}

		/// <summary>
		/// 取消正在进行的URL切换签字
		/// </summary>
		public void cancelCustomTextureOp()
		{
			// Records the resolved id so the pending Ready callback for that download returns
			// early, leaving the current texture unchanged.
			cancelCustomTextures.Add(operatingCustomTextureUrl);
			operatingCustomTexture = null;
			operatingCustomTextureUrl = null;
		}

		/// <summary>
		/// 设置自定义贴图
		/// 简而言之，将落地板上创建的zip包名字传进来，将zip包名解析成bundleID
		/// </summary>
		/// <param name="texID"></param>
		public void SetCustomTexture(string texID)
		{
			SetCustomTexture(texID, null, false);
		}

		public void SetCustomTexture(string texID, System.Action action)
		{
			SetCustomTexture(texID, action, false);
		}

		public void SetCustomTexture(string texID, System.Action action, bool bURL)
		{
			// Status 0 means the texture is ready, 1 means revert to the bundle's own texture, 2
			// means still downloading and -1 means failed; the out parameter gives the texture's
			// bundle object.
			int downloadStatus = bURL ? BundleLibrary.Instance.DownloadURLTexture(texID, out customTexObj) : BundleLibrary.Instance.DownloadCustomTexture(texID, out customTexObj);
			if (downloadStatus == 0) // ready
			{
				customTexID = customTexObj.id;
				// Renderers are cached only once AfterSetup has run; before that only the id is
				// stored, and AfterSetup calls this method again to apply it.
				if (cachedRenderers != null && cachedRenderers.Length > 0)
				{
					if (customTexObj.texture != null)
					{
						TextureWrapper mTexture = MatManager.Instance.AddTexture(customTexObj.texture, customTexID);
						for (int i = 0; i < cachedRenderers.Length; i++)
						{
							MatChanger.SetMainTexture(cachedRenderers[i], mTexture);
						}
					} else {
						Debug.LogWarning(customTexID + "自定义贴图为空！");
					}
				}
				if (action != null)
				{
					action();
				}
			}
			else if (downloadStatus == 1) // normal
			{
				// Clearing the id makes saves, clones and later setups use the bundle material's
				// main texture.
				customTexID = string.Empty;
				if (cachedRenderers != null && cachedRenderers.Length > 0)
				{
					// Needs the placement's own bundle object, because the main texture of its
					// material is put back on every renderer.
					TextureWrapper mTexture = MatManager.Instance.AddTexture(GetBundleObj().material.mainTexture, GetBundleObj().id);
					for (int i = 0; i < cachedRenderers.Length; i++)
					{
						MatChanger.SetMainTexture(cachedRenderers[i], mTexture);
					}
				}
				if (action != null)
				{
					action();
				}
			}
			else if (downloadStatus == 2)
			{
				// The id is set before the texture arrives, so a save or clone taken meanwhile
				// keeps the pending texture.
				customTexID = customTexObj.id;
				// bundle is loading
				operatingCustomTexture = texID;
				operatingCustomTextureUrl = customTexID;
				// Local copy captured by the callback, so the cancel check tests this request's id
				// even after the fields are reused by a later request.
				string curOperatingCustomTextureUrl = customTexID;
				customTexObj.TextureChangeList.Add(delegate(BundleState state, float prog, string msg) {
					// Only the Ready state is handled; progress and error reports for the texture
					// are ignored.
					if (state == BundleState.Ready) {
						if (cancelCustomTextures.Contains(curOperatingCustomTextureUrl)) {
							cancelCustomTextures.Remove(curOperatingCustomTextureUrl);
							return;
						}

						if (cachedRenderers != null && cachedRenderers.Length > 0)
						{
							if (customTexObj.texture != null)
							{
								TextureWrapper mTexture = MatManager.Instance.AddTexture(customTexObj.texture, customTexID);
								for (int i = 0; i < cachedRenderers.Length; i++)
								{
									MatChanger.SetMainTexture(cachedRenderers[i], mTexture);
								}
							} else {
								Debug.LogWarning(customTexID + "自定义贴图为空！");
							}
						}
						if (action != null)
						{
							action();
						}

						operatingCustomTexture = null;
						operatingCustomTextureUrl = null;

						// Runs the post-build hook again now that the texture has actually
						// changed.
						BuildAfterCallback();
					}
				});
			}
			else if (downloadStatus == -1)
			{ // failed
				if (action != null)
				{
					action();
				}
			}

			// Runs for every status, including a download that is still pending.
			BuildAfterCallback();
		}


		/// <summary>
		/// Gets the bundle object.
		/// </summary>
		/// <returns>The bundle object.</returns>
		public BundleObj GetBundleObj()
		{
			return bundleObj;
		}
			
		/**
		 * create placement memento.
		 * 
		 */
		public override IMemento CreateMemento()
		{
			PlacementMemento pm = new PlacementMemento(this);
			return pm;
		}

		/**
		 * restore placement from memento.
		 * 
		 */
		public override void RestoreMemento(IMemento mem)
		{
			PlacementMemento pm = mem as PlacementMemento;
			pm.Restore(this);
		}

		/**
		 * set parent object.
		 * 
		 */
		protected override void BeforeParentChanged()
		{
			// Removes this placement from the old parent's placement list before the parent
			// changes; Clear also calls it.
			if (this.parentObject == null) {
				return;
			}
			if (parentObject.ClsID == ObjectFactory.CLSID_FLOORPLAN) {
				FloorPlan fp = parentObject as FloorPlan;
				fp.placementList.Remove(this);
			} else if (parentObject.ClsID == ObjectFactory.CLSID_PLACEMENTGROUP) {
				PlacementGroup pg = parentObject as PlacementGroup;
				pg.placementList.Remove(this);
			}
		}

		protected override void NotifyParentChanged()
		{
			// A floor-plan parent puts the transform under its placementRoot with a blue
			// highlight, a group parent under the group with a yellow one; a placement parent only
			// reparents the transform and adds it to no list.
			if (parentObject.ClsID == ObjectFactory.CLSID_FLOORPLAN) {
				FloorPlan fp = parentObject as FloorPlan;
				this.transform.parent = fp.placementRoot;
				fp.placementList.Add(this);
				highColor = Color.blue;
			} else if (parentObject.ClsID == ObjectFactory.CLSID_PLACEMENTGROUP) {
				PlacementGroup pg = parentObject as PlacementGroup;
				this.transform.parent = pg.transform;
				pg.placementList.Add(this);
				highColor = Color.yellow;
			} else if (parentObject.ClsID == ObjectFactory.CLSID_PLACEMENT) {
				Placement plc = parentObject as Placement;
				this.transform.parent = plc.transform;
			}
		}

		/**
		 * set pick enabled.
		 * 
		 */
		public override void SetPickEnabled(bool bEnable)
		{
			// No layer change when the state is unchanged, so repeated calls cost nothing.
			if (this.isPickEnabled == bEnable) {
				return;
			}

			if (realObject) {
				// Switching to the ignore-raycast layer hides the root and every cached collider
				// from picking; other children keep their layer.
				realObject.layer = bEnable ? Global.LayerMaskDefault : Global.LayerMaskIgnoreRaycast;
			}

			if (cachedColliders != null) {
				for (int i = 0; i < cachedColliders.Length; i++) {
					cachedColliders[i].gameObject.layer = (bEnable ? Global.LayerMaskDefault : Global.LayerMaskIgnoreRaycast);
				}
			}
			this.isPickEnabled = bEnable;
		}

		public void SetScale(Vector3 s)
		{
			this.transform.localScale = s;
		}

		/**
		 * called when select.
		 * 
		 */
		public override void OnSelect()
		{
			if (parentObject.ClsID == ObjectFactory.CLSID_FLOORPLAN) {
				highColor = Color.blue;
			} else if (parentObject.ClsID == ObjectFactory.CLSID_PLACEMENTGROUP) {
				// Inside a group, blue marks the one object selected alone; when several are
				// selected together each member shows yellow.
				if (Selector.Instance.SelectedList.Count == 1 &&
					(Selector.Instance.SelectedList[0] == this)) {
					highColor = Color.blue;
				} else {
					highColor = Color.yellow;
				}
			} else if(parentObject.ClsID == ObjectFactory.CLSID_PLACEMENT) {
				highColor = Color.blue;
			}
			
			base.OnSelect();
			// AfterSetup reads this flag to redo the selection effect on a model that is
			// instantiated after selection.
			this.selected = true;
		}

		/**
		 * called when deselect.
		 * 
		 */
		public override void OnDeselect()
		{
			base.OnDeselect();

			if (OnDeselectCallback != null)
			{
				OnDeselectCallback(this);
			}
		}

		public void BuildParam(string _name, string _bundleId)
		{
			// Places the object at the parent's origin with identity rotation and unit scale.
			BuildParam(_name, _bundleId, Vector3.zero, Quaternion.identity, Vector3.one);
		}

		public void BuildParam(string _name, string _bundleId, Vector3 p, Quaternion r)
		{
			this.name = _name; 
			this.bundleId = _bundleId;
			this.initPos = p;
			this.initRot = r;
			// This overload always resets the scale to one.
			this.initScale = Vector3.one;

			Build();
		}

		public void BuildParam(string _name, string _bundleId, Vector3 p, Quaternion r, Vector3 s)
		{
			this.name = _name;
			this.bundleId = _bundleId;
			this.initPos = p;
			this.initRot = r;
			this.initScale = s;

			Build();
		}


		public override void Build()
		{
			// After a successful Build, further calls do nothing until Clear resets inited.
			if (inited) {
				return;
			}

			// The transform is set first so that the temporary cube is placed at the right world
			// position.
			transform.localPosition = initPos;
			transform.localRotation = initRot;
			transform.localScale = initScale;

			if (bundleObj == null)
			{
				BundleObj obj = BundleLibrary.Instance.FindOrCreateBundleObj(bundleId, BundleType.Placement, bundleVersion);
				if (obj == null)
				{
					// Leaves inited false so that a later Build retries the bundle lookup.
					Debug.LogWarning(bundleId + " not found in BundleLibrary!");

					// Use dump object.
					SetupDumpObject();

					inited = false;
					return;
				}
				bundleObj = obj;
			}

			IDictionary<string, string> props = bundleObj.props;
			var it = props.GetEnumerator();
			while (it.MoveNext())
			{
				// Bundle props overwrite entries with the same key; keys that exist only on the
				// placement are kept.
				propertyDict[it.Current.Key] = it.Current.Value;
			}

			if (!bundleObj.ready) {
				// A download is requested only if none is already in flight; the callback is
				// registered at most once through regBundleCallback.
				if (!bundleObj.request) {
					BundleLibrary.Instance.AddBundleRequest(bundleId);
				}
				if (!regBundleCallback) {
					bundleObj.AddCallback(BundleCallback);
					regBundleCallback = true;
				}

				// Use dump object.
				SetupDumpObject();
			} else {
				// Removes a cube left over from an earlier pass before the prefab instance
				// replaces it.
				if (dumpObject) {
					GameObject.Destroy(dumpObject);
					dumpObject = null;
				}

				SetupPrefabObject();
			}

			// Set even while the prefab is still pending; AfterSetup runs the post-build hook
			// again once the model exists.
			inited = true;

			BuildAfterCallback();
		}

		public override void Clear()
		{
			// The base cleanup always runs; the placement-specific teardown below happens only for
			// a built object.
			base.Clear();
			if (!inited) {
				return;
			}
			if (this.ParentObject != null && this.ParentObject.ClsID == ObjectFactory.CLSID_PLACEMENTGROUP) {
				var pg = this.ParentObject as PlacementGroup;
				// Undoes the childIDs entry that AfterSetup adds for clones in a group.
				pg.childIDs.Remove(ID);
			}
			// Takes this placement off its parent's list and detaches the transform, so a later
			// destroy of the parent does not reach it.
			BeforeParentChanged();
			this.transform.parent = null;

			if (dumpObject) {
				GameObject.Destroy(dumpObject);
				dumpObject = null;
			}
			if (realObject) {
				GameObject.Destroy(realObject);
				realObject = null;
			}

			if (regBundleCallback) {
				// Clear runs only when inited is true, and Build sets regBundleCallback only after
				// finding a bundle object, so bundleObj is set here.
				bundleObj.RemoveCallback(new BundleObj.CallbackDelegate(BundleCallback));
				regBundleCallback = false;
			}

			if (monitorData != null) {
				MonitorManager.Instance.DestroyData(monitorData);
				monitorData = null;
			}

			if (isReceiveDataEnabled && LicenseManager.Instance) {
				// Balances the increment made by LoadJson when receiveData was true.
				LicenseManager.Instance.ReceiveDataCount--;
				isReceiveDataEnabled = false;
			}

			// Attached placements are destroyed through ObjectManager together with this one.
			ClearAttachObjects();

			inited = false;
		}

		public override void Show(bool bShow) {
			base.Show(bShow);
			// Attached placements follow the visibility of their host.
			ShowAttchObjects(bShow);
		}

		protected virtual void BundleCallback(BundleState state, float prog, string msg)
		{
			if (state == BundleState.Progress) {
				Color c = bundleObj.color;
				// Alpha runs from 0.15 at progress 0 to 0.9 at progress 1; progress 0.5 gives 0.15
				// + 0.375 = 0.525.
				c.a = 0.15f + prog * 0.75f;

				if (dumpMaterial) {
					dumpMaterial.color = c;
				}
			}

			// The cube is removed before the prefab instance is created, so the two are never
			// shown together.
			if (state == BundleState.Ready) {
				if (dumpObject) {
					GameObject.Destroy(dumpObject);
					dumpObject = null;
				}

				SetupPrefabObject();
			}

			if (state == BundleState.Error) {
				Color c = Color.red;
				// Errors tint the cube red with the same progress-based alpha.
				c.a = 0.15f + prog * 0.75f;
				if (dumpMaterial) {
					dumpMaterial.color = c;
				}
			}
		}

		protected void SetupDumpObject()
		{
			// With the cube disabled, bodySize keeps its earlier value, which is zero for a new
			// placement.
			if (!useDumpCube) {
				return;
			}
			dumpObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
			dumpObject.name = "DumpObject";
			Vector3 pos = gameObject.transform.position;
			Vector3 size = Vector3.one;
			Color c = Color.gray;
			if (bundleObj != null) {
				size = bundleObj.size;
				c = bundleObj.color;
			}
			// Raising the cube by half its height puts its base at the placement's origin; without
			// a bundle it is a grey 1×1×1 cube.
			pos.y += size.y * 0.5f;
			dumpObject.transform.position = pos;
			dumpObject.transform.parent = gameObject.transform;
			dumpObject.transform.localScale = size;
			dumpMaterial = new Material(Shader.Find("Transparent/Diffuse"));
			dumpMaterial.color = c;
			var dumpRenderer = dumpObject.GetComponent<Renderer>();
			dumpRenderer.material = dumpMaterial;
			// The placement's scale is reset to one while measuring so bodySize is the unscaled
			// size, then restored.
			var bakScale = transform.localScale;
			transform.localScale = Vector3.one;
			// Measures the bounds of the whole placement, which at this point include the cube.
			bodySize = ObjectUtil.CalculateColliderBounds(transform).size;
			bodySize.x = Mathf.Clamp(bodySize.x, 0.000001f, 999999.0f);
			bodySize.y = Mathf.Clamp(bodySize.y, 0.000001f, 999999.0f);
			bodySize.z = Mathf.Clamp(bodySize.z, 0.000001f, 999999.0f);
			transform.localScale = bakScale;
		}

		/// <summary>
		/// Setups the prefab object.
		/// </summary>
		public void SetupPrefabObject()
		{
			if (bundleObj.prefab == null) {
				return;
			}
			// DetachChildren unparents every child of the placement, not only the old instance,
			// before the new one is created.
			if (realObject != null)
			{
				realObject.transform.parent = null;
				transform.DetachChildren();
				GameObject.Destroy(realObject);
				realObject = null;
			}

			realObject = (GameObject)GameObject.Instantiate(bundleObj.prefab);
			if (!realObject.activeSelf)
			{
				// An instance of an inactive prefab is activated so its renderers and colliders
				// are live.
				realObject.SetActive(true);
			}
			realObject.name = "RealObject";

			Transform trans = realObject.transform;
			trans.parent = gameObject.transform;
			trans.localPosition = Vector3.zero;
			trans.localRotation = Quaternion.identity;
			trans.localScale = Vector3.one;
			// First sibling, so the model precedes any nodes added to the placement later.
			trans.SetAsFirstSibling();

			// body
			Transform body = realObject.transform.FindChild("Body");
			if (body != null) {
				bodyObj = body.gameObject;
			} else {
				bodyObj = realObject;
			}

			// A clone keeps the bodySize copied from its source instead of measuring again.
			if (!isFromClone)
			{
				var bakScale = transform.localScale;
				transform.localScale = Vector3.one;
				bodySize = ObjectUtil.CalculateColliderBounds(realObject.transform).size;
				bodySize.x = Mathf.Clamp(bodySize.x, 0.000001f, 999999.0f);
				bodySize.y = Mathf.Clamp(bodySize.y, 0.000001f, 999999.0f);
				bodySize.z = Mathf.Clamp(bodySize.z, 0.000001f, 999999.0f);
				transform.localScale = bakScale;
			}
			// Renderer caching, material replay and attach-node setup must happen before
			// OnBuildComplete handlers see the object.
			AfterSetup();

			if (OnBuildComplete != null) {
				OnBuildComplete(this);
				// Cleared after the call, so the handlers do not run again when the prefab is set
				// up a second time.
				OnBuildComplete = null;
			}
		}

		/**
		 * get center position of object.
		 * 
		 */
		public Vector3 GetCenter()
		{
			// Returns the world position raised by half the scaled height: bodySize.y 2 with local
			// scale y 1.5 adds 1.5.
			Vector3 sz = this.BodySize;
			Vector3 vp = this.transform.position;
			vp.y += sz.y / 2;
			return vp;
		}

		protected virtual void AfterSetup()
		{
			if (realObject)
			{
				// Includes inactive renderers, so material and texture changes also reach parts
				// that are currently hidden.
				Renderer[] renderers = realObject.GetComponentsInChildren<Renderer>(true);
				cachedRenderers = new RendererWrapper[renderers.Length];
				for (int i = 0; i < cachedRenderers.Length; i++)
				{
					cachedRenderers[i] = new RendererWrapper();
					cachedRenderers[i].Init(renderers[i]);
				}

				if (isFromLoad)
				{
					// Applies the material configs read from JSON and recovers the custom texture
					// id stored in them.
					MatManager.Instance.ReadyLoadMaterial(cachedRenderers, matCfgInfo);
					customTexID = MatManager.GetCustomTextureID(matCfgInfo);
				}

				if (isFromClone)
				{
					MatManager.Instance.ReadyCloneMaterial(cachedRenderers, matCfgInfo);
					// Clones in a group record their ID in the group's childIDs once; Clear
					// removes it again.
					if (this.ParentObject.ClsID == ObjectFactory.CLSID_PLACEMENTGROUP)
					{
						var pg = this.ParentObject as PlacementGroup;
						if (!pg.childIDs.Contains(this.ID))
						{
							pg.childIDs.Add(this.ID);
						}
					}
				}

				if (isFromMomo)
				{
					MatManager.Instance.ReadyCloneMaterial(cachedRenderers, matCfgInfo);
				}

				if (cachedRenderers != null)
				{
					int rlen = cachedRenderers.Length;
					for (int i = 0; i < rlen; i++)
					{
						// New renderers take the current shown state, so a placement hidden before
						// its model loaded stays hidden.
						MatChanger.SetEnable(cachedRenderers[i], isShown);
					}
				}  // end of if

				cachedColliders = realObject.GetComponentsInChildren<Collider>(true);
			} else {
				cachedColliders = dumpObject.GetComponentsInChildren<Collider>(true);
			}

			if (cachedColliders != null) {
				for (int i = 0; i < cachedColliders.Length; i++) {
					// New colliders take the current pick and trigger settings, which were set
					// before the model existed.
					cachedColliders[i].gameObject.layer = (isPickEnabled ? Global.LayerMaskDefault : Global.LayerMaskIgnoreRaycast);
					cachedColliders[i].isTrigger = isTrigger;
				}
			}

			// setup animation
			if (realObject) {
				InitAnim();
			}

			if (matSetInfo != null)
			{
				MatManager.Instance.ReadyMatSetting(this, matSetInfo);
			}

			if (!string.IsNullOrEmpty(customTexID))
			{
				// Replays the stored texture; the "http:" prefix selects the URL download path,
				// any other id uses the custom-texture path.
				SetCustomTexture(customTexID, null, customTexID.StartsWith("http:") ? true : false);
			}

			if (selected) {
				// The selection effect is reset and reapplied so it covers the new renderers.
				selEffect.ResestMaterial();
				OnSelect();
			}

			// The first non-default request wins: a color suppresses a stored flash and
			// transparency.
			if (initColor != Color.white) {
				SetColor(initColor);
			} else if (initColorFlash != Color.white) {
				SetColorFlash(true, initColorFlash, 1);
			} else if (initTransparency != -1) {
				SetTransparent(initTransparency);
			}

			// Applied after color, so a stored material replaces the materials that color changes
			// were made on.
			if (initMaterial) {
				setMaterial(initMaterial);
			}

			if (!string.IsNullOrEmpty(initAnimName)) {
				if (animInfo != null) {
					animInfo.Play(initAnimName);
				}
			}

			BuildAfterCallback();

			// Attach by node name only finds nodes collected here, so it must wait until this
			// point.
			InitAttachNodes();

			// build lod
			BuildLod();
		}

		/**
		 * clone placement.
		 * 
		 */
		public override BaseObject Clone(string cloneId)
		{
			return Clone(cloneId, parentObject);
		}

		public override BaseObject Clone(string cloneId, BaseObject cloneParent)
		{
			// Goes through the overridable factory so subclasses can create their own type; Clone
			// does not call Build.
			Placement newPlc = CloneCreatePlacement(cloneId, cloneParent);
			
			newPlc.name = name;
			newPlc.bundleId = bundleId;
			// The source's current local transform becomes the clone's init transform, so a later
			// Build puts the clone on top of it.
			newPlc.initPos = this.transform.localPosition;
			newPlc.initRot = this.transform.localRotation;
			newPlc.initScale = this.transform.localScale;
			newPlc.bodySize = this.bodySize;
			newPlc.customTexID = this.customTexID;
			// A new dictionary, so later property changes on either object do not affect the
			// other.
			newPlc.propertyDict = new Dictionary<string, string>(propertyDict);
			DisplaySetting ds = SceneLoader.Instance.GetDisplaySetting ();
			// Pickable and hidden flags are stored by object ID in the display setting, so they
			// are copied by ID here.
			ds.SetPickable (newPlc.ID, ds.GetPickable(this.ID));
			ds.SetHidden (newPlc.ID, ds.GetHidden(this.ID));
			newPlc.isReceiveDataEnabled = this.isReceiveDataEnabled;
			// The clone receives the same camInfo array object, not a copy.
			newPlc.camInfo = this.camInfo;

			if (!string.IsNullOrEmpty(this.UserID))
			{
				newPlc.UserID = CloneUserID(this.UserID);
			}

			// Makes SetupPrefabObject keep the copied bodySize and AfterSetup apply the cloned
			// material configs.
			newPlc.isFromClone = true;

			// Material state is taken from the source's current renderers and applied in
			// AfterSetup; a source whose model is not loaded yet gives none.
			newPlc.matCfgInfo = MatManager.FillMaterialConfig(this.cachedRenderers);
			newPlc.Billboard3D = Billboard3D;
			newPlc.BillboardIdx = BillboardIdx;
			newPlc.BillboardTag = BillboardTag;
			newPlc.BillboardEditVisible = BillboardEditVisible;
			newPlc.OnCloneOverCallback = OnCloneOverCallback;

			if (newPlc.BillboardIdx > 0)
			{
				BillboardConfiger.Instance.Add(newPlc);
			}
			if (string.IsNullOrEmpty(newPlc.BillboardTag))
			{
				newPlc.BillboardTag = Language.get("默认");
			}
			if (newPlc.BillboardIdx > 0)
			{
				BillboardConfiger.Instance.AddTag(newPlc.BillboardTag);
			}

			if (OnCloneOverCallback != null){
				// Runs before the clone is built, so the callback sees a placement without a
				// model.
				OnCloneOverCallback(newPlc);
			}

			return newPlc;
		}

		public virtual Placement CloneCreatePlacement(string cloneId, BaseObject cloneParent)
		{
			return manager.CreateObject <Placement>(cloneId, cloneParent);
		}

		public string CloneUserID(string srcUserID)
		{
			// Strips a trailing "_<integer>" and appends the next counter for that prefix:
			// "pump_3" with a stored counter of 3 gives "pump_4", "tank" with none gives "tank_0",
			// and "a_b" keeps "a_b" as prefix because "b" is not a number.
			string newName = srcUserID;
			System.Int32 suffix;
			int postIndex = srcUserID.LastIndexOf("_");
			if (postIndex >= 0)
			{ // find out
				string postStr = srcUserID.Substring(postIndex + 1);
				if (postStr != null && postStr.Length > 0 && System.Int32.TryParse(postStr, out suffix))
				{ // valid num string
					newName = srcUserID.Substring(0, postIndex);
				}
			}
			int newPostFix = 0;
			if (UserObjectManager.Instance.prefixDict.ContainsKey(newName))
			{
				newPostFix = UserObjectManager.Instance.prefixDict[newName];
				newPostFix++;
			}
			// The counter is stored back, so repeated clones of the same prefix get increasing
			// suffixes.
			UserObjectManager.Instance.prefixDict[newName] = newPostFix;

			return newName + "_" + newPostFix.ToString();
		}

		/**
		 * Init animation.
		 * 
		 */
		private void InitAnim()
		{
			// Searches the whole placement, and with several Animators only the first one is used.
			Animator[] all = transform.GetComponentsInChildren<Animator>();
			if (all != null) {
				if (all.Length == 1) {
					animInfo = new AnimInfo(all[0]);
				} else if (all.Length > 1) {
					animInfo = new AnimInfo(all[0]);
					Debug.LogWarning("placement has multi animator!");
				}
			}

			// The loaded speed and play state are applied only when a clip name was loaded.
			if (string.IsNullOrEmpty(this.loadCurAnim) == false && animInfo != null)
			{
				animInfo.curAnim = this.loadCurAnim;
				animInfo.Speed = this.loadAnimSpeed;
				if (this.loadAnimIsPlay)
                {
					animInfo.Play();
                }
                else
                {
					animInfo.Stop();
                }
			}
		}

		/**
		 * save placement json.
		 * 
		 */
		public override void SaveJson(LitJson.JsonWriter jsonWriter)
		{
			SaveJson(jsonWriter, false);
		}

		public virtual void SaveJson(LitJson.JsonWriter jsonWriter, bool deploy)
		{
			// Base fields come first; LoadJson reads them back in the same order through
			// base.LoadJson.
			base.SaveJson(jsonWriter);
			
			jsonWriter.WritePropertyName("pos");
			jsonWriter.Write(StringConverter.ToString(transform.localPosition));
			
			// rot is written only when the local rotation is not identity. LoadJson leaves initRot
			// unchanged when rot is absent, and likewise for scl.
			if (!transform.localRotation.Equals(Quaternion.identity))
			{
				jsonWriter.WritePropertyName("rot");
				jsonWriter.Write(StringConverter.ToString(transform.localRotation));
			}
			
			if (transform.localScale != Vector3.one)
			{
				jsonWriter.WritePropertyName("scl");
				jsonWriter.Write(StringConverter.ToString(transform.localScale));
			}
			
			jsonWriter.WritePropertyName("bIdx");
			// Deploy data stores the bundle id directly, otherwise the index into the scene's
			// used-bundle table as a string; LoadJson mirrors both forms.
			jsonWriter.Write(deploy ? bundleId : SceneLoader.Instance.GetUsedIndexByBundleId(bundleId).ToString());
			
			MatManager.SaveJsonForRendererWrapper(cachedRenderers, jsonWriter);
			
			if (animInfo != null) {
				jsonWriter.WritePropertyName("AnimInfo");
				jsonWriter.WriteObjectStart();
				// Each field is written only when it differs from the defaults LoadJson starts
				// from: no clip, play false, speed 1.
				if (!string.IsNullOrEmpty(animInfo.curAnim)) {
					jsonWriter.WritePropertyName("clip");
					jsonWriter.Write(animInfo.curAnim);
				}
				if (animInfo.IsPlay) {
					jsonWriter.WritePropertyName("play");
					jsonWriter.Write(animInfo.IsPlay);
				}
				if (animInfo.Speed != 1.0f) {
					jsonWriter.WritePropertyName("speed");
					jsonWriter.Write(animInfo.Speed);
				}
				jsonWriter.WriteObjectEnd();
			}

			// Tag and 3D flag are written only together with a nonzero index; LoadJson reads all
			// three when bbIdx is present.
			if (BillboardIdx != 0)
			{
				jsonWriter.WritePropertyName("bbIdx");
				jsonWriter.Write(this.BillboardIdx);

				jsonWriter.WritePropertyName("bbTag");
				jsonWriter.Write(this.BillboardTag);
				jsonWriter.WritePropertyName("bb3d");
				jsonWriter.Write(this.Billboard3D);
			}

			if (monitorData != null)
			{
				jsonWriter.WritePropertyName("monitor");
				jsonWriter.WriteObjectStart();
				monitorData.SaveJson(jsonWriter);
				jsonWriter.WriteObjectEnd();
			}

			// Written only when true; a missing key leaves the flag as it was.
			if (isReceiveDataEnabled) {
				jsonWriter.WritePropertyName("receiveData");
				jsonWriter.Write(isReceiveDataEnabled);
			}

			if (camInfo != null) {
				jsonWriter.WritePropertyName("camInfo");
				jsonWriter.WriteArrayStart();
				jsonWriter.Write(StringConverter.ToString(camInfo[0]));
				jsonWriter.Write(StringConverter.ToString(camInfo[1]));
				jsonWriter.WriteArrayEnd();
			}
		}
		
		/**
		 * load placement json.
		 * 
		 */
		public override void LoadJson(JsonData jsonData)
		{
			LoadJson(jsonData, false);
		}

		public virtual void LoadJson(JsonData jsonData, bool deploy)
		{
			base.LoadJson(jsonData);

			// "pos" is required; rot and scl are optional and keep the current init values when
			// absent.
			initPos = StringConverter.ParseVector3(jsonData["pos"].ToString());
			if (jsonData.Inst_Object.ContainsKey("rot"))
			{
				initRot = StringConverter.ParseQuaternion(jsonData["rot"].ToString());
			}
			if (jsonData.Inst_Object.ContainsKey("scl"))
			{
				initScale = StringConverter.ParseVector3(jsonData["scl"].ToString());
			}

			bundleId = deploy ? jsonData["bIdx"].ToString() : SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(jsonData["bIdx"].ToString()));
			bundleVersion = deploy ? string.Empty : SceneLoader.Instance.GetBundleVersionByUsedIndex(int.Parse(jsonData["bIdx"].ToString()));
			// The bundle is resolved here only to warn early when it is missing; Build looks it up
			// again using bundleVersion.
			if (!deploy)
			{
				string bundleVersion2 = SceneLoader.Instance.GetBundleVersionByUsedIndex(int.Parse(jsonData["bIdx"].ToString()));
				if (BundleLibrary.Instance.FindOrCreateBundleObj(bundleId, BundleType.Placement, bundleVersion2) == null)
				{
					Debug.LogWarning("can not find bundle " + bundleId + ",version " + bundleVersion2);
				}
			}

			customTexID = string.Empty;
			if (jsonData.Inst_Object.ContainsKey("cusTex"))
			{
				bool isNewSaveFormat = false;
				// The flag is false, so the stored value is used as the texture id directly.
				if (isNewSaveFormat) {
					customTexID = SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(jsonData["cusTex"].ToString()));
				} else {
					customTexID = jsonData["cusTex"].ToString();
				}
			}

			// Tells AfterSetup to apply the material configs read below.
			isFromLoad = true;

			MatManager.ReadJsonForRendererWrapper(jsonData, matCfgInfo, out matSetInfo);

			if (jsonData.ContainsKey("matSet")) {
				var matSet = jsonData["matSet"];
				// A "matSet" block overrides "cusTex": its tex index yields the bundle id and
				// extension joined with a dot, and without tex the custom texture is cleared.
				customTexID = string.Empty;
				if (matSet.ContainsKey("tex")) {
					customTexID = SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(matSet["tex"].ToString()));
					customTexID = customTexID + "." + SceneLoader.Instance.GetBundleExtByUsedIndex(int.Parse(matSet["tex"].ToString()));
				}
			}

			// Reset before reading so animation state from an earlier load does not carry over.
			loadAnimSpeed = 1f;
			loadAnimIsPlay = false;
			loadCurAnim = string.Empty;
			if (jsonData.ContainsKey("AnimInfo")) {
				var animJD = jsonData["AnimInfo"];
				if (animJD.ContainsKey("clip")) {
					this.loadCurAnim = animJD["clip"].ToString();
				}
				if (animJD.ContainsKey("play")) {
					this.loadAnimIsPlay = bool.Parse(animJD["play"].ToString());
				}
				if (animJD.ContainsKey("speed")) {
					this.loadAnimSpeed = float.Parse(animJD["speed"].ToString());
				}
			}

			// Billboard state is reset first, so a JSON without bbIdx clears any earlier billboard
			// settings.
			this.BillboardIdx = 0;
			this.BillboardTag = Language.get("默认");
			this.Billboard3D = false;
			this.BillboardShow = false;
			if (jsonData.ContainsKey("bbIdx"))
			{
				this.BillboardIdx = System.Int32.Parse(jsonData["bbIdx"].ToString());
				this.Billboard3D = bool.Parse(jsonData["bb3d"].ToString());
				this.BillboardTag = jsonData["bbTag"].ToString();
			}
			if (this.BillboardIdx > 0)
			{
				BillboardConfiger.Instance.Add(this);
			}
			if (string.IsNullOrEmpty(this.BillboardTag))
			{
				this.BillboardTag = Language.get("默认");
			}
			if (this.BillboardIdx > 0)
			{
				BillboardConfiger.Instance.AddTag(this.BillboardTag);
			}

			if (jsonData.Inst_Object.ContainsKey("monitor")) {
				JsonData monitorInfo = jsonData["monitor"];
				// Creates the monitor data on demand, so it exists only for placements saved with
				// a monitor block.
				MonitorData md = GetOrCreateMonitorData();
				md.LoadJson(monitorInfo);
			}

			if (jsonData.Inst_Object.ContainsKey("receiveData")) {
				bool b = bool.Parse(jsonData["receiveData"].ToString());
				// Counts the placement as receiving data; Clear subtracts it again.
				if (b && LicenseManager.Instance) {
					LicenseManager.Instance.ReceiveDataCount++;
				}
				isReceiveDataEnabled = b;
			}

			if (jsonData.Inst_Object.ContainsKey("camInfo") && jsonData.Inst_Object["camInfo"].IsArray) {
				// Always allocated with two slots, matching the two vectors SaveJson writes.
				camInfo = new Vector3[2];
				var camInfoJD = jsonData["camInfo"];
				for (int i = 0; i < camInfoJD.Count; i++) {
					camInfo[i] = StringConverter.ParseVector3(camInfoJD[i].ToString());
				}
			}
		}

		public void SetColor(Color clr)
		{
			// Before the model exists the color is stored and AfterSetup replays it.
			if (realObject == null) {
				initColor = clr;
				return;
			}

			float time = 1.0f;

			// One modifier per placement ID: the old one is destroyed first, and white only
			// removes it.
			string modifierName = "_mat_modifier_color_" + ID;
			ModifierManager.Instance.DestroyModifier(modifierName);

			if (clr == Color.white) {
				return;
			}

			MaterialModifier mm = ModifierManager.Instance.CreateModifier<MaterialModifier>(modifierName);
			mm.SetColor(clr, time);
            mm.AddObject(this);
            mm.UpdateModify();
		}
		
		public void SetTransparent(float trans)
		{

			if (realObject == null) {
				initTransparency = trans;
				return;
			}

			string modifierName = "_mat_modifier_transparency_" + ID;
			ModifierManager.Instance.DestroyModifier(modifierName);

			// 1.0 means fully opaque, so the old modifier is removed and no new one is made.
			if (trans == 1.0f) {
				return;
			}

			MaterialModifier mm = ModifierManager.Instance.CreateModifier<MaterialModifier>(modifierName);
			mm.SetTransparency(trans);
            mm.AddObject(this);
            mm.UpdateModify();
		}
		
		public void SetColorFlash(bool enable, Color color, float time)
		{
			if (realObject == null) {
				// Before the model exists only the color is stored, whatever enable is; AfterSetup
				// then starts a flash when that color is not white.
				initColorFlash = color;
				return;
			}

			float r1 = 0.0f;
			float r2 = 1.0f;
			
			string modifierName = "_mat_modifier_color_flash_" + ID;
			ModifierManager.Instance.DestroyModifier(modifierName);

			if (!enable) {
				return;
			}

			MaterialModifier mm = ModifierManager.Instance.CreateModifier<MaterialModifier>(modifierName);
            // Flashes between factors 0 and 1 of the color over the given time.
            mm.ColorFlash(color, r1, r2, time);
            mm.AddObject(this);
            mm.UpdateModify();
		}

		/**
		 * build lod component.
		 * 
		 */
		protected void BuildLod() {
			// Built at most once, and only when the bundle or placement props carry the "_lod_"
			// key.
			if (PropertyDict.ContainsKey(lodPropKey) && lodGroup == null) {
				string mdrange = PropertyDict[lodPropKey];
				float mdrangeV = 0.02f;
				float.TryParse(mdrange, out mdrangeV);

				// A single LOD level with the parsed screen-relative height over the prefab's
				// active renderers.
				lodGroup = gameObject.AddComponent<LODGroup>();
				Renderer[] all = realObject.GetComponentsInChildren<Renderer>();
				LOD lod0 = new LOD(mdrangeV, all);
				LOD[] lods = new [] {lod0};
				lodGroup.SetLODs(lods);
			}
		}

		public FunctionInstance OnBuildCompleteJS;

		private void Start()
		{
			// Subscribes the script callback when the component starts.
			InitScriptInfo();
		}

        public override void InitScriptInfo()
        {
			OnBuildComplete += OnBuildCompleteCallBack;
		}

        public void OnBuildCompleteCallBack(Placement plc)
        {
			if (OnBuildCompleteJS != null)
			{
				try
				{
					// Called with undefined as "this" and the placement's script object as its
					// argument; script errors are logged with their script stack.
					OnBuildCompleteJS.Call(Undefined.Value, plc.jsObject);
				}
				catch (JavaScriptException ex)
				{
					Debug.LogError(ex.JavaScriptStackTrace);
				}
			}
		}

		public TrailRenderer AddTail(ObjectInstance param)
        {
			// One TrailRenderer per placement is created on first use and reconfigured by later
			// calls.
			if (trailCache == null)
			{
				trailCache = gameObject.AddComponent<TrailRenderer>();
			}

			float startWidth = 2;
			float endWidth = 0.1f;
			Color color = Color.red;
			Material material = null;
			string shaderName = null;
			float time = 1;

			// Unknown keys are ignored; defaults are width 2 tapering to 0.1, red and one second.
			foreach(PropertyNameAndValue item in param.Properties)
            {
				string key = item.Key.ToString();
				string value = item.Value.ToString();

				if(key == "startWidth") {
					startWidth = float.Parse(value.ToString());
				} else if (key == "endWidth") {
					endWidth = float.Parse(value.ToString());
				} else if (key == "color") {
				    //value had a prefix RGBA
				    if (value.StartsWith("RGBA")) {
					    // Strips the leading "RGBA" before ParseColor reads the components.
					    value = value.Remove(0, 4);
				    }
				    color = StringConverter.ParseColor(value);
				} else if (key == "shader") {
					shaderName = value;
				} else if(key == "time") {
					time = float.Parse(value.ToString());
				}
            }
			
			trailCache.startWidth = startWidth;
			trailCache.endWidth = endWidth;
			trailCache.time = time;

			// material is never set above, so each call makes a new material from the named shader
			// or "Unlit/Color".
			if (material == null)
			{
				if (!string.IsNullOrEmpty(shaderName))
				{
					material = new Material(Shader.Find(shaderName));
				}
				else
				{
					material = new Material(Shader.Find("Unlit/Color"));
				}
				material.color = color;
			}

			trailCache.material = material;
			return trailCache;
		}


		public void Rotate(Vector3 axis, float angle) {
			this.transform.Rotate(axis, angle);
		}

		public Vector3 pos
		{
			// pos and rot work in world space, unlike initPos and initRot, which Build applies as
			// local values.
			set { setPosition(value); }
			get { return this.getPosition(); }
		}

		public Quaternion rot
		{
			set { setRotation(value); }
			get { return this.getRotation(); }
		}

		public Vector3 center
		{
			get
			{
				return GetCenter();
			}
		}

		public Vector3 size
		{
			get
			{
				return bodySize;
			}
		}

		public override void setTrigger(bool b)
		{
			base.setTrigger(b);

			if (cachedColliders != null)
			{
				for (int i = 0; i < cachedColliders.Length; i++)
				{
					cachedColliders[i].isTrigger = (isTrigger);
				}
			}
		}

		public void setPosition(Vector3 p)
		{
			this.transform.position = p;
		}
		
		public void setPosition(float x, float y, float z)
		{
			setPosition(new Vector3(x, y, z));
		}
		
		public void setPositionY(float y)
		{
			Vector3 v = this.getPosition();
			v.y = y;
			setPosition(v);
		}

		public void setPositionXZ(float x, float z)
		{
			Vector3 v = this.getPosition();
			v.x = x;
			v.z = z;

			setPosition(v);
		}

		public Vector3 getPosition()
		{
			return this.transform.position;
		}

		public void holdPos()
		{
			// Stores the world position in initPos, which Build applies as a local position.
			this.initPos = this.getPosition();
		}

		public void setLocalPosition(Vector3 p)
		{
			this.transform.localPosition = p;
		}
		
		public void yaw(float y)
		{
			// yaw, pitch and roll rotate around the placement's own up, right and forward axes.
			this.transform.Rotate(Vector3.up, y, Space.Self);
		}
		
		public void pitch(float p)
		{
			this.transform.Rotate(Vector3.right, p, Space.Self);
		}
		
		public void roll(float r)
		{
			this.transform.Rotate(Vector3.forward, r, Space.Self);
		}

		public void setRotation(Quaternion q)
		{
			this.transform.rotation = q;
		}

		public Quaternion getRotation()
		{
			return this.transform.rotation;
		}
		
		public void setLocalRotation(Quaternion q)
		{
			this.transform.localRotation = q;
		}

		public void rotateAround(Vector3 center, Vector3 axi, float angle)
		{
			this.transform.RotateAround(center, axi, angle);
		}
		
		public void setScale(float x, float y, float z)
		{
			this.setScale(new Vector3(x, y, z));
		}
		
		public void setScale(Vector3 s)
		{
			this.transform.localScale = s;
		}

		public Vector3 getScale()
		{
			return this.transform.localScale;
		}

		public void setPickEnabled(bool enable)
		{
			this.SetPickEnabled(enable);
			// Also records the flag by ID in the display setting, which Clone copies.
			DisplaySetting ds = SceneLoader.Instance.GetDisplaySetting();
			ds.SetPickable(this.ID, enable);
		}

		public void translate(float x, float y, float z)
		{
			translate(new Vector3(x, y, z));
		}
		
		public void translate(Vector3 p)
		{
			this.transform.Translate(p, Space.Self);
		}

		public Vector3 transformPoint(Vector3 p)
		{
			return this.transform.TransformPoint(p);
		}

		public Vector3 transformPoint(float x, float y, float z)
		{
			return transformPoint(new Vector3(x, y, z));
		}
		
		public Vector3 transformDirection(Vector3 d)
		{
			return this.transform.TransformDirection(d);
		}
		
		public Vector3 transformDirection(float x, float y, float z)
		{
			return this.transformDirection(new Vector3(x, y, z));
		}

		public void addGravity(float mass)
		{
			// The Rigidbody is added on first use and shared by addGravity and addForce.
			if (!rigidbodyCache)
				rigidbodyCache = gameObject.AddComponent<Rigidbody>();
			rigidbodyCache.mass = mass;
		}
		
		public void addForce(float x, float y, float z)
		{
			this.addForce(new Vector3(x, y, z));
		}
		
		public void addForce(Vector3 f)
		{
			if (!rigidbodyCache)
				rigidbodyCache = gameObject.AddComponent<Rigidbody>();
			rigidbodyCache.AddForce(f);
		}
		
		public void removeGravity()
		{
			if (rigidbodyCache) {
				Destroy(rigidbodyCache);
				rigidbodyCache = null;
			}
		}

		public void setMaterial(Material mat) {
			if (realObject == null) {
				initMaterial = mat;
				return;
			}

			// Replaces the material instance on every cached renderer, including inactive ones.
			for (int i = 0; i < cachedRenderers.Length; i++)
			{
				var render = cachedRenderers[i].Render;
				render.material = mat;
			}
        }


		private Rigidbody rigidbodyCache;
		public void show(bool b)
		{
			Show (b);
			DisplaySetting ds = SceneLoader.Instance.GetDisplaySetting();
			// Also records the hidden flag by ID so Clone copies it.
			ds.SetHidden(this.ID, b == false);
		}

		public void playAnim(string animName)
		{
			playAnim(animName, (System.Action<string>)null);
		}

		public void playAnim(string animName, System.Action<string> onComplete)
		{
			string actualAnimName;
			// The name may carry an attached-object prefix, "attachName.clip".
			var ai = getAnimInfo(animName, out actualAnimName);
			if (ai != null) {
				// Set before Play so that UpdateAnim reports the completion of this clip.
				ai.OnCompleteCallback = onComplete;
				ai.Play(actualAnimName);
			}
		}

		public void stopAnim()
		{
			// Attached placements are stopped before this one.
			for (int i = 0; i < attachObjs.Count; i++)
			{
				attachObjs[i].childBO.stopAnim();
			}

			if (animInfo == null) {
				// Without an Animator it forgets a queued start-up animation.
				initAnimName = null;
				return;
			}
			if (animInfo.IsPlay) {
				animInfo.Stop();
			}
		}

		public void stopAnim(string animName)
		{
			string actualAnimName;
			AnimInfo ai = getAnimInfo(animName, out actualAnimName);
			if (ai != null && ai.IsPlay) {
				ai.Stop();
			}
		}

		public void setAnimSpeed(float speed)
		{
			if (animInfo == null) {
				return;
			}

			animInfo.Speed = speed;
		}

		public void setAnimSpeed(string animName, float speed)
		{
			string actualAnimName;
			AnimInfo ai = getAnimInfo(animName, out actualAnimName);
			if (ai == null) {
				return;
			}

			ai.Speed = speed;
		}

		public List<string> getAnimNames()
		{
			var result = new List<string>();
				
			for (int i = 0; i < attachObjs.Count; i++)
			{
				var subAnimNames = attachObjs[i].childBO.getAnimNames();
				for (int j = 0; j < subAnimNames.Count; j++)
				{
					// Attached clips are listed as "attachName.clip", the form getAnimInfo and
					// playAnim accept.
					string fullName = attachObjs[i].name + "." + subAnimNames[j];
					result.Add(fullName);
				}
			}

			if (animInfo == null || animInfo.animClips == null) {
				return result;
			}

			result.AddRange(animInfo.animClips);
			return result;
		}

		public AnimInfo getAnimInfo(string animFullName, out string animName)
		{
			int pt = animFullName.IndexOf(".");
			// The part after the first dot is the clip name, or the whole string when there is no
			// dot: "door.open" gives "open", and so does "open".
			animName = animFullName.Substring(pt + 1);

			// Only a nonempty prefix selects an attached object; a name without a match falls back
			// to this placement's own animation.
			if (pt > 0)
			{
				string attachName = animFullName.Substring(0, pt);
				for (int i = 0; i < attachObjs.Count; i++)
				{
					if (attachObjs[i].name == attachName)
					{
						return attachObjs[i].childBO.animInfo;
					}
				}
			}

			return animInfo;
		}

		public bool hasAnim(string animName)
		{
			// Checks only this placement's own clips, not those of attached objects.
			if (animInfo == null || animInfo.animClips == null) {
				return false;
			}

			for (int i = 0; i < animInfo.animClips.Length; i++) {
				if (animInfo.animClips[i] == animName) {
					return true;
				}
			}
			return false;
		}

		public string curAnim()
		{
			if (animInfo != null) {
				return animInfo.curAnim;
			} else {
				return string.Empty;
			}
		}

		public void setColor(Color clr)
		{
			SetColor(clr);
		}

		public void setTransparent(float trans)
		{
			SetTransparent(trans);
		}

		public void setColorFlash(bool enable)
		{
			SetColorFlash(enable, Color.red, 1);
		}

		public void setColorFlash(bool enable, Color color)
		{
			SetColorFlash(enable, color, 1);
		}

		public void setColorFlash(bool enable, Color color, float time)
		{
			SetColorFlash(enable, color, time);
		}

		public TrailRenderer addTail(float startWidth, float endWidth, Color clr, float time)
		{
			if (trailCache == null)
			{
				trailCache = gameObject.AddComponent<TrailRenderer>();
			}
			trailCache.startWidth = startWidth;
			trailCache.endWidth = endWidth;
			trailCache.time = time;

			Material material = new Material(Shader.Find("Unlit/Color"));
			material.color = clr;
			trailCache.material = material;
			
			return trailCache;
		}

		public TrailRenderer addTail(ScriptTable param)
		{
			if (trailCache == null)
			{
				trailCache = gameObject.AddComponent<TrailRenderer>();
			}

			float startWidth = 2;
			float endWidth = 0.1f;
			Color color = Color.red;
			Material material = null;
			float time = 1;

			var it = param.GetIterator();
			while (it.MoveNext())
			{
				var item = it.Current;
				string key = item.Key.ToString();
				string value = item.Value.ToString();

				if (key == "startWidth") {
					startWidth = float.Parse(value.ToString());
				} else if (key == "endWidth") {
					endWidth = float.Parse(value.ToString());
				} else if (key == "color") {
					color = (Color)item.Value.ObjectValue;
				} else if (key == "material") {
					material = (Material)item.Value.ObjectValue;
				} else if (key == "time") {
					time = float.Parse(value.ToString());
				}
			}

			trailCache.startWidth = startWidth;
			trailCache.endWidth = endWidth;
			trailCache.time = time;
			
			if (material == null)
			{
				material = new Material(Shader.Find("Unlit/Color"));
				material.color = color;
			}
			
			trailCache.material = material;
			return trailCache;
		}

		public void removeTail()
		{
			if (trailCache == null)
			{
				return;
			}
			Destroy(trailCache);
			trailCache = null;
		}

		public Placement clone()
		{
			// Script-side clone: a new ID, an immediate Build, and registration with
			// ScriptManager.
			string clonedId = ObjectManager.Instance.GenObjectID();
			Placement ret = Clone(clonedId) as Placement;
			ret.Build();
			ScriptManager.GetInstance().AddObjectBornInScript(ret);
			return ret;
		}

		//在动态加载添加碰撞体后需要调用该方法
		public void reAssignMeshCollider()
		{
			// Replaces the collider cache with only the MeshColliders found under the model.
			cachedColliders = realObject.GetComponentsInChildren<MeshCollider>();
		}

		public void destroy()
		{
			ObjectManager.Instance.DestroyObject(this);
			// The object is removed from ObjectManager and also from ScriptManager's list of
			// objects created by script.
			ScriptManager.GetInstance().RemoveObjectBornInScript(this);
		}

		public int getMeshVertexCount()
		{
			int vCount = 0;
			// Counts every MeshFilter under the placement, including those of attached placements
			// parented under its nodes.
			MeshFilter[] sMesh = this.gameObject.GetComponentsInChildren<MeshFilter>();
			for (int i = 0; i < sMesh.Length; i++)
			{
				Mesh mesh = sMesh[i].mesh;
				vCount += mesh.vertexCount;
			}
			return vCount;
		}

		public int getMeshFaceCount()
		{
			int fCount = 0;
			MeshFilter[] sMesh = this.gameObject.GetComponentsInChildren<MeshFilter>();
			for (int i = 0; i < sMesh.Length; i++)
			{
				Mesh mesh = sMesh[i].mesh;
				// Each triangle takes three indices, so 36 indices count as 12 faces.
				fCount += mesh.triangles.Length / 3;
			}
			return fCount;
		}

		/// <summary>
		/// 挂载对象
		/// </summary>
		/// <param name="plc"></param>
		/// <param name="nodeName"></param>
		public void Attach(string name, Placement plc)
		{
			// Uses the default node name "SubModelNode001".
			Attach(name, plc, "SubModelNode001");
		}

		public void Attach(string name, Placement plc, string nodeName)
		{
			Attach(name, plc, nodeName, Vector3.zero, Quaternion.identity, Vector3.one);
		}

		public void Attach(string name, Placement plc, string nodeName,
			Vector3 localPos, Quaternion localRot, Vector3 localScale)
		{
			Transform parentNode = null;
			// attachNodes is filled in AfterSetup, so this needs a built model; an unknown node
			// name attaches nothing.
			for (int i = 0; i < attachNodes.Length; i++)
			{
				if (attachNodes[i].name == nodeName)
				{
					parentNode = attachNodes[i];
					break;
				}
			}

			if (parentNode != null)
			{
				Attach(name, plc, parentNode, localPos, localRot, localScale);
			}
		}

		public void Attach(string name, Placement plc, Transform node,
			Vector3 localPos, Quaternion localRot, Vector3 localScale)
		{
			if (node == null)
			{
				return;
			}
			// Only the transform is reparented; the child's ParentObject stays as it was.
			plc.transform.parent = node;
			plc.transform.localPosition = localPos;
			plc.transform.localRotation = localRot;
			// After the given local rotation the child is turned another 90 degrees about its
			// local x axis.
			plc.transform.Rotate(new Vector3(90.0f, 0.0f, 0.0f));

			AttachObj ao = new AttachObj(name, plc, node.gameObject);
			attachObjs.Add(ao);
		}

		public Placement Deattach(string name)
		{
			Placement deattachPlc = null;
			int deattachIdx = -1;
			for (int i = 0; i < attachObjs.Count; i++)
			{
				if (attachObjs[i].name == name)
				{
					deattachPlc = attachObjs[i].childBO;
					deattachIdx = i;
					break;
				}
			}

			if (deattachPlc != null)
			{
				// The detached placement goes back to this placement's own parent, both logically
				// and in the transform tree.
				deattachPlc.ParentObject = this.ParentObject;
				deattachPlc.transform.parent = this.transform.parent;
				attachObjs.RemoveAt(deattachIdx);
			}

			return deattachPlc;
		}

		public Placement GetAttachObj(string name)
		{
			for (int i = 0; i < attachObjs.Count; i++)
			{
				if (attachObjs[i].name == name)
				{
					return attachObjs[i].childBO;
				}
			}
			return null;
		}

		/// <summary>
		/// Pairs a name with an attached placement and the node it hangs on; names are matched with
		/// the first hit winning.
		/// </summary>
		public class AttachObj
		{
			public AttachObj(string name, Placement child, GameObject go)
			{
				this.name = name;
				this.childBO = child;
				this.nodeGO = go;
			}

			public string name;
			public Placement childBO;
			protected GameObject nodeGO;
		}
		private TrailRenderer trailCache = null;
		private Transform[] attachNodes;
		private List<AttachObj> attachObjs;

		protected void InitAttachNodes()
		{
			// Includes the placement's own transform and every descendant, active or not.
			attachNodes = transform.GetComponentsInChildren<Transform>();
		}

		protected void ClearAttachObjects()
		{
			for (int i = 0; i < attachObjs.Count; i++)
			{
				ObjectManager.Instance.DestroyObject(attachObjs[i].childBO);
			}
			attachObjs.Clear();
		}

		protected void ShowAttchObjects(bool show)
		{
			for (int i = 0; i < attachObjs.Count; i++)
			{
				attachObjs[i].childBO.Show(show);
			}
		}

		public class AnimInfo
		{
			/// <summary>
			/// Stays true when the Animator has no controller, and then every member returns early
			/// or returns a default.
			/// </summary>
			public bool invalid = true;
			public Animator animator;
			public string[] animClips;
			public string curAnim = string.Empty;
			public System.Action<string> OnCompleteCallback;

			public AnimInfo(Animator anim)
			{
				if (anim.runtimeAnimatorController == null)
				{
					return;
				}
				this.animator = anim;
				AnimationClip[] all = animator.runtimeAnimatorController.animationClips;
				this.animClips = new string[all.Length];
				for (int i = 0; i < this.animClips.Length; i++) {
					this.animClips[i] = all[i].name;
				}
				if (this.animClips.Length > 0) {
					// The first clip becomes the current one, so Play() without a name has
					// something to play.
					this.curAnim = this.animClips[0];
				}
				this.Speed = 1;
				invalid = false;
			}

			public bool IsPlay
			{
				get
				{
					if (invalid)
					{
						return false;
					}
					// The Animator's enabled flag is the play flag, because Stop disables it and
					// both Play methods enable it.
					return animator.enabled;
				}
			}

			public void SetAnim(string animName)
			{
				if (invalid)
				{
					return;
				}
				if (IsPlay) {
					Play(animName);
				} else {
					curAnim = animName;
				}
			}

			public void Play()
			{
				if (invalid)
				{
					return;
				}
				if (!string.IsNullOrEmpty(curAnim)) {
					for (int i = 0; i < animClips.Length; i++){
						if (animClips[i] == curAnim) {
							// Plays only when curAnim is one of the controller's clips.
							animator.Play(curAnim);
							animator.enabled = true;
						}
					}
				}
			}

			public void Play(string animName)
			{
				if (invalid)
				{
					return;
				}
				for (int i = 0; i < animClips.Length; i++){
					if (animClips[i] == animName) {
						// A new clip starts with Play; repeating the current clip uses CrossFade
						// with zero duration.
						if (curAnim != animName) {
							animator.Play(animName);
						} else {
							animator.CrossFade(animName, 0);
						}
						animator.enabled = true;
						curAnim = animName;
					}
				}
			}

			public void Stop()
			{
				if (invalid)
				{
					return;
				}
				animator.Stop();
				animator.enabled = false;
			}

			public void Loop(string animName, bool loop)
			{
				if (invalid)
				{
					return;
				}
				AnimationClip[] all = animator.runtimeAnimatorController.animationClips;
				for (int i = 0; i < all.Length; i++) {
					if (all[i].name == animName) {
						// Changes the wrap mode on the controller's clip assets by name.
						all[i].wrapMode = loop ? WrapMode.Loop : WrapMode.Default;
					}
				}
			}

			public float Speed
			{
				get 
				{ 
					if (invalid)
					{
						// Returns 0 while invalid, which SaveJson would write as a non-default
						// speed.
						return 0;
					}
					return animator.speed;
				}
				set 
				{
					if (!invalid)
						animator.speed = value;
				}
			}

			public void UpdateAnim()
			{
				if (invalid)
				{
					return;
				}
				if (!IsPlay)
				{
					return;
				}

				if (OnCompleteCallback == null)
				{
					return;
				}

				// Checks layer 0 only, and the callback fires once and is then cleared.
				AnimatorStateInfo s = animator.GetCurrentAnimatorStateInfo(0);
				if (s.loop)
				{
					// Loops count as complete near the end of a cycle: normalizedTime 2.985 has
					// fraction 0.985 > 0.98 and fires.
					if (s.normalizedTime - (int)s.normalizedTime > 0.98f) // 只有循环动作
					{
						OnCompleteCallback(curAnim);
						OnCompleteCallback = null;
					}
				} else {
					if (s.normalizedTime >= 1)
					{
						OnCompleteCallback(curAnim);
						OnCompleteCallback = null;
					}
				}
			} // end of updateAnim
		} // end Animation Info

		public class PlacementMemento : IMemento
		{
			protected string _id;
			protected string _parentId;
			protected string _userId;
			protected string _name;
			protected string _bundleId;
			protected Vector3 _pos;
			protected Quaternion _rot;
			protected Vector3 _scl;
			protected bool _viewPickEnabled;
			protected bool _viewShown;
			protected bool _receiveDataEnabled;
			protected Vector3[] _camInfo;
			protected string _customTex;

			private Dictionary<string, string> propertyDict = new Dictionary<string, string>();
			private Dictionary<string, MatManager.MatConfig> matCfgInfo = new Dictionary<string, MatManager.MatConfig>();

			public PlacementMemento() 
			{
			}

			public PlacementMemento(Placement m)
			{
				_id = m.ID;
				_userId = m.userID;
				// Requires a parent object; its ID is what Restore uses to find the parent again.
				_parentId = m.ParentObject.ID;
				_name = m.name;
				_bundleId = m.bundleId;
				_pos = m.transform.localPosition;
				_scl = m.transform.localScale;
				_rot = m.transform.localRotation;
				_customTex = m.customTexID;
				_receiveDataEnabled = m.ReceiveDataEnabled;
				_camInfo = m.CamInfo;

				// material
				matCfgInfo = MatManager.FillMaterialConfig(m.cachedRenderers);

				// Keeps the placement's own dictionary object, not a copy.
				propertyDict = m.PropertyDict;
			}
			
			public string GetID()
			{
				return _id;
			}
			
			public string GetParentID()
			{
				return _parentId;
			}

			public virtual string MementoType()
			{
				return typeof(Placement).Name;
			}
			
			public void SerializeToJson(JsonWriter jsonWriter)
			{
				jsonWriter.WritePropertyName("type");
				jsonWriter.Write(ObjectFactory.CLSID_PLACEMENT);
				jsonWriter.WritePropertyName("id");
				jsonWriter.Write(_id);
				jsonWriter.WritePropertyName("pID");
				jsonWriter.Write(_parentId);
				jsonWriter.WritePropertyName("bID");
				jsonWriter.Write(_bundleId);
				jsonWriter.WritePropertyName("name");
				jsonWriter.Write(_name);
				if (!string.IsNullOrEmpty(_userId)) {
					jsonWriter.WritePropertyName("uid");
					jsonWriter.Write(_userId);
				}
				jsonWriter.WritePropertyName("pos");
				jsonWriter.Write(StringConverter.ToString(_pos));
				// Unlike SaveJson, rot and scl are always written, and DeseriallizeFromJson
				// requires them.
				jsonWriter.WritePropertyName("rot");
				jsonWriter.Write(StringConverter.ToString(_rot));
				jsonWriter.WritePropertyName("scl");
				jsonWriter.Write(StringConverter.ToString(_scl));
				jsonWriter.WritePropertyName("receiveData");
				// Written as the string "True" or "False", which bool.Parse reads back.
				jsonWriter.Write(_receiveDataEnabled.ToString());

				if (_camInfo != null) {
					jsonWriter.WritePropertyName("camInfo");
					jsonWriter.WriteArrayStart();
					jsonWriter.Write(StringConverter.ToString(_camInfo[0]));
					jsonWriter.Write(StringConverter.ToString(_camInfo[1]));
					jsonWriter.WriteArrayEnd();
				}

				if (!string.IsNullOrEmpty(_customTex)) {
					jsonWriter.WritePropertyName("cusTex");
					jsonWriter.Write(_customTex);
				}

				// Each slot as [material hash, cast shadow, receive shadow, reflection]. The hashes
				// name materials of this session, so the JSON restores them only here.
				if (matCfgInfo.Count != 0) {
					jsonWriter.WritePropertyName("matCfg");
					jsonWriter.WriteObjectStart();
					foreach (KeyValuePair<string, MatManager.MatConfig> kv in matCfgInfo) {
						jsonWriter.WritePropertyName(kv.Key);
						jsonWriter.WriteArrayStart();
						jsonWriter.Write(kv.Value.matHash);
						jsonWriter.Write(kv.Value.castShadow);
						jsonWriter.Write(kv.Value.recieveShadow);
						jsonWriter.Write(kv.Value.reflection);
						jsonWriter.WriteArrayEnd();
					}
					jsonWriter.WriteObjectEnd();
				}

				if (propertyDict.Count != 0) {
					jsonWriter.WritePropertyName("prop");
					jsonWriter.WriteObjectStart();
					foreach (KeyValuePair<string, string> kv in propertyDict) {
						jsonWriter.WritePropertyName(kv.Key);
						jsonWriter.Write(kv.Value);
					}
					jsonWriter.WriteObjectEnd();
				}
			}
			
			public void DeseriallizeFromJson(JsonData jsonData)
			{
				// id, pID, bID, name, pos, rot, scl and receiveData must all be present.
				_id = jsonData["id"].ToString();
				_parentId = jsonData["pID"].ToString();
				_bundleId = jsonData["bID"].ToString();
				_name = jsonData["name"].ToString();
				if (jsonData.ContainsKey("uid")) {
					_userId = jsonData["uid"].ToString();
				}
				_pos = StringConverter.ParseVector3(jsonData["pos"].ToString());
				_rot = StringConverter.ParseQuaternion(jsonData["rot"].ToString());
				_scl = StringConverter.ParseVector3(jsonData["scl"].ToString());
				_receiveDataEnabled = bool.Parse(jsonData["receiveData"].ToString());

				if (jsonData.ContainsKey("camInfo") && jsonData["camInfo"].IsArray) {
					int i = 0;
					_camInfo = new Vector3[2];
					foreach (JsonData cam in jsonData["camInfo"]) {
						_camInfo[i++] = StringConverter.ParseVector3(cam.ToString());
					}
				}

				if (jsonData.ContainsKey("cusTex")) {
					_customTex = jsonData["cusTex"].ToString();
				}
				if (jsonData.ContainsKey("matCfg")) {
					foreach (KeyValuePair<string, JsonData> kv in jsonData["matCfg"].Inst_Object) {
						JsonData cfg = kv.Value;
						// Array order is hash, cast shadow, receive shadow, reflection, as written
						// by SerializeToJson.
						matCfgInfo.Add(kv.Key, new MatManager.MatConfig(cfg[0].ToString(), int.Parse(cfg[1].ToString()), int.Parse(cfg[2].ToString()), int.Parse(cfg[3].ToString())));
					}
				}
				if (jsonData.ContainsKey("prop")) {
					foreach (KeyValuePair<string, JsonData> kv in jsonData["prop"].Inst_Object) {
						propertyDict.Add(kv.Key, kv.Value.ToString());
					}
				}
			}
			
			public void Restore(Placement pm)
			{
				pm.name = _name;
				pm.bundleId = _bundleId;
				pm.userID = _userId;
				// The parent is looked up by ID only when the placement has none, so an existing
				// parent is kept.
				if (pm.ParentObject == null)
				{
					pm.ParentObject = ObjectManager.Instance.FindObject<BaseObject>(_parentId);
				}
				pm.initPos = _pos;
				pm.initRot = _rot;
				pm.initScale = _scl;
				pm.customTexID = _customTex;
				pm.isReceiveDataEnabled = _receiveDataEnabled;
				pm.camInfo = _camInfo;
				// Only fields are filled; Build must run afterwards, and isFromMomo makes
				// AfterSetup apply the saved material configs.
				pm.isFromMomo = true;
				pm.matCfgInfo = matCfgInfo;
				pm.propertyDict = propertyDict;
			}
		}
	} // end Class Placement
} // end Namespace Dranonor
