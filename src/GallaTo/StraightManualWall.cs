/*
 * Renders a straight wall whose geometry, texture bundle ids, offsets and UV data live in a
 * Core_StraightManualWall held in coreWall; most properties just read or write that core object.
 * Setting a texture id fetches its bundle from BundleLibrary and, if the bundle isn't ready,
 * registers a callback that rebuilds the wall once loading completes. Build is the central step:
 * it builds the base and doors or windows, fills a three-submesh mesh from the core's vertex data,
 * applies the right, left and edge materials, and sizes a translucent selection cube around the
 * wall. When sub-walls exist, a perspective camera shows them in place of the main mesh and an
 * orthographic camera hides them. LoadJson clears mIsLoaded so bundle callbacks hold off until the
 * next Build restores the texture ids and sets it again.
 */
using Dranonor;
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using WallInfoStruct = Dranonor.Wall.WallInfoStruct;
using WallDecorateParam = Dranonor.WallDecorateParam;
using BundleLibrary = Dranonor.BundleLibrary;
using TorveLin;
using ICSharpCode.SharpZipLib.Zip;

namespace GallaTo
{
public class StraightManualWall : Dranonor.StraightManualWall
{
    protected MeshRenderer mMeshRender;
    protected MeshFilter mMeshFilter;
    protected Collider mBoxCollider;
    protected GameObject mSelectCube;
    protected Renderer mSelectCubeRender;
    protected BoxCollider mSelectCubeCollider;
    /// <summary>
    /// Single three-slot array refilled on every MeshMaterials read; slots 0, 1 and 2 hold the
    /// right, left and edge materials and pair with submeshes 0, 1 and 2 by index.
    /// </summary>
    protected Material[] mMeshMaterials;

    /// <summary>
    /// Set to true whenever ResetColor has restored the default materials.
    /// </summary>
    protected bool mIsResetColor = true;

    /// <summary>
    /// Set by GetBundleObj when it attaches a callback to the matching bundle, so Clear removes
    /// only callbacks that were added.
    /// </summary>
    bool mRegRightBundleCallback;
    bool mRegLeftBundleCallback;
    bool mRegEdgeBundleCallback;
    /// <summary>
    /// Bundle objects last fetched for each face; Build reads the right and left ones to attach
    /// material scripts.
    /// </summary>
    BundleObj mRightTextureBundleObj;
    BundleObj mLeftTextureBundleObj;
    BundleObj mEdgeTextureBundleObj;
    /// <summary>
    /// Last id fetched for each face. The setters compare against these cached values, not
    /// coreWall's, to decide whether a new fetch is needed.
    /// </summary>
    string mRightTextureBundleID;
    string mLeftTextureBundleID;
    string mEdgeTextureBundleID;
    /// <summary>
    /// One mesh instance reused across builds: CreateWallMesh writes its index buffers once and
    /// FillMesh refreshes its vertex data.
    /// </summary>
    Mesh mMesh;

    /// <summary>
    /// Source of the wall's data. Many members use this field directly rather than the lazily
    /// creating CoreWall getter, so it must already be set before they are used.
    /// </summary>
    TorveLin.Core_StraightManualWall coreWall;

    /// <summary>
    /// True except between LoadJson and the Build that follows it; bundle callbacks only rebuild
    /// while it is true.
    /// </summary>
    private bool mIsLoaded = true;

    public StraightManualWall() : base()
    {

    }

    /// <summary>
    /// A null or empty value falls back to DefaultWallBundleID. Only a changed id fetches the
    /// bundle with index 1, which attaches LeftTextureBundleCallback if the bundle isn't ready; a
    /// non-Texture bundle throws before coreWall is updated.
    /// </summary>
    public override string LeftTextureBundleID
    {
        get
        {
            return coreWall.LeftTextureBundleID;
        }
        set
        {
            var leftBundleId = StraightManualWall.DefaultWallBundleID;
            if (!string.IsNullOrEmpty(value))
            {
                leftBundleId = value;
            }

            if (mLeftTextureBundleID != leftBundleId)
            {
                mLeftTextureBundleID = leftBundleId;
                mLeftTextureBundleObj = GetBundleObj(mLeftTextureBundleID, 1);
                if (mLeftTextureBundleObj.type != BundleType.Texture)
                {
                    throw new System.Exception("bundle type not right!" + mLeftTextureBundleObj.id);
                }
                coreWall.LeftTextureBundleID = mLeftTextureBundleID;
            }
        }
    }

    /// <summary>
    /// Same flow as LeftTextureBundleID for the right face, using index 0 so
    /// RightTextureBundleCallback is attached.
    /// </summary>
    public override string RightTextureBundleID
    {
        get
        {
            return coreWall.RightTextureBundleID;
        }
        set
        {
            var rightBundleId = StraightManualWall.DefaultWallBundleID;
            if (!string.IsNullOrEmpty(value))
            {
                rightBundleId = value;
            }

            if (mRightTextureBundleID != rightBundleId)
            {
                mRightTextureBundleID = rightBundleId;
                mRightTextureBundleObj = GetBundleObj(mRightTextureBundleID, 0);
                if (mRightTextureBundleObj.type != BundleType.Texture)
                {
                    throw new System.Exception("bundle type not right!" + mRightTextureBundleObj.id);
                }
                coreWall.RightTextureBundleID = mRightTextureBundleID;
            }
        }
    }

