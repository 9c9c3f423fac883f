using System.Collections;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// A heat map laid over a floor plan: a flat rectangle of Size metres, centred on its
    /// position. It belongs to the floor plan's heatmapObjList.
    /// </summary>
    public class HeatmapObj : FloorPlanMember
    {
        private Vector2 size = new Vector2(10f, 10f);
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

        protected override IList ListIn(FloorPlan fp)
        {
            return fp.heatmapObjList;
        }

        protected override Transform RootIn(FloorPlan fp)
        {
            return fp.heatmapObjRoot;
        }

        /// <summary>
        /// Makes the rectangle: four corners on the local x/z plane, facing up.
        /// </summary>
        public override void Build()
        {
            // size.y is the extent along z. Size (10,10) puts the corners at ±5 on both axes.
            float hx = size.x / 2f;
            float hz = size.y / 2f;
            Mesh mesh = new Mesh();
            mesh.name = "heatmap";
            // Corners go clockwise seen from above, the front side in Unity, so the rectangle is
            // visible from above.
            mesh.vertices = new Vector3[]
            {
                new Vector3(-hx, 0f, -hz), new Vector3(-hx, 0f, hz), new Vector3(hx, 0f, hz), new Vector3(hx, 0f, -hz)
            };
            // The whole texture is stretched once over the rectangle, whatever its size.
            mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            // Normals are given directly, so only the bounds need recalculating.
            mesh.normals = new Vector3[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
            mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
            mesh.RecalculateBounds();
            meshRenderer = ShowMesh(mesh, meshRenderer);
            BuildAfterCallback();
        }

        public override BaseObject Clone(string cloneId, BaseObject parentObj)
        {
            HeatmapObj clone = ObjectManager.Instance.CreateObject<HeatmapObj>(cloneId, parentObj);
            clone.name = name;
            // Local pose, so the clone keeps the same offset and turn relative to parentObj.
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localRotation = transform.localRotation;
            clone.size = size;
            return clone;
        }

        public override IMemento CreateMemento()
        {
            return new HeatmapObjMemento(this);
        }

        /// <summary>
        /// Local position ("pos"), local rotation ("rot") and size ("size").
        /// </summary>
        public class HeatmapObjMemento : MemberMemento
        {
            private Vector3 mPos;
            private Quaternion mRot;
            private Vector2 mSize;

            public HeatmapObjMemento(HeatmapObj h) : base(h)
            {
                // Held in local space, so a restore is relative to the current parent.
                mPos = h.transform.localPosition;
                mRot = h.transform.localRotation;
                mSize = h.size;
            }

            public override void WriteFields(JsonWriter jsonWriter)
            {
                jsonWriter.WritePropertyName("pos");
                jsonWriter.Write(StringConverter.ToString(mPos));
                jsonWriter.WritePropertyName("rot");
                jsonWriter.Write(StringConverter.ToString(mRot));
                jsonWriter.WritePropertyName("size");
                jsonWriter.Write(StringConverter.ToString(mSize));
            }

            public override void ReadFields(JsonData jsonData)
            {
                // Missing keys keep the values the memento already holds.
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

            public override void SetFields(FloorPlanMember o)
            {
                HeatmapObj h = (HeatmapObj)o;
                h.transform.localPosition = mPos;
                h.transform.localRotation = mRot;
                // The rectangle's mesh takes the new size only on the next Build.
                h.size = mSize;
            }
        }
    }
}
