/*
 * Builds a wall out of repeated instances of a downloadable prefab bundle and keeps its selection,
 * picking and 2D/3D display in step with that layout. The bundle ID selects a bundle object from
 * the library. Build then recomputes the local path points, the four footprint corners and the
 * world bound. After that, _Build places one instance per entry the core wall lists, using the
 * core wall's count, scale, rotation and position. While a bundle is not ready, green transparent
 * placeholder cubes fill in, and BundleCallback rebuilds with real instances once the download
 * reports OK. A transparent select cube sized to the wall carries highlight colours and picking.
 * InitSimpleCornersAndWalls splits the wall into sub-walls and shared sub-corners from the core
 * wall's data. LoadJson clears mIsLoaded so the next Build reapplies the bundle ID.
 */
using LitJson;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using Dranonor;
using TorveLin;
using WallDecorateParam = Dranonor.WallDecorateParam;
using UnityEngine.Networking;
using UnityEngine.UI;
using Vectrosity;

namespace GallaTo
{
    public class PrefabWall : Dranonor.PrefabWall
    {
        /// <summary>
        /// Inactive copy of the prefab under this wall, handed to the core wall as its BundlePrefab
        /// by SetupPrefabObject.
        /// </summary>
        protected GameObject realObject;
        /// <summary>
        /// Most recent placeholder cube made by GetDumpObject; reset to null when the bundle
        /// arrives.
        /// </summary>
        protected GameObject dumpObject;
        protected Material dumpMaterial;
        protected GameObject mSelectCube;
        protected Renderer mSelectCubeRender;
        protected BoxCollider mSelectCubeCollider;
        /// <summary>
        /// Four footprint corners in local space at y = 0: indices 0 and 1 sit at the start point
        /// and 2 and 3 at the end point, each offset half the thickness to either side.
        /// </summary>
        protected Vector3[] mBasePoints;
        protected Dranonor.BundleObj mBundleObj;
        /// <summary>
        /// Set once BundleCallback is added to mBundleObj, so Clear knows it must remove it.
        /// </summary>
        protected bool regBundleCallback = false;
        /// <summary>
        /// One entry per prefab tile; _Build grows or shrinks it to match the core wall's
        /// PrefabNum.
        /// </summary>
        protected List<GameObject> mWallObjList;
        /// <summary>
        /// Start and end corner positions relative to this transform's position, flattened to y = 0
        /// by CalPosInfo.
        /// </summary>
        protected Vector3[] mSelfPathPoints = new Vector3[2];
        /// <summary>
        /// -1 means no bundle has been resolved through the BundleID setter yet, so OriginalHeight
        /// falls back to mBundleObj.size.y.
        /// </summary>
        private float mOrignalHeight = -1f;
        protected float mPrefabLen = 1f;
        protected string mBundleID;
        /// <summary>
        /// Select-cube size used when the bundle reports a zero size: 1 long, 3 high and 0.25 deep.
        /// </summary>
        protected static Vector3 DefaultBundleSize = new Vector3(1f, 3f, 0.25f);
        protected TorveLin.Core_PrefabWall coreWall;
        private bool mIsLoaded = true;  // 是否完全加载。为了解决外面体图标跳变问题。如果沒加载完， 就退出

        /// <summary>
        /// Lazily creates a Core_PrefabWall on first read. The setter casts with as, so assigning
        /// another kind of core wall stores null and the next read creates a fresh one.
        /// </summary>
        public override TorveLin.Core_Wall CoreWall
        {
            get
            {
                if (coreWall == null)
                {
                    coreWall = new TorveLin.Core_PrefabWall();
                }
                return coreWall;
            }

            set
            {
                coreWall = value as TorveLin.Core_PrefabWall;
            }
        }

        public override List<UnityEngine.GameObject> WallObjList
        {
            get
            {
                return mWallObjList;
            }
        }

        public override float OriginalHeight
        {
            get
            {
                if (mOrignalHeight == -1f)
                {
                    return mBundleObj.size.y;
                }
                return mOrignalHeight;
            }
        }

        public override Rect Bound
        {
            get
            {
                return mBound;
            }

            set
            {
                mBound = value;
            }
        }

        public override string BundleID
        {
            get
            {
                return mBundleID;
            }

            // Assigning the current ID keeps the existing tiles. Any other ID destroys every tile
            // first, so the next _Build recreates them from the new bundle.
            set
            {
                if (value.Equals(mBundleID))
                {
                    return;
                }

                if (mWallObjList == null)
                {
                    mWallObjList = new List<GameObject>();
                }
                for (int i = 0; i < mWallObjList.Count; i++)
                {
                    // Detached before Destroy because Unity destroys objects only at the end of
                    // the frame, and until then they would still be children of the container.
                    mWallObjList[i].transform.parent = null;
                    GameObject.Destroy(mWallObjList[i]);
                }
                mWallObjList.Clear();
                mBundleID = value;
                // If the library has no entry for the ID, the core wall keeps its previous size
                // and prefab and only its BundleID changes.
                Dranonor.BundleObj bo = Dranonor.BundleLibrary.Instance.FindBundleObj(mBundleID);
                if (bo != null)
                {
                    mOrignalHeight = bo.size.y;
                    coreWall.BundleSize = bo.size;
                    // A bundle that is still downloading leaves BundlePrefab unchanged;
                    // SetupPrefabObject assigns it when the download callback fires.
                    if (bo.ready)
                    {
                        coreWall.BundlePrefab = bo.prefab;
                    }
                }
                coreWall.BundleID = mBundleID;
            }
        }

