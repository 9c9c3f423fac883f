/*
 * Produces a roof surface from the room polygon as a single layer, lifted by default to 2.9 with 2
 * by 2 texture tiles. UVs are only divided by the block size, and the input normals and triangle
 * indices are used as given.
 */
using UnityEngine;

namespace TorveLin
{
    public class Core_Roof : Core_Floor
    {
        /// <summary>
        /// Replaces the floor default tile size, set by the field initializer, with the roof's 2 by
        /// 2.
        /// </summary>
        public Core_Roof()
        {
            blockSize = GetDefaultBlockSize();
        }

        public static Vector2 DefaultBlockSize = new Vector2(2f, 2f);
        protected override Vector2 GetDefaultBlockSize()
        {
            return DefaultBlockSize;
        }

        protected override float GetDefaultHeight()
        {
            return 2.9f;
        }

        /// <summary>
        /// Unlike Core_Floor.BuildParam, this leaves the texture id and show state as they were.
        /// </summary>
        public override void BuildParam()
        {
            this.BlockSize = Core_Roof.DefaultBlockSize;
            this.height = GetDefaultHeight();
            this.blockAngle = 0f;
            this.blockOffset = Vector2.zero;
        }

        public override void GenerateMeshAndRenderInfo(Vector3[] vertices, Vector3[] normals, Vector2[] uvs, int[] tris)
        {
            
 
            Vector2[] tmpUVs = (Vector2[])uvs.Clone();
            for (int i = 0; i < tmpUVs.Length; i++)
            {
                tmpUVs[i].x = tmpUVs[i].x / blockSize.x;
                tmpUVs[i].y = tmpUVs[i].y / blockSize.y;
            }

            // Vertices are cloned because they are raised in place. The normals and index arrays
            // are stored by reference, so they are the same arrays the caller also passes to the
            // floor and ceiling.
            Vector3[] tmpVertices = (Vector3[])vertices.Clone();
            mMeshVertices = tmpVertices;

            for (int i = 0; i < mMeshVertices.Length; i++)
            {
                mMeshVertices[i].y += height;
            }

            mMeshUV  = tmpUVs;
            mMeshNormals = normals;

            Triangles = new int[1][];
            Triangles[0] = tris;

        }
    }
}
