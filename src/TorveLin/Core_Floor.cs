/*
 * Holds a floor surface's texture, tiling and height settings, and turns a room polygon into a
 * double-sided mesh. Setting BlockAngle or BlockOffset rebuilds a rotation or translation matrix
 * in UV space, and GenerateMeshAndRenderInfo combines these to tile and turn the texture. The
 * output holds an upward copy of the polygon followed by a downward copy with reversed winding,
 * both lifted by the height. BuildParam resets settings through virtual default getters that
 * subclasses override. Build replays the stored fields through the property setters so that
 * matrices and material are refreshed.
 */
using System;
using UnityEngine;
using Dranonor;

namespace TorveLin
{
    public class Core_Floor : Core_BaseObject
    {
        protected Texture2D DefaultTexture;
        protected Material bundleMat;
        /// <summary>
        /// Each entry is a submesh index list; this class and its subclasses fill only entry 0.
        /// </summary>
        public int[][] Triangles;
        protected Color color = new Color(1f, 1f, 1f, 0.5f);

        protected string bundleID = "IQR8PZE2SGEV2H07WX3EJK22CA6ZS0YG";

        protected Vector3[] mMeshVertices;
        protected Vector3[] mMeshNormals;
        protected Vector2[] mMeshUV;

        protected float height = DefaultHeight;
        public static Vector2 DefaultBlockSize = new Vector2(0.6f , 0.6f);
        public static float DefaultHeight = 0.01f;

        /// <summary>
        /// Real-world size of one texture tile; UVs are divided by it.
        /// </summary>
        protected Vector2 blockSize = DefaultBlockSize;
        protected float blockAngle = 0f;
        protected Vector2 blockOffset = Vector2.zero;
        protected bool showState = true;

        /// <summary>
        /// The BlockAngle and BlockOffset setters cache rotMat and moveMat; transMat is their
        /// product, formed when the mesh is generated.
        /// </summary>
        Matrix4x4 rotMat = Matrix4x4.identity;
        Matrix4x4 moveMat = Matrix4x4.identity;

        Matrix4x4 transMat = Matrix4x4.identity;


        /// <summary>
        /// Every assignment looks up the material for the given id in BundleLibrary and stores it
        /// in bundleMat.
        /// </summary>
        public string TextureBundleID
        {
            get
            {
                return bundleID;
            }
            set
            {
                string textureID = string.Empty;
                if (!string.IsNullOrEmpty(value))
                {
                    textureID = value;
                }
                bundleID = value;
               
                bundleMat = BundleLibrary.Instance.GetBundleMat(bundleID);
            }
        }

        public float Height
        {
            get { return height; }
            set { height = value; }
        }

        public Vector3[] MeshVertices
        {
            get { return mMeshVertices; }
            set { mMeshVertices = value; }
        }

        public Vector3[] MeshNormals
        {
            get { return mMeshNormals; }
            set { mMeshNormals = value; }
        }

        public Vector2[] MeshUV
        {
            get { return mMeshUV; }
            set { mMeshUV = value; }
        }

        public Material BundleMat
        {
            get { return bundleMat; }
            set { bundleMat = value; }
        }

        public Vector2 BlockSize
        {
            get { return blockSize; }
            set { blockSize = value; }
        }

        public Vector2 BlockOffset
        {
            get { return blockOffset; }
            set 
            { 
                blockOffset = value;

                 // The offset is converted from world units into tile units, e.g. an offset of
                 // (0.3,0) with a block of 0.6 shifts UVs by half a tile. Because it divides by
                 // the current blockSize, BlockSize must be set before BlockOffset.
                 moveMat = Matrix4x4.TRS (new Vector2 (blockOffset.x/blockSize.x , blockOffset.y/blockSize.y) , Quaternion.identity , Vector3.one);
            }
        }

        public float BlockAngle
        {
            get { return blockAngle; }
            set 
            { 
                blockAngle = value;
                // Rotates about the centre of the unit tile rather than the origin: it moves the
                // centre to the origin, rotates around z, then moves back. For example, 90 degrees
                // maps (1,0.5) to (0.5,1).
                Vector3 center = new Vector2 (0.5f , 0.5f);
                Quaternion quar = Quaternion.Euler (0f , 0f , blockAngle);

                Matrix4x4 rot = Matrix4x4.TRS (Vector3.zero , quar , Vector3.one);
                Matrix4x4 backMat = Matrix4x4.TRS (-center , Quaternion.identity , Vector3.one);
                Matrix4x4 trans = Matrix4x4.TRS (center , Quaternion.identity , Vector3.one);
                rotMat = trans * rot * backMat;
            }
        }


