/*
 * Builds a flat circular polygon from a radius and segment count. Build generates the ring of
 * points around the object's position, fixes their winding, and moves the object to their center.
 * It then ear-clips them into a mesh, and refreshes the collider, cached renderers, the single
 * edit handle and the closed edge outline. Build must run before RefreshEdgeLine and InitEdit,
 * since both read the vertex lists it fills.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace Dranonor
{
    public class CircularArea : Polygon
    {
        /// <summary>
        /// Distance from the center to each generated vertex, in world units.
        /// </summary>
        public float Radius = 5;
        /// <summary>
        /// Number of vertices on the ring; values below 3 leave the mesh without triangles.
        /// </summary>
        public int SegmentNumber = 50;

        public CircularArea() { }

        public override string Cls
        {
            get
            {
                return "CircularArea";
            }
        }
        public override int ClsID
        {
            get
            {
                return (int)Dranonor.POLYGONID.CRICULARAREA;
            }
        }
        public override string TagString
        {
            get
            {
                return "CircularArea";
            }
        }

        /// <summary>
        /// Returns points on the XZ plane at height 0, offset by the current transform position.
        /// Each step is 6.283/seg radians, so r=5, seg=4 gives about (5,0,0), (0,0,5), (-5,0,0),
        /// (0,0,-5) plus the position. A seg of zero or less yields an empty list.
        /// </summary>
        List<Vector3> GenerateCircle(float r, int seg)
        {
            List<Vector3> vertex = new List<Vector3>();
            float PI2 = 6.283f / seg;
            for (int i = 0; i < seg; i++)
            {
                Vector3 v = new Vector3(r * Mathf.Cos(i * PI2), 0, r * Mathf.Sin(i * PI2)) + transform.position;
                vertex.Add(v);
            }
            return vertex;
        }

        public override void Build()
        {
            base.vertices = GenerateCircle(Radius, SegmentNumber);
            triangles.Clear();
            if (this.Vertices.Count < 3)
            {
                return;
            }
            // The sign of the area picks the winding. When it is negative, the vertices and Points
            // are reversed together so their indices stay aligned and the triangles face the same
            // way.
            var verts = ReGetVertices(this.Vertices.ToArray());

            //是否需要翻转法线

            float dir = CalculateArea(verts);
            var tempPoints = this.Points.ToArray();
            if (dir < 0)
            {
                System.Array.Reverse(verts);
                System.Array.Reverse(tempPoints);
            }
            vertices = verts.ToList();
            this.Points = tempPoints.ToList();
            this.relativeVertices = new List<Vector3>();

            CalCenter();

            // Vertices are stored relative to the center so the mesh can live in local space once
            // the transform sits at the center.
            for (int i = 0; i < Vertices.Count; i++)
            {
                this.relativeVertices.Add(new Vector3() { x = Vertices[i].x - center.x, y = Vertices[i].y - center.y, z = Vertices[i].z - center.z });
            }
            verts = relativeVertices.ToArray();

            transform.position = center;

            if (meshRender == null)
            {
                meshRender = this.gameObject.AddComponent<MeshRenderer>();
            }
            if (meshFilter == null)
            {
                meshFilter = this.gameObject.AddComponent<MeshFilter>();
            }
            EarClipFace(verts, relativeVertices);
            Mesh mesh = new Mesh();

            mesh.vertices = verts;
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals();

            meshFilter.mesh = mesh;
            meshRender.material = DefaultMaterial;
            meshRender.material.color = base.Color;
            if (textureBundleObj != null && textureBundleObj.ready)
                meshRender.material.mainTexture = textureBundleObj.texture;
            else
                meshRender.material.mainTexture = null;
            // Any previous collider is removed and a new one is added after the new mesh is
            // assigned, so picking follows the current shape.
            if (meshCollider != null)
                GameObject.Destroy(meshCollider);
            meshCollider = this.gameObject.AddComponent<MeshCollider>();

            Renderer render = this.gameObject.GetComponent<Renderer>();
            Renderer[] renders = { render };
            meshFilter.mesh = mesh;

            // One wrapper is cached for each renderer on this object; only the object's own
            // Renderer is gathered here.
            cachedRenderers = new RendererWrapper[renders.Length];
            for (int i = 0; i < cachedRenderers.Length; i++)
            {
                cachedRenderers[i] = new RendererWrapper();
                cachedRenderers[i].Init(renders[i]);
            }
            InitEdit();
            RefreshEdgeLine();
            // The outline stays visible while the area is selected, even when isShowEdgeLine is
            // off.
            bool show = isShowEdgeLine ? true : selected;
            ShowEdgeLine(show);
        }
        protected override void RefreshEdgeLine()
        {
            if (edgeLine == null)
            {
                // On first use, the outline is created as a child named by this ID plus "_1". Its
                // points trace the vertices and repeat the first one to close the loop.
                edgeLine = ObjectManager.Instance.CreateObject<CurveLine>(ID + "_1",
                    FloorPlan.current as BaseObject);
                edgeLine.clRenderer.type = CurveLineRenderer.LineType.Default;
                edgeLine.Width = 0.1f;
                edgeLine.ParentObject = this;
                for (int i = 0; i < Vertices.Count; i++)
                {
                    edgeLine.AddPoint(Vertices[i]);
                }
                edgeLine.SetPickEnabled(false);
                edgeLine.AddPoint(Vertices[0]);
                edgeLine.Color = Color.green;
            }
            else
            {
                List<Vector3> vertices = new List<Vector3>();
                for (int i = 0; i < Vertices.Count; i++)
                {
                    vertices.Add(Vertices[i]);
                }
                vertices.Add(Vertices[0]);
                edgeLine.Vertices = vertices;
                // The negative position offsets the child so that world-space vertices keep their
                // place under the moved parent.
                edgeLine.transform.localPosition = -this.transform.position;
            }
            edgeLine.TextureTiling = EdgeLineTextureTiling;
            edgeLine.Color = EdgeLineColor;
            // Texture and width override the outline only when set; an empty bundle ID or a
            // non-positive width keeps the current value.
            if (!System.String.IsNullOrEmpty(EdgeLineTexBunldeID))
            {
                edgeLine.TextureBundleID = EdgeLineTexBunldeID;
            }
            if (EdgeLineWidth > 0)
            {
                edgeLine.Width = EdgeLineWidth;
            }

            edgeLine.Build();
        }

        protected override void InitEdit()
        {
            int curTotalCount = pointsList.Count;
            int vertTotalCount = vertices.Count;

            string pointId;
            if (System.String.IsNullOrEmpty(UserID))
            {
                pointId = ID;
            }
            else
            {
                pointId = UserID;
            }
            // The circle gets only one edit handle, created once, tied to the first vertex.
            if (vertTotalCount > 0 && curTotalCount == 0)
            {
                var point = ObjectManager.Instance.CreateObject<PolygonEditPoint>(
                    ObjectManager.Instance.GenObjectID(), this);
                pointsList.Add(point);
            }
            // Adding the transform position back to the relative vertex gives the first vertex's
            // world position; the handle is shown only while editing.
            pointsList[0].SetPosition(relativeVertices[0] + transform.position);
            pointsList[0].Show(IsEditing);
        }
    }
}
