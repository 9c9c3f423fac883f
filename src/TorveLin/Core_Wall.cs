/*
 * Models a wall as a segment between two corner objects, carrying height, thickness, suspension,
 * visibility and the Core_DoorOrWindow objects attached to it. Direction, length, midpoint and
 * path points are read from the corners' current positions, so they follow a moved corner without
 * a rebuild. Assigning a corner registers the wall with it, and Clear unregisters it.
 * BuildAboutDoorOrWinsInfo sets the rebuild order: attached objects, both corners, then
 * sub-corners and sub-walls. The wall itself is rebuilt only when nothing is attached. Projection
 * helpers map points onto the wall line, either clamped to its ends or not.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorveLin
{
    /// <summary>
    /// Settings bag filled by GetDecorateParam and applied by SetWallDecorateParam; neither of them
    /// reads or writes Type.
    /// </summary>
    public class WallDecorateParam
    {
        /// <summary>
        /// 类型，现阶段有曲墙、直墙、直墙带凹槽三种类型墙
        /// </summary>
        public string Type;
        public bool ShowStatus = true;
        public float Height = Core_Wall.DefaultHeight;
        public float Thick = Core_Wall.DefaultThick;
    }

    /// <summary>
    /// 墙壁类
    /// </summary>
    public class Core_Wall : Core_BaseObject
    {
        /// <summary>
        /// 墙体悬浮高度
        /// </summary>
        public static float DefaultSuspend = 0f;

        
        /// <summary>
        /// Static, writable defaults shared by every wall. WallDecorateParam reads DefaultHeight
        /// and DefaultThick when it is constructed, so changing them affects later instances.
        /// </summary>
        public static float DefaultThick = 0.25f;
        public static float DefaultHeight = 3f;
        public static float FloorPlanHeight = 3f;
        /// <summary>
        /// 更改为私有化变量后，统一使用Height,Thick属性，进行统一的墙体操作，
        /// 比如后继墙体变成带门窗的墙体 height  thick属性直接返回带有门窗算法的height ,thick
        /// </summary>
        protected float height;

        protected float thick;
        protected Vector3 mDir;
        protected Vector3[] mPathPoints;
        protected Core_WallCorner mStartCorner;
        protected Core_WallCorner mEndCorner;
        /// <summary>
        /// Changed through AddDoorOrWin and RemoveDoorOrWin, which also set each object's
        /// AttachWall to this wall or to null.
        /// </summary>
        private List<Core_DoorOrWindow> doorOrWinList = new List<Core_DoorOrWindow>();

        /// <summary>
        /// Built by BuildSimpleCornersAndWalls, corners before walls. SetWallDecorateParam copies
        /// this wall's visibility to each sub-wall.
        /// </summary>
        public List<Core_Wall> subWallList = new List<Core_Wall>();
        public List<Core_WallCorner> subCornerList = new List<Core_WallCorner>();
        /// <summary>
        /// 控制墙体是否显示
        /// </summary>
        protected bool mIsShowStatus = true;

        /// <summary>
        /// 当前悬浮高度
        /// </summary>
        protected float mSuspend = Core_Wall.DefaultSuspend;
        protected Color mColor = Color.white;


        protected float rotateY = 0;

        public bool IsShowStatus
        {
            get { return mIsShowStatus; }
            set { mIsShowStatus = value; }
        }

        /// <summary>
        /// 墙体路径上的两个端点
        /// </summary>
        public virtual Vector3[] PathPoints
        {
            get
            {
                // With a corner missing, the cached array is returned as it is, possibly null;
                // otherwise it is refreshed from both corners on every read.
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
        /// 墙体路径起点
        /// </summary>
        public Core_WallCorner StartCorner
        {
            get { return mStartCorner; }
            set
            {
                // Unregisters from the old corner before registering with the new one, so no
                // corner keeps a stale entry. The value must not be null, since AddWall is called
                // on it.
                if (mStartCorner != null)
                {
                    mStartCorner.RemoveWall(this);
                }

                mStartCorner = value;
                mStartCorner.AddWall(this);
            }
        }

        /// <summary>
        /// 墙体路径终点
        /// </summary>
        public Core_WallCorner EndCorner
        {
            get { return mEndCorner; }
            // Follows the same registration rule as StartCorner.
            set
            {
                if (mEndCorner != null)
                {
                    mEndCorner.RemoveWall(this);
                }

                mEndCorner = value;
                mEndCorner.AddWall(this);
            }
        }

        /// <summary>
        /// 墙体路径上的两个端点， Vector2类型
        /// 主要供透视图使用
        /// </summary>
        public Vector2[] PathPointsV2
        {
            get
            {
                // Reads the cached mPathPoints rather than the corners, so it holds the values
                // from the last PathPoints read or BaseBuild. Each point keeps x and puts z in y.
                Vector2[] points = new Vector2[mPathPoints.Length];
                for (int index = 0; index < mPathPoints.Length; index++)
                {
                    points.SetValue(new Vector2(mPathPoints[index].x, mPathPoints[index].z), index);
                }

                points[0] = new Vector2(mPathPoints[0].x, mPathPoints[0].z);
                points[1] = new Vector2(mPathPoints[1].x, mPathPoints[1].z);
                return points;
            }
        }

        /// <summary>
        /// 墙体长度
        /// </summary>
        public virtual float Length
        {
            // Goes through PathPoints, so it follows the corners when both are set.
            get => (PathPoints[1] - PathPoints[0]).magnitude;
        }

        public override Vector3 Position
        {
            get
            {
                // Recomputed as the corner midpoint on each read, without Suspend, whereas
                // BaseBuild stores the midpoint raised by Suspend in the same field.
                position = (StartCorner.Position + EndCorner.Position)/2;
                return position;
            }
        }

        public override Vector3 LocalPosition
        {
            get
            {
                localPostion = (StartCorner.LocalPosition + EndCorner.LocalPosition)/2;
                return localPostion;
            }
        }

        /// <summary>
        /// 墙体高度
        /// </summary>
        public virtual float Height
        {
            get => height;
            set => height = value;
        }

        /// <summary>
        /// 墙体宽度，厚度
        /// </summary>
        public virtual float Thick
        {
            get => thick;
            set => thick = value;
        }

        /// <summary>
        /// 悬浮高度
        /// </summary>
        public float Suspend
        {
            get => mSuspend;
            set => mSuspend = value;
        }

        /// <summary>
        /// 包含在墙体对象下的dws集合属性
        /// </summary>
        public List<Core_DoorOrWindow> DoorOrWinList
        {
            get => doorOrWinList;
        }

        /// <summary>
        /// dws的绕Y轴的旋转值，配合core2里面的房间旋转方法使用，用来平衡在多次旋转之后的值
        /// </summary>
        public float RotateY
        {
            get => rotateY;
            set => rotateY = value;
        }

        public virtual Vector3 GetDirection()
        {
            // Zero when the corners coincide, since Normalize leaves a vector that short as zero.
            mDir = EndCorner.Position - StartCorner.Position;

            mDir.Normalize();
            return mDir;
        }

        public void AddDoorOrWin(Core_DoorOrWindow dw)
        {
            doorOrWinList.Add(dw);
            dw.AttachWall = this;
        }

        public void RemoveDoorOrWin(Core_DoorOrWindow dw)
        {
            dw.AttachWall = null;
            doorOrWinList.Remove(dw);
        }

        /// <summary>
        /// 将墙上所有的门窗对象按坐标顺序排序
        /// </summary>
        protected List<Core_DoorOrWindow> SortDoorOrWins()
        {
            // Insertion sort along the wall. Positions are compared on x, or on z when the wall's
            // x change is under 0.001, and the flags flip the sign so the order runs from start to
            // end.
            Vector3 startPos = StartCorner.Position;
            Vector3 endPos = EndCorner.Position;
            int xFlag = (endPos.x - startPos.x) > 0 ? 1 : -1;
            int yFlag = (endPos.z - startPos.z) > 0 ? 1 : -1;
            bool bX = true;
            if (Mathf.Abs(endPos.x - startPos.x) < 0.001)
            {
                bX = false;
            }

            var orderDoorOrWins = new List<Core_DoorOrWindow>();
            for (int i = 0; i < doorOrWinList.Count; i++)
            {
                var doorOrWin = doorOrWinList[i];
                for (int j = 0; j < orderDoorOrWins.Count; j++)
                {
                    var data = orderDoorOrWins[j];
                    double value;
                    if (bX)
                    {
                        value = (data.Position.x - doorOrWin.Position.x) * xFlag;
                    }
                    else
                    {
                        //按Y轴值排序
                        value = (data.Position.z - doorOrWin.Position.z) * yFlag;
                    }

                    // An object goes before the first sorted entry at or beyond it, so among equal
                    // positions the later one in doorOrWinList comes first. For example, on a wall
                    // along +x with sorted x values 1 and 3, an object at 2 gives -1 and then 1,
                    // so it is inserted at index 1.
                    if (value >= 0)
                    {
                        orderDoorOrWins.Insert(j, doorOrWin);
                        break;
                    }

                    // No sorted entry is at or beyond it, so it goes at the end.
                    if (j == orderDoorOrWins.Count - 1)
                    {
                        orderDoorOrWins.Add(doorOrWin);
                        break;
                    }
                }

                // The first object has nothing to compare against, so the inner loop does not run
                // and the object is added here.
                if (orderDoorOrWins.Count == 0)
                {
                    orderDoorOrWins.Add(doorOrWin);
                }
            }

            return orderDoorOrWins;
        }

        protected Vector3[] GetDoorOrWinStartAndEndPos(Core_DoorOrWindow doorOrWin)
        {
            Vector3 dwSize = doorOrWin.Size;
            Vector3 dir = GetDirection();
            var dwPos = doorOrWin.Position;
            var dwLocalPos = doorOrWin.LocalPosition;
            // Returns world start, world end, local start and local end, each half of Size.x
            // before or after the object's position along the wall direction.
            var dwStartPos = dwPos - dir * dwSize.x / 2;
            var dwEndPos = dwPos + dir * dwSize.x / 2;
            var dwStartLocalPos = dwLocalPos - dir * dwSize.x / 2;
            var dwEndLocalPos = dwLocalPos + dir * dwSize.x / 2;
            Vector3[] vector3S = new Vector3[]
            {
                dwStartPos, dwEndPos, 
                dwStartLocalPos, dwEndLocalPos
            };
            return vector3S;
        }

        /// <summary>
        /// 重绘墙上所有门窗的方法
        /// </summary>
        public virtual void BuildDoorOrWins()
        {
            for (int i = 0; i < doorOrWinList.Count; i++)
            {
                Core_DoorOrWindow dorOrWin = doorOrWinList[i];
                dorOrWin.Build();
            }
        }

        /// <summary>
        /// 重绘和门窗位置相关的墙体和墙角
        /// </summary>
        public virtual void BuildSimpleCornersAndWalls()
        {
            for (int i = 0; i < subCornerList.Count; i++)
            {
                Core_WallCorner corner = subCornerList[i];
                corner.Build();
            }
            for (int i = 0; i < subWallList.Count; i++)
            {
                Core_Wall wall = subWallList[i];
                wall.Build();
            }
        }

        /// <summary>
        /// 构造与门窗有关的用于占位的墙 及对应的角落信息
        /// </summary>
        public virtual void BuildAboutDoorOrWinsInfo()
        {
            BuildDoorOrWins();
            StartCorner.Build();
            EndCorner.Build();
            InitSimpleCornersAndWalls();
            BuildSimpleCornersAndWalls();
            // When objects are attached, this wall's own Build is not called here; only its
            // sub-walls are built.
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
        /// Refreshes direction, cached path points and the stored position from the corners. Build
        /// here, in Core_SubPrefabWall and in Core_SubStraightManualWall calls it first.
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

            position = (StartCorner.Position + EndCorner.Position)/2;
            position.y+=Suspend;
        }

        public override void Build()
        {
            BaseBuild();
        }

        /// <summary>
        /// 根据输入的墙角找到和其连接的对方的墙角
        /// </summary>
        public virtual Core_WallCorner GetAnothorCorner(Core_WallCorner corner)
        {
            // Returns null when the corner is neither end. The argument must not be null, since
            // Equals is called on it.
            if (corner.Equals(StartCorner))
            {
                return EndCorner;
            }

            if (corner.Equals(EndCorner))
            {
                return StartCorner;
            }

            return null;
        }

        /// <summary>
        /// 判断输入的位置是不是该墙体的端点上
        /// </summary>
        public virtual bool IsCorner(Vector3 point)
        {
            // A point within 0.01 of either end counts as a corner.
            if (Vector3.Distance(point, StartCorner.Position) < 0.01f
                || Vector3.Distance(point, EndCorner.Position) < 0.01f)
            {
                return true;
            }

            return false;
        }

        public virtual bool IsCorner(Core_WallCorner wc)
        {
            if (StartCorner.Equals(wc) || EndCorner.Equals(wc))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 获取墙体的原始中点
        /// </summary>
        public virtual Vector3 GetCenter()
        {
            return (PathPoints[0] + PathPoints[1]) * 0.5f;
        }

// 判断墙是否将数值位置entity位置装下
        public bool IsPointOnWall(Vector3 pos)
        {
            // Both unit vectors, start to pos and pos to end, must lie within distance 1 of the
            // wall direction, which means under 60 degrees from it, so points beside the line pass
            // too. A pos exactly on a corner leaves a zero vector at distance 1 and fails.
            Vector3 vec = pos;
            Vector3 wallDir = GetDirection();
            Vector3 vec1 = vec - StartCorner.Position;
            vec1.Normalize();
            Vector3 vec2 = EndCorner.Position - vec;
            vec2.Normalize();
            if (Vector3.Distance(wallDir, vec1) < 1 && Vector3.Distance(wallDir, vec2) < 1)
            {
                return true;
            }


            return false;
        }


        public virtual WallDecorateParam GetDecorateParam()
        {
            return new WallDecorateParam()
                {Thick = this.Thick, Height = this.Height, ShowStatus = this.IsShowStatus};
        }

        public virtual void SetWallDecorateParam(WallDecorateParam param)
        {
            // Thick and Height go through the virtual setters, while visibility is written
            // straight to the field and copied to every sub-wall.
            Thick = param.Thick;
            Height = param.Height;
            mIsShowStatus = param.ShowStatus;
            for (int i = 0; i < subWallList.Count; i++)
            {
                subWallList[i].mIsShowStatus = mIsShowStatus;
            }
        }

        /// <summary>
        ///     将指定坐标投射到一点，这个点和墙体的start组成的向量正好和wall方向同向
        ///     并且将这个指定坐标投射到投射到wall上去
        //         start
        //  x
        //         
        //            pos
        //                          end
        //
        //
        // pos是要投射的数值点
        // x是在投射条件下求出来的投射到wall长度方向上的点
        // 注意当x超出 wall StartCorner和wall EndCorner的范围的时候，x会取离自己最近的StartCorner和wall EndCorner来投射
        //
        // 比如在这个条件下
        // x
        //
        //         start
        //            pos
        //                          end
        //所以x会返回start
        /// </summary>
        public Vector3 Project(Vector3 pos)
        {
            Vector3 dir = GetDirection();
            Vector3 toVetor = pos - StartCorner.Position;
            Vector3 projectVector = Vector3.Project(toVetor, dir);
            Vector3 projectPos = StartCorner.Position + projectVector;
            Vector3 projectToStartPos = projectPos - StartCorner.Position;
            // A projection along the wall past Length snaps to the end, and one behind the start
            // snaps to the start. For example, with the start at the origin and a wall along +x of
            // length 4, pos (5,0,1) gives the end, (-1,0,1) gives the start and (2,0,1) gives
            // (2,0,0).
            if (Dranonor.Util.IsFloat3ApproximatelyEqual(Vector3.Angle(projectToStartPos, GetDirection()), 0))
            {
                if (projectVector.magnitude > Length)
                {
                    projectPos = EndCorner.Position;
                }
            }
            else if (Vector3.Angle(projectToStartPos, GetDirection()) > 90f)
            {
                projectPos = StartCorner.Position;
            }

            return projectPos;
        }
        /// <summary>
        /// 和Project唯一的区别是，不考虑墙的长度，也就是当x在上一个例子中只会返回x的大概长投影而不会只返回start
        /// </summary>
        public Vector3 ProjectWithOutLimit(Vector3 pos)
        {
            Vector3 dir = GetDirection();
            Vector3 toVetor = pos - StartCorner.Position;
            Vector3 projectVector = Vector3.Project(toVetor, dir);
            Vector3 projectPos = StartCorner.Position + projectVector;
            
            return projectPos;
        }
        
        public override void Clear()
        {
            base.Clear();
            // After the base clear, removes this wall from both corners' lists; the corner fields
            // themselves stay set.
            if (StartCorner != null)
            {
                StartCorner.RemoveWall(this);
            }

            if (EndCorner != null)
            {
                EndCorner.RemoveWall(this);
            }
        }
    }
}
