/*
 * Merges straight manual walls into combined meshes. Every wall goes to objects chosen by one
 * fixed render key. Each wall contributes three sub-meshes (right face, left face and edge), each
 * grouped by its texture bundle id. Vertices are moved by the wall's local position plus the
 * plan's world position, and Build files the results with the plan's walls.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Dranonor
{
    public class CombineStraightWallProcessor : CombineBaseProcessor
    {
        private string renderHashId;

        public CombineStraightWallProcessor(FloorPlan plan)
        {
            this.curPlan = plan;
            renderHashId = GenerateRenderHashId();
            type = "straightWall";
        }

        private bool ShoundCombine()
        {
            return true;
        }

        protected string GenerateCombineId(string bundleId)
        {
            // Hashes the bundle id with MD5Hasher.GetMd5Hash to form a key.
            return MD5Hasher.GetMd5Hash(bundleId);
        }

        protected string GenerateRenderHashId()
        {
            // Same shape as the floor key, but with ShadowCastingMode.On (1) as the last segment,
            // giving "0_True_True_1".
            string hash = 0+"_"
                + true + "_"
                + true + "_"
                + ((int)UnityEngine.Rendering.ShadowCastingMode.On);

            return hash;
        }

        void AddSubMeshInfo(CombineObject curCombineObj, TorveLin.Core_StraightManualWall wall, int subMeshIndex)
        {
            // Index 0 maps to the right face, 1 to the left face and 2 to the edge. wall.Triangles
            // must hold an index array for that slot.
            string matHashId = null;
            Material mat = null;
            if(subMeshIndex == 0)
            {
                matHashId = wall.RightTextureBundleID;
                mat = wall.RightMaterial;
            }
            else if(subMeshIndex == 1)
            {
                matHashId = wall.LeftTextureBundleID;
                mat = wall.LeftMaterial;
            }
            else if(subMeshIndex == 2)
            {
                matHashId = wall.EdgeTextureBundleID;
                mat = wall.EdgeMaterial;
            }

            if(!curCombineObj.HashIDs.Contains(matHashId))
            {
                curCombineObj.HashIDs.Add(matHashId);
                curCombineObj.Triangles.Add(new List<int>());
                curCombineObj.Materials.Add(mat);
            }
            List<int> triangle = curCombineObj.Triangles[curCombineObj.HashIDs.IndexOf(matHashId)];
            // Read before AddObject appends any of this wall's vertices, so all three sub-meshes
            // get the same offset. With 40 vertices already merged, index 5 becomes 45.
            int verticesCount = curCombineObj.Vertices.Count;
            if(wall.Triangles == null)
            {
                Debug.Log("3333333");
            }
            int[] t = wall.Triangles[subMeshIndex];
            for(int j = 0; j < t.Length; j++)
            {
                triangle.Add(t[j] + verticesCount);
            }
        }

        public override void AddObject(TorveLin.Core_BaseObject obj)
        {
            base.AddObject(obj);
            TorveLin.Core_StraightManualWall wall = obj as TorveLin.Core_StraightManualWall;
            // Zero-length walls add nothing, though base.AddObject has already run.
            if(wall.Length  == 0)
            {
                return;
            }
            CombineObject curCombineObj = GetCombineObject(renderHashId, wall.MeshVertices.Length);
            curCombineObj.PickEnabled = true;
            // All three sub-meshes must be added before the vertices below, because AddSubMeshInfo
            // reads the current vertex count as the index offset.
            AddSubMeshInfo(curCombineObj, wall, 0);
            AddSubMeshInfo(curCombineObj, wall, 1);
            AddSubMeshInfo(curCombineObj, wall, 2);

            Vector3 position = wall.LocalPosition + curPlan.transform.position;
            List<Vector3> vertices = curCombineObj.Vertices;
            List<Vector2> uvs = curCombineObj.Uvs;
            List<Vector2> uv2s = curCombineObj.Uv2s;
            List<Material> materials = curCombineObj.Materials;
            List<Vector3> normals = curCombineObj.Normals;
            for(int j = 0; j < wall.MeshVertices.Length; j++)
            {
                vertices.Add(wall.MeshVertices[j] + position);
            }
            for(int j = 0; j < wall.MeshUV.Length; j++)
            {
                uvs.Add(wall.MeshUV[j]);
            }
            // The wall's light-map uvs fill the second uv channel.
            for(int j = 0; j < wall.MeshLightUV.Length; j++)
            {
                uv2s.Add(wall.MeshLightUV[j]);
            }
            for(int j = 0; j < wall.MeshNormals.Length; j++)
            {
                normals.Add(wall.MeshNormals[j]);
            }
        }

        public override void Build()
        {
            for (int i = 0; i < combineObjList.Count; i++)
            {
                combineObjList[i].Build();
                combineObjList[i].GameObj.name = "CombineStraightWall";

                curPlan.combineWallList.Add(combineObjList[i].GameObj);
                combineObjList[i].GameObj.transform.parent = curPlan.combineWallRoot;
            }
        }

    }
}
