using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// A thin line drawn through a list of world points, for outlines and guides that are not
    /// scene objects of their own. Set Path and the colour, then Build.
    /// </summary>
    public class Perfab_Line : MonoBehaviour
    {
        private Vector3[] path = new Vector3[0];
        private Color color = Color.green;
        private Mesh mesh;
        private MeshFilter meshFilter;
        private MeshRenderer meshRenderer;

        /// <summary>
        /// The points in world space, in drawing order.
        /// </summary>
        public Vector3[] Path
        {
            get { return path; }
            set { path = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public void SetColor(Color c)
        {
            color = c;
            if (meshRenderer != null && meshRenderer.material != null)
            {
                meshRenderer.material.color = c;
            }
        }

        public MeshRenderer BodyRenderer
        {
            get { return meshRenderer; }
        }

        /// <summary>
        /// Makes the line's mesh, a strip through the points relative to this object.
        /// </summary>
        public void Build()
        {
            if (meshFilter == null)
            {
                meshFilter = gameObject.GetComponent<MeshFilter>();
                if (meshFilter == null)
                {
                    meshFilter = gameObject.AddComponent<MeshFilter>();
                }
            }
            if (meshRenderer == null)
            {
                meshRenderer = gameObject.GetComponent<MeshRenderer>();
                if (meshRenderer == null)
                {
                    meshRenderer = gameObject.AddComponent<MeshRenderer>();
                }
                meshRenderer.material = new Material(Shader.Find("Unlit/Color"));
            }
            if (mesh == null)
            {
                mesh = new Mesh();
                mesh.name = "line";
            }

            Vector3[] vertices = new Vector3[path.Length];
            int[] indices = new int[path.Length];
            for (int i = 0; i < path.Length; i++)
            {
                vertices[i] = transform.InverseTransformPoint(path[i]);
                indices[i] = i;
            }
            mesh.Clear();
            mesh.vertices = vertices;
            mesh.SetIndices(indices, MeshTopology.LineStrip, 0);
            mesh.RecalculateBounds();
            meshFilter.mesh = mesh;
            meshRenderer.material.color = color;
        }
    }
}
