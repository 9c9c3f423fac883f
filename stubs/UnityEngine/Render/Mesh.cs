// Stand-in for the Unity engine: Mesh, a data holder that keeps what is set on it; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0,
        Quads = 2,
        Lines = 3,
        LineStrip = 4,
        Points = 5
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        class SubMesh
        {
            public int[] indices = new int[0];
            public MeshTopology topology = MeshTopology.Triangles;
        }

        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Vector2[] m_UV = new Vector2[0];
        Vector2[] m_UV2 = new Vector2[0];
        Color[] m_Colors = new Color[0];
        List<SubMesh> m_SubMeshes = new List<SubMesh> { new SubMesh() };
        Bounds m_Bounds;

        public Mesh() { }

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        public Vector3[] vertices
        {
            get { return Copy(m_Vertices); }
            set { m_Vertices = Copy(value); RecalculateBounds(); }
        }

        public Vector3[] normals { get { return Copy(m_Normals); } set { m_Normals = Copy(value); } }
        public Vector2[] uv { get { return Copy(m_UV); } set { m_UV = Copy(value); } }
        public Vector2[] uv2 { get { return Copy(m_UV2); } set { m_UV2 = Copy(value); } }
        public Color[] colors { get { return Copy(m_Colors); } set { m_Colors = Copy(value); } }

        public int vertexCount { get { return m_Vertices.Length; } }

        // The held arrays, unshared copies aside, for the engine's own reading (ray casts).
        internal Vector3[] VerticesNoCopy { get { return m_Vertices; } }
        internal Vector2[] UVNoCopy { get { return m_UV; } }
        internal IEnumerable<int[]> TriangleLists()
        {
            foreach (SubMesh s in m_SubMeshes)
                if (s.topology == MeshTopology.Triangles) yield return s.indices;
        }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException("value");
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new SubMesh());
                while (m_SubMeshes.Count > value) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
            }
        }

        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        // All triangles of every triangle submesh, one after another.
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (SubMesh s in m_SubMeshes)
                    if (s.topology == MeshTopology.Triangles) all.AddRange(s.indices);
                return all.ToArray();
            }
            set
            {
                m_SubMeshes.Clear();
                m_SubMeshes.Add(new SubMesh { indices = Copy(value) });
            }
        }

        SubMesh Sub(int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
                throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds.");
            return m_SubMeshes[submesh];
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            SubMesh s = Sub(submesh);
            s.indices = Copy(triangles);
            s.topology = MeshTopology.Triangles;
        }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            SetTriangles(triangles == null ? null : triangles.ToArray(), submesh);
        }

        public int[] GetTriangles(int submesh)
        {
            SubMesh s = Sub(submesh);
            return s.topology == MeshTopology.Triangles ? Copy(s.indices) : new int[0];
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            SubMesh s = Sub(submesh);
            s.indices = Copy(indices);
            s.topology = topology;
        }

        public int[] GetIndices(int submesh)
        {
            return Copy(Sub(submesh).indices);
        }

        public void Clear()
        {
            Clear(true);
        }

        /// <summary>
        /// keepVertexLayout has no effect here, since the stub keeps no vertex layout; the data is
        /// cleared either way, as in Unity.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_UV = new Vector2[0];
            m_UV2 = new Vector2[0];
            m_Colors = new Color[0];
            m_SubMeshes.Clear();
            m_SubMeshes.Add(new SubMesh());
            m_Bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            for (int i = 1; i < m_Vertices.Length; i++)
            {
                min = Vector3.Min(min, m_Vertices[i]);
                max = Vector3.Max(max, m_Vertices[i]);
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Smooth normals: each vertex gets the normalized sum of the (area weighted) normals of its triangles.
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            foreach (SubMesh s in m_SubMeshes)
            {
                if (s.topology != MeshTopology.Triangles) continue;
                int[] t = s.indices;
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    int a = t[i], b = t[i + 1], c = t[i + 2];
                    if (a >= n.Length || b >= n.Length || c >= n.Length) continue;
                    Vector3 fn = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    n[a] += fn; n[b] += fn; n[c] += fn;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        public void MarkDynamic() { }

        /// <summary>
        /// Leaves the data untouched in this stub; Unity may reorder vertices and indices for the
        /// GPU, so the index order read back there can differ.
        /// </summary>
        public void Optimize() { }

        public void CombineMeshes(CombineInstance[] combine)
        {
            CombineMeshes(combine, true, true);
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes)
        {
            CombineMeshes(combine, mergeSubMeshes, true);
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            List<Vector3> v = new List<Vector3>();
            List<Vector3> n = new List<Vector3>();
            List<Vector4> tg = new List<Vector4>();
            List<Vector2> uv = new List<Vector2>();
            List<Vector2> uv2 = new List<Vector2>();
            List<Color> col = new List<Color>();
            List<SubMesh> subs = new List<SubMesh>();
            bool anyN = false, anyT = false, anyUV = false, anyUV2 = false, anyC = false;
            foreach (CombineInstance ci in combine ?? new CombineInstance[0])
            {
                if (ci.mesh == null) continue;
                if (ci.mesh.m_Normals.Length > 0) anyN = true;
                if (ci.mesh.m_Tangents.Length > 0) anyT = true;
                if (ci.mesh.m_UV.Length > 0) anyUV = true;
                if (ci.mesh.m_UV2.Length > 0) anyUV2 = true;
                if (ci.mesh.m_Colors.Length > 0) anyC = true;
            }
            foreach (CombineInstance ci in combine ?? new CombineInstance[0])
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                int baseVertex = v.Count;
                Matrix4x4 mat = ci.transform;
                int cnt = m.m_Vertices.Length;
                for (int i = 0; i < cnt; i++)
                {
                    v.Add(useMatrices ? mat.MultiplyPoint3x4(m.m_Vertices[i]) : m.m_Vertices[i]);
                    if (anyN)
                    {
                        Vector3 nn = i < m.m_Normals.Length ? m.m_Normals[i] : Vector3.zero;
                        n.Add(useMatrices ? mat.MultiplyVector(nn).normalized : nn);
                    }
                    // Tangents are copied without the instance's matrix in this stub; Unity
                    // rotates them with it, as it does the normals.
                    if (anyT) tg.Add(i < m.m_Tangents.Length ? m.m_Tangents[i] : Vector4.zero);
                    if (anyUV) uv.Add(i < m.m_UV.Length ? m.m_UV[i] : Vector2.zero);
                    if (anyUV2) uv2.Add(i < m.m_UV2.Length ? m.m_UV2[i] : Vector2.zero);
                    if (anyC) col.Add(i < m.m_Colors.Length ? m.m_Colors[i] : Color.white);
                }
                int si = ci.subMeshIndex;
                if (si < 0 || si >= m.m_SubMeshes.Count) continue;
                SubMesh src = m.m_SubMeshes[si];
                int[] idx = new int[src.indices.Length];
                for (int i = 0; i < idx.Length; i++) idx[i] = src.indices[i] + baseVertex;
                if (mergeSubMeshes && subs.Count > 0 && subs[0].topology == src.topology)
                {
                    int[] joined = new int[subs[0].indices.Length + idx.Length];
                    subs[0].indices.CopyTo(joined, 0);
                    idx.CopyTo(joined, subs[0].indices.Length);
                    subs[0].indices = joined;
                }
                else
                {
                    subs.Add(new SubMesh { indices = idx, topology = src.topology });
                }
            }
            if (subs.Count == 0) subs.Add(new SubMesh());
            m_Vertices = v.ToArray();
            m_Normals = n.ToArray();
            m_Tangents = tg.ToArray();
            m_UV = uv.ToArray();
            m_UV2 = uv2.ToArray();
            m_Colors = col.ToArray();
            m_SubMeshes = subs;
            RecalculateBounds();
        }

        internal override void OnCloned(Object original)
        {
            List<SubMesh> subs = new List<SubMesh>();
            foreach (SubMesh s in m_SubMeshes) subs.Add(new SubMesh { indices = Copy(s.indices), topology = s.topology });
            m_SubMeshes = subs;
        }

        // A deep copy, for the filters' own instances.
        internal Mesh CloneMesh()
        {
            Mesh m = new Mesh();
            m.name = name;
            m.m_Vertices = Copy(m_Vertices);
            m.m_Normals = Copy(m_Normals);
            m.m_Tangents = Copy(m_Tangents);
            m.m_UV = Copy(m_UV);
            m.m_UV2 = Copy(m_UV2);
            m.m_Colors = Copy(m_Colors);
            m.m_SubMeshes = new List<SubMesh>();
            foreach (SubMesh s in m_SubMeshes) m.m_SubMeshes.Add(new SubMesh { indices = Copy(s.indices), topology = s.topology });
            m.m_Bounds = m_Bounds;
            return m;
        }
    }
}
