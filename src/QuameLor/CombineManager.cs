/*
 * Subclasses the Dranonor combine manager to merge a floor plan's parts and to copy room surface
 * meshes into TorveLin core objects. CombineFloorPlan reads every collection from
 * plan.delegateForPreviewCombine. It merges walls, placements, doors or windows and rooms
 * according to the base class switches. It then builds a bounding box from the wall corners and
 * marks the plan combined. InitCoreRoom and FillFloorMeshInfo copy vertex, UV, normal, index,
 * position and material data from a room's floor, ceiling and roof into a new core room.
 */
using Dranonor;
using UnityEngine;

namespace QuameLor
{
    public class CombineManager : Dranonor.CombineManager
    {
        /// <summary>
        /// Static members are not virtual. This getter and InitInstance take effect only when
        /// reached through QuameLor.CombineManager, and then instance holds this subclass.
        /// </summary>
        public static new Dranonor.CombineManager Instance
        {
            get
            {
                // The subclass is created lazily on the first read made through this type.
                if (instance == null)
                {
                    InitInstance();
                }
                return instance;
            }
        }

        protected static new void InitInstance()
        {
            // instance is the static field shared with the base class, so after this runs, reads
            // of it through either class return this subclass.
            instance = new CombineManager();
        }


        /// <summary>
        /// 合并墙
        /// </summary>
        /// <param name="uPlan"></param>
        public override void CombineFloorPlan(Dranonor.FloorPlan uPlan)
        {
            Debug.Log("Start to combine floorplan");
            // The as cast gives null when uPlan is not of the unqualified FloorPlan type, and the
            // first member access on plan below would then throw.
            FloorPlan plan = uPlan as FloorPlan;
            //合并引擎自带墙体
            if (!Dranonor.SceneLoader.Instance.IsReplaceWorldByRenderedBundle)
            {
                // Straight walls are merged only when the world is not replaced by a rendered
                // bundle; prefab walls below are merged in either case.
                CombineStraightWall(plan, plan.delegateForPreviewCombine.Walls);
            }
            //合并拐角墙(非引擎自带墙体)
            CombinePrefabWall(plan, plan.delegateForPreviewCombine.Walls);

            //合并设备
            if (Dranonor.CombineManager.IsCombinePlacement)
            {
                // Placements and placement groups are merged together, both gated by the same
                // switch.
                CombinePlacements(plan, plan.delegateForPreviewCombine.Core_Placements);
                CombinePlacementGroups(plan, plan.delegateForPreviewCombine.Core_Groups);
            }

            //合并门窗
            if (Dranonor.CombineManager.IsCombineDoorOrWin)
            {
                CombineDoorOrWins(plan, plan.delegateForPreviewCombine.DoorOrWins);
            }

            //合并房间
            CombineRooms(plan, plan.delegateForPreviewCombine.Core_Rooms);

            //计算顶点包围盒
            Bounds bounds = new Bounds();
            //标记是否是第1个判断的顶点
            bool IsFirstVertex = true;
            // The first corner sets the centre with zero size, and each later corner grows the
            // box. With no corners the box stays at the origin with zero size. Example: corners
            // (0,0,0) and (10,0,4) give centre (5,0,2) and size (10,0,4).
            for (int i = 0; i < plan.delegateForPreviewCombine.Corners.Count; i++)
            {
                TorveLin.Core_WallCorner corner = plan.delegateForPreviewCombine.Corners[i];
                if (IsFirstVertex)
                {
                    bounds.center = corner.Position;
                    IsFirstVertex = false;
                    continue;
                }
                bounds.Encapsulate(corner.Position);
            }
            //double the Box && move it up
            bounds.center += new Vector3(0, plan.Height / 2f, 0);
            // Together with the centre shift above, this stretches the box upward by plan.Height
            // from the corners' lowest y. With Height 3 the example becomes centre (5,1.5,2) and
            // size (10,3,4), spanning y 0 to 3.
            bounds.size += new Vector3(0, plan.Height, 0);


            plan.IsCombined = true;
            // IsCombined is set for every plan, but only a plan whose parent is not the world gets
            // ValidBounds and a collider cube.
            if (plan.ParentObject.ClsID != ObjectFactory.CLSID_WORLD)
            {
                //给楼层创建碰撞盒子,以便将物体放置到楼层内
                plan.ValidBounds = bounds;
                plan.CalColliderCube();
            }

            Debug.Log("Completion of combine floorplan");
        }


        #region 四合一, 获取核心数据的方法
        /// <summary>
        /// 初始化房间
        /// </summary>
        /// <returns></returns>
        private TorveLin.Core_Room InitCoreRoom(Dranonor.Room room)
        {
            //创建房间的核心层对象
            TorveLin.Core_Room coreRoom = new TorveLin.Core_Room();
            TorveLin.Core_Floor coreFloor = coreRoom.GetFloor();
            TorveLin.Core_Ceiling coreCeiling = coreRoom.GetCeiling();
            TorveLin.Core_Roof coreRoof = coreRoom.GetRoof();

            Dranonor.Floor floor = room.GetFloor();
            Dranonor.Ceiling ceiling = room.GetCeiling();
            Dranonor.Roof roof = room.GetRoof();


            // The floor mesh is copied only when IsCombineFloor is set; ceiling and roof, passed
            // as Floor arguments, are always copied.
            if (Dranonor.CombineManager.IsCombineFloor)
            {
                FillFloorMeshInfo(floor, coreFloor);
            }
            FillFloorMeshInfo(ceiling, coreCeiling);
            FillFloorMeshInfo(roof, coreRoof);

            return coreRoom;
        }


        /// <summary>
        /// 房间的四个Mesh
        /// </summary>
        /// <param name="floor"></param>
        /// <param name="coreFloor"></param>
        private void FillFloorMeshInfo(Dranonor.Floor floor, TorveLin.Core_Floor coreFloor)
        {
            // The surface must carry both a MeshFilter and a MeshRenderer; a missing one throws on
            // first use below.
            MeshFilter meshFilter = floor.GetComponent<MeshFilter>();
            MeshRenderer renderer = floor.GetComponent<MeshRenderer>();
            Mesh mesh = meshFilter.mesh;
            coreFloor.MeshVertices = mesh.vertices;
            coreFloor.MeshUV = mesh.uv;
            coreFloor.MeshNormals = mesh.normals;

            coreFloor.TextureBundleID = floor.TextureBundleID;
            // Only the renderer's first material is kept, even when the mesh has several
            // submeshes.
            coreFloor.BundleMat = renderer.material;

            //子网格数量通常为1，即只有1个材质
            coreFloor.Triangles = new int[mesh.subMeshCount][];
            // The world-space position is stored, not the local one.
            coreFloor.Position = floor.transform.position;
            for (int subMesh = 0; subMesh < mesh.subMeshCount; subMesh++)
            {
                coreFloor.Triangles[subMesh] = mesh.GetIndices(subMesh);
            }

            coreFloor.IsShown = floor.StateShow;
        }


        #endregion



    }
}
