/*
 * Holds the per-vertex lists, materials, triangle index lists, string ids and renderer wrappers
 * collected for one mesh. ChangeTrianglesListToArray turns the growable triangle lists into a
 * jagged array.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    public struct ChildMeshInfo
    {
        public List<Vector3> Vertices;
        public List<Vector2> Uvs;
        public List<Vector2> Uv2s;
        public List<Vector3> Normals;
        public List<Material> Materials;

        public List<List<int>> TrianglesList;
        public int[][] TrianglesArray;

        public List<string> HashIds;

        //SkinnedMeshRenderer用的
        public string RenderHashId;


        public List<string> SiblingIdList;

        //meshfilter和rederer没有分开器走网上的模型参考了SkinMeshCombine，已经预留了因为业务不设计，合并动画。
        public List<RendererWrapper> RenderWaperList;

        /// <summary>
        /// Copies each inner list to its own array, so TrianglesArray[i] matches TrianglesList[i].
        /// Because this is a struct, calling it on a copy leaves the original's TrianglesArray
        /// unchanged.
        /// </summary>
        public void ChangeTrianglesListToArray()
        {
            int[][] rts = new int[TrianglesList.Count][];
            for (int i = 0; i < rts.Length; i++)
            {
                rts[i] = TrianglesList[i].ToArray();
            }

            TrianglesArray = rts;
        }
    }
}