        public override string Cls
        {
            get
            {
                return "PrefabWall";
            }
        }

        public override int ClsID
        {
            get
            {
                return BaseObject.CLSID.PREFABWALL;
            }
        }

        public override Dranonor.IMemento CreateMemento()
        {
            PrefabWallMemento mem = new PrefabWallMemento(this);
            return mem;
        }

        public override void RestoreMemento(Dranonor.IMemento mem)
        {
            PrefabWallMemento pwMem = mem as PrefabWallMemento;
            pwMem.Restore(this);
        }

        /// <summary>
        /// Moves the select cube between the Default and Ignore Raycast layers and passes the flag
        /// down to sub-walls and doors or windows.
        /// </summary>
        public override void SetPickEnabled(bool bEnable)
        {
            base.SetPickEnabled(bEnable);
            if (isPickEnabled)
            {
                ObjectUtil.SetLayerRecursively(mSelectCube, "Default");
            }
            else
            {
                ObjectUtil.SetLayerRecursively(mSelectCube, "Ignore Raycast");
            }

            for (int i = 0; i < subWallList.Count; i++)
            {
                subWallList[i].PickEnabled = bEnable;
            }

            for (int i = 0; i < doorOrWinList.Count; i++)
            {
                doorOrWinList[i].PickEnabled = bEnable;
            }

            // The select cube's collider follows the flag only when there are no sub-walls. With
            // sub-walls, _Switch3D turns it on in 2D and off in 3D.
            if (subWallList.Count == 0 && mSelectCubeCollider != null)
            {
                mSelectCubeCollider.enabled = bEnable;
            }
        }

        public override bool EnableReferenceMode
        {
            get
            {
                return mEnableReferenceMode;
            }
            // Ignored while the wall is shown. Turning reference mode on shows the select cube in
            // the reference edge colour and disables picking. Turning it off restores the selected
            // colour, hides the cube and re-enables picking.
            set
            {
                if (IsShown)
                    return;

                mEnableReferenceMode = value;
                if (mEnableReferenceMode)
                {
                    mSelectCubeRender.material.SetColor("_Color", Dranonor.Wall.ReferenceModeEdgeColor);
                }
                else
                {
                    mSelectCubeRender.material.SetColor("_Color", Dranonor.Wall.OnSelectedColor);
                }
                mSelectCubeRender.enabled = value;
                PickEnabled = !value;
            }
        }

        /// <summary>
        /// Sets the default thickness and a Height of -1. It then creates the "prefabwalls"
        /// container at the local origin, which holds every tile so Show and _Switch3D can toggle
        /// them as one object. Finally it creates the hidden, transparent select cube.
        /// </summary>
        protected override void InitAwake()
        {
            base.InitAwake();
            Thick = Dranonor.Wall.DefaultThick;
            Height = -1f;

            mPrefabWalls = new GameObject("prefabwalls").transform;
            mPrefabWalls.parent = this.transform;
            mPrefabWalls.localPosition = Vector3.zero;
            this.gameObject.name = "PrefabWall";

            if (mSelectCube == null)
            {
                mSelectCube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                mSelectCube.name = "selectCube";
                mSelectCubeRender = mSelectCube.GetComponent<Renderer>();
                var material = new Material(Shader.Find("Transparent/Diffuse"));
                material.SetColor("_Color", Dranonor.Wall.OnSelectedColor);
                mSelectCubeRender.material = material;
                mSelectCube.transform.parent = this.transform;
                mSelectCubeRender.enabled = false;
            }
        }

        /// <summary>
        /// Appends tiles. A ready bundle yields a prefab instance at the start corner, with its
        /// BoxCollider stripped so rays hit the select cube instead. Otherwise a placeholder cube
        /// is used. Each tile's layer follows the current pick state before it is parented under
        /// the container.
        /// </summary>
        protected virtual void IncreaseWallObjList(int addObjNum)
        {
            for (int i = 0; i < addObjNum; i++)
            {
                GameObject wallObj = null;
                if (mBundleObj.ready)
                {
                    wallObj = GameObject.Instantiate(mBundleObj.prefab, this.StartCorner.Position, Quaternion.identity) as GameObject;
                    var collider = wallObj.GetComponent<BoxCollider>();
                    if (collider)
                    {
                        Destroy(collider);
                    }
                }
                else
                {
                    wallObj = GetDumpObject(mBundleObj);
                }
                wallObj.name = "SubWall";

                if (isPickEnabled)
                    wallObj.layer = LayerMask.NameToLayer("Default");
                else
                    wallObj.layer = LayerMask.NameToLayer("Ignore Raycast");

                wallObj.transform.parent = mPrefabWalls;
                Util.KeepLocalYAxisIsZero(wallObj);
                mWallObjList.Add(wallObj);
            }
        }

