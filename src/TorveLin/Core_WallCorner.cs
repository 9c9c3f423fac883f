/*
 * Models a corner where walls meet and computes, for each straight wall, the vertices of its sides
 * at this corner. Build first calls CalVertices. CalVertices groups walls by height when heights
 * differ and sorts mWalls around the corner by angle from the first wall. For each shown straight
 * wall, it then joins that wall's side to the next usable wall's side at a mitre point, or falls
 * back to plain offsets of half the wall thickness. Results go into each wall's CornersVertices,
 * and Build then caches each straight wall's direction and length in wallsDirMap and wallsLenMap.
 */
using System.Collections.Generic;
using UnityEngine;
namespace TorveLin
{
    public class Core_WallCorner : Core_BaseObject
    {
        /// <summary>
        /// Walls joined at this corner, in the order SortWalls leaves them.
        /// </summary>
        protected List<Core_Wall> mWalls;
        /// <summary>
        /// Direction cached per straight wall by Build; RemoveWall drops entries.
        /// </summary>
        protected Dictionary<Core_Wall, Vector3> wallsDirMap = new Dictionary<Core_Wall, Vector3>();
        protected Dictionary<Core_Wall, float> wallsLenMap = new Dictionary<Core_Wall, float>();
        public Core_WallCorner(string id)
        {
            ID = id;
            mWalls = new List<Core_Wall>();
        }
        public static Core_WallCorner Create(string id)
        {
            return Create(id, Vector3.zero);
        }
        public static Core_WallCorner Create(string id, Vector3 position)
        {
            return new Core_WallCorner(id) { Position = position };
        }
        /// <summary>
        /// 创建墙洞角
        /// </summary>
        /// <param name="id">唯一标识</param>
        /// <param name="position"></param>
        /// <param name="localPos"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static Core_WallCorner CreateSubWallCorner(string id, Vector3 position, Vector3 localPos, Core_BaseObject parent)
        {
            // parent must be a Core_Wall. The new corner is added to that wall's subCornerList and
            // returned typed as the base corner class.
            Core_SubWallCorner corner = new Core_SubWallCorner(id);
            corner.Position = position;
            corner.LocalPosition = localPos;
            Core_Wall parentwall = parent as Core_Wall;
            parentwall.subCornerList.Add(corner);
            return corner;
        }

        public override Vector3 Position
        {
            get
            {
                return position;
            }

            set
            {
                position = value;
            }
        }

