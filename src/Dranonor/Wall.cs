/*
 * Defines the abstract base of every wall in the floor plan. A wall is a segment between a start
 * and an end WallCorner, and its height, thickness and suspension live in a Core_Wall object that
 * this component forwards to. Building copies the corner positions into cached path points and a
 * direction, centers the transform between the corners and then builds the core wall; hosted doors
 * and windows, sub walls and sub corners are rebuilt around that. Static members drive four shared
 * move arrows and a length label that follow the wall and the camera zoom. Walls persist through
 * SaveJson and LoadJson keyed by corner IDs, and through WallMemento snapshots that re-resolve
 * every reference by ID.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;
using Scorpio;
using TorveLin;
using System.Linq;
using UnityEngine.UI;

namespace Dranonor
{
    /// <summary>
    /// 墙体的基类
    /// </summary>
    public abstract partial class Wall : BaseObject
    {
        /// <summary>
        /// Target scale of the four move arrows, chosen from the camera distance by
        /// UpdateIconsScale and applied by ResetIconsScale.
        /// </summary>
        public static UnityEngine.Vector3 OrgScale= new UnityEngine.Vector3(1,1,1);
        /// <summary>
        /// The four arrow objects are shared by all walls and are dereferenced directly by
        /// ShowIcons, ResetIconsScale and both position updates, so they must be assigned before
        /// any of these run.
        /// </summary>
        public static GameObject StartMoveIconObj;//墙体起点移动箭头
        public static GameObject EndMoveIconObj;//墙体终点移动箭头
        public static GameObject LeftMoveIconObj;//墙体左侧移动箭头
        public static GameObject RightMoveIconObj;//墙体右侧移动箭头
        /// <summary>
        /// Last camera distance the arrows were rescaled for; it starts at -1 so the first
        /// UpdateIconsScale call with any other distance rescales.
        /// </summary>
        private static float curDistance = -1;

        public static Color EdgeColor = new Color(0.6f, 0.6f, 0.6f);
        public static Color ReferenceModeEdgeColor = new Color(0.8203125f, 0.703125f, 0.625f);
        public static Color OnSelectedColor = new Color(0.18431373f, 0.6627451f, 1f, 0.4f);
        /// <summary>
        /// Thickness that SaveJson treats as the default: a wall at exactly this value writes no
        /// "tk" key, and LoadJson then leaves Thick as it is.
        /// </summary>
        public static float DefaultThick = 0.25f;
        public static float DefaultSuspend = 0f;
        public static float DefaultHeight = 3f;
        public static bool ShouldAddProcessor = true;

        /// <summary>
        /// Parents created in InitAwake; SetColor and Clear walk the children of subWallRoot and
        /// expect each child to carry a Wall component.
        /// </summary>
        public Transform subWallRoot;
        public Transform subCornerRoot;
        protected bool mIsShowLenText;
        protected Rect mBound;
        protected float height;
        protected float thick;
        /// <summary>
        /// Unit direction from start to end corner, cached by GetDirection and BaseBuild;
        /// BuildDoorOrWins reads it without recomputing, so one of those has to run first.
        /// </summary>
        protected Vector3 mDir;
        protected bool mEnableReferenceMode;
        /// <summary>
        /// Two-element cache of the start and end corner positions, refilled by BaseBuild and by
        /// the PathPoints getter.
        /// </summary>
        protected Vector3[] mPathPoints;
        protected WallCorner mStartCorner;
        protected WallCorner mEndCorner;
        protected bool isSelectCubeShown;
        protected Quaternion rotation;
        /// <summary>
        /// Doors and windows hosted on this wall; Clear destroys them, SortDoorOrWins orders them
        /// along the wall and WallMemento snapshots each one by ID.
        /// </summary>
        public List<DoorOrWindow> doorOrWinList = new List<DoorOrWindow>();
        public List<Wall> subWallList = new List<Wall>();
        public List<WallCorner> subCornerList = new List<WallCorner>();
        /// <summary>
        /// Requested visibility, kept apart from what is currently drawn so that SaveJson and
        /// WallMemento persist the chosen state.
        /// </summary>
        protected bool mIsShowStatus = true;
        protected float mSuspend = DefaultSuspend;
        protected Color mColor = Color.white;

        public static void ShowIcons(bool flag)
        {
            StartMoveIconObj.SetActive(flag);
            EndMoveIconObj.SetActive(flag);
            RightMoveIconObj.SetActive(flag);
            LeftMoveIconObj.SetActive(flag);
        }

        /// <summary>
        /// Maps the orbit camera distance to an arrow scale of 1, 2 or 4. The thresholds are 10 and
        /// 30 in orthographic view and 30 and 60 in perspective, so a perspective distance of 45
        /// gives scale 2. A distance exactly on a threshold matches no branch and keeps the
        /// previous OrgScale. The tween restarts only when the distance differs from curDistance,
        /// so calling this every frame while the camera is still starts no new tweens.
        /// </summary>
        public static void UpdateIconsScale()
        {
            if(Global.mainCamera.orthographic == true)
            {
                if(OrbitCamera.Instance.distance > 10 && OrbitCamera.Instance.distance < 30)
                {
                    OrgScale = new UnityEngine.Vector3(2, 2, 2);
                }else if (OrbitCamera.Instance.distance < 10)
                {
                    OrgScale = new UnityEngine.Vector3(1, 1, 1);
                }else if(OrbitCamera.Instance.distance > 30)
                {
                    OrgScale = new UnityEngine.Vector3(4, 4, 4);
                }
                if (curDistance != OrbitCamera.Instance.distance)
                {
                    ResetIconsScale();
                    curDistance = OrbitCamera.Instance.distance;
                }

            }
            else
            {

                if (OrbitCamera.Instance.distance > 30 && OrbitCamera.Instance.distance < 60)
                {
                    OrgScale = new UnityEngine.Vector3(2, 2, 2);
                }
                else if (OrbitCamera.Instance.distance < 30)
                {
                    OrgScale = new UnityEngine.Vector3(1, 1, 1);
                }
                else if (OrbitCamera.Instance.distance > 60)
                {
                    OrgScale = new UnityEngine.Vector3(4, 4, 4);
                }
                if (curDistance != OrbitCamera.Instance.distance)
                {
                    ResetIconsScale();
                    curDistance = OrbitCamera.Instance.distance;
                }
            }
            

        }

        /// <summary>
        /// Tweens all four arrows to OrgScale over 0.2 seconds with iTween.
        /// </summary>
        public static void ResetIconsScale()
        {
            iTween.ScaleTo(Dranonor.Wall.StartMoveIconObj, OrgScale, 0.2f);
            iTween.ScaleTo(Dranonor.Wall.EndMoveIconObj, OrgScale, 0.2f);
            iTween.ScaleTo(Dranonor.Wall.RightMoveIconObj, OrgScale, 0.2f);
            iTween.ScaleTo(Dranonor.Wall.LeftMoveIconObj, OrgScale, 0.2f);
        }

        /// <summary>
        /// Places the four arrows around an inclined wall whose top is shifted by TopOffSet from
        /// its base. The projections of TopOffSet along and across the wall widen the length and
        /// thickness used for spacing, and half of TopOffSet shifts the center. Example: a wall
        /// along +x with length 4, thickness 0.25 and TopOffSet (1,0,0.5) gives length 5, thickness
        /// 0.75 and a center moved by (0.5,0,0.25). The end and start arrows then sit 2.7 from the
        /// center and the side arrows 0.575 across it, 0.8 below the wall height.
        /// </summary>
        public static void UpdateInclineIconsPos(StraightManualWall wall) 
        {
            float thick = wall.Thick;
            Vector3 dir = wall.GetDirection();
            Vector3 offset = new Vector3(0, wall.Height - 0.8f, 0);
            Vector3 wallCenter = wall.GetCenter();
            float origLen = wall.Length;

            StraightManualWall sw = wall as StraightManualWall;
            float priLength = Vector3.Project(sw.TopOffSet, dir).magnitude;
            Vector3 vertWallDir = Vector3.Cross(Vector3.up, -dir);
            vertWallDir.Normalize();
            float priWidth = Vector3.Project(sw.TopOffSet, vertWallDir).magnitude;
            thick += priWidth;
            origLen += priLength;
            wallCenter = wallCenter + sw.TopOffSet / 2;

            float len = origLen / 2 + 0.2f;
            thick = thick / 2 + 0.2f;

            EndMoveIconObj.transform.position = wallCenter + len * dir + offset;
            EndMoveIconObj.transform.rotation = Quaternion.LookRotation(dir);

            StartMoveIconObj.transform.position = wallCenter - len * dir + offset;
            StartMoveIconObj.transform.rotation = Quaternion.LookRotation(-dir);

            // Cross(up, dir) is horizontal and perpendicular to the wall; for dir (1,0,0) it is
            // (0,0,-1). The right arrow points along it and the left arrow the opposite way.
            dir = Vector3.Cross(Vector3.up, dir);
            dir.Normalize();
            RightMoveIconObj.transform.position = wallCenter + thick * dir + offset;
            RightMoveIconObj.transform.rotation = Quaternion.LookRotation(dir);

            LeftMoveIconObj.transform.position = wallCenter - thick * dir + offset;
            LeftMoveIconObj.transform.rotation = Quaternion.LookRotation(-dir);

        }

        /// <summary>
        /// Same placement as UpdateInclineIconsPos, but for any wall: the arrows sit at half the
        /// wall height, and the TopOffSet widening applies only to a StraightManualWall. For a
        /// plain wall of length 4 and thickness 0.25, the end and start arrows sit 2.2 from the
        /// center along the wall and the side arrows 0.325 across it. Each arrow is 0.2 beyond the
        /// wall surface and points outward.
        /// </summary>
        public static void UpdateIconsPos(Dranonor.Wall wall)
        {
            float thick = wall.Thick;
            Vector3 dir = wall.GetDirection();
            Vector3 offset = new Vector3(0, wall.Height / 2, 0);
            Vector3 wallCenter = wall.GetCenter();
            float origLen = wall.Length;

            if (wall is Dranonor.StraightManualWall)
            {
                Dranonor.StraightManualWall sw = wall as Dranonor.StraightManualWall;
                
                float priLength = Vector3.Project(sw.TopOffSet, dir).magnitude;
                Vector3 vertWallDir = Vector3.Cross(Vector3.up, -dir);
                vertWallDir.Normalize();
                float priWidth = Vector3.Project(sw.TopOffSet, vertWallDir).magnitude;
                thick += priWidth;
                origLen += priLength;
                wallCenter = wallCenter + sw.TopOffSet / 2;
            }

            float len = origLen / 2+0.2f;
            thick = thick / 2+0.2f;

            EndMoveIconObj.transform.position = wallCenter + len * dir + offset;
            EndMoveIconObj.transform.rotation = Quaternion.LookRotation(dir);

            StartMoveIconObj.transform.position = wallCenter - len * dir + offset;
            StartMoveIconObj.transform.rotation = Quaternion.LookRotation(-dir);

            dir = Vector3.Cross(Vector3.up, dir);
            dir.Normalize();
            RightMoveIconObj.transform.position = wallCenter + thick * dir + offset;
            RightMoveIconObj.transform.rotation = Quaternion.LookRotation(dir);

            LeftMoveIconObj.transform.position = wallCenter - thick * dir + offset;
            LeftMoveIconObj.transform.rotation = Quaternion.LookRotation(-dir);

        }

        /// <summary>
        /// Global switch read by UpdateLenTextPos: when it is set, each updated wall turns its
        /// length label on, and when it is cleared, each updated wall turns its label off.
        /// </summary>
        protected static bool mEnableAllLengthText = false;

        public static bool EnableAllLengthText
        {

            set
            {
                mEnableAllLengthText = value;
            }
            get
            {
                return mEnableAllLengthText;
            }
        }

        public string WallTag = "Wall";
        protected bool enableActive = true;
        public bool EnableActive
        {
            get
            {
                return enableActive;
            }
            set
            {
                enableActive = value;
            }
        }
        public bool DoNotSave;

        public bool IsBundleDataException = false;
        public override string TagString
        {
            get
            {
                return "Wall";
            }
        }
        /// <summary>
        /// Cleared at the start of LoadJson.
        /// </summary>
        protected bool mLoadFinish = true;
        public bool IsShowStatus
        {
            get
            {
                return mIsShowStatus;
            }
        }
        /// <summary>
        /// When either corner is unset, this returns the cached array unchanged, which is null if
        /// nothing has been built yet. Otherwise it refreshes the same two-element array from the
        /// corners in place, so every caller holds one shared array that changes on the next
        /// access.
        /// </summary>
        public virtual Vector3[] PathPoints
        {
            get
            {
                if (StartCorner == null || EndCorner == null)
                {
                    return mPathPoints;
                }
                if (mPathPoints == null)
                {
                    mPathPoints = new Vector3[2];
                }

                mPathPoints[0].x = StartCorner.Position.x;
                mPathPoints[0].y = StartCorner.Position.y;
               
                mPathPoints[0].z = StartCorner.Position.z;
                mPathPoints[1].x = EndCorner.Position.x;
                mPathPoints[1].y = EndCorner.Position.y;
                mPathPoints[1].z = EndCorner.Position.z;
                
                return mPathPoints;


            }

        }


        /// <summary>
        /// Assigning a corner detaches this wall from the previous corner, attaches it to the new
        /// one and mirrors the corner's core object into CoreWall, so both sides of the link stay
        /// in step. The value must not be null because AddWall is called on it, and CoreWall must
        /// already exist.
        /// </summary>
        public WallCorner StartCorner
        {
            get
            {
                return mStartCorner;
            }
            set
            {
                if (mStartCorner != null)
                {
                    mStartCorner.RemoveWall(this);
                }
                mStartCorner = value;
                mStartCorner.AddWall(this);
                CoreWall.StartCorner = mStartCorner.CoreWallCorner;
            }
        }

        /// <summary>
        /// Same linking rules as StartCorner, applied to the end corner.
        /// </summary>
        public WallCorner EndCorner
        {
            get
            {
                return mEndCorner;
            }
            set
            {
                if (mEndCorner != null)
                {
                    mEndCorner.RemoveWall(this);
                }
                mEndCorner = value;
                mEndCorner.AddWall(this);
                CoreWall.EndCorner = mEndCorner.CoreWallCorner;

            }
        }

        /// <summary>
        /// Flattens the cached path points onto the ground plane by dropping y, so (1,3,2) becomes
        /// (1,2). It reads mPathPoints directly without refreshing from the corners, so it needs at
        /// least two cached points from an earlier build or PathPoints read.
        /// </summary>
        public Vector2[] PathPointsV2
        {
            get
            {
                Vector2[] pathPoints = new Vector2[mPathPoints.Length];
                for (int i = 0; i < mPathPoints.Length; i++)
                {
                    pathPoints.SetValue(new Vector2(mPathPoints[i].x, mPathPoints[i].z), i);
                }
                pathPoints[0] = new Vector2(mPathPoints[0].x, mPathPoints[0].z);
                pathPoints[1] = new Vector2(mPathPoints[1].x, mPathPoints[1].z);
                return pathPoints;
            }
        }
        public virtual float Length
        {
            get
            {
               return CoreWall.Length;
            }
        }

        /// <summary>
        /// Finds the corner at pos by approximate position, checking the wall's start and end
        /// corners before its sub corners, and returns null when none match. A sub corner at the
        /// same place as an end is therefore never returned.
        /// </summary>
        protected WallCorner GetSubWallCorner(Vector3 pos)
        {
            if (Util.IsVector3ApproximatelyEqual(pos, StartCorner.Position))
                return StartCorner;
            if (Util.IsVector3ApproximatelyEqual(pos, EndCorner.Position))
                return EndCorner;
            for (int i = 0; i < subCornerList.Count; i++)
            {
                if (Util.IsVector3ApproximatelyEqual(pos, subCornerList[i].Position))
                    return subCornerList[i];
            }
            return null;
        }

        public virtual bool EnableReferenceMode { get; set; }
        /// <summary>
        /// Reading Position also moves the transform to the midpoint of the two corners before
        /// returning it.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                transform.position = (StartCorner.Position + EndCorner.Position) / 2;
                return transform.position;
            }
        }


        public virtual float OriginalHeight
        {
            get
            {
                return DefaultHeight;
            }
        }


        /// <summary>
        /// NaN and either infinity are replaced by 0.01 before reaching CoreWall, so the core wall
        /// never receives a non-finite height. Any finite value, negative included, passes through
        /// unchanged.
        /// </summary>
        public virtual float Height
        {
            get
            {
                return CoreWall.Height;
            }
            set
            {
                if (float.IsNaN(value))
                {
                    CoreWall.Height = 0.01f;
                }
                else if (float.IsNegativeInfinity(value) || float.IsPositiveInfinity(value))
                {
                    CoreWall.Height = 0.01f;
                }
                else 
                {
                    CoreWall.Height = value;
                }
            }
        }
        public float Thick
        {
            get
            {
                return CoreWall.Thick;
            }
            set
            {
                CoreWall.Thick = value;
            }
        }
        public float Suspend
        {
            get
            {
                return CoreWall.Suspend;
            }
            set
            {
                CoreWall.Suspend = value;

            }
        }

        public virtual Rect Bound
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

        public virtual Quaternion Rotation
        {
            set
            {
                rotation = value;
            }
            get
            {
                return rotation;
            }
        }

        /// <summary>
        /// Core object that owns the wall's geometry values; Length, Height, Thick, Suspend and the
        /// corner links all forward to it, and BaseBuild calls its Build.
        /// </summary>
        public virtual Core_Wall CoreWall
        {
            get;
            set;
        }

        void Awake()
        {
            InitAwake();
        }

        /// <summary>
        /// Creates the SubWalls and SubCorners child objects at Awake; SetColor and Clear read
        /// subWallRoot, so it has to exist before they run.
        /// </summary>
        protected virtual void InitAwake()
        {
            subWallRoot = new GameObject("SubWalls").transform;
            subWallRoot.parent = transform;
            subCornerRoot = new GameObject("SubCorners").transform;
            subCornerRoot.parent = transform;
        }

        /// <summary>
        /// Runs when the parent changes. It treats the new parent as a FloorPlan, adds this wall to
        /// that plan's wallList and leaves the wall parented under its wallRoot. Clear is what
        /// removes the wall from the list again.
        /// </summary>
        protected override void NotifyParentChanged()
        {
            Transform parentTransform = ((FloorPlan)parentObject).transform.FindChild("Walls");
            transform.parent = parentTransform;
            FloorPlan fp = parentObject as FloorPlan;
            fp.wallList.Add(this);
            transform.parent = fp.wallRoot;


        }

        /// <summary>
        /// RestoreMemento expects a WallMemento made by CreateMemento.
        /// </summary>
        public override IMemento CreateMemento()
        {
            Wall.WallMemento volume = new Wall.WallMemento(this);
            return volume;
        }

        public override void RestoreMemento(IMemento mem)
        {
            Wall.WallMemento volume = mem as Wall.WallMemento;
            volume.Restore(this);
        }



        /// <summary>
        /// 获取墙面朝向,用于门窗对齐墙面本来的方向
        /// </summary>
        /// <returns></returns>
        public virtual Vector3 GetDirection()
        {
            // The result is also stored in mDir, which BuildDoorOrWins reads. If both corners
            // share a position the difference is zero, and it stays zero after Normalize.
            mDir = EndCorner.Position - StartCorner.Position;
            mDir.Normalize();
            return mDir;



        }


        /// <summary>
        /// Texture bundles of the wall's front and back faces. Only a straight wall has face
        /// textures; any other wall gives null.
        /// </summary>
        public virtual string GetFrontTex()
        {
            return null;
        }

        public virtual string GetBackTex()
        {
            return null;
        }

        /// <summary>
        /// Captures thickness, height and visibility in a WallDecorateParam that
        /// SetWallDecorateParam can apply back.
        /// </summary>
        public virtual WallDecorateParam GetDecorateParam()
        {
            WallDecorateParam param = new WallDecorateParam();
            param.Thick = Thick;
            param.Height = Height;
            param.ShowStatus = IsShowStatus;
            return param;
        }
        /// <summary>
        /// Applies a decorate param, pushing the visibility to every sub wall before the wall
        /// itself so the stored status and the drawn state of the whole wall agree.
        /// </summary>
        public virtual void SetWallDecorateParam(WallDecorateParam param)
        {
            Thick = param.Thick;
            Height = param.Height;
            mIsShowStatus = param.ShowStatus;

            for (int i = 0; i < subWallList.Count; i++)
            {
                subWallList[i].mIsShowStatus = mIsShowStatus;
                subWallList[i].Show(param.ShowStatus);
            }
            Show(param.ShowStatus);
        }

        /// <summary>
        /// 按门窗在墙体上的位置从起点到终点排序
        /// </summary>
        /// <returns></returns>
        protected List<DoorOrWindow> SortDoorOrWins()
        {
            // Insertion sort by position along the wall. The x coordinate is compared unless the
            // wall's x span is under 0.001, in which case z is used. The signs dirX and dirZ flip
            // the comparison so the order always runs from the start corner toward the end corner.
            Vector3 startPos = StartCorner.Position;
            Vector3 endPos = EndCorner.Position;
            int dirX = endPos.x - startPos.x > 0 ? 1 : -1;
            int dirZ = endPos.z - startPos.z > 0 ? 1 : -1;
            bool xDir = true;
            if (Mathf.Abs(endPos.x - startPos.x) < 0.001)
            {
                xDir = false;
            }
            List<DoorOrWindow> listSorted = new List<DoorOrWindow>();
            for (int i = 0; i < doorOrWinList.Count; i++)
            {
                DoorOrWindow tempDW = doorOrWinList[i];
                for (int j = 0; j < listSorted.Count; j++)
                {
                    DoorOrWindow temp = listSorted[j];

                    double value;

                    if (xDir == true)

                        value = (temp.Position.x - tempDW.Position.x) * dirX;

                    else
                    {
                        value = (temp.Position.z - tempDW.Position.z) * dirZ;

                    }
                    // Each item goes before the first sorted item at or beyond its position, so
                    // items at equal positions end up with the later one first. Example: for a
                    // wall from x=0 to x=-4 (dirX=-1), door A at x=-1 is added to the empty list.
                    // For door B at x=-3, value is (-1-(-3))*-1 = -2, below zero at the last
                    // index, so B is appended and the order is A, B from start to end.
                    if (value >= 0)
                    {
                        listSorted.Insert(j, tempDW);
                        break;
                    }
                    else
                    {
                        if (j == listSorted.Count - 1)
                        {
                            listSorted.Add(tempDW);
                            break;

                        }
                    }
                }
                // An empty sorted list skips the inner loop, so the first item is added here.
                if (listSorted.Count == 0)
                {
                    listSorted.Add(tempDW);
                }
            }
            return listSorted;
        }

        /// <summary>
        /// 获取在墙体上的门窗的起始位置
        /// </summary>
        /// <param name="doorOrWin"></param>
        /// <returns></returns>
        protected Vector3[] GetDoorOrWinStartAndEndPos(DoorOrWindow doorOrWin)
        {

            // Returns the two ends of the opening along the wall, half its width to each side of
            // its center, dropped to the parent's height. Example: a door at (2,1,0) with width 1
            // on a wall along +x gives (1.5,y,0) and (2.5,y,0), where y is the parent transform's
            // y.
            Vector3 size = doorOrWin.Size;
            Vector3 dir = GetDirection();
            Vector3 pos = doorOrWin.Position;
            Vector3 start = pos - dir * size.x / 2;
            Vector3 end = pos + dir * size.x / 2;
            start.y = ParentObject.transform.position.y;
            end.y = ParentObject.transform.position.y;

            Vector3[] rtn = { start, end };

            return rtn;
        }

        /// <summary>
        /// 建造在墙体上的所有门窗
        /// </summary>
        public virtual void BuildDoorOrWins()
        {
            //一直向右的向量
            Vector3 normal = Vector3.Cross(mDir, Vector3.up);
            // With mDir (1,0,0) the normal Cross(mDir, up) is (0,0,1), and each opening is rotated
            // to face it; a zero mDir keeps the identity rotation.
            Quaternion rot = Quaternion.identity;
            //只有一个节点的时候normal为(0,0,0);
            if (!normal.Equals(Vector3.zero))
                rot = Quaternion.LookRotation(normal);

            for (int i = 0; i < doorOrWinList.Count; i++)
            {
                DoorOrWindow doorOrWin = doorOrWinList[i];
                //门窗旋转量和墙体旋转量一致
                doorOrWin.Rot = rot;
                doorOrWin.Build();
            }

        }

        public virtual void BuildSimpleCornersAndWalls()
        {
            for (int i = 0; i < subCornerList.Count; i++)
            {
                WallCorner corner = subCornerList[i];
                corner.Build();
                corner.Switch3D(!Global.mainCamera.orthographic);
            }
            for (int i = 0; i < subWallList.Count; i++)
            {
                Wall tempWall = subWallList[i];
                tempWall.Build();
                tempWall.Switch3D(!Global.mainCamera.orthographic);
            }
        }

        /// <summary>
        /// 根据墙上已有门窗重新建造墙体、端点及子墙体
        /// </summary>
        public virtual void BuildAboutDoorOrWinsInfo()
        {

            //先建造在墙体上的门窗
            BuildDoorOrWins();

            // Order: the openings are built first, then both end corners. The subclass then
            // computes the sub corners and sub walls, which are built and switched to the current
            // 2D or 3D view. The wall itself is rebuilt here only when it hosts no openings.
            StartCorner.Build();
            EndCorner.Build();
            InitSimpleCornersAndWalls();
            BuildSimpleCornersAndWalls();
            if (doorOrWinList.Count == 0)
            {
                Build();
            }

        }
        public virtual void RefreshDoorOrWinPos()
        {
        }

        public virtual void InitSimpleCornersAndWalls()
        {
        }

        /// <summary>
        /// Refreshes the cached direction and path points from the corners, centers the transform
        /// between them and then builds the core wall; both corners must be set.
        /// </summary>
        protected void BaseBuild()
        {
            mDir = EndCorner.Position - StartCorner.Position;
            mDir.Normalize();

            if (mPathPoints == null)
            {
                mPathPoints = new Vector3[2];
            }
            mPathPoints[0].x = StartCorner.Position.x;
            mPathPoints[0].y = StartCorner.Position.y;
            mPathPoints[0].z = StartCorner.Position.z;
            mPathPoints[1].x = EndCorner.Position.x;
            mPathPoints[1].y = EndCorner.Position.y;
            mPathPoints[1].z = EndCorner.Position.z;
            transform.position = (StartCorner.Position + EndCorner.Position) / 2;

            //触发核心对象的build
            CoreWall.Build();

        }


        protected Wall()
        {
        }

        protected UnityEngine.UI.Text mLengthText;
        protected RectTransform lenTxtTrans;
        protected Vector3 lenTxtPos;
        protected GameObject m3DTextObj;

        /// <summary>
        /// 初始化墙体长度文本
        /// </summary>
        protected void InitLenText()
        {
            // m3DTextObj doubles as the initialized flag and holds the shared wall text canvas.
            // The label itself comes from the WallTextManager pool and is parented to that canvas
            // with font size 15, centered alignment and blue color.
            if (m3DTextObj == null)
            {
                GameObject obj = WallTextManager.Instance.GetTextObj();

                mLengthText = obj.GetComponent<Text>();
                var tempCanvas = Util.GetWallTextCanvas();

                m3DTextObj = tempCanvas.gameObject;

                mLengthText.rectTransform.SetParent(tempCanvas.transform);
                lenTxtTrans = mLengthText.rectTransform;
                mLengthText.fontSize = 15;
                mLengthText.alignment = TextAnchor.MiddleCenter;
                m3DTextObj.transform.localPosition = Vector3.zero;
                tempCanvas.GetComponent<RectTransform>().localPosition = Vector3.zero;
                mLengthText.color = Color.blue;

                UpdateLenTextContent();
            }
        }
        /// <summary>
        /// 更新墙体长度文本
        /// </summary>
        public void UpdateLenTextContent()
        {
            // F1 rounds to one decimal, so a length of 3.46 shows as 3.5m; nothing happens before
            // InitLenText has run.
            if (mLengthText != null)
                mLengthText.text = Length.ToString("F1") + "m";
        }
        /// <summary>
        /// 更新墙体长度文本位置
        /// </summary>
        public void UpdateLenTextPos()
        {
            // Keeps the length label in step on each call. It creates the label on demand, applies
            // the global EnableAllLengthText switch, hides the label when zoomed far out and moves
            // it over the wall's screen position.
            if (m3DTextObj == null)
            {
                InitLenText();
            }
            if (EnableAllLengthText)
            {
                if (!mIsShowLenText)
                {
                    ShowWallLengthTxt(true);
                }
            }
            else
            {
                ShowWallLengthTxt(false);
            }
            Vector3 pos = GetCenter();
            Vector3 posV3 = Global.mainCamera.WorldToScreenPoint(pos);

            Rect camRect = Global.mainCamera.rect;

            // Dividing by the screen size gives a 0..1 viewport point, the same space as
            // Camera.rect, so the zoom rule applies only when the wall center is inside the
            // camera's viewport.
            Vector3 tempv3 = new Vector3(posV3.x / Screen.width, posV3.y / Screen.height, 0);

            if (camRect.Contains(tempv3))
            {
                bool showLenText;
                // Below orthographic size 70 the label always shows. Above it, the label hides
                // once the wall is shorter than 0.4 times the size, so size 100 hides walls under
                // 40 m. Only _ShowWallLengthTxt is called here, which leaves the requested state
                // in mIsShowLenText untouched and lets the label return on zooming in, and only
                // when it is requested at all.
                if (Global.mainCamera.orthographicSize < 70)
                {
                    showLenText = true;
                }
                else if (Length / Global.mainCamera.orthographicSize < 0.4f)
                {
                    showLenText = false;
                }
                else
                {
                    showLenText = true;
                }
                if (mIsShowLenText)
                    _ShowWallLengthTxt(showLenText);
            }


            // Shifts screen pixels so the screen center becomes the origin, for example (960,540)
            // on a 1920x1080 screen becomes (0,0); the result is the label's local position.
            posV3.x -= Screen.width / 2;
            posV3.y -= Screen.height / 2;
            Vector3 pos2 = new Vector3(posV3.x, posV3.y, 0);
            lenTxtPos = pos2;
            lenTxtTrans.localPosition = lenTxtPos;
        }

        /// <summary>
        /// 墙体导入完毕后的建造
        /// </summary>
        public override void Build()
        {

            BaseBuild();
            BuildAfterCallback();

        }

        public virtual void CalSelectCubeInfo()
        {
        }

        /// <summary>
        /// Returns the opposite end of this wall, or null when the corner is neither end.
        /// </summary>
        public virtual WallCorner GetAnothorCorner(WallCorner corner)
        {
            if (corner.Equals(StartCorner))
            {
                return EndCorner;
            }
            else if (corner.Equals(EndCorner))
            {
                return StartCorner;
            }
            return null;
        }
        public virtual void Switch3D(bool flag = true)
        {
        }

        /// <summary>
        /// 判断点是否是墙的起点或终点
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public virtual bool IsCorner(Vector3 point)
        {
            // Matches a point within 0.01 of either end.
            if (Vector3.Distance(point, StartCorner.Position) < 0.01f || Vector3.Distance(point, EndCorner.Position) < 0.01f)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 得到墙体端点坐标
        /// </summary>
        /// <returns>墙体的端点角</returns>
        public virtual WallCorner GetCorner(Vector3 point)
        {
            // After IsCorner's 0.01 test passes, the start corner is chosen only when the point is
            // within Global.DEVIATION of it; otherwise the end corner is returned.
            if (IsCorner(point))
            {
                if (Vector3.Distance(point, StartCorner.Position) < Global.DEVIATION)
                {
                    return StartCorner;
                }
                else
                {
                    return EndCorner;
                }
            }
            else
            {
                return null;
            }
        }

        public virtual bool IsCorner(WallCorner wc)
        {
            if (StartCorner.Equals(wc) || EndCorner.Equals(wc))
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// 控制墙体在2D,3D下的文本显示
        /// </summary>
        /// <param name="flag"></param>
        public void ShowWallLengthTxt(bool flag)
        {
            // Records the requested state in mIsShowLenText, which UpdateLenTextPos reads;
            // _ShowWallLengthTxt alone only toggles the label, creating it if needed.
            _ShowWallLengthTxt(flag);
            mIsShowLenText = flag;
        }

        public void _ShowWallLengthTxt(bool flag)
        {
            if (mLengthText == null)
                InitLenText();

            mLengthText.enabled = flag;
        }


        /// <summary>
        /// Also stores the flag as the requested status, which SaveJson and WallMemento persist,
        /// whereas Show changes only what is drawn.
        /// </summary>
        public virtual void ShowWithSaveStatus(bool flag)
        {
            mIsShowStatus = flag;
            Show(flag);
        }

        public override void Show(bool bShow)
        {
            // Toggles each cached renderer through MatChanger; when there is no cache, only
            // isShown changes.
            if (cachedRenderers != null)
            {
                int cnt = cachedRenderers.Length;
                for (int i = 0; i < cnt; ++i)
                {
                    MatChanger.SetEnable(cachedRenderers[i], bShow);
                }
            }
            isShown = bShow;
        }

        public virtual void ShowSelectCube(bool bShow)
        {
            isSelectCubeShown = bShow;
        }

        public virtual void SetSelectCubeColor(Color color)
        {
        }

        /// <summary>
        /// Stores the color, tints every material of this wall's renderer and repeats the call on
        /// each child of subWallRoot, so sub walls take the same color.
        /// </summary>
        public virtual void SetColor(Color color)
        {
            Renderer rd = GetComponent<Renderer>();
            mColor = color;
            if (rd != null)
            {
                Material[] mats = rd.materials;

                for (int i = 0; i < mats.Length; i++)
                {
                    mats[i].color = color;
                }
                if (color.Equals(Color.white))
                {
                    mats[0].color = Color.white;
                    mats[1].color = Color.white;
                }
            }


            if (subWallRoot.childCount > 0)
            {
                int cnt = subWallRoot.childCount;
                for (int i = 0; i < cnt; ++i)
                {
                    Wall subWall = subWallRoot.GetChild(i).GetComponent<Wall>();
                    subWall.SetColor(color);
                }
            }
        }


        public virtual Vector3 GetCenter()
        {
            // Midpoint of the path points; reading PathPoints refreshes them from the corners
            // first.
            return (PathPoints[0] + PathPoints[1]) * 0.5f;

        }

        /// <summary>
        /// Accepts a point when the unit vectors from start to point and from point to end both lie
        /// within 60 degrees of the wall direction, because two unit vectors are less than 1 apart
        /// only when their angle is under 60 degrees. The midpoint passes with both distances 0. A
        /// point past the end fails, since point-to-end points backward at distance 2. A point
        /// exactly on a corner gives a zero vector, exactly 1 from the direction, and fails too.
        /// </summary>
        public bool IsPointOnWall(Vector3 pos)
        {
            Vector3 nPos = pos;

            Vector3 dir1 = GetDirection();
            Vector3 dir2 = nPos - StartCorner.Position;
            dir2.Normalize();

            Vector3 dir3 = EndCorner.Position - nPos;
            dir3.Normalize();

            //这里之前的偏差值设置的比较小，导致中点总是捕获不到
            if (Vector3.Distance(dir1, dir2) < 1 && Vector3.Distance(dir1, dir3) < 1)
                return true;
            return false;

        }

        /// <summary>
        /// Tears the wall down. It runs the base cleanup, destroys every sub wall and every hosted
        /// opening, and detaches the wall from both corners, destroying any corner left with no
        /// walls. It then removes the wall from the FloorPlan's wallList, unparents it and returns
        /// its length label to WallTextManager. Sub walls and openings are copied into separate
        /// lists first, so the destroy loops walk fixed lists.
        /// </summary>
        public override void Clear()
        {
            base.Clear();


            List<Wall> subWallListTemp = new List<Wall>();
            int count = subWallRoot.childCount;
            for (int i = 0; i < count; i++)
            {
                Wall temp = subWallRoot.GetChild(i).GetComponent<Wall>();
                subWallListTemp.Add(temp);
            }
            for (int i = 0; i < subWallListTemp.Count; i++)
            {
                ObjectManager.Instance.DestroyObject(subWallListTemp[i]);
            }

            List<DoorOrWindow> doorWinList = new List<DoorOrWindow>();
            for (int i = 0; i < doorOrWinList.Count; i++)
            {
                DoorOrWindow temp = doorOrWinList[i];
                doorWinList.Add(temp);
            }
            for (int i = 0; i < doorWinList.Count; i++)
            {
                ObjectManager.Instance.DestroyObject(doorWinList[i]);
            }
            doorOrWinList.Clear();
            // Corners can be shared between walls, so a corner is destroyed only when no walls
            // remain on it after this one is removed.
            if (StartCorner)
            {
                StartCorner.RemoveWall(this);
                if (StartCorner.Walls.Count == 0)
                {
                    ObjectManager.Instance.DestroyObject(StartCorner);
                }
            }
            if (EndCorner)
            {
                EndCorner.RemoveWall(this);
                if (EndCorner.Walls.Count == 0)
                {
                    ObjectManager.Instance.DestroyObject(EndCorner);
                }
            }
            //remove the Wall from the level parent's wall list
            FloorPlan temp1 = parentObject as FloorPlan;
            temp1.wallList.Remove(this);

            this.transform.parent = null;
            parentObject = null;
            if (mLengthText != null)
            {
                mLengthText.rectTransform.SetParent(null);
                WallTextManager.Instance.DestoryTextObj(mLengthText.gameObject);
            }
        }


        /// <summary>
        /// 表示一个点在墙体上的投影点
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public Vector3 Project(Vector3 pos)
        {
            // Projects pos onto the wall segment with clamping. A projection ahead of the start
            // that is longer than Length snaps to the end corner, and one behind the start snaps
            // to the start corner. Example: on a wall from (0,0,0) to (4,0,0) of length 4, (2,0,3)
            // gives (2,0,0), (5,0,2) gives (4,0,0) and (-1,0,1) gives (0,0,0).
            Vector3 dir = GetDirection();
            Vector3 offSet = pos - StartCorner.Position;
            //projectPoint 是距离startCorner的一段距离虚拟的
            Vector3 projectPos = Vector3.Project(offSet, dir);

            //pos在墙体上的位置渠道
            Vector3 temp = StartCorner.Position + projectPos;

            Vector3 project = temp - StartCorner.Position;


            if (Util.IsFloat3ApproximatelyEqual(Vector3.Angle(project, GetDirection()), 0))
            {
                if (projectPos.magnitude > Length)
                    temp = EndCorner.Position;
            }

            else if (Vector3.Angle(project, GetDirection()) > 90)
            {

                temp = StartCorner.Position;
            }
            return temp;
        }
        /// <summary>
        /// Same projection onto the infinite line through the wall, without clamping, so (5,0,2) on
        /// that wall gives (5,0,0).
        /// </summary>
        public Vector3 ProjectWithOutLimit(Vector3 pos)
        {
            Vector3 dir = GetDirection();
            Vector3 offSet = pos - StartCorner.Position;
            //projectPoint 是距离startCorner的一段距离虚拟的
            Vector3 projectPos = Vector3.Project(offSet, dir);

            //pos在墙体上的位置渠道
            Vector3 temp = StartCorner.Position + projectPos;

            Vector3 project = temp - StartCorner.Position;
            return temp;
        }
        /// <summary>
        /// 异常诊断，目前只是相机镜头切换时做了异常诊断
        /// </summary>
        /// <returns></returns>
        public virtual bool IsExpection()
        {
            // Reports an inconsistent wall: no parent, an unset corner, a corner under another
            // parent, or a corner tagged Finish. Each corner's null test comes before its parent
            // comparison, which dereferences the corner.
            if (ParentObject == null)
            {
                return true;
            }
            if (StartCorner == null)
            {
                return true;
            }
            if (!StartCorner.ParentObject.Equals(ParentObject))
            {
                return true;
            }
            if (StartCorner.CompareTag("Finish"))
            {
                return true;
            }
            if (EndCorner == null)
            {
                return true;
            }

            if (!EndCorner.ParentObject.Equals(ParentObject))
            {
                return true;
            }
            if (EndCorner.CompareTag("Finish"))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Thickness is written only when it differs from DefaultThick, rotation only when it is
        /// not identity and visibility only when hidden; height and both corner IDs are always
        /// written. Numbers are stored as strings, which LoadJson parses back.
        /// </summary>
        public override void SaveJson(JsonWriter jsonWriter)
        {
            base.SaveJson(jsonWriter);
            if (Thick.Equals(DefaultThick) == false)
            {
                jsonWriter.WritePropertyName("tk");
                jsonWriter.Write(Thick.ToString());
            }

            jsonWriter.WritePropertyName("ht");
            jsonWriter.Write(Height.ToString());
            jsonWriter.WritePropertyName("sId");
            jsonWriter.Write(StartCorner.ID);
            jsonWriter.WritePropertyName("eId");
            jsonWriter.Write(EndCorner.ID);
            if (this.transform.localRotation != Quaternion.identity)
            {
                jsonWriter.WritePropertyName("rot");
                jsonWriter.Write(StringConverter.ToString(transform.localRotation));
            }
            if (!mIsShowStatus)
            {
                jsonWriter.WritePropertyName("show");
                jsonWriter.Write(mIsShowStatus.ToString());
            }
        }

        /// <summary>
        /// A wall can be loaded only when both corner IDs already resolve through ObjectManager, so
        /// the corners have to be loaded before the walls that reference them.
        /// </summary>
        public static bool IsDataValid(JsonData jsonData)
        {
            string sWallCornerID = jsonData["sId"].ToString();
            string eWallCornerID = jsonData["eId"].ToString();
            WallCorner sWall = ObjectManager.Instance.FindObject<WallCorner>(sWallCornerID);
            WallCorner eWall = ObjectManager.Instance.FindObject<WallCorner>(eWallCornerID);
            if (sWall == null || eWall == null)
            {
                return false;
            }
            return true;
        }

        public override void LoadJson(JsonData jsonData)
        {
            // Optional keys keep the current values when absent, so data without "tk" leaves the
            // thickness as it is. The corners are set last through their setters, which link the
            // wall to them and fail on a corner ID that does not resolve; IsDataValid tests for
            // that case.
            mLoadFinish = false;
            base.LoadJson(jsonData);
            if (jsonData.Inst_Object.ContainsKey("tk"))
            {
                Thick = float.Parse(jsonData["tk"].ToString());
            }
            if (jsonData.Inst_Object.ContainsKey("ht"))
            {
                Height = float.Parse(jsonData["ht"].ToString());
            }
            if (jsonData.Inst_Object.ContainsKey("show"))
            {
                mIsShowStatus = bool.Parse(jsonData["show"].ToString());
            }
            if (jsonData.Inst_Object.ContainsKey("rot"))
            {
                transform.localRotation = StringConverter.ParseQuaternion(jsonData["rot"].ToString());
            }
            string sWCS = jsonData["sId"].ToString();
            string eWCS = jsonData["eId"].ToString();
            StartCorner = ObjectManager.Instance.FindObject<WallCorner>(sWCS);
            EndCorner = ObjectManager.Instance.FindObject<WallCorner>(eWCS);
        }

        /// <summary>
        /// Undo snapshot that stores IDs rather than object references, so Restore re-resolves the
        /// corners, the parent and the openings through ObjectManager.
        /// </summary>
        public class WallMemento : IMemento
        {
            protected string startCornerID;
            protected string endCornerID;
            protected string mParentID;
            protected WallDecorateParam param;
            protected string mID;

            private string mName;
            private Vector3 _pos;
            private bool mIsShowStatus;
            private Quaternion localRot = Quaternion.identity;
            /// <summary>
            /// Snapshots of the hosted openings keyed by their IDs; Restore recreates each opening
            /// under the same ID.
            /// </summary>
            private Dictionary<string, IMemento> mDoorOrWinMems = new Dictionary<string, IMemento>();
            public WallMemento()
            {

            }

            /// <summary>
            /// Requires both corners and the parent object to be set on the wall.
            /// </summary>
            public WallMemento(Wall m)
            {
                mID = m.ID;
                param = m.GetDecorateParam();
                startCornerID = m.StartCorner.ID;
                endCornerID = m.EndCorner.ID;
                mParentID = m.ParentObject.ID;
                _pos = m.transform.localPosition;
                mName = m.name;
                mIsShowStatus = m.IsShowStatus;
                localRot = m.transform.localRotation;
                for (int i = 0; i < m.doorOrWinList.Count; i++)
                {
                    DoorOrWindow dow = m.doorOrWinList[i];
                    IMemento mem = dow.CreateMemento();
                    mDoorOrWinMems.Add(dow.ID, mem);
                }
            }
            public string GetID()
            {
                return mID;
            }
            public string GetParentID()
            {
                return mParentID;
            }
            public virtual string MementoType()
            {
                return typeof(Wall).Name;
            }
            /// <summary>
            /// Corners are linked first, then the parent is set and the decorate param applied, and
            /// after that the transform, name and status are restored. Each saved opening is then
            /// created anew by its ID under the wall's parent and restored from its snapshot.
            /// </summary>
            public virtual void Restore(Wall m)
            {
                BaseObject parentTemp = ObjectManager.Instance.FindObject<BaseObject>(mParentID);
                WallCorner stemp = ObjectManager.Instance.FindObject<WallCorner>(startCornerID);
                WallCorner etemp = ObjectManager.Instance.FindObject<WallCorner>(endCornerID);
                m.StartCorner = stemp;
                m.EndCorner = etemp;
                m.ParentObject = parentTemp;
                m.SetWallDecorateParam(param);
                m.transform.localPosition = _pos;
                m.transform.localRotation = localRot;
                m.name = mName;
                m.mIsShowStatus = mIsShowStatus;

                foreach (KeyValuePair<string, IMemento> item in mDoorOrWinMems)
                {
                    DoorOrWindow dowTemp = ObjectManager.Instance.CreateObject<DoorOrWindow>(item.Key, m.ParentObject);
                    dowTemp.RestoreMemento(item.Value);
                }



            }
            public void SerializeToJson(JsonWriter jsonWriter)
            {
                // The "type" key is written only for the PrefabWall and StraightManualWall memento
                // types; any other memento type writes none. The decorate param is nested as an
                // object under "dcP", where DeseriallizeFromJson looks for "tp" to choose the
                // param class.
                if (MementoType().Equals("PrefabWall"))
                {
                    jsonWriter.WritePropertyName("type");
                    jsonWriter.Write(ObjectFactory.CLSID_PREFABWALL);
                }
                else if (MementoType().Equals("StraightManualWall"))
                {
                    jsonWriter.WritePropertyName("type");
                    jsonWriter.Write(ObjectFactory.CLSID_STRAIGHTMANUALWALL);
                }
                jsonWriter.WritePropertyName("sID");
                jsonWriter.Write(startCornerID);
                jsonWriter.WritePropertyName("eID");
                jsonWriter.Write(endCornerID);
                jsonWriter.WritePropertyName("pID");
                jsonWriter.Write(mParentID);
                jsonWriter.WritePropertyName("id");
                jsonWriter.Write(mID);
                jsonWriter.WritePropertyName("tp");
                jsonWriter.Write(param.Type);
                jsonWriter.WritePropertyName("sStatus");
                jsonWriter.Write(mIsShowStatus.ToString());
                jsonWriter.WritePropertyName("dcP");
                jsonWriter.WriteObjectStart();
                param.SerializeToJson(jsonWriter);
                jsonWriter.WriteObjectEnd();
            }

            /// <summary>
            /// Picks StraightWallDecorateParam when dcP.tp equals "StraightManualWall" and
            /// PrefabWallDecorateParam otherwise, then reads the IDs. Without "sStatus" the status
            /// keeps its field default, false.
            /// </summary>
            public void DeseriallizeFromJson(JsonData jsonData)
            {
                if (jsonData["dcP"]["tp"].Equals("StraightManualWall"))
                {
                    param = new StraightWallDecorateParam();
                }
                else
                {
                    param = new PrefabWallDecorateParam();
                }
                startCornerID = jsonData["sID"].ToString();
                endCornerID = jsonData["eID"].ToString();
                mID = jsonData["id"].ToString();
                mParentID = jsonData["pID"].ToString();
                if (jsonData.ContainsKey("sStatus"))
                {
                    mIsShowStatus = bool.Parse(jsonData["sStatus"].ToString());
                }
                JsonData dataTemp = jsonData["dcP"];
                param.DeseriallizeFromJson(dataTemp);
            }

        }

    }
}