        /// <summary>
        /// Removes tiles from the front of the list. For example, with 5 tiles and removeObjNum 2,
        /// entries 0 and 1 are destroyed and the remaining three become indices 0 to 2; _Build then
        /// repositions all of them.
        /// </summary>
        protected virtual void DecreaseWallObjList(int removeObjNum)
        {
            for (int i = 0; i < removeObjNum; i++)
            {
                GameObject removeObj = mWallObjList[i];
                GameObject.Destroy(removeObj);
            }
            mWallObjList.RemoveRange(0, removeObjNum);
        }

        /// <summary>
        /// 将Wall的3D显示变为平面显示
        /// </summary>
        /// <param name="flag"></param>
        protected virtual void _Switch3D(bool flag)
        {
            if (!isShown)
                return;
            // flag true means 3D. When sub-walls exist, they are shown and the tiles are hidden.
            // The select cube is moved to Ignore Raycast with its collider off, so clicks reach
            // the sub-walls.
            if (flag)
            {
                int subWallNum = subWallRoot.childCount;
                if (subWallNum > 0)
                {
                    // Existing inline comment records the raw value as 2.
                    mSelectCube.layer = BaseObject.BaseLyaerCode.LayerMask.IGNORERAYCAST;//2;
                    for (int i = 0; i < subWallList.Count; i++)
                    {
                        subWallList[i].Show(true);
                    }
                    mPrefabWalls.gameObject.SetActive(false);
                    mSelectCube.GetComponent<BoxCollider>().enabled = false;
                }
                else if (subWallNum == 0)
                {
                    // Without sub-walls the tiles remain the 3D view, and pick state is reapplied
                    // so their layers and collider match it.
                    mPrefabWalls.gameObject.SetActive(true);
                    if (isPickEnabled)
                    {
                        PickEnabled = true;
                    }
                }
            }
            else
            {
                // In 2D the tiles are shown and each sub-wall is hidden. Sub-wall corners are also
                // hidden, except those shared with this wall's own start or end corner, which stay
                // visible.
                mPrefabWalls.gameObject.SetActive(true);
                int subWallNum = subWallRoot.childCount;
                if (subWallNum > 0)
                {
                    mSelectCube.layer = 0;   //Default为0
                    for (int c = 0; c < subWallList.Count; c++)        //遍历墙列表
                    {
                        Dranonor.Wall subWall = subWallList[c];
                        subWall.Show(false);        //将墙没入地下

                        if (subWall.StartCorner != this.StartCorner && subWall.StartCorner != this.EndCorner)
                        {
                            subWall.StartCorner.Show(false);
                        }
                        if (subWall.EndCorner != this.StartCorner && subWall.EndCorner != this.EndCorner)
                        {
                            subWall.EndCorner.Show(false);
                        }
                    }

                    // The collider comes back on so the whole wall is picked as one object in 2D.
                    mSelectCube.GetComponent<BoxCollider>().enabled = true;
                }
            }
        }

        public override void Switch3D(bool flag)
        {
            // In reference mode the flag is routed through Show rather than the sub-wall and tile
            // toggling in _Switch3D.
            if (EnableReferenceMode)
            {
                Show(flag);
            }
            else
            {
                _Switch3D(flag);
            }
        }

        public override void SetColor(Color color)
        {
            Renderer rd = mSelectCube.GetComponent<Renderer>();
            // White acts as a reset. It hides the cube unless isSelectCubeShown is set and
            // restores the selected colour. Any other colour forces the cube visible in that
            // colour.
            if (color.Equals(Color.white))
            {
                if (!isSelectCubeShown)
                {
                    rd.enabled = false;
                }
                rd.material.color = Dranonor.Wall.OnSelectedColor;
            }
            else
            {
                rd.enabled = true;
                rd.material.color = color;
            }
        }

        /// <summary>
        /// Each call creates a new cube and material and overwrites dumpObject and dumpMaterial.
        /// The cube is scaled to the bundle size and lifted by half its height so its base sits at
        /// the wall's y; for example, size (1, 3, 0.25) puts its centre 1.5 above the wall.
        /// </summary>
        protected GameObject GetDumpObject(BundleObj bo) // 如果没下载下来，则用这个代替
        {
            dumpObject = GameObject.CreatePrimitive(PrimitiveType.Cube);

            Vector3 pos = gameObject.transform.position;
            pos.y += bo.size.y * 0.5f;
            dumpObject.transform.position = pos;
            dumpObject.transform.parent = gameObject.transform;
            dumpObject.transform.localScale = bo.size;
            dumpMaterial = new Material(Shader.Find("Transparent/Diffuse"));
            dumpMaterial.color = Color.green;
            dumpObject.GetComponent<Renderer>().material = dumpMaterial;
            return dumpObject;
        }

