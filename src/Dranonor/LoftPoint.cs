/*
 * Represents one vertex of a Loft as a scene object whose world position is the vertex. On its
 * first Build, a child anchor is instantiated from AnchorPrefab with a MeshCollider, which makes
 * the vertex visible and hittable. Position changes go through SetPosition, which makes the owning
 * Loft rebuild its relative path and anchor directions, so the parent must be set before the first
 * move. LoftPointMemento captures the id, parent id and world position for undo and JSON.
 */
using UnityEngine;
using LitJson;
namespace Dranonor
{
	public class LoftPoint : BaseObject
    {
        /// <summary>
        /// Set through Parent or NotifyParentChanged; SetPosition dereferences it.
        /// </summary>
        private Loft mParent = null;
        private GameObject mAnchor;
        private Color mColor;
        private GameObject mAnchorPrefab;
        /// <summary>
        /// Filled by Build. SetColor writes the second material of the first renderer, so Build
        /// must run first and that renderer needs at least two materials.
        /// </summary>
        Renderer[] renders;

        public LoftPoint()
		{
		}
        public override string Cls
        {
            get
            {
                return "LoftPoint";
            }
        }
        public override int ClsID
        {
            get { return ObjectFactory.CLSID_LOFTPOINT; }
        }
        public override string TagString
        {
            get
            {
                return "LoftPoint";
            }
        }
        public GameObject AnchorPrefab
        {
            get { return mAnchorPrefab; }
            set { mAnchorPrefab = value; }
        }
        public Loft Parent
        {
            get
            {
                return mParent;
            }
            set
            {
                mParent = value;
            }
        }
        /// <summary>
        /// Builds the anchor on first access, which requires AnchorPrefab to be set by then.
        /// </summary>
        public GameObject Anchor
        {
            get
            {
                if (mAnchor == null)
				{
					Build();
				}
				return mAnchor;
            }
        }
        /// <summary>
        /// The as-cast leaves mParent null when the new parent is not a Loft.
        /// </summary>
        protected override void NotifyParentChanged()
        {
            transform.parent = parentObject.transform;
            mParent = parentObject as Loft;
        }
        public void SetPosition(Vector3 pos)
        {
            // Moving the point makes the parent recompute its path and anchor directions.
            transform.position = pos;
            mParent.RefreshPoints();
        }
        public Vector3 GetPosition()
        {
            return transform.position;
        }   
		/// <summary>
		/// Destroys the anchor object first and then unregisters this point from ObjectManager.
		/// </summary>
		public void SeleDestroy()
		{
			GameObject.Destroy(mAnchor);
			ObjectManager.Instance.DestroyObject(ID);
		}
        public override void Show(bool bShow)
		{
			base.Show(bShow);
		}
        public void SetColor(Color col)
        {
            renders[0].materials[1].color = col;
            mColor = col;
        }
        public override void OnSelect()
        {
            base.OnSelect();

        }
        public override void OnDeselect()
        {
            base.OnDeselect();
        }
		/// <summary>
		/// Only the first call creates the anchor. Renderers, including inactive ones, are gathered
		/// after the anchor has been parented here, so its renderers are included in the cache.
		/// BuildAfterCallback runs on every call.
		/// </summary>
		public override void Build()
		{
			if (mAnchor == null)
            {
                mAnchor = GameObject.Instantiate(mAnchorPrefab);
                mAnchor.AddComponent<MeshCollider>();
                mAnchor.transform.position = this.transform.position;
                mAnchor.tag = TagString;
                mAnchor.gameObject.transform.parent = this.gameObject.transform;

                Renderer[] renderers = base.gameObject.GetComponentsInChildren<Renderer>(true);
                this.cachedRenderers = new RendererWrapper[renderers.Length];
                for (int i = 0; i < this.cachedRenderers.Length; i++)
                {
                    this.cachedRenderers[i] = new RendererWrapper();
                    this.cachedRenderers[i].Init(renderers[i]);
                }
                renders = renderers;
            }
			BuildAfterCallback();
		}
        public override IMemento CreateMemento()
        {
            LoftPointMemento mom = new LoftPointMemento(this);
            return mom;
        }
        public override void RestoreMemento(IMemento mem)
        {
            LoftPointMemento mom = mem as LoftPointMemento;
            mom.Restore(this);
        }
        public class LoftPointMemento : IMemento
        {
            private Vector3 mPos;
            private string mID;
            private string mParentID;
            public LoftPointMemento()
            {
            }
            public LoftPointMemento(LoftPoint m)
            {
                this.mID = m.ID;
                // Requires the point to have a parent object.
                this.mParentID = m.ParentObject.ID;
                this.mPos = m.GetPosition();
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
                return "LoftPoint";
            }
            public void SerializeToJson(JsonWriter jsonWriter)
            {
                jsonWriter.WritePropertyName("pID");
                jsonWriter.Write(mParentID);
                jsonWriter.WritePropertyName("id");
                jsonWriter.Write(mID);
                jsonWriter.WritePropertyName("pos");
                jsonWriter.Write(StringConverter.ToString(mPos));
            }
            public void DeseriallizeFromJson(JsonData jsonData)
            {
                this.mID = jsonData["id"].ToString();
                this.mParentID = jsonData["pID"].ToString();
                this.mPos = StringConverter.ParseVector3(jsonData["pos"].ToString());
            }
            /// <summary>
            /// The parent is set before SetPosition because SetPosition calls RefreshPoints on that
            /// parent.
            /// </summary>
            public void Restore(LoftPoint m)
            {
                BaseObject parent = ObjectManager.Instance.FindObject<BaseObject>(mParentID);
                m.ParentObject = parent;
                m.SetPosition(mPos);
            }
        }
    }
}
