/*
 * Represents one named point on a floor plan as a BaseObject whose visuals come from a prefab
 * instantiated in Build. BuildByParam, LoadJson, Clone and a memento restore keep position and
 * scale in the pos and scl fields first. The fields reach the transform only when Build runs, so
 * each of those paths must be followed by Build. The memento captures the point for undo, the JSON
 * methods persist it, and updateFunc with index lets the commands report changes to whoever owns
 * the point.
 */
using System;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    public class PosPoint : BaseObject
    {
        public override string Cls { get { return "PosPoint"; } }
        public override int ClsID { get { return ObjectFactory.CLSID_POSPOINT; } }
        public override string TagString { get { return "PosPoint"; } }
        protected Vector3 pos = Vector3.zero;
        protected Vector3 scl = Vector3.one;

        private GameObject body;
        private TextMesh textMesh;
        /// <summary>
        /// Assigned in Build from the prefab's "Line" child, so SetLinkLinePosition needs Build to
        /// have run first.
        /// </summary>
        private Transform linkLine;

        /// <summary>
        /// The commands in PosPointCommand.cs pass a change code first: 0 after a create or an
        /// undone delete, 1 before removal, 2 after a move, 3 after a rename.
        /// </summary>
        public Action<int, int, PosPoint> updateFunc;
        public int index = 0;

        public void SetName(string name)
        {
            this.name = name;
            if (textMesh != null)
                textMesh.text = name;
        }

        /// <summary>
        /// Stretches the link line from this point to tailPos: z scale is half the distance, the
        /// line sits at the midpoint and faces tailPos. For a tail 4 units away, localScale.z
        /// becomes 2 and the line centre lies 2 units along.
        /// </summary>
        public void SetLinkLinePosition(Vector3 tailPos, bool show)
        {
            if (show) {
                linkLine.gameObject.SetActive(true);
                Vector3 vec = tailPos - transform.position;
                Vector3 linkScale = linkLine.localScale;
                linkScale.z = vec.magnitude / 2;
                linkLine.localScale = linkScale;
                linkLine.position = transform.position + vec / 2;
                linkLine.LookAt(tailPos);
            }
            else {
                linkLine.gameObject.SetActive(false);
            }
        }

        #region Memento
        public class PosPointMemento : IMemento
        {
            private string _id;
            private string _parentId;
            private string _userID;
            private string _name;
            private Vector3 _pos;
            private Vector3 _scl;
            private Action<int, int, PosPoint> _updateFunc;
            private int _index;

            public PosPointMemento() {}

            /// <summary>
            /// Reads the live local transform rather than the pos and scl fields, so any move made
            /// after Build is captured.
            /// </summary>
            public PosPointMemento(PosPoint m)
            {
                _id = m.ID;
                _parentId = m.ParentObject.ID;
                _userID = m.userID;
                _name = m.name;
                _pos = m.transform.localPosition;
                _scl = m.transform.localScale;
                _updateFunc = m.updateFunc;
                _index = m.index;
            }

            public string GetID()
            {
                return _id;
            }

            public string GetParentID()
            {
                return _parentId;
            }

            public string MementoType()
            {
                return typeof(PosPoint).Name;
            }

            /// <summary>
            /// Only type, id, pID, uID, pos and scl reach JSON; name, updateFunc and index live
            /// only in the in-memory memento.
            /// </summary>
            public void SerializeToJson(JsonWriter jsonWriter)
            {
                jsonWriter.WritePropertyName("type");
                jsonWriter.Write(ObjectFactory.CLSID_POSPOINT);
                jsonWriter.WritePropertyName("id");
                jsonWriter.Write(_id);
                jsonWriter.WritePropertyName("pID");
                jsonWriter.Write(_parentId);
                jsonWriter.WritePropertyName("uID");
                jsonWriter.Write(_userID);
                jsonWriter.WritePropertyName("pos");
                jsonWriter.Write(StringConverter.ToString(_pos));
                jsonWriter.WritePropertyName("scl");
                jsonWriter.Write(StringConverter.ToString(_scl));
            }

            public void DeseriallizeFromJson(JsonData jsonData)
            {
                _id = jsonData["id"].ToString();
                _parentId = jsonData["pID"].ToString();
                _userID = jsonData["uID"].ToString();
                _pos = StringConverter.ParseVector3(jsonData["pos"].ToString());
                _scl = StringConverter.ParseVector3(jsonData["scl"].ToString());
            }

            /// <summary>
            /// Sets fields only; the transform keeps its old values until Build applies pos and
            /// scl, as CmdDeletePosPoint.UnExecute does right after restoring.
            /// </summary>
            public void Restore(PosPoint pm)
            {
                pm.userID = _userID;
                // An existing parent is kept; only a point without one is reattached by looking up
                // the stored parent ID.
                if (pm.ParentObject == null) { pm.ParentObject = ObjectManager.Instance.FindObject<BaseObject>(_parentId); }
                pm.name = _name;
                pm.pos = _pos;
                pm.scl = _scl;
                pm.updateFunc = _updateFunc;
                pm.index = _index;
            }
        }

        public override IMemento CreateMemento()
        {
            PosPointMemento mem = new PosPointMemento(this);
            return mem;
        }

        public override void RestoreMemento(IMemento mem)
        {
            PosPointMemento m = mem as PosPointMemento;
            m.Restore(this);
        }
        #endregion

        /// <summary>
        /// Reparents the transform under posPointRoot of the parent, which is cast to FloorPlan.
        /// </summary>
        protected override void NotifyParentChanged()
        {
            FloorPlan plan = parentObject as FloorPlan;
            transform.parent = plan.posPointRoot;
        }

        public override void SetPickEnabled(bool bEnable)
        {
            // An unchanged value returns early; otherwise the flag is stored even when no body
            // exists yet to switch layers.
            if (isPickEnabled == bEnable)
                return; // nothing to do

            if (body) {
                body.layer = bEnable ? Global.LayerMaskDefault : Global.LayerMaskIgnoreRaycast;
            }

            isPickEnabled = bEnable;
        }

        public void SetScale(Vector3 s)
        {
            transform.localScale = s;
        }

        public override void OnSelect() 
        {
            if (body) {
                DefaultModifier.SelectModifier.AddObject(this);
            }
            selected = true;
        }

        public override void OnDeselect()
        {
            if (body) {
                DefaultModifier.SelectModifier.RemoveObject(this);
            }
            selected = false;
        }

        public override void Show(bool bShow)
        {
            if (body) {
                body.SetActive(bShow);
            }
        }

        public void BuildByParam(string title, Vector3 p)
        {
            BuildByParam(title, p, Vector3.one);
        }

        public void BuildByParam(string title, Vector3 p, Vector3 s)
        {
            name = title;
            pos = p;
            scl = s;
            Build();
        }

        public override void Build()
        {
            // Each Build instantiates a fresh prefab copy as a child at the point's origin, and
            // finds the Text and Line children by name.
            GameObject obj = Resources.Load<GameObject>("Prefabs/PosPointPrefab");
            body = GameObject.Instantiate(obj) as GameObject;
            body.transform.parent = transform;
            body.transform.localPosition = Vector3.zero;
            body.transform.localScale = Vector3.one;
            textMesh = body.transform.FindChild("Text").GetComponent<TextMesh>();
            linkLine = body.transform.FindChild("Line");

            // Pending pos and scl land on the transform here, then SetName pushes the name into
            // the label.
            transform.localPosition = pos;
            transform.localScale = scl;
            SetName(name);

            BuildAfterCallback();
        }

        public override void Clear()
        {
            // detach parentObj
            base.Clear();
            BeforeParentChanged();
            transform.parent = null;

            if (body) {
                Destroy(body);
                body = null;
            }

            FloorPlan plan = parentObject as FloorPlan;
        }

        public override BaseObject Clone(string cloneId, BaseObject cloneParent)
        {
            // Copies only local position and scale into the clone's fields; this method copies
            // neither name nor userID, and the clone stays unbuilt until its caller runs Build.
            PosPoint clone = manager.CreateObject<PosPoint>(cloneId, cloneParent);
            clone.pos = transform.localPosition;
            clone.scl = transform.localScale;
            return clone;
        }

        public override void SaveJson(JsonWriter jsonWriter)
        {
            base.SaveJson(jsonWriter);
            jsonWriter.WritePropertyName("pos");
            jsonWriter.Write(StringConverter.ToString(transform.localPosition));
            // Scale is written only when it differs from one, and LoadJson leaves scl at its
            // Vector3.one default when the key is absent.
            if (transform.localScale != Vector3.one) {
                jsonWriter.WritePropertyName("scl");
                jsonWriter.Write(StringConverter.ToString(transform.localScale));
            }
            if (!String.IsNullOrEmpty(userID))
            {
                jsonWriter.WritePropertyName("userId");
                jsonWriter.Write(UserID);
            }
        }

        public override void LoadJson(JsonData jsonData)
        {
            base.LoadJson(jsonData);
            pos = StringConverter.ParseVector3(jsonData["pos"].ToString());
            if (jsonData.Inst_Object.ContainsKey("scl")) {
                scl = StringConverter.ParseVector3(jsonData["scl"].ToString());
            }
            // userId is optional, matching SaveJson, which writes it only for a non-empty userID.
            if (jsonData.Inst_Object.ContainsKey("userId"))
            {
                userID = jsonData["userId"].ToString();
            }
        }
    }

}