        /// <summary>
        /// 该墙面连接线包含的墙（物理墙，墙的实例）
        /// </summary>
        public List<Core_Wall> Walls
        {
            get
            {
                return mWalls;
            }

            set
            {
                mWalls = value;
            }
        }
        /// <summary>
        /// 添加至连线
        /// </summary>
        /// <param name="wall"></param>
        public void AddWall(Core_Wall wall)
        {
            // The list is created on demand, and a wall already present is not added twice.
            if (mWalls == null)
            {
                mWalls = new List<Core_Wall>();
            }
            if (!mWalls.Contains(wall))
            {
                mWalls.Add(wall);
            }
        }
        //调整墙
        public void RemoveWall(Core_Wall wall)
        {
            if (mWalls == null)
            {
                mWalls = new List<Core_Wall>();
            }
            // When the wall is present, the cached direction and length are dropped for every
            // straight wall in the list, not only the removed one; Build adds them back.
            if (mWalls.Contains(wall))
            {
                for (int i = 0; i < mWalls.Count; i++)
                {
                    if (mWalls[i] is Core_StraightManualWall)
                    {
                        wallsDirMap.Remove(mWalls[i]);
                        wallsLenMap.Remove(mWalls[i]);
                    }
                }
                mWalls.Remove(wall);
            }
        }
        /// <summary>
        /// 获取两墙之间的角度
        /// </summary>
        /// <param name="wall_1"></param>
        /// <param name="wall_2"></param>
        /// <returns></returns>
        protected float GetDirsAngle(Core_Wall wall_1, Core_Wall wall_2
        )
        {
            // Each wall is measured by the vector from this corner to its far end.
            Vector3 v_1 = GetWallOtherCalPoint(wall_1) - Position;
            Vector3 v_2 = GetWallOtherCalPoint(wall_2) - Position;
            return Dranonor.GraphicAlgorithm.CalAngle(v_1, v_2);
        }
        /// <summary>
        /// 顺时针排序
        /// </summary>
        protected void SortWalls()
        {
            // Bidirectional bubble sort by angle from the wall that is first on entry. Each
            // forward pass moves the largest angle up to position j; j then shrinks and a backward
            // pass moves the smallest angle down to i. Fewer than two walls leave the list as it
            // is.
            if (mWalls.Count > 1)
            {
                var standardWall = mWalls[0];
                for (int i = 0, j = mWalls.Count - 1; i < j; i++)
                {
                    Core_Wall wallTemp;
                    for (int k = i; k < j; k++)
                    {
                        if (GetDirsAngle(standardWall, mWalls[k]) > GetDirsAngle(standardWall, mWalls[k + 1]))
                        {
                            wallTemp = mWalls[k];
                            mWalls[k] = mWalls[k + 1];
                            mWalls[k + 1] = wallTemp;
                        }

                    }
                    j -= 1;
                    for (int k = j; k > i; k--)
                    {
                        if (GetDirsAngle(standardWall, mWalls[k]) < GetDirsAngle(standardWall, mWalls[k - 1]))
                        {
                            wallTemp = mWalls[k];
                            mWalls[k] = mWalls[k - 1];
                            mWalls[k - 1] = wallTemp;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 获取墙另一端的计算点
        /// </summary>
        /// <param name="wall"></param>
        /// <returns></returns>
        protected Vector3 GetWallOtherCalPoint(Core_Wall wall)
        {
            // Other wall types yield the origin, so their vector in GetDirsAngle is minus this
            // corner's position.
            if (wall is Core_StraightManualWall || wall is Core_PrefabWall)
            {
                return wall.GetAnothorCorner(this).Position;
            }
            return Vector3.zero;
        }
        /// <summary>
        /// 获得墙高
        /// </summary>
        /// <returns></returns>
        protected float GetWallHeight()
        {
            // Lowest height among the walls; float.MaxValue when the list is empty.
            float ret = float.MaxValue;
            for (int i = 0; i < mWalls.Count; i++)
            {
                Core_Wall wall = mWalls[i];
                if (ret > wall.Height)
                {
                    ret = wall.Height;
                }
            }
            return ret;
        }
        /// <summary>
        /// 墙面角顶点默认计算(单墙或边界墙)
        /// </summary>
        protected void SetDefaultCornerVertices(Core_Wall wall, bool firstSlot)
        {
            Vector3 anotherPos = wall.GetAnothorCorner(this).Position;
            Vector3 dir = anotherPos - Position;
            dir.Normalize();
            float halfWidth = wall.Thick / 2.0f;
            // Perpendicular to the wall in the ground plane. Example: corner at the origin, wall
            // towards +x, thickness 0.2. Cross(up, +x) is (0,0,-1), so dis is (0,0,-0.1) and dis1
            // is (0,0,0.1).
            Vector3 direction = Vector3.Cross(Vector3.up, dir);
            direction.Normalize();
            Vector3 dis = Position + direction * halfWidth;
            Vector3 dis1 = Position - direction * halfWidth;
            
            Core_StraightManualWall CWall = wall as Core_StraightManualWall;
            // Writes only one side: dis to the first slot, or dis1 to the second slot.
            if (firstSlot)
            {
                SetCornersVertices(ref CWall, ref dis, true);
            }
            else
            {
                SetCornersVertices(ref CWall, ref dis1, false);
            }
        }
        /// <summary>
        /// Writes both sides of the wall at this corner as plain offsets, with no mitre; used for
        /// single, sloped or unpaired walls. The cast result is passed on unchecked, so wall must
        /// be a Core_StraightManualWall.
        /// </summary>
        protected void SetDefaultCornerVertices(Core_Wall wall)
        {
            Vector3 anotherPos = wall.GetAnothorCorner(this).Position;
            Vector3 dir = anotherPos - Position;
            dir.Normalize();
            float halfWidth = wall.Thick / 2.0f;
            Vector3 direction = Vector3.Cross(Vector3.up, dir);
            direction.Normalize();
            Vector3 dis = Position + direction * halfWidth;
            Vector3 dis1 = Position - direction * halfWidth;

            Core_StraightManualWall CWall = wall as Core_StraightManualWall;
            SetCornersVertices(ref CWall, ref dis, true);
            SetCornersVertices(ref CWall, ref dis1, false);
        }
        /// <summary>
        /// 计算墙顶点
        /// </summary>
        protected virtual void CalVertices(List<Core_Wall> walls)
        {
            //若只有一面墙存在
            if (walls.Count == 1)
            {
                // A lone straight wall gets plain offsets; a lone wall of another type is left
                // untouched.
                Core_Wall outerWall = walls[0];
                if (outerWall is Core_StraightManualWall)
                {
                    SetDefaultCornerVertices(outerWall);
                }
                return;
            }
            //若有多面墙
            SortWalls();
            //顺时针求内外角
            for (int i = 0, j = walls.Count; i < j; i++)
            {
                // Each shown straight wall that is not a sub-wall takes a turn as firstWall. Its
                // first slot at this corner is paired with the second slot of the next usable
                // wall.
                if (IsFirstWallShouldNotCal(walls[i]))
                {
                    continue;
                }
                Core_StraightManualWall firstWall = walls[i] as Core_StraightManualWall;
                //若此时墙为斜墙
                if (firstWall.TopOffSet != Vector3.zero)
                {
                    // Sloped walls, with a non-zero TopOffSet, are never mitred.
                    SetDefaultCornerVertices(firstWall);
                }
                else
                {
                    // Walks forward from i, wrapping to 0, until a straight, shown, non-sub,
                    // non-sloped wall is found. Reaching firstWall again ends the walk with no
                    // partner.
                    Core_StraightManualWall secondWall = null;
                    int k = i;
                    while (secondWall == null)
                    {
                        if (k == walls.Count - 1)
                        {
                            k = 0;
                        }
                        else
                        {
                            k++;
                        }
                        if (walls[k].Equals(firstWall))
                        {
                            break;
                        }
                        secondWall = walls[k] as Core_StraightManualWall;
                        //若该点为临界点，且第二面墙为斜墙或者该点重合
                        if (IsSecondWallShouldNotCal(secondWall) || (secondWall != null && secondWall.TopOffSet != Vector3.zero))
                        {
                            secondWall = null;
                        }
                    }
                    if (secondWall == null)
                    {
                        SetDefaultCornerVertices(firstWall);
                    }
                    else
                    {
                        Vector3 anotherPos = firstWall.GetAnothorCorner(this).Position;
                        Vector3 dir_1 = anotherPos - Position;
                        anotherPos = secondWall.GetAnothorCorner(this).Position;
                        Vector3 dir_2 = anotherPos - Position;
                        dir_1.Normalize();
                        dir_2.Normalize();
                        // A zero-length direction means a far end coincides with this corner, so
                        // plain offsets are written.
                        if (dir_1.magnitude == 0 || dir_2.magnitude == 0)
                        {
                            SetDefaultCornerVertices(firstWall, true);
                            SetDefaultCornerVertices(secondWall, false);
                        }
                        else
                        {
                            // dis lies on the Cross(up, dir_1) side of firstWall and goes to its
                            // first slot; dis2 lies on the Cross(dir_2, up) side of secondWall and
                            // goes to its second slot.
                            float halfWidth = firstWall.Thick / 2.0f;
                            Vector3 direction = Vector3.Cross(Vector3.up, dir_1);
                            direction.Normalize();
                            Vector3 dis = Position + direction * halfWidth;
                            halfWidth = secondWall.Thick / 2.0f;
                            Vector3 direction_1 = Vector3.Cross(dir_2, Vector3.up);
                            direction_1.Normalize();
                            Vector3 dis2 = Position + direction_1 * halfWidth;
                            SetCornersVertices(ref firstWall, ref dis, true);
                            SetCornersVertices(ref secondWall, ref dis2, false);
                            //两墙的夹角
                            dir_1.Normalize();
                            dir_2.Normalize();
                            float angle = Vector3.Angle(dir_1, dir_2);
                            // Above 30 degrees the offsets may be replaced below by a mitre point;
                            // at 30 or less they are written again unchanged.
                            if (angle > 30)
                            {
                                // Parallel or opposite walls (|dot| about 1) have no usable
                                // crossing point, so plain offsets are used.
                                if (Dranonor.Util.IsFloat3ApproximatelyEqual(Mathf.Abs(Vector3.Dot(dir_1, dir_2)), 1))
                                {
                                    Vector3 newDir_1 = Vector3.Cross(dir_1, Vector3.up);
                                    newDir_1.Normalize();
                                    SetDefaultCornerVertices(firstWall, true);
                                    SetDefaultCornerVertices(secondWall, false);
                                }
                                else
                                {
                                    // Crossing of the line through dis along dir_1 with the line
                                    // through dis2 along dir_2; a zero result leaves the offsets
                                    // written above in place. Example: walls along +x and +z from
                                    // the origin with thickness 0.2 give dis (0,0,-0.1) and dis2
                                    // (-0.1,0,0). Those two lines meet at (-0.1,0,-0.1).
                                    Vector3 intersectPos = Dranonor.GraphicAlgorithm.GetIntersectPos(dis, dir_1, dis2, dir_2);
                                    if (!intersectPos.Equals(Vector3.zero))
                                    {
                                        Vector3 ratioPos = intersectPos;
                                        ratioPos.y = position.y + GetWallHeight();
                                        SetCornersVertices(ref firstWall, ref intersectPos, true);
                                        SetCornersVertices(ref secondWall, ref intersectPos, false);
                                    }
                                }
                            }
                            else
                            {
                                SetCornersVertices(ref firstWall, ref dis, true);
                                SetCornersVertices(ref secondWall, ref dis2, false);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 顶点默认计算(多墙),（对每段墙同高的分段分别进行顶点计算）
        /// </summary>
        public void CalVertices()
        {
            // -1 marks that no height has been seen yet. When heights differ, only straight walls
            // are grouped, one group per exact height, and each group is computed separately.
            // Heights 3, 3 and 2.8 give groups [a, b] and [c], and the lone c gets plain offsets.
            bool isDiffHeight = false;
            float firstWallHeight = -1;
            for (int i = 0; i < mWalls.Count; i++)
            {
                Core_Wall item = mWalls[i];
                if (firstWallHeight == -1)
                {
                    firstWallHeight = item.Height;
                }
                else if (item.Height != firstWallHeight)
                {
                    isDiffHeight = true;
                    break;
                }
            }
            if (isDiffHeight)
            {
                Dictionary<float, List<Core_Wall>> wallGroup = new Dictionary<float, List<Core_Wall>>();
                for (int i = 0; i < mWalls.Count; i++)
                {
                    if (!(mWalls[i] is Core_StraightManualWall))
                    {
                        continue;
                    }
                    Core_Wall wall = mWalls[i];
                    if (!wallGroup.ContainsKey(wall.Height))
                    {
                        wallGroup.Add(wall.Height, new List<Core_Wall>());
                    }
                    List<Core_Wall> walls = wallGroup[wall.Height];
                    walls.Add(wall);
                }
                foreach (var list in wallGroup.Keys)
                {
                    CalVertices(wallGroup[list]);
                }
            }
            else
            {
                CalVertices(mWalls);
            }
        }
        protected virtual bool IsFirstWallShouldNotCal(Core_Wall wall)
        {
            // Excluded as a first wall: non-straight, hidden or sub-walls.
            return !(wall is Core_StraightManualWall) || !wall.IsShown || wall is Core_SubStraightManualWall;
        }
        protected virtual bool IsSecondWallShouldNotCal(Core_Wall wall)
        {
            // null returns false here. The caller's loop then keeps looking, because secondWall is
            // still null.
            return wall != null && (!wall.IsShown || wall is Core_SubStraightManualWall);
        }
        /// <summary>
        /// 设置墙体每个角的顶点 4个
        /// </summary>
        /// <param name="wall"></param>
        /// <param name="pos"></param>
        /// <param name="firstSlot"></param>
        protected void SetCornersVertices(ref Core_StraightManualWall wall, ref Vector3 pos, bool firstSlot)
        {
            // Vertices are stored relative to wall.Position. For pos (2,0,1) and wall at (1,0,1),
            // the stored value is (1,0,0). Slots 0/1 belong to the start corner and 2/3 to the end
            // corner, with firstSlot choosing the first slot of each pair.
            var temp = pos - wall.Position;
            if (wall.StartCorner.Equals(this))
            {
                if (firstSlot)
                {
                    Dranonor.Util.SetVector3Value(ref temp, ref wall.CornersVertices[0]);
                }
                else
                {
                    Dranonor.Util.SetVector3Value(ref temp, ref wall.CornersVertices[1]);
                }
            }
            else
            {
                if (firstSlot)
                {
                    Dranonor.Util.SetVector3Value(ref temp, ref wall.CornersVertices[2]);
                }
                else
                {
                    Dranonor.Util.SetVector3Value(ref temp, ref wall.CornersVertices[3]);
                }
            }
        }
        /// <summary>
        /// Writes absolute components without subtracting wall.Position, unlike the ref overload.
        /// </summary>
        private void SetCornersVertices(ref Core_StraightManualWall wall, float x, float y, float z, bool firstSlot)
        {
            if (wall.StartCorner.Equals(this))
            {
                if (firstSlot)
                {
                    wall.CornersVertices[0].x = x;
                    wall.CornersVertices[0].y = y;
                    wall.CornersVertices[0].z = z;
                }
                else
                {
                    wall.CornersVertices[1].x = x;
                    wall.CornersVertices[1].y = y;
                    wall.CornersVertices[1].z = z;
                }
            }
            else
            {
                if (firstSlot)
                {
                    wall.CornersVertices[2].x = x;
                    wall.CornersVertices[2].y = y;
                    wall.CornersVertices[2].z = z;
                }
                else
                {
                    wall.CornersVertices[3].x = x;
                    wall.CornersVertices[3].y = y;
                    wall.CornersVertices[3].z = z;
                }
            }
        }
        public override void Build()
        {
            // Vertices are computed before the caches are refreshed. Each straight wall's
            // direction and length entry is then added or overwritten.
            CalVertices();
            for (int i = 0; i < Walls.Count; i++)
            {
                Core_Wall wall = Walls[i];
                if (wall is Core_StraightManualWall)
                {
                    if (wallsDirMap.ContainsKey(wall))
                    {
                        wallsDirMap[wall] = wall.GetDirection();
                        wallsLenMap[wall] = wall.Length;
                    }
                    else
                    {
                        wallsDirMap.Add(wall, wall.GetDirection());
                        wallsLenMap.Add(wall, wall.Length);
                    }
                }
            }
        }
        public override void Clear()
        {
        }
    }
}
