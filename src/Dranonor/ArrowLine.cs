/*
 * Draws a guide line that ends in a triangular arrowhead and keeps the arrowhead's texture, size
 * and color in step with the line. Build lets the base class build the curve, then BuildArrow
 * places a two-sided triangle mesh at the last vertex, turned to face along the final segment.
 * Arrow textures load asynchronously through BundleLibrary, and a successful load calls Build
 * again. The line registers itself in its FloorPlan parent's arrow line list when attached, and
 * removes itself before the parent changes or on Clear. Its settings travel as an
 * ArrowLineDecorateParam for cloning, are saved to JSON under short keys, and are captured by the
 * nested memento for restore.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Vectrosity;
using LitJson;
using Dranonor;

namespace Dranonor
{
    /// <summary>
    /// 箭头（导游）线配置参数
    /// </summary>
    public class ArrowLineDecorateParam : CurveLineDecorateParam
    {
        /// <summary>
        /// 箭头贴图
        /// </summary>
        public string ArrowTexBundleID;
        /// <summary>
        /// 箭头宽度
        /// </summary>
        public float ArrowWidth = -1;
        /// <summary>
        /// 箭头高度
        /// </summary>
        public float ArrowHeight = -1;
        /// <summary>
        /// 箭头颜色
        /// </summary>
        public Color ArrowColor = CurveLine.DefaultColor;
    }
    /// <summary>
    /// 箭头线（导游线）
    /// </summary>
    public class ArrowLine : CurveLine
    {
        ///////////////////////////////////////////////////////////////////////////////////////////
        protected GameObject arrow;
        /// <summary>
        /// 箭头对象
        /// </summary>
        public GameObject Arrow
        {
            get
            {
                return arrow;
            }
        }
        protected MeshRenderer arrowRender;
        /// <summary>
        /// 箭头MeshRenderer
        /// </summary>
        public MeshRenderer ArrowRender
        {
            get
            {
                return arrowRender;
            }
            set
            {
                arrowRender = value;
            }
        }
        /// <summary>
        /// Undoes the registration made in NotifyParentChanged: when the current parent is a floor
        /// plan, the line leaves its arrowLineList, so the list does not keep a line that has
        /// moved. With no parent there is nothing to undo.
        /// </summary>
        protected override void BeforeParentChanged()
        {
            if(parentObject == null){
                return;
            }
            if(parentObject.ClsID== ObjectFactory.CLSID_FLOORPLAN){
                FloorPlan floorplan = parentObject as FloorPlan; 
                floorplan.arrowLineList.Remove(this);
            }
        }
        public override string Cls
        {
            get
            {
                return "ArrowLine";
            }
        }
        public override int ClsID
        {
            get
            {
                return 31;
            }
        }
        public override string TagString
        {
            get
            {
                return "ArrowLine";
            }
        }
        /// <summary>
        /// Null when no arrow texture is chosen, because the setter turns an empty string into
        /// null; SaveJson writes the ab key only when this is not null.
        /// </summary>
        protected string arrowTexBundleID;
        /// <summary>
        /// 箭头（导游线）的贴图
        /// </summary>
        public string ArrowTexBundleID
        {
            get
            {
                return arrowTexBundleID;
            }
            set
            {
                // Empty and null are both stored as null, so assigning an empty string to a line
                // with no arrow texture changes nothing.
                string temp = null;
                if (!string.IsNullOrEmpty(value))
                {
                    temp = value;
                }
                // Reassigning the current ID does nothing, so the bundle is not looked up or
                // subscribed to a second time.
                if (arrowTexBundleID != temp)
                {
                    if (string.IsNullOrEmpty(temp))
                    {
                        // With the bundle object gone, BuildArrow no longer uses an arrow texture
                        // and falls back to the line's texture when ArrowColor is white.
                        arrowTexBundleObj = null;
                        arrowTexBundleID = null;
                        arrowTex = DefaultResources.LoadingTexture;
                        return;
                    }
                    arrowTexBundleID = temp;
                    arrowTexBundleObj = GetArrowBundleObj(arrowTexBundleID);
                    // Only texture and custom bundles may serve as the arrow image; any other
                    // bundle type throws.
                    if (arrowTexBundleObj != null && arrowTexBundleObj.type != BundleType.Texture && arrowTexBundleObj.type != BundleType.Custom)
                    {
                        throw new Exception("bundle type not right!");
                    }
                    // The loading texture is used until the bundle is ready;
                    // ArrowTextureBundleCallback then stores the real texture and rebuilds.
                    if (arrowTexBundleObj == null || !arrowTexBundleObj.ready)
                    {
                        arrowTex = DefaultResources.LoadingTexture;
                    }
                    else
                    {
                        arrowTex = arrowTexBundleObj.texture;
                    }
                }
            }
        }
        /// <summary>
        /// -1 means unset: BuildArrow then uses three times the line width, and SaveJson omits the
        /// aw key, so a reload keeps -1.
        /// </summary>
        protected float arrowWidth = -1;//in world space
        /// <summary>
        /// 箭头宽度
        /// </summary>
        public float ArrowWidth
        {
            get
            {
                return arrowWidth;
            }
            set
            {
                arrowWidth = value;
            }
        }
        /// <summary>
        /// -1 means unset: BuildArrow then uses twice the line width, and SaveJson omits the ah
        /// key.
        /// </summary>
        protected float arrowHeight = -1;//in world space        
        /// <summary>
        /// 箭头高度
        /// </summary>
        public float ArrowHeight
        {
            get
            {
                return arrowHeight;
            }
            set
            {
                arrowHeight = value;
            }
        }
        /// <summary>
        /// When this equals Color.white, BuildArrow uses the line's color instead, and also the
        /// line's texture if no arrow texture is set.
        /// </summary>
        protected Color arrowColor = CurveLine.DefaultColor;
        /// <summary>
        /// 箭头颜色
        /// </summary>
        public Color ArrowColor
        {
            get
            {
                return arrowColor;
            }
            set
            {
                arrowColor = value;
            }
        }
        /// <summary>
        /// Created once by BuildArrow and given each newly built arrow mesh, so the arrowhead can
        /// be hit by raycasts.
        /// </summary>
        protected MeshCollider arrowCollider;//arrow collider
        /// <summary>
        /// Set by the ArrowTexBundleID setter; when it is not null, BuildArrow takes its texture
        /// for the arrowhead.
        /// </summary>
        protected BundleObj arrowTexBundleObj;
        protected Texture2D arrowTex;
        protected Vector3 animArrowStartPos;
        protected int curArrowStartPosIndex;
        protected Vector3 curAnimArrowPos;
        protected Vector3 animArrowLootAt;
        protected Vector3 animDir;
        protected float secAnimLen;
        /// <summary>
        /// Moved forward by the paused span together with startDEAnimTime when the animation
        /// resumes.
        /// </summary>
        protected DateTime secStartAnimTime;

        /// <summary>
        /// Shared by all arrow lines. BuildArrow reads arrowRender.material after assigning it, and
        /// Unity gives each renderer its own copy at that point, so per-line texture and color
        /// changes do not reach this shared instance.
        /// </summary>
        private static Material DefaultArrowMaterial = new Material(Shader.Find("Legacy Shaders/Transparent/Diffuse"));


        /// <summary>
        /// 是否启用入场动画
        /// </summary>
        public override bool EnableDynamicExtensionAnim
        {
            get
            {
                return enableDynamicExtensionAnim;
            }
            set
            {
                // Assignments are ignored while enableAnim is set, so the value keeps what it had
                // before.
                if(!enableAnim){
                    enableDynamicExtensionAnim = value;
                }
            }
        }
        /// <summary>
        /// 暂停或重新开始DE动画
        /// </summary>
        public override bool IsPauseDynamicExtensionAnim
        {
            get
            {
                return isPauseDynamicExtensionAnim;
            }
            set
            {
                // Pausing records the pause time. Resuming shifts both start times forward by the
                // paused span, so elapsed time leaves out the pause. Example: started at 0 s,
                // paused at 5 s, resumed at 8 s gives a start of 3 s, so elapsed time at 8 s is 5
                // s.
                bool wasPaused = isPauseDynamicExtensionAnim;
                isPauseDynamicExtensionAnim = value;
                if (deAnimRuning && isPauseDynamicExtensionAnim)
                {
                    pauseDEAnimTime = DateTime.Now;
                }
                else if (deAnimRuning && wasPaused && !isPauseDynamicExtensionAnim)
                {
                    startDEAnimTime = startDEAnimTime.Add(DateTime.Now - pauseDEAnimTime);

                    secStartAnimTime = secStartAnimTime.Add(DateTime.Now - pauseDEAnimTime);
                    lastUpdateDEAnimTime = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// 构建曲线
        /// </summary>
        public override void Build()
        {
            // The base curve is built first, and then the arrow is built from the same vertex list
            // and line width.
            base.Build();
            BuildArrow();
        }
        private void Update()
        {
            // Runs every frame: first the extension animation, then the material animation.
            UpdateDynamicExtensionAnim();
            UpdateMatAnim();
        }
        /// <summary>
        /// 开始动画，设置标识位为运行中
        /// </summary>
        public override void StartDynamicExtensionAnim()
        {
            // A paused line does not start the animation; it must be unpaused first.
            if(IsPauseDynamicExtensionAnim){
                return;
            }
            base.StartDynamicExtensionAnim();
        }
        /// <summary>
        /// 结束动画
        /// </summary>
        public override void EndDynamicExtensionAnim()
        {
            // Only while the animation runs, the arrow snaps to the final interpolated point and
            // faces along the last segment before the base class ends it. This needs at least two
            // vertices.
            if (deAnimRuning)
            {
                Vector3 lastPos = Vertices[Vertices.Count - 1];

                Vector3 penPos = Vertices[Vertices.Count - 2];//倒数第二个点

                Vector3 lasFace = lastPos - penPos;//曲线的倒数第二个点与倒数第一个点的方向向量

                lasFace.Normalize();//归一化

                arrow.transform.position = interpolationPath[interpolationPath.Count - 1];//箭头的坐标等于曲线的最后一个点坐标
                arrow.transform.LookAt(lastPos + base.transform.position + 10 * lasFace);//箭头正对方向等于曲线中倒数第二个点与倒数第一个点的方向向量
            }

            base.EndDynamicExtensionAnim();
        }
        /// <summary>
        /// BE_ 扩展动画实现
        /// </summary>
        protected override void UpdateDynamicExtensionAnim()
        {
            // 使用父类实现
            base.UpdateDynamicExtensionAnim();
        }
        protected void ArrowTextureBundleCallback(BundleState state, float prog, string msg)
        {
            if (state == BundleState.Progress)
            {
                Color tempColor = arrowTexBundleObj.color;
                tempColor.a = 0.15f + prog * 0.75f;
            }
            // Once the texture has loaded, it is stored and the whole line is rebuilt, so the
            // arrowhead picks up the texture.
            if (state == BundleState.Success)
            {
                arrowTex = arrowTexBundleObj.texture;
                Build();
            }
            if (state == BundleState.Error)
            {
                Color tempColor = Color.red;
                tempColor.a = 0.15f + prog * 0.75f;
            }
        }
        protected override void NotifyParentChanged()
        {
            // Expects a FloorPlan parent: the line joins its arrowLineList and moves under
            // arrowLineRoot at zero local offset. Any other parent makes the cast null, and the
            // next line throws.
            FloorPlan floorplan = ParentObject as FloorPlan;
            floorplan.arrowLineList.Add(this);
            base.transform.parent = floorplan.arrowLineRoot.transform;
            base.transform.localPosition = Vector3.zero;
        }
        public override IMemento CreateMemento()
        {
            // Captures the current state in an ArrowLineMemento for later RestoreMemento.
            return new ArrowLineMemento(this as ArrowLine);
        }

        public override void RestoreMemento(IMemento mem)
        {
            // The memento must be an ArrowLineMemento; otherwise the cast yields null and Restore
            // throws.
            ArrowLineMemento alMem = mem as ArrowLineMemento;
            alMem.Restore(this as ArrowLine);
        }
        /// <summary>
        /// 根据bundleID查找对象
        /// 如果没有该对象，则创建贴图对象
        /// </summary>
        /// <param name="bundleID"></param>
        /// <returns></returns>
        protected BundleObj GetArrowBundleObj(string bundleID)
        {
            // An ID containing a slash or backslash is treated as a custom texture path and loaded
            // through DownloadCustomTexture, not as a library bundle.
            if (bundleID.IndexOf("\\") != -1 || bundleID.IndexOf("/") != -1)
            {
                BundleObj bundleObj;
                int result = BundleLibrary.Instance.DownloadCustomTexture(bundleID, out bundleObj);
                // A result of 0 returns the object at once and 1 returns null. A result of 2 also
                // subscribes the callback to TextureChangeList. Any result other than 0 or 1 goes
                // on to the readiness check.
                if (result == 0)
                {
                    return bundleObj;
                }
                else if (result == 1)
                {
                    return null;
                }
                else if (result == 2)
                {
                    bundleObj.TextureChangeList.Add(ArrowTextureBundleCallback);
                }
                if (!bundleObj.ready)
                {
                    if (!bundleObj.request)
                    {
                        BundleLibrary.Instance.AddBundleRequest(bundleID);
                    }
                    bundleObj.AddCallback(ArrowTextureBundleCallback);
                    // The flag tells Clear to unsubscribe the callbacks later.
                    regBundleCallback = true;
                }
                return bundleObj;
            }
            // Any other ID is a library texture bundle: it is found or created, requested if no
            // request is pending, and subscribed until ready.
            BundleObj b = BundleLibrary.Instance.FindOrCreateBundleObj(bundleID, BundleType.Texture);
            BundleObj texObj = b;
            if (!texObj.ready)
            {
                if (!texObj.request)
                {
                    BundleLibrary.Instance.AddBundleRequest(texObj.id);
                }
                texObj.AddCallback(ArrowTextureBundleCallback);
                regBundleCallback = true;
            }
            return texObj;
        }
        /// <summary>
        /// 构建箭头
        /// </summary>
        protected void BuildArrow()//build line / arrow
        {

            // The arrow child is created only on the first build and doubles as the pen anchor.
            // Later builds reuse it and replace only its mesh.
            if (arrow == null)
            {
                arrow = new GameObject("Arrow");
                arrow.transform.parent = this.transform;
                penAnchor = arrow;
            }

            int count = verticesList.Count;

            // With fewer than two vertices there is no final segment to orient by, so an error is
            // logged and the arrow gets no mesh.
            if (count < 2)
            {
                Debug.LogError("verticeList count not right!");
                return;
            }

            //build arrow
            Vector3 second = verticesList[count - 2];
            Vector3 last = verticesList[count - 1];

            Vector3 lastFace = last - second;
            lastFace.Normalize();
            float wid;
            // Example with line width 0.5 and both sizes unset: wid = 1.5 and heig = 1.0, so
            // halfWidth = 0.75.
            if (arrowWidth == -1)
            {
                wid = width * 3;
            }
            else
            {
                wid = arrowWidth;
            }

            float heig;
            if (ArrowHeight == -1)
            {
                heig = width * 2;
            }
            else
            {
                heig = ArrowHeight;
            }
            float halfWidth = wid / 2;

            Vector3 center = Vector3.zero;
            Vector3 top = center + lastFace * heig;
            // The normal is found by projecting the final direction onto the ground plane,
            // crossing it with up to get a sideways vector, and crossing that with the direction.
            // For a flat segment along +Z, the sideways vector is (-1,0,0) and the normal is
            // (0,1,0). For a purely vertical segment the projection is zero, and so are the
            // normals.
            Vector3 projectFace = Vector3.ProjectOnPlane(lastFace, Vector3.up);
            projectFace.Normalize();
            Vector3 cross = Vector3.Cross(projectFace, Vector3.up);
            cross.Normalize();
            Vector3 verticalOffset = cross * halfWidth;
            Vector3 verticalOffsetCross = Vector3.Cross(verticalOffset, lastFace);
            verticalOffsetCross.Normalize();

            // The mesh itself is built in local space with its base centered on the origin and its
            // tip along +Z; LookAt then turns +Z along the line. With the example sizes, the
            // vertices are (0.75,0,0), (0,0,1) and (-0.75,0,0).
            center = Vector3.zero;
            top = center + Vector3.forward * heig;
            verticalOffset = Vector3.right * halfWidth;
            Vector3[] arrayVertics = { center + verticalOffset, top, center - verticalOffset };
            int[][] indexArray = new int[1][];
            // The same triangle is listed with both windings, so it renders from above and below
            // despite back-face culling.
            int[] mesh_indics = { 0, 1, 2, 0, 2, 1 };
            Vector3[] normals = { verticalOffsetCross, verticalOffsetCross, verticalOffsetCross };
            // The two base corners map to the bottom edge of the texture, and the tip maps to its
            // center.
            Vector2[] uvs = { new Vector2(1, 0), new Vector2(0.5F, 0.5F), new Vector2(0, 0) };
            // A new mesh is made on every build and is shared by the filter and the collider.
            Mesh mesh = new Mesh();
            mesh.subMeshCount = 1;
            mesh.vertices = arrayVertics;
            mesh.SetIndices(mesh_indics, MeshTopology.Triangles, 0);
            mesh.normals = normals;
            mesh.uv = uvs;
            MeshFilter meshFilter = arrow.GetComponent<MeshFilter>();
            if (meshFilter == null)
            {
                meshFilter = arrow.AddComponent<MeshFilter>();
            }
            meshFilter.mesh = mesh;

            if (arrowRender == null)
            {
                arrowRender = arrow.AddComponent<MeshRenderer>();
            }

            arrowRender.material = DefaultArrowMaterial;
            //箭头的贴图若指定则使用指定的箭头贴图，若直接采用线的贴图则设置线的颜色为白色，若使用的颜色即线的颜色
            if (arrowTexBundleObj != null)
            {
                arrowRender.material.mainTexture = arrowTexBundleObj.texture;
            }
            else if (ArrowColor == Color.white)
            {
                arrowRender.material.mainTexture = meshRender.material.mainTexture;
            }

            if (ArrowColor == Color.white)
            {
                arrowRender.material.color = color;
            }
            else
            {
                arrowRender.material.color = ArrowColor;
            }

            // The arrow sits on the last vertex and faces a point 10 units beyond it along the
            // final segment, offset by the line's world position.
            arrow.transform.localPosition = last;
            arrow.transform.LookAt(last + this.transform.position + 10 * lastFace);

            if (arrowCollider == null)
            {
                arrowCollider = arrow.AddComponent<MeshCollider>();

            }
            arrowCollider.sharedMesh = mesh;
        }

        /// <summary>
        /// 隐藏/显示曲线和箭头
        /// </summary>
        /// <param name="bShow"></param>
        public override void Show(bool bShow)
        {
            try
            {
                // Any exception from the base class or from activation is printed with the line's
                // ID instead of being passed to the caller.
                base.Show(bShow);
                gameObject.SetActive(bShow);
            }
            catch (Exception ex)
            {
                print(ex);
                print("wrong!");
                print(ID);
            }
        }
        /// <summary>
        /// 获取曲线和箭头的配置参数
        /// </summary>
        /// <returns></returns>
        public override CurveLineDecorateParam GetDecorateParam()
        {
            // Collects the line's and the arrowhead's current settings into one parameter object;
            // Clone uses it to copy them onto a new line.
            ArrowLineDecorateParam cParam = new ArrowLineDecorateParam();
            cParam.Width = Width;
            cParam.TexBundleID = TextureBundleID;
            cParam.TextureOffset = TextureOffset;
            cParam.TextureTiling = TextureTiling;
            cParam.Color = Color;
            cParam.EnableAnim = EnableAnim;
            cParam.ArrowHeight = ArrowHeight;
            cParam.ArrowWidth = ArrowWidth;
            cParam.ArrowTexBundleID = ArrowTexBundleID;
            cParam.ArrowColor = ArrowColor;
            return cParam;
        }
        /// <summary>
        /// 设置曲线和箭头的配置参数
        /// </summary>
        /// <param name="param"></param>
        public override void SetDecorateParam(CurveLineDecorateParam param)
        {
            // The parameter must be an ArrowLineDecorateParam; otherwise the cast yields null and
            // the next line throws. Values go through the properties, so their setters run, and
            // the arrow texture ID comes last, which may start a bundle load.
            ArrowLineDecorateParam cParam = param as ArrowLineDecorateParam;
            TextureTiling = cParam.TextureTiling;
            TextureOffset = cParam.TextureOffset;
            TextureBundleID = cParam.TexBundleID;
            Width = cParam.Width;
            Color = cParam.Color;
            EnableAnim = cParam.EnableAnim;
            ArrowColor = cParam.ArrowColor;
            ArrowHeight = cParam.ArrowHeight;
            ArrowWidth = cParam.ArrowWidth;
            ArrowTexBundleID = cParam.ArrowTexBundleID;
        }
        /// <summary>
        /// 克隆
        /// </summary>
        /// <param name="cloneId"></param>
        /// <param name="parentObj"></param>
        /// <returns></returns>
        public override BaseObject Clone(string cloneId,BaseObject parentObj)//clone self with model and all proptery
        {
            // The clone is created through ObjectManager under the given parent. Its position is
            // passed through mLoadedPos with mIsLoaded false, not set directly.
            ArrowLine arrowline = ObjectManager.Instance.CreateObject<ArrowLine>(cloneId, parentObj);
            arrowline.name = "(clone)" + TagString;
            arrowline.mLoadedPos = base.transform.localPosition;
            arrowline.mIsLoaded = false;
            // A new list is made, so editing the clone's vertices leaves this line's vertices
            // untouched.
            arrowline.verticesList = new List<Vector3>(verticesList);
            arrowline.SetDecorateParam(GetDecorateParam());
            return arrowline;
        }
        /// <summary>
        /// 设置是否可拾取
        /// </summary>
        /// <param name="bEnable"></param>
        public override void SetPickEnabled(bool bEnable)
        {
            // Only the flag is stored; nothing else changes here.
            isPickEnabled = bEnable;
        }
        public override void Clear()//clear and destroy all(even model and mesh) 
        {
            // Both bundle subscriptions are removed before the points are destroyed, so a late
            // load does not call back into this line.
            if (regBundleCallback && arrowTexBundleObj != null)
            {
                arrowTexBundleObj.RemoveCallback(ArrowTextureBundleCallback);
            }
            if (pointsList.Count > 0)
            {
                for (int i = 0; i < pointsList.Count; i++)
                {
                    pointsList[i].Clear();
                }
            }
            if (regBundleCallback && textureBundleObj != null)
            {
                textureBundleObj.RemoveCallback(TextureBundleCallback);
            }
            regBundleCallback = false;


            // Expects a FloorPlan parent, as NotifyParentChanged does. The line is detached from
            // the scene graph and taken out of the floor plan's arrow line list.
            FloorPlan floorplan = ParentObject as FloorPlan;
            for (int i = 0; i < pointsList.Count; i++)
            {
                ObjectManager.Instance.DestroyObject(pointsList[i]);
            }
            this.transform.parent = null;
            floorplan.arrowLineList.Remove(this);
        }
        /// <summary>
        /// 从Json数据结构解析曲线和箭头数据
        /// </summary>
        /// <param name="jsonData"></param>
        public override void LoadJson(JsonData jsonData)
        {
            base.LoadJson(jsonData);
            // Values missing from the JSON keep their current values, which is -1 for a fresh
            // line.
            if (jsonData.ContainsKey("aw"))
            {
                arrowWidth = float.Parse(jsonData["aw"].ToString());
            }
            if (jsonData.ContainsKey("ah"))
            {
                arrowHeight = float.Parse(jsonData["ah"].ToString());
            }

            if (jsonData.ContainsKey("ab"))
            {
                // ab is an index into the scene's table of used bundles, and it resolves to a
                // bundle ID, a version and an extension.
                int ab = int.Parse(jsonData["ab"].ToString());

                string bundleId = SceneLoader.Instance.GetBundleIdByUsedIndex(ab);
                string version = SceneLoader.Instance.GetBundleVersionByUsedIndex(ab);
                string ext = SceneLoader.Instance.GetBundleExtByUsedIndex(ab);

                // The bundle is registered with its version and extension first, so the
                // ArrowTexBundleID setter finds that object rather than creating a plain one.
                BundleObj bundleObj = BundleLibrary.Instance.FindOrCreateBundleObj(bundleId, BundleType.Texture, version, ext);
                if (bundleObj == null)
                {
                    Debug.LogWarning("can not find bundle " + bundleId + ",version " + version);
                }
                ArrowTexBundleID = bundleId;
            }
        }
        /// <summary>
        /// 将曲线和箭头数据保存到Json
        /// </summary>
        /// <param name="jsonWriter"></param>
        public override void SaveJson(JsonWriter jsonWriter)
        {
            base.SaveJson(jsonWriter);
            // Unset sizes are not written, which keeps the JSON short and makes LoadJson leave
            // them at -1.
            if (ArrowWidth != -1)
            {
                jsonWriter.WritePropertyName("aw");
                jsonWriter.Write(ArrowWidth);
            }
            if (ArrowHeight != -1)
            {
                jsonWriter.WritePropertyName("ah");
                jsonWriter.Write(ArrowHeight);
            }
            if (ArrowTexBundleID != null)
            {
                jsonWriter.WritePropertyName("ab");
                // The bundle ID is written as its index in the scene's used-bundle table, as a
                // string; LoadJson parses it back through ToString.
                jsonWriter.Write(SceneLoader.Instance.GetUsedIndexByBundleId(ArrowTexBundleID).ToString());
            }
        }
        /// <summary>
        /// 箭头线备忘录
        /// </summary>
        public class ArrowLineMemento : IMemento
        {
            private string id;
            private string uId;
            private string parentId;
            private Vector2 texTiling;
            private Vector2 texOffset;
            private float width;
            private string texBundleId;
            private Color color;
            private List<Vector3> vertices = new List<Vector3>();
            private float arrowWidth;
            private float arrowHeight;
            private string arrowTexBundleId;
            private Vector3 localPos;
            public ArrowLineMemento()
            {
            }

            /// <summary>
            /// Copies the vertices one by one into the memento's own list, so later edits to the
            /// line do not change the snapshot. The line must have a parent.
            /// </summary>
            public ArrowLineMemento(ArrowLine line)
            {
                id = line.ID;
                uId = line.UserID;
                parentId = line.ParentObject.ID;
                for (int i = 0; i < line.verticesList.Count; i++)
                {
                    vertices.Add(line.verticesList[i]);
                }

                texTiling = line.texTiling;
                texOffset = line.texOffset;
                width = line.width;
                texBundleId = line.TextureBundleID;
                color = line.Color;
                arrowWidth = line.ArrowWidth;
                arrowHeight = line.ArrowHeight;
                arrowTexBundleId = line.ArrowTexBundleID;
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
                return "ArrowLine";
            }

            public void SerializeToJson(JsonWriter jsonWriter)
            {
            }

            public void DeseriallizeFromJson(JsonData jsonData)
            {
            }

            public void Restore(ArrowLine line)
            {
                // Vertices are appended to the line's existing ones. The parent is found by its
                // stored ID, and the position goes into mLoadedPos. The arrow texture ID is set
                // last, so its setter runs after the sizes are restored.
                line.Width = width;
                line.UserID = uId;

                line.TextureOffset = texOffset;
                line.TextureTiling = texTiling;
                for (int i = 0; i < vertices.Count; i++)
                {
                    line.Vertices.Add(vertices[i]);
                }
                BaseObject parentObj = ObjectManager.Instance.FindObject<BaseObject>(parentId);
                line.ParentObject = parentObj;
                line.TextureBundleID = texBundleId;
                line.Color = color;

                line.mLoadedPos = localPos;
                line.ArrowHeight = arrowHeight;
                line.ArrowWidth = arrowWidth;
                line.ArrowTexBundleID = arrowTexBundleId;

            }
        }

    }
}
