/*
 * Holds a polyline as vertex offsets from the object's position and passes them, with a width, to
 * a CurveLineRenderer that builds the mesh. The mesh is textured from a bundle that is fetched
 * when first needed. In edit mode, CurveLinePoint handles and red Line segments mirror the
 * vertices: scripts move handles, RefreshVeticesByPoints copies them back, and Build rebuilds the
 * mesh. A dynamic extension animation installs a material whose light-map offset follows distance
 * travelled along the interpolated path; it reports progress to a delegate and can steer a pen
 * anchor. State round-trips through SaveJson/LoadJson, Clone and CurveLineMemento, and the
 * lowercase members forward to the others for scripts.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using LitJson;

namespace Dranonor
{
    /// <summary>
    /// 曲线
    /// </summary>
    public class CurveLine : BaseObject
    {
        /// <summary>
        /// 当前笔刷朝向，适用于笔刷延伸动画
        /// </summary>
        public Vector3 CurAnimPenFaceDir;

        //属性
        /// <summary>
        /// 是否开启Shader特效
        /// </summary>
        protected bool enableAnim = false;
        /// <summary>
        /// 是否是编辑状态
        /// </summary>
        public static bool IsEditMode = BaseApp.Instance.IsEditing;
        /// <summary>
        /// 纹理Tiling系数
        /// </summary>
        public static Vector2 DefaultTexTiling = new Vector2(1f, 1f);
        /// <summary>
        /// 纹理Offset系数
        /// </summary>
        public static Vector2 DefaultTexOffset = new Vector2(0f, 0f);
        /// <summary>
        /// 默认宽度
        /// </summary>
        public static float DefaultTexWidth = 1f;
        /// <summary>
        /// 默认色调
        /// </summary>
        public static Color DefaultColor = Color.white;
        /// <summary>
        /// 默认材质
        /// </summary>
        private static Material DefaultMaterial = new Material(Shader.Find("Legacy Shaders/Diffuse"));
        /// <summary>
        /// 默认透明材质
        /// </summary>
        private static Material DefaultTransparentMaterial = new Material(Shader.Find("Legacy Shaders/Transparent/Diffuse"));

        /// <summary>
        /// 是否开启碰撞(配置动作数据时用判断加快效率)
        /// </summary>
        protected bool enableCollider = true;
        /// <summary>
        /// 当前线的颜色
        /// </summary>
        protected Color color = DefaultColor;
        /// <summary>
        /// 路径宽度(默认值是导入dlp文件的时候使用的默认值)
        /// </summary>
        protected float width = DefaultTexWidth;
        /// <summary>
        /// 保存贴图Tiling系数 
        /// </summary>
        protected Vector2 texTiling = DefaultTexTiling;
        /// <summary>
        /// 保存贴图Offset系数
        /// </summary>
        protected Vector2 texOffset = DefaultTexOffset;
        /// <summary>
        /// 纹理
        /// </summary>
        protected BundleObj textureBundleObj = null;
        /// <summary>
        /// Id last accepted by the TextureBundleID setter, or null when the line has no texture;
        /// SaveJson stores it as an index into SceneLoader's table of used bundles.
        /// </summary>
        protected string textureBundleID;
        /// <summary>
        /// Texture that Build writes into the material's mainTexture; it holds the loading
        /// placeholder until the bundle is ready, and TextureBundleCallback replaces it when the
        /// bundle reports OK.
        /// </summary>
        protected Texture2D texture;
        /// <summary>
        /// 标志是否注册过
        /// </summary>
        protected bool regBundleCallback = false;
        /// <summary>
        /// 存放编辑点的列表
        /// </summary>
        protected List<CurveLinePoint> pointsList = new List<CurveLinePoint>();
        /// <summary>
        /// 存放连线的列表
        /// </summary>
        protected List<Line> connectLinesList = new List<Line>();
        /// <summary>
        /// 存放曲线点的列表
        /// </summary>
        protected List<Vector3> verticesList = new List<Vector3>();
        /// <summary>
        /// 渲染接口
        /// </summary>
        public CurveLineRenderer clRenderer;
        /// <summary>
        /// 编辑标志
        /// </summary>
        protected bool isEditing = false;
        /// <summary>
        /// 材质接口
        /// </summary>
        protected MeshRenderer meshRender;
        /// <summary>
        /// 原始色调
        /// </summary>
        protected Color orgColor;

        /// <summary>
        /// 存储转换坐标系后的位置
        /// </summary>
        protected Vector3 mLoadedPos;

        /// <summary>
        /// 记录上次读取json加载的位置,主要针对line克隆
        /// </summary>
        protected bool mIsLoaded = true;

        /// <summary>
        /// 开启动态延伸动画
        /// </summary>
        protected bool enableDynamicExtensionAnim = false;
        /// <summary>
        /// Wall-clock start of the current extension run; un-pausing shifts it forward by the
        /// paused span, but the distance travelled is driven by lastUpdateDEAnimTime deltas.
        /// </summary>
        protected DateTime startDEAnimTime;

        /// <summary>
        /// Material that was on the mesh before the animation material replaced it;
        /// EndDynamicExtensionAnim restores it and nulls it, and Build replaces it with the freshly
        /// built material while a run is active.
        /// </summary>
        protected Material beforeDEMat;
        /// <summary>
        /// World-space snapshot of the renderer's interpolated path, taken at each start;
        /// UpdatePenAnchor indexes it in step with interpolationPointDis.
        /// </summary>
        protected List<Vector3> interpolationPath;

        /// <summary>
        /// When true, reaching the end restarts the run instead of ending it;
        /// EndDynamicExtensionAnim clears it.
        /// </summary>
        protected bool isRepeatDEAnim = false;
        /// <summary>
        /// Created once on the first start from the Custom/CurveLineAnim shader and reused by every
        /// later run.
        /// </summary>
        protected Material deAnimMaterial;
        /// <summary>
        /// True from StartDynamicExtensionAnim until EndDynamicExtensionAnim; it gates the
        /// per-frame update, the pen anchor and the pause bookkeeping.
        /// </summary>
        protected bool deAnimRuning = false;
        protected bool isPauseDynamicExtensionAnim = false;
        /// <summary>
        /// Moment the running animation was paused, used on resume to shift startDEAnimTime.
        /// </summary>
        protected DateTime pauseDEAnimTime;
        /// <summary>
        /// Starting light-map offset; each frame y becomes 0.5 minus the distance travelled, so 2 m
        /// gives 0.5 - 2 = -1.5.
        /// </summary>
        protected Vector2 startDEMatOffSet = new Vector2(0, 0.5f);
        /// <summary>
        /// 延伸速度
        /// </summary>
        protected float deAnimSpeed = 5f;
        /// <summary>
        /// 路径长度
        /// </summary>
        protected float deAnimLen = -1;
        /// <summary>
        /// 记录每个插值段的长度，倒数第二个是到终点的距离
        /// </summary>
        protected List<float> interpolationPointDis = new List<float>();
        /// <summary>
        /// 当前动画实际走过的长度
        /// </summary>
        protected float deAnimAlreadyMoveDis = 0;
        /// <summary>
        /// Receives progress each frame as distance over deAnimLen and 1 on completion;
        /// InitScriptInfo subscribes a handler that forwards the value to a script function.
        /// </summary>
        public CurveLineDynamicExtensionAnimProgressDelegate DynamicExtensionAnimProgressCallBack;

        /// <summary>
        /// Returns a fresh parameter object, so its values are whatever CurveLineDecorateParam
        /// defaults to.
        /// </summary>
        public static CurveLineDecorateParam CreateDecorateParam()
        {
            return new CurveLineDecorateParam();
        }

        /// <summary>
        /// Cls, ClsID 28 and TagString identify this type to the BaseObject overrides; Clone also
        /// uses TagString to name copies.
        /// </summary>
        public override string Cls
        {
            get { return "CurveLine"; }
        }

        public override int ClsID
        {
            get { return 28; }
        }

        public override string TagString
        {
            get { return "CurveLine"; }
        }

        /// <summary>
        /// 编辑状态
        /// </summary>
        public bool IsEditing
        {
            get { return isEditing; }
            set
            {
                // The flag is stored before InitEdit runs because InitEdit passes isEditing to
                // Show and SetActive. Handles are synced only when turning editing on; turning it
                // off just hides them.
                isEditing = value;
                if (isEditing)
                {
                    InitEdit();
                }
                for (int i = 0; i < pointsList.Count; i++)
                {
                    pointsList[i].Show(isEditing);
                }
                for (int i = 0; i < connectLinesList.Count; i++)
                {
                    connectLinesList[i].Show(IsEditing);
                }
            }
        }

        /// <summary>
        /// The list is returned and replaced by reference. Entries are offsets from
        /// transform.position in world axes, with no rotation or scale applied, as AddPoint and
        /// RefreshVeticesByPoints compute them.
        /// </summary>
        public List<Vector3> Vertices
        {
            get { return verticesList; }
            set { verticesList = value; }
        }

        /// <summary>
        /// The index is not checked, so an out-of-range value throws from List.
        /// </summary>
        public Vector3 GetItem_Vertices(int idx)
        {
            return Vertices[idx];
        }

        public List<Vector3> InterpolationPath
        {
            // Same offset space as Vertices; GetInterpolationPath adds transform.position to get
            // world points.
            get { return clRenderer.InterpolationPath; }
        }

        public List<CurveLinePoint> Points
        {
            get { return pointsList; }
            set { pointsList = value; }
        }

        /// <summary>
        /// These setters only store values; the mesh and material change only on the next Build.
        /// </summary>
        public Vector2 TextureTiling
        {
            get { return texTiling; }
            set { texTiling = value; }
        }

        public Vector2 TextureOffset
        {
            get { return texOffset; }
            set { texOffset = value; }
        }

        public float Width
        {
            get { return width; }
            set { width = value; }
        }

        /// <summary>
        /// 纹理bundle ID
        /// </summary>
        public string TextureBundleID
        {
            get { return textureBundleID; }
            set
            {
                // An empty string becomes null so that "" and null compare equal in the change
                // check below.
                string newID = null;
                if (!string.IsNullOrEmpty(value))
                {
                    newID = value;
                }
                // Any material with a shader other than the default diffuse is reset to
                // DefaultMaterial, even when the id does not change; Build may pick a transparent
                // or bundle material again later.
                if (meshRender != null && !meshRender.material.shader.name.Equals(DefaultMaterial.shader.name))
                {
                    meshRender.material = DefaultMaterial;
                }
                // Assigning the current id again does nothing more, so no bundle is fetched or
                // re-registered.
                if (textureBundleID != newID)
                {
                    // Detaches the script that Build attached for material bundles, but only when
                    // the old bundle carries a scriptKey.
                    if (!string.IsNullOrEmpty(textureBundleID))
                    {
                        BundleObj oldBundleObj = GetBundleObj(textureBundleID);
                        if (!string.IsNullOrEmpty(oldBundleObj.scriptKey))
                        {
                            oldBundleObj.RemoveScript(this.gameObject);
                        }
                    }
                    // Clearing resets all three texture fields and returns; the mesh keeps its
                    // current material until the next Build.
                    if (string.IsNullOrEmpty(newID))
                    {
                        textureBundleObj = null;
                        textureBundleID = null;
                        texture = null;
                        return;
                    }
                    textureBundleID = newID;
                    textureBundleObj = GetBundleObj(textureBundleID);
                    // Accepts Texture or Custom bundles, or any bundle whose extension is
                    // "bundle"; anything else throws after textureBundleID has already been
                    // assigned.
                    if (textureBundleObj.type != BundleType.Texture
                        && textureBundleObj.type != BundleType.Custom
                        && textureBundleObj.ext != "bundle")
                    {
                        throw new Exception("bundle type not right!");
                    }
                    // While the bundle downloads, the loading texture stands in;
                    // TextureBundleCallback swaps in the real texture and rebuilds.
                    if (!textureBundleObj.ready)
                    {
                        texture = DefaultResources.LoadingTexture;
                    }
                    else
                    {
                        texture = textureBundleObj.texture;
                    }
                }
            }
        }

        public List<Line> ConnetLinesList
        {
            get { return connectLinesList; }
        }

        /// <summary>
        /// 沿线长度的中点(世界坐标)
        /// </summary>
        public Vector3 Center
        {
            get
            {
                // Walks the segments until half the total length is passed. For example, vertices
                // (0,0,0), (2,0,0), (2,0,4) give lengths 2 and 4, so half is 3; the second segment
                // crosses it, 1 unit in along +z, giving (2,0,1) plus the position.
                List<float> segLens = new List<float>();
                float totalLen = 0f;
                for (int i = 1; i < verticesList.Count; i++)
                {
                    float segLen = (verticesList[i] - verticesList[i - 1]).magnitude;
                    totalLen += segLen;
                    segLens.Add(segLen);
                }
                float halfLen = totalLen / 2f;
                float passedLen = 0f;
                for (int i = 0; i < segLens.Count; i++)
                {
                    float nextLen = passedLen + segLens[i];
                    if (nextLen > halfLen)
                    {
                        Vector3 dir = verticesList[i + 1] - verticesList[i];
                        dir.Normalize();
                        return verticesList[i] + dir * (halfLen - passedLen) + this.transform.position;
                    }
                    passedLen = nextLen;
                }
                // Reached with fewer than two vertices or when every segment has zero length; the
                // result is Vector3.zero, not the object's position.
                return Vector3.zero;
            }
        }

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        public virtual bool EnableDynamicExtensionAnim
        {
            get { return this.enableDynamicExtensionAnim; }
            // Each setter takes effect only while the other mode's flag is false, so only one of
            // the two animation modes can be switched on through these properties; LoadJson writes
            // enableAnim directly.
            set { if (this.enableAnim == false) this.enableDynamicExtensionAnim = value; }
        }

        /// <summary>
        /// 动态页面上画线的速度调节，单位（米/秒）
        /// </summary>
        public float DynamicExtensionAnimSpeed
        {
            // Multiplied by the elapsed wall-clock seconds each frame, so 5 m/s over 0.02 s adds
            // 0.1 m.
            get { return deAnimSpeed; }
            set { deAnimSpeed = value; }
        }
        public bool IsRepeatDEAnim
        {
            get { return isRepeatDEAnim; }
            set { isRepeatDEAnim = value; }
        }
        public bool EnableAnim
        {
            get { return this.enableAnim; }
            set { if (this.enableDynamicExtensionAnim == false) this.enableAnim = value; }
        }
        public virtual bool IsPauseDynamicExtensionAnim
        {
            get
            {
                return isPauseDynamicExtensionAnim;
            }
            set
            {
                // The old value is kept so that resuming adjusts the timers only after a real
                // pause, not when false is assigned twice.
                bool wasPaused = isPauseDynamicExtensionAnim;
                isPauseDynamicExtensionAnim = value;
                if (this.deAnimRuning == true && this.isPauseDynamicExtensionAnim == true)
                {
                    pauseDEAnimTime = System.DateTime.Now;
                }
                else if (this.deAnimRuning == true && wasPaused)
                {
                    // Pausing records the moment only while the animation runs. The un-pausing
                    // assignment moves the start time forward by the time since that recorded
                    // moment, so the start time skips the paused span.
                    startDEAnimTime = startDEAnimTime.Add(System.DateTime.Now - pauseDEAnimTime);
                    // Resetting the last-update time stops the first frame after resuming from
                    // counting the paused span as distance travelled.
                    lastUpdateDEAnimTime = System.DateTime.Now;
                }
            }
        }

        /// <summary>
        /// 是否启用碰撞
        /// 主要在配置动作组件的时候减少绘制间线的碰撞
        /// </summary>
        public bool EnableCollider
        {
            // Copied to the renderer in Build; changing it takes effect only on the next rebuild.
            get { return enableCollider; }
            set { enableCollider = value; }
        }

        /// <summary>
        /// Must be true before StartDynamicExtensionAnim for the pen anchor object to be created.
        /// </summary>
        protected bool enablePenAnchor = false;
        /// <summary>
        /// 开启动态延伸动画的笔刷
        /// </summary>
        public bool EnableDynamicExtensionAnimPenAnchor
        {
            get { return this.enablePenAnchor; }
            set { this.enablePenAnchor = value; }
        }
        /// <summary>
        /// Child GameObject created once, then moved and turned along the path each frame by
        /// UpdatePenAnchor.
        /// </summary>
        protected GameObject penAnchor;
        /// <summary>
        /// Set when an extension start is requested while the texture bundle is still loading; the
        /// OK branch of TextureBundleCallback starts the animation then.
        /// </summary>
        protected bool needToStartDEAnimAfterTextureCallback = false;
        protected Vector3 curAnimPenPos;
        /// <summary>
        /// Distance in metres travelled since the run started; it is reset on every start,
        /// including repeats.
        /// </summary>
        protected float curDEAnimDis;
        protected DateTime lastUpdateDEAnimTime;
        protected float deTotalTime;
        protected Vector3 animPenLootAt;
        /// <summary>
        /// Seconds measured in the last extension update, exposed to scripts as
        /// dynamicExtensionIntervalAnimTime.
        /// </summary>
        protected double animElapseTime;

        public CurveLine() : base()
        {
            // The renderer is added to this object's own GameObject, and its MeshRenderer is the
            // one every material change in this class targets.
            this.clRenderer = this.gameObject.AddComponent<CurveLineRenderer>();
            Texture2D orgTexture = DefaultResources.RouteDefaultTex;
            Material orgMaterial = DefaultMaterial;
            // DefaultMaterial is a single static object shared by every CurveLine, so this sets
            // the route texture on that shared material for all of them.
            orgMaterial.mainTexture = orgTexture;

            this.meshRender = clRenderer.GetComponent<MeshRenderer>();
            this.meshRender.material = orgMaterial;

            this.clRenderer.type = CurveLineRenderer.LineType.Rounded;
        }
        void Start()
        {
            // Subscribes the script progress forwarder; Unity calls Start once before the first
            // Update.
            InitScriptInfo();
        }
        void Update()
        {
            //设置材质动画
            UpdateMatAnim();

            //动态延伸动画
            //更新位置和方向
            this.UpdateDynamicExtensionAnim();
        }

        /// <summary>
        /// 设置材质动画
        /// </summary>
        protected void UpdateMatAnim()
        {
            if (this.enableAnim)
            {
                MeshRenderer curMeshRender = this.meshRender;
                Material curMat = curMeshRender.materials[0];
                // Scrolls the texture along its V axis by the running game time, so it flows
                // continuously while x keeps the configured offset.
                curMeshRender.materials[0].SetTextureOffset("_MainTex", new Vector2(texOffset.x, -Time.time));
            }
        }
        /// <summary>
        /// 开始沿距离延伸动画
        /// </summary>
        public virtual void StartDynamicExtensionAnim()
        {
            // Start requests are ignored while paused, so the caller must un-pause first.
            if (this.IsPauseDynamicExtensionAnim == true)
            {
                return;
            }
            if (this.enableDynamicExtensionAnim == false)
            {
                return;
            }
            // A texture still downloading defers the start; TextureBundleCallback calls this again
            // once the texture is ready.
            if (textureBundleObj != null && textureBundleObj.ready == false)
            {
                needToStartDEAnimAfterTextureCallback = true;
                return;
            }
            this.curDEAnimDis = 0;
            this.deTotalTime = 0;
            // The anchor is created once and parented to the line so it follows the line's
            // transform.
            if (enablePenAnchor == true
                && this.penAnchor == null)
            {
                penAnchor = new GameObject("penAnchor");
                penAnchor.transform.parent = this.transform;
            }
            deAnimRuning = true;
            startDEAnimTime = System.DateTime.Now;
            // Both timestamps start equal so that the first frame measures only the time since
            // now.
            lastUpdateDEAnimTime = startDEAnimTime;
            // Only a start with no saved material captures the current one. A repeat keeps the
            // original because beforeDEMat stays set until EndDynamicExtensionAnim, so the
            // animation material is never saved as the original.
            if (beforeDEMat == null)
            {
                beforeDEMat = meshRender.material;
            }
            if (deAnimMaterial == null)
            {
                deAnimMaterial = new Material(Shader.Find("Custom/CurveLineAnim"));
                deAnimMaterial.SetTexture("_LightMap", Resources.Load<Texture2D>("Textures/CurveLineAnim"));
                deAnimMaterial.mainTexture = beforeDEMat.mainTexture;
            }
            // Re-syncs the main texture if the line's texture changed since the material was
            // created.
            if (deAnimMaterial.mainTexture != beforeDEMat.mainTexture)
            {
                deAnimMaterial.mainTexture = beforeDEMat.mainTexture;
            }
            // Copies colour, offset and tiling so the line looks unchanged apart from the light
            // map, whose offset restarts at startDEMatOffSet.
            deAnimMaterial.color = beforeDEMat.color;
            deAnimMaterial.SetTextureOffset("_LightMap", startDEMatOffSet);
            deAnimMaterial.mainTextureOffset = this.TextureOffset;
            deAnimMaterial.mainTextureScale = this.TextureTiling;
            meshRender.material = deAnimMaterial;
            this.interpolationPath = this.GetInterpolationPath();
            deAnimLen = 0;
            // Stores cumulative distances, so entry k is the distance from the path start to point
            // k+1. Path points 3 m and then 4 m apart give entries 3 and 7 and a total of 7.
            interpolationPointDis.Clear();
            for (int i = 0; i < this.interpolationPath.Count - 1; i++)
            {
                if (i == this.interpolationPath.Count - 1)
                {
                    continue;
                }
                float dis = (this.interpolationPath[i] - this.interpolationPath[i + 1]).magnitude;
                this.deAnimLen += dis;
                this.interpolationPointDis.Add(deAnimLen);
            }

            // Adds extra length at each sharp turn between consecutive vertex directions: a turn
            // over 130 degrees adds angle/180, so 150 degrees adds about 0.83 m. The pen stops at
            // the path's end while the timer runs on through this extra length.
            List<Vector3> curBigDirList = new List<Vector3>();
            for (int i = 0; i < this.Vertices.Count - 1; i++)
            {
                if (i == this.Vertices.Count - 1)
                {
                    continue;
                }
                Vector3 dir = (this.Vertices[i + 1] - Vertices[i]);
                dir.Normalize();
                curBigDirList.Add(dir);
                if (i != 0)
                {
                    float angle = Vector3.Angle(curBigDirList[i], curBigDirList[i - 1]);
                    if (angle > 130)
                    {
                        deAnimLen += angle / 180.0f;
                    }
                }
            }
        }
        protected override void BeforeParentChanged()
        {
            // Removes the line from the old FloorPlan's list; NotifyParentChanged adds it to the
            // new parent's list.
            if (this.parentObject == null)
            {
                return;
            }
            if (this.parentObject.ClsID == ObjectFactory.CLSID_FLOORPLAN)
            {
                FloorPlan fp = this.parentObject as FloorPlan;
                fp.curveLineList.Remove(this);
            }
        }
        /// <summary>
        /// 结束沿距离延伸动画
        /// </summary>
        public virtual void EndDynamicExtensionAnim()
        {
            // Repeat is cleared first so a repeating run stops. The saved material goes back on
            // and is nulled so the next start captures a fresh one; if no run ever started, the
            // material is left as it is.
            this.isRepeatDEAnim = false;
            this.deAnimRuning = false;
            if (this.beforeDEMat != null)
            {
                this.meshRender.material = this.beforeDEMat;
                this.beforeDEMat = null;
            }
        }
        /// <summary>
        /// 更新笔刷方向
        /// </summary>
        protected virtual void UpdatePenAnchor()
        {
            if (this.enableDynamicExtensionAnim == true
                && this.deAnimRuning == true)
            {
                if (this.isPauseDynamicExtensionAnim == true)
                {
                    return;
                }
                // Finds the first cumulative distance greater than the distance travelled, which
                // selects the segment from point i to i+1. With entries [3, 7] and 4 m travelled,
                // i is 1 and the pen sits 1 m past point 1.
                int curInterpValIdx = -1;
                for (int i = 0; i < this.interpolationPointDis.Count; i++)
                {
                    if (this.deAnimAlreadyMoveDis < this.interpolationPointDis[i])
                    {
                        curInterpValIdx = i;
                        break;
                    }
                }
                // Past the last entry, or with no segments, the method returns early and the pen
                // keeps its last pose.
                if (curInterpValIdx == -1)
                {
                    return;
                }
                Vector3 dir = interpolationPath[curInterpValIdx + 1] - interpolationPath[curInterpValIdx];
                dir.Normalize();
                // Stored even without an anchor, so scripts can read the heading through
                // curAnimPenFaceDir.
                CurAnimPenFaceDir = dir;
                float curBeginToCur;
                if (curInterpValIdx == 0)
                {
                    curBeginToCur = 0;
                }
                else
                {
                    curBeginToCur = interpolationPointDis[curInterpValIdx - 1];
                }
                this.curAnimPenPos = this.interpolationPath[curInterpValIdx]
                    + (this.deAnimAlreadyMoveDis - curBeginToCur) * dir;
                this.animPenLootAt = this.interpolationPath[curInterpValIdx + 1];
                if (this.penAnchor != null)
                {
                    this.penAnchor.transform.position = this.curAnimPenPos;
                    // Turns the anchor toward the end point of the current segment.
                    this.penAnchor.transform.LookAt(this.animPenLootAt);
                }
            }
        }
        /// <summary>
        /// 动态延伸动画update
        /// </summary>
        protected virtual void UpdateDynamicExtensionAnim()
        {
            if (this.enableDynamicExtensionAnim == true
                        && this.deAnimRuning == true)
            {
                if (this.isPauseDynamicExtensionAnim == true)
                {
                    return;
                }
                // Uses DateTime.Now rather than Unity frame time, so Time.timeScale does not
                // change the speed of the animation.
                TimeSpan ts = DateTime.Now - lastUpdateDEAnimTime;
                lastUpdateDEAnimTime = DateTime.Now;
                this.curDEAnimDis += (float)ts.TotalSeconds * deAnimSpeed;
                float val = curDEAnimDis;
                this.animElapseTime = ts.TotalSeconds;
                this.deAnimAlreadyMoveDis = val;
                /*条件判断~判断是否完成*/
                if (val > deAnimLen)
                {
                    this.meshRender.materials[0].SetTextureOffset("_LightMap", new Vector2(this.startDEMatOffSet.x, -this.deAnimLen));
                    if (this.DynamicExtensionAnimProgressCallBack != null)
                    {
                        if (this.isRepeatDEAnim == true)
                        {
                            // A restart resets distance and timers but keeps the saved original
                            // material; the subscriber still receives 1 afterwards.
                            this.StartDynamicExtensionAnim();
                        }
                        else
                        {
                            this.EndDynamicExtensionAnim();
                        }
                        this.DynamicExtensionAnimProgressCallBack.Invoke(1);
                    }
                    return;
                }
                else
                {
                    if (this.DynamicExtensionAnimProgressCallBack != null)
                    {
                        // Progress is a fraction of the length, so 3.5 m of 7 m reports 0.5.
                        this.DynamicExtensionAnimProgressCallBack.Invoke(val / deAnimLen);
                    }
                    // The offset y is 0.5 minus the distance, so 3.5 m gives -3.0.
                    this.meshRender.materials[0].SetTextureOffset("_LightMap", new Vector2(this.startDEMatOffSet.x, this.startDEMatOffSet.y - val));
                }
            }
            // Runs every frame, but UpdatePenAnchor does nothing unless a run is active and not
            // paused.
            this.UpdatePenAnchor();
        }

        /// <summary>
        /// 纹理bundle资源回调
        /// </summary>
        /// <param name="state"></param>
        /// <param name="prog"></param>
        /// <param name="msg"></param>
        protected void TextureBundleCallback(BundleState state, float prog, string msg)
        {
            if (BundleState.Progress == state)
            {
                Color startColor = new Color(1f, 1f, 1f, 0f);
                // Under a Polygon parent, the mesh stays hidden from the first progress
                // report until the texture arrives.
                if ((meshRender != null) && ParentObject.ClsID == ObjectFactory.CLSID_POLYGON)
                {
                    meshRender.enabled = false;
                }
            }
            if (BundleState.OK == state)
            {
                // On OK the real texture replaces the placeholder, and Build reapplies materials,
                // colour and texture before any deferred extension start.
                texture = textureBundleObj.texture;
                Build();
                if (needToStartDEAnimAfterTextureCallback == true)
                {
                    this.StartDynamicExtensionAnim();
                }
                if ((meshRender != null) && ParentObject.ClsID == ObjectFactory.CLSID_POLYGON)
                {
                    // Shows the mesh again if the progress branch hid it under a Polygon parent.
                    meshRender.enabled = true;
                }
            }
            if (BundleState.Error == state)
            {
                Color errorStartColor = Color.red;
                errorStartColor.a = 0.15f + prog * 0.75f;
            }
        }

        /// <summary>
        /// 返回路径bundle 
        /// </summary>
        /// <param name="bundleID"></param>
        /// <returns></returns>
        protected BundleObj GetBundleObj(string bundleID)
        {
            //自定义纹理，使用本地自定义路径
            if (bundleID.IndexOf("\\") != -1 || bundleID.IndexOf("/") != -1)
            {
                BundleObj bundleObject;
                // Return code 0 returns the bundle as it is, 1 returns null, 2 adds
                // TextureBundleCallback to the bundle's TextureChangeList, and any other code
                // returns the bundle with no callback.
                int ret = BundleLibrary.Instance.DownloadCustomTexture(bundleID, out bundleObject);
                if (ret == 0)
                {
                    return bundleObject;
                }
                else if (ret == 1)
                {
                    return null;
                }
                else if (ret == 2)
                {
                    bundleObject.TextureChangeList.Add(TextureBundleCallback);
                }
                return bundleObject;
            }
            // Ids without a slash are treated as texture bundles in the library. If the bundle is
            // not ready, a download is queued only when none is pending, and the callback is
            // registered; regBundleCallback records this so Clear can remove it.
            BundleObj bundleObj = BundleLibrary.Instance.FindOrCreateBundleObj(bundleID, BundleType.Texture);
            if (!bundleObj.ready)
            {
                if (!bundleObj.request)
                {
                    BundleLibrary.Instance.AddBundleRequest(bundleObj.id);
                }
                bundleObj.AddCallback(TextureBundleCallback);
                this.regBundleCallback = true;
            }
            return bundleObj;
        }
        protected override void NotifyParentChanged()
        {
            // A FloorPlan parent gets the line in curveLineList and under curveLineRoot; other
            // parents take it directly. Local position is zeroed either way, and Build later
            // applies mLoadedPos when mIsLoaded is false.
            if (ParentObject.ClsID == ObjectFactory.CLSID_FLOORPLAN)
            {
                FloorPlan fp = ParentObject as FloorPlan;
                fp.curveLineList.Add(this);
                transform.parent = fp.curveLineRoot;
                transform.localPosition = Vector3.zero;
            }
            else
            {
                //解除与原组的链接
                transform.parent = ParentObject.transform;
                transform.localPosition = Vector3.zero;
            }
        }

        /// <summary>
        /// 设置颜色闪烁
        /// </summary>
        /// <param name="enable"></param>
        /// <param name="color"></param>
        public void SetColorFlash(bool enable, Color color, float time)
        {
            float beginStrength = 0f;
            float endStrength = 1f;
            // The modifier name is built from the ID, so each line has at most one flash. The old
            // one is destroyed first, which means passing enable false simply stops a running
            // flash.
            string modiferName = "_mat_modifier_color_flash_" + ID;
            ModifierManager.Instance.DestroyModifier(modiferName);
            if (!enable)
            {
                return;
            }
            ColorFlashCurveLineAndPloygonModifier modifier =
                    ModifierManager.Instance.CreateModifier<ColorFlashCurveLineAndPloygonModifier>(modiferName);
            modifier.ColorFlash(color, beginStrength, endStrength, time);
            modifier.AddObject(this);
            modifier.UpdateModify();
        }

        /// <summary>
        /// 编辑状态
        /// </summary>
        protected virtual void InitEdit()
        {
            #region    编辑点增加和删除
            int pCount = pointsList.Count;
            int vCount = verticesList.Count;
            string parentID;
            if(string.IsNullOrEmpty(UserID))
            {
                parentID = ID;
            }
            else
            {
                parentID = UserID;
            }
            // Adds handles, with this line as parent, until there is one per vertex; their
            // positions are set in the loop below.
            if (pCount < vCount)
            {
                int addCount = vCount - pCount;
                for (int i = 0; i < addCount; i++)
                {
                    //此处生成编辑点
                    CurveLinePoint cp = ObjectManager.Instance.CreateObject<CurveLinePoint>(ObjectManager.Instance.GenObjectID(), this);
                    pointsList.Add(cp);
                }
            }
            else if (pCount > vCount)
            {
                int removeCount = pCount - vCount;
                for (int i = 0; i < removeCount; i++)
                {
                    CurveLinePoint point = pointsList[0];
                    point.Clear();
                    pointsList.Remove(point);
                }
            }
            #endregion

            #region  编辑连线的增加和减少
            int lCount = connectLinesList.Count;
            // One connecting segment per adjacent pair of vertices, so 4 vertices need 3 lines; no
            // vertices gives 0 rather than -1.
            int lNum = Mathf.Max(vCount - 1, 0);
            if (lCount < lNum)
            {
                int addCount = lNum - lCount;
                for (int i = 0; i < addCount; i++)
                {
                    Line line = ObjectManager.Instance.CreateObject<Line>(ObjectManager.Instance.GenObjectID(), this);
                    line.transform.parent = transform;
                    connectLinesList.Add(line);
                    line.transform.position = this.transform.position;
                }
            }
            else if (lCount > lNum)
            {
                int removeCount = lCount - lNum;
                for (int i = 0; i < removeCount; i++)
                {
                    Line baseObject = connectLinesList[0];
                    connectLinesList.Remove(baseObject);
                    ObjectManager.Instance.DestroyObject(baseObject);
                }
            }
            #endregion

            //设置对应的位置
            for (int i = 0; i < vCount; i++)
            {
                // Handles sit at world positions, and segments are raised 0.1 on y and drawn red;
                // segment visibility follows isEditing.
                pointsList[i].SetPosition(verticesList[i] + this.transform.position);
                pointsList[i].Show(IsEditing);
                if (i != vCount - 1)
                {
                    connectLinesList[i].Path = new Vector3[]
                    {
                        verticesList[i] + new Vector3(0f, 0.1f, 0f) + this.transform.position,
                        verticesList[i + 1] + new Vector3(0f, 0.1f, 0f) + this.transform.position
                    };
                    connectLinesList[i].SetColor(Color.red);
                    connectLinesList[i].Build();
                    connectLinesList[i].gameObject.SetActive(isEditing);
                }
            }
        }
        /// <summary>
        /// 根据编辑点刷新顶点
        /// </summary>
        public void RefreshVeticesByPoints()
        {
            // An empty handle list leaves the vertices untouched; otherwise the handle positions
            // replace them as offsets from the current position.
            if (pointsList.Count > 0)
            {
                verticesList.Clear();
                for (int i = 0; i < pointsList.Count; i++)
                {
                    verticesList.Add(pointsList[i].GetPosition() - this.transform.position);
                }
            }

            // Segments are indexed by vertex, so this relies on InitEdit having created one line
            // per adjacent pair.
            if (connectLinesList.Count > 0 && isEditing)
            {
                for (int i = 0; i < verticesList.Count; i++)
                {
                    if (i != verticesList.Count - 1)
                    {
                        connectLinesList[i].Path = new Vector3[]
                        {
                            verticesList[i] + new Vector3(0f, 0.1f, 0f) + this.transform.position,
                            verticesList[i + 1] + new Vector3(0f, 0.1f, 0f) + this.transform.position
                        };
                        connectLinesList[i].SetColor(Color.red);
                        connectLinesList[i].Build();
                    }
                }
            }
        }

        /// <summary>
        /// 通过三维世界坐标获取其对应的CurveLinePoint对象
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public CurveLinePoint GetPointByPos(Vector3 pos)
        {
            for (int i = 0; i < pointsList.Count; i++)
            {
                CurveLinePoint cp = pointsList[i];
                // Unity's Vector3 equality allows only a tiny tolerance, so pos has to come from a
                // handle's position, not from a nearby pick.
                if (cp.GetPosition() == pos)
                {
                    return cp;
                }
            }
            return null;
        }

        public virtual void AddPoint(Vector3 pos)
        {
            // Only the vertex offset is stored; InitEdit creates the matching handle and segment
            // on the next edit sync.
            verticesList.Add(pos - this.transform.position);
        }
        public virtual void InsertPoint(Vector3 pos, int idx)
        {
            // Inserts a handle and a vertex at the same index so the two lists stay aligned; the
            // connecting segments are added later by InitEdit.
            CurveLinePoint cp = ObjectManager.Instance.CreateObject<CurveLinePoint>(ObjectManager.Instance.GenObjectID(), this);
            cp.SetPosition(pos);
            pointsList.Insert(idx, cp);
            verticesList.Insert(idx, pos - this.transform.position);
        }
        /// <summary>
        /// 根据point获取到其出发的Index
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public int GetSegmentIndexByPos(Vector3 pos)
        {
            for (int i = 1; i < this.verticesList.Count; i++)
            {
                Vector3 startPos = this.verticesList[i - 1] + this.transform.position;
                Vector3 endPos = this.verticesList[i] + this.transform.position;
                Vector3 dir = endPos - startPos;
                Vector3 toP = pos - startPos;
                dir.Normalize();
                // Projects pos onto each segment's line and subtracts half the width from the
                // perpendicular distance. For segment (0,0,0)-(4,0,0), width 1 and pos (2,0,0.55),
                // the foot is (2,0,0) and the distance is 0.05 < 0.1, so index 0 is returned; the
                // first matching segment wins.
                Vector3 back = Vector3.Project(toP, dir) + startPos;
                float dis = Vector3.Distance(back, pos) - this.Width / 2f;
                if (dis < 0.1f)
                {
                    if (checkInRange(back, startPos, endPos))
                    {
                        return i - 1;
                    }
                }
            }
            return -1;
        }
        protected bool checkInRange(Vector3 pos, Vector3 startPos, Vector3 endPos)
        {
            // An inclusive axis-aligned box test; because the point already lies on the segment's
            // line, passing it means the point lies between the endpoints.
            float minX = Mathf.Min(startPos.x, endPos.x);
            float maxX = Mathf.Max(startPos.x, endPos.x);
            float minY = Mathf.Min(startPos.y, endPos.y);
            float maxY = Mathf.Max(startPos.y, endPos.y);
            float minZ = Mathf.Min(startPos.z, endPos.z);
            float maxZ = Mathf.Max(startPos.z, endPos.z);

            float subVal = 0f;
            if (pos.x - minX >= subVal
                && maxX - pos.x >= subVal
                && pos.y - minY >= subVal
                && maxY - pos.y >= subVal
                && pos.z - minZ >= subVal
                && maxZ - pos.z >= subVal)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 删除point结点
        /// </summary>
        /// <param name="point"></param>
        public void RemovePoint(CurveLinePoint point)
        {
            // IndexOf returns -1 for a handle not in the list, and the range check then ignores
            // it.
            RemovePoint(pointsList.IndexOf(point));
        }
        public void RemovePoint(int idx)
        {
            // The index is checked against pointsList; the vertex is always removed, but the
            // handle is destroyed only in edit mode.
            if (idx < 0 || idx > pointsList.Count - 1)
            {
                return;
            }
            verticesList.RemoveAt(idx);

            //如果处于编辑模式
            if (IsEditMode)
            {
                CurveLinePoint curveLinePoint = pointsList[idx];
                ObjectManager.Instance.DestroyObject(curveLinePoint);
                pointsList.Remove(curveLinePoint);
            }
        }

        /// <summary>
        /// 设置该容器可见性
        /// </summary>
        /// <param name="bShow"></param>
        public override void Show(bool bShow)
        {
            // The base class runs first; any exception from SetActive is printed together with the
            // ID instead of being rethrown.
            base.Show(bShow);
            try
            {
                this.gameObject.SetActive(bShow);
            }
            catch (Exception e)
            {
                print(e);
                print("wrong!");
                FloorPlan fp = this.ParentObject as FloorPlan;
                print(ID);
            }
        }

        //复制克隆对象
        public override BaseObject Clone(string cloneId, BaseObject parentObj)
        {
            CurveLine obj = ObjectManager.Instance.CreateObject<CurveLine>(cloneId, parentObj);
            obj.name = "(clone)" + TagString;
            //copy唯一属性
            obj.mLoadedPos = transform.localPosition; //默认克隆不允许在同级设置相同坐标
            // Makes the clone's next Build move it back to the copied local position, which
            // NotifyParentChanged zeroes when the parent is set.
            obj.mIsLoaded = false;

            // The clone receives its own copy of this line's vertex list.
            obj.verticesList = new List<Vector3>(verticesList);
            // Style values go through the setters, so the TextureBundleID setter fetches the
            // bundle and EnableAnim obeys its mutual-exclusion check.
            obj.SetDecorateParam(this.GetDecorateParam());
            return obj;
        }
        public virtual CurveLineDecorateParam GetDecorateParam()
        {
            // Copies only the style values; vertices and animation state are not included.
            return new CurveLineDecorateParam()
            {
                Width = this.Width,
                TexBundleID = this.TextureBundleID,
                TextureOffset = this.TextureOffset,
                TextureTiling = this.TextureTiling,
                Color = this.Color,
                EnableAnim = this.EnableAnim,
            };
        }
        public virtual void SetDecorateParam(CurveLineDecorateParam param)
        {
            // Tiling and offset are applied before the texture id, so they stay applied even if
            // the TextureBundleID setter throws for a wrong bundle type.
            this.TextureTiling = param.TextureTiling;
            this.TextureOffset = param.TextureOffset;
            this.TextureBundleID = param.TexBundleID;
            this.Width = param.Width;
            this.Color = param.Color;
            this.EnableAnim = param.EnableAnim;
        }
        public List<Vector3> GetInterpolationPath()
        {
            // Returns a new list of world points; the renderer's own list is not modified.
            List<Vector3> path = new List<Vector3>();
            List<Vector3> points = this.clRenderer.InterpolationPath;
            for (int i = 0; i < points.Count; i++)
            {
                path.Add(points[i] + this.transform.position);
            }
            return path;
        }
        /// <summary>
        /// 设置为可拾取状态
        /// </summary>
        /// <param name="bEnable"></param>
        public override void SetPickEnabled(bool bEnable)
        {
            this.isPickEnabled = bEnable;
            if (isPickEnabled)
            {
                // Layer 0 is Unity's default layer; disabling picking moves the object to the
                // ignore-raycast layer so raycasts skip it.
                this.gameObject.layer = 0;
            }
            else
            {
                this.gameObject.layer = BaseLyaerCode.LayerMask.IGNORERAYCAST;
            }
        }

        /// <summary>
        /// 构建模型
        /// </summary>
        public override void Build()
        {
            // Applies a pending local position once, after LoadJson or Clone cleared mIsLoaded.
            if (!mIsLoaded)
            {
                this.transform.localPosition = mLoadedPos;
                mIsLoaded = true;
            }
            if (IsEditMode)
            {
                InitEdit();
            }
            clRenderer.width = this.width;
            // The renderer receives the same list object, not a copy.
            clRenderer.vertices = this.verticesList;
            
            // Material bundles supply their own material and script. For texture bundles, a format
            // with alpha or a colour alpha below 1 switches to the shared transparent material.
            if(textureBundleObj != null && textureBundleObj.IsMaterialBundle)
            {
                meshRender.material = textureBundleObj.material;
                textureBundleObj.AddScript(gameObject);
            }
            else if(textureBundleObj != null && textureBundleObj.ready && texture != null)
            {
                //通过材质纹理格式判断是否透明
                if (JudgeTransparentPic(texture.format) 
                    || Color.a != 1f)
                {
                    if (!meshRender.material.shader.name.Equals(DefaultTransparentMaterial.shader.name))
                    {
                        meshRender.material = DefaultTransparentMaterial;
                        cachedRenderers = null;
                    }
                }
            }
            clRenderer.EnableCollider = this.enableCollider;
            // The collider flag is set before Invalidate so that the rebuild uses it.
            clRenderer.Invalidate();
            this.meshRender = this.gameObject.GetComponent<MeshRenderer>();
            // A single wrapper around the current renderer is rebuilt every time, and the line
            // colour is applied through it.
            cachedRenderers = new RendererWrapper[1];
            cachedRenderers[0] = new RendererWrapper();
            cachedRenderers[0].Init(meshRender);
            MatChanger.SetColor(cachedRenderers[0], this.color);

            //设置主纹理
            meshRender.material.mainTexture = texture;

            Material curMat = this.meshRender.material;
            // Offset and tiling are set only when the shader has _MainTex, which a bundle-supplied
            // material may lack.
            if (curMat.HasProperty("_MainTex"))
            {
                curMat.mainTextureOffset = texOffset;
                curMat.mainTextureScale = texTiling;
            }
            // During a run the rebuilt material becomes the one to restore at the end, and the
            // animation material goes back on with the new texture.
            if (this.deAnimRuning == true)
            {
                this.beforeDEMat = curMat;
                this.deAnimMaterial.mainTexture = texture;
                meshRender.material = this.deAnimMaterial;
            }
        }
        private bool JudgeTransparentPic(TextureFormat format)
        {
            string[] TransparentFormat = new string[] {TextureFormat.Alpha8.ToString(),
                TextureFormat.ARGB32.ToString(),
                TextureFormat.ARGB4444.ToString(),
                TextureFormat.ATC_RGBA8.ToString(),
                TextureFormat.BGRA32.ToString(),
                TextureFormat.PVRTC_RGBA2.ToString(),
                TextureFormat.PVRTC_RGBA4.ToString(),
                TextureFormat.RGBA32.ToString(),
                TextureFormat.RGBA4444.ToString()};
            // Compares enum names against formats that have an alpha channel, so for example RGB24
            // returns false.
            string formatStr = format.ToString();
            for (int i = 0; i < TransparentFormat.Length; i++)
            {
                if (formatStr == TransparentFormat[i])
                {
                    return true;
                }
            }
            return false;
        }

        public override void OnSelect()
        {
            base.OnSelect();
            if (IsEditMode)
            {
                // Sets the field directly rather than through IsEditing, then syncs and shows
                // every handle and segment.
                this.isEditing = true;
                InitEdit();

                for (int i = 0; i < pointsList.Count; i++)
                {
                    pointsList[i].Show(true);
                }

                for (int i = 0; i < connectLinesList.Count; i++)
                {
                    connectLinesList[i].Show(true);
                }
            }
        }

        public override void OnDeselect()
        {
            base.OnDeselect();
            // Hiding happens on every deselect, but the edit flag is cleared only in edit mode.
            if (IsEditMode)
            {
                this.isEditing = false;
            }
            for (int i = 0; i < pointsList.Count; i++)
            {
                pointsList[i].Show(false);
            }
            for (int i = 0; i < connectLinesList.Count; i++)
            {
                connectLinesList[i].Show(false);
            }
        }

        public override void Clear()
        {
            base.Clear();


            if (pointsList.Count > 0)
            {
                for (int i = 0; i < pointsList.Count; i++)
                {
                    pointsList[i].Clear();
                }
            }
            // Removes the callback that GetBundleObj registered on a library bundle that was not
            // ready.
            if (this.regBundleCallback == true && this.textureBundleObj != null)
            {
                this.textureBundleObj.RemoveCallback(TextureBundleCallback);
            }
            this.regBundleCallback = false;
            // A FloorPlan parent tracks its curve lines in curveLineList.
            if (ParentObject.ClsID == ObjectFactory.CLSID_FLOORPLAN)
            {
                FloorPlan fp = ParentObject as FloorPlan;
                fp.curveLineList.Remove(this);
            }
            for (int i = 0; i < pointsList.Count; i++)
            {
                ObjectManager.Instance.DestroyObject(pointsList[i]);
            }
            // Detaches from the parent transform as the last step, after the handles have been
            // destroyed.
            this.transform.parent = null;
        }

        public override IMemento CreateMemento()
        {
            return new CurveLineMemento(this);
        }

        public override void RestoreMemento(IMemento mem)
        {
            // The cast gives null for any other memento type, and Restore is then called on null.
            CurveLineMemento memento = mem as CurveLineMemento;
            memento.Restore(this);
        }

        public override void SaveJson(JsonWriter jsonWriter)
        {
            base.SaveJson(jsonWriter);
            jsonWriter.WritePropertyName("pos");
            // Saves the local position, which LoadJson turns into mLoadedPos for the next Build.
            jsonWriter.Write(StringConverter.ToString(this.transform.localPosition));

            jsonWriter.WritePropertyName("path");
            jsonWriter.WriteArrayStart();
            // Each vertex is written as one string "x y z", so (1.5, 0, -2) becomes "1.5 0 -2".
            for (int i = 0; i < this.Vertices.Count; i++)
            {
                Vector3 vertex = this.Vertices[i];
                // Numbers are written and read back in the invariant culture, so a scene loads the
                // same on any machine.
                jsonWriter.Write(vertex.x.ToString(CultureInfo.InvariantCulture) + " " + vertex.y.ToString(CultureInfo.InvariantCulture) + " " + vertex.z.ToString(CultureInfo.InvariantCulture));
            }
            jsonWriter.WriteArrayEnd();
            if (this.textureBundleID != null)
            {
                // Saves the scene's index for the bundle rather than its id; LoadJson maps it back
                // through the same SceneLoader table.
                int bundleIndex = SceneLoader.Instance.GetUsedIndexByBundleId(this.textureBundleID);
                jsonWriter.WritePropertyName("texBIdx");
                jsonWriter.Write(bundleIndex.ToString());
            }
            // Values equal to their defaults are omitted, and eAnim is written only when true. On
            // load a missing key leaves the field as it is, which is the default on a new object.
            if (this.texTiling != DefaultTexTiling)
            {
                jsonWriter.WritePropertyName("texTl");
                jsonWriter.Write(StringConverter.ToString(this.texTiling));
            }
            if (this.texOffset != DefaultTexOffset)
            {
                jsonWriter.WritePropertyName("texOs");
                jsonWriter.Write(StringConverter.ToString(this.texOffset));
            }
            if (this.width != DefaultTexWidth)
            {
                jsonWriter.WritePropertyName("wd");
                jsonWriter.Write(this.width.ToString(CultureInfo.InvariantCulture));
            }
            if (this.enableAnim == true)
            {
                jsonWriter.WritePropertyName("eAnim");
                jsonWriter.Write(this.enableAnim.ToString());
            }
            if (Color != DefaultColor)
            {
                jsonWriter.WritePropertyName("col");
                jsonWriter.Write(StringConverter.ToString(this.Color));
            }
        }

        public override void LoadJson(JsonData jsonData)
        {
            base.LoadJson(jsonData);
            // Makes the next Build apply the loaded position; this method itself does not rebuild.
            mIsLoaded = false;

            this.verticesList.Clear();
            if (jsonData.ContainsKey("texBIdx"))
            {
                int bIdx = int.Parse(jsonData["texBIdx"].ToString());
                string textureid = SceneLoader.Instance.GetBundleIdByUsedIndex(bIdx);
                string bundleV = SceneLoader.Instance.GetBundleVersionByUsedIndex(bIdx);
                string bundleExt = SceneLoader.Instance.GetBundleExtByUsedIndex(bIdx);
                // Creates or finds the entry with its saved version and extension before
                // TextureBundleID looks it up by id alone.
                BundleObj bundleObj = BundleLibrary.Instance.FindOrCreateBundleObj(textureid, BundleType.Texture, bundleV, bundleExt);
                if (bundleObj == null)
                {
                    UnityEngine.Debug.LogWarning("can not find bundle " + textureid + ",version " + bundleV);
                }
                this.TextureBundleID = textureid;
            }
            if (jsonData.ContainsKey("pos"))
            {
                this.mLoadedPos = StringConverter.ParseVector3(jsonData["pos"].ToString());
            }
            if (jsonData.ContainsKey("path"))
            {
                JsonData arrPath = jsonData["path"];
                for (int i = 0; i < arrPath.Count; i++)
                {
                    // Each entry is split on single spaces and its first three parts are parsed in
                    // the invariant culture, matching SaveJson.
                    string[] pathStr = arrPath[i].ToString().Split(' ');
                    Vector3 vertex = new Vector3(float.Parse(pathStr[0], CultureInfo.InvariantCulture), float.Parse(pathStr[1], CultureInfo.InvariantCulture), float.Parse(pathStr[2], CultureInfo.InvariantCulture));
                    verticesList.Add(vertex);
                }
            }
            if (jsonData.ContainsKey("texTl"))
            {
                this.texTiling = StringConverter.ParseVector2(jsonData["texTl"].ToString());
            }
            if (jsonData.ContainsKey("texOs"))
            {
                this.texOffset = StringConverter.ParseVector2(jsonData["texOs"].ToString());
            }
            if (jsonData.ContainsKey("wd"))
            {
                this.width = float.Parse(jsonData["wd"].ToString(), CultureInfo.InvariantCulture);
            }
            if (jsonData.ContainsKey("col"))
            {
                this.Color = StringConverter.ParseColor(jsonData["col"].ToString());
            }
            if (jsonData.ContainsKey("eAnim"))
            {
                // Written to the field directly, so the EnableAnim mutual-exclusion check is
                // bypassed.
                this.enableAnim = bool.Parse(jsonData["eAnim"].ToString());
            }
        }

        #region 镜头沿路线巡游
        public void MoveOrbitByPath()
        {
            StartCoroutine(_MoveOrbitByPath());
        }
        /// <summary>
        /// Shared flag, false while a camera flight is pending; the coroutine's delegate sets it
        /// back to true.
        /// </summary>
        bool flyEnd = true;
        IEnumerator _MoveOrbitByPath()
        {
            OrbitCamera.FlyEndDelegate dlg = delegate()
            {
                flyEnd = true;
            };
            for (int i = 0; i < Vertices.Count; i++)
            {
                int idx = i;
                // For each vertex, asks OrbitCamera to fly from a point 10 units above it toward
                // the next vertex, or toward the vertex itself on the last one, then yields frames
                // until the fly-end delegate fires.
                Vector3 startPos = Vertices[idx] + this.transform.position;
                Vector3 endPos;
                if (idx == Vertices.Count - 1)
                {
                    endPos = Vertices[idx];
                }
                else
                {
                    endPos = Vertices[idx + 1];
                }
                endPos += this.transform.position;
                startPos.y += 10f;
                OrbitCamera.Instance.FlyTo(startPos, endPos, 2f, dlg);
                flyEnd = false;
                while (!flyEnd)
                {
                    yield return 0;
                }
            }
            yield return 0;
        }
        #endregion

        Jurassic.Library.ArrayInstance pointArrayJurIns;
        public Jurassic.Library.ArrayInstance linePoints
        {
            get
            {
                // The cached script array is reused whenever its length matches the point count,
                // and its entries are refilled.
                if(pointArrayJurIns == null 
                    || pointArrayJurIns.Length != Points.Count)
                {
                    //重新生成
                    pointArrayJurIns = JSManager.Instance.engine.Array.Construct();
                }
                for(uint i = 0; i < Points.Count; ++i)
                {
                    // Every read wraps each handle in a new ClrInstanceWrapper, so the array
                    // always reflects the current handles.
                    pointArrayJurIns.SetPropertyValue(i, new Jurassic.Library.ClrInstanceWrapper(JSManager.Instance.engine, Points[(int)i]), false);
                }
                return pointArrayJurIns;

            }
        }

        /// <summary>
        /// Script function called with the extension progress value by the forwarder below.
        /// </summary>
        public Jurassic.Library.FunctionInstance DynamicAnimCallBackFunctionInstance;

        public override void InitScriptInfo()
        {
            // Uses += so each call adds one more subscription; Start calls it once.
            this.DynamicExtensionAnimProgressCallBack += CurveLine_DynamicExtensionAnimProgressCallBack;
        }

        void CurveLine_DynamicExtensionAnimProgressCallBack(float prog)
        {
            if (DynamicAnimCallBackFunctionInstance != null)
            {
                try
                {
                    // JavaScript errors are logged with the script stack and not rethrown, so the
                    // animation update keeps running.
                    DynamicAnimCallBackFunctionInstance.Call(Jurassic.Undefined.Value, prog);
                }
                catch (Jurassic.JavaScriptException e)
                {
                    UnityEngine.Debug.LogError(e.JavaScriptStackTrace);
                }
            }
        }

        public float length
        {
            get
            {
                // Sums the interpolated segment lengths, without the corner extra that
                // StartDynamicExtensionAnim adds to deAnimLen.
                float len = 0;
                List<Vector3> interPath = GetInterpolationPath();
                for(int i = 0; i < interPath.Count-1; ++i)
                {
                    if (i == interPath.Count - 1)
                    {
                        continue;
                    }
                    float dis = (interPath[i] - interPath[i + 1]).magnitude;
                    len += dis;
                }
                return len;
            }
        }
        public GameObject animPen
        {
            get
            {
                // Null until a run starts with the pen anchor enabled.
                return penAnchor;
            }
        }
        public bool enableDynamicExtensionAnimPenAnchor
        {
            get
            {
                return EnableDynamicExtensionAnimPenAnchor;
            }
            set
            {
                EnableDynamicExtensionAnimPenAnchor = value;
            }
        }
        public Vector3 curAnimPenFaceDir
        {
            get
            {
                return CurAnimPenFaceDir;
            }
            set
            {
                CurAnimPenFaceDir = value;
            }
        }
        public double dynamicExtensionIntervalAnimTime
        {
            get
            {
                return this.animElapseTime;
            }
        }
        public List<CurveLinePoint> points
        {
            get
            {
                return Points;
            }
        }

        public string texID
        {
            get
            {
                return TextureBundleID;
            }
            set
            {
                TextureBundleID = value;
            }
        }
        public void setWidth(float val)
        {
            this.Width = val;
        }

        public float getWidth()
        {
            return this.Width;
        }

        public Color getColor()
        {
            return this.Color;
        }

        public void setColor(Color col)
        {
            this.Color = col;
        }

        public List<Vector3> getVertices()
        {
            // Returns a new list of world positions; changing it does not affect the line.
            List<Vector3> points = new List<Vector3>();
            for (int i = 0; i < Vertices.Count; i++)
            {
                points.Add(Vertices[i] + this.transform.position);
            }
            return points;
        }

        public void setVertices(List<Vector3> value)
        {
            // Converts world positions to offsets from the current position and replaces the list;
            // Build is needed to show the change.
            List<Vector3> points = new List<Vector3>();
            for (int i = 0; i < value.Count; i++)
            {
                points.Add(value[i] - this.transform.position);
            }
            this.Vertices = points;
        }

        public Vector3 getCenter()
        {
            // Averages the vertex offsets, so unlike Center it is neither a world position nor the
            // midpoint along the length: (0,0,0), (2,0,0), (2,0,4) give (4/3, 0, 4/3). No vertices
            // give zero.
            Vector3 sum = Vector3.zero;
            if (Vertices.Count > 0)
            {
                for (int i = 0; i < Vertices.Count; i++)
                {
                    sum += Vertices[i];
                }
                sum /= Vertices.Count;
            }
            return sum;
        }

        public void build()
        {
            this.Build();
        }

        public void addPoint(Vector3 pos)
        {
            AddPoint(pos);
        }

        public void removePoint(int idx)
        {
            RemovePoint(idx);
        }
        public void removeLastPoint()
        {
            // The line always keeps at least two points; with two or fewer, nothing is removed.
            if (this.points.Count <= 2)
            {
                return;
            }
            int idx = this.points.Count - 1;
            this.removePoint(idx);
        }
        public void setPoint(int idx, Vector3 pos)
        {
            // Moves only the handle; refresh and then build must follow for the vertices and mesh
            // to change.
            if (idx < this.points.Count)
            {
                this.points[idx].setPosition(pos);
            }
        }
        public void setLastPoint(Vector3 pos)
        {
            // With no handles there is no last point, so the call is ignored.
            if (this.points.Count == 0)
            {
                return;
            }
            int idx = this.points.Count - 1;
            this.setPoint(idx, pos);
        }
        public void refresh()
        {
            this.RefreshVeticesByPoints();
        }

        public void setPickEnabled(bool enable)
        {
            this.SetPickEnabled(enable);
        }

        public List<Vector3> getInterpolationPath()
        {
            return this.GetInterpolationPath();
        }

        public void setColorFlash(bool enable)
        {
            // Defaults to a red flash lasting 1.
            this.SetColorFlash(enable, Color.red, 1f);
        }
        public void setColorFlash(bool enable, Color color)
        {
            this.SetColorFlash(enable, color, 1f);
        }
        public void setColorFlash(bool enable, Color color, float time)
        {
            this.SetColorFlash(enable, color, time);
        }

        public void destroy()
        {
            // Destroys the object and unregisters it from the ScriptManager's list of objects
            // created by scripts.
            ObjectManager.Instance.DestroyObject(this);
            ScriptManager.GetInstance().RemoveObjectBornInScript(this);
        }

        public delegate void CurveLineDynamicExtensionAnimProgressDelegate(float prog);

        /// <summary>
        /// 路线备忘录
        /// </summary>
        public class CurveLineMemento : IMemento
        {
            private string id;
            private string uId;
            private string parentId;
            private Vector2 texTiling;
            private Vector2 texOffset;
            private float width;
            private string texBundleId;
            private Color color;
            private Vector3 localPos;
            /// <summary>
            /// Snapshot of id, user id, parent id, style values, local position and a copied vertex
            /// list; animation flags are not stored.
            /// </summary>
            private List<Vector3> vertices = new List<Vector3>();

            /// <summary>
            /// Empty constructor leaves every field unset apart from an empty vertex list.
            /// </summary>
            public CurveLineMemento() { }
            
            public CurveLineMemento(CurveLine line)
            {
                id = line.ID;
                uId = line.UserID;
                parentId = line.ParentObject.ID;
                for (int i = 0; i < line.verticesList.Count; ++i)
                {
                    vertices.Add(line.verticesList[i]);
                }

                texTiling = line.texTiling;
                texOffset = line.texOffset;
                width = line.width;
                texBundleId = line.TextureBundleID;
                color = line.Color;
                localPos = line.transform.localPosition;
            }

            public string GetID()
            {
                return id;
            }

            public string GetParentID()
            {
                return parentId;
            }

            public string MementoType()
            {
                return "CurveLine";
            }

            public void SerializeToJson(JsonWriter jsonWriter)
            {
            }

            public void DeseriallizeFromJson(JsonData jsonData)
            {
            }

            public void Restore(CurveLine line)
            {
                line.Width = width;
                line.UserID = uId;
                line.TextureOffset = texOffset;
                line.TextureTiling = texTiling;
                for (int i = 0; i < vertices.Count; ++i)
                {
                    // Vertices are appended to the line's current list, so restoring onto a new
                    // object reproduces the saved path.
                    line.Vertices.Add(vertices[i]);
                }
                BaseObject parent = ObjectManager.Instance.FindObject<BaseObject>(parentId);
                line.ParentObject = parent;
                line.TextureBundleID = texBundleId;
                line.Color = color;
                // Stored as the pending position that Build applies when mIsLoaded is false.
                line.mLoadedPos = localPos;
            }
        }
    }

}
