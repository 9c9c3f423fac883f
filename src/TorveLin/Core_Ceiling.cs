/*
 * Builds a ceiling surface from the same outline polygon a floor uses, as a single downward-facing
 * layer raised by the height. UVs are divided by the block size so that one texture repeat spans
 * one block. The triangle order is reversed so the faces wind toward the downward normal. Unlike
 * the floor, it applies no block rotation or offset matrix to the UVs.
 */
using System;
using UnityEngine;

namespace TorveLin
{
    public class Core_Ceiling : Core_Floor
    {
        /// <summary>
        /// The base field initializer assigned the floor's default block size; the constructor
        /// replaces it with the ceiling default through the overridden getter.
        /// </summary>
        public Core_Ceiling()
        {
            blockSize = GetDefaultBlockSize();
        }
        public static Vector2 DefaultBlockSize = new Vector2(0.6f , 0.6f);
        protected override Vector2 GetDefaultBlockSize()
        {
            return DefaultBlockSize;
        }

        public override void BuildParam()
        {
            TextureBundleID = string.Empty;
            this.BlockSize = Core_Ceiling.DefaultBlockSize;
            this.height = GetDefaultHeight();
            this.blockAngle = 0f;
            this.blockOffset = Vector2.zero;
        }

        public override void GenerateMeshAndRenderInfo(Vector3[] vertices, Vector3[] normals, Vector2[] uvs, int[] tris)
        {
 
            // The input arrays are cloned because Core_Room passes the same arrays to the floor
            // and roof as well. For example, a uv of (1.2, 0.6) with a block of 0.6 becomes (2,
            // 1).
            Vector2[] tmpUVs = (Vector2[])uvs.Clone();
            for (int i = 0; i < tmpUVs.Length; i++)
            {
                tmpUVs[i].x = tmpUVs[i].x / blockSize.x;
                tmpUVs[i].y = tmpUVs[i].y / blockSize.y;
            }

            Vector3[] tmpNormal = new Vector3[normals.Length];
            for (int i = 0; i < tmpNormal.Length; i++)
            {
                tmpNormal[i] = Vector3.down;
            }

            int[] tmpTris = (int[])tris.Clone();
            // Reversing the whole index array flips each triangle's winding, e.g. (0,1,2,0,2,3)
            // becomes (3,2,0,2,1,0).
            Array.Reverse(tmpTris);

            Vector3[] tmpVertices = (Vector3[])vertices.Clone();
            mMeshVertices = tmpVertices;

            for (int i = 0; i < mMeshVertices.Length; i++)
            {
                // The lift comes from the height field; Core_Ceiling does not override
                // GetDefaultHeight, so after BuildParam it is the floor default.
                mMeshVertices[i].y += height;
            }

            mMeshNormals = tmpNormal;
            mMeshUV = tmpUVs;

            Triangles = new int[1][];
            Triangles[0] = tmpTris;
        }

    }
}
