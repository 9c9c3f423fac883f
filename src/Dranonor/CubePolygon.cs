/*
 * Builds a prism mesh from a list of floor corners: the corners are centred, flattened to the
 * floor, given one winding, capped with a triangulated top at Height and wrapped with one quad per
 * edge. Build places the object at the corners' average, shows the mesh and then calls InitEdit,
 * which keeps one edit point per corner. IsEditing and Show decide whether those points are
 * visible. The memento copies corners, height and colour to and from JSON, and SetFields writes
 * them back into the object.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// A prism standing on a floor plan: a closed outline (world points on the floor) raised to
    /// Height, with a top face and side walls. While it is edited, its corners show as edit
    /// points. It belongs to the floor plan's cubePolygonList.
    /// </summary>
    public class CubePolygon : FloorPlanMember
    {
        public static float DefaultHeight = 1f;
        public static Color DefaultColor = new Color(0.2f, 0.6f, 1f, 0.5f);

        protected List<Vector3> vertices = new List<Vector3>();
        protected List<PolygonEditPoint> pointsList = new List<PolygonEditPoint>();
        protected float height = DefaultHeight;
        protected Color color = DefaultColor;
        protected bool isEditing;
        protected MeshRenderer meshRender;

        public CubePolygon() : base()
        {
        }

        public override string Cls
        {
            get { return "CubePolygon"; }
        }

        public override int ClsID
        {
            get { return (int)BaseTypeID.CLASS_CUBEPOLYGON; }
        }

        public override string TagString
        {
            get { return "CubePolygon"; }
        }

        protected override IList ListIn(FloorPlan fp)
        {
            return fp.cubePolygonList;
        }

        protected override Transform RootIn(FloorPlan fp)
        {
            return fp.cubePolygonRoot;
        }

        /// <summary>
        /// Shows the corners as edit points while true.
        /// </summary>
        public bool IsEditing
        {
            get { return isEditing; }
            set
            {
                isEditing = value;
                if (isEditing)
                {
                    InitEdit();
                }
                for (int i = 0; i < pointsList.Count; i++)
                {
                    pointsList[i].Show(isEditing);
                }
            }
        }

        /// <summary>
        /// Makes the prism around the outline's centre. Fewer than three corners build nothing.
        /// </summary>
        public override void Build()
        {
            // A triangulated top needs at least three corners; with fewer, the old mesh and edit
            // points are left as they are.
            if (vertices.Count < 3)
            {
                return;
            }

            // The centre is the plain average of the corners, for example (0,0,0), (4,0,0) and
            // (4,0,2) give (8/3, 0, 2/3).
            Vector3 center = Vector3.zero;
            for (int i = 0; i < vertices.Count; i++)
            {
                center += vertices[i];
            }
            center /= vertices.Count;
            transform.position = center;

            List<DVector3> outline = new List<DVector3>();
            for (int i = 0; i < vertices.Count; i++)
            {
                // Corners become local to the centre and their y is dropped, so the prism always
                // starts at the object's own height.
                Vector3 p = vertices[i] - center;
                outline.Add(new DVector3(p.x, 0, p.z));
            }
            double area = GeometricAlgorithm.area_of_polygon(outline);
            // Reversing the corners gives every outline the same winding, and the area passed to
            // triangulation is then positive.
            if (area < 0)
            {
                outline.Reverse();
                area = -area;
            }
            int n = outline.Count;

            List<Vector3> verts = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<int> tris = new List<int>();

            // Top face.
            List<int> walk = new List<int>();
            // Top UVs are the local x and z, so the texture is laid out in world units across the
            // top.
            for (int i = 0; i < n; i++)
            {
                Vector3 p = outline[i].ToVector3();
                verts.Add(new Vector3(p.x, height, p.z));
                uvs.Add(new Vector2(p.x, p.z));
                walk.Add(i);
            }
            // A closed outline of n corners gives n - 2 triangles. A square gives 2 triangles,
            // which is 6 indices.
            int[] top = new int[3 * (n - 2)];
            GeometricAlgorithm.Triangulation_new(outline, area, walk, ref top, 0);
            tris.AddRange(top);

            // Side walls, facing out of a clockwise outline.
            float along = 0f;
            // Each edge gets four vertices of its own, so RecalculateNormals keeps the walls flat
            // instead of blending normals across corners. No bottom face is built.
            for (int i = 0; i < n; i++)
            {
                Vector3 a = outline[i].ToVector3();
                // The modulo closes the outline: the last edge runs from corner n-1 back to corner
                // 0.
                Vector3 b = outline[(i + 1) % n].ToVector3();
                float len = (b - a).magnitude;
                int k = verts.Count;
                verts.Add(a);
                verts.Add(new Vector3(a.x, height, a.z));
                verts.Add(new Vector3(b.x, height, b.z));
                verts.Add(b);
                // The u coordinate runs on along the whole outline, so the texture continues
                // around the corners. With edges 2 and 3 long, the second edge spans u from 2 to
                // 5, and v spans 0 to height.
                uvs.Add(new Vector2(along, 0));
                uvs.Add(new Vector2(along, height));
                uvs.Add(new Vector2(along + len, height));
                uvs.Add(new Vector2(along + len, 0));
                along += len;
                // The two triangles use the order k, k+2, k+1 and k, k+3, k+2, which makes them
                // face outward for the winding set above.
                tris.Add(k); tris.Add(k + 2); tris.Add(k + 1);
                tris.Add(k); tris.Add(k + 3); tris.Add(k + 2);
            }

            Mesh mesh = new Mesh();
            mesh.name = "CubePolygon";
            mesh.vertices = verts.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.triangles = tris.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            // ShowMesh receives the earlier renderer, so a rebuild can reuse it.
            meshRender = ShowMesh(mesh, meshRender);
            meshRender.material.color = color;

            // Runs after the mesh, so the edit points follow the current corners and their count.
            InitEdit();
            BuildAfterCallback();
        }

        /// <summary>
        /// One edit point per corner, at the corner.
        /// </summary>
        protected void InitEdit()
        {
            // Grows or shrinks the pool of points to match the corner count. New points get fresh
            // ids with this object as parent, and extra points are destroyed from the end.
            while (pointsList.Count < vertices.Count)
            {
                pointsList.Add(ObjectManager.Instance.CreateObject<PolygonEditPoint>(ObjectManager.Instance.GenObjectID(), this));
            }
            while (pointsList.Count > vertices.Count)
            {
                PolygonEditPoint p = pointsList[pointsList.Count - 1];
                pointsList.RemoveAt(pointsList.Count - 1);
                ObjectManager.Instance.DestroyObject(p);
            }
            for (int i = 0; i < vertices.Count; i++)
            {
                pointsList[i].SetPosition(vertices[i]);
                pointsList[i].Show(isEditing);
            }
        }

        public override void Show(bool bShow)
        {
            base.Show(bShow);
            for (int i = 0; i < pointsList.Count; i++)
            {
                // An edit point is visible only while the prism is shown and also being edited.
                pointsList[i].Show(bShow && isEditing);
            }
        }

        public override void Clear()
        {
            base.Clear();
            // Destroys the edit points last to first, then empties the list so a later Build makes
            // new ones.
            for (int i = pointsList.Count - 1; i >= 0; i--)
            {
                ObjectManager.Instance.DestroyObject(pointsList[i]);
            }
            pointsList.Clear();
        }

        public override BaseObject Clone(string cloneId, BaseObject parentObj)
        {
            CubePolygon clone = ObjectManager.Instance.CreateObject<CubePolygon>(cloneId, parentObj);
            clone.name = name;
            // Copies the corner list, so editing the clone leaves this prism unchanged. Build then
            // makes the clone's own mesh and edit points.
            clone.vertices = new List<Vector3>(vertices);
            clone.height = height;
            clone.color = color;
            clone.Build();
            return clone;
        }

        public override IMemento CreateMemento()
        {
            return new CubePolygonMemento(this);
        }

        /// <summary>
        /// Outline ("pts", world space), height ("ht") and colour ("col").
        /// </summary>
        public class CubePolygonMemento : MemberMemento
        {
            private List<Vector3> mVertices;
            private float mHeight;
            private Color mColor;

            public CubePolygonMemento(CubePolygon c) : base(c)
            {
                // Copies the list, so later edits to the prism do not change the saved state.
                mVertices = new List<Vector3>(c.vertices);
                mHeight = c.height;
                mColor = c.color;
            }

            public override void WriteFields(JsonWriter jsonWriter)
            {
                jsonWriter.WritePropertyName("pts");
                StringConverter.ToJsonArray(jsonWriter, mVertices);
                jsonWriter.WritePropertyName("ht");
                // Uses the invariant culture, so the decimal point reads back the same on every
                // locale.
                jsonWriter.Write(mHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                jsonWriter.WritePropertyName("col");
                jsonWriter.Write(StringConverter.ToString(mColor));
            }

            public override void ReadFields(JsonData jsonData)
            {
                // A missing or malformed key leaves the value taken at construction.
                if (jsonData.ContainsKey("pts") && jsonData["pts"].IsArray)
                {
                    mVertices = StringConverter.ParseVector3List(jsonData["pts"]);
                }
                if (jsonData.ContainsKey("ht"))
                {
                    mHeight = float.Parse(jsonData["ht"].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                }
                if (jsonData.ContainsKey("col"))
                {
                    mColor = StringConverter.ParseColor(jsonData["col"].ToString());
                }
            }

            /// <summary>
            /// Only assigns the fields; nothing here calls Build.
            /// </summary>
            public override void SetFields(FloorPlanMember o)
            {
                CubePolygon c = (CubePolygon)o;
                c.vertices = new List<Vector3>(mVertices);
                c.height = mHeight;
                c.color = mColor;
            }
        }
    }
}
