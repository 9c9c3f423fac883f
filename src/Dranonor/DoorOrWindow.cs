/*
 * Places a door or window in a wall of a floor plan and keeps its geometry and settings in a core
 * object from the TorveLin namespace. Attaching it to a wall registers it with that wall and
 * recomputes its offset from the wall's start corner. FitWall then lays out the 3D model, the flat
 * plan icon and the selection cube from the core's computed transform. Build loads the model from
 * a bundle asynchronously, showing a placeholder until the bundle is ready, then records the
 * original rotations and applies open direction, open state and scale. Opening and closing either
 * turn hinge pivots by 90 degrees or play Auto_Open and Auto_Close clips, and the state
 * round-trips through JSON and mementos.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

namespace Dranonor
{
    /// <summary>
    /// Position, size, suspension, window flag, bundle id and scale live in CoreDoorOrWin; this
    /// component mirrors them onto Unity objects: the built model (realObject), the loading
    /// placeholder (dumpObject), the plan icon (mIconPrefab) and the selection cube.
    /// </summary>
    public class DoorOrWindow : Placement
    {
        #region static vars
        /// <summary>
        /// These identifiers are what the base class and ObjectFactory see for this type; ClsID is
        /// taken from the factory's constant rather than defined here.
        /// </summary>
        public override string Cls { get { return "DoorOrWindow"; } }
        public override int ClsID { get { return ObjectFactory.CLSID_DOORORWINDOW; } }
        public override string TagString { get { return "DoorOrWindow"; } }
        #endregion

        #region suspend height percent
        /// <summary>
        /// FitWall multiplies the attached wall's height by this value to lift the model and the
        /// selection cube, so with a 2.8 wall and 0.2 the model's local y becomes 0.56.
        /// </summary>
        public float SuspendPercent //离开地面的高度比例
        {
            get
            {
                return CoreDoorOrWin.SuspendPercent;
            }
            set
            {
                CoreDoorOrWin.SuspendPercent = value;
            }
        }

        /// <summary>
        /// SaveJson compares against these defaults and writes the matching key only when the value
        /// differs, so changing a default changes how older saved files load.
        /// </summary>
        public static bool DefaultIsWindow = false;
        public static float DefaultSuspendPercent = 0.0f;
        /// <summary>
        /// For windows SaveJson compares the suspension against this value instead of
        /// DefaultSuspendPercent, so a window at 0.2 writes no "susPer" key.
        /// </summary>
        public static float DefaultWindowSuspendPercent = 0.2f;
        public float Suspend
        {
            get
            {
                return CoreDoorOrWin.Suspend;
            }
            set
            {
                CoreDoorOrWin.Suspend = value;
            }
        }
        #endregion

        #region public props
        /// <summary>
        /// Stays null until InitIcon runs on a built model; FitWall, SetOpenDir and
        /// ResetRotAboutOpenDir only touch the icon after that point.
        /// </summary>
        public GameObject IconPrefab
        {
            get
            {
                return mIconPrefab;
            }
        }

        public static bool DefaultIsClosed = true;
        /// <summary>
        /// The setter only records the flag and does not move any leaf; Open and Close set it and
        /// also change the pose.
        /// </summary>
        public bool IsClosed
        {
            get
            {
                return mClosed;
            }
            set
            {
                mClosed = value;
            }
        }

        /// <summary>
        /// Distance along the wall, in the XZ plane, from the wall's start corner to the object's
        /// centre; Refresh uses it to rebuild the position after the wall changes, and the setter
        /// alone does not move anything.
        /// </summary>
        public float OffSet
        {
            get
            {
                return mOffSet;
            }
            set
            {
                mOffSet = value;
            }
        }

        /// <summary>
        /// Axis-aligned XZ rectangle around the footprint: two points per end, half the wall
        /// thickness to each side. For a 1.0 wide door centred at the origin in a 0.2 wall running
        /// along +x, the corners are (-0.5, ±0.1) and (0.5, ±0.1), giving Rect(-0.5, -0.1, 1.0,
        /// 0.2).
        /// </summary>
        public Rect Bound
        {
            get
            {
                Vector3 dir = GetEndPos() - GetStartPos();
                dir.Normalize();
                Vector3[] points1 = GetOneSideMeshVertices(GetStartPos(), dir);
                Vector3[] points2 = GetOneSideMeshVertices(GetEndPos(), -dir);
                return CalBound(points1, points2);
            }
        }

        /// <summary>
        /// Reading this has a side effect: it copies the transform's position into the core and
        /// refreshes the core's position relative to the parent, so ParentObject must be set.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                CoreDoorOrWin.Position = this.transform.position;
                CoreDoorOrWin.LocalPosition = CoreDoorOrWin.Position - ParentObject.transform.position;
                return this.transform.position;
            }
            // The offset is the horizontal distance to the wall's start corner, with y dropped on
            // both points. A start corner at (2,0,3) and a value of (4,1.2,3) give offset 2. The
            // distance is unsigned, so a point beyond either end still yields a positive offset.
            // The core's AttachWall must already be set.
            set
            {
                mPosition = value;
                Vector3 startPos = CoreDoorOrWin.AttachWall.StartCorner.Position;
                startPos.y = 0;
                Vector3 curPos = value;
                curPos.y = 0;
                mOffSet = (curPos - startPos).magnitude;
                this.transform.position = mPosition;
                CoreDoorOrWin.OffSet = mOffSet;
                coreDoorOrWin.Position = mPosition;
                coreDoorOrWin.LocalPosition = mPosition - ParentObject.transform.position;
            }
        }

        /// <summary>
        /// Size.x is the width along the wall that GetStartPos and GetEndPos halve and that
        /// SetScaleToObj uses to reposition the hinge pivots.
        /// </summary>
        public Vector3 Size
        {
            get
            {
                return coreDoorOrWin.Size;
            }
            set
            {
                coreDoorOrWin.Size = value;
            }
        }

        /// <summary>
        /// Applies to both the selection cube's collider and the model's BoxCollider; a model built
        /// after this call is not touched here.
        /// </summary>
        public bool EnableCollide
        {
            get
            {
                return mEnableCollide;
            }
            set
            {
                mEnableCollide = value;
                if (mSelectCubeCollider != null)
                {
                    mSelectCubeCollider.enabled = mEnableCollide;
                }
                if (realObject != null)
                {
                    Collider col = realObject.GetComponent<BoxCollider>();
                    if (col)
                    {
                        col.enabled = value;
                    }
                }
            }
        }

        /// <summary>
        /// True only when the hinge controller has exactly one child. A missing controller, no
        /// children or two or more children all count as not single. It relies on realObject being
        /// built, because GetOpenController dereferences it.
        /// </summary>
        bool IsSingleOpen
        {
            get
            {
                Transform trans = GetOpenController();
                if (trans == null)
                {
                    return false;
                }
                if (trans.childCount == 1)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The getter reads the built model's world rotation, so realObject must exist; the setter
        /// only stores mRot.
        /// </summary>
        public Quaternion Rot
        {
            get
            {
                return realObject.transform.rotation;
            }
            set
            {
                mRot = value;
            }
        }

        /// <summary>
        /// Assigning the current id does nothing. A new id destroys the model and the placeholder
        /// and clears bundleObj and the callback flag, so the next BaseBuild looks up and requests
        /// the new bundle instead of reusing the old one.
        /// </summary>
        public string BundleID
        {
            get
            {
                return bundleId;
            }
            set
            {
                if (!value.Equals(bundleId))
                {
                    bundleId = value;
                    CoreDoorOrWin.BundleId = bundleId;
                    regBundleCallback = false;
                    bundleObj = null;
                    GameObject.Destroy(realObject);
                    GameObject.Destroy(dumpObject);
                }
            }
        }

        public Vector3 InclineDir
        {
            get
            {
                return coreDoorOrWin.InclineDir;
            }
        }

        /// <summary>
        /// The core's flag is what the getter returns and what BaseBuild passes on, while mIsWindow
        /// is kept alongside it.
        /// </summary>
        public bool IsWindow
        {
            get
            {
                return CoreDoorOrWin.IsWindow;
            }
            set
            {
                mIsWindow = value;
                CoreDoorOrWin.IsWindow = value;
            }
        }

        /// <summary>
        /// Moving to another wall runs in a fixed order: detach from the old wall, restore the
        /// unrotated pose, read the position while the old wall is still set, then register with
        /// the new wall. After that the offset is recomputed against the new start corner and
        /// FitWall runs. Assigning null leaves the object detached with its current transform.
        /// </summary>
        public Wall AttachWall
        {
            get
            {
                return mWall;
            }
            set
            {
                if (mWall != null)
                {
                    Wall orgWall = mWall;
                    orgWall.doorOrWinList.Remove(this);
                    orgWall.CoreWall.RemoveDoorOrWin(coreDoorOrWin);
                }

                // Brings pivots and icons back to their recorded rest pose before the wall
                // changes, so FitWall does not start from an opened or flipped leaf.
                if (mInitOrgRot)
                {
                    ResetRotAboutOpenDir();
                }
                // Must run before mWall changes: the getter syncs the core from the transform, and
                // re-assigning below measures the offset from the new wall's start corner.
                Vector3 orgPos = Position;
                mWall = value;
                if (mWall == null)
                {
                    return;
                }
                mWall.CoreWall.AddDoorOrWin(CoreDoorOrWin);
                mWall.doorOrWinList.Add(this);
                CoreDoorOrWin.AttachWall = mWall.CoreWall;
                // Marks the recorded rotations as stale for the new wall; until InitOpenOrgDirInfo
                // runs again, ResetRotAboutOpenDir and the Build that follows skip the restore.
                mInitOrgRot = false;
                Position = orgPos;
                FitWall();

                // Records the freshly fitted pose as the rest pose. Resetting to it straight away
                // mainly stops and disables any open/close animator.
                if (realObject != null)
                {
                    InitOpenOrgDirInfo();
                    ResetRotAboutOpenDir();
                }
            }
        }

        public bool HasAnimation
        {
            get
            {
                return hasOpenCloseAnim;
            }
        }

        /// <summary>
        /// Indexes mSingleOpenDirList (0-3) for one-leaf models or mDoubleOpenDirList (0-1)
        /// otherwise. The setter neither clamps nor applies it, so a value of 2 or more on a
        /// two-leaf model makes GetOpenDirByIndex throw an IndexOutOfRangeException.
        /// </summary>
        public int CurOpenDirIndex
        {
            get
            {
                return mCurOpenDirIndex;
            }
            set
            {
                mCurOpenDirIndex = value;
            }
        }

        public static int DefaultOpenDirIndex = 0;
        #endregion

        #region private vars
        private bool mInitOrgRot = false;
        /// <summary>
        /// The order of these arrays defines what each CurOpenDirIndex value means; ChangeOpenDir
        /// cycles through them and saved "dirIdx" values refer to them.
        /// </summary>
        OpenDir[] mSingleOpenDirList = new OpenDir[] { OpenDir.TOP_LEFT, OpenDir.TOP_RIGHT, OpenDir.BOTTOM_LEFT, OpenDir.BOTTOM_RIGHT };
        OpenDir[] mDoubleOpenDirList = new OpenDir[] { OpenDir.TOP, OpenDir.BOTTOM };
        int mCurOpenDirIndex = DefaultOpenDirIndex;

        /// <summary>
        /// False means a load position is pending in mLoadPos. Clone, LoadJson and the memento set
        /// it, and Build applies it once, taking y from the parent.
        /// </summary>
        private bool mInitLoadInfo = true;
        private Vector3 mLoadPos = Vector3.zero;

        private float mSuspendPercent = DefaultSuspendPercent;
        private bool mIsWindow = DefaultIsWindow;

        private bool mClosed = DefaultIsClosed;
        /// <summary>
        /// Rest rotations captured by InitOpenOrgDirInfo and put back by ResetRotAboutOpenDir; they
        /// are only meaningful while mInitOrgRot is true.
        /// </summary>
        private Quaternion mParentOrgRot;
        private Quaternion mLeftPivotOrgRot;
        private Quaternion mRightPivotOrgRot;
        private Quaternion mBodyOrgRot;

        private Quaternion mIconAOrgRot;
        private Quaternion mIconPrefabOrgRot;

        private Quaternion mRot;
        private Wall mWall;

        private GameObject mIconA;
        private GameObject mIconB;
        private Renderer mIconBRender;
        private GameObject mIconPrefab;

        private bool mEnableCollide;

        TorveLin.Core_DoorOrWindow coreDoorOrWin;

        /// <summary>
        /// Each hinge pivot's x position as a fraction of the bundle's width. SetScaleToObj
        /// multiplies it by the current Size.x: a pivot at -0.45 in a 0.9 wide bundle gives -0.5,
        /// which becomes -0.6 when the width is 1.2.
        /// </summary>
        float leftXRatio;
        float rightXRatio;

        /// <summary>
        /// Renderers under the model, not counting the model root; Show and AfterSetup switch these
        /// on and off.
        /// </summary>
        Renderer[] renderArray;

        /// <summary>
        /// Set only when one Animator in the model has clips named by openAnimName and
        /// closeAnimName. It decides whether opening plays clips or rotates pivots, and which flips
        /// SetOpenDir applies.
        /// </summary>
        private bool hasOpenCloseAnim = false;
        private Animator animator_OpenClose;
        string openAnimName = "Auto_Open";
        string closeAnimName = "Auto_Close";

        private float mOffSet;

        private Vector3 mPosition;

        /// <summary>
        /// Created in Awake as a child primitive. Its renderer shows selection in perspective view
        /// and its BoxCollider is what EnableCollide and SetPickEnabled act on.
        /// </summary>
        private GameObject mSelectCube;
        private Renderer mSelectCubeRender;
        private BoxCollider mSelectCubeCollider;
        #endregion

        #region private props
        /// <summary>
        /// Creates the core on first access. Members that read the coreDoorOrWin field directly
        /// (Size, InclineDir, parts of Position, BaseBuild and SaveJson) rely on this getter having
        /// run first.
        /// </summary>
        public TorveLin.Core_DoorOrWindow CoreDoorOrWin
        {
            get
            {
                if (coreDoorOrWin == null)
                {
                    coreDoorOrWin = new TorveLin.Core_DoorOrWindow();
                }
                return coreDoorOrWin;
            }
        }
        #endregion

        #region unity callbacks
        /// <summary>
        /// Builds the selection cube once: a hidden primitive using the shared selection material,
        /// tinted RGB (47,169,255)/255 at 0.8 alpha and parented to this object. Its collider stays
        /// active for picking while the renderer is off.
        /// </summary>
        void Awake()
        {
            if (mSelectCube == null)
            {
                mSelectCube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                mSelectCube.name = "selectCube";
                mSelectCubeRender = mSelectCube.GetComponent<Renderer>();
                mSelectCubeRender.material = DefaultResources.SeletedMatieral;
                mSelectCubeRender.material.color = new Color(47f / 255f, 169f / 255f, 1, 0.8f);
                mSelectCube.transform.parent = this.transform;
                mSelectCubeRender.enabled = false;
                mSelectCubeCollider = mSelectCube.GetComponent<BoxCollider>();
            }
        }
        #endregion

        #region IObject
        public override IMemento CreateMemento()
        {
            DoorOrWindowMemento mem = new DoorOrWindowMemento(this);
            return mem;
        }

        /// <summary>
        /// mem must be a DoorOrWindowMemento; any other type makes the cast null and the call to
        /// Restore throws.
        /// </summary>
        public override void RestoreMemento(IMemento mem)
        {
            DoorOrWindowMemento dmem = mem as DoorOrWindowMemento;
            dmem.Restore(this);
        }

        protected override void BeforeParentChanged()
        {

        }

        /// <summary>
        /// The parent must be a FloorPlan: the transform moves under its doorOrWindowRoot and the
        /// object joins its doorOrWindowList, which Clear removes it from again.
        /// </summary>
        protected override void NotifyParentChanged()
        {
            if (parentObject != null)
            {
                FloorPlan plan = ParentObject as FloorPlan;
                this.transform.parent = plan.doorOrWindowRoot;
                plan.doorOrWindowList.Add(this);
            }
        }
        #endregion

        #region public functions
        /// <summary>
        /// Start and end both lie on the wall's direction line, so the result equals the normalized
        /// wall direction; mWall must be set.
        /// </summary>
        public Vector3 GetDirection()
        {
            Vector3 dir = GetEndPos() - GetStartPos();
            dir.Normalize();
            return dir;
        }

        /// <summary>
        /// Half the width back from the centre along the wall: a centre at (5,0,0) on a +x wall
        /// with Size.x 0.9 gives (4.55,0,0).
        /// </summary>
        public Vector3 GetStartPos()
        {
            Vector3 startToEnd = mWall.GetDirection();
            Vector3 center = this.gameObject.transform.position;

            Vector3 finalPos = center - startToEnd * Size.x / 2;
            return finalPos;
        }

        public Vector3 GetEndPos()
        {
            Vector3 startToEnd = mWall.GetDirection();
            Vector3 center = this.gameObject.transform.position;

            Vector3 finalPos = center + startToEnd * Size.x / 2;
            return finalPos;
        }

        /// <summary>
        /// Recomputes the position from the wall's start corner plus the stored offset, so the
        /// object follows a wall that has moved or changed direction, then re-fits the model and
        /// icon.
        /// </summary>
        public void Refresh()
        {
            Vector3 dir = mWall.GetDirection();

            // Zeroes the local y before the Position assignment below, so the object stays on the
            // floor.
            Util.KeepLocalYAxisIsZero(this.gameObject); //fit floor

            Position = mWall.StartCorner.Position + dir * mOffSet;
            FitWall();
        }

        /// <summary>
        /// Without an animator the pivots turn by a relative 90 degrees, so Open must alternate
        /// with Close; calling it twice swings a leaf another 90 degrees. Build avoids this by
        /// resetting the pose first.
        /// </summary>
        public void Open()
        {
            mClosed = false;
            _Open();
        }

        /// <summary>
        /// Animated models just play Auto_Open. Otherwise both pivots turn about local up: a
        /// two-leaf model turns RightPiovt +90 and LeftPiovt -90. A one-leaf model picks the sign
        /// from the open direction: for RightPiovt, TOP_LEFT and BOTTOM_RIGHT give +90 and the
        /// other two -90, and LeftPiovt takes the opposite sign in each case.
        /// </summary>
        void _Open()
        {
            Transform trans = GetOpenController();
            // The animator may have been disabled by ResetRotAboutOpenDir, so it is enabled again
            // before playing.
            if (hasOpenCloseAnim)
            {
                animator_OpenClose.enabled = true;
                animator_OpenClose.Play(this.openAnimName);

                return;
            }

            Transform rightPivot = null;
            Transform leftPivot = null;
            if (trans != null)
            {
                rightPivot = trans.FindChild("RightPiovt");
                leftPivot = trans.FindChild("LeftPiovt");
            }

            if (!hasOpenCloseAnim)
            {
                if (rightPivot != null)
                {
                    // With a single leaf, mCurOpenDirIndex must be in 0-3, or the lookup into
                    // mSingleOpenDirList throws.
                    if (trans.childCount == 1)
                    {
                        switch (mSingleOpenDirList[mCurOpenDirIndex])
                        {
                            case OpenDir.TOP_LEFT:
                                rightPivot.Rotate(Vector3.up, 90f, Space.Self);
                                break;

                            case OpenDir.TOP_RIGHT:
                                rightPivot.Rotate(Vector3.up, -90f, Space.Self);
                                break;

                            case OpenDir.BOTTOM_LEFT:
                                rightPivot.Rotate(Vector3.up, -90f, Space.Self);
                                break;

                            case OpenDir.BOTTOM_RIGHT:
                                rightPivot.Rotate(Vector3.up, 90f, Space.Self);
                                break;
                        }
                    }
                    else
                    {
                        rightPivot.Rotate(Vector3.up, 90f, Space.Self);
                    }
                }
                if (leftPivot != null)
                {
                    if (trans.childCount == 1)
                    {
                        switch (mSingleOpenDirList[mCurOpenDirIndex])
                        {
                            case OpenDir.TOP_LEFT:
                                leftPivot.Rotate(Vector3.up, -90f, Space.Self);
                                break;

                            case OpenDir.TOP_RIGHT:
                                leftPivot.Rotate(Vector3.up, 90f, Space.Self);
                                break;

                            case OpenDir.BOTTOM_LEFT:
                                leftPivot.Rotate(Vector3.up, 90f, Space.Self);
                                break;

                            case OpenDir.BOTTOM_RIGHT:
                                leftPivot.Rotate(Vector3.up, -90f, Space.Self);
                                break;
                        }
                    }
                    else
                    {
                        leftPivot.Rotate(Vector3.up, -90f, Space.Self);
                    }
                }
            }
            else
            {
                if (trans.childCount == 1)
                {
                    if (rightPivot != null)
                    {
                        if (trans.childCount == 1)
                        {
                            switch (mSingleOpenDirList[mCurOpenDirIndex])
                            {
                                case OpenDir.TOP_LEFT:
                                    animator_OpenClose.enabled = true;
                                    animator_OpenClose.Play(this.openAnimName);
                                    break;

                                case OpenDir.TOP_RIGHT:
                                    rightPivot.Rotate(Vector3.up, -90f, Space.Self);
                                    break;

                                case OpenDir.BOTTOM_LEFT:
                                    rightPivot.Rotate(Vector3.up, -90f, Space.Self);
                                    break;

                                case OpenDir.BOTTOM_RIGHT:
                                    animator_OpenClose.enabled = true;
                                    animator_OpenClose.Play(this.openAnimName);
                                    break;
                            }
                        }
                        else
                        {
                            rightPivot.Rotate(Vector3.up, 90f, Space.Self);
                        }
                    }
                    if (leftPivot != null)
                    {
                        if (trans.childCount == 1)
                        {
                            switch (mSingleOpenDirList[mCurOpenDirIndex])
                            {
                                case OpenDir.TOP_LEFT:
                                    animator_OpenClose.enabled = true;
                                    animator_OpenClose.Play(this.openAnimName);
                                    break;

                                case OpenDir.TOP_RIGHT:
                                    leftPivot.Rotate(Vector3.up, 90f, Space.Self);
                                    break;

                                case OpenDir.BOTTOM_LEFT:
                                    leftPivot.Rotate(Vector3.up, 90f, Space.Self);
                                    break;

                                case OpenDir.BOTTOM_RIGHT:
                                    animator_OpenClose.enabled = true;
                                    animator_OpenClose.Play(this.openAnimName);
                                    break;
                            }
                        }
                        else
                        {
                            leftPivot.Rotate(Vector3.up, -90f, Space.Self);
                        }
                    }
                }
                else
                {
                    animator_OpenClose.enabled = true;
                    animator_OpenClose.Play(this.openAnimName);
                }
            }
        }

        /// <summary>
        /// Uses the same preconditions as Open; for pivot-driven models each Close undoes one
        /// earlier Open.
        /// </summary>
        public void Close()
        {
            mClosed = true;
            _Close();
        }

        /// <summary>
        /// Mirrors _Open with every sign reversed: a two-leaf model turns RightPiovt -90 and
        /// LeftPiovt +90, and one-leaf cases invert their per-direction sign, so an Open followed
        /// by a Close returns each pivot to where it was.
        /// </summary>
        void _Close()
        {
            Transform trans = GetOpenController();
            if (hasOpenCloseAnim)
            {
                animator_OpenClose.enabled = true;
                animator_OpenClose.Play(this.closeAnimName);
                return;
            }
            Transform rightPivot = null;
            Transform leftPivot = null;
            if (trans != null)
            {
                rightPivot = trans.FindChild("RightPiovt");
                leftPivot = trans.FindChild("LeftPiovt");
            }
            if (!hasOpenCloseAnim)
            {
                // The pivot names, including the spelling "Piovt", have to match the child names
                // in the bundle prefab exactly, since FindChild looks them up by name.
                if (rightPivot != null)
                {
                    if (trans.childCount == 1)
                    {
                        switch (mSingleOpenDirList[mCurOpenDirIndex])
                        {
                            case OpenDir.TOP_LEFT:
                                rightPivot.Rotate(Vector3.up, -90f, Space.Self);
                                break;

                            case OpenDir.TOP_RIGHT:
                                rightPivot.Rotate(Vector3.up, 90f, Space.Self);
                                break;

                            case OpenDir.BOTTOM_LEFT:
                                rightPivot.Rotate(Vector3.up, 90f, Space.Self);
                                break;

                            case OpenDir.BOTTOM_RIGHT:
                                rightPivot.Rotate(Vector3.up, -90f, Space.Self);
                                break;
                        }
                    }
                    else
                    {
                        rightPivot.Rotate(Vector3.up, -90f, Space.Self);
                    }
                }
                if (leftPivot != null)
                {
                    if (trans.childCount == 1)
                    {
                        switch (mSingleOpenDirList[mCurOpenDirIndex])
                        {
                            case OpenDir.TOP_LEFT:
                                leftPivot.Rotate(Vector3.up, 90f, Space.Self);
                                break;

                            case OpenDir.TOP_RIGHT:
                                leftPivot.Rotate(Vector3.up, -90f, Space.Self);
                                break;

                            case OpenDir.BOTTOM_LEFT:
                                leftPivot.Rotate(Vector3.up, -90f, Space.Self);
                                break;

                            case OpenDir.BOTTOM_RIGHT:
                                leftPivot.Rotate(Vector3.up, 90f, Space.Self);
                                break;
                        }
                    }
                    else
                    {
                        leftPivot.Rotate(Vector3.up, 90f, Space.Self);
                    }
                }
            }
            else
            {
                animator_OpenClose.enabled = true;
                if (trans.childCount == 1)
                {
                    if (rightPivot != null)
                    {
                        switch (mSingleOpenDirList[mCurOpenDirIndex])
                        {
                            case OpenDir.TOP_LEFT:
                                animator_OpenClose.Play(this.closeAnimName);
                                break;

                            case OpenDir.TOP_RIGHT:
                                rightPivot.Rotate(Vector3.up, 90f, Space.Self);
                                break;

                            case OpenDir.BOTTOM_LEFT:
                                rightPivot.Rotate(Vector3.up, 90f, Space.Self);
                                break;

                            case OpenDir.BOTTOM_RIGHT:
                                animator_OpenClose.Play(this.closeAnimName);
                                break;
                        }
                    }
                    if (leftPivot != null)
                    {
                        switch (mSingleOpenDirList[mCurOpenDirIndex])
                        {
                            case OpenDir.TOP_LEFT:
                                animator_OpenClose.Play(this.closeAnimName);
                                break;

                            case OpenDir.TOP_RIGHT:
                                leftPivot.Rotate(Vector3.up, -90f, Space.Self);
                                break;

                            case OpenDir.BOTTOM_LEFT:
                                leftPivot.Rotate(Vector3.up, -90f, Space.Self);
                                break;

                            case OpenDir.BOTTOM_RIGHT:
                                animator_OpenClose.Play(this.closeAnimName);
                                break;
                        }
                    }
                }
                else
                {
                    animator_OpenClose.Play(this.closeAnimName);
                }
            }
        }

        /// <summary>
        /// Runs at most once per built model. It needs realObject because IsSingleOpen inspects the
        /// model's controller to choose the one-leaf or two-leaf icon prefab. Both prefabs must
        /// contain the "SingleA"/"DoubleA" and "CubeMaster" children, or the gameObject lookups
        /// throw.
        /// </summary>
        void InitIcon()
        {
            if (mIconPrefab == null && realObject != null)
            {
                if (IsSingleOpen)
                {
                    mIconPrefab = UnityEngine.Object.Instantiate(DefaultResources.DoorOrWinSingleIconPrefab) as GameObject;
                    mIconA = mIconPrefab.transform.FindChild("SingleA").gameObject;
                    mIconB = mIconPrefab.transform.FindChild("CubeMaster").gameObject;
                }
                else
                {
                    mIconPrefab = UnityEngine.Object.Instantiate(DefaultResources.DoorOrWinDoubleIconPrefab) as GameObject;
                    mIconA = mIconPrefab.transform.FindChild("DoubleA").gameObject;
                    mIconB = mIconPrefab.transform.FindChild("CubeMaster").gameObject;
                }
                mIconBRender = mIconB.GetComponent<Renderer>();
                // Floats the icon 0.2 above the top of the wall, so a 2.8 wall puts it 3.0 above
                // the core position.
                mIconPrefab.transform.position = CoreDoorOrWin.Position + new Vector3(0, CoreDoorOrWin.AttachWall.Height + 0.2f, 0);
                mIconPrefab.transform.rotation = this.gameObject.transform.rotation;
                mIconPrefab.transform.parent = this.transform;
                mSelectCube.transform.parent = this.transform;
                // The icon is visible only while the main camera is orthographic; Switch3D flips
                // it later when the view changes.
                mIconPrefab.SetActive(Global.mainCamera.orthographic);
                mSelectCube.transform.localPosition = Vector3.zero;
            }
        }

        /// <summary>
        /// Lets the core compute rotation, position and incline, then applies them. Until InitIcon
        /// has created the icon, only the core is updated and no transform moves.
        /// </summary>
        void FitWall()
        {
            CoreDoorOrWin.CalTransInfo();
            if (mIconPrefab != null)
            {
                Quaternion rot = CoreDoorOrWin.Rotation;
                this.transform.position = CoreDoorOrWin.Position;
                mIconPrefab.transform.rotation = rot;

                mIconPrefab.transform.position = CoreDoorOrWin.Position + new Vector3(0, CoreDoorOrWin.AttachWall.Height + 0.2f, 0);
                // Icon B is scaled to width by (wall thickness + 0.2) by height: a 0.9 wide, 2.1
                // high door in a 0.24 wall gives (0.9, 0.44, 2.1). Icon A is width by width, so a
                // swing mark stays square.
                Vector3 size = CoreDoorOrWin.Size;
                float thick = CoreDoorOrWin.AttachWall.Thick + 0.2f;
                mIconB.transform.localScale = new Vector3(size.x, thick, size.y);
                mIconA.transform.localScale = new Vector3(size.x, size.x, 1f);

                mSelectCube.transform.rotation = rot;

                // A selection cube thinner than the wall would be hidden inside it, so its depth
                // grows to the wall thickness plus 0.2.
                if (size.z < CoreDoorOrWin.AttachWall.Thick)
                {
                    size.z = CoreDoorOrWin.AttachWall.Thick + 0.2f;
                }
                mSelectCube.transform.localScale = size;
                // The cube's centre sits at half the height plus the suspension lift: height 1.2,
                // wall 2.8 and percent 0.2 give 0.6 + 0.56 = 1.16.
                mSelectCube.transform.localPosition = new Vector3(0, size.y / 2 + CoreDoorOrWin.AttachWall.Height * SuspendPercent, 0);

                if (realObject != null)
                {
                    realObject.transform.rotation = rot;
                    Vector3 pos = Vector3.zero;
                    pos.y = CoreDoorOrWin.AttachWall.Height * SuspendPercent;
                    realObject.transform.localPosition = pos;

                    // On an inclined wall, model and cube also turn about the wall's direction by
                    // the core's angle. Their local positions are then replaced by the core's
                    // incline offset, with the cube moved half its height along InclineDir.
                    if (CoreDoorOrWin.RotateWallAxisAngle != 0)
                    {
                        realObject.transform.Rotate(CoreDoorOrWin.AttachWall.GetDirection(), CoreDoorOrWin.RotateWallAxisAngle, Space.World);
                        realObject.transform.localPosition = CoreDoorOrWin.InclineOffSet;

                        mSelectCube.transform.Rotate(CoreDoorOrWin.AttachWall.GetDirection(), CoreDoorOrWin.RotateWallAxisAngle, Space.World);
                        mSelectCube.transform.localPosition = CoreDoorOrWin.InclineOffSet + CoreDoorOrWin.InclineDir * size.y / 2;
                    }
                }
            }
        }

        /// <summary>
        /// Snapshot of the user-editable settings; SetDecorateParam takes the same set back.
        /// </summary>
        public DoorOrWinDecorateParam GetDecorateParam()
        {
            return new DoorOrWinDecorateParam()
            {
                IsClosed = IsClosed,
                OpenDirIndex = mCurOpenDirIndex,
                SuspendPercent = SuspendPercent,
                IsWindow = IsWindow,
                BundleID = BundleID,
                Size = CoreDoorOrWin.Size
            };
        }

        /// <summary>
        /// The closed flag and the direction index are stored without applying rotations, and a
        /// changed bundle id destroys the current model. Nothing here calls Build or FitWall.
        /// </summary>
        public void SetDecorateParam(DoorOrWinDecorateParam param)
        {
            mClosed = param.IsClosed;
            mCurOpenDirIndex = param.OpenDirIndex;
            SuspendPercent = param.SuspendPercent;
            IsWindow = param.IsWindow;
            BundleID = param.BundleID;
            Size = param.Size;
        }

        /// <summary>
        /// Layer 2 is Unity's built-in Ignore Raycast layer and 0 is Default, so disabling picking
        /// hides the selection cube from raycasts.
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
                mSelectCube.layer = 2;
            }
        }
        #endregion

        #region IEditable
        /// <summary>
        /// Tints every material on this object's own renderer and on icon B, but not the built
        /// model. Reading Renderer.materials gives per-renderer material instances, so the shared
        /// assets are left alone.
        /// </summary>
        public void SetColor(Color color)
        {
            Renderer r = this.GetComponent<Renderer>();
            if (r != null)
            {
                Material[] allMaterial = r.materials;
                for (int i = 0; i < allMaterial.Length; i++)
                {
                    allMaterial[i].color = color;
                }
            }

            if (mIconPrefab != null)
            {
                r = mIconB.GetComponent<Renderer>();
                if (r != null)
                {
                    Material[] allMaterial = r.materials;
                    for (int i = 0; i < allMaterial.Length; i++)
                    {
                        allMaterial[i].color = color;
                    }
                }
            }
        }

        /// <summary>
        /// Returns early when nothing changes. Otherwise it toggles the model's renderers and the
        /// icon; the selection cube's renderer is left to OnSelect and OnDeselect.
        /// </summary>
        public void Show(bool bShow)
        {
            if (bShow == isShown)
            {
                return;
            }
            if (renderArray != null)
            {
                int length = renderArray.Length;
                for (int i = 0; i < length; ++i)
                {
                    renderArray[i].enabled = bShow;
                }
            }
            isShown = bShow;
            if (mIconPrefab != null)
            {
                mIconPrefab.SetActive(bShow);
            }
        }
        #endregion

        #region IDecorateable
        /// <summary>
        /// true shows the 3D model and hides the icon; false does the reverse. Hidden objects skip
        /// everything, including the selection refresh. Re-running OnSelect or OnDeselect
        /// afterwards matches the cube's visibility to the new camera mode.
        /// </summary>
        public void Switch3D(bool flag)
        {
            if (!IsShown)
            {
                return;
            }
            if (inited)
            {
                if (flag)
                {
                    if (realObject)
                    {
                        realObject.SetActive(true);
                        // Re-activating a GameObject restarts its Animator, so an open animated
                        // model replays Auto_Open to get back to the open pose.
                        if (!mClosed)
                        {
                            if (hasOpenCloseAnim)
                            {
                                animator_OpenClose.Play(openAnimName);
                            }
                        }
                        mIconPrefab.SetActive(false);
                    }
                }
                else
                {
                    if (realObject)
                    {
                        realObject.SetActive(false);
                        mIconPrefab.SetActive(true);
                    }
                }
            }

            if (selected)
            {
                OnSelect();
            }
            else
            {
                OnDeselect();
            }
        }
        #endregion

        #region build
        /// <summary>
        /// Tracks the bundle load: progress fades the placeholder in, success swaps the placeholder
        /// for the real build, and an error turns the placeholder red.
        /// </summary>
        protected override void BundleCallback(BundleState state, float prog, string msg)
        {
            if (state == BundleState.Progress)
            {
                Color color = bundleObj.color;
                // Alpha runs from 0.15 at the start to 0.9 at completion; halfway (prog 0.5) gives
                // 0.525.
                color.a = 0.15f + prog * 0.75f;
                dumpMaterial.color = color;
            }
            // Re-applies selection after the build so the new model and icon show the highlighted
            // state.
            if (state == BundleState.Successed)
            {
                if (dumpObject)
                {
                    dumpObject.transform.parent = null;
                    GameObject.Destroy(dumpObject);
                    dumpObject = null;
                }

                Build();
                if (selected)
                {
                    OnSelect();
                }
            }
            if (state == BundleState.Error)
            {
                Color color = Color.red;
                color.a = 0.15f + prog * 0.75f;
                dumpMaterial.color = color;
            }
        }

        public override void OnSelect()
        {
            if (mIconBRender != null)
            {
                mIconBRender.material = mSelectCubeRender.material;
            }
            selected = true;
            if (!Global.mainCamera.orthographic)
            {
                mSelectCubeRender.enabled = true;
            }
        }

        public override void OnDeselect()
        {
            if (mIconBRender != null)
            {
                mIconBRender.material = DefaultResources.WallLoadingMaterial;
            }
            selected = false;
            if (!Global.mainCamera.orthographic)
            {
                mSelectCubeRender.enabled = false;
            }
        }

        /// <summary>
        /// Does nothing once inited. An unknown bundle id leaves a placeholder and stays uninited.
        /// A bundle still loading is requested once, registers BundleCallback once and shows the
        /// placeholder. A ready bundle replaces the placeholder with the prefab, feeds the core,
        /// creates the icon and sets inited.
        /// </summary>
        void BaseBuild()
        {
            if (inited)
            {
                return;
            }
            if (bundleObj == null)
            {
                BundleObj obj = BundleLibrary.Instance.FindOrCreateBundleObj(bundleId, BundleType.WallPrefab);
                if (obj == null)
                {
                    Debug.LogWarning(bundleId + " not found in BundleLibrary!");
                    SetupDumpObject();
                    inited = false;
                    return;
                }
                bundleObj = obj;
            }

            if (!bundleObj.ready)
            {
                if (!bundleObj.request)
                {
                    BundleLibrary.Instance.AddBundleRequest(bundleId);
                }
                // A second call while the bundle is still loading returns here, so the placeholder
                // is set up only on the first call.
                if (!regBundleCallback)
                {
                    bundleObj.AddCallback(BundleCallback);
                    regBundleCallback = true;
                }
                else
                {
                    return;
                }

                SetupDumpObject();
            }
            else
            {
                if (dumpObject)
                {
                    dumpObject.transform.parent = null;
                    GameObject.Destroy(dumpObject);
                    dumpObject = null;
                }

                // The pivot ratios and the core's bundle size must be set before FitWall and
                // SetScaleToObj run in Build, since both read them.
                SetupPrefabObject();

                InitLeftAndRightXRatio();
                coreDoorOrWin.BundleSize = bundleObj.size;
                coreDoorOrWin.IsWindow = IsWindow;
                InitIcon();
                inited = true;
            }
        }

        /// <summary>
        /// Ratios come from the bundle prefab rather than the scaled instance, so they describe the
        /// unscaled layout. The Controller is searched first at the top level and then under Body,
        /// as in GetOpenController. A bundle width of zero yields infinite or NaN ratios.
        /// </summary>
        void InitLeftAndRightXRatio()
        {
            if (bundleObj == null || bundleObj.prefab == null)
            {
                return;
            }
            Transform trans = bundleObj.prefab.transform.FindChild("Controller");
            if (trans == null)
            {
                Transform tmp = bundleObj.prefab.transform.FindChild("Body");
                if (tmp != null)
                {
                    trans = tmp.transform.FindChild("Controller");
                }
            }
            if (trans == null)
            {
                return;
            }
            Transform left = trans.FindChild("LeftPiovt");
            Transform right = trans.FindChild("RightPiovt");
            if (left != null)
            {
                leftXRatio = left.localPosition.x / this.BundleObj.size.x;
            }
            if (right != null)
            {
                rightXRatio = right.localPosition.x / this.BundleObj.size.x;
            }
        }

        /// <summary>
        /// Each step relies on the one before. Resetting first means the rest pose recorded later
        /// is unrotated and an earlier Open does not add to this one. The pending load position is
        /// applied once, then build, icon and fit run. Last come recording the rest pose, applying
        /// the open direction, opening if needed and scaling.
        /// </summary>
        public override void Build()
        {
            ResetRotAboutOpenDir();

            if (!mInitLoadInfo)
            {
                mInitLoadInfo = true;
                Vector3 parentPos = ParentObject.transform.position;
                // The loaded position keeps its x and z but takes the parent's current y, so the
                // object sits at the floor plan's height.
                mLoadPos.y = parentPos.y;
                Position = mLoadPos;
            }
            BaseBuild();
            InitIcon();
            FitWall();

            // Everything below needs the real model; while only the placeholder exists, Build
            // stops after the fit.
            if (realObject != null)
            {
                InitOpenOrgDirInfo();
                SetOpenDir(GetOpenDirByIndex(mCurOpenDirIndex));
                if (!IsClosed)
                {
                    if (realObject != null)
                    {
                        // Animated models are opened at unit scale; SetScaleToObj then applies the
                        // core's scale afterwards.
                        realObject.transform.localScale = Vector3.one;
                    }
                    Open();
                }
                SetScaleToObj();
            }
            BuildAfterCallback();
        }

        /// <summary>
        /// Depth-first collection over all children, including inactive ones, since GetChild lists
        /// them all; the renderer on trans itself is not included.
        /// </summary>
        List<Renderer> GetAllRendersInChildren(Transform trans)
        {
            int childCount = trans.childCount;
            List<Renderer> ret = new List<Renderer>();
            for (int i = 0; i < childCount; ++i)
            {
                Transform temp = trans.GetChild(i);
                Renderer defRenderer = temp.GetComponent<Renderer>();
                if (defRenderer != null)
                {
                    ret.Add(defRenderer);
                }
                if (temp.childCount != 0)
                {
                    ret.AddRange(GetAllRendersInChildren(temp));
                }
            }
            return ret;
        }

        /// <summary>
        /// Runs after the model exists. renderArray skips the root, while cachedRenderers comes
        /// from GetComponentsInChildren(true) and so includes the root and inactive children. New
        /// renderers take the current shown state, so an object hidden before loading stays hidden.
        /// </summary>
        protected override void AfterSetup()
        {
            if (realObject)
            {
                renderArray = GetAllRendersInChildren(realObject.transform).ToArray();
                Renderer[] renderers = realObject.GetComponentsInChildren<Renderer>(true);
                cachedRenderers = new RendererWrapper[renderers.Length];
                for (int i = 0; i < cachedRenderers.Length; ++i)
                {
                    cachedRenderers[i] = new RendererWrapper();
                    cachedRenderers[i].Init(renderers[i]);
                }
                if (renderArray != null)
                {
                    int length = renderArray.Length;
                    for (int i = 0; i < length; ++i)
                    {
                        renderArray[i].enabled = isShown;
                    }
                }
                InitOpenCloseAnim();
            }
            if (selected)
            {
                OnSelect();
            }
            BuildAfterCallback();
        }

        /// <summary>
        /// A model counts as animated once clips named Auto_Open and Auto_Close have both been
        /// seen; the Animator being scanned when the pair completes becomes animator_OpenClose.
        /// </summary>
        void InitOpenCloseAnim()
        {
            Animator[] itemArray = realObject.GetComponentsInChildren<Animator>();
            bool hasOpenAnim = false;
            bool hasCloseAnim = false;
            for (int i = 0; i < itemArray.Length; ++i)
            {
                Animator temp = itemArray[i];
                RuntimeAnimatorController controller = temp.runtimeAnimatorController;
                AnimationClip[] clipArray = controller.animationClips;
                for (int j = 0; j < clipArray.Length; ++j)
                {
                    if (clipArray[j].name.Equals(closeAnimName))
                    {
                        hasCloseAnim = true;
                    }
                    else if (clipArray[j].name.Equals(openAnimName))
                    {
                        hasOpenAnim = true;
                    }
                    if (hasOpenAnim && hasCloseAnim)
                    {
                        animator_OpenClose = temp;
                        hasOpenCloseAnim = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the core's scale onto obj; prefab is not read.
        /// </summary>
        void SetScaleToMeshObj(GameObject obj, GameObject prefab)
        {
            obj.transform.localScale = CoreDoorOrWin.Scale;
        }

        /// <summary>
        /// With a hinge controller, the pivots and every non-Controller child of Body get the
        /// core's scale, and the pivots move to width times their recorded ratio. Without a
        /// controller the whole model is scaled instead.
        /// </summary>
        void SetScaleToObj()
        {
            Transform trans = GetOpenController();
            if (trans != null)
            {
                Transform left = trans.FindChild("LeftPiovt");
                Transform right = trans.FindChild("RightPiovt");
                if (left != null)
                {
                    left.transform.localScale = CoreDoorOrWin.Scale;
                }
                if (right != null)
                {
                    right.transform.localScale = coreDoorOrWin.Scale;
                }
                if (left != null)
                {
                    Vector3 pos = left.localPosition;
                    pos.x = Size.x * leftXRatio;
                    left.localPosition = pos;
                }
                if (right != null)
                {
                    Vector3 pos = right.localPosition;
                    pos.x = Size.x * rightXRatio;
                    right.localPosition = pos;
                }

                if (realObject != null)
                {
                    Transform body = realObject.transform.FindChild("Body");
                    if (body != null)
                    {
                        int childCounter = body.transform.childCount;
                        for (int i = 0; i < childCounter; ++i)
                        {
                            Transform chd = body.GetChild(i);
                            // The Controller is skipped because its pivots were already scaled
                            // above, and scaling it as well would scale the leaves twice.
                            if (chd.name != "Controller")
                            {
                                chd.localScale = CoreDoorOrWin.Scale;
                            }
                        }
                    }
                }
            }
            else if (realObject != null)
            {
                // Models without a hinge controller are scaled as one piece.
                realObject.transform.localScale = CoreDoorOrWin.Scale;
            }
        }

        Transform GetOpenController()
        {
            return GetOpenController(realObject);
        }

        /// <summary>
        /// Returns the "Controller" child of obj, or the one under "Body", or null; obj itself must
        /// not be null.
        /// </summary>
        Transform GetOpenController(GameObject obj)
        {
            Transform open = obj.transform.FindChild("Controller");
            if (open == null)
            {
                Transform trans = obj.transform.FindChild("Body");
                if (trans != null)
                {
                    open = trans.FindChild("Controller");
                }
            }
            return open;
        }

        /// <summary>
        /// Does nothing until a rest pose has been recorded or while no model exists. Otherwise it
        /// puts the model root, both pivots and, when a controller exists, the icon parts back to
        /// their recorded local rotations.
        /// </summary>
        void ResetRotAboutOpenDir()
        {
            if (!mInitOrgRot)
            {
                return;
            }
            if (realObject == null)
            {
                return;
            }

            // An enabled Animator rewrites the pivot transforms on its next update, so it is
            // stopped and disabled before the rotations are restored.
            if (hasOpenCloseAnim)
            {
                animator_OpenClose.Stop();
                animator_OpenClose.enabled = false;
            }

            Transform trans = GetOpenController();
            realObject.transform.localRotation = mParentOrgRot;
            if (trans)
            {
                Transform left = trans.FindChild("LeftPiovt");
                Transform right = trans.FindChild("RightPiovt");
                if (left != null)
                {
                    left.localRotation = mLeftPivotOrgRot;
                }
                if (right != null)
                {
                    right.localRotation = mRightPivotOrgRot;
                }
                mIconA.transform.localRotation = mIconAOrgRot;
                mIconPrefab.transform.localRotation = mIconPrefabOrgRot;
            }
        }

        /// <summary>
        /// Captures the current local rotations as the rest pose. When a controller exists, mIconA
        /// and mIconPrefab must already be set, which InitIcon ensures in Build.
        /// </summary>
        void InitOpenOrgDirInfo()
        {
            if (realObject == null)
            {
                return;
            }
            Transform trans = GetOpenController();
            mParentOrgRot = realObject.transform.localRotation;
            mBodyOrgRot = bodyObj.transform.localRotation;
            if (trans != null)
            {
                Transform left = trans.FindChild("LeftPiovt");
                Transform right = trans.FindChild("RightPiovt");
                if (left != null)
                {
                    mLeftPivotOrgRot = left.localRotation;
                }
                if (right != null)
                {
                    mRightPivotOrgRot = right.localRotation;
                }
                mIconAOrgRot = mIconA.transform.localRotation;
                mIconPrefabOrgRot = mIconPrefab.transform.localRotation;
            }
            mInitOrgRot = true;
        }

        /// <summary>
        /// Picks the list by leaf count: two children use mDoubleOpenDirList, one uses
        /// mSingleOpenDirList, and no controller or no children fall back to the double list. Three
        /// or more children keep TOP.
        /// </summary>
        OpenDir GetOpenDirByIndex(int index)
        {
            Transform trans = GetOpenController();
            OpenDir orgDir = OpenDir.TOP;
            if (trans != null && trans.childCount != 0)
            {
                if (trans.childCount == 2)
                {
                    orgDir = mDoubleOpenDirList[mCurOpenDirIndex];
                }
                if (trans.childCount == 1)
                {
                    orgDir = mSingleOpenDirList[mCurOpenDirIndex];
                }
            }
            else
            {
                orgDir = mDoubleOpenDirList[mCurOpenDirIndex];
            }
            return orgDir;
        }

        /// <summary>
        /// Starts from the rest pose, then applies the flips for the chosen direction. Pivot models
        /// turn the whole model 180 degrees for BOTTOM, TOP_RIGHT and BOTTOM_RIGHT. Animated models
        /// turn it for TOP, TOP_LEFT and BOTTOM_LEFT, and mirror the controller with a z scale of
        /// -1 for TOP_RIGHT and BOTTOM_LEFT. The icon is flipped to show the swing side.
        /// </summary>
        void SetOpenDir(OpenDir dir)
        {
            ResetRotAboutOpenDir();
            Transform trans = GetOpenController();
            switch (dir)
            {
                case OpenDir.TOP:
                    {
                        if (hasOpenCloseAnim)
                        {
                            realObject.transform.Rotate(Vector3.up, 180.0f, Space.Self);
                        }
                    }
                    break;

                case OpenDir.BOTTOM:
                    {
                        if (!hasOpenCloseAnim)
                        {
                            realObject.transform.Rotate(Vector3.up, 180f, Space.Self);
                        }

                        mIconPrefab.transform.Rotate(Vector3.up, 180f, Space.Self);
                    }
                    break;

                case OpenDir.TOP_LEFT:
                    {
                        if (hasOpenCloseAnim)
                        {
                            realObject.transform.Rotate(Vector3.up, 180f, Space.Self);
                        }
                    }
                    break;

                case OpenDir.TOP_RIGHT:
                    {
                        mIconA.transform.Rotate(Vector3.up, 180f, Space.Self);
                        // On animated models the clips are reused for the mirrored swing by
                        // flipping the controller's z axis instead of turning the model.
                        if (hasOpenCloseAnim)
                        {
                            trans.localScale = new Vector3(1f, 1f, -1f);
                        }
                        else
                        {
                            realObject.transform.Rotate(Vector3.up, 180f, Space.Self);
                        }
                    }
                    break;

                case OpenDir.BOTTOM_LEFT:
                    {
                        mIconA.transform.Rotate(Vector3.up, 180f, Space.Self);
                        mIconPrefab.transform.Rotate(Vector3.up, 180f, Space.Self);
                        if (hasOpenCloseAnim)
                        {
                            realObject.transform.Rotate(Vector3.up, 180f, Space.Self);
                            trans.localScale = new Vector3(1f, 1f, -1f);
                        }
                    }
                    break;

                case OpenDir.BOTTOM_RIGHT:
                    {
                        mIconPrefab.transform.Rotate(Vector3.up, -180f, Space.Self);
                        if (hasOpenCloseAnim)
                        {
                            trans.localScale = new Vector3(1f, 1f, 1f);
                        }
                        else
                        {
                            realObject.transform.Rotate(Vector3.up, 180f, Space.Self);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Moves the index one step and wraps: one leaf goes 0→1→2→3→0 and two leaves go 0→1→0.
        /// SetOpenDir returns to the rest pose, so an open door is opened again to swing in the new
        /// direction.
        /// </summary>
        public void ChangeOpenDir()
        {
            OpenDir dir = OpenDir.TOP;
            if (!IsSingleOpen)
            {
                mCurOpenDirIndex++;
                if (mCurOpenDirIndex == mDoubleOpenDirList.Length)
                {
                    mCurOpenDirIndex = 0;
                }
                dir = mDoubleOpenDirList[mCurOpenDirIndex];
            }
            else
            {
                mCurOpenDirIndex++;
                if (mCurOpenDirIndex == mSingleOpenDirList.Length)
                {
                    mCurOpenDirIndex = 0;
                }
                dir = mSingleOpenDirList[mCurOpenDirIndex];
            }
            SetOpenDir(dir);
            // Open also sets mClosed to false, which leaves the stored state unchanged.
            if (!mClosed)
            {
                Open();
            }
        }

        /// <summary>
        /// Returns two points straddling the wall's centreline at half the wall thickness, on each
        /// side of point.
        /// </summary>
        Vector3[] GetOneSideMeshVertices(Vector3 point, Vector3 dir)
        {
            dir.Normalize();
            float thick = mWall.Thick / 2;

            // Crossing up with a horizontal direction gives a horizontal vector perpendicular to
            // the wall: up × +x = (0,0,-1).
            Vector3 right = Vector3.Cross(Vector3.up, dir);
            right.Normalize();
            Vector3 left = -right;

            Vector3[] temp = new Vector3[2];
            temp.SetValue(point + thick * right, 0);
            temp.SetValue(point + thick * left, 1);
            return temp;
        }

        Rect CalBound(Vector3[] startPoints, Vector3[] endPoints)
        {
            // Both bounds start from the first point, so the else-if is enough: no single value
            // can be below min and above max at once.
            Vector3 min = startPoints[0];
            Vector3 max = startPoints[0];

            for (int i = 0; i < startPoints.Length; i++)
            {
                if (startPoints[i].x < min.x)
                {
                    min.x = startPoints[i].x;
                }
                else if (startPoints[i].x > max.x)
                {
                    max.x = startPoints[i].x;
                }

                if (startPoints[i].z < min.z)
                {
                    min.z = startPoints[i].z;
                }
                else if (startPoints[i].z > max.z)
                {
                    max.z = startPoints[i].z;
                }
            }

            for (int i = 0; i < endPoints.Length; i++)
            {
                if (endPoints[i].x < min.x)
                {
                    min.x = endPoints[i].x;
                }
                else if (endPoints[i].x > max.x)
                {
                    max.x = endPoints[i].x;
                }

                if (endPoints[i].z < min.z)
                {
                    min.z = endPoints[i].z;
                }
                else if (endPoints[i].z > max.z)
                {
                    max.z = endPoints[i].z;
                }
            }

            float width = max.x - min.x;
            float height = max.z - min.z;

            // Rect x and y carry world X and Z, so the rectangle describes the plan view.
            Rect rect = new Rect(min.x, min.z, width, height);
            return rect;
        }
        #endregion

        #region Clear
        /// <summary>
        /// Tears down in order: placeholder and model first, then the bundle callback, wall
        /// membership, the floor plan list and finally the icon. ParentObject must be a FloorPlan,
        /// or the list removal throws.
        /// </summary>
        public override void Clear()
        {
            ClearBeforeCallback();
            if (dumpObject)
            {
                GameObject.Destroy(dumpObject);
                dumpObject = null;
            }

            if (realObject)
            {
                GameObject.Destroy(realObject);
                realObject = null;
            }

            // Unregistering keeps a later bundle completion from calling Build on a cleared
            // object.
            if (regBundleCallback)
            {
                bundleObj.RemoveCallback(BundleCallback);
            }

            if (mWall != null && mWall.CoreWall != null)
            {
                mWall.CoreWall.RemoveDoorOrWin(CoreDoorOrWin);

                Wall aw = AttachWall;
                aw.doorOrWinList.Remove(this);
            }

            inited = false;
            this.transform.parent = null;
            FloorPlan plan = ParentObject as FloorPlan;
            plan.doorOrWindowList.Remove(this);

            if (mIconPrefab != null)
            {
                UnityEngine.Object.Destroy(mIconPrefab);
                mIconPrefab = null;
            }
        }

        public override BaseObject Clone(string cloneId)
        {
            return Clone(cloneId, this.ParentObject);
        }

        /// <summary>
        /// The copy gets the same bundle and settings but is not attached to a wall here. Its
        /// position is passed as a pending load position, which its first Build applies with y
        /// taken from the parent.
        /// </summary>
        public override BaseObject Clone(string cloneId, BaseObject parentObj)
        {
            DoorOrWindow doorOrWin = ObjectManager.Instance.CreateObject<DoorOrWindow>(cloneId, parentObj);

            doorOrWin.name = "cloneDoorOrWin";
            doorOrWin.BundleID = bundleId;
            doorOrWin.mLoadPos = Position;
            doorOrWin.mInitLoadInfo = false;
            // The clone gets its own dictionary, so adding or removing properties on one object
            // does not affect the other.
            doorOrWin.propertyDict = new Dictionary<string, string>(this.propertyDict);

            doorOrWin.transform.localRotation = this.transform.localRotation;
            doorOrWin.CoreDoorOrWin.Scale = this.CoreDoorOrWin.Scale;
            doorOrWin.OffSet = mOffSet;

            doorOrWin.IsWindow = IsWindow;
            doorOrWin.mClosed = IsClosed;
            doorOrWin.mCurOpenDirIndex = mCurOpenDirIndex;
            doorOrWin.SuspendPercent = SuspendPercent;
            return doorOrWin;
        }
        #endregion

        #region IJsonCodec
        /// <summary>
        /// Returns true when there is no parent or the parent's tag is "Finish".
        /// </summary>
        public bool IsExpection()
        {
            if (ParentObject == null)
            {
                return true;
            }
            if (ParentObject.CompareTag("Finish"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes "pos" and "bIdx" every time and other keys only when they differ from their
        /// defaults. The bundle is stored as an index into SceneLoader's used-bundle table.
        /// Suspension is written with three decimals (0.25 → "0.250") and compared against the
        /// window or door default depending on the kind.
        /// </summary>
        public override void SaveJson(JsonWriter jsonWriter)
        {
            if (!string.IsNullOrEmpty(UserID))
            {
                jsonWriter.WritePropertyName("uid");
                jsonWriter.Write(UserID);
            }

            if (propertyDict.Count != 0)
            {
                jsonWriter.WritePropertyName("prop");
                jsonWriter.WriteObjectStart();
                foreach (var kvp in propertyDict)
                {
                    jsonWriter.WritePropertyName(kvp.Key);
                    jsonWriter.Write(kvp.Value);
                }
                jsonWriter.WriteObjectEnd();
            }

            jsonWriter.WritePropertyName("pos");
            jsonWriter.Write(StringConverter.ToString(Position));

            if (!IsWindow.Equals(DefaultIsWindow))
            {
                jsonWriter.WritePropertyName("isWin");
                jsonWriter.Write(IsWindow.ToString());
            }

            if (IsWindow)
            {
                if (!SuspendPercent.Equals(DefaultWindowSuspendPercent))
                {
                    jsonWriter.WritePropertyName("susPer");
                    jsonWriter.Write(SuspendPercent.ToString("F3"));
                }
            }
            else
            {
                if (!SuspendPercent.Equals(DefaultSuspendPercent))
                {
                    jsonWriter.WritePropertyName("susPer");
                    jsonWriter.Write(SuspendPercent.ToString("F3"));
                }
            }

            if (!this.transform.rotation.Equals(Quaternion.identity))
            {
                jsonWriter.WritePropertyName("rot");
                jsonWriter.Write(StringConverter.ToString(transform.localRotation));
            }
            if (coreDoorOrWin.Scale != Vector3.one)
            {
                jsonWriter.WritePropertyName("scl");
                jsonWriter.Write(StringConverter.ToString(coreDoorOrWin.Scale));
            }

            jsonWriter.WritePropertyName("bIdx");
            jsonWriter.Write(SceneLoader.Instance.GetUsedIndexByBundleId(bundleId));
            jsonWriter.WritePropertyName("pos");
            jsonWriter.Write(StringConverter.ToString(Position));

            if (!IsClosed.Equals(DefaultIsClosed))
            {
                jsonWriter.WritePropertyName("closed");
                jsonWriter.Write(IsClosed.ToString());
            }
            if (!mCurOpenDirIndex.Equals(DefaultOpenDirIndex))
            {
                jsonWriter.WritePropertyName("dirIdx");
                jsonWriter.Write(mCurOpenDirIndex.ToString());
            }
        }

        /// <summary>
        /// Requires "pos" and "bIdx"; the JsonData indexer throws when either is missing. The saved
        /// position becomes a pending load position that Build applies, and keys left out keep the
        /// values already on the object, matching SaveJson's omission of defaults.
        /// </summary>
        public override void LoadJson(JsonData jsonData)
        {
            if (jsonData.Inst_Object.ContainsKey("uid"))
            {
                UserID = jsonData["uid"].ToString();
            }
            // Cleared first so properties from an earlier state do not mix with the loaded ones.
            propertyDict.Clear();
            if (jsonData.Inst_Object.ContainsKey("prop"))
            {
                JsonData obj = jsonData["prop"];
                foreach (var kv in obj.Inst_Object)
                {
                    propertyDict.Add(kv.Key, kv.Value.ToString());
                }
            }
            CoreDoorOrWin.Position = StringConverter.ParseVector3(jsonData["pos"].ToString());

            BundleID = SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(jsonData["bIdx"].ToString()));
            if (jsonData.Inst_Object.ContainsKey("isWin"))
            {
                IsWindow = bool.Parse(jsonData["isWin"].ToString());
            }
            if (jsonData.Inst_Object.ContainsKey("rot"))
            {
                initRot = StringConverter.ParseQuaternion(jsonData["rot"].ToString());
            }
            if (jsonData.Inst_Object.ContainsKey("scl"))
            {
                CoreDoorOrWin.Scale = StringConverter.ParseVector3(jsonData["scl"].ToString());
            }

            // The bundle index gives both id and version. The bundle object is looked up here so
            // its size is known before the model loads, and a zero size is filled from
            // SceneLoader's table for that index.
            int usedIndex = int.Parse(jsonData["bIdx"].ToString());
            BundleId = SceneLoader.Instance.GetBundleIdByUsedIndex(usedIndex);
            string versoin = SceneLoader.Instance.GetBundleVersionByUsedIndex(usedIndex);
            BundleObj bobj = BundleLibrary.Instance.FindOrCreateBundleObj(bundleId, BundleType.Placement, versoin);
            if (bobj == null)
            {
                Debug.LogWarning("can not find bundle " + bundleId + ",version " + versoin);
            }
            else if (bobj.size == Vector3.zero)
            {
                bobj.size = SceneLoader.Instance.GetBundleSizeByUsedIndex(usedIndex);
            }
            // Applied by the next Build rather than now, because the wall and parent may not be
            // ready yet.
            mLoadPos = StringConverter.ParseVector3(jsonData["pos"].ToString());
            mInitLoadInfo = false;

            if (jsonData.Inst_Object.ContainsKey("isWin"))
            {
                IsWindow = bool.Parse(jsonData["isWin"].ToString());
            }
            if (jsonData.Inst_Object.ContainsKey("closed"))
            {
                mClosed = bool.Parse(jsonData["closed"].ToString());
            }
            if (jsonData.Inst_Object.ContainsKey("dirIdx"))
            {
                mCurOpenDirIndex = int.Parse(jsonData["dirIdx"].ToString());
            }
            if (jsonData.Inst_Object.ContainsKey("susPer"))
            {
                SuspendPercent = float.Parse(jsonData["susPer"].ToString());
            }
        }
        /// <summary>
        /// Undo/redo snapshot of one door or window. Only the fields that SerializeToJson writes
        /// survive a JSON round trip; after DeseriallizeFromJson, attachWallId, scale, user id and
        /// properties keep their field defaults.
        /// </summary>
        public class DoorOrWindowMemento : IMemento
        {
            string _parentId;
            protected string _userId;
            protected string _id;
            private string attachWallId;
            private string _name;
            private string _bundleId;
            private Vector3 mPos;
            private bool isWindow = false;
            private int openDirIndex;
            float suspendPercent = 0;
            bool mIsClosed = true;
            Vector3 scale = Vector3.one;
            Dictionary<string, string> propertyDict = new Dictionary<string, string>();
            public DoorOrWindowMemento()
            {

            }
            /// <summary>
            /// The source object must have a parent and an attached wall, since their IDs are read.
            /// </summary>
            public DoorOrWindowMemento(DoorOrWindow m)
            {
                _id = m.ID;
                _parentId = m.ParentObject.ID;
                _name = m.name;
                attachWallId = m.AttachWall.ID;
                _bundleId = m.bundleId;
                mPos = m.Position;
                isWindow = m.IsWindow;
                openDirIndex = m.mCurOpenDirIndex;
                suspendPercent = m.SuspendPercent;
                mIsClosed = m.IsClosed;
                scale = m.CoreDoorOrWin.Scale;
                _userId = m.UserID;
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

            public string MementoType()
            {
                return "DoorOrWindow";
            }

            public void SerializeToJson(JsonWriter jsonWriter)
            {
                jsonWriter.WritePropertyName("id");
                jsonWriter.Write(_id);

                jsonWriter.WritePropertyName("name");
                jsonWriter.Write(_name);

                jsonWriter.WritePropertyName("bID");
                jsonWriter.Write(_bundleId);

                jsonWriter.WritePropertyName("pID");
                jsonWriter.Write(_parentId);

                jsonWriter.WritePropertyName("susPer");
                jsonWriter.Write(suspendPercent);

                jsonWriter.WritePropertyName("pos");
                jsonWriter.Write(StringConverter.ToString(mPos));

                if (isWindow)
                {
                    jsonWriter.WritePropertyName("isWin");
                    jsonWriter.Write(isWindow.ToString());
                }

                if (mIsClosed != true)
                {
                    jsonWriter.WritePropertyName("closed");
                    jsonWriter.Write(mIsClosed.ToString());
                }

                if (openDirIndex != 0)
                {
                    jsonWriter.WritePropertyName("dirIdx");
                    jsonWriter.Write(openDirIndex);
                }
            }

            public void DeseriallizeFromJson(JsonData jsonData)
            {
                _id = jsonData["id"].ToString();
                _name = jsonData["name"].ToString();
                _bundleId = jsonData["bID"].ToString();
                _parentId = jsonData["pID"].ToString();

                mPos = StringConverter.ParseVector3(jsonData["pos"].ToString());
                suspendPercent = float.Parse(jsonData["susPer"].ToString());

                if (jsonData.ContainsKey("isWin"))
                {
                    isWindow = bool.Parse(jsonData["isWin"].ToString());
                }
                if (jsonData.ContainsKey("closed"))
                {
                    mIsClosed = bool.Parse(jsonData["closed"].ToString());
                }
                if (jsonData.ContainsKey("dirIdx"))
                {
                    openDirIndex = int.Parse(jsonData["dirIdx"].ToString());
                }
            }

            /// <summary>
            /// Finds the wall and parent only when the target has none, so an attached object keeps
            /// its wall. The restored position is left pending for the next Build, and IsClosed
            /// only records the flag without changing the pose.
            /// </summary>
            public void Restore(DoorOrWindow pm)
            {
                pm.name = _name;
                // Writes the field directly instead of going through BundleID, so the existing
                // model and placeholder are not destroyed.
                pm.bundleId = _bundleId;

                if (pm.mWall == null)
                {
                    Wall wall = ObjectManager.Instance.FindObject<Wall>(attachWallId);
                    pm.AttachWall = wall;
                }
                if (pm.ParentObject == null)
                {
                    pm.ParentObject = ObjectManager.Instance.FindObject(_parentId);
                }
                pm.mLoadPos = mPos;
                pm.mInitLoadInfo = false;
                pm.IsWindow = isWindow;
                pm.mCurOpenDirIndex = openDirIndex;
                pm.SuspendPercent = suspendPercent;
                pm.IsClosed = mIsClosed;
                pm.CoreDoorOrWin.Scale = scale;
                pm.UserID = _userId;
                pm.propertyDict = propertyDict;
            }
        }
        #endregion

        /// <summary>
        /// The first four values belong to one-leaf models and the last two to two-leaf models,
        /// matching mSingleOpenDirList and mDoubleOpenDirList.
        /// </summary>
        enum OpenDir
        {
            TOP_LEFT,
            TOP_RIGHT,
            BOTTOM_LEFT,
            BOTTOM_RIGHT,
            TOP,
            BOTTOM
        }
    }
}