        /// <summary>
        /// Creates an inactive instance matching this transform for the core wall. It then
        /// reapplies pick state, because SetPickEnabled sets the select cube's layer and collider.
        /// </summary>
        protected void SetupPrefabObject()
        {
            realObject = GameObject.Instantiate(mBundleObj.prefab);
            realObject.transform.position = gameObject.transform.position;
            realObject.transform.rotation = gameObject.transform.rotation;
            realObject.transform.parent = gameObject.transform;
            realObject.SetActive(false);
            coreWall.BundlePrefab = realObject;

            // 设置Collider
            SetPickEnabled(isPickEnabled);
        }

        /// <summary>
        /// 下载bundle的回调
        /// </summary>
        /// <param name="state">状态，进度/错误提示</param>
        /// <param name="prog">当前进度，在0~1之间</param>
        /// <param name="msg">信息</param>
        protected virtual void BundleCallback(BundleState state, float prog, string msg)
        {
            // 处理事件
            if (this == null)
                return;

            // Only OK is acted on; progress and error states fall through without effect.
            if (state == BundleState.OK)
            {
                // While mIsLoaded is false after LoadJson, the rebuild is skipped. The next Build
                // sets the ID and clears that state itself.
                if (mIsLoaded)
                {
                    // Placeholders are destroyed so that Build recreates the full tile list from
                    // the real prefab.
                    for (int i = 0; i < mWallObjList.Count; i++)
                    {
                        GameObject.Destroy(mWallObjList[i]);
                    }
                    mWallObjList.Clear();
                    dumpObject = null;
                    // If the finished bundle has no prefab, the tiles stay removed and nothing is
                    // rebuilt.
                    if (mBundleObj.prefab == null)
                    {
                        return;
                    }
                    SetupPrefabObject();
                    Build();
                    BuildAboutDoorOrWinsInfo();
                    // Hides the cube that CalSelectCubeInfo shows while the bundle is not ready.
                    mSelectCube.GetComponent<Renderer>().enabled = false;
                }
            }
        }

        /// <summary>
        /// Resolves mBundleObj, falling back to the library's default wall bundle with an error
        /// log. If the bundle is not ready or has zero size, a download is requested, but only when
        /// none is pending according to request. BundleCallback is then registered for the result.
        /// </summary>
        protected void GetBundleObj(string bundleID)
        {
            //获取包数据，如果不在且Item存在则去下载
            mBundleObj = Dranonor.BundleLibrary.Instance.FindOrCreateBundleObj(bundleID, BundleType.WallPrefab);
            if (mBundleObj == null)
            {
                Debug.LogError(bundleID + " not found in BundleLibrary!");
                mBundleObj = Dranonor.BundleLibrary.Instance.GetDefaultBundleObj(BundleType.WallPrefab);
            }

            if (!mBundleObj.ready || mBundleObj.size.Equals(Vector3.zero))  //SetPrefab不是一步到位
            {   //下载
                if (!mBundleObj.request)
                {
                    Dranonor.BundleLibrary.Instance.AddBundleRequest(bundleID);
                }
                regBundleCallback = true;
                mBundleObj.AddCallback(BundleCallback);
            }
        }

        /// <summary>
        /// 计算Wall的几何信息
        /// </summary>
        protected virtual void _Build()
        {
            if (mWallObjList == null)
            {
                mWallObjList = new List<GameObject>();
            }

            GetBundleObj(mBundleID);

            // A zero size marks the bundle data as bad, which makes _Build stop below before any
            // tiles are laid out.
            if (mBundleObj.size == Vector3.zero)
            {
                IsBundleDataException = true;
            }

            // Returns before touching the tile list, so tiles from an earlier build stay where
            // they were.
            if (!mBundleObj.ready || mBundleObj.prefab == null || IsBundleDataException)
            {
                return;
            }

            // 计算墙体预制体个数，确保显示不同类型的墙时，能正确的摆满
            int prefabNum = coreWall.PrefabNum;

            if (prefabNum > mWallObjList.Count)
            {
                IncreaseWallObjList(prefabNum - mWallObjList.Count);
            }
            else if (prefabNum < mWallObjList.Count)
            {
                DecreaseWallObjList(mWallObjList.Count - prefabNum);
            }

            // The core wall's scale, rotation and position lists are indexed in parallel with the
            // tile list. Scale and rotation are local, while the position is set in world space.
            for (int i = 0; i < mWallObjList.Count; i++)
            {
                GameObject wallObj = mWallObjList[i];

                wallObj.transform.localScale = coreWall.PrefabObjScaleList[i];
                wallObj.transform.localRotation = coreWall.PrefabObjRotList[i];

                wallObj.transform.position = coreWall.PrefabObjPosList[i];
            }
        }