    /// <summary>
    /// Same flow as the other faces but defaults to DefaultWallEdgeBundleID, uses index 2, and also
    /// sets coreWall.EdgeMaterial.
    /// </summary>
    public override string EdgeTextureBundleID
    {
        get
        {
            return coreWall.EdgeTextureBundleID;
        }
        set
        {
            var edgeBundleId = StraightManualWall.DefaultWallEdgeBundleID;
            if (!string.IsNullOrEmpty(value))
            {
                edgeBundleId = value;
            }

            if (mEdgeTextureBundleID != edgeBundleId)
            {
                mEdgeTextureBundleID = edgeBundleId;
                mEdgeTextureBundleObj = GetBundleObj(mEdgeTextureBundleID, 2);

                if (mEdgeTextureBundleObj.type != BundleType.Texture)
                {
                    throw new System.Exception("bundle type not right!");
                }

                // A bundle still loading gets the default edge material for now; its callback
                // later triggers Build.
                if (mEdgeTextureBundleObj == null || !mEdgeTextureBundleObj.ready)
                {
                    coreWall.EdgeMaterial = DefaultResources.WallEdgeMaterial;
                }
                else
                {
                    coreWall.EdgeMaterial = mEdgeTextureBundleObj.material;
                }
                coreWall.EdgeTextureBundleID = mEdgeTextureBundleID;
            }
        }
    }

    /// <summary>
    /// The getter creates the core object on first access.
    /// </summary>
    public override Core_Wall CoreWall
    {
        get
        {
            if (coreWall == null)
            {
                coreWall = new Core_StraightManualWall();
            }

            return coreWall;
        }
        set
        {
            // A Core_Wall of any other type leaves coreWall null.
            coreWall = value as Core_StraightManualWall;
        }
    }

    /// <summary>
    /// Two tiling factors; SaveJson, LoadJson and GetDecorateParam all index entries 0 and 1.
    /// </summary>
    public float[] UVMultiple
    {
        get
        {
            return coreWall.UVMultiple;
        }
        set
        {
            coreWall.UVMultiple = value;
        }
    }

    public override bool EnableReferenceMode
    {
        get
        {
            return mEnableReferenceMode;
        }
        set
        {
            // Changes are ignored while the wall is shown.
            if (IsShown)
            {
                return;
            }
            mEnableReferenceMode = value;
            mSelectCubeRender.enabled = value;
            if (mEnableReferenceMode)
            {
                // The selection cube doubles as the reference-mode outline, tinted with the
                // reference colour.
                mSelectCubeRender.material.SetColor("_Color", Wall.ReferenceModeEdgeColor);
            }
            else
            {
                mSelectCubeRender.material.SetColor("_Color", Wall.OnSelectedColor);
            }
            // Reference mode and picking are exclusive: switching reference mode on turns picking
            // off.
            PickEnabled = !value;
        }
    }

    public override UnityEngine.Vector3 TopOffSet
    {
        get
        {
            return coreWall.TopOffSet;
        }
        set
        {
            coreWall.TopOffSet = value;
        }
    }

    public UnityEngine.Vector3 LocalTopOffSet
    {
        get
        {
            return coreWall.LocalTopOffSet;
        }
        set
        {
            coreWall.LocalTopOffSet = value;
        }
    }

    public override Vector3 InclineOffSet
    {
        get
        {
            return coreWall.GetInclineOffSet();
        }
    }

    public float[] LightUV
    {
        get
        {
            return coreWall.LightUV;
        }
        set
        {
            coreWall.LightUV = value;
        }
    }

    public override Quaternion Rotation
    {
        set
        {
            rotation = value;
            coreWall.Rotation = rotation;
        }

        get
        {
            return this.rotation;
        }
    }

    public override Mesh Mesh
    {
        get
        {
            return mMesh;
        }
    }

    /// <summary>
    /// Rebuilds the three slots from coreWall on every read; any null core material falls back to
    /// DefaultResources.WallBodyMaterial.
    /// </summary>
    public override Material[] MeshMaterials
    {
        get
        {
            if (mMeshMaterials == null)
            {
                mMeshMaterials = new Material[3];
            }

            //[Option]
            if (coreWall.RightMaterial == null)
            {
                mMeshMaterials[0] = DefaultResources.WallBodyMaterial;
            }
            else
            {
                mMeshMaterials[0] = coreWall.RightMaterial;
            }

            if (coreWall.LeftMaterial == null)
            {
                mMeshMaterials[1] = DefaultResources.WallBodyMaterial;
            }
            else
            {
                mMeshMaterials[1] = coreWall.LeftMaterial;
            }

            // The edge slot also falls back to the body material, not to the edge default used by
            // EdgeTextureBundleID.
            if (coreWall.EdgeMaterial == null)
            {
                mMeshMaterials[2] = DefaultResources.WallBodyMaterial;
            }
            else
            {
                mMeshMaterials[2] = coreWall.EdgeMaterial;
            }

            return mMeshMaterials;
        }
    }

