/*
 * Merges placed prefab meshes into combined objects chosen by a render key, with sub-meshes keyed
 * by material. For each child mesh cached for the placement's bundle, it picks a render key and,
 * per sub-mesh, a material: a loaded override, a material-setting override, or the mesh's own. It
 * then appends offset triangle indices and pushes vertices through the placement's transform chain
 * into plan space, along with uvs and rotated normals. InitCurPrefabBundleObj must succeed for the
 * bundle first, because it loads the child mesh list the merge walks. The b-prefixed fields hold
 * the current child mesh between steps.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Dranonor
{
    public class CombinePlacementProcessor:CombineBaseProcessor
    {
        protected Vector3[] bVertices;
        protected Vector2[] bUvs;
        protected Vector2[] bUvs2;
        protected Vector3[] bNormals;

        protected List<string> bHashId;
        protected string bRenderHashId;
        protected List<string> bSiblingIdList;

        protected int[][] bTriangle;
        protected List<Material> bMaterials;

        /// <summary>
        /// Set only by InitCurPrefabBundleObj. FillPlacementMeshInfo iterates it, so it must belong
        /// to the placement being added.
        /// </summary>
        private List<ChildMeshInfo> childrenMeshInfoList;

        /// <summary>
        /// The placement whose MatLoadInfo drives per-sub-mesh material overrides. It is set by
        /// AddObject, or by the group processor before each merge.
        /// </summary>
        protected TorveLin.Core_Placement curAddPlacement;

        public CombinePlacementProcessor(FloorPlan plan)
        {
            this.curPlan = plan;
            type = "placement";
        }

        /// <summary>
        /// 根据bundle信息初始化当前bundle
        /// </summary>
        /// <param name="bundleObj"></param>
        /// <returns></returns>
        public bool InitCurPrefabBundleObj(BundleObj bundleObj)
        {
            // When the bundle or its prefab is missing, this returns false and keeps the previous
            // child mesh list. When no mesh info is cached for the bundle id, it replaces the list
            // with null and returns false.
            if (bundleObj == null || bundleObj.prefab == null)
            {
                Debug.LogError("bundleObj or prefabObj is null");
                return false;
            }
            childrenMeshInfoList = BundleMeshInfoManager.Instance.GetChildMeshInfos(bundleObj.id);
            if (childrenMeshInfoList == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies the transform chain innermost first. The loop runs from the last entry (the
        /// placement itself) back to the outermost group, scaling, rotating and then translating at
        /// each level, and finally adds the plan's world position. With the chain [group,
        /// placement], a vertex is scaled, rotated and offset by the placement, then by the group.
        /// Vertices are appended, so callers must read the vertex count for index offsets
        /// beforehand.
        /// </summary>
        protected void TransformToWorldCoordinateSystem(CombineObject curCombineObj, Vector3[] vertices, List<Vector3> posList, List<Quaternion> rotList, List<Vector3> scaleList)
        {
            for (int j = 0; j < vertices.Length; j++)
            {
                //算出顶点在世界坐标下的顶点位置
                Vector3 vertix = vertices[j];
                for (int i = rotList.Count - 1; i > -1; i--)
                {
                    Vector3 scale = scaleList[i];
                    Quaternion curRot = rotList[i];

                    float sx = scale.x;
                    float sy = scale.y;
                    float sz = scale.z;
                    vertix.x *= sx;
                    vertix.y *= sy;
                    vertix.z *= sz;
                    vertix = curRot * vertix;
                    vertix += posList[i];
                }
                vertix += curPlan.transform.position;
                curCombineObj.Vertices.Add(vertix);
            }
        }

        /// <summary>
        /// Rewrites only the first underscore-separated segment of the render key. It becomes 3 for
        /// the localized "玻璃" (glass) or "金属" (metal) names, and 0 for any other name except the
        /// localized "默认", which keeps the key unchanged. For example, "0_True_True_1" with the
        /// metal name becomes "3_True_True_1". The key needs at least four segments.
        /// </summary>
        private string GetPlacementRenderHashId(string bRenderHashId, string matsettingName)
        {
            if (matsettingName == Language.get("玻璃") || matsettingName == Language.get("金属"))
            {
                String[] renderHashIds = bRenderHashId.Split('_');
                return 3+ "_" + renderHashIds[1] + "_"
                         + renderHashIds[2] + "_" + renderHashIds[3];
            }
            else if (matsettingName != Language.get("默认"))
            {
                String[] renderHashIds = bRenderHashId.Split('_');
                return 0+ "_" + renderHashIds[1] + "_"
                         + renderHashIds[2] + "_" + renderHashIds[3];
            }
            return bRenderHashId;
        }

        /// <summary>
        /// Resolves a per-sub-mesh material override from the load config, and matHash must parse
        /// as an integer. Texture properties valued "self" take the texture from the mesh's own
        /// material. A value like "wait_load,abc" starts a download of texture abc into the
        /// wrapper. UpdateUMaterial runs only when no texture is still waiting, so a pending
        /// download skips that step here.
        /// </summary>
        private MaterialWrapper GetMaterialWraper(Material mat, TorveLin.Core_Placement.LoadMatConfig loadMatConfig)
        {
            string hash = loadMatConfig.matHash;
            bool isloadFullMat = true;
            int id = int.Parse(hash);
            MaterialWrapper mw = MatManager.Instance.GetLoadMaterial(id);
            for (int i = 0; i < mw.props.Count; i++)
            {
                if (mw.props[i].type == (int)MpType.TEX)
                {
                    if ((string)mw.props[i].Value == "self")
                    {
                        Texture tex = mat.GetTexture(mw.props[i].name);
                        TextureWrapper texw = MatManager.Instance.AddTexture(tex, string.Empty);
                        mw.SetTexture(mw.props[i].name, texw);
                    }
                    else
                    {
                        string propVal = (string)mw.props[i].Value;
                        String[] propVals = propVal.Split(',');
                        if (propVals.Length == 2 && propVals[0] == "wait_load")
                        {
                            String texId = propVals[1];

                            MatManager.Instance.DownLoadTexture(texId, mw);
                            isloadFullMat = false;
                        }
                    }
                }
            }
            if (isloadFullMat)
            {
                MatManager.Instance.UpdateUMaterial(mw);
            }
            return mw;
        }

        protected void FillPlacementMeshInfo(TorveLin.Core_Placement plc, ref List<Quaternion> rotList,
            ref List<Vector3> scaleList, ref List<Vector3> posList)
        {
            rotList.Add(plc.LocalRotation);
            scaleList.Add(plc.LocalScale);
            posList.Add(plc.LocalPosition);
            // Rotations compose outermost first, the same order TransformToWorldCoordinateSystem
            // effectively applies, so normals turn by the same total rotation. Scale is not
            // applied to normals.
            Quaternion totalRot = Quaternion.identity;
            for (int i = 0; i < rotList.Count; i++)
            {
                totalRot *= rotList[i];
            }

            for (int childMeshIndex = 0; childMeshIndex < childrenMeshInfoList.Count; childMeshIndex++)
            {
                //单物体多材质 的情况
                ChildMeshInfo meshInfo = childrenMeshInfoList[childMeshIndex];
                bTriangle = meshInfo.TrianglesArray;
                bNormals = meshInfo.Normals.ToArray();
                bUvs = meshInfo.Uvs.ToArray();
                bUvs2 = meshInfo.Uv2s.ToArray();
                bVertices = meshInfo.Vertices.ToArray();
                bMaterials = meshInfo.Materials;
                bHashId = meshInfo.HashIds;
                bRenderHashId = meshInfo.RenderHashId;
                bSiblingIdList = meshInfo.SiblingIdList;
                string rHashId;
                MaterialWrapper matw = null; 
                // A material-setting override applies only to the first child mesh, and only when
                // it names a setting or a texture. It also rewrites that mesh's render key.
                if (
                    childMeshIndex == 0 &&
                    plc.MatSetInfo != null && (!string.IsNullOrEmpty(plc.MatSetInfo.name) || !string.IsNullOrEmpty(plc.MatSetInfo.texID)))
                {
                    rHashId = GetPlacementRenderHashId(bRenderHashId, plc.MatSetInfo.name);
                    BundleObj bundle = BundleLibrary.Instance.FindBundleObj(plc.BundleId);
                    matw = MatManager.Instance.GetUMaterialByMatSetting(plc.MatSetInfo, bundle);
                }
                else
                {
                    // Otherwise the render key comes from the load config of the first sibling id,
                    // and falls back to the mesh's own key.
                    if (plc.MatLoadInfo.Count > 0 && plc.MatLoadInfo.ContainsKey(bSiblingIdList[0]))
                    {
                        rHashId = plc.MatLoadInfo[bSiblingIdList[0]].GetRenderHashId();
                    }
                    else
                    {
                        rHashId = bRenderHashId;
                    }
                    
                }
                CombineObject curCombineObj = GetCombineObject(rHashId, bVertices.Length);

                for (int i = 0; i < bTriangle.Length; i++)
                {
                    // Read per sub-mesh but before any of this child's vertices are appended, so
                    // every sub-mesh of the child gets the same offset.
                    int verticesCount = curCombineObj.Vertices.Count;
                    int[] t = bTriangle[i];
                    Material curMat = bMaterials[i];
                    string keyName = bSiblingIdList[i];
                    string matHash;
                    List<int> curTriangleList;
                    DateTime startTime = DateTime.Now;
                    // Each sub-mesh picks its material in this order: a load config keyed by its
                    // sibling id first, then the material-setting override for sub-mesh 0, then
                    // the mesh's own material. Override keys append the wrapper hash to the base
                    // hash id, so the same mesh with different overrides gets separate sub-meshes.
                    if (curAddPlacement.MatLoadInfo.Count > 0 &&
                        curAddPlacement.MatLoadInfo.ContainsKey(keyName))
                    {
                        
                        MaterialWrapper mw = GetMaterialWraper(curMat, curAddPlacement.MatLoadInfo[keyName]);

                        matHash = bHashId[i] + mw.hash;
                        curMat = mw.GetMaterial();
                        if (curCombineObj.HashIDs.Contains(matHash))
                        {
                            curTriangleList = curCombineObj.Triangles[curCombineObj.HashIDs.IndexOf(matHash)];
                        }
                        else
                        {
                            curCombineObj.Triangles.Add(new List<int>());
                            curTriangleList = curCombineObj.Triangles[curCombineObj.Triangles.Count - 1];
                            curCombineObj.Materials.Add(curMat);
                            curCombineObj.HashIDs.Add(matHash);
                        }
                    }
                    else if (matw != null && i == 0)
                    {
                        matHash =bHashId[i]+ matw.hash;
                        curMat = matw.GetMaterial();
                        if (curCombineObj.HashIDs.Contains(matHash))
                        {
                            curTriangleList = curCombineObj.Triangles[curCombineObj.HashIDs.IndexOf(matHash)];
                        }
                        else
                        {
                            curCombineObj.Triangles.Add(new List<int>());
                            curTriangleList = curCombineObj.Triangles[curCombineObj.Triangles.Count - 1];
                            curCombineObj.Materials.Add(curMat);
                            curCombineObj.HashIDs.Add(matHash);
                        }
                    }
                    else
                    {
                        matHash = bHashId[i];
                        
                        if (curCombineObj.HashIDs.Contains(matHash))
                        {
                            curTriangleList = curCombineObj.Triangles[curCombineObj.HashIDs.IndexOf(matHash)];
                        }
                        else
                        {
                            curCombineObj.Triangles.Add(new List<int>());
                            curTriangleList = curCombineObj.Triangles[curCombineObj.Triangles.Count - 1];
                            curCombineObj.Materials.Add(bMaterials[i]);
                            curCombineObj.HashIDs.Add(matHash);
                        }
                    }
                    // Only the material selection above is timed. spanTime is static, so the total
                    // spans all instances.
                    spanTime += DateTime.Now - startTime;

                    for (int k = 0; k < t.Length; k++)
                    {
                        curTriangleList.Add(t[k] + verticesCount);
                    }
                }
                TransformToWorldCoordinateSystem(curCombineObj, bVertices, posList, rotList, scaleList);
                if (curCombineObj.Vertices.Count > CombineObject.MaxVerticesCount)
                {
                    Debug.Log("222222222 = " + curAddPlacement.BundleId);
                }

                // Missing uv channels are padded with one zero per vertex, so Uvs and Uv2s keep
                // the same length as Vertices.
                if (bUvs.Length != 0)
                {
                    for (int k = 0; k < bUvs.Length; k++)
                    {
                        curCombineObj.Uvs.Add(bUvs[k]);
                    }
                }
                else
                {
                    for (int k = 0; k < bVertices.Length; k++)
                    {
                        curCombineObj.Uvs.Add(Vector2.zero);
                    }
                }


                if (bUvs2.Length != 0)
                {
                    for (int k = 0; k < bUvs2.Length; k++)
                    {
                        curCombineObj.Uv2s.Add(bUvs2[k]);
                    }
                }
                else
                {
                    for (int k = 0; k < bVertices.Length; k++)
                    {
                        curCombineObj.Uv2s.Add(Vector2.zero);
                    }
                }

                for (int k = 0; k < bNormals.Length; k++)
                {
                    Vector3 normal = bNormals[k];
                    curCombineObj.Normals.Add(totalRot * normal);
                }
            }
        }

        public override void AddObject(TorveLin.Core_BaseObject obj)
        {
            TorveLin.Core_Placement plc = obj as TorveLin.Core_Placement;
            // The chain starts empty, and FillPlacementMeshInfo appends this placement's own
            // transform. A lone placement is therefore moved by its own transform and the plan
            // position only.
            curAddPlacement = plc;
            List<Quaternion> rotList = new List<Quaternion>();
            List<Vector3> scaleList = new List<Vector3>();
            List<Vector3> posList = new List<Vector3>();
            FillPlacementMeshInfo(plc, ref rotList, ref scaleList, ref posList);
        }

        public override void Build()
        {
            for (int i = 0; i < combineObjList.Count; i++)
            {
                combineObjList[i].Build();
                combineObjList[i].GameObj.name = "CombinePlacement";

                curPlan.combinePlacementList.Add(combineObjList[i].GameObj);
                combineObjList[i].GameObj.transform.parent = curPlan.combinePlacmentRoot;
            }
        }

        /// <summary>
        /// Accumulated time spent choosing materials in FillPlacementMeshInfo, shared by every
        /// instance.
        /// </summary>
        public static TimeSpan spanTime = new TimeSpan(0);
    }
}
