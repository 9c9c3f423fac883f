// Stand-in for the Unity engine: the parts GameObject.CreatePrimitive gives an object (a mesh of the shape, a
// renderer with the default material, a collider). The meshes have the engine's sizes (unit cube, sphere of
// radius 0.5, 10x10 plane, unit quad, cylinder and capsule 2 high).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Primitives
    {
        static readonly Dictionary<PrimitiveType, Mesh> s_Meshes = new Dictionary<PrimitiveType, Mesh>();
        static Material s_DefaultMaterial;

        internal static Material DefaultMaterial
        {
            get
            {
                if (s_DefaultMaterial == null)
                {
                    s_DefaultMaterial = new Material(Shader.Find("Standard"));
                    s_DefaultMaterial.name = "Default-Material";
                }
                return s_DefaultMaterial;
            }
        }

        internal static void Build(GameObject go, PrimitiveType type)
        {
            Mesh mesh = GetMesh(type);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = DefaultMaterial;
            switch (type)
            {
                case PrimitiveType.Cube:
                    go.AddComponent<BoxCollider>();
                    break;
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>();
                    break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    go.AddComponent<CapsuleCollider>();
                    break;
                default:
                    go.AddComponent<MeshCollider>().sharedMesh = mesh;
                    break;
            }
        }

        static Mesh GetMesh(PrimitiveType type)
        {
            Mesh m;
            if (s_Meshes.TryGetValue(type, out m) && m != null) return m;
            switch (type)
            {
                case PrimitiveType.Cube: m = Cube(); break;
                // The sphere, capsule and cylinder are built here as 24-sided lathes, so their
                // vertex counts and vertex order are not those of Unity's built-in meshes. The
                // sizes do match. For example, the sphere here has 18 rings of 25 vertices, 450 in
                // all.
                case PrimitiveType.Sphere: m = Lathe(0.5f, 0f, 24, 16, false); break;
                case PrimitiveType.Capsule: m = Lathe(0.5f, 1f, 24, 16, false); break;
                case PrimitiveType.Cylinder: m = Lathe(0.5f, 1f, 24, 1, true); break;
                case PrimitiveType.Plane: m = Grid(10f, 10); break;
                default: m = Quad(); break;
            }
            m.name = type.ToString();
            s_Meshes[type] = m;
            return m;
        }

        static Mesh Finish(List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> t)
        {
            Mesh m = new Mesh();
            m.vertices = v.ToArray();
            m.normals = n.ToArray();
            m.uv = uv.ToArray();
            m.triangles = t.ToArray();
            m.RecalculateBounds();
            return m;
        }

        static Mesh Cube()
        {
            List<Vector3> v = new List<Vector3>();
            List<Vector3> n = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<int> t = new List<int>();
            Vector3[] normals = { Vector3.forward, Vector3.back, Vector3.up, Vector3.down, Vector3.left, Vector3.right };
            foreach (Vector3 normal in normals)
            {
                Vector3 a = Math.Abs(normal.y) > 0.5f ? Vector3.forward : Vector3.up;
                Vector3 b = Vector3.Cross(normal, a);
                int start = v.Count;
                Vector3 c = normal * 0.5f;
                v.Add(c - a * 0.5f - b * 0.5f);
                v.Add(c - a * 0.5f + b * 0.5f);
                v.Add(c + a * 0.5f + b * 0.5f);
                v.Add(c + a * 0.5f - b * 0.5f);
                for (int i = 0; i < 4; i++) n.Add(normal);
                uv.Add(new Vector2(0f, 0f));
                uv.Add(new Vector2(1f, 0f));
                uv.Add(new Vector2(1f, 1f));
                uv.Add(new Vector2(0f, 1f));
                t.Add(start); t.Add(start + 2); t.Add(start + 1);
                t.Add(start); t.Add(start + 3); t.Add(start + 2);
            }
            return Finish(v, n, uv, t);
        }

        static Mesh Quad()
        {
            List<Vector3> v = new List<Vector3> { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) };
            List<Vector3> n = new List<Vector3> { Vector3.back, Vector3.back, Vector3.back, Vector3.back };
            List<Vector2> uv = new List<Vector2> { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
            List<int> t = new List<int> { 0, 3, 1, 3, 0, 2 };
            return Finish(v, n, uv, t);
        }

        static Mesh Grid(float size, int cells)
        {
            List<Vector3> v = new List<Vector3>();
            List<Vector3> n = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<int> t = new List<int>();
            for (int z = 0; z <= cells; z++)
                for (int x = 0; x <= cells; x++)
                {
                    v.Add(new Vector3(size * 0.5f - size * x / cells, 0f, size * 0.5f - size * z / cells));
                    n.Add(Vector3.up);
                    uv.Add(new Vector2((float)x / cells, (float)z / cells));
                }
            for (int z = 0; z < cells; z++)
                for (int x = 0; x < cells; x++)
                {
                    int i = z * (cells + 1) + x;
                    t.Add(i); t.Add(i + cells + 1); t.Add(i + 1);
                    t.Add(i + 1); t.Add(i + cells + 1); t.Add(i + cells + 2);
                }
            return Finish(v, n, uv, t);
        }

        // A shape turned around the y axis: radius r, a straight middle of the given height between two
        // half-sphere ends (flat caps for a cylinder).
        static Mesh Lathe(float r, float middle, int segments, int rings, bool flatCaps)
        {
            List<Vector3> v = new List<Vector3>();
            List<Vector3> n = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<int> t = new List<int>();
            List<Vector3> profile = new List<Vector3>();
            List<Vector3> profileN = new List<Vector3>();
            if (flatCaps)
            {
                profile.Add(new Vector3(r, -middle, 0f)); profileN.Add(Vector3.right);
                profile.Add(new Vector3(r, middle, 0f)); profileN.Add(Vector3.right);
            }
            else
            {
                int half = Math.Max(2, rings / 2);
                for (int i = 0; i <= half; i++)
                {
                    float a = -Mathf.PI / 2f + Mathf.PI / 2f * i / half;
                    Vector3 dir = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f);
                    profile.Add(dir * r + new Vector3(0f, -middle * 0.5f, 0f)); profileN.Add(dir);
                }
                for (int i = 0; i <= half; i++)
                {
                    float a = Mathf.PI / 2f * i / half;
                    Vector3 dir = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f);
                    profile.Add(dir * r + new Vector3(0f, middle * 0.5f, 0f)); profileN.Add(dir);
                }
            }
            for (int p = 0; p < profile.Count; p++)
                for (int s = 0; s <= segments; s++)
                {
                    Quaternion q = Quaternion.AngleAxis(360f * s / segments, Vector3.up);
                    v.Add(q * profile[p]);
                    n.Add(q * profileN[p]);
                    uv.Add(new Vector2((float)s / segments, (float)p / (profile.Count - 1)));
                }
            for (int p = 0; p < profile.Count - 1; p++)
                for (int s = 0; s < segments; s++)
                {
                    int i = p * (segments + 1) + s;
                    t.Add(i); t.Add(i + segments + 1); t.Add(i + 1);
                    t.Add(i + 1); t.Add(i + segments + 1); t.Add(i + segments + 2);
                }
            if (flatCaps)
            {
                foreach (float y in new float[] { -middle, middle })
                {
                    int center = v.Count;
                    Vector3 normal = y < 0f ? Vector3.down : Vector3.up;
                    v.Add(new Vector3(0f, y, 0f)); n.Add(normal); uv.Add(new Vector2(0.5f, 0.5f));
                    for (int s = 0; s <= segments; s++)
                    {
                        float a = Mathf.PI * 2f * s / segments;
                        v.Add(new Vector3(r * Mathf.Cos(a), y, -r * Mathf.Sin(a)));
                        n.Add(normal);
                        uv.Add(new Vector2(0.5f + 0.5f * Mathf.Cos(a), 0.5f + 0.5f * Mathf.Sin(a)));
                    }
                    for (int s = 0; s < segments; s++)
                    {
                        if (y < 0f) { t.Add(center); t.Add(center + s + 1); t.Add(center + s + 2); }
                        else { t.Add(center); t.Add(center + s + 2); t.Add(center + s + 1); }
                    }
                }
            }
            return Finish(v, n, uv, t);
        }
    }
}
