using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// A body swept along a path: the cross-section (SectionPoints, a closed outline in the plane
    /// across the path) is carried along PathPoints (relative to this object's position) and its
    /// rings are joined into a tube. The texture runs along the path, one repeat per metre scaled
    /// by the body material scale, and once around the section.
    /// </summary>
    public abstract class BaseLoft : BaseObject
    {
        protected List<Vector3> mPathPoints = new List<Vector3>();
        protected List<Vector2> mSectionPoints = new List<Vector2>();
        protected Vector2 mBodyMatScale = Vector2.one;
        protected Color mColor = Color.white;
        protected Texture2D mTex;
        protected Material bodyMat;
        protected Mesh mBodyMesh;
        /// <summary>
        /// True once the body's mesh and renderer exist.
        /// </summary>
        protected bool mBuildedFlag = false;

        public List<Vector3> PathPoints
        {
            get { return mPathPoints; }
        }

        public virtual List<Vector2> SectionPoints
        {
            get { return mSectionPoints; }
            set { mSectionPoints = value; }
        }

        public Color GetColor()
        {
            return mColor;
        }

        public virtual void SetColor(Color color)
        {
            mColor = color;
            if (mBuildedFlag && cachedRenderers != null && cachedRenderers.Length > 0)
            {
                MatChanger.SetColor(cachedRenderers[0], color);
            }
        }

        public virtual void SetTexture(Texture2D tex)
        {
            mTex = tex;
            if (mBuildedFlag)
            {
                MeshRenderer render = GetComponent<MeshRenderer>();
                if (render != null && render.material != null)
                {
                    render.material.mainTexture = tex;
                }
            }
        }

        public void SetBodyMatScale(Vector2 scale)
        {
            mBodyMatScale = scale;
            if (mBuildedFlag)
            {
                MeshRenderer render = GetComponent<MeshRenderer>();
                if (render != null && render.material != null)
                {
                    render.material.mainTextureScale = scale;
                }
            }
        }

        /// <summary>
        /// Makes the body's mesh from the path and the section. Fewer than two path points, or
        /// fewer than two section points, give an empty mesh.
        /// </summary>
        public virtual void Draw()
        {
            if (mBodyMesh == null)
            {
                mBodyMesh = new Mesh();
                mBodyMesh.name = "LoftBody";
            }
            mBodyMesh.Clear();

            int pathCount = mPathPoints.Count;
            int secCount = mSectionPoints.Count;
            if (pathCount < 2 || secCount < 2)
            {
                return;
            }

            // One ring per path point plus a seam column, so the texture closes around the
            // section without a jump.
            int ringSize = secCount + 1;
            Vector3[] vertices = new Vector3[pathCount * ringSize];
            Vector2[] uvs = new Vector2[vertices.Length];
            List<int> tris = new List<int>();

            float along = 0f;
            for (int i = 0; i < pathCount; i++)
            {
                if (i > 0)
                {
                    along += (mPathPoints[i] - mPathPoints[i - 1]).magnitude;
                }
                Vector3 dir = PathDirection(i);
                Vector3 up = Mathf.Abs(Vector3.Dot(dir, Vector3.up)) > 0.99f ? Vector3.forward : Vector3.up;
                Vector3 right = Vector3.Cross(up, dir).normalized;
                up = Vector3.Cross(dir, right).normalized;
                // At a bend the ring is widened so the tube keeps its thickness on both legs.
                float miter = MiterScale(i);

                for (int k = 0; k <= secCount; k++)
                {
                    Vector2 s = mSectionPoints[k % secCount];
                    vertices[i * ringSize + k] = mPathPoints[i] + right * (s.x * miter) + up * s.y;
                    uvs[i * ringSize + k] = new Vector2(along, (float)k / secCount);
                }
            }

            for (int i = 0; i < pathCount - 1; i++)
            {
                for (int k = 0; k < secCount; k++)
                {
                    int a = i * ringSize + k;
                    int b = a + 1;
                    int c = a + ringSize;
                    int d = c + 1;
                    tris.Add(a); tris.Add(b); tris.Add(c);
                    tris.Add(b); tris.Add(d); tris.Add(c);
                }
            }

            mBodyMesh.vertices = vertices;
            mBodyMesh.uv = uvs;
            mBodyMesh.triangles = tris.ToArray();
            mBodyMesh.RecalculateNormals();
            mBodyMesh.RecalculateBounds();
        }

        private Vector3 PathDirection(int i)
        {
            int n = mPathPoints.Count;
            Vector3 dir = Vector3.zero;
            if (i > 0)
            {
                dir += (mPathPoints[i] - mPathPoints[i - 1]).normalized;
            }
            if (i < n - 1)
            {
                dir += (mPathPoints[i + 1] - mPathPoints[i]).normalized;
            }
            if (dir.sqrMagnitude < 1e-8f)
            {
                dir = i < n - 1 ? mPathPoints[i + 1] - mPathPoints[i] : mPathPoints[i] - mPathPoints[i - 1];
            }
            if (dir.sqrMagnitude < 1e-8f)
            {
                dir = Vector3.forward;
            }
            return dir.normalized;
        }

        private float MiterScale(int i)
        {
            if (i == 0 || i == mPathPoints.Count - 1)
            {
                return 1f;
            }
            Vector3 a = (mPathPoints[i] - mPathPoints[i - 1]).normalized;
            Vector3 b = (mPathPoints[i + 1] - mPathPoints[i]).normalized;
            float cos = Vector3.Dot(a, b);
            // Half the turning angle; limited so a hairpin does not make a spike.
            float halfCos = Mathf.Sqrt(Mathf.Max(0.0625f, (1f + cos) * 0.5f));
            return 1f / halfCos;
        }

        /// <summary>
        /// Draws the body and gives it a renderer with the body material, texture and colour, and
        /// a collider for picking.
        /// </summary>
        public override void Build()
        {
            if (mPathPoints.Count >= 2)
            {
                Draw();
            }
            else
            {
                if (mBodyMesh == null)
                {
                    mBodyMesh = new Mesh();
                    mBodyMesh.name = "LoftBody";
                }
                mBodyMesh.Clear();
            }

            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter == null)
            {
                filter = gameObject.AddComponent<MeshFilter>();
            }
            filter.mesh = mBodyMesh;

            MeshRenderer render = GetComponent<MeshRenderer>();
            if (render == null)
            {
                render = gameObject.AddComponent<MeshRenderer>();
            }
            if (!mBuildedFlag || render.material == null)
            {
                Material mat = bodyMat != null ? new Material(bodyMat) : new Material(Shader.Find("Diffuse"));
                render.material = mat;
            }
            render.material.color = mColor;
            render.material.mainTexture = mTex;
            render.material.mainTextureScale = mBodyMatScale;

            MeshCollider collider = GetComponent<MeshCollider>();
            if (collider == null)
            {
                collider = gameObject.AddComponent<MeshCollider>();
            }
            collider.sharedMesh = mBodyMesh;
            cachedColliders = new Collider[] { collider };

            cachedRenderers = new RendererWrapper[1];
            cachedRenderers[0] = new RendererWrapper();
            cachedRenderers[0].Init(render);
            render.enabled = isShown;

            mBuildedFlag = true;
        }
    }
}