        public virtual bool StateShow
        {
            get
            {
                return showState;
            }
            set
            {
                showState = value;
            }
        }



        protected virtual float GetDefaultHeight()
        {
            return DefaultHeight;
        }

        protected virtual Vector2 GetDefaultBlockSize()
        {
            return DefaultBlockSize;
        }

        /// <summary>
        /// Resets to the defaults supplied by the virtual getters; assigning an empty
        /// TextureBundleID also triggers a material lookup for that id.
        /// </summary>
        public virtual void BuildParam()
        {
            TextureBundleID = string.Empty;
            this.BlockSize = GetDefaultBlockSize();
            this.height = GetDefaultHeight();
            this.blockAngle = 0f;
            this.blockOffset = Vector2.zero;
            this.showState = true;
        }

        /// <summary>
        /// Assigning each field to its own property reruns the setters. BlockAngle and BlockOffset
        /// rebuild their matrices and TextureBundleID reloads the material, while the other setters
        /// only store.
        /// </summary>
        public override void Build()
        {
            this.Height = height;
            this.BlockAngle = blockAngle;
            this.BlockOffset = blockOffset;
            this.BlockSize = blockSize;
            this.TextureBundleID = bundleID;
            this.StateShow = showState;
        }


        /// <summary>
        /// All output arrays are twice the input length: indices 0 to n-1 hold the upward face as
        /// given, and n to 2n-1 hold the downward copy.
        /// </summary>
        public virtual void GenerateMeshAndRenderInfo(Vector3[] vertices , Vector3[] normals , Vector2[] uvs , int[] tris)
        {
            mMeshVertices = new Vector3[vertices.Length * 2];
            mMeshNormals = new Vector3[normals.Length * 2];
            mMeshUV = new Vector2[uvs.Length * 2];
            

            Triangles = new int[1][];
            Triangles[0] = new int[tris.Length * 2];

            Vector2[] tmpUVs = (Vector2[])uvs.Clone ();
            // Because the product is rotMat * moveMat, the offset is applied first and then the
            // rotation about the tile centre.
            transMat = rotMat * moveMat;
            for(int i = 0 ; i < tmpUVs.Length ; i++)
            {
                tmpUVs[i].x = tmpUVs[i].x / blockSize.x;
                tmpUVs[i].y = tmpUVs[i].y / blockSize.y;
                // For example, a uv of (0.6,1.2) with a block of 0.6 becomes (1,2) before the
                // matrix is applied.
                tmpUVs[i] = transMat.MultiplyPoint3x4(tmpUVs[i]);
                mMeshUV[i] = tmpUVs[i];
            }

            for(int i = 0 ; i < normals.Length ; i++)
            {
                mMeshNormals[i] = normals[i];
            }
            for(int i = 0 ; i < tris.Length ; i++)
            {
                Triangles[0][i] = tris[i];
            }
            for(int i = 0 ; i < vertices.Length ; i++)
            {
                mMeshVertices[i] = vertices[i];
            }



            // Indices of the downward copy are shifted by the vertex count, e.g. with 4 vertices a
            // reversed index of 2 becomes 6.
            int tmpIndex = vertices.Length;
            Vector3[] tmpNormal = new Vector3[normals.Length];
            for(int i = 0 ; i < tmpNormal.Length ; i++)
            {
                mMeshNormals[i + tmpIndex] = Vector3.down;
            }

            int[] tmpTris = (int[])tris.Clone ();
            // Reversing flips the winding so the second layer faces down, matching its
            // Vector3.down normals.
            Array.Reverse (tmpTris);
            for(int i = 0 ; i < tmpTris.Length ; i++)
            {
                Triangles[0][i + tmpTris.Length] = tmpTris[i] + tmpIndex;
            }
            for(int i = 0 ; i < vertices.Length ; i++)
            {
                mMeshVertices[i+tmpIndex] = vertices[i];
            }
            for(int i = 0 ; i < tmpUVs.Length ; i++)
            {
                mMeshUV[i+tmpIndex] = tmpUVs[i];
            }

             

            // Both layers get the same lift, so they occupy the same position and differ only in
            // facing.
            for(int j = 0 ; j < mMeshVertices.Length ; j++)
            {
                mMeshVertices[j].y += height;
            }
             

            // This freshly created material replaces whatever the TextureBundleID setter last
            // stored in bundleMat.
            Material tmpMat = new Material (Shader.Find ("Diffuse"));
            bundleMat = tmpMat;
        }
    }
}