        /// <summary>
        /// 建造Wall，将len、length、thick等写入CoreWall即可按照以下代码创建出Wall
        /// </summary>
        public override void Build()
        {
            // The first Build after LoadJson pushes the core wall's bundle ID through the BundleID
            // setter and ends the loading state, so later bundle callbacks rebuild again.
            if (!mIsLoaded)
            {
                BundleID = coreWall.BundleID;
                mIsLoaded = true;
            }
            base.Build();
            // Suspend is applied as the local height of the wall root.
            Vector3 pos = transform.localPosition;
            pos.y = Suspend;
            transform.localPosition = pos;
            // Order matters: the path points feed CalBasePoints, whose corners in turn feed
            // CalBound.
            CalPosInfo();
            if (Dranonor.Wall.EnableAllLengthText)
            {
                if (mLengthText == null)
                {
                    InitLenText();
                }
                UpdateLenTextContent();
            }
            CalBasePoints();
            CalBound();
            // A zero-length wall stops after its bound is computed, with no tiles, select cube
            // layout or visibility refresh.
            if (Length == 0)
            {
                return;
            }
            _Build();
            CalSelectCubeInfo();
            if (!mLoadFinish)
            {
                mLoadFinish = true;
            }
            // Reapplies the saved show status now that tiles and the select cube exist.
            ShowWithSaveStatus(IsShowStatus);
        }

        public override void CalSelectCubeInfo()
        {
            Vector3 size;
            float height;
            // With a zero bundle size the cube falls back to DefaultBundleSize and a height of 3.
            // Otherwise it uses the bundle size and this wall's Height.
            if (mBundleObj.size.Equals(Vector3.zero))
            {
                size = DefaultBundleSize;
                height = 3f;
            }
            else
            {
                size = mBundleObj.size;
                height = this.Height;
            }

            float ly;
            // Thin bundles, under 0.5 deep, get a cube 10% taller and a fixed 0.5 deep; for
            // example, height 3 gives scale (Length, 3.3, 0.5). Deeper bundles keep the height and
            // use 1.2 times their depth.
            if (size.z < 0.5f)
            {
                ly = size.y * 1.1f;
                mSelectCube.transform.localScale = new Vector3(this.Length, height * 1.1f, 0.5f);
            }
            else
            {
                ly = size.y;
                mSelectCube.transform.localScale = new Vector3(this.Length, height, size.z * 1.2f);
            }

            // The horizontal normal to the wall direction. LookRotation aims the cube's z along
            // it, which leaves the cube's x axis, scaled to Length, running along the wall. A
            // vertical or zero direction gives a zero normal, and the identity rotation is kept.
            Vector3 binormal = Vector3.Cross(GetDirection(), Vector3.up);
            binormal.Normalize();
            Quaternion localRot = Quaternion.identity;
            if (!binormal.Equals(Vector3.zero))
            {
                localRot = Quaternion.LookRotation(binormal, Vector3.up);
            }
            mSelectCube.transform.localRotation = localRot;

            //挂载到根节点上，得到世界坐标
            Vector3 selfPos = GetCenter();
            // The cube is centred at half its height above the parent object's y.
            selfPos.y = height / 2 + ParentObject.transform.position.y;
            mSelectCube.transform.position = selfPos;

            // Keeps the cube visible while the bundle is unusable, so the wall's extent is still
            // seen.
            if (!mBundleObj.ready || mBundleObj.size == Vector3.zero)
            {
                mSelectCube.GetComponent<Renderer>().enabled = true;
            }
            // Cached for SetPickEnabled, which skips the collider while this is still null.
            mSelectCubeCollider = mSelectCube.GetComponent<BoxCollider>();
        }


        /// <summary>
        /// Needs CalPosInfo first for mSelfPathPoints and the direction in mDir. For example, with
        /// direction (1,0,0) and thickness 0.2, up × dir is (0,0,-1). Point 0 is then start +
        /// (0,0,-0.1), point 1 is start + (0,0,0.1), point 2 is end + (0,0,0.1) and point 3 is end
        /// + (0,0,-0.1), giving a loop around the footprint.
        /// </summary>
        protected void CalBasePoints()
        {
            if (mBasePoints == null)
            {
                mBasePoints = new Vector3[4];
            }
            float x = Thick / 2f;

            Vector3 wbi = Vector3.Cross(Vector3.up, mDir);
            wbi.Normalize();
            Vector3 wbo = -wbi;

            Vector3 offset = x * wbi;
            mBasePoints[0].x = mSelfPathPoints[0].x + offset.x;
            mBasePoints[0].y = 0;
            mBasePoints[0].z = mSelfPathPoints[0].z + offset.z;
            offset = x * wbo;
            mBasePoints[1].x = mSelfPathPoints[0].x + offset.x;
            mBasePoints[1].y = 0;
            mBasePoints[1].z = mSelfPathPoints[0].z + offset.z;

            wbi = Vector3.Cross(Vector3.up, -mDir);
            wbi.Normalize();
            wbo = -wbi;
            offset = x * wbi;
            mBasePoints[2].x = mSelfPathPoints[1].x + offset.x;
            mBasePoints[2].y = 0;
            mBasePoints[2].z = mSelfPathPoints[1].z + offset.z;
            offset = x * wbo;
            mBasePoints[3].x = mSelfPathPoints[1].x + offset.x;
            mBasePoints[3].y = 0;
            mBasePoints[3].z = mSelfPathPoints[1].z + offset.z;
        }

