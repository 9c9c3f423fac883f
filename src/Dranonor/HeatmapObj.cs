using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// A heat map laid over a floor plan: a flat rectangle of Size metres, centred on its
    /// position, that shows a heat texture. It belongs to the floor plan's heatmapObjList.
    /// </summary>
    public class HeatmapObj : BaseObject
    {
        public static Vector2 DefaultSize = new Vector2(10f, 10f);

        private Vector2 size = DefaultSize;
        private Texture2D heatTexture;
        private MeshRenderer meshRenderer;

        public HeatmapObj() : base()
        {
        }

        public override string Cls
        {
            get { return "HeatmapObj"; }
        }

        public override int ClsID
        {
            get { return (int)BaseTypeID.CLASS_HEATMAPOBJ; }
        }

        public override string TagString
        {
            get { return "HeatmapObj"; }
        }

        public Vector2 Size
        {
            get { return size; }
            set { size = value; }
        }

        /// <summary>
        /// The texture the rectangle shows; takes effect at once when built.
        /// </summary>
        public Texture2D HeatTexture
        {
            get { return heatTexture; }
            set
            {
                heatTexture = value;
                if (meshRenderer != null)
                {
                    meshRenderer.material.mainTexture = value;
                }
            }
        }

        /// <summary>
        /// Makes the rectangle: four corners on the local x/z plane, facing up.
        /// </summary>
        public override void Build()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter == null)
            {
                filter = gameObject.AddComponent<MeshFilter>();
            }
            if (meshRenderer == null)
            {
                meshRenderer = GetComponent<MeshRenderer>();
                if (meshRenderer == null)
                {
                    meshRenderer = gameObject.AddComponent<MeshRenderer>();
                }
                meshRenderer.material = new Material(Shader.Find("Transparent/Diffuse"));
            }
            float hx = size.x / 2f;
            float hz = size.y / 2f;
            Mesh mesh = new Mesh();
            mesh.name = "heatmap";
            mesh.vertices = new Vector3[]
            {
                new Vector3(-hx, 0f, -hz), new Vector3(-hx, 0f, hz), new Vector3(hx, 0f, hz), new Vector3(hx, 0f, -hz)
            };
            mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            mesh.normals = new Vector3[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
            mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
            mesh.RecalculateBounds();
            filter.mesh = mesh;
            meshRenderer.material.mainTexture = heatTexture;

            MeshCollider collider = GetComponent<MeshCollider>();
            if (collider == null)
            {
                collider = gameObject.AddComponent<MeshCollider>();
            }
            collider.sharedMesh = mesh;
            cachedColliders = new Collider[] { collider };

            cachedRenderers = new RendererWrapper[1];
            cachedRenderers[0] = new RendererWrapper();
            cachedRenderers[0].Init(meshRenderer);
            meshRenderer.enabled = isShown;
            BuildAfterCallback();
        }

        protected override void BeforeParentChanged()
        {
            FloorPlan fp = parentObject as FloorPlan;
            if (fp != null)
            {
                fp.heatmapObjList.Remove(this);
            }
        }

        protected override void NotifyParentChanged()
        {
            FloorPlan fp = parentObject as FloorPlan;
            if (fp != null)
            {
                fp.heatmapObjList.Add(this);
                transform.parent = fp.heatmapObjRoot;
            }
            else if (parentObject != null)
            {
                transform.parent = parentObject.transform;
            }
        }

        public override void Clear()
        {
            base.Clear();
            BeforeParentChanged();
            transform.parent = null;
        }

        public override BaseObject Clone(string cloneId, BaseObject parentObj)
        {
            HeatmapObj clone = ObjectManager.Instance.CreateObject<HeatmapObj>(cloneId, parentObj);
            clone.name = name;
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localRotation = transform.localRotation;
            clone.size = size;
            clone.heatTexture = heatTexture;
            return clone;
        }

        /// <summary>
        /// "pos" the local position, "rot" the local rotation, "size" the rectangle.
        /// </summary>
        public override void SaveJson(JsonWriter jsonWriter)
        {
            base.SaveJson(jsonWriter);
            jsonWriter.WritePropertyName("pos");
            jsonWriter.Write(StringConverter.ToString(transform.localPosition));
            jsonWriter.WritePropertyName("rot");
            jsonWriter.Write(StringConverter.ToString(transform.localRotation));
            jsonWriter.WritePropertyName("size");
            jsonWriter.Write(StringConverter.ToString(size));
        }

        public override void LoadJson(JsonData jsonData)
        {
            base.LoadJson(jsonData);
            if (jsonData.ContainsKey("pos"))
            {
                transform.localPosition = StringConverter.ParseVector3(jsonData["pos"].ToString());
            }
            if (jsonData.ContainsKey("rot"))
            {
                transform.localRotation = StringConverter.ParseQuaternion(jsonData["rot"].ToString());
            }
            if (jsonData.ContainsKey("size"))
            {
                size = StringConverter.ParseVector2(jsonData["size"].ToString());
            }
        }

        public override IMemento CreateMemento()
        {
            return new HeatmapObjMemento(this);
        }

        public override void RestoreMemento(IMemento mem)
        {
            HeatmapObjMemento m = mem as HeatmapObjMemento;
            if (m != null)
            {
                m.Restore(this);
            }
        }

        /// <summary>
        /// Undo record: ids, name, local placement and size.
        /// </summary>
        public class HeatmapObjMemento : IMemento
        {
            private string mID;
            private string mParentID;
            private string mName;
            private Vector3 mPos;
            private Quaternion mRot = Quaternion.identity;
            private Vector2 mSize = DefaultSize;

            public HeatmapObjMemento()
            {
            }

            public HeatmapObjMemento(HeatmapObj h)
            {
                mID = h.ID;
                mParentID = h.ParentObject != null ? h.ParentObject.ID : string.Empty;
                mName = h.name;
                mPos = h.transform.localPosition;
                mRot = h.transform.localRotation;
                mSize = h.size;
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
                return "HeatmapObj";
            }

            public void SerializeToJson(JsonWriter jsonWriter)
            {
                jsonWriter.WritePropertyName("type");
                jsonWriter.Write((int)BaseTypeID.CLASS_HEATMAPOBJ);
                jsonWriter.WritePropertyName("id");
                jsonWriter.Write(mID);
                jsonWriter.WritePropertyName("pID");
                jsonWriter.Write(mParentID);
                jsonWriter.WritePropertyName("name");
                jsonWriter.Write(mName ?? string.Empty);
                jsonWriter.WritePropertyName("pos");
                jsonWriter.Write(StringConverter.ToString(mPos));
                jsonWriter.WritePropertyName("rot");
                jsonWriter.Write(StringConverter.ToString(mRot));
                jsonWriter.WritePropertyName("size");
                jsonWriter.Write(StringConverter.ToString(mSize));
            }

            public void DeseriallizeFromJson(JsonData jsonData)
            {
                mID = jsonData["id"].ToString();
                mParentID = jsonData.ContainsKey("pID") ? jsonData["pID"].ToString() : string.Empty;
                mName = jsonData.ContainsKey("name") ? jsonData["name"].ToString() : null;
                if (jsonData.ContainsKey("pos"))
                {
                    mPos = StringConverter.ParseVector3(jsonData["pos"].ToString());
                }
                if (jsonData.ContainsKey("rot"))
                {
                    mRot = StringConverter.ParseQuaternion(jsonData["rot"].ToString());
                }
                if (jsonData.ContainsKey("size"))
                {
                    mSize = StringConverter.ParseVector2(jsonData["size"].ToString());
                }
            }

            public void Restore(HeatmapObj h)
            {
                if (h.ParentObject == null && !string.IsNullOrEmpty(mParentID))
                {
                    h.ParentObject = ObjectManager.Instance.FindObject<BaseObject>(mParentID);
                }
                if (!string.IsNullOrEmpty(mName))
                {
                    h.name = mName;
                }
                h.transform.localPosition = mPos;
                h.transform.localRotation = mRot;
                h.size = mSize;
            }
        }
    }
}
