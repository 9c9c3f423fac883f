/*
 * Merges visible floor pieces into shared combined meshes. Each piece's vertices are translated by
 * its position, and its triangles are grouped by texture bundle id, so each material becomes one
 * sub-mesh. Every floor uses the single render key built in the constructor. Build bakes each
 * combined object, gives it the Floor layer and parents it under the plan's floor root.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Dranonor
{
    public class CombineFloorProcessor : CombineBaseProcessor
    {
        private string renderHashId;

        public CombineFloorProcessor(FloorPlan plan)
        {
            type = "floor";
            curPlan = plan;
            renderHashId = GenerateRenderHashId();
        }

        /// <summary>
        /// Joins four values with underscores. C# prints the booleans as "True", and
        /// ShadowCastingMode.Off is 0, so the result is "0_True_True_0".
        /// </summary>
        protected string GenerateRenderHashId()
        {
            string hash = 0 + "_"
                + true + "_"
                + true + "_"
                + ((int)UnityEngine.Rendering.ShadowCastingMode.Off);

            return hash;
        }

        public override void AddObject(TorveLin.Core_BaseObject obj)
        {
            TorveLin.Core_Floor floor = obj as TorveLin.Core_Floor;

            // Hidden floors are skipped entirely and add no vertices or triangles.
            if(!floor.StateShow)
            {
                return;
            }
            CombineObject curCombineObj = GetCombineObject(renderHashId, floor.MeshVertices.Length);

            curCombineObj.PickEnabled = true;

            string matHashId = floor.TextureBundleID;
            Material mat = floor.BundleMat;
            List<int> triangle;
            Vector3 position = floor.Position;
            // HashIDs, Triangles and Materials are parallel lists. A new texture bundle id adds
            // one entry to each, so the index found in HashIDs also selects that material's
            // triangle list.
            if (!curCombineObj.HashIDs.Contains(matHashId))
            {
                curCombineObj.HashIDs.Add(matHashId);
                curCombineObj.Triangles.Add(new List<int>());
                curCombineObj.Materials.Add(mat);
            }
            triangle = curCombineObj.Triangles[curCombineObj.HashIDs.IndexOf(matHashId)];
            List<Vector3> vertices = curCombineObj.Vertices;
            List<Vector2> uvs = curCombineObj.Uvs;
            List<Vector2> uv2s = curCombineObj.Uv2s;
            List<Material> materials = curCombineObj.Materials;
            List<Vector3> normals = curCombineObj.Normals;

            // The count is read before this floor's vertices are appended, so its local indices
            // are shifted past the existing ones. With 120 vertices already merged, index 3
            // becomes 123.
            int verticesCount = curCombineObj.Vertices.Count;
            int[] t = floor.Triangles[0];
            for (int j = 0; j < t.Length; j++)
            {
                triangle.Add(t[j] + verticesCount);
            }
            for (int j = 0; j < floor.MeshVertices.Length; j++)
            {
                vertices.Add(floor.MeshVertices[j] + position);
            }
            for (int j = 0; j < floor.MeshUV.Length; j++)
            {
                uvs.Add(floor.MeshUV[j]);
            }
            for (int j = 0; j < floor.MeshNormals.Length; j++)
            {
                normals.Add(floor.MeshNormals[j]);
            }
        }

        public override void Build()
        {
            for (int i = 0; i < combineObjList.Count; i++)
            {
                combineObjList[i].Layer = "Floor";
                combineObjList[i].Build();
                combineObjList[i].Name = type;
                combineObjList[i].GameObj.name = "CombineFloor";
                curPlan.combineFloorList.Add(combineObjList[i].GameObj);
                combineObjList[i].GameObj.transform.parent = curPlan.combineFloorRoot;
            }
        }
    }
}
