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
    public class CubePolygon : BaseObject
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

        /// <summary>
        /// The outline on the floor, in world space.
        /// </summary>
        public List<Vector3> Vertices
        {
            get { return vertices; }
            set { vertices = value ?? new List<Vector3>(); }
        }

        public float Height
        {
            get { return height; }
            set { height = value; }
        }

        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                if (meshRender != null)
                {
                    meshRender.material.color = value;
                }
            }
        }

        public List<PolygonEditPoint> Points
        {
            get { return pointsList; }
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
        /// Takes the outline from the edit points after they were moved.
        /// </summary>
        public void RefreshVeticesByPoints()
        {
            if (pointsList.Count == 0)
            {
                return;
            }
            vertices.Clear();
            for (int i = 0; i < pointsList.Count; i++)
            {
                vertices.Add(pointsList[i].GetPosition());
            }
        }

        /// <summary>
        /// Makes the prism around the outline's centre. Fewer than three corners build nothing.
        /// </summary>
        public override void Build()
        {
            if (vertices.Count < 3)
            {
                return;
            }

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
                Vector3 p = vertices[i] - center;
                outline.Add(new DVector3(p.x, 0, p.z));
            }
            double area = GeometricAlgorithm.area_of_polygon(outline);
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
            for (int i = 0; i < n; i++)
            {
                Vector3 p = outline[i].ToVector3();
                verts.Add(new Vector3(p.x, height, p.z));
                uvs.Add(new Vector2(p.x, p.z));
                walk.Add(i);
            }
            int[] top = new int[3 * (n - 2)];
            GeometricAlgorithm.Triangulation_new(outline, area, walk, ref top, 0);
            tris.AddRange(top);

            // Side walls, facing out of a clockwise outline.
            float along = 0f;
            for (int i = 0; i < n; i++)
            {
                Vector3 a = outline[i].ToVector3();
                Vector3 b = outline[(i + 1) % n].ToVector3();
                float len = (b - a).magnitude;
                int k = verts.Count;
                verts.Add(a);
                verts.Add(new Vector3(a.x, height, a.z));
                verts.Add(new Vector3(b.x, height, b.z));
                verts.Add(b);
                uvs.Add(new Vector2(along, 0));
                uvs.Add(new Vector2(along, height));
                uvs.Add(new Vector2(along + len, height));
                uvs.Add(new Vector2(along + len, 0));
                along += len;
                tris.Add(k); tris.Add(k + 2); tris.Add(k + 1);
                tris.Add(k); tris.Add(k + 3); tris.Add(k + 2);
            }

            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter == null)
            {
                filter = gameObject.AddComponent<MeshFilter>();
            }
            if (meshRender == null)
            {
                meshRender = GetComponent<MeshRenderer>();
                if (meshRender == null)
                {
                    meshRender = gameObject.AddComponent<MeshRenderer>();
                }
                meshRender.material = new Material(Shader.Find("Transparent/Diffuse"));
            }
            Mesh mesh = new Mesh();
            mesh.name = "CubePolygon";
            mesh.vertices = verts.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.triangles = tris.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            filter.mesh = mesh;
            meshRender.material.color = color;

            MeshCollider collider = GetComponent<MeshCollider>();
            if (collider == null)
            {
                collider = gameObject.AddComponent<MeshCollider>();
            }
            collider.sharedMesh = mesh;
            cachedColliders = new Collider[] { collider };

            cachedRenderers = new RendererWrapper[1];
            cachedRenderers[0] = new RendererWrapper();
            cachedRenderers[0].Init(meshRender);
            meshRender.enabled = isShown;

            InitEdit();
            BuildAfterCallback();
        }

        /// <summary>
        /// One edit point per corner, at the corner.
        /// </summary>
        protected void InitEdit()
        {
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
                pointsList[i].Show(bShow && isEditing);
            }
        }

        protected override void BeforeParentChanged()
        {
            FloorPlan fp = parentObject as FloorPlan;
            if (fp != null)
            {
                fp.cubePolygonList.Remove(this);
            }
        }

        protected override void NotifyParentChanged()
        {
            FloorPlan fp = parentObject as FloorPlan;
            if (fp != null)
            {
                fp.cubePolygonList.Add(this);
                transform.parent = fp.cubePolygonRoot;
            }
            else if (parentObject != null)
            {
                transform.parent = parentObject.transform;
            }
        }

        public override void Clear()
        {
            base.Clear();
            for (int i = pointsList.Count - 1; i >= 0; i--)
            {
                ObjectManager.Instance.DestroyObject(pointsList[i]);
            }
            pointsList.Clear();
            BeforeParentChanged();
            transform.parent = null;
        }

        public override BaseObject Clone(string cloneId, BaseObject parentObj)
        {
            CubePolygon clone = ObjectManager.Instance.CreateObject<CubePolygon>(cloneId, parentObj);
            clone.name = name;
            clone.vertices = new List<Vector3>(vertices);
            clone.height = height;
            clone.color = color;
            clone.Build();
            return clone;
        }

        /// <summary>
        /// "pts" the outline in world space, "ht" the height, "col" the colour.
        /// </summary>
        public override void SaveJson(JsonWriter jsonWriter)
        {
            base.SaveJson(jsonWriter);
            jsonWriter.WritePropertyName("pts");
            jsonWriter.WriteArrayStart();
            for (int i = 0; i < vertices.Count; i++)
            {
                jsonWriter.Write(StringConverter.ToString(vertices[i]));
            }
            jsonWriter.WriteArrayEnd();
            jsonWriter.WritePropertyName("ht");
            jsonWriter.Write(height.ToString(System.Globalization.CultureInfo.InvariantCulture));
            jsonWriter.WritePropertyName("col");
            jsonWriter.Write(StringConverter.ToString(color));
        }

        public override void LoadJson(JsonData jsonData)
        {
            base.LoadJson(jsonData);
            if (jsonData.ContainsKey("pts") && jsonData["pts"].IsArray)
            {
                JsonData pts = jsonData["pts"];
                vertices = new List<Vector3>();
                for (int i = 0; i < pts.Count; i++)
                {
                    vertices.Add(StringConverter.ParseVector3(pts[i].ToString()));
                }
            }
            if (jsonData.ContainsKey("ht"))
            {
                height = float.Parse(jsonData["ht"].ToString(), System.Globalization.CultureInfo.InvariantCulture);
            }
            if (jsonData.ContainsKey("col"))
            {
                color = StringConverter.ParseColor(jsonData["col"].ToString());
            }
        }

        public override IMemento CreateMemento()
        {
            return new CubePolygonMemento(this);
        }

        public override void RestoreMemento(IMemento mem)
        {
            CubePolygonMemento m = mem as CubePolygonMemento;
            if (m != null)
            {
                m.Restore(this);
            }
        }

        /// <summary>
        /// Undo record: ids, name, outline, height and colour.
        /// </summary>
        public class CubePolygonMemento : IMemento
        {
            private string mID;
            private string mParentID;
            private string mName;
            private List<Vector3> mVertices = new List<Vector3>();
            private float mHeight = DefaultHeight;
            private Color mColor = DefaultColor;

            public CubePolygonMemento()
            {
            }

            public CubePolygonMemento(CubePolygon c)
            {
                mID = c.ID;
                mParentID = c.ParentObject != null ? c.ParentObject.ID : string.Empty;
                mName = c.name;
                mVertices = new List<Vector3>(c.vertices);
                mHeight = c.height;
                mColor = c.color;
            }

            public string GetID()
            {
                return mID;
            }

            public string GetParentID()
            {
                return mParentID;
            }

            public string MementoType()
            {
                return "CubePolygon";
            }

            public void SerializeToJson(JsonWriter jsonWriter)
            {
                jsonWriter.WritePropertyName("type");
                jsonWriter.Write((int)BaseTypeID.CLASS_CUBEPOLYGON);
                jsonWriter.WritePropertyName("id");
                jsonWriter.Write(mID);
                jsonWriter.WritePropertyName("pID");
                jsonWriter.Write(mParentID);
                jsonWriter.WritePropertyName("name");
                jsonWriter.Write(mName ?? string.Empty);
                jsonWriter.WritePropertyName("pts");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < mVertices.Count; i++)
                {
                    jsonWriter.Write(StringConverter.ToString(mVertices[i]));
                }
                jsonWriter.WriteArrayEnd();
                jsonWriter.WritePropertyName("ht");
                jsonWriter.Write(mHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                jsonWriter.WritePropertyName("col");
                jsonWriter.Write(StringConverter.ToString(mColor));
            }

            public void DeseriallizeFromJson(JsonData jsonData)
            {
                mID = jsonData["id"].ToString();
                mParentID = jsonData.ContainsKey("pID") ? jsonData["pID"].ToString() : string.Empty;
                mName = jsonData.ContainsKey("name") ? jsonData["name"].ToString() : null;
                mVertices = new List<Vector3>();
                if (jsonData.ContainsKey("pts"))
                {
                    JsonData pts = jsonData["pts"];
                    for (int i = 0; i < pts.Count; i++)
                    {
                        mVertices.Add(StringConverter.ParseVector3(pts[i].ToString()));
                    }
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

            public void Restore(CubePolygon c)
            {
                if (c.ParentObject == null && !string.IsNullOrEmpty(mParentID))
                {
                    c.ParentObject = ObjectManager.Instance.FindObject<BaseObject>(mParentID);
                }
                if (!string.IsNullOrEmpty(mName))
                {
                    c.name = mName;
                }
                c.vertices = new List<Vector3>(mVertices);
                c.height = mHeight;
                c.color = mColor;
            }
        }
    }
}