        protected void CalPosInfo()
        {
            // Only the root's position is subtracted, not its rotation, so these offsets stay in
            // world-aligned axes.
            mSelfPathPoints[0] = StartCorner.Position - transform.position;
            mSelfPathPoints[1] = EndCorner.Position - transform.position;
            mSelfPathPoints[0].y = 0;
            mSelfPathPoints[1].y = 0;
        }

        /// <summary>
        /// Axis-aligned box of the four base points, shifted into world space. The Rect's x and y
        /// hold world x and z. For example, start (0,0,0), end (2,0,0), thickness 0.2 and root
        /// (5,0,5) give Rect(5, 4.9, 2, 0.2).
        /// </summary>
        protected void CalBound()
        {
            Vector3 min = mBasePoints[0];
            Vector3 max = mBasePoints[0];
            for (int i = 0; i < mBasePoints.Length; i++)
            {
                Vector3 curPoint = mBasePoints[i];
                if (curPoint.x < min.x)
                {
                    min.x = curPoint.x;
                }
                else if (curPoint.x > max.x)
                {
                    max.x = curPoint.x;
                }
                if (curPoint.z < min.z)
                {
                    min.z = curPoint.z;
                }
                else if (curPoint.z > max.z)
                {
                    max.z = curPoint.z;
                }
            }
            float width = max.x - min.x;
            float height = max.z - min.z;
            mBound = new Rect(min.x + transform.position.x, min.z + transform.position.z, width, height);
        }

        public override void Show(bool bShow)
        {
            // A wall with EnableActive off is always hidden, and reference mode skips every step
            // below.
            bShow = EnableActive ? bShow : false;
            if (EnableReferenceMode)
                return;
            base.Show(bShow);
            mPrefabWalls.gameObject.SetActive(bShow);
            int subWallNum = subWallRoot.childCount;
            for (int i = 0; i < subWallList.Count; i++)
            {
                Dranonor.Wall subWall = subWallList[i];
                subWall.Show(bShow);
            }
            for (int i = 0; i < subCornerList.Count; i++)
            {
                subCornerList[i].Show(bShow);
            }
            // Doors and windows also take their 2D or 3D state from the camera: orthographic means
            // 2D. Their collision follows visibility.
            for (int i = 0; i < doorOrWinList.Count; i++)
            {
                doorOrWinList[i].Show(bShow);
                doorOrWinList[i].Switch3D(!Global.mainCamera.orthographic);
                doorOrWinList[i].EnableCollide = bShow;
            }
            // Finishes by applying the camera's 2D or 3D state to the tiles and sub-walls.
            _Switch3D(!Global.mainCamera.orthographic);
        }

        public override void ShowSelectCube(bool bShow)
        {
            base.ShowSelectCube(bShow);
            mSelectCubeRender.enabled = bShow;
        }

        /// <summary>
        /// Like SetColor, white maps to the selected colour, but the cube's visibility is left
        /// unchanged.
        /// </summary>
        public override void SetSelectCubeColor(Color color)
        {
            Renderer rd = mSelectCube.GetComponent<Renderer>();
            if (color.Equals(Color.white))
            {
                rd.material.color = Dranonor.Wall.OnSelectedColor;
            }
            else
            {
                rd.material.color = color;
            }
        }

        public override void Clear()
        {
            base.Clear();
            // Unregisters the callback so a later download result does not rebuild a cleared wall.
            if (regBundleCallback)
            {
                mBundleObj.RemoveCallback(BundleCallback);
            }
        }

        private List<Dranonor.WallCorner> GetAllWallCorners()
        {
            return subCornerList;
        }

        /// <summary>
        /// Returns the nearest sub-corner within 0.01 of pos, or null if none is that close. For
        /// example, corners at distances 0.005 and 0.002 resolve to the second.
        /// </summary>
        private WallCorner GetWallCornerByPos(Vector3 pos)
        {
            WallCorner ret = null;
            float minDist = -1;

            List<Dranonor.WallCorner> allCorners = GetAllWallCorners();
            for (int i = 0; i < allCorners.Count; i++)
            {
                float d = Vector3.Distance(pos, allCorners[i].Position);
                if (d < 0.01)
                {
                    if (ret == null)
                    {
                        ret = allCorners[i] as WallCorner;
                        minDist = d;
                    }
                    else
                    {
                        if (d < minDist)
                        {
                            minDist = d;
                            ret = allCorners[i] as WallCorner;
                        }
                    }
                }
            }

            return ret;
        }

