// Stand-in for the Unity engine: renderers and mesh filters, data holders that keep what is set on them; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }

    public enum ReflectionProbeUsage
    {
        Off = 0,
        BlendProbes = 1,
        BlendProbesAndSkybox = 2,
        Simple = 3
    }

    public enum BlendMode
    {
        Zero = 0,
        One = 1,
        DstColor = 2,
        SrcColor = 3,
        OneMinusDstColor = 4,
        SrcAlpha = 5,
        OneMinusSrcColor = 6,
        DstAlpha = 7,
        OneMinusDstAlpha = 8,
        SrcAlphaSaturate = 9,
        OneMinusSrcAlpha = 10
    }

}

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool m_Enabled = true;
        bool[] m_Instanced = new bool[0];

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) { m_Materials = new Material[1]; m_Instanced = new bool[1]; }
                m_Materials[0] = value;
                m_Instanced[0] = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set
            {
                m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
                m_Instanced = new bool[m_Materials.Length];
            }
        }

        // The renderer's own copy of its first material, made on first use as the engine does.
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0) return null;
                Instance(0);
                return m_Materials[0];
            }
            set
            {
                sharedMaterial = value;
                if (m_Instanced.Length > 0) m_Instanced[0] = true;
            }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++) Instance(i);
                return (Material[])m_Materials.Clone();
            }
            set
            {
                sharedMaterials = value;
                for (int i = 0; i < m_Instanced.Length; i++) m_Instanced[i] = true;
            }
        }

        void Instance(int i)
        {
            if (m_Instanced[i] || m_Materials[i] == null) return;
            Material copy = new Material(m_Materials[i]);
            copy.name = m_Materials[i].name + " (Instance)";
            m_Materials[i] = copy;
            m_Instanced[i] = true;
        }

        internal override void OnCloned(Object original)
        {
            m_Materials = (Material[])m_Materials.Clone();
            m_Instanced = new bool[m_Materials.Length];
        }

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool castShadows
        {
            get { return shadowCastingMode != ShadowCastingMode.Off; }
            set { shadowCastingMode = value ? ShadowCastingMode.On : ShadowCastingMode.Off; }
        }
        public bool receiveShadows { get; set; } = true;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public bool useLightProbes { get; set; } = true;
        public int sortingOrder { get; set; }

        // Nothing is drawn, so no renderer is seen by a camera.

        public Matrix4x4 localToWorldMatrix { get { return transform.localToWorldMatrix; } }
        public Matrix4x4 worldToLocalMatrix { get { return transform.worldToLocalMatrix; } }

        // The world axis-aligned box of what the renderer shows.
        public Bounds bounds
        {
            get
            {
                Bounds local;
                if (!TryLocalBounds(out local)) return new Bounds(transform.position, Vector3.zero);
                return TransformBounds(transform, local);
            }
        }

        internal virtual bool TryLocalBounds(out Bounds local)
        {
            local = new Bounds();
            return false;
        }

        internal static Bounds TransformBounds(Transform t, Bounds local)
        {
            Vector3 c = local.center, e = local.extents;
            Vector3 min = Vector3.zero, max = Vector3.zero;
            for (int i = 0; i < 8; i++)
            {
                Vector3 p = t.TransformPoint(new Vector3(
                    c.x + ((i & 1) != 0 ? e.x : -e.x),
                    c.y + ((i & 2) != 0 ? e.y : -e.y),
                    c.z + ((i & 4) != 0 ? e.z : -e.z)));
                if (i == 0) { min = p; max = p; }
                else { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override bool TryLocalBounds(out Bounds local)
        {
            MeshFilter mf = GetComponent<MeshFilter>();
            if (mf == null || mf.sharedMesh == null) { local = new Bounds(); return false; }
            local = mf.sharedMesh.bounds;
            return true;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        Bounds? m_LocalBounds;
        public Bounds localBounds
        {
            get { return m_LocalBounds ?? (sharedMesh != null ? sharedMesh.bounds : new Bounds()); }
            set { m_LocalBounds = value; }
        }

        internal override bool TryLocalBounds(out Bounds local)
        {
            local = localBounds;
            return sharedMesh != null || m_LocalBounds.HasValue;
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool m_Own;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; m_Own = false; }
        }

        // The filter's own copy of its mesh, made on first use as the engine does.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null)
                {
                    m_Mesh = new Mesh();
                    m_Own = true;
                }
                else if (!m_Own)
                {
                    Mesh copy = m_Mesh.CloneMesh();
                    copy.name = m_Mesh.name + " Instance";
                    m_Mesh = copy;
                    m_Own = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Own = true; }
        }

        internal override void OnCloned(Object original)
        {
            m_Own = false;
        }
    }

    public sealed class LineRenderer : Renderer
    {
        List<Vector3> m_Positions = new List<Vector3>();

        public int positionCount
        {
            get { return m_Positions.Count; }
            set
            {
                if (value < 0) value = 0;
                while (m_Positions.Count < value) m_Positions.Add(Vector3.zero);
                if (m_Positions.Count > value) m_Positions.RemoveRange(value, m_Positions.Count - value);
            }
        }

        public void SetVertexCount(int count) { positionCount = count; }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Count) return;
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return index >= 0 && index < m_Positions.Count ? m_Positions[index] : Vector3.zero;
        }

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < m_Positions.Count; i++) m_Positions[i] = positions[i];
        }

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }

        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }

        internal override void OnCloned(Object original)
        {
            base.OnCloned(original);
            m_Positions = new List<Vector3>(m_Positions);
        }

        internal override bool TryLocalBounds(out Bounds local)
        {
            local = new Bounds();
            if (m_Positions.Count == 0) return false;
            Vector3 min = m_Positions[0], max = m_Positions[0];
            foreach (Vector3 p in m_Positions) { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
            local = new Bounds((min + max) * 0.5f, max - min);
            return true;
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        /// <summary>
        /// Always 0 in this stub, since no trail points are kept; Unity returns the number of
        /// points the trail currently holds.
        /// </summary>
        public int positionCount { get { return 0; } }
        /// <summary>
        /// Does nothing here; in Unity it removes every point the trail holds.
        /// </summary>
        public void Clear() { }
    }

    public sealed class ParticleSystem : Component
    {
        /// <summary>
        /// Always false in this stub, even after Play; Unity reports whether the system is playing.
        /// </summary>
        public bool isPlaying { get { return false; } }
        /// <summary>
        /// Play, Stop and Clear have empty bodies here, so no particles are ever emitted, stopped
        /// or removed, unlike Unity.
        /// </summary>
        public void Play() { }
        public void Stop() { }
        public void Clear() { }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }

    public sealed class ParticleRenderer : Renderer
    {
    }
}
