/*
 * Flattens a prefab's mesh hierarchy into one ChildMeshInfo per mesh-bearing object and caches the
 * result per bundle id. GetChildMeshInfos looks up the bundle's prefab through BundleLibrary and
 * hands it to GetMeshInfo. RecursionProcessMeshInfo then walks the hierarchy, passing down a chain
 * of local rotations, scales and positions, and calls FillMeshInfo on every object. FillMeshInfo
 * pushes its own transform onto that chain, converts each drawn sub-mesh into the root's parent
 * space, and pops the transform again. Successful lists go into map; prefabs with no mesh, or with
 * any record over 60000 vertices, go into exceedList and yield null from then on. The walk writes
 * into the instance field curAddingMeshInfoList, which GetMeshInfo resets, so one walk must finish
 * before another starts.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;
using TorveLin;

namespace Dranonor
{
    public class BundleMeshInfoManager
    {
        private static BundleMeshInfoManager instance;
        /// <summary>
        /// Holds successful results per bundle id; later calls return the same list object, so
        /// every caller shares it.
        /// </summary>
        private Dictionary<string, List<ChildMeshInfo>> map = new Dictionary<string, List<ChildMeshInfo>>();
        /// <summary>
        /// Holds bundle ids whose prefab gave no mesh or a record over 60000 vertices; they are
        /// never walked again and always return null.
        /// </summary>
        private List<string> exceedList = new List<string>();
        /// <summary>
        /// Created on first access and kept afterwards, so map and exceedList live on this single
        /// object.
        /// </summary>
        public static BundleMeshInfoManager Instance
        {
            get {
                if (instance == null)
                {
                    instance = new BundleMeshInfoManager();
                }
                return instance;
            }
        }
        /// <summary>
        /// Returns null for ids in exceedList and for bundles or prefabs that cannot be found. A
        /// missing bundle is not remembered, so it is looked up again on the next call.
        /// </summary>
        public List<ChildMeshInfo> GetChildMeshInfos(string bundleId)
        {
            if (exceedList.Contains(bundleId))
                return null;
            if (!map.ContainsKey(bundleId))
            {
                BundleObj bundleObj = BundleLibrary.Instance.FindBundleObj(bundleId);
                // A near-zero size is logged and replaced with (1,1,1) on the BundleObj itself.
                // This happens before the prefab check, so the change sticks even when the method
                // then returns null.
                if (bundleObj != null && bundleObj.size.magnitude < 0.01f) {
                    Debug.LogError("bundle id " + bundleObj.id + " is zero");
                    bundleObj.size = Vector3.one;
                }
                if (bundleObj == null || bundleObj.prefab == null)
                {
                    Debug.LogError("can not find " + bundleId + " prefabObject");
                    return null;
                }
                List<ChildMeshInfo> retMeshInfo = GetMeshInfo(bundleId, bundleObj.prefab);
                if (retMeshInfo == null)
                {
                    exceedList.Add(bundleId);
                }
                else
                {
                    map.Add(bundleId, retMeshInfo);
                }
                return retMeshInfo;
            }
            return map[bundleId];
        }
        /// <summary>
        /// Writes the enums as names and adds the material's instance ID, so it serves only as a
        /// grouping key. Sub-meshes merge only when the renderer settings and the exact material
        /// object match.
        /// </summary>
        protected string GenerateCombineId(Renderer render, Material mat)
        {
            string id = render.reflectionProbeUsage + "_" + 
                        render.receiveShadows + "_" +
                        render.useLightProbes + "_" +
                        render.shadowCastingMode + "_" +
                        mat.GetInstanceID();
            return id;
        }
        /// <summary>
        /// Holds the same settings without the material, with enums written as numbers, e.g.
        /// "1_True_True_1". CombineObject.Build splits this layout on '_' and parses it back, so
        /// the field order and separator must stay in step with it.
        /// </summary>
        public string GenerateRenderHashId(Renderer render)
        {
            string id = (int)render.reflectionProbeUsage + "_" +
                        render.receiveShadows + "_" +
                        render.useLightProbes + "_" +
                        (int)render.shadowCastingMode;
            return id;
        }
        /// <summary>
        /// Receives the output of the current walk; it is replaced at the start of each GetMeshInfo
        /// call and FillMeshInfo appends to it.
        /// </summary>
        private List<ChildMeshInfo> curAddingMeshInfoList;
        /// <summary>
        /// Counts the sub-meshes converted since FillBundleMeshInfo last reset it.
        /// </summary>
        private int curAddingObjSubMeshCount;
        /// <summary>
        /// Returns null when no object has both a mesh and a renderer, or when any single record
        /// exceeds 60000 vertices. The limit is checked per record, not on the total.
        /// </summary>
        private List<ChildMeshInfo> GetMeshInfo(string bundleId, GameObject prefab)
        {
            curAddingMeshInfoList = new List<ChildMeshInfo>();
            List<Quaternion> rotList = new List<Quaternion>();
            List<Vector3> scaleList = new List<Vector3>();
            List<Vector3> posList = new List<Vector3>();
            FillBundleMeshInfo(prefab, ref rotList, ref scaleList, ref posList);
            if (curAddingMeshInfoList.Count == 0)
                return null;
            for (int i = 0; i < curAddingMeshInfoList.Count; i++) {
                if (curAddingMeshInfoList[i].Vertices.Count > 60000) {
                    Debug.LogWarning("bundleId = " + bundleId + " excedd vertices! " + curAddingMeshInfoList[i].Vertices.Count);
                    return null;
                }
            }
            return curAddingMeshInfoList;
        }
        
        /// <summary>
        /// Builds the record for obj alone; its children are handled by the caller. An object
        /// without a MeshFilter, mesh or MeshRenderer adds nothing and leaves the chain untouched.
        /// </summary>
        private void FillMeshInfo(GameObject obj, ref List<Quaternion> rotList, ref List<Vector3> scaleList, ref List<Vector3> posList)
        {
            GameObject subObj = obj;
            MeshFilter filter = subObj.GetComponent<MeshFilter>();
            if (filter != null)
            {
                
                Mesh filterMesh = filter.sharedMesh;
                Renderer render = subObj.GetComponent<MeshRenderer>();
                if (filterMesh == null || render == null || filterMesh.Equals(null) || render.Equals(null))
                    return;
                
                string renderHashId = GenerateRenderHashId(render);
                ChildMeshInfo retChild;

                retChild = new ChildMeshInfo();
                retChild.TrianglesList  = new List<List<int>>();
                retChild.Normals        = new List<Vector3>();
                retChild.Vertices       = new List<Vector3>();
                retChild.Uvs            = new List<Vector2>();
                retChild.Uv2s           = new List<Vector2>();
                retChild.Materials      = new List<Material>();
                retChild.HashIds        = new List<string>();
                retChild.RenderHashId   = renderHashId;
                retChild.SiblingIdList  = new List<string>();
                retChild.RenderWaperList= new List<RendererWrapper>();
                
                // Pushes this object's own transform so the chain runs from the prefab root down
                // to obj.
                rotList.Add(obj.transform.localRotation);
                scaleList.Add(obj.transform.localScale);
                posList.Add(obj.transform.localPosition);

                // Multiplies from the root down, giving the rotation from obj's mesh space to the
                // root's parent space. It is used only for normals, which take neither scale nor
                // position.
                Quaternion totalRot = Quaternion.identity;
                for (int i = 0; i < rotList.Count; i++)
                {
                    totalRot *= rotList[i];
                }

                Vector3[] tmpVerts          = filterMesh.vertices;
                Vector2[] tmpUVs            = filterMesh.uv;
                Vector2[] tmpUV2s           = filterMesh.uv2;
                Vector3[] tmpNormals        = filterMesh.normals;
                
                // Sub-meshes past the renderer's materials are not drawn, so they are left out.
                for (int subMeshIndex = 0; subMeshIndex < filterMesh.subMeshCount && subMeshIndex < render.sharedMaterials.Length; subMeshIndex++)
                {
                    // Each sub-mesh appends a full copy of the mesh's vertices, UVs and normals,
                    // so its indices are shifted by the vertex count before that copy. For
                    // example, a 100-vertex mesh with two sub-meshes gives 200 vertices, and index
                    // 5 of the second sub-mesh becomes 105.
                    int retVertexCount = retChild.Vertices.Count;
                    int[] tmpIndex = filterMesh.GetTriangles(subMeshIndex);
                    List<int> insertIndexList;
                    // Combines the sub-mesh index with the sibling indices from obj up to the
                    // topmost parent. For example, sub-mesh 1 on the third child of a root at
                    // sibling index 0 gives "1.2.0.".
                    string siblingId = subMeshIndex.ToString() + ".";
                    for (Transform trs = obj.transform; trs != null; trs = trs.parent) {
                        siblingId += trs.GetSiblingIndex() + ".";
                    } 
                    retChild.SiblingIdList.Add(siblingId);
                    
                    string combineId = GenerateCombineId(render, render.sharedMaterials[subMeshIndex]);

                    // Sub-meshes with the same settings and material share one triangle list.
                    // TrianglesList, HashIds and Materials grow together, so a single index
                    // addresses all three.
                    if (!retChild.HashIds.Contains(combineId))
                    {
                        retChild.TrianglesList.Add(new List<int>());
                        retChild.HashIds.Add(combineId);
                        retChild.Materials.Add(render.sharedMaterials[subMeshIndex]);
                    }
                     
                    insertIndexList = retChild.TrianglesList[retChild.HashIds.IndexOf(combineId)];

                    curAddingObjSubMeshCount++;
                    for (int indexArrayIndex = 0; indexArrayIndex < tmpIndex.Length; indexArrayIndex++) {
                        insertIndexList.Add(tmpIndex[indexArrayIndex] + retVertexCount);
                    }
                    
                    TransformToWorldCoordinateSystem(retChild, tmpIndex, tmpVerts, posList, rotList, scaleList);
                    for (int uvsIndex = 0; uvsIndex < tmpUVs.Length; uvsIndex++)
                    {
                        retChild.Uvs.Add(tmpUVs[uvsIndex]);
                    }

                    // Without a second UV set, one zero is added per first-set UV so that Uv2s
                    // keeps the same length as Uvs.
                    if (tmpUV2s.Length != 0)
                    {
                        for (int uv2sIndex = 0; uv2sIndex < tmpUV2s.Length; uv2sIndex++)
                        {
                            retChild.Uv2s.Add(tmpUV2s[uv2sIndex]);
                        }    
                    } else
                    {
                        for (int uv2sIndex = 0; uv2sIndex < tmpUVs.Length; uv2sIndex++)
                        {
                            retChild.Uv2s.Add(Vector2.zero);
                        }
                    }

                    for (int normalIndex = 0; normalIndex < tmpNormals.Length; normalIndex++)
                    {
                        retChild.Normals.Add(totalRot * tmpNormals[normalIndex]);
                    }
                }
                // The chain is shared with the recursion, which appends this object's transform
                // again for each child, so its own entries come off here.
                rotList.RemoveAt(rotList.Count - 1);
                scaleList.RemoveAt(scaleList.Count - 1);
                posList.RemoveAt(posList.Count - 1);
                retChild.ChangeTrianglesListToArray();
                curAddingMeshInfoList.Add(retChild);
            }
        }
        
        /// <summary>
        /// Walks the chain from obj outward, applying each level's scale, then rotation, then
        /// position. For example, with a root at (0,1,0) with scale 2 and a child at (1,0,0) with
        /// scale 1, no rotation: vertex (1,0,0) becomes (2,0,0) after the child, (4,0,0) after the
        /// root's scale and (4,1,0) after its position.
        /// </summary>
        private void TransformToWorldCoordinateSystem(ChildMeshInfo meshInfo, int[] indexs, Vector3[] vertices, List<Vector3> posList, List<Quaternion> rotList, List<Vector3> scaleList)
        {
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector3 v = vertices[i];
                // local to world
                for (int j = rotList.Count - 1; j > -1; j--)
                {
                    Vector3 scale = scaleList[j];
                    Quaternion q = rotList[j];
                    v.x *= scale.x;
                    v.y *= scale.y;
                    v.z *= scale.z;
                    v = q * v;
                    v += posList[j];
                }
                meshInfo.Vertices.Add(v);
            }
        }

        /// <summary>
        /// Skips any object named splitsection together with its whole subtree.
        /// </summary>
        private void RecursionProcessMeshInfo(GameObject obj, ref List<Quaternion> rotList, ref List<Vector3> scaleList, ref List<Vector3> posList)
        {
            if (obj.name.Equals("splitsection"))
                return;
            FillMeshInfo(obj, ref rotList, ref scaleList, ref posList);

            int cldCount = obj.transform.childCount;
            if (cldCount != 0)
            {
                for (int i = 0; i < cldCount; i++)
                {
                    GameObject cldObj = obj.transform.GetChild(i).gameObject;

                    // Each child gets its own copy of the chain plus this object's transform, so
                    // siblings never see each other's entries and the caller's lists stay
                    // unchanged.
                    List<Quaternion> rot = new List<Quaternion>();
                    List<Vector3> scale = new List<Vector3>();
                    List<Vector3> pos = new List<Vector3>();
                    rot.AddRange(rotList);
                    scale.AddRange(scaleList);
                    pos.AddRange(posList);
                    rot.Add(obj.transform.localRotation);
                    scale.Add(obj.transform.localScale);
                    pos.Add(obj.transform.localPosition);

                    RecursionProcessMeshInfo(cldObj, ref rot, ref scale, ref pos);
                }
            }
        }
        
        private void FillBundleMeshInfo(GameObject prefab, ref List<Quaternion> rotList, ref List<Vector3> scaleList, ref List<Vector3> posList)
        {
            // The chain starts empty: the recursion adds the prefab root's own local transform
            // (FillMeshInfo for the root's mesh, and before each child), so the results include
            // the root's placement once.
            curAddingObjSubMeshCount = 0;
            RecursionProcessMeshInfo(prefab, ref rotList, ref scaleList, ref posList);
        }
    }
}