        public override void RefreshDoorOrWinPos()
        {
            for (int i = 0; i < doorOrWinList.Count; i++)
            {
                Dranonor.DoorOrWindow subDoorWin = doorOrWinList[i];
                subDoorWin.Refresh();
            }
        }

        // 只创建subwall和subcorner，不允许进一步的subwall和subcorner的操作
        public override void InitSimpleCornersAndWalls()
        {
            // Switching to 2D first hides the old sub-walls and their corners before they are
            // rebuilt.
            Switch3D(false);

            coreWall.InitSimpleCornersAndWalls();
            Vector3 offset = gameObject.transform.position;

            // Destruction runs over this snapshot rather than over subWallList itself.
            List<Dranonor.Wall> preSubWallList = new List<Dranonor.Wall>();
            for (int i = 0; i < subWallList.Count; i++)
            {
                var sw = subWallList[i];

                preSubWallList.Add(sw);
            }
            for (int i = 0; i < preSubWallList.Count; i++)
            {
                ObjectManager.Instance.DestroyObject(preSubWallList[i]);
            }

            List<Core_Wall> coreSubWallList = CoreWall.subWallList;

            subWallList.Clear();
            // Each core sub-wall gets a door-or-window variant or a plain sub-wall. Corners found
            // at the same position are reused, so neighbouring sub-walls share a corner instead of
            // duplicating it.
            for (int i = 0; i < coreSubWallList.Count; i++)
            {
                Core_Wall coreSubWall = coreSubWallList[i];
                //DoorOrWin类需要特殊处理
                SubPrefabWall subWall;
                if (coreSubWall is Core_SubDoorWinPrefabWall)
                {
                    subWall = ObjectManager.Instance.CreateObject<SubDoorWinPrefabWall>(ObjectManager.Instance.GenObjectID(), this);
                }
                else
                {
                    subWall = ObjectManager.Instance.CreateObject<SubPrefabWall>(ObjectManager.Instance.GenObjectID(), this);
                }
                WallCorner startWallCorner = GetSubWallCorner(coreSubWall.StartCorner.Position) as WallCorner;
                if (startWallCorner == null)
                {
                    startWallCorner = WallCorner.CreateSubWallCorner(ObjectManager.Instance.GenObjectID(), coreSubWall.StartCorner.Position, this);
                }
                WallCorner endWallCorner = GetSubWallCorner(coreSubWall.EndCorner.Position) as WallCorner;
                if (endWallCorner == null)
                {
                    endWallCorner = WallCorner.CreateSubWallCorner(ObjectManager.Instance.GenObjectID(), coreSubWall.EndCorner.Position, this);
                }
                subWall.CoreWall = coreSubWall;
                startWallCorner.CoreWallCorner = coreSubWall.StartCorner;
                endWallCorner.CoreWallCorner = coreSubWall.EndCorner;

                subWall.StartCorner = startWallCorner;
                subWall.EndCorner = endWallCorner;
                // Sub-walls use this wall's bundle, so their tiles match the parent's prefab.
                subWall.BundleID = BundleID;
                // 把subwall初始的可见性初始化掉，否则遇到refreshWalls就很倒霉，
                subWall.isShown = isShown;
                subWall.mIsShowStatus = IsShowStatus;
            }
            // Restores the 2D or 3D state that matches the camera after the rebuild.
            Switch3D(!Global.mainCamera.orthographic);
        }

        public override void OnSelect()
        {
            dumpMaterial = mSelectCubeRender.material;
            mSelectCubeRender.enabled = true;
            selected = true;
        }

        public override void OnDeselect()
        {
            // With a zero bundle size the cube stays visible after deselection, as it still marks
            // a wall without usable bundle data.
            if (coreWall.BundleSize != Vector3.zero)
            {
                mSelectCubeRender.enabled = false;
            }

            selected = false;
        }

        public override WallDecorateParam GetDecorateParam()
        {
            // Carries both the absolute height and thickness and the core wall's ratios.
            // ShowStatus is included so saved walls keep their show status.
            PrefabWallDecorateParam param = new PrefabWallDecorateParam()
            {
                Thick = Thick,
                Height = Height,
                PrefabBundleID = BundleID,
                Type = typeof(PrefabWall).Name,
                // 否则读档时左墙右墙错乱
                ShowStatus = IsShowStatus,
                HeightRatio = coreWall.HeightRatio,
                ThickRatio = coreWall.ThickRatio
            };
            return param;
        }

