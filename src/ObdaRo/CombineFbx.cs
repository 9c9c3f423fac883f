/*
 * Merges the meshes under a floor plan's placement groups into combined meshes, each kept under a
 * vertex limit. CombineUtil feeds each group to a CombineGroupClass, which recurses through nested
 * groups, placements and child objects, collecting each level's local rotation and scale into
 * lists. FillMeshInfo uses those lists to bake vertices into world space. It appends UVs, normals
 * and per-submesh triangle lists keyed by bundle id and submesh number, so repeated bundles share
 * a submesh and material. When a buffer would overflow, a new CombineGroupClass is created and
 * registered in CombineUtil.CombineClassList. Build turns one buffer into a GameObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Dranonor;

namespace ObdaRo
{
    /// <summary>
    /// Vertex, UV, normal and material buffers for one combined mesh. Triangles, Materials and
    /// BundleIds grow together, so entry i of each describes submesh i.
    /// </summary>
    public class CombineBaseClass
    {
        public List<Vector3> Vertices;
        public List<Vector2> Uvs;
        public List<Vector2> Uv2s;
        public List<Vector3> Normals;
        public List<Material> Materials;
        public List<List<int>> Triangles;
        public List<string> BundleIds;
        public int SubMeshCount;
        
        protected MeshRenderer render;
        protected MeshFilter filter;
        protected Mesh mesh;
        protected GameObject gameObject;
        protected FloorPlan attachPlan;
        /// <summary>
        /// 60000 stays under the 65535 vertices addressable by Unity's default 16-bit index format.
        /// </summary>
        protected int MaxVerticesCount = 60000;
  
        public CombineBaseClass()
        {
            Init();
        }

        public CombineBaseClass(FloorPlan plan)
        {
            attachPlan = plan;
            Init();
        }

        /// <summary>
        /// True only once Vertices holds more than MaxVerticesCount entries; exactly 60000 still
        /// counts as within the limit.
        /// </summary>
        public bool IsExceedLimit
        {
            get
            {
                if (this.Vertices != null && this.Vertices.Count > MaxVerticesCount)
                {
                    return true;
                }
                return false;
            }
        }

        public GameObject GameObj
        {
            get
            {
                return gameObject;
            }
            set
            {
                gameObject = value;
            }
        }

        void Init()
        {
            Vertices = new List<Vector3>();
            Uvs = new List<Vector2>();
            Uv2s = new List<Vector2>();
            Normals = new List<Vector3>();
            Triangles = new List<List<int>>();
            Materials = new List<Material>();
            BundleIds = new List<string>();
        }

        public virtual void AddBaseObject(BaseObject obj)
        {

        }

        public virtual void SetGameObj(GameObject obj)
        {

        }

        /// <summary>
        /// Copies the buffers into a new Mesh. Vertices are assigned before normals and UVs, whose
        /// lengths must match the vertex count. subMeshCount comes from Materials.Count, which
        /// equals Triangles.Count, so each SetIndices call targets an existing submesh. uv2 is
        /// assigned only when it has entries.
        /// </summary>
        public virtual void Build()
        {
            gameObject = new GameObject();
            render = gameObject.AddComponent<MeshRenderer>();
            filter = gameObject.AddComponent<MeshFilter>();
            mesh = new Mesh();

            mesh.subMeshCount = this.Materials.Count;
            mesh.vertices = this.Vertices.ToArray();
            mesh.normals = this.Normals.ToArray();
            mesh.uv = this.Uvs.ToArray();
            if (this.Uv2s != null && Uv2s.Count > 0)
            {
                mesh.uv2 = this.Uv2s.ToArray();
            }
            for (int i = 0; i < this.Triangles.Count; ++i)
            {
                mesh.SetIndices(this.Triangles[i].ToArray(), MeshTopology.Triangles, i);
            }
            render.materials = this.Materials.ToArray();
            filter.mesh = mesh;
        }
    }

    /// <summary>
    /// curCombineObj starts as this instance and is replaced by a fresh buffer whenever the current
    /// one would overflow. This lets one group's geometry spread over several buffers.
    /// </summary>
    public class CombineGroupClass : CombineBaseClass
    {
        public List<Placement> CombinePlacementList = new List<Placement>();
        // 一个mesh中可以有多个subMesh，多个subMesh可以包含相同的顶点以及材质
        // 合并一个物体output数据的时候，统一不清
        CombineBaseClass curCombineObj;
        Placement curAddPlacement;
        int curAddingObjSubMeshCount;//当前添加的物体已经产生了多少个subMesh，因为合并的对象可能有多个subMesh，写到Triangles的是转成了新的

        public CombineGroupClass(FloorPlan plan)
            : base(plan)
        {
            CombinePlacementList.Clear();
            curCombineObj = this;
        }

        public CombineGroupClass()
        {
            CombinePlacementList.Clear();
            curCombineObj = this;
        }

        /// <summary>
        /// Uses the custom texture id up to its first dot when one is set, otherwise the bundle id.
        /// For example, "wood01.jpg" gives "wood01", so placements sharing a texture share a
        /// submesh key.
        /// </summary>
        string GetUsedBundleId(Placement plc)
        {
            if (string.IsNullOrEmpty(plc.GetCustomTextureID()))
            {
                return plc.BundleId;
            }
            else
            {
                return plc.GetCustomTextureID().Split(new char[] { '.' })[0];
            }
        }

        /// <summary>
        /// 添加mesh顶点信息
        /// </summary>
        void FillMeshInfo(GameObject obj, ref List<Quaternion> rotList, ref List<Vector3> scaleList)
        {
            // Switches buffers if the current one already went over the limit before this node is
            // added.
            if (curCombineObj.IsExceedLimit)
            {
                curCombineObj = CombineUtil.CreateCombineGroupClass(attachPlan);
            }

            GameObject realBodyModel = obj;
            MeshFilter mf = realBodyModel.GetComponent<MeshFilter>();
            Renderer mr = realBodyModel.GetComponent<MeshRenderer>();

            if (mf != null && mr != null)
            {
                Mesh mesh = mf.sharedMesh;
                if (mesh == null)
                {
                    return;
                }

                // This node's own rotation and scale are appended last, so the lists run from the
                // outermost group down to this node.
                rotList.Add(obj.transform.localRotation);
                scaleList.Add(obj.transform.localScale);

                Vector3 pos = obj.transform.position;
                // totalQt composes the rotations from outer to inner and is used only for normals.
                // Vertices also get scale and position in TransformToWorldCoordinateSystem.
                Quaternion totalQt = Quaternion.identity;
                for (int i = 0; i < rotList.Count; ++i)
                {
                    totalQt = totalQt * rotList[i];
                }

                Vector3[] vertices = mesh.vertices;
                Vector2[] uvs = mesh.uv;
                Vector3[] normals = mesh.normals;
                int vertexCount = 0;
                // mesh.vertexCount is added once per submesh because each submesh pass below
                // appends the whole vertex array again. A 1000-vertex mesh with 3 submeshes counts
                // as 3000.
                for (int i = 0; i < mesh.subMeshCount; ++i)
                {
                    vertexCount += mesh.vertexCount;
                }
                // A mesh that alone reaches the limit is skipped with a warning, since no empty
                // buffer could hold it.
                if (vertexCount >= this.MaxVerticesCount)
                {
                    Debug.LogWarning("exceed vertices! " + curAddPlacement.BundleId);
                    return;
                }
                // If adding would push the buffer past the limit, a new buffer takes the whole
                // mesh. For example, 59000 held plus 3000 new opens a fresh buffer.
                if (curCombineObj.Vertices.Count + vertexCount > MaxVerticesCount)
                {
                    curCombineObj = CombineUtil.CreateCombineGroupClass(attachPlan);
                }

                int trianglesCount = curCombineObj.Triangles.Count;
                for (int i = 0; i < mesh.subMeshCount; ++i)
                {
                    // Offset for this submesh's indices: its copy of the vertices is appended
                    // after whatever the buffer already holds.
                    var originalIdx = curCombineObj.Vertices.Count;
                    List<int> curList;
                    int[] triangles = mesh.GetTriangles(i);

                    // The counter runs across the whole placement, not per node. So the n-th
                    // submesh of any two placements with the same key merges into one submesh.
                    string bundleIdAndSubIndex = GetUsedBundleId(curAddPlacement) + "_" + curAddingObjSubMeshCount;
                    ++curAddingObjSubMeshCount;
                    
                    if (curCombineObj.BundleIds.Contains(bundleIdAndSubIndex))
                    {
                        // 使用当前subMesh
                        curList = curCombineObj.Triangles[curCombineObj.BundleIds.IndexOf(bundleIdAndSubIndex)];
                    }
                    else
                    {
                        // 新开创一个submesh
                        curCombineObj.Triangles.Add(new List<int>());
                        curList = curCombineObj.Triangles[curCombineObj.Triangles.Count - 1];
                        // The material of the first placement to create a key is the one the
                        // merged submesh keeps.
                        curCombineObj.Materials.Add(mr.sharedMaterials[i]);
                        curCombineObj.BundleIds.Add(bundleIdAndSubIndex);
                    }

                    for (int j = 0; j < triangles.Length; ++j)
                    {
                        
                        curList.Add(triangles[j] + originalIdx);
                    }

                    // Appends every vertex, not only those this submesh indexes, so the offsets
                    // stay in line with originalIdx.
                    TransformToWorldCoordinateSystem(triangles, vertices, pos, rotList, scaleList);

                    for (int j = 0; j < vertices.Length; ++j)
                    {
                        // UVs and normals are padded with zeros where the source arrays are
                        // shorter, keeping all three buffers the same length.
                        curCombineObj.Uvs.Add(j < uvs.Length ? uvs[j] : Vector2.zero);
                    }
                    for (int j = 0; j < vertices.Length; ++j)
                    {
                        curCombineObj.Normals.Add(j < normals.Length ? totalQt * normals[j] : Vector3.zero);
                    }
                }
            }
        }

        /// <summary>
        /// Applies scale then rotation from the innermost list entry outward, then adds the node's
        /// world position taken from transform.position.
        /// </summary>
        void TransformToWorldCoordinateSystem(int[] indexs, Vector3[] vertices, Vector3 pos, List<Quaternion> rotList, List<Vector3> scaleList)
        {
            for (int i = 0; i < vertices.Length; ++i)
            {
                Vector3 localVertex = vertices[i];
                for (int j = rotList.Count - 1; j > -1; --j)
                {
                    Vector3 scale = scaleList[j];
                    Quaternion qt = rotList[j];
                    localVertex.x *= scale.x;
                    localVertex.y *= scale.y;
                    localVertex.z *= scale.z;
                    localVertex = qt * localVertex;
                }
                localVertex += pos;
                curCombineObj.Vertices.Add(localVertex);
            }
        }

        /// <summary>
        /// FillMeshInfo receives copies of the lists, so its appending of this node's rotation and
        /// scale does not reach siblings. Each child gets a fresh copy with this node's values
        /// added once.
        /// </summary>
        void RecursionProcessMeshInfo(GameObject obj, ref List<Quaternion> rotList, ref List<Vector3> scaleList)
        {
            List<Quaternion> meshRotList = new List<Quaternion>(rotList);
            List<Vector3> meshScaleList = new List<Vector3>(scaleList);
            FillMeshInfo(obj, ref meshRotList, ref meshScaleList);
            int childCount = obj.transform.childCount;
            if (childCount != 0)
            {
                //不能直接使用添加到的list，因为需要找到当前类级别的rotlist的值
                for (int i = 0; i < childCount; ++i)
                {
                    List<Quaternion> rotList2 = new List<Quaternion>();
                    List<Vector3> scaleList2 = new List<Vector3>();
                    rotList2.AddRange(rotList);
                    scaleList2.AddRange(scaleList);
                    rotList2.Add(obj.transform.localRotation);
                    scaleList2.Add(obj.transform.localScale);
                    var childObj = obj.transform.GetChild(i).gameObject;
                    this.RecursionProcessMeshInfo(childObj, ref rotList2, ref scaleList2);
                }
            }
        }

        /// <summary>
        /// Resets the submesh counter so keys start at _0 for each placement. The placement's own
        /// rotation and scale go on the lists before its Body is walked; a null Body adds nothing.
        /// </summary>
        void FillPlacementMeshInfo(Placement plc, ref List<Quaternion> rotList, ref List<Vector3> scaleList)
        {
            curAddPlacement = plc;
            curAddingObjSubMeshCount = 0;// 当前placement的subMeshCount个数 
            rotList.Add(plc.gameObject.transform.localRotation);
            scaleList.Add(plc.gameObject.transform.localScale);
            GameObject realBodyModel = plc.Body;

            if (realBodyModel == null)
            {
                return;
            }
            this.RecursionProcessMeshInfo(realBodyModel, ref rotList, ref scaleList);
        }

        Vector3 MultiplyScale(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        /// <summary>
        /// Each placement and subgroup gets its own copy of the lists with this group's rotation
        /// and scale appended, so siblings never see each other's entries. Placements are recorded
        /// in CombinePlacementList.
        /// </summary>
        void FillGroupMeshInfo(PlacementGroup group, ref List<Quaternion> rotList, ref List<Vector3> scaleList)
        {
            rotList.Add(group.gameObject.transform.localRotation);
            scaleList.Add(group.gameObject.transform.localScale);
            List<Placement> placementList = group.placementList;
            for (int i = 0; i < placementList.Count; ++i)
            {
                Placement plc = placementList[i];
                List<Quaternion> curRotList = new List<Quaternion>();
                List<Vector3> curScaleList = new List<Vector3>();
                curRotList.AddRange(rotList);
                curScaleList.AddRange(scaleList);
                this.FillPlacementMeshInfo(plc, ref curRotList, ref curScaleList);
                CombinePlacementList.Add(plc);
            }

            List<PlacementGroup> groupList = group.groupList;
            for (int i = 0; i < groupList.Count; ++i)
            {
                List<Quaternion> curRotList = new List<Quaternion>();
                List<Vector3> curScaleList = new List<Vector3>();
                curRotList.AddRange(rotList);
                curScaleList.AddRange(scaleList);
                this.FillGroupMeshInfo(groupList[i], ref curRotList, ref curScaleList);
            }
        }

        /// <summary>
        /// Starts a new buffer if this one is already over the limit, then walks the group with
        /// empty rotation and scale lists.
        /// </summary>
        public override void AddBaseObject(BaseObject groupObj)
        {
            PlacementGroup groupObjT = groupObj as PlacementGroup;
            var toUse = this;
            if (toUse.IsExceedLimit)
            {
                toUse = CombineUtil.CreateCombineGroupClass(attachPlan);
                curCombineObj = toUse;
            }
            List<Quaternion> rotList = new List<Quaternion>();
            List<Vector3> scaleList = new List<Vector3>();
            this.FillGroupMeshInfo(groupObjT, ref rotList, ref scaleList);
        }

        /// <summary>
        /// Names the object and, when a plan is attached, parents it under the plan's combine root
        /// and records it in the plan's combinePlacementList.
        /// </summary>
        public override void Build()
        {
            base.Build();
            gameObject.name = "CombinePlacements";
            if (attachPlan != null)
            {
                gameObject.transform.parent = attachPlan.combinePlacmentRoot;
                attachPlan.combinePlacementList.Add(gameObject);
            }
        }

    }

    public class CombineUtil
    {
        public static bool IsCombineFloor = false;
        // 合并操作的静态引用
        public static List<CombineBaseClass> CombineClassList = new List<CombineBaseClass>();
        static List<Placement> destoryPlacementList = new List<Placement>();
        /// <summary>
        /// Hides each group's GameObject once its geometry is added and queues the combined
        /// placements in destoryPlacementList.
        /// </summary>
        public static void CombinePlacementGroups(FloorPlan plan)
        {
            CombineGroupClass curCombine = CreateCombineGroupClass(plan);
            Dictionary<string, List<Placement>> groupRefrencePlcList = new Dictionary<string, List<Placement>>();
            for (int i = 0; i < plan.groupList.Count; ++i)
            {
                PlacementGroup pg = plan.groupList[i];
                // Opens a fresh buffer between groups once the current one is over the limit.
                // Overflow inside a group is handled by the group class itself.
                if (curCombine.IsExceedLimit)
                {
                    curCombine = CreateCombineGroupClass(plan);
                }
                curCombine.AddBaseObject(pg);
                pg.gameObject.SetActive(false);
                destoryPlacementList.AddRange(curCombine.CombinePlacementList);
            }
        }

        /// <summary>
        /// Every buffer is registered in CombineClassList, including those opened on overflow
        /// inside CombineGroupClass.
        /// </summary>
        public static CombineGroupClass CreateCombineGroupClass(FloorPlan plan)
        {
            CombineGroupClass c = new CombineGroupClass(plan);
            CombineClassList.Add(c);
            return c;
        }

        public static CombineGroupClass CreateCombineGroupClass()
        {
            CombineGroupClass c = new CombineGroupClass();
            CombineClassList.Add(c);
            return c;
        }
    }
}