    public override string Cls
    {
        get { return "StraightManualWall"; }
    }

    public override int ClsID
    {
        get
        {
            return ObjectFactory.CLSID_STRAIGHTMANUALWALL;
        }
    }

    /// <summary>
    /// Layer 0 makes the selection cube hit by raycasts; the ignore-raycast layer hides it from
    /// picking. The same flag is pushed to every sub-wall and door or window.
    /// </summary>
    public override void SetPickEnabled(bool bEnable)
    {
        base.SetPickEnabled(bEnable);
        if (isPickEnabled)
        {
            mSelectCube.layer = 0;
        }
        else
        {
            mSelectCube.layer = BaseObject.BaseLyaerCode.LayerMask.IGNORERAYCAST;
        }

        for (int i = 0; i < subWallList.Count; i++)
        {
            subWallList[i].PickEnabled = bEnable;
        }
        for (int i = 0; i < doorOrWinList.Count; i++)
        {
            doorOrWinList[i].PickEnabled = bEnable;
        }
        mSelectCubeCollider.enabled = bEnable;
    }

    public override void OnSelect()
    {
        // Selection is shown only by the selection cube's renderer.
        selected = true;
        mSelectCubeRender.enabled = true;
    }

    public override void OnDeselect()
    {
        selected = false;
        mSelectCubeRender.enabled = false;
    }

    public void PInitAwake()
    {
        InitAwake();
    }

    /// <summary>
    /// Resets height and thickness to the wall defaults and creates the selection cube, hidden and
    /// parented to this wall.
    /// </summary>
    protected override void InitAwake()
    {
        base.InitAwake();
        Height = Wall.DefaultHeight;
        Thick = Wall.DefaultThick;

        // The guard keeps repeated InitAwake calls, including those through PInitAwake, from
        // creating a second cube.
        if (mSelectCube == null)
        {
            mSelectCube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            mSelectCube.name = "selectCube";
            mSelectCubeRender = mSelectCube.GetComponent<Renderer>();
            // Transparent shader so the cube outlines the wall without hiding it.
            Material selectedMaterial = new Material(Shader.Find("Transparent/Diffuse"));
            selectedMaterial.SetColor("_Color", Wall.OnSelectedColor);
            mSelectCubeRender.material = selectedMaterial;
            mSelectCube.transform.parent = this.transform;
            mSelectCubeRender.enabled = false;
            mSelectCubeCollider = mSelectCube.GetComponent<BoxCollider>();
        }
    }

    public override void Show(bool bShow)
    {
        // A wall with EnableActive off is always hidden, whatever bShow says.
        bShow = EnableActive ? bShow : false;
        // In reference mode nothing changes, not even base.Show.
        if (EnableReferenceMode)
        {
            return;
        }
        base.Show(bShow);

        for (int i = 0; i < doorOrWinList.Count; i++)
        {
            doorOrWinList[i].Show(bShow);
            doorOrWinList[i].EnableCollide = bShow;
            // An orthographic main camera is treated as the 2D view and a perspective one as 3D.
            if (Global.mainCamera != null)
            {
                doorOrWinList[i].Switch3D(!Global.mainCamera.orthographic);
            }
        }

        for (int i = 0; i < subWallList.Count; i++)
        {
            subWallList[i].Show(bShow);
        }

        for (int i = 0; i < subCornerList.Count; i++)
        {
            subCornerList[i].Show(bShow);
        }

        // Re-applies the 2D or 3D split after the children were shown or hidden, since Show alone
        // would display both the main mesh and the sub-walls.
        if (Global.mainCamera != null)
        {
            _Switch3D(!Global.mainCamera.orthographic);
        }
    }

    public override void ShowSelectCube(bool bShow)
    {
        base.ShowSelectCube(bShow);
        // Unlike OnSelect, this also runs the base class handling.
        mSelectCubeRender.enabled = bShow;
    }

    public override void SetSelectCubeColor(Color color)
    {
        Renderer render = mSelectCube.GetComponent<Renderer>();
        // White is treated as "no custom colour" and maps to the standard selected colour.
        if (color.Equals(Color.white))
        {
            render.material.color = Wall.OnSelectedColor;
        }
        else
        {
            render.material.color = color;
        }
    }

    public void Enable(bool flag)
    {
        if (mMeshRender != null)
        {
            mMeshRender.enabled = flag;
        }
        // When picking is on, PickEnabled is written again to reapply the pick state after the
        // renderer change.
        if (isPickEnabled)
        {
            PickEnabled = true;
        }
    }

