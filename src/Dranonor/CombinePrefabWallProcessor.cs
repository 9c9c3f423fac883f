/*
 * Merges prefab-based walls into combined meshes. InitCurPrefabBundleObj caches the bundle's child
 * mesh data and split-section transforms, and skips the work when the same bundle id comes again.
 * Ordinary walls repeat each child mesh once per prefab instance, scaled, rotated and moved into
 * plan space. Walls of the door or window subtype instead take the meshes of the split frame and
 * split body straight from the prefab. Sub-meshes are grouped by a material key inside objects
 * chosen by a render key, and Build files them under the plan's wall list and root.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Dranonor
{
    public class CombinePrefabWallProcessor : CombineBaseProcessor
    {
        private Vector3[] bVertices;
        private Vector2[] bUvs;
        private Vector2[] bUvs2;
        private Vector3[] bNormals;
        private int[][] bTriangle;
        private List<Material> bMaterials;
        protected List<string> bHashId;
        protected string bRenderHashId;

        private List<ChildMeshInfo> childrenMeshInfoList;

        private Quaternion bBodyRot;
        private Transform splitFrameTrans;
        private Transform splitBodyTrans;

        /// <summary>
        /// The bundle whose data currently fills childrenMeshInfoList and the split transforms. It
        /// is compared by id to skip reinitialising.
        /// </summary>
        private BundleObj curBundleObj;
        private int curBundleSubMesh = 0;
        /// <summary>
        /// Cleared when a new bundle is initialised, and extended with each new material key added
        /// for split meshes.
        /// </summary>
        private List<string> curBundleHashIds = new List<string>();

        public CombinePrefabWallProcessor(FloorPlan plan)
        {
            this.curPlan = plan;
            type = "prefabWall";
        }

        public override void AddObject(TorveLin.Core_BaseObject obj)
        {
            base.AddObject(obj);
            TorveLin.Core_PrefabWall wall = obj as TorveLin.Core_PrefabWall;
            if (obj is TorveLin.Core_SubDoorWinPrefabWall)
            {
                // Walls of the door or window subtype use the split-section meshes instead of the
                // cached child meshes.
                ProcessSubDoorOrWinWall(obj as TorveLin.Core_SubDoorWinPrefabWall);
            }
            else
            {
                ProcessNormalPrefabWall(wall);
            }
        }

        /// <summary>
        /// 初始化current bundle，如果和前一次传入的bundleobj是一样的则不初始化
        /// 用于重复的bundle墙，加载对应的prefab。
        /// </summary>
        /// <param name="bundleObj"></param>
        public void InitCurPrefabBundleObj(BundleObj bundleObj)
        {
            // A null bundle, or one without a prefab, logs an error and returns, keeping the
            // previous bundle's cached data. The split transforms are replaced only when the
            // prefab has a "splitsection" child, so a prefab without one keeps those of the last
            // bundle that had it.
            if (curBundleObj != null && bundleObj != null && curBundleObj.id.Equals(bundleObj.id))
            {
                return;
            }
            if (bundleObj == null || bundleObj.prefab == null)
            {
                Debug.LogError("bundleObj or prefabObj is null");
                return;
            }

            curBundleObj = bundleObj;
            curBundleSubMesh = 0;
            curBundleHashIds.Clear();
            GameObject curPrefab = bundleObj.prefab;
            Transform curBody = curPrefab.transform.FindChild("Body");
            Transform curBundleSplitTrans = curPrefab.transform.FindChild("splitsection");
            if (curBundleSplitTrans != null)
            {
                splitBodyTrans = curBundleSplitTrans.FindChild("Splitbody");
                splitFrameTrans = curBundleSplitTrans.FindChild("Frame");
            }

            childrenMeshInfoList = BundleMeshInfoManager.Instance.GetChildMeshInfos(bundleObj.id);
        }

        /// <summary>
        /// Builds a material key from the renderer's reflection probe, shadow-receive, light-probe
        /// and shadow-casting settings plus the material's instance id, each printed by ToString
        /// and joined with underscores. Two renderers share a sub-mesh only when all five match.
        /// </summary>
        protected string GenerateCombineId(Renderer render, Material mat)
        {
            string hash = render.reflectionProbeUsage + "_"
                + render.receiveShadows + "_"
                + render.useLightProbes + "_"
                + render.shadowCastingMode + "_"
                + mat.GetInstanceID();
            return hash;

        }

        private void InitCurBundleChildMeshInfo()
        {
        }

        /// <summary>
        /// 添加普通类型的墙的mesh 的方法，可能包括多个placement，看配置。
        /// </summary>
        /// <param name="wall"></param>
        private void ProcessNormalPrefabWall(TorveLin.Core_PrefabWall wall)
        {
            // Without cached child mesh data the wall is skipped with a warning.
            if (childrenMeshInfoList == null)
            {
                Debug.LogWarning("没找到prefab的数据");
                return;
            }
            // Prefab index i selects matching entries in the wall's scale, rotation and local
            // position lists, so each list needs at least PrefabNum entries. All positions are
            // offset by the wall's local position plus the plan's world position.
            int prefabCount = wall.PrefabNum;
            string bundleId = wall.BundleID;
            Vector3 position = wall.LocalPosition + curPlan.transform.position;
            for (int i = 0; i < prefabCount; i++)
            {
                Vector3 scale = wall.PrefabObjScaleList[i];
                Quaternion rot = wall.PrefabObjRotList[i];
                Vector3 pos = wall.PrefabObjLocalPosList[i] + position;

                for (int j = 0; j < childrenMeshInfoList.Count; j++ )
                {
                    ChildMeshInfo meshInfo = childrenMeshInfoList[j];
                    bTriangle = meshInfo.TrianglesArray;
                    bNormals = meshInfo.Normals.ToArray();
                    bUvs = meshInfo.Uvs.ToArray();
                    bUvs2 = meshInfo.Uv2s.ToArray();
                    bVertices = meshInfo.Vertices.ToArray();
                    bMaterials = meshInfo.Materials;
                    bHashId = meshInfo.HashIds;
                    bRenderHashId = meshInfo.RenderHashId;
                    CombineObject curCombineObj = GetCombineObject(bRenderHashId, bVertices.Length);
                    curCombineObj.PickEnabled = true;
                    List<Vector3> vertices = curCombineObj.Vertices;
                    List<Vector2> uvs = curCombineObj.Uvs;
                    List<Vector2> uv2s = curCombineObj.Uv2s;
                    List<List<int>> triangles = curCombineObj.Triangles;
                    List<Vector3> normals = curCombineObj.Normals;
                    // Triangle indices are offset by the vertex count read per sub-mesh before
                    // this child's vertices are appended below. All sub-meshes of one child
                    // therefore share the same offset.
                    for (int k = 0; k < bTriangle.Length; k++)
                    {
                        int verticesCount = vertices.Count;
                        int[] triangle = bTriangle[k];
                        List<int> curTriangleList;
                        string matHash = bHashId[k];
                        // HashIDs, Triangles and Materials grow together, so the index of a key in
                        // HashIDs also locates its triangle list and material.
                        if (curCombineObj.HashIDs.Contains(matHash))
                        {
                            curTriangleList = curCombineObj.Triangles[curCombineObj.HashIDs.IndexOf(matHash)];
                        }
                        else
                        {
                            curCombineObj.Triangles.Add(new List<int>());
                            curTriangleList = curCombineObj.Triangles[curCombineObj.Triangles.Count - 1];
                            curCombineObj.Materials.Add(bMaterials[k]);
                            curCombineObj.HashIDs.Add(matHash);
                        }
                        for (int t = 0; t < triangle.Length; t++)
                        {
                            curTriangleList.Add(triangle[t] + verticesCount);
                        }
                    }

                    // Each vertex is scaled per axis, rotated, then moved. For example, scale
                    // (2,1,1) turns (1,0,0) into (2,0,0) before the rotation and offset are
                    // applied.
                    for (int k = 0; k < bVertices.Length; k++)
                    {
                        Vector3 v = bVertices[k];
                        v = new Vector3(v.x, v.y, v.z);
                        v.x *= scale.x;
                        v.y *= scale.y;
                        v.z *= scale.z;
                        vertices.Add(rot * v + pos);
                    }
                    for (int k = 0; k < bUvs.Length; k++)
                    {
                        uvs.Add(bUvs[k]);
                    }
                    if (bUvs2.Length > 0)
                    {
                        for (int t = 0; t < bUvs2.Length; t++)
                        {
                            uv2s.Add(bUvs2[t]);
                        }
                    }
                    // Normals take the instance rotation only, not the scale.
                    for (int t = 0; t < bNormals.Length; t++)
                    {
                        normals.Add(rot * bNormals[t]);
                    }
                }
            }
        }

        /// <summary>
        /// For each prefab instance, this adds two meshes: the "Body" child of the split frame and
        /// the "Body" child of the split body, each with its own scale and position list. Both use
        /// the wall's prefab rotation combined with the child's local rotation. splitFrameTrans and
        /// splitBodyTrans come from InitCurPrefabBundleObj, so the bundle must be initialised
        /// first.
        /// </summary>
        private void ProcessSubDoorOrWinWall(TorveLin.Core_SubDoorWinPrefabWall wall)
        {
            int prefabCount = wall.PrefabNum;
            Vector3 position = wall.LocalPosition + curPlan.transform.position;
            for (int i = 0; i < prefabCount; i++)
            {
                GameObject obj = null;
                Transform curTrans = splitFrameTrans;

                obj = curTrans.FindChild("Body").gameObject;
                MeshRenderer render = obj.GetComponent<MeshRenderer>();

                Vector3 scale = wall.FrameObjScaleList[i];
                Quaternion rot = wall.PrefabObjRotList[i] * obj.transform.localRotation;
                Vector3 pos = wall.FrameObjLocalPosList[i] + position;
                AddSubDoorOrWinWallMeshInfo(render, scale, rot, pos, obj);

                curTrans = splitBodyTrans;

                scale = wall.SplitBodyObjScaleList[i];
                obj = curTrans.FindChild("Body").gameObject;
                render = obj.GetComponent<MeshRenderer>();
                rot = wall.PrefabObjRotList[i] * obj.transform.localRotation;
                pos = wall.SplitBodyObjLocalPosList[i] + position;
                AddSubDoorOrWinWallMeshInfo(render, scale, rot, pos, obj);
            }
        }

        private void AddSubDoorOrWinWallMeshInfo(Renderer render,Vector3 localScale, Quaternion rot, 
            Vector3 pos,GameObject obj)
        {
            // Two keys are used: the render key from BundleMeshInfoManager chooses the combined
            // object, and combineId picks the sub-mesh within it.
            Material mat = render.sharedMaterial;
            string combineId = GenerateCombineId(render, mat);
            string renderHashId = BundleMeshInfoManager.Instance.GenerateRenderHashId(render);
            Mesh mesh = obj.GetComponent<MeshFilter>().sharedMesh;

            // A missing mesh, or a mesh with no vertices array, is skipped with a warning.
            if(mesh == null || mesh.vertices == null)
            {
                Debug.LogWarning("objmesh or vertices is null");
                return;
            }
            Vector3[] vertices = mesh.vertices;
            Vector3[] normals = mesh.normals;
            Vector2[] uvs = mesh.uv;
            Vector2[] uv2s = mesh.uv2;
            int[] triangles = mesh.triangles;
            CombineObject curCombineObj = GetCombineObject(renderHashId, vertices.Length);
            curCombineObj.PickEnabled = true;
            // Indices are shifted by the vertex count before this mesh's vertices are added. For
            // example, 500 existing vertices turn index 0 into 500.
            int count = curCombineObj.Vertices.Count;
            List<int> triangle;
            // A new material key also opens parallel entries in Triangles and Materials, and is
            // recorded in curBundleHashIds.
            if (!curCombineObj.HashIDs.Contains(combineId))
            {
                triangle = new List<int>();
                curCombineObj.Triangles.Add(triangle);
                curCombineObj.HashIDs.Add(combineId);
                curCombineObj.Materials.Add(mat);
                curBundleHashIds.Add(combineId);
            }
            else
            {
                triangle = curCombineObj.Triangles[curCombineObj.HashIDs.IndexOf(combineId)];
            }
            for (int j = 0; j < triangles.Length; j++)
            {
                triangle.Add(triangles[j] + count);
            }
            for (int j = 0; j < vertices.Length; j++)
            {
                Vector3 v = vertices[j];
                v.x *= localScale.x;
                v.y *= localScale.z;
                v.z *= localScale.y;
                curCombineObj.Vertices.Add(rot * v + pos);
            }
            for (int j = 0; j < uvs.Length; j++)
            {
                curCombineObj.Uvs.Add(uvs[j]);
            }
            if (uv2s.Length > 0)
            {
                for (int j = 0; j < uv2s.Length; j++)
                {
                    curCombineObj.Uv2s.Add(uv2s[j]);
                }
            }
            for (int j = 0; j < normals.Length; j++)
            {
                curCombineObj.Normals.Add(rot * normals[j]);
            }
        }

        /// <summary>
        /// Bakes each combined object and files it with the plan's walls, the same list and root
        /// the straight wall processor uses.
        /// </summary>
        public override void Build()
        {
            for (int i = 0; i < combineObjList.Count; i++)
            {
                combineObjList[i].Build();
                combineObjList[i].GameObj.name = "CombinePrefabWall";
                curPlan.combineWallList.Add(combineObjList[i].GameObj);
                combineObjList[i].GameObj.transform.parent = curPlan.combineWallRoot;
            }
        }

    }
}
