using System.Collections;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Base of the objects a floor plan keeps in a list of their own, under a root of their own
    /// (cube polygons, heat maps, lines). Under any other parent the object hangs from the
    /// parent's transform.
    /// </summary>
    public abstract class FloorPlanMember : BaseObject
    {
        /// <summary>
        /// The floor plan's list of objects of this kind.
        /// </summary>
        protected abstract IList ListIn(FloorPlan fp);

        /// <summary>
        /// The floor plan's root transform for objects of this kind.
        /// </summary>
        protected abstract Transform RootIn(FloorPlan fp);

        protected override void BeforeParentChanged()
        {
            FloorPlan fp = parentObject as FloorPlan;
            if (fp != null)
            {
                ListIn(fp).Remove(this);
            }
        }

        protected override void NotifyParentChanged()
        {
            FloorPlan fp = parentObject as FloorPlan;
            if (fp != null)
            {
                ListIn(fp).Add(this);
                transform.parent = RootIn(fp);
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

        /// <summary>
        /// Shows a built mesh: the filter and renderer (the renderer made once, with its own
        /// transparent material) and a collider on the same mesh, cached for showing and picking.
        /// Returns the renderer.
        /// </summary>
        protected MeshRenderer ShowMesh(Mesh mesh, MeshRenderer meshRenderer)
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
            filter.mesh = mesh;

            MeshCollider collider = GetComponent<MeshCollider>();
            if (collider == null)
            {
                collider = gameObject.AddComponent<MeshCollider>();
            }
            collider.sharedMesh = mesh;
            cachedColliders = new Collider[] { collider };
            CacheRenderer(meshRenderer);
            return meshRenderer;
        }

        protected void CacheRenderer(Renderer render)
        {
            cachedRenderers = new RendererWrapper[1];
            cachedRenderers[0] = new RendererWrapper();
            cachedRenderers[0].Init(render);
            render.enabled = isShown;
        }

        public override void SaveJson(JsonWriter jsonWriter)
        {
            base.SaveJson(jsonWriter);
            ((MemberMemento)CreateMemento()).WriteFields(jsonWriter);
        }

        /// <summary>
        /// Fields missing from jsonData keep their values.
        /// </summary>
        public override void LoadJson(JsonData jsonData)
        {
            base.LoadJson(jsonData);
            MemberMemento m = (MemberMemento)CreateMemento();
            m.ReadFields(jsonData);
            m.SetFields(this);
        }

        public override void RestoreMemento(IMemento mem)
        {
            MemberMemento m = mem as MemberMemento;
            if (m != null)
            {
                m.Restore(this);
            }
        }

        /// <summary>
        /// Undo record: ids, name and the object's own fields, which it writes to JSON in the
        /// same form as the scene file (SaveJson) does.
        /// </summary>
        public abstract class MemberMemento : IMemento
        {
            private string mID;
            private string mParentID;
            private string mName;
            private int mType;
            private string mTypeName;

            protected MemberMemento(FloorPlanMember o)
            {
                mID = o.ID;
                mParentID = o.ParentObject != null ? o.ParentObject.ID : string.Empty;
                mName = o.name;
                mType = o.ClsID;
                mTypeName = o.Cls;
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
                return mTypeName;
            }

            public void SerializeToJson(JsonWriter jsonWriter)
            {
                jsonWriter.WritePropertyName("type");
                jsonWriter.Write(mType);
                jsonWriter.WritePropertyName("id");
                jsonWriter.Write(mID);
                jsonWriter.WritePropertyName("pID");
                jsonWriter.Write(mParentID);
                jsonWriter.WritePropertyName("name");
                jsonWriter.Write(mName ?? string.Empty);
                WriteFields(jsonWriter);
            }

            public void DeseriallizeFromJson(JsonData jsonData)
            {
                mID = jsonData["id"].ToString();
                mParentID = jsonData.ContainsKey("pID") ? jsonData["pID"].ToString() : string.Empty;
                mName = jsonData.ContainsKey("name") ? jsonData["name"].ToString() : null;
                ReadFields(jsonData);
            }

            public void Restore(FloorPlanMember o)
            {
                if (o.ParentObject == null && !string.IsNullOrEmpty(mParentID))
                {
                    o.ParentObject = ObjectManager.Instance.FindObject<BaseObject>(mParentID);
                }
                if (!string.IsNullOrEmpty(mName))
                {
                    o.name = mName;
                }
                SetFields(o);
            }

            public abstract void WriteFields(JsonWriter jsonWriter);

            /// <summary>
            /// Takes the fields that jsonData holds.
            /// </summary>
            public abstract void ReadFields(JsonData jsonData);

            /// <summary>
            /// Puts the kept fields back on the object.
            /// </summary>
            public abstract void SetFields(FloorPlanMember o);
        }
    }
}
