/*
 * Builds a textured curved line in the scene from a list of vertex offsets relative to the
 * object's position. Build passes the vertices and width to the attached LongCurveLineRenderer,
 * then wraps each mesh it produces in a child "subCurveLine" GameObject with its own material
 * carrying the current texture, color, offset and tiling. The texture comes from a bundle chosen
 * through TextureBundleID; while the bundle loads, a loading texture stands in and
 * TextureBundleCallback rebuilds once it finishes. In edit mode, InitEdit and
 * RefreshVeticesByPoints keep control point objects and red connector lines in step with the
 * vertex list. Each frame, Update either scrolls the texture or drives the dynamic extension
 * animation, which reveals the sublines one after another; the two animation setters refuse to
 * turn one on while the other is active.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

using Dranonor;
namespace Dranonor 
{  
    /// <summary>
    /// Scene object for one long curve line. The vertex list is the source of truth; sublines,
    /// control points and connector lines are all derived from it by Build, BuildSublines and
    /// InitEdit.
    /// </summary>
    public class LongCurveLine : BaseObject
    {
        /// <summary>
        /// Receives the ratio currentAnimDis / deAnimLen from UpdateDynamicExtensionAnim while a
        /// subline is being revealed, and 1 when the last subline completes.
        /// </summary>
        public delegate void CurveLineDynamicExtensionAnimProgressDelegate(float prog);

        /// <summary>
        /// Set by UpdatePenAnchor to the normalized direction of the interpolation segment the pen
        /// is currently on.
        /// </summary>
        public Vector3 CurAnimPenFaceDir;

        #region var
        /// <summary>
        /// A static initializer, so the edit flag is read once when the class is first used; later
        /// changes to BaseApp.Instance.IsEditing are not seen here.
        /// </summary>
        public static bool IsEditMode = BaseApp.Instance.IsEditing;
        public static Vector2 DefaultTexTiling = new Vector2(1, 1);
        public static Vector2 DefaultTexOffset = new Vector2(0, 0);
        public static float DefaultTexWidth = 1;
        public static Color DefaultColor = Color.white;
        /// <summary>
        /// Shared by every instance; the constructor and TextureBundleID both assign this same
        /// material object to the root MeshRenderer.
        /// </summary>
        private static Material DefaultMaterial = new Material(Shader.Find("Legacy Shaders/Diffuse"));
        /// <summary>
        /// Used only as a template: BuildSublines copies it into a new Material for each subline,
        /// so sublines never share a material with each other.
        /// </summary>
        private static Material DefaultTransparentMaterial = new Material(Shader.Find("Legacy Shaders/Transparent/Diffuse"));

        //时间流动动画
        protected bool enableAnim;

        //图片资源包对象
        protected BundleObj textureBundleObj;

        //图片资源包ID
        protected string textureBundleID;

        //材质
        protected Texture2D texture;


        //是否有资源包加载完成回调
        protected bool regBundleCallback = false;

        /// <summary>
        /// Added in the constructor; it turns vertices and width into Meshs, InterpolationPath and
        /// SplitInterpolationPathList.
        /// </summary>
        public LongCurveLineRenderer clRenderer;

        protected bool enableCollider = true;

        protected bool isEditing;

        protected MeshRenderer meshRender;

        protected Color orgColor;

        protected Vector3 mLoadedPos;

        protected Color color = DefaultColor;

        protected float width = DefaultTexWidth;

        protected Vector2 texTiling = DefaultTexTiling;

        protected Vector2 texOffset = DefaultTexOffset;

        /// <summary>
        /// Edit handles; after InitEdit there is one per vertex, in the same order as verticesList.
        /// </summary>
        protected List<CurveLinePoint> pointsList = new List<CurveLinePoint>();

        /// <summary>
        /// Edit connector lines; after InitEdit there is one per pair of adjacent vertices, so the
        /// count is vertices minus one, or zero.
        /// </summary>
        protected List<Line> connectLinesList = new List<Line>();

        /// <summary>
        /// Offsets from transform.position, not world positions: AddPoint, InsertPoint and
        /// RefreshVeticesByPoints subtract the position, and readers add it back.
        /// </summary>
        protected List<Vector3> verticesList = new List<Vector3>();

        /// <summary>
        /// Starts true; when it is false, the next Build moves the object to mLoadedPos once and
        /// sets it back to true.
        /// </summary>
        protected bool mIsLoaded = true;

        //动态延伸动画属性
        protected bool enableDynamicExtensionAnim;

        protected DateTime startDEAnimTime;

        protected Material beforeDEMat;

        /// <summary>
        /// Recreated by every BuildSublines call, so any material or renderer reference taken from
        /// them belongs to the latest build only.
        /// </summary>
        protected List<GameObject> sublines = new List<GameObject>(); //线条用多段mesh拼接，每个mesh都是一段gameobject获取的

        protected List<Vector3> interpolationPath;

        protected bool isRepeatDEAnim;

        protected Material deAnimMaterial;

        /// <summary>
        /// Starting lightmap offset; during the reveal its y falls by the distance travelled,
        /// starting from 0.5.
        /// </summary>
        protected Vector2 startDEMatOffSet = new Vector2(0, 0.5f);

        /// <summary>
        /// Distance units per second of wall-clock time; DateTime.Now is used, not Time.deltaTime,
        /// so Time.timeScale has no effect.
        /// </summary>
        protected float deAnimSpeed = 5;

        protected bool deAnimRuning;

        /// <summary>
        /// -1 until a subline starts; StartSublineDynamicExtensionAnim sets it to that subline's
        /// last UV y plus 0.5.
        /// </summary>
        protected float deAnimLen = -1;

        protected bool isPauseDynamicExtensionAnim;

        protected DateTime pauseDEAnimTime;

        /// <summary>
        /// UpdatePenAnchor reads entry i as the distance at the end of interpolation segment i and
        /// picks the first entry that is still ahead of the pen.
        /// </summary>
        protected List<float> interpolationPointDis = new List<float>();

        /// <summary>
        /// Copied from curDEAnimDis on every animation update.
        /// </summary>
        protected float deAnimAlreadyMoveDis;

        public CurveLineDynamicExtensionAnimProgressDelegate DynamicExtensionAnimProgressCallBack;

        protected bool enablePenAnchor;

        protected GameObject penAnchor;

        /// <summary>
        /// Set when a start is requested while the texture bundle is still loading;
        /// TextureBundleCallback checks it on Finish.
        /// </summary>
        protected bool needToStartDEAnimAfterTextureCallback;

        protected Vector3 curAnimPenPos;

        /// <summary>
        /// Distance accumulated since StartDynamicExtensionAnim reset it to zero; it keeps growing
        /// across sublines.
        /// </summary>
        protected float curDEAnimDis;

        /// <summary>
        /// Time of the previous animation update; resuming from pause moves it forward by the
        /// paused span.
        /// </summary>
        protected DateTime lastUpdateDEAnimTime;

        protected float deTotalTime;

        protected Vector3 animPenLootAt;

        protected double animElapseTime;

        private int curDEAnimSublineIndex = -1;
        /// <summary>
        /// One entry per subline, rebuilt on each start, holding the y of the last UV of that
        /// subline's mesh.
        /// </summary>
        private List<float> splitDEAnimLengthList = new List<float>();
        private MeshRenderer curDESublineMeshRender;

        #endregion
        
        /// <summary>
        /// Runs before any vertices exist: it attaches the renderer component and gives the root
        /// MeshRenderer the shared default material with the default route texture.
        /// </summary>
        public LongCurveLine ()
        {
            clRenderer = gameObject.AddComponent<LongCurveLineRenderer>();
            // This is the shared static instance, so the mainTexture assignment below applies to
            // every LongCurveLine using DefaultMaterial.
            Material mtl = LongCurveLine.DefaultMaterial;
            #region 默认皮肤
            mtl.mainTexture = DefaultResources.RouteDefaultTex;
            #endregion
			meshRender = clRenderer.GetComponent<MeshRenderer>();
        	meshRender.material = mtl;
        	clRenderer.type = LongCurveLineRenderer.LineType.Rounded;
        }
        #region property

        public override string Cls    
        {
            get { return "LongCurveLine"; }
        }

        public override int ClsID
        {
            get { return ObjectFactory.CLSID_LONGCURVELINE; }
        }

        public override string TagString
        {
            get { return "LongCurveLine"; }
        }

        public static CurveLineDecorateParam CreateDecorateParam()
        {
            CurveLineDecorateParam param = new CurveLineDecorateParam();

            return param;
        }

        /// <summary>
        /// Turning editing on first runs InitEdit so the handles match the current vertices; in
        /// both cases the existing points and connector lines are then shown or hidden to match.
        /// </summary>
        public bool IsEditing
        {
            get { return isEditing; }
            set 
            {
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

        public List<Vector3> Vertices
        {
            set { verticesList = value; }
            get { return verticesList; }
        }

        /// <summary>
        /// Returns the offset stored in the list, not a world position; an index outside the list
        /// throws from the List indexer.
        /// </summary>
        public Vector3 GetItem_Vertices(int idx)
        {
            return Vertices[idx];
        }

        /// <summary>
        /// Comes straight from the renderer in its local coordinates; GetInterpolationPath returns
        /// the same points in world space.
        /// </summary>
        public List<Vector3> InterpolationPath
        {
            get { return clRenderer.InterpolationPath; }
        }

        public List<CurveLinePoint> Points
        {
            get { return pointsList; }
            set { pointsList = value; }
        }

        public Vector2 TextureTiling
        {
            get { return texTiling; }
            set {
            	texTiling = value;
            }
        }

        public Vector2 TextureOffset
        {
            get
            {
                return texOffset;
            }
            set 
            {
                texOffset = value;
            }
        }

        public float Width
        {
            get { return width; }
            set { width = value; }
        }

        //资源包ID
        public string TextureBundleID
        {
            get
            {
                return textureBundleID;
            }
            set
            {
                // Null and empty strings are both treated as no texture.
                string realBundleID = null;
                if (!string.IsNullOrEmpty(value))//材质不为空
                {
                    realBundleID = value;
                }

                // Puts the shared default material back on the root renderer whenever its shader
                // differs from the default one.
                if (meshRender != null)
                {
                    if (!meshRender.material.shader.name.Equals(DefaultMaterial.shader.name))
                    {
                        meshRender.material = DefaultMaterial;
                    }
                }

                // Bundle lookup and rebinding happen only when the ID actually changes; assigning
                // the same ID again does nothing further.
                if (textureBundleID != realBundleID)
                {
                    // Before switching, the previous bundle is looked up again so the script bound
                    // to this GameObject can be removed from it.
                    if (!string.IsNullOrEmpty(textureBundleID))
                    {
                        //获取上一个资源包对象，若已经加载好材质，那么取消该资源包脚本绑定
                        BundleObj bundleObj = GetBundleObj(textureBundleID);
                        if (!string.IsNullOrEmpty(bundleObj.scriptKey))
                        {
                            bundleObj.RemoveScript(gameObject);
                        }
                    }

                    // Clearing the ID drops the bundle object and texture together; existing
                    // subline materials keep their texture until the next Build.
                    if (string.IsNullOrEmpty(realBundleID))
                    {
                        textureBundleObj = null;
                        textureBundleID = null;
                        texture = null;
                        return;
                    }

                    textureBundleID = realBundleID;
                    textureBundleObj = GetBundleObj(textureBundleID);

                    // The bundle is accepted when any one of these holds: texture type, custom
                    // type, or an ext of "bundle"; otherwise the setter throws.
                    if (textureBundleObj.type != BundleType.Texture && textureBundleObj.type != BundleType.Custom && textureBundleObj.ext != "bundle")
                    {
                        throw new Exception("bundle type not right!");
                    }

                    // While the bundle is loading, the loading texture is used;
                    // TextureBundleCallback swaps in the real texture and rebuilds. The setter
                    // itself does not rebuild, so call Build to apply the texture.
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
        /// Finds the world point halfway along the control-vertex polyline, not along the smoothed
        /// path. Example: vertices (0,0,0), (4,0,0), (4,0,2) give segment lengths 4 and 2, a total
        /// of 6 and a midpoint at 3. The first segment ends at 4, which is past 3, so the result is
        /// (3,0,0) plus the position. With fewer than two vertices, or a total length of zero, no
        /// segment ends past the midpoint and Vector3.zero is returned.
        /// </summary>
        public Vector3 Center
        {
            get
            {
                List<float> disList = new List<float>();
                float totalDis = 0;
                for (int i = 1; i < verticesList.Count; i++)
                {
                    float dis = (verticesList[i] - verticesList[i - 1]).magnitude;
                    totalDis += dis;
                    disList.Add(dis);
                }
                float centerDis = totalDis / 2;
                float curDis = 0;
                for (int i = 0; i < disList.Count; i++)
                {
                    float nextDis = curDis + disList[i];
                    if (nextDis > centerDis)
                    {
                        Vector3 faceToOneSeg = verticesList[i + 1] - verticesList[i];
                        faceToOneSeg.Normalize();
                        Vector3 ret = verticesList[i] + faceToOneSeg * (centerDis - curDis) + this.transform.position;
                        return ret;
                    }
                    else
                    {
                        curDis = nextDis;
                    }
                }
                return Vector3.zero;
            }
        }

        public Color Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }

        #region 动态延伸动画Feature  
        /// <summary>
        /// Ignored while EnableAnim is on, so the scrolling animation has to be switched off first.
        /// </summary>
        public virtual bool EnableDynamicExtensionAnim
        {
            get
            {
                return enableDynamicExtensionAnim;
            }
            set
            {
                if (!enableAnim)//两动画不同时进行
                    enableDynamicExtensionAnim = value;
            }
        }

        /// <summary>
        /// The converse rule: ignored while the dynamic extension animation is enabled.
        /// </summary>
        public bool EnableAnim
        {
            get
            {
                return enableAnim;
            }
            set
            {
                if (!enableDynamicExtensionAnim)
                    enableAnim = value;
            }
        }


        public float DynamicExtensionAnimSpeed
        {
            get
            {
                return deAnimSpeed;
            }
            set
            {
                deAnimSpeed = value;
            }
        }

        public bool IsRepeatDEAnim
        {
            get
            {
                return isRepeatDEAnim;
            }
            set
            {
                isRepeatDEAnim = value;
            }
        }

        /// <summary>
        /// Pausing and resuming work by shifting timestamps, so the time spent paused is not
        /// counted as movement.
        /// </summary>
        public virtual bool IsPauseDynamicExtensionAnim
        {
            get
            {
                return isPauseDynamicExtensionAnim;
            }
            set
            {
                // When a running animation is resumed, the stored last-update time moves forward
                // by the paused span, so the next frame's delta excludes the pause.
                if (deAnimRuning && isPauseDynamicExtensionAnim && !value)
                {
                    lastUpdateDEAnimTime = lastUpdateDEAnimTime.Add(DateTime.Now - pauseDEAnimTime);
                }
                isPauseDynamicExtensionAnim = value;
                // Records when a running animation was paused, so the resume above can measure the
                // pause.
                if (deAnimRuning && isPauseDynamicExtensionAnim)
                {
                    pauseDEAnimTime = DateTime.Now;
                }
                else
                {
                    startDEAnimTime = startDEAnimTime.Add(DateTime.Now - pauseDEAnimTime);
                }
            }
        }
        #endregion

        public bool EnableCollider
        {
            set
            {
                enableCollider = value;
            }
            get
            {
                return enableCollider;
            }
        }

        public bool EnableDynamicExtensionAnimPenAnchor
        {
            set
            {
                enablePenAnchor = value;
            }
            get
            {
                return enablePenAnchor;
            }
        }

        /// <summary>
        /// Sums the segment lengths of the world-space interpolation path; the result is 0 with
        /// fewer than two points. Adding the position to every point leaves the length unchanged.
        /// </summary>
        public float length
        {
            get
            {
                float length = 0;
                List<Vector3> list = GetInterpolationPath();
                for (int i = 0; i < list.Count - 1; i++)
                {
                    Vector3 seg = list[i] - list[i + 1];
                    float segLength = seg.magnitude;
                    length += segLength;
                }
                return length;
            }
        }
        #endregion

        #region update anim properties
        /// <summary>
        /// These lowercase members forward to the capitalized API without adding any logic of their
        /// own.
        /// </summary>
        public Color getColor()
        {
            return Color;
        }

        public void setColor(Color col)
        {
            SetColor(col);
        }

        public void addPoint(Vector3 pos)
        {
            AddPoint(pos);
        }

        public void build()
        {
            Build();
        }

        public void startDynamicExtensionAnim()
        {
            StartDynamicExtensionAnim();
        }

        public void setEnableDynamicExtensionAnim(bool enable)
        {
            EnableDynamicExtensionAnim = enable;
        }

        public void endDynamicExtensionAnim()
        {
            EndDynamicExtensionAnim();
        }

        /// <summary>
        /// Destroys the object through ObjectManager and also removes it from ScriptManager with
        /// RemoveObjectBornInScript.
        /// </summary>
        public void destroy()
        {
            ObjectManager.Instance.DestroyObject(this);
            ScriptManager.GetInstance().RemoveObjectBornInScript(this);
        }

        #endregion

        #region internal methods
        private void Start()
        {
            InitScriptInfo();
        }

        /// <summary>
        /// Texture scrolling runs before the dynamic extension step; the EnableAnim and
        /// EnableDynamicExtensionAnim setters keep at most one of them switched on.
        /// </summary>
        private void Update()
        {
            UpdateMatAnim();
            UpdateDynamicExtensionAnim();//动态延伸动画
        }

        /// <summary>
        /// Scrolls along V by setting the y offset of the root renderer's first material to
        /// -Time.time, which is one texture repeat per second; x stays at texOffset.x. This acts on
        /// the root renderer, not on the subline materials.
        /// </summary>
        protected void UpdateMatAnim()
        {
            if (enableAnim)
            {
                MeshRenderer m = meshRender;

                Material[] materials = m.materials; //目的是为了缓存多材质

                m.materials[0].SetTextureOffset("_MainTex", new Vector2(texOffset.x, -Time.time));
            }
        }

        /// <summary>
        /// Does nothing while paused or while the animation is disabled. If the texture bundle is
        /// still loading, it only sets the deferred flag, and TextureBundleCallback restarts it
        /// later. Sublines must already exist, because their first material and mesh UVs drive the
        /// setup.
        /// </summary>
        public virtual void StartDynamicExtensionAnim()
        {
            if (IsPauseDynamicExtensionAnim)
                return;
            if (enableDynamicExtensionAnim)
            {
                if (textureBundleObj != null && !textureBundleObj.ready)
                {
                    needToStartDEAnimAfterTextureCallback = true;
                    return;
                }

                curDEAnimDis = 0;
                deTotalTime = 0;
                if (enablePenAnchor)
                {
                    if (penAnchor == null)
                    {
                        // The pen anchor is created once as a child and reused on later starts.
                        penAnchor = new GameObject("penAnchor");
                        penAnchor.transform.parent = transform;
                    }
                }

                deAnimRuning = true;
                startDEAnimTime = DateTime.Now;
                lastUpdateDEAnimTime = startDEAnimTime;

                // The original material is captured only when none is held, so a repeat start does
                // not capture the animation material as if it were the original.
                // EndDynamicExtensionAnim restores it.
                if (beforeDEMat == null && sublines.Count > 0)
                {
                    GameObject go = sublines[0];
                    MeshRenderer mr = go.GetComponent<MeshRenderer>();
                    beforeDEMat = mr.material;
                }

                // Built lazily once and then shared by every subline; the lightmap texture is
                // loaded from Resources, and the main texture follows the original material.
                if (deAnimMaterial == null)
                {
                    deAnimMaterial = new Material(Shader.Find("Custom/CurveLineAnim"));
                    deAnimMaterial.SetTexture("_LightMap", Resources.Load<Texture2D>("Textures/CurveLineAnim"));
                    deAnimMaterial.mainTexture = beforeDEMat.mainTexture;
                }

                if (deAnimMaterial.mainTexture != beforeDEMat.mainTexture)
                {
                    deAnimMaterial.mainTexture = beforeDEMat.mainTexture;
                }

                // Copies the color, main offset and tiling so the revealed line looks like the
                // static one, and puts the lightmap back at its starting offset.
                deAnimMaterial.color = beforeDEMat.color;
                deAnimMaterial.SetTextureOffset("_LightMap", startDEMatOffSet);
                deAnimMaterial.mainTextureOffset = TextureOffset;
                deAnimMaterial.mainTextureScale = TextureTiling;

                splitDEAnimLengthList.Clear();
                //设置子线条的显示以及着色器
                for (int i = 0; i < sublines.Count; i++)
                {
                    GameObject go = sublines[i];
                    MeshRenderer mr = go.GetComponent<MeshRenderer>();
                    mr.material = deAnimMaterial;

                    MeshFilter mf = go.GetComponent<MeshFilter>();
                    Mesh mesh = mf.mesh;
                    int count = mesh.uv.Length;
                    // The UV y of a mesh's last vertex is taken as that subline's length along the
                    // lightmap scroll.
                    splitDEAnimLengthList.Add(mesh.uv[count - 1].y);
                }

                StartSublineDynamicExtensionAnim(0);
            }
        }

        /// <summary>
        /// Makes subline index the current one. deAnimLen is its last UV y plus 0.5, which matches
        /// the starting lightmap y of 0.5. Example: a last UV y of 10 gives a deAnimLen of 10.5.
        /// </summary>
        private void StartSublineDynamicExtensionAnim(int index)
        {
            List<Vector3> curPath = clRenderer.SplitInterpolationPathList[index];
            curDEAnimSublineIndex = index;
            curDESublineMeshRender = sublines[index].GetComponent<MeshRenderer>();
            deAnimLen = splitDEAnimLengthList[index] + 0.5f;
        }

        /// <summary>
        /// Also clears the repeat flag, then puts the captured original material back on every
        /// subline. Nulling it lets the next start capture the original again.
        /// </summary>
        public virtual void EndDynamicExtensionAnim()
        {
            isRepeatDEAnim = false;
            deAnimRuning = false;
            curDESublineMeshRender = null;

            if (beforeDEMat != null)
            {
                for (int i = 0; i < sublines.Count; i++)
                {
                    GameObject go = sublines[i];
                    MeshRenderer mr = go.GetComponent<MeshRenderer>();
                    mr.material = beforeDEMat;
                }
                beforeDEMat = null;
            }
        }

        /// <summary>
        /// Places the pen at the current reveal distance. Example: distances [2, 5] and a moved
        /// distance of 3 select segment 1, with a start distance of 2, so the pen sits at path[1] +
        /// 1 × dir, facing path[2]. When the moved distance is beyond every entry, it returns
        /// without moving the pen.
        /// </summary>
        protected virtual void UpdatePenAnchor()
        {
            if (enableDynamicExtensionAnim && deAnimRuning)
            {

                if (isPauseDynamicExtensionAnim)
                    return;

                int intervalIndex = -1;
                for (int i = 0; i < interpolationPointDis.Count; i++)
				{
					if(deAnimAlreadyMoveDis< interpolationPointDis[i])
					{
						intervalIndex = i;
						break;
					}
				}
				if(intervalIndex == -1)
					return;
				
				Vector3 dir = interpolationPath[intervalIndex + 1] - interpolationPath[intervalIndex];
				dir.Normalize();
				CurAnimPenFaceDir = dir;

				float oriDis;
				if(intervalIndex == 0)
				{
					oriDis = 0;
				}
				else
				{
					oriDis = interpolationPointDis[intervalIndex - 1];
				}
				
				// The pen's position is the start of the segment plus the distance already covered
				// inside that segment, along the segment's direction.
				curAnimPenPos = interpolationPath[intervalIndex] + (deAnimAlreadyMoveDis - oriDis)*dir;
				animPenLootAt = interpolationPath[intervalIndex + 1];
                if (penAnchor != null)
                {
                    penAnchor.transform.position = curAnimPenPos;
                    penAnchor.transform.LookAt(animPenLootAt);
                }
				
			}
        }

        /// <summary>
        /// Advances by wall-clock time elapsed times speed. Example: 0.02 s at speed 5 adds 0.1
        /// units. With a deAnimLen of 10.5 and 4 units covered, the lightmap y is 0.5 − 4 = −3.5
        /// and the progress reported is 4 / 10.5 ≈ 0.38.
        /// </summary>
        protected virtual void UpdateDynamicExtensionAnim()
        {
            if (enableDynamicExtensionAnim && deAnimRuning)
            {
                if (isPauseDynamicExtensionAnim)
                    return;

                TimeSpan anim = DateTime.Now - lastUpdateDEAnimTime;
                lastUpdateDEAnimTime = DateTime.Now;
                curDEAnimDis += (float)anim.TotalSeconds * deAnimSpeed;
                float currentAnimDis = curDEAnimDis;

                animElapseTime = anim.TotalSeconds;
                deAnimAlreadyMoveDis = currentAnimDis;

                // Past the end of the current subline, the lightmap is set to −deAnimLen so that
                // subline shows as fully revealed before moving on.
                if (currentAnimDis > deAnimLen)
                {
                    curDESublineMeshRender.materials[0].SetTextureOffset("_LightMap", new Vector2(startDEMatOffSet.x, -deAnimLen));

                    // On the last subline, repeating happens only when a callback is set. Without
                    // one the animation ends even when isRepeatDEAnim is true. With a callback,
                    // the restart or end runs before the callback receives 1.
                    if (curDEAnimSublineIndex == clRenderer.SplitInterpolationPathList.Count - 1)
                    {
                        if (DynamicExtensionAnimProgressCallBack != null)
                        {
                            if (isRepeatDEAnim)
                            {
                                StartDynamicExtensionAnim();
                            }
                            else
                            {
                                EndDynamicExtensionAnim();
                            }
                            DynamicExtensionAnimProgressCallBack(1);
                        }
                        else
                        {
                            EndDynamicExtensionAnim();
                        }

                    }
                    else
                    {
                        // curDEAnimDis is not reset here, so the next subline's comparison uses
                        // the total distance travelled so far.
                        StartSublineDynamicExtensionAnim(curDEAnimSublineIndex + 1);
                    }
                }
                else
                {
                    if (DynamicExtensionAnimProgressCallBack != null)
                    {
                        DynamicExtensionAnimProgressCallBack(currentAnimDis / deAnimLen);
                    }
                    curDESublineMeshRender.materials[0].SetTextureOffset("_LightMap", new Vector2(startDEMatOffSet.x, startDEMatOffSet.y - currentAnimDis));
                }
            }
        }

		/// <summary>
		/// During Progress it hides the root renderer when the parent is a polygon. On Finish it
		/// takes the loaded texture, rebuilds so new subline materials pick it up, starts a
		/// deferred animation, and shows the renderer again.
		/// </summary>
		protected void TextureBundleCallback(BundleState state,float prog,string msg)
		{
			if(state == BundleState.Progress)
			{
                if (meshRender != null && ParentObject.ClsID == ObjectFactory.CLSID_POLYGON)
						meshRender.enabled = false;
			}
            if (state == BundleState.Finish)
            {
                texture = textureBundleObj.texture;
                Build();
                if (needToStartDEAnimAfterTextureCallback)
                {
                    StartDynamicExtensionAnim();
                }
                if (meshRender != null && ParentObject.ClsID == ObjectFactory.CLSID_POLYGON)
                    meshRender.enabled = true;
            }
		}
        #endregion

        #region Bundle对象获取
       /// <summary>
       /// An ID containing a slash or backslash is treated as a custom texture path.
       /// DownloadCustomTexture result 0 returns the object, 1 returns null, and 2 also subscribes
       /// TextureBundleCallback to TextureChangeList; any other code returns the object. Any other
       /// ID goes through the normal texture bundle lookup.
       /// </summary>
       protected BundleObj GetBundleObj(string bundleID)
       {
           if (bundleID.IndexOf("\\") != -1 || bundleID.IndexOf("/") != -1)
           {
               BundleObj bundleObj;
               int ret = BundleLibrary.Instance.DownloadCustomTexture(bundleID, out bundleObj);
               if (ret == 0)
               {
                   return bundleObj;
               }
               else if (ret == 1)
               {
                   return null;
               }
               else if (ret == 2)
               {
                   bundleObj.TextureChangeList.Add(TextureBundleCallback);
               }
               return bundleObj;
           }
           BundleObj obj = BundleLibrary.Instance.FindOrCreateBundleObj(bundleID, BundleType.Texture);

           BundleObj bObj = obj;

           // A bundle that is not ready is requested once, guarded by its request flag, and the
           // callback is registered. regBundleCallback records this so Clear can unregister it.
           if (!bObj.ready)//资源包未加载
           {
               if (!bObj.request)
                   BundleLibrary.Instance.AddBundleRequest(bObj.id);
               bObj.AddCallback(TextureBundleCallback);
               regBundleCallback = true;
           }

           return bObj;
       }
        #endregion

        /// <summary>
        /// Under a FloorPlan, the line registers itself in the plan's list and parents under
        /// longCurvelineRoot; otherwise it parents directly. Either way the local position is
        /// reset, so the vertex offsets become relative to that parent. Clear undoes the list
        /// registration.
        /// </summary>
        protected override void NotifyParentChanged()
        {
            if (ParentObject.ClsID == ObjectFactory.CLSID_FLOORPLAN)
            {
                
                FloorPlan plan = ParentObject as FloorPlan;
                plan.longCurvelineList.Add(this);
				transform.parent = plan.longCurvelineRoot;
				transform.localPosition = new Vector3(0,0,0);
            }
            else
            {
                transform.parent = ParentObject.transform;
				transform.localPosition = new Vector3(0,0,0);
            }
        }

        /// <summary>
        /// The modifier ID is unique per object, so an earlier flash is always destroyed first.
        /// Repeated calls replace it, and passing false only removes it. Alpha runs from 0 to 1
        /// over time.
        /// </summary>
        public void SetColorFlash(bool enable, Color color, float time)
        {
            float beginColorValueA = 0.0f;
            float endColorValueA = 1;

            string mid = "_mat_modifier_color_flash_" + ID;
            ModifierManager.Instance.DestroyModifier(mid);

            if (!enable)
            {
                return;
            }

            ColorFlashCurveLineAndPloygonModifier modifier;
            modifier = ModifierManager.Instance.CreateModifier<ColorFlashCurveLineAndPloygonModifier>(mid);
            modifier.ColorFlash(color, beginColorValueA, endColorValueA, time);
            modifier.AddObject(this);
            modifier.UpdateModify();
        }

        /// <summary>
        /// Makes the edit handles match the vertices. Example: with 3 vertices and 5 points, the
        /// first 2 points are cleared, and the 2 connector lines needed are created or trimmed.
        /// Then each point is placed at its world vertex position, and each line is rebuilt in red,
        /// raised by 0.1 on y.
        /// </summary>
        protected virtual void InitEdit()
        {
            int curPointsListSize = pointsList.Count;
            int verticesSize = verticesList.Count;

            if (curPointsListSize < verticesSize)
            {
                int offset = verticesSize - curPointsListSize;
                for (int i = 0; i < offset; i++)
                {
                    CurveLinePoint point = ObjectManager.Instance.CreateObject<CurveLinePoint>(ObjectManager.Instance.GenObjectID(), this);
                    pointsList.Add(point);
                }
            }
            else if (curPointsListSize > verticesSize)
            {
                int offset = (curPointsListSize - verticesSize);
                for (int i = 0; i < offset; i++)
                {
                    // Removal always takes from the front of the list, and the points that remain
                    // are repositioned below, so which objects survive does not matter.
                    CurveLinePoint point = pointsList[0];
                    point.Clear();
                    pointsList.Remove(point);
                }
            }


            int curLineConnectSize = connectLinesList.Count;
            // Mathf.Max keeps the target at zero for an empty vertex list instead of −1.
            int lineConnectListSize = Mathf.Max(verticesSize - 1, 0);

            if (curLineConnectSize < lineConnectListSize)
            {
                int offset = (lineConnectListSize - curLineConnectSize);
                for (int i = 0; i < offset; i++)
                {
                    Line line = ObjectManager.Instance.CreateObject<Line>(ObjectManager.Instance.GenObjectID(), this);
                    line.transform.parent = transform;
                    connectLinesList.Add(line);
                    line.transform.position = this.transform.position;
                }
            }
            else if (curLineConnectSize > lineConnectListSize)
            {
                int offset = (curLineConnectSize - lineConnectListSize);
                for (int i = 0; i < offset; i++)
                {
                    Line line = connectLinesList[0];
                    connectLinesList.Remove(line);
                    ObjectManager.Instance.DestroyObject(line);
                }
            }

            for (int i = 0; i < verticesSize; i++)
            {
                //初始化控制点
                pointsList[i].SetPosition(verticesList[i] + transform.position);
                pointsList[i].Show(IsEditing);
                //初始化连结线
                if (i != verticesSize - 1)
                {
                    connectLinesList[i].Path = new Vector3[] { verticesList[i] + new Vector3(0, 0.1f, 0) + transform.position, verticesList[i + 1] + new Vector3(0, 0.1f, 0) + transform.position };
                    connectLinesList[i].SetColor(Color.red);
                    connectLinesList[i].Build();
                    connectLinesList[i].gameObject.SetActive(isEditing);
                }

            }
        }

        /// <summary>
        /// The reverse of InitEdit: handle positions are converted back into offsets. An empty
        /// point list leaves the vertices untouched. Only the connector lines are refreshed, and
        /// only while editing; the curve itself changes only after Build.
        /// </summary>
        public void RefreshVeticesByPoints()
        {
            if (pointsList.Count > 0)
            {
                verticesList.Clear();
                for (int i = 0; i < pointsList.Count; i++)
                {
                    verticesList.Add(pointsList[i].GetPosition() - this.transform.position);
                }
            }

            if (connectLinesList.Count > 0 && this.isEditing)
            {
                for (int i = 0; i < verticesList.Count; i++)
                {
                    if (i != verticesList.Count - 1)
                    {
                        connectLinesList[i].Path = new Vector3[] { verticesList[i] + new Vector3(0, 0.1f, 0) + transform.position, verticesList[i + 1] + new Vector3(0, 0.1f, 0) + transform.position };
                        connectLinesList[i].SetColor(Color.red);
                        connectLinesList[i].Build();
                    }
                }
            }
        }

        /// <summary>
        /// Uses Unity's Vector3 equality, which tolerates only tiny differences, so the position
        /// must match a handle almost exactly; returns null when none matches.
        /// </summary>
        public CurveLinePoint GetPointByPos(Vector3 pos)
        {
            for (int i = 0; i < pointsList.Count; i++)
            {
                CurveLinePoint point = pointsList[i];
                if (point.GetPosition() == pos)
                {
                    return point;
                }
            }
            return null;
        }

        /// <summary>
        /// Stores only the offset. No handle is created and nothing is rebuilt until Build runs.
        /// </summary>
        public virtual void AddPoint(Vector3 pos)
        {
                verticesList.Add(pos - this.transform.position);
        }

        /// <summary>
        /// Inserts the handle and the vertex at the same index, so the two lists stay aligned.
        /// </summary>
        public virtual void InsertPoint(Vector3 pos, int idx)
        {
                CurveLinePoint point = ObjectManager.Instance.CreateObject<CurveLinePoint>(ObjectManager.Instance.GenObjectID(), this);
                point.SetPosition(pos);
                pointsList.Insert(idx, point);
                verticesList.Insert(idx, pos - this.transform.position);
        }


        /// <summary>
        /// Checks the straight control segments, not the smoothed curve. A segment is hit when the
        /// perpendicular distance minus half the width is under 0.1 and the foot of the
        /// perpendicular lies within the segment's bounds. Example: a width of 1 and a distance of
        /// 0.55 give 0.05 &lt; 0.1, a hit. Returns the index of the first hit segment's start
        /// vertex, or -1.
        /// </summary>
        public int GetSegmentIndexByPos(Vector3 pos)
        {
            for (int i = 1; i < verticesList.Count; i++)
            {
                Vector3 startPos = verticesList[i - 1] + this.transform.position;
                Vector3 endPos = verticesList[i] + this.transform.position;
                Vector3 segDir = endPos - startPos;
                Vector3 curPosVector = pos - startPos;

                segDir.Normalize();

                Vector3 verticalPos = Vector3.Project(curPosVector, segDir) + startPos;

                if (Vector3.Distance(verticalPos, pos) - Width / 2 < 0.1f)
                {
                    bool inRange = checkInRange(verticalPos, startPos, endPos);
                    if (inRange)
                    {
                        return i - 1;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// An inclusive axis-aligned box test; with delta 0, points exactly on the bounds count as
        /// inside.
        /// </summary>
        protected bool checkInRange(Vector3 pos, Vector3 startPos, Vector3 endPos)
        {
            float minX = Mathf.Min(startPos.x, endPos.x);
            float maxX = Mathf.Max(startPos.x, endPos.x);

            float minY = Mathf.Min(startPos.y, endPos.y);
            float maxY = Mathf.Max(startPos.y, endPos.y);

            float minZ = Mathf.Min(startPos.z, endPos.z);
            float maxZ = Mathf.Max(startPos.z, endPos.z);

            float delta = 0;

            if (pos.x - minX >= delta && maxX - pos.x >= delta &&
                pos.y - minY >= delta && maxY - pos.y >= delta &&
                pos.z - minZ >= delta && maxZ - pos.z >= delta)
            {
                return true;
            }

            return false;
        }

        public void RemovePoint(CurveLinePoint point)
        {
            // IndexOf returns -1 for a point that is not in the list, which the overload below
            // treats as nothing to do.
            RemovePoint(pointsList.IndexOf(point));
        }

        public void RemovePoint(int idx)
        {
            // The index is checked against pointsList, not verticesList.
            if (idx < 0 || idx > pointsList.Count - 1)
            {
                return;
            }
            verticesList.RemoveAt(idx);
            // The vertex is always removed, but the handle object is destroyed only under the
            // static edit-mode flag.
            if (IsEditMode)
            {
                CurveLinePoint point = pointsList[idx];
                ObjectManager.Instance.DestroyObject(point);
                pointsList.Remove(point);
            }
        }

        /// <summary>
        /// An exception from SetActive is printed together with the object's ID instead of being
        /// thrown.
        /// </summary>
        public override void Show(bool bShow)
        {
            base.Show(bShow);
            try
            {
                gameObject.SetActive(bShow);
            }
            catch (Exception e)
            {
                print(e);
                print("wrong!");
                print(ID);
            }
        }

        #region decorate use
        /// <summary>
        /// Captures the appearance settings only; vertices and animation state are not included.
        /// </summary>
        public virtual CurveLineDecorateParam GetDecorateParam()
        {
            CurveLineDecorateParam param = new CurveLineDecorateParam();
            param.Width = Width;
            param.TexBundleID = TextureBundleID;
            param.TextureOffset = TextureOffset;
            param.TextureTiling = TextureTiling;
            param.Color = Color;
            param.EnableAnim = EnableAnim;

            return param;
        }

        /// <summary>
        /// Applies the settings without rebuilding, so call Build afterwards. EnableAnim is ignored
        /// while the dynamic extension animation is enabled.
        /// </summary>
        public virtual void SetDecorateParam(CurveLineDecorateParam param)
        {
            TextureTiling = param.TextureTiling;
            TextureOffset = param.TextureOffset;
            TextureBundleID = param.TexBundleID;
            Width = param.Width;
            Color = param.Color;
            EnableAnim = param.EnableAnim;
        }
        #endregion

        /// <summary>
        /// Returns a new list each call, with the position added to every point; rotation and scale
        /// of the transform are not applied.
        /// </summary>
        public List<Vector3> GetInterpolationPath()
        {
            List<Vector3> ret = new List<Vector3>();
            List<Vector3> interVec = clRenderer.InterpolationPath;

            for (int i = 0; i < interVec.Count; i++)
            {
                ret.Add(interVec[i] + this.transform.position);
            }

            return ret;
        }

        public override void SetPickEnabled(bool bEnable)
        {
            isPickEnabled = bEnable;
            if (isPickEnabled)
            {
                this.gameObject.layer = 0; //Default Layer
            }
            else
            {
                // Layer 2 is Unity's built-in Ignore Raycast layer, so raycasts pass through the
                // line while picking is off.
                this.gameObject.layer = 2;
            }
        }

        public CurveLineDynamicExtensionAnimProgressDelegate dynamicExtensionAnimProgressCallBack
        {
            get { return DynamicExtensionAnimProgressCallBack; }
            set { DynamicExtensionAnimProgressCallBack = value; }
        }

        public float dynamicExtensionAnimSpeed
        {
            get { return DynamicExtensionAnimSpeed; }
            set { DynamicExtensionAnimSpeed = value; }
        }

        /// <summary>
        /// Order matters: the loaded position is applied before edit handles are placed from
        /// transform.position, and sublines are rebuilt last.
        /// </summary>
        public override void Build()
        {
            if (!mIsLoaded)
            {
                transform.localPosition = mLoadedPos;
                mIsLoaded = true;
            }

            if (IsEditMode)
            {
                InitEdit();
            }
            BuildSublines();
        }
        
        /// <summary>
        /// Old sublines are detached before Destroy, because Destroy is deferred to the end of the
        /// frame and they should not stay under this transform meanwhile. The renderer gets the
        /// same list object as verticesList, not a copy.
        /// </summary>
        private void BuildSublines()
        {
            for (int i = 0; i < sublines.Count; i++)
            {
                GameObject go = sublines[i];
                go.transform.parent = null;
                Destroy(go);
            }
            sublines.Clear();
            clRenderer.width = width;
            clRenderer.vertices = verticesList;
            clRenderer.Invalidate();
            List<Mesh> meshList = clRenderer.Meshs;
            for (int i = 0; i < meshList.Count; i++)
            {
                GameObject lineGO = new GameObject("subCurveLine");
                MeshFilter meshFt = lineGO.AddComponent<MeshFilter>();
                meshFt.mesh = meshList[i];
                MeshRenderer meshRd = lineGO.AddComponent<MeshRenderer>();
                // Each subline gets its own material instance, and offset and tiling are set only
                // when the shader exposes _MainTex.
                Material material = new Material(DefaultTransparentMaterial);
                if (texture != null)
                {
                    material.mainTexture = texture;
                }
                material.color = color;

                if (material.HasProperty("_MainTex"))
                {
                    material.mainTextureOffset = texOffset;
                    material.mainTextureScale = texTiling;
                }
                meshRd.material = material;
                lineGO.transform.parent = transform;
                sublines.Add(lineGO);
            }
        }

        /// <summary>
        /// Changes the stored color and the first material of each existing subline; the materials
        /// array is assigned back after the edit.
        /// </summary>
        public void SetColor(Color col)
        {
            color = col;
            
            for (int i = 0; i < sublines.Count; i++)
            {
                GameObject lineGO = sublines[i];
                MeshRenderer meshRd = lineGO.GetComponent<MeshRenderer>();
                if (meshRd != null)
                {
                    Material[] materials = meshRd.materials;
                    Material material = materials[0];
                    material.color = color;
                    meshRd.materials = materials;
                }
            }
        }

        public Color GetColor()
        {
            return color;
        }

        /// <summary>
        /// Compares format names against a fixed list of alpha-capable formats and returns true on
        /// a name match.
        /// </summary>
        bool JudgeTransparentPic(TextureFormat format)
        {
            string[] strArr = new string[] { TextureFormat.Alpha8.ToString(), TextureFormat.ARGB32.ToString(), TextureFormat.ARGB4444.ToString(), TextureFormat.ATC_RGBA8.ToString(), TextureFormat.BGRA32.ToString(), TextureFormat.PVRTC_RGBA2.ToString(), TextureFormat.PVRTC_RGBA4.ToString(), TextureFormat.RGBA32.ToString(), TextureFormat.RGBA4444.ToString() };
            string curStr = format.ToString();
            for (int i = 0; i < strArr.Length; i++)
            {
                if (curStr == strArr[i])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Outside edit mode, selection does not enter editing. Inside it, the handles are synced
        /// and shown.
        /// </summary>
        public override void OnSelect()
        {
            base.OnSelect();
            if (IsEditMode)
            {
                isEditing = true;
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
        /// <summary>
        /// Handles are hidden on every deselect, but the editing flag is cleared only in edit mode.
        /// </summary>
        public override void OnDeselect()
        {
            base.OnDeselect();
            if (IsEditMode)
            {
                isEditing = false;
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

        /// <summary>
        /// Tears down the derived objects: sublines are destroyed, points are cleared and
        /// destroyed, the bundle callback is unregistered if one was registered, the line leaves
        /// the FloorPlan list, and finally it is detached from its parent.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            for (int i = 0; i < sublines.Count; i++)
            {
                GameObject go = sublines[i];
                Destroy(go);
            }
            sublines.Clear();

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

            if (ParentObject.ClsID == ObjectFactory.CLSID_FLOORPLAN)
            {
				FloorPlan fp = ParentObject as FloorPlan;
                fp.longCurvelineList.Remove(this);
            }

            for (int i = 0; i < pointsList.Count; i++)
            {
                ObjectManager.Instance.DestroyObject(pointsList[i]);
            }

			this.transform.parent = null;
        }

    }
}
