using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Builds the mesh of a line: a flat strip of the given width that faces up and runs along the
    /// vertices (local positions). Rounded lines replace each corner by an arc. The strip's u runs
    /// 0 to 1 across it and its v is the distance along the path in metres, so the texture tiles
    /// along the line and the growing animation can sweep by distance.
    /// </summary>
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class CurveLineRenderer : MonoBehaviour
    {
        public enum LineType
        {
            Default,
            Rounded
        }

        public LineType type = LineType.Default;
        public float width = 1f;
        public List<Vector3> vertices = new List<Vector3>();

        /// <summary>
        /// Corners turning by less than this many degrees stay sharp; an arc gets one point per
        /// this many degrees of turn.
        /// </summary>
        protected const float MinCornerAngle = 1f;
        protected const float ArcStepAngle = 15f;

        protected List<Vector3> interpolationPath = new List<Vector3>();
        protected MeshFilter meshFilter;
        protected Mesh mesh;
        private bool enableCollider = true;

        /// <summary>
        /// The path the strip follows after the last Invalidate, in local positions.
        /// </summary>
        public List<Vector3> InterpolationPath
        {
            get { return interpolationPath; }
        }

        /// <summary>
        /// With the collider on, the strip can be picked by raycasts.
        /// </summary>
        public bool EnableCollider
        {
            get { return enableCollider; }
            set { enableCollider = value; }
        }

        protected virtual void Awake()
        {
            meshFilter = GetComponent<MeshFilter>();
        }

        /// <summary>
        /// Rebuilds the path and the mesh from vertices, width and type.
        /// </summary>
        public virtual void Invalidate()
        {
            BuildPath();
            if (meshFilter == null)
            {
                // Awake waits for the object's activation; the required components are there.
                Awake();
            }
            if (mesh == null)
            {
                mesh = new Mesh();
                mesh.name = "CurveLine";
            }
            FillMesh(mesh, interpolationPath);
            meshFilter.mesh = mesh;
            UpdateCollider();
        }

        protected void UpdateCollider()
        {
            MeshCollider col = GetComponent<MeshCollider>();
            if (enableCollider)
            {
                if (col == null)
                {
                    col = gameObject.AddComponent<MeshCollider>();
                }
                col.sharedMesh = null;
                col.sharedMesh = mesh;
                col.enabled = true;
            }
            else if (col != null)
            {
                col.enabled = false;
            }
        }

        #region Path

        protected void BuildPath()
        {
            interpolationPath.Clear();
            if (vertices == null)
            {
                return;
            }
            // Repeated points give no direction and are dropped.
            List<Vector3> points = new List<Vector3>();
            for (int i = 0; i < vertices.Count; i++)
            {
                if (points.Count == 0 || (vertices[i] - points[points.Count - 1]).sqrMagnitude > 1e-8f)
                {
                    points.Add(vertices[i]);
                }
            }
            if (type == LineType.Rounded && points.Count > 2)
            {
                interpolationPath.AddRange(GetRoundedPath(points));
            }
            else
            {
                interpolationPath.AddRange(points);
            }
        }

        /// <summary>
        /// Each interior corner becomes a quadratic arc from a point before it to a point after it
        /// on the two edges, with the corner as control point. The arc starts one width back, but
        /// never past half of the shorter edge, so neighbouring arcs do not overlap.
        /// </summary>
        protected List<Vector3> GetRoundedPath(List<Vector3> points)
        {
            List<Vector3> result = new List<Vector3>();
            result.Add(points[0]);
            float radius = Mathf.Max(width, 0.01f);
            for (int i = 1; i < points.Count - 1; i++)
            {
                Vector3 prev = points[i - 1];
                Vector3 cur = points[i];
                Vector3 next = points[i + 1];
                Vector3 dir1 = cur - prev;
                Vector3 dir2 = next - cur;
                float len1 = dir1.magnitude;
                float len2 = dir2.magnitude;
                dir1 /= len1;
                dir2 /= len2;
                float angle = Vector3.Angle(dir1, dir2);
                if (angle < MinCornerAngle)
                {
                    result.Add(cur);
                    continue;
                }
                float cut = Mathf.Min(radius, Mathf.Min(len1 * 0.5f, len2 * 0.5f));
                Vector3 start = cur - dir1 * cut;
                Vector3 end = cur + dir2 * cut;
                int steps = Mathf.Max(2, Mathf.RoundToInt(angle / ArcStepAngle));
                for (int s = 0; s <= steps; s++)
                {
                    float t = (float)s / steps;
                    float it = 1f - t;
                    result.Add(it * it * start + 2f * it * t * cur + t * t * end);
                }
            }
            result.Add(points[points.Count - 1]);
            return result;
        }

        #endregion

        #region Mesh

        /// <summary>
        /// Two vertices per path point, left (u 0) and right (u 1) of the path seen from above,
        /// offset by half the width along the side direction; at a corner the offset follows the
        /// mean of the two edge directions and is lengthened so the strip keeps its width. Two
        /// triangles per segment, wound to face up.
        /// </summary>
        protected void FillMesh(Mesh target, List<Vector3> path)
        {
            target.Clear();
            int count = path.Count;
            if (count < 2)
            {
                return;
            }
            Vector3[] verts = new Vector3[count * 2];
            Vector2[] uvs = new Vector2[count * 2];
            Vector3[] normals = new Vector3[count * 2];
            int[] tris = new int[(count - 1) * 6];
            float halfWidth = width * 0.5f;
            float distance = 0f;

            for (int i = 0; i < count; i++)
            {
                if (i > 0)
                {
                    distance += (path[i] - path[i - 1]).magnitude;
                }
                Vector3 dirIn = i > 0 ? (path[i] - path[i - 1]).normalized : Vector3.zero;
                Vector3 dirOut = i < count - 1 ? (path[i + 1] - path[i]).normalized : Vector3.zero;
                Vector3 side = GetSide(dirIn + dirOut);
                float scale = 1f;
                if (i > 0 && i < count - 1)
                {
                    Vector3 sideIn = GetSide(dirIn);
                    float cos = Vector3.Dot(side, sideIn);
                    // Very sharp turns are not lengthened without bound.
                    scale = 1f / Mathf.Max(cos, 0.25f);
                }
                Vector3 offset = side * (halfWidth * scale);
                verts[i * 2] = path[i] - offset;
                verts[i * 2 + 1] = path[i] + offset;
                uvs[i * 2] = new Vector2(0f, distance);
                uvs[i * 2 + 1] = new Vector2(1f, distance);
                normals[i * 2] = Vector3.up;
                normals[i * 2 + 1] = Vector3.up;
            }

            for (int i = 0; i < count - 1; i++)
            {
                int l0 = i * 2;
                int r0 = l0 + 1;
                int l1 = l0 + 2;
                int r1 = l0 + 3;
                int t = i * 6;
                tris[t] = l0;
                tris[t + 1] = l1;
                tris[t + 2] = r0;
                tris[t + 3] = r0;
                tris[t + 4] = l1;
                tris[t + 5] = r1;
            }

            target.vertices = verts;
            target.uv = uvs;
            target.normals = normals;
            target.triangles = tris;
            target.RecalculateBounds();
        }

        /// <summary>
        /// The horizontal direction to the right of dir. A vertical or zero dir gives +x.
        /// </summary>
        protected static Vector3 GetSide(Vector3 dir)
        {
            Vector3 side = Vector3.Cross(Vector3.up, dir);
            if (side.sqrMagnitude < 1e-8f)
            {
                return Vector3.right;
            }
            return side.normalized;
        }

        #endregion
    }
}