        public override void SetWallDecorateParam(WallDecorateParam param)
        {
            PrefabWallDecorateParam wparam = param as PrefabWallDecorateParam;
            SetWallDecorateParam(wparam);
        }

        public void SetWallDecorateParam(PrefabWallDecorateParam param)
        {
            // The bundle is applied first so that coreWall.BundleSize belongs to the new bundle
            // before the ratios are derived from it.
            if (param.PrefabBundleID != null)
                BundleID = param.PrefabBundleID;

            base.SetWallDecorateParam(param);

            // A real height becomes a ratio of the bundle height, so 2.7 over a bundle height of 3
            // gives 0.9. A height of -1 keeps the ratio carried in the param. Thickness follows
            // the same rule against the bundle depth.
            if (param.Height != -1)
            {
                coreWall.HeightRatio = param.Height / coreWall.BundleSize.y;
            }
            else
            {
                coreWall.HeightRatio = param.HeightRatio;
            }

            if (param.Thick != -1)
            {
                coreWall.ThickRatio = param.Thick / coreWall.BundleSize.z;
            }
            else
            {
                coreWall.ThickRatio = param.ThickRatio;
            }
        }

        /// <summary>
        /// Creates the copy under parentObj and aligns its root with the parent. It then applies
        /// this wall's decorate param and copies the local position and rotation.
        /// </summary>
        public override Dranonor.BaseObject Clone(string cloneId, Dranonor.BaseObject parentObj)
        {
            PrefabWall copyWall = ObjectManager.Instance.CreateObject<PrefabWall>(cloneId, parentObj);

            //根节点位置一致 
            copyWall.transform.position = parentObj.transform.position;

            copyWall.SetWallDecorateParam(GetDecorateParam());

            copyWall.transform.localPosition = transform.localPosition;
            copyWall.transform.localRotation = transform.localRotation;
            return copyWall;
        }

        public override Dranonor.BaseObject Clone(string cloneId)
        {
            return Clone(cloneId, ParentObject);
        }

        /// <summary>
        /// The bundle is saved as "bIdx", an index into the scene loader's list of used bundles
        /// rather than the ID string; LoadJson maps it back.
        /// </summary>
        public override void SaveJson(JsonWriter jsonWriter)
        {
            base.SaveJson(jsonWriter);
            jsonWriter.WritePropertyName("bIdx");
            jsonWriter.Write(SceneLoader.Instance.GetUsedIndexByBundleId(mBundleID));
        }

        /// <summary>
        /// 根据CoreWall更新视图表现
        /// </summary>
        public override void LoadJson(JsonData jsonData)
        {
            // Cleared before the ID is set, so bundle callbacks wait until the first Build after
            // loading.
            mIsLoaded = false;
            if (jsonData.ContainsKey("bIdx"))
            {
                BundleID = SceneLoader.Instance.GetBundleIdByUsedIndex(Int32.Parse(jsonData["bIdx"].ToString()));
            }

            base.LoadJson(jsonData);
        }

        /// <summary>
        /// Adds only a type name to the base wall memento; restoring delegates entirely to the
        /// base.
        /// </summary>
        public class PrefabWallMemento : Dranonor.Wall.WallMemento
        {
            public PrefabWallMemento()
            { }

            public PrefabWallMemento(PrefabWall m)
                : base(m)
            {
            }

            public void Restore(PrefabWall m)
            {
                base.Restore(m);
            }

            public override string MementoType()
            {
                return ("PrefabWall");
            }
        }
    }

    /// <summary>
    /// Height and Thick default to -1, which makes SetWallDecorateParam use the Brush default
    /// ratios instead of deriving them.
    /// </summary>
    [Serializable]
    public class PrefabWallDecorateParam : WallDecorateParam
    {
        public string PrefabBundleID;
        public float HeightRatio;
        public float ThickRatio;
        public PrefabWallDecorateParam()
        {
            Type = typeof(PrefabWall).Name;
            Height = -1;
            Thick = -1;
            HeightRatio = Brush.PREFABWALL_HEIGHTRATIO;
            ThickRatio = Brush.PREFABWALL_THICKRATIO;
        }

        /// <summary>
        /// Only the bundle ID is added to the base JSON, under "bID"; the ratio fields are not
        /// written here.
        /// </summary>
        public override void SerializeToJson(JsonWriter jsonWriter)
        {
            base.SerializeToJson(jsonWriter);

            jsonWriter.WritePropertyName("bID");
            jsonWriter.Write(PrefabBundleID);
        }

        public override void DeseriallizeFromJson(JsonData jsonData)
        {
            base.DeseriallizeFromJson(jsonData);

            // A missing "bID" leaves PrefabBundleID null, and SetWallDecorateParam then keeps the
            // wall's current bundle.
            if (jsonData.Inst_Object.ContainsKey("bID"))
            {
                PrefabBundleID = jsonData["bID"].ToString();
            }
        }
    }
}