    protected virtual void _Switch3D(bool flag)
    {
        // A hidden wall keeps its current state.
        if (!isShown)
        {
            return;
        }
        Renderer render = mMeshRender;
        //啟用3D
        if (flag)
        {
            // With sub-walls present the 3D view hides the main mesh and its selection cube stops
            // taking raycasts, so the sub-walls are what gets picked.
            int wallCount = subWallRoot.childCount;
            if (wallCount > 0)
            {
                mSelectCube.layer = BaseObject.BaseLyaerCode.LayerMask.IGNORERAYCAST;

                if (render != null)
                {
                    Enable(false);
                }

                for (int i = 0; i < subWallList.Count; i++)
                {
                    // Each sub-wall must be a StraightManualWall, or the cast gives null and the
                    // next line throws.
                    StraightManualWall perSubWall = subWallList[i] as StraightManualWall;
                    perSubWall.Enable(true);
                    perSubWall.PickEnabled = true;
                }
            }
            else
            {
                if (render != null)
                {
                    Enable(true);
                }
            }
        }
        else
        {
            // The 2D view always shows the main mesh; sub-walls are hidden and unpickable.
            if (render != null)
            {
                Enable(true);
            }
            int wallCount = subWallRoot.childCount;

            //閉合牆在主牆顯示時不能點選時不能拉伸
            if (wallCount > 0)
            {
                mSelectCube.layer = 0;

                for (int i = 0; i < subWallList.Count; i++)
                {
                    var perSubWall = subWallList[i] as StraightManualWall;
                    perSubWall.Enable(false);
                    perSubWall.PickEnabled = false;

                    // Corners shared with the main wall stay visible; only corners belonging
                    // solely to the sub-wall are hidden.
                    if (perSubWall.StartCorner != StartCorner && perSubWall.StartCorner != EndCorner)
                    {
                        perSubWall.StartCorner.Show(false);
                        perSubWall.StartCorner.gameObject.SetActive(false);
                    }
                    if (perSubWall.EndCorner != StartCorner && perSubWall.EndCorner != EndCorner)
                    {
                        perSubWall.EndCorner.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    protected void EdgeTextureBundleCallback(BundleState state, float prog, string msg)
    {
        if (state == BundleState.Progress)
        {
            Color color = mEdgeTextureBundleObj.color;
            color.a = 0.15f + prog * 0.75f;
        }

        // Only a finished load rebuilds, and only while mIsLoaded is true, so during LoadJson the
        // rebuild waits for the following Build.
        if (state == BundleState.OK && mIsLoaded)
        {
            Build();
            BuildAboutDoorOrWinsInfo();
        }

        if (state == BundleState.Error)
        {
            Color color = Color.red;
            color.a = 0.15f + prog * 0.75f;
        }
    }

    protected void LeftTextureBundleCallback(BundleState state, float prog, string msg)
    {
        if (state == BundleState.Progress)
        {
            Color color = mLeftTextureBundleObj.color;
            color.a = 0.15f + prog * 0.75f;
        }

        // Same rebuild rule as EdgeTextureBundleCallback.
        if (state == BundleState.OK && mIsLoaded)
        {
            Build();
            BuildAboutDoorOrWinsInfo();
        }

        if (state == BundleState.Error)
        {
            Color color = Color.red;
            color.a = 0.15f + prog * 0.75f;
        }
    }

    protected void RightTextureBundleCallback(BundleState state, float prog, string msg)
    {
        if (state == BundleState.Progress)
        {
            Color color = mRightTextureBundleObj.color;
            color.a = 0.15f + prog * 0.75f;
        }

        // Same rebuild rule as EdgeTextureBundleCallback.
        if (state == BundleState.OK && mIsLoaded)
        {
            Build();
            BuildAboutDoorOrWinsInfo();
        }

        if (state == BundleState.Error)
        {
            Color color = Color.red;
            color.a = 0.15f + prog * 0.75f;
        }
    }

    /// <summary>
    /// Returns null when there is no BundleLibrary. An unknown id falls back to the default wall
    /// bundle. index selects which face's callback is attached: 0 right, 1 left, 2 edge.
    /// </summary>
    protected BundleObj GetBundleObj(string bundleID, int index)
    {

        if (BundleLibrary.Instance == null)
        {
            return null;
        }

        BundleObj bundle = BundleLibrary.Instance.FindOrCreateBundleObj(bundleID, BundleType.Texture, "0");
        if (bundle == null)
        {
            Debug.LogWarning(bundleID + " not found in BundleLibrary!");
            bundle = BundleLibrary.Instance.FindBundleObj(DefaultWallBundleID);
        }

        // A ready bundle is returned as is, with no request or callback.
        if (!bundle.ready)
        {
            // Checking request first avoids queuing the same bundle twice.
            if (!bundle.request)
            {
                BundleLibrary.Instance.AddBundleRequest(bundleID);
            }

            if (index == 0)
            {
                bundle.AddCallback(RightTextureBundleCallback);
                mRegRightBundleCallback = true;
            }
            else if (index == 1)
            {
                bundle.AddCallback(LeftTextureBundleCallback);
                mRegLeftBundleCallback = true;
            }
            else if (index == 2)
            {
                bundle.AddCallback(EdgeTextureBundleCallback);
                mRegEdgeBundleCallback = true;
            }
        }

        return bundle;
    }

    public override void Switch3D(bool flag)
    {
        //當Reference為true時不讓牆角消失
        if (EnableReferenceMode)
        {
            // In reference mode this goes through Show, which returns at once while reference mode
            // is on, so the wall and its corners keep their current state.
            Show(flag);
        }
        else
        {
            _Switch3D(flag);
        }
    }

    //因為Reset後沒選中的manualWall和group wall會是選中的顏色,所以下面才加此function
    protected void ResetColor()
    {
        // Setting white first means the InitMaterial below does not call SetColor again, so
        // SetColor(white) to ResetColor to InitMaterial ends without looping.
        mColor = Color.white;

        if (mMeshRender != null)
        {
            InitMaterial();
        }

        // Recurses into every child of subWallRoot; each must carry a StraightManualWall
        // component.
        if (subWallRoot.childCount > 0)
        {
            var count = subWallRoot.childCount;
            for (int i = 0; i < count; i++)
            {
                var subWall = subWallRoot.GetChild(i).GetComponent<StraightManualWall>();
                subWall.ResetColor();
            }
        }

        mIsResetColor = true;
    }

    public override void SetColor(Color color)
    {
        Renderer render = mMeshRender;

        mColor = color;

        if (render != null)
        {
            // Renderer.materials yields this renderer's own material instances, so the tint
            // doesn't spread to other walls sharing the same materials.
            var materials = render.materials;
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i].color = color;
            }

            // White restores the untinted materials through ResetColor instead of leaving a white
            // tint.
            if (color.Equals(Color.white))
            {
                ResetColor();
            }
        }

        // Sub-walls receive the same colour, so selection colouring covers the whole wall.
        if (subWallRoot.childCount > 0)
        {
            var count = subWallRoot.childCount;
            for (int i = 0; i < count; i++)
            {
                var subWall = subWallRoot.GetChild(i).GetComponent<Wall>();
                subWall.SetColor(color);
            }
        }
    }

    public override void RefreshDoorOrWinPos()
    {
        for (int i = 0; i < doorOrWinList.Count; i++)
        {
            var doorOrWin = doorOrWinList[i];
            doorOrWin.Refresh();
        }
    }

    /// <summary>
    /// Requires mMeshRender, which FillMesh creates; Build calls FillMesh first.
    /// </summary>
    protected void InitMaterial()
    {
        Renderer render = mMeshRender;
        render.materials = MeshMaterials;
        render.sharedMaterials = MeshMaterials;

        // Replacing the materials drops any tint, so a non-white colour is applied again.
        if (mColor != Color.white)
        {
            SetColor(mColor);
        }
    }

    /// <summary>
    /// Lets the core compute the sub-wall layout, replaces every existing sub-wall with one per
    /// core sub-wall, and then restores the view for the current camera.
    /// </summary>
    public override void InitSimpleCornersAndWalls()
    {
        CoreWall.InitSimpleCornersAndWalls();

        var pos = transform.position;

        // First remove all subwalls of self.
        Switch3D(false);
        // Removal runs over a separate list, so the loop's indices stay valid even if destroying
        // an object changes subWallList.
        var removeWallList = new List<Wall>();

        for (int i = 0; i < subWallList.Count; i++)
        {
            var wall = subWallList[i];
            removeWallList.Add(wall);
        }
        for (int i = 0; i < removeWallList.Count; i++)
        {
            ObjectManager.Instance.DestroyObject(removeWallList[i]);
        }

        var core_wallList = this.CoreWall.subWallList;
        subWallList.Clear();

        for (int i = 0; i < core_wallList.Count; i++)
        {
            var core_wall = core_wallList[i];
            var wall = ObjectManager.Instance.CreateObject<SubStraightManualWall>(ObjectManager.Instance.GenObjectID(), this);

            // Corners are looked up by position first, so two sub-walls meeting at a point share
            // one corner object instead of getting two.
            WallCorner startCorner = GetSubWallCorner(core_wall.StartCorner.Position) as WallCorner;
            if (startCorner == null)
            {
                startCorner = WallCorner.CreateSubWallCorner(ObjectManager.Instance.GenObjectID(), core_wall.StartCorner.Position, this);
            }
            WallCorner endCorner = GetSubWallCorner(core_wall.EndCorner.Position) as WallCorner;
            if (endCorner == null)
            {
                endCorner = WallCorner.CreateSubWallCorner(ObjectManager.Instance.GenObjectID(), core_wall.EndCorner.Position, this);
            }

            // The new view objects are bound to the core wall and corners the core already built.
            wall.CoreWall = core_wall;
            startCorner.CoreWallCorner = core_wall.StartCorner;
            endCorner.CoreWallCorner = core_wall.EndCorner;
            wall.StartCorner = startCorner;
            wall.EndCorner = endCorner;
            wall.isShown = this.isShown;
            wall.mIsShowStatus = this.IsShowStatus;
        }

        // Unlike Show, this reads Global.mainCamera without a null check.
        Switch3D(!Global.mainCamera.orthographic);
    }

    public override void Build()
    {
        // After LoadJson the ids set during loading are run through the setters again from
        // coreWall, so any bundle not yet fetched is fetched before mIsLoaded is restored.
        if (!mIsLoaded)
        {
            LeftTextureBundleID = coreWall.LeftTextureBundleID;
            RightTextureBundleID = coreWall.RightTextureBundleID;
            EdgeTextureBundleID = coreWall.EdgeTextureBundleID;

            mIsLoaded = true;
        }

        // The core object carries the same ID as this wall.
        this.CoreWall.ID = this.ID;

        BaseBuild();
        BuildDoorOrWins();

        if (EnableAllLengthText)
        {
            if (mLengthText == null)
                InitLenText();
            UpdateLenTextContent();
        }

        //[Option] Workaround for [属性]
        if (RightTextureBundleID == null)
            RightTextureBundleID = DefaultWallBundleID;
        if (LeftTextureBundleID == null)
            LeftTextureBundleID = DefaultWallBundleID;
        if (EdgeTextureBundleID == null)
            EdgeTextureBundleID = DefaultWallEdgeBundleID;

        // A zero-length wall stops here, so it gets no mesh, materials, position or selection cube
        // update.
        if (Length == 0)
        {
            return;
        }

        // Order matters: FillMesh creates mMeshRender, which InitMaterial needs.
        FillMesh();
        InitMaterial();

        transform.position = coreWall.Position;
        CalSelectCubeInfo();

        if (!mLoadFinish)
        {
            mLoadFinish = true;
        }

        // Visibility follows the saved show status, not the current one.
        ShowWithSaveStatus(IsShowStatus);

        //add CreateWallMaterialScript
        if (mRightTextureBundleObj.IsMaterialBundle && mRightTextureBundleObj.scriptKey != null)
        {
            // Material bundles with a script key attach their script to this wall; the edge bundle
            // is not checked here.
            mRightTextureBundleObj.AddScript(this.gameObject);
        }

        if (mLeftTextureBundleObj.IsMaterialBundle && mLeftTextureBundleObj.scriptKey != null)
        {
            mLeftTextureBundleObj.AddScript(this.gameObject);
        }

        // Runs last, after mesh, materials and visibility are in place.
        BuildAfterCallback();
    }

    /// <summary>
    /// Midpoint of the first two path points; for (0,0,0) and (4,0,0) this is (2,0,0).
    /// </summary>
    public override Vector3 GetCenter()
    {
        return (PathPoints[0] + PathPoints[1]) * 0.5f;
    }

    public override void CalSelectCubeInfo()
    {
        // A horizontal vector perpendicular to the wall. Looking along it aligns the cube's local
        // x axis with the wall, so x scale is length and z scale is thickness.
        Vector3 rVec = Vector3.Cross(this.GetDirection(), Vector3.up);
        rVec.Normalize();
        Quaternion quat = Quaternion.identity;
        // A vertical or zero direction gives a zero cross product; the cube then keeps the
        // identity rotation.
        if (!rVec.Equals(Vector3.zero))
        {
            quat = Quaternion.LookRotation(rVec, Vector3.up);
        }
        mSelectCube.transform.localRotation = quat;

        Vector3 centerV = GetCenter();
        // The cube is centred halfway up the wall, above the parent's height.
        centerV.y = Height / 2f + ParentObject.transform.position.y;
        // TopOffSet is not Vector3.zero.
        if (coreWall.TopOffSet != Vector3.zero)
        {
            Vector3 directionVec = GetDirection();
            // Example: wall along x with Length 4, Height 2.8, Thick 0.2 and TopOffSet (0.5,0,0)
            // gives x 0.5 and z 0.2, so the scale is (4.5, 2.9, 0.4) and the centre moves 0.25
            // along x.
            float x = Vector3.Project(this.TopOffSet, directionVec).magnitude;
            Vector3 rightVec = Vector3.Cross(Vector3.up, -directionVec);
            rightVec.Normalize();
            float z = Vector3.Project(this.TopOffSet, rightVec).magnitude + 0.2f;
            mSelectCube.transform.localScale = new Vector3(Length + x, Height + 0.1f, Thick + z);
            mSelectCube.transform.position = centerV + this.TopOffSet / 2f;
        }
        else
        {
            // Without a top offset, Length 4, Height 2.8 and Thick 0.2 give a cube of (4.1, 2.9,
            // 0.24).
            mSelectCube.transform.position = centerV;
            mSelectCube.transform.localScale = new Vector3(Length + 0.1f, Height + 0.1f, Thick * 1.2f);
        }
    }

    /// <summary>
    /// Splits the core's vertex list into three triangle submeshes: vertices 0–5, 6–11 and 12–41.
    /// </summary>
    protected void CreateWallMesh()
    {
        int[] topIndices = null;
        int[] bottomIndices = null;
        int[] sideIndices = null;
        if (mMesh == null)
        {
            mMesh = new Mesh();
        }

        if (topIndices == null)
        {
            topIndices = new int[6];
        }

        if (bottomIndices == null)
        {
            bottomIndices = new int[6];
        }

        if (sideIndices == null)
        {
            sideIndices = new int[30];
        }

        Mesh mesh = mMesh;
        mesh.subMeshCount = 3;
        // 30 side vertices, so the core's vertex array must hold at least 42 entries in this
        // order.
        int wallVerticeNum = 30;

        mesh.vertices = coreWall.MeshVertices;
        mesh.uv = coreWall.MeshUV;
        mesh.uv2 = coreWall.MeshLightUV;
        mesh.normals = coreWall.MeshNormals;
        mesh.MarkDynamic();

        int i = 0;
        for (i = 0; i < 6; i++)
        {
            topIndices[i] = i;
        }
        for (i = 0; i < 6; i++)
        {
            bottomIndices[i] = 6 + i;
        }
        for (i = 0; i < wallVerticeNum; i++)
        {
            sideIndices[i] = 2 * 6 + i;
        }

        // Submesh order here matches MeshMaterials: submesh 0 uses slot 0 and so on.
        mesh.SetIndices(topIndices, MeshTopology.Triangles, 0);
        mesh.SetIndices(bottomIndices, MeshTopology.Triangles, 1);
        mesh.SetIndices(sideIndices, MeshTopology.Triangles, 2);

        mMeshFilter.mesh = mesh;
    }

    /// <summary>
    /// Creates the renderer and filter on first use, then updates vertex data on every call; the
    /// index buffers are written only on that first pass.
    /// </summary>
    protected virtual void FillMesh()
    {
        if (mMeshRender == null)
        {
            // The renderer starts out matching the current shown state.
            mMeshRender = gameObject.AddComponent<MeshRenderer>();
            mMeshRender.enabled = isShown;
            mMeshRender.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            Renderer[] renderers = new Renderer[] { mMeshRender };
            cachedRenderers = new RendererWrapper[renderers.Length];
            for (int i = 0; i < cachedRenderers.Length; i++)
            {
                cachedRenderers[i] = new RendererWrapper();
                cachedRenderers[i].Init(renderers[i]);
            }
        }

        if (mMeshFilter == null)
        {
            mMeshFilter = gameObject.AddComponent<MeshFilter>();
            // Only the first fill creates the filter and sets indices, so later fills depend on
            // the core keeping the same 42-vertex layout.
            CreateWallMesh();
        }

        if (mMesh == null)
        {
            mMesh = new Mesh();
        }

        Mesh mesh = mMesh;
        mesh.subMeshCount = 3;
        mesh.uv = coreWall.MeshUV;
        mesh.uv2 = coreWall.MeshLightUV;
        mesh.normals = coreWall.MeshNormals;
        mesh.vertices = coreWall.MeshVertices;
        // Bounds are recomputed because the vertices may have moved since the last fill.
        mesh.RecalculateBounds();

        mMeshFilter.mesh = mesh;
        mMeshFilter.sharedMesh = mesh;
    }

    /// <summary>
    /// UVMultiple is copied into a new array, so a clone built from this param does not share the
    /// array with this wall.
    /// </summary>
    public override WallDecorateParam GetDecorateParam()
    {
        return new StraightWallDecorateParam()
        {
            Thick = this.Thick,
            Height = this.Height,
            RightTexBundleID = this.RightTextureBundleID,
            LeftTexBundleID = this.LeftTextureBundleID,
            EdgeTexBundleID = this.EdgeTextureBundleID,
            UVMultiple = new float[] { UVMultiple[0], UVMultiple[1] },
            Type = "StraightManualWall",
            ShowStatus = this.IsShowStatus,
            LocalTopOffSet = this.LocalTopOffSet
        };
    }

    /// <summary>
    /// param must be a StraightWallDecorateParam. The texture ids pass through their setters, and
    /// UVMultiple keeps a reference to the param's array.
    /// </summary>
    public override void SetWallDecorateParam(WallDecorateParam param)
    {
        StraightWallDecorateParam straightParam = param as StraightWallDecorateParam;
        base.SetWallDecorateParam(straightParam);
        RightTextureBundleID = straightParam.RightTexBundleID;
        LeftTextureBundleID = straightParam.LeftTexBundleID;
        EdgeTextureBundleID = straightParam.EdgeTexBundleID;
        UVMultiple = straightParam.UVMultiple;
        LocalTopOffSet = straightParam.LocalTopOffSet;
    }

    public override IMemento CreateMemento()
    {
        // The memento captures state through the Wall.WallMemento constructor.
        Wall.WallMemento memento = new StraightWallMemento(this);
        return memento;
    }

    public override void RestoreMemento(IMemento mem)
    {
        StraightManualWall.StraightWallMemento memento = mem as StraightManualWall.StraightWallMemento;
        // mem must be a StraightWallMemento, or the cast gives null.
        memento.Restore(this);
    }

    public override void Clear()
    {
        base.Clear();

        // The core object is cleared before the bundle callbacks are detached.
        coreWall.Clear();

        // Only callbacks recorded by GetBundleObj are removed, from the bundle object currently
        // held for that face.
        if (mRegRightBundleCallback)
        {
            mRightTextureBundleObj.RemoveCallback(RightTextureBundleCallback);
        }
        if (mRegLeftBundleCallback)
        {
            mLeftTextureBundleObj.RemoveCallback(LeftTextureBundleCallback);
        }
        if (mRegEdgeBundleCallback)
        {
            mEdgeTextureBundleObj.RemoveCallback(EdgeTextureBundleCallback);
        }
    }

    public override BaseObject Clone(string cloneId, BaseObject parentObj)
    {
        // A clone copies only the decorate parameters and local rotation; geometry comes from
        // whatever CreateObject and later builds set up.
        GallaTo.StraightManualWall clone = ObjectManager.Instance.CreateObject<GallaTo.StraightManualWall>(cloneId, parentObj);
        clone.name = "(clone)" + Cls;
        clone.SetWallDecorateParam(GetDecorateParam());
        clone.transform.localRotation = this.transform.localRotation;
        return clone;
    }

    public override BaseObject Clone(string cloneId)
    {
        // Without a parent argument the clone goes under this wall's parent.
        return Clone(cloneId, this.ParentObject);
    }

    //******斜口牆體讀寫json*******
    public override void SaveJson(JsonWriter jsonWriter)
    {
        // Writes only values that differ from the defaults, so a default wall adds no extra keys.
        // Bundle ids are saved as SceneLoader used-indexes, not as ids.
        base.SaveJson(jsonWriter);

        // Requires the cached ids to be set, which Build ensures by assigning defaults.
        if (!mLeftTextureBundleID.Equals(DefaultWallBundleID))
        {
            jsonWriter.WritePropertyName("lBIdx");
            jsonWriter.Write(SceneLoader.Instance.GetUsedIndexByBundleId(mLeftTextureBundleID));
        }

        if (!mRightTextureBundleID.Equals(DefaultWallBundleID))
        {
            jsonWriter.WritePropertyName("rBIdx");
            jsonWriter.Write(SceneLoader.Instance.GetUsedIndexByBundleId(mRightTextureBundleID));
        }

        // The tiling factors are written as strings; LoadJson parses them back from text.
        if (UVMultiple[0] != DefaultUVMultiple[0] || UVMultiple[1] != DefaultUVMultiple[1])
        {
            jsonWriter.WritePropertyName("uvMul");
            jsonWriter.WriteArrayStart();
            jsonWriter.Write(UVMultiple[0].ToString());
            jsonWriter.Write(UVMultiple[1].ToString());
            jsonWriter.WriteArrayEnd();
        }

        if (LightUV != null)
        {
            jsonWriter.WritePropertyName("lightUV");
            jsonWriter.WriteArrayStart();
            for (int i = 0; i < LightUV.Length; i++)
            {
                jsonWriter.Write(LightUV[i]);
            }
            jsonWriter.WriteArrayEnd();
        }

        // The offset is saved as one string through StringConverter and read back with
        // ParseVector3.
        if (TopOffSet != Vector3.zero)
        {
            jsonWriter.WritePropertyName("tpOS");
            jsonWriter.Write(StringConverter.ToString(TopOffSet));
        }
    }

    public override void LoadJson(JsonData jsonData)
    {
        // Set before anything else so bundle callbacks fired while loading don't rebuild a
        // half-loaded wall.
        mIsLoaded = false;

        base.LoadJson(jsonData);

        // Used-indexes map back to bundle ids; a missing key leaves the face unchanged, and Build
        // later gives a null id the default.
        if (jsonData.Inst_Object.ContainsKey("lBIdx"))
        {
            var leftBundleId = SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(jsonData["lBIdx"].ToString()));
            LeftTextureBundleID = leftBundleId;
        }

        if (jsonData.Inst_Object.ContainsKey("rBIdx"))
        {
            var rightBundleId = SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(jsonData["rBIdx"].ToString()));
            RightTextureBundleID = rightBundleId;
        }

        if (jsonData.Inst_Object.ContainsKey("uvMul"))
        {
            JsonData uvMul = jsonData["uvMul"];
            // Writes into the existing UVMultiple array, which must already hold two entries.
            UVMultiple[0] = float.Parse(uvMul[0].ToString());
            UVMultiple[1] = float.Parse(uvMul[1].ToString());
        }

		if (jsonData.ContainsKey ("lightUV")) {
			JsonData jsonLightUV = jsonData ["lightUV"];
			// The light UV array is replaced and sized to the saved array.
			LightUV = new float[jsonLightUV.Count];
			for (int i = 0; i < LightUV.Length; i++) {
				LightUV [i] = float.Parse (jsonLightUV [i].ToString ());
			}
		}

        if (jsonData.ContainsKey("tpOS"))
        {
            // Goes straight to coreWall, as the TopOffSet setter would.
            coreWall.TopOffSet = StringConverter.ParseVector3(jsonData["tpOS"].ToString());
        }
    }

    //********************* Memento *****************************
    public class StraightWallMemento : Wall.WallMemento
    {
        public StraightWallMemento() : base() { }

        /// <summary>
        /// All captured state comes from Wall.WallMemento.
        /// </summary>
        public StraightWallMemento(StraightManualWall m) : base(m) { }

        public override void Restore(Wall m)
        {
            // Restores only what the base memento holds.
            base.Restore(m);
        }

        public override string MementoType()
        {
            // Matches the string returned by Cls.
            return "StraightManualWall";
        }
    }
}
}
