// Stand-in for the Unity engine: Physics, colliders and rigidbodies. Nothing is simulated; ray casts test the
// rays against the shapes of the enabled colliders of active objects (boxes, spheres, capsules as their boxes, meshes).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        // Unity's built-in layers; the project's own layer names take free user layers (8 to 31) as they are first asked for.
        static readonly string[] s_Names = NewNames();

        static string[] NewNames()
        {
            string[] n = new string[32];
            n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
            return n;
        }

        int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        /// <summary>
        /// Unity returns -1 for a name the project does not define; here an unknown name claims the
        /// next free user layer, so a misspelt name silently gets a layer of its own and GetMask
        /// includes it.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (s_Names)
            {
                for (int i = 0; i < 32; i++) if (s_Names[i] == layerName) return i;
                for (int i = 8; i < 32; i++)
                    if (s_Names[i] == null) { s_Names[i] = layerName; return i; }
            }
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Vector3 barycentricCoordinate { get; set; }
        internal int m_TriangleIndex;
        internal Vector2 m_UV;

        public Collider collider { get { return m_Collider; } }
        public Transform transform { get { return m_Collider == null ? null : m_Collider.transform; } }
        public Rigidbody rigidbody { get { return m_Collider == null ? null : m_Collider.attachedRigidbody; } }
        public int triangleIndex { get { return m_TriangleIndex; } }
        public Vector2 textureCoord { get { return m_UV; } }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesHitBackfaces { get; set; }

        static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            bool triggers = queriesHitTriggers;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (!triggers && c.isTrigger)) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                RaycastHit h;
                if (c.Raycast(ray, out h, maxDistance)) hits.Add(h);
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static bool Raycast(Ray ray) { RaycastHit h; return Raycast(ray, out h, Mathf.Infinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, float maxDistance) { RaycastHit h; return Raycast(ray, out h, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) { RaycastHit h; return Raycast(ray, out h, maxDistance, layerMask); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = Cast(ray, maxDistance, layerMask);
            hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
            return hits.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction) { return Raycast(new Ray(origin, direction)); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) { return Raycast(new Ray(origin, direction), maxDistance); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) { return Raycast(new Ray(origin, direction), maxDistance, layerMask); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { return Raycast(new Ray(origin, direction), out hitInfo); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { return Raycast(new Ray(origin, direction), out hitInfo, maxDistance); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask); }

        public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, Mathf.Infinity, DefaultRaycastLayers); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return RaycastAll(ray, maxDistance, DefaultRaycastLayers); }
        /// <summary>
        /// Sorted nearest first in this stub; Unity gives these hits in no set order.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            return Cast(ray, maxDistance, layerMask).ToArray();
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return RaycastAll(new Ray(origin, direction), maxDistance, layerMask);
        }

        public static bool Linecast(Vector3 start, Vector3 end) { RaycastHit h; return Linecast(start, end, out h); }
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo)
        {
            return Raycast(new Ray(start, end - start), out hitInfo, (end - start).magnitude);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        // The world axis-aligned box of the shape.
        public Bounds bounds
        {
            get
            {
                Bounds local;
                if (!LocalBox(out local)) return new Bounds(transform.position, Vector3.zero);
                return Renderer.TransformBounds(transform, local);
            }
        }

        internal virtual bool LocalBox(out Bounds local) { local = new Bounds(); return false; }

        // Tests the ray against the shape, in the collider's local space (t stays a world distance).
        internal virtual bool LocalRaycast(Vector3 o, Vector3 d, float maxDistance, ref RaycastHit hit)
        {
            Bounds b;
            if (!LocalBox(out b)) return false;
            return BoxCast(b, o, d, maxDistance, ref hit);
        }

        // Whether the ray meets the box at all within the distance (a ray starting inside does).
        internal static bool RayHitsBox(Bounds b, Vector3 o, Vector3 d, float maxDistance)
        {
            Vector3 min = b.min, max = b.max;
            float tmin = 0f, tmax = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) { float tt = t1; t1 = t2; t2 = tt; }
                if (t1 > tmin) tmin = t1;
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            return true;
        }

        internal bool BoxCast(Bounds b, Vector3 o, Vector3 d, float maxDistance, ref RaycastHit hit)
        {
            Vector3 min = b.min, max = b.max;
            float tmin = 0f, tmax = maxDistance;
            int axis = -1; float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float oi = o[i], di = d[i];
                if (Mathf.Abs(di) < 1e-12f)
                {
                    if (oi < min[i] || oi > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - oi) / di, t2 = (max[i] - oi) / di;
                float s = -1f;
                if (t1 > t2) { float tt = t1; t1 = t2; t2 = tt; s = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (axis < 0) return false; // the ray starts inside: the engine reports no hit
            Vector3 n = Vector3.zero;
            n[axis] = sign;
            Vector3 lp = o + d * tmin;
            hit.point = transform.localToWorldMatrix.MultiplyPoint3x4(lp);
            hit.normal = transform.TransformDirection(n).normalized;
            hit.distance = tmin;
            return true;
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (!enabled || gameObject == null || !gameObject.activeInHierarchy) return false;
            Matrix4x4 w2l = transform.worldToLocalMatrix;
            Vector3 o = w2l.MultiplyPoint3x4(ray.origin);
            Vector3 d = w2l.MultiplyVector(ray.direction.normalized);
            RaycastHit h = new RaycastHit();
            if (!LocalRaycast(o, d, maxDistance, ref h)) return false;
            h.m_Collider = this;
            hitInfo = h;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 m_Center, m_Size = Vector3.one;
        bool m_Fitted;

        // Fits itself to the mesh of the object when first used, as the engine does when the collider is added.
        void Fit()
        {
            if (m_Fitted) return;
            m_Fitted = true;
            MeshFilter mf = GetComponent<MeshFilter>();
            if (mf != null && mf.sharedMesh != null) { m_Center = mf.sharedMesh.bounds.center; m_Size = mf.sharedMesh.bounds.size; }
        }

        public Vector3 center { get { Fit(); return m_Center; } set { m_Fitted = true; m_Center = value; } }
        public Vector3 size { get { Fit(); return m_Size; } set { m_Fitted = true; m_Size = value; } }

        internal override bool LocalBox(out Bounds local) { local = new Bounds(center, size); return true; }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override bool LocalBox(out Bounds local) { local = new Bounds(center, Vector3.one * radius * 2f); return true; }

        internal override bool LocalRaycast(Vector3 o, Vector3 d, float maxDistance, ref RaycastHit hit)
        {
            // Solve |o + t d - c| = r in local space (a scaled sphere becomes an ellipsoid in world space).
            Vector3 m = o - center;
            float a = Vector3.Dot(d, d), b = Vector3.Dot(m, d), c = Vector3.Dot(m, m) - radius * radius;
            if (c <= 0f || a <= 0f) return false;
            float disc = b * b - a * c;
            if (disc < 0f) return false;
            float t = (-b - Mathf.Sqrt(disc)) / a;
            if (t < 0f || t > maxDistance) return false;
            Vector3 lp = o + d * t;
            Matrix4x4 l2w = transform.localToWorldMatrix;
            hit.point = l2w.MultiplyPoint3x4(lp);
            hit.normal = transform.worldToLocalMatrix.transpose.MultiplyVector(lp - center).normalized;
            hit.distance = t;
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override bool LocalBox(out Bounds local)
        {
            Vector3 s = Vector3.one * radius * 2f;
            s[Mathf.Clamp(direction, 0, 2)] = Mathf.Max(height, radius * 2f);
            local = new Bounds(center, s);
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        Mesh m_Mesh;
        bool m_Set;

        // Takes the mesh of the object when first used, as the engine does when the collider is added.
        public Mesh sharedMesh
        {
            get
            {
                if (!m_Set)
                {
                    m_Set = true;
                    MeshFilter mf = GetComponent<MeshFilter>();
                    if (mf != null) m_Mesh = mf.sharedMesh;
                }
                return m_Mesh;
            }
            set { m_Set = true; m_Mesh = value; }
        }

        public bool convex { get; set; }

        internal override bool LocalBox(out Bounds local)
        {
            Mesh m = sharedMesh;
            local = m != null ? m.bounds : new Bounds();
            return m != null;
        }

        internal override bool LocalRaycast(Vector3 o, Vector3 d, float maxDistance, ref RaycastHit hit)
        {
            Mesh m = sharedMesh;
            if (m == null) return false;
            // A convex collider is tested against the mesh's bounding box in this stub; Unity
            // tests the convex hull, which can lie well inside that box.
            if (convex) return base.LocalRaycast(o, d, maxDistance, ref hit);
            if (!RayHitsBox(m.bounds, o, d, maxDistance)) return false;
            Vector3[] v = m.VerticesNoCopy;
            Vector2[] uv = m.UVNoCopy;
            float best = maxDistance;
            int bestTri = -1, triBase = 0, a = 0, b = 0, c = 0;
            float bu = 0f, bv = 0f;
            foreach (int[] tri in m.TriangleLists())
            {
                for (int i = 0; i + 2 < tri.Length; i += 3)
                {
                    int i0 = tri[i], i1 = tri[i + 1], i2 = tri[i + 2];
                    if (i0 >= v.Length || i1 >= v.Length || i2 >= v.Length) continue;
                    Vector3 e1 = v[i1] - v[i0], e2 = v[i2] - v[i0];
                    Vector3 p = Vector3.Cross(d, e2);
                    float det = Vector3.Dot(e1, p);
                    // det > 0 is a front face (clockwise as the engine winds them, seen from the ray).
                    if (det > -1e-12f && det < 1e-12f) continue;
                    if (det < 0f && !Physics.queriesHitBackfaces) continue;
                    float inv = 1f / det;
                    Vector3 s = o - v[i0];
                    float u = Vector3.Dot(s, p) * inv;
                    if (u < 0f || u > 1f) continue;
                    Vector3 q = Vector3.Cross(s, e1);
                    float w = Vector3.Dot(d, q) * inv;
                    if (w < 0f || u + w > 1f) continue;
                    float t = Vector3.Dot(e2, q) * inv;
                    if (t < 0f || t > best) continue;
                    best = t; bestTri = triBase + i / 3; bu = u; bv = w; a = i0; b = i1; c = i2;
                }
                triBase += tri.Length / 3;
            }
            if (bestTri < 0) return false;
            Matrix4x4 l2w = transform.localToWorldMatrix;
            Vector3 wa = l2w.MultiplyPoint3x4(v[a]), wb = l2w.MultiplyPoint3x4(v[b]), wc = l2w.MultiplyPoint3x4(v[c]);
            hit.point = l2w.MultiplyPoint3x4(o + d * best);
            hit.normal = Vector3.Cross(wb - wa, wc - wa).normalized;
            hit.distance = best;
            hit.m_TriangleIndex = bestTri;
            hit.barycentricCoordinate = new Vector3(1f - bu - bv, bu, bv);
            if (uv.Length == v.Length) hit.m_UV = uv[a] * (1f - bu - bv) + uv[b] * bu + uv[c] * bv;
            return true;
        }
    }

    // Kept as data: the headless player simulates no physics.
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        /// <summary>
        /// Ignored in this stub, so velocity never changes; Unity applies the force at the next
        /// physics step.
        /// </summary>
        public void AddForce(Vector3 force) { }
        public void AddForce(float x, float y, float z) { }
        public void Sleep() { }
    }
}
