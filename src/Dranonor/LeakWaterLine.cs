using System.Collections.Generic;
using System.Globalization;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// A leak-sensing cable laid along the floor: a flat strip loft whose segments each carry an
    /// alarm length, the length of cable the sensor counts for that segment (by default the
    /// segment's own length). The segment the user last picked is SegmentSelectedIndex.
    /// </summary>
    public class LeakWaterLine : Loft
    {
        /// <summary>
        /// Alarm length of each segment, keyed by the point that ends it (every point but the
        /// first).
        /// </summary>
        public Dictionary<LoftPoint, float> AlarmLengthMap = new Dictionary<LoftPoint, float>();

        private int mSegmentSelectedIndex = -1;
        private List<float> mLoadedAlarmLengths;

        public static LeakWaterLine Create(string id, BaseObject parent)
        {
            LeakWaterLine obj = ObjectManager.Instance.CreateObject<LeakWaterLine>(id, parent);
            obj.tag = "Loft";
            obj.name = "LeakWaterLine";
            return obj;
        }

        /// <summary>
        /// A flat strip 0.2 wide along path (world positions) in the given colour; without a
        /// texture the default leak line texture is used.
        /// </summary>
        public static LeakWaterLine Create(string id, List<Vector3> path, Color color, Texture2D tex, BaseObject parent)
        {
            LeakWaterLine obj = Create(id, parent);
            obj.SetPipePoints(path);
            obj.SectionType = LoftSection.SectionType.PlatPlane;
            obj.SetColor(color);
            obj.SetTexture(tex);
            obj.SetBodyMatScale(new Vector2(0.5f, 0.5f));
            obj.SectionRadius = 0.1f;
            return obj;
        }

        public override string Cls
        {
            get { return "LeakWaterLine"; }
        }

        public override int ClsID
        {
            get { return (int)BaseTypeID.CLASS_LEAKWATERLINE; }
        }

        public override string TagString
        {
            get { return "Loft"; }
        }

        /// <summary>
        /// Index of the picked segment (segment i runs from point i to point i + 1), or -1.
        /// </summary>
        public int SegmentSelectedIndex
        {
            get { return mSegmentSelectedIndex; }
            set { mSegmentSelectedIndex = value; }
        }

        private void Awake()
        {
            mBodyMatScale = new Vector2(0.5f, 0.5f);
            mSectionType = LoftSection.SectionType.PlatPlane;
            mSectionRadius = 0.1f;
        }

        /// <summary>
        /// The alarm length of segment index; a segment without one counts its own length, and an
        /// index outside the line gives 0.
        /// </summary>
        public float GetAlarmLengthBySegIndex(int index)
        {
            if (index < 0 || index + 1 >= PipePoints.Count)
            {
                return 0f;
            }
            LoftPoint end = PipePoints[index + 1];
            float len;
            if (AlarmLengthMap.TryGetValue(end, out len))
            {
                return len;
            }
            return SegmentLength(index);
        }

        public void SetAlarmLengthBySegIndex(int index, float length)
        {
            if (index < 0 || index + 1 >= PipePoints.Count)
            {
                return;
            }
            AlarmLengthMap[PipePoints[index + 1]] = length;
        }

        /// <summary>
        /// World position of the middle of segment index; this object's position for an index
        /// outside the line.
        /// </summary>
        public Vector3 GetSegCenter(int index)
        {
            if (index < 0 || index + 1 >= PipePoints.Count)
            {
                return transform.position;
            }
            return (PipePoints[index].GetPosition() + PipePoints[index + 1].GetPosition()) * 0.5f;
        }

        private float SegmentLength(int index)
        {
            return (PipePoints[index + 1].GetPosition() - PipePoints[index].GetPosition()).magnitude;
        }

        /// <summary>
        /// Gives every segment without an alarm length its own length, and drops the lengths of
        /// points no longer on the line.
        /// </summary>
        private void RefreshAlarmLengths()
        {
            Dictionary<LoftPoint, float> map = new Dictionary<LoftPoint, float>();
            for (int i = 1; i < PipePoints.Count; i++)
            {
                LoftPoint p = PipePoints[i];
                float len;
                if (!AlarmLengthMap.TryGetValue(p, out len))
                {
                    len = SegmentLength(i - 1);
                }
                map[p] = len;
            }
            AlarmLengthMap = map;
        }

        /// <summary>
        /// The picked segment is the one under the mouse, or the first when none is.
        /// </summary>
        public override void OnSelect()
        {
            base.OnSelect();
            mSegmentSelectedIndex = PipePoints.Count > 1 ? 0 : -1;
            Camera cam = Camera.main;
            if (cam == null)
            {
                return;
            }
            Ray ray = cam.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit) && hit.transform != null && hit.transform.IsChildOf(transform))
            {
                int seg = GetPosOnWhichSegment(hit.point);
                if (seg >= 0)
                {
                    mSegmentSelectedIndex = seg;
                }
            }
        }

        public override void Build()
        {
            if (mTex == null)
            {
                SetTexture(DefaultResources.LeakWaterLineTex);
            }
            base.Build();
            if (mLoadedAlarmLengths != null)
            {
                for (int i = 0; i < mLoadedAlarmLengths.Count && i + 1 < PipePoints.Count; i++)
                {
                    AlarmLengthMap[PipePoints[i + 1]] = mLoadedAlarmLengths[i];
                }
                mLoadedAlarmLengths = null;
            }
            RefreshAlarmLengths();
        }

        protected override void NotifyParentChanged()
        {
            FloorPlan floorPlan = ParentObject as FloorPlan;
            if (floorPlan != null)
            {
                floorPlan.leakWaterLineList.Add(this);
                transform.parent = floorPlan.leakWaterLineRoot;
            }
            else if (ParentObject != null)
            {
                transform.parent = ParentObject.transform;
            }
        }

        public override void Clear()
        {
            base.Clear();
            FloorPlan floorPlan = ParentObject as FloorPlan;
            if (floorPlan != null)
            {
                floorPlan.leakWaterLineList.Remove(this);
            }
            AlarmLengthMap.Clear();
        }

        /// <summary>
        /// A loft record plus "col" (r g b a) and "alarm", the alarm length of each segment in
        /// order.
        /// </summary>
        public override void SaveJson(JsonWriter jsonWriter)
        {
            SaveJson(jsonWriter, false);

            Color col = GetColor();
            jsonWriter.WritePropertyName("col");
            jsonWriter.Write(col.r.ToString(CultureInfo.InvariantCulture) + " " + col.g.ToString(CultureInfo.InvariantCulture) + " "
                + col.b.ToString(CultureInfo.InvariantCulture) + " " + col.a.ToString(CultureInfo.InvariantCulture));

            WriteAlarmLengths(jsonWriter, GetAlarmLengths());
        }

        /// <summary>
        /// The points are made on the next Build, so the alarm lengths are kept until then.
        /// </summary>
        public override void LoadJson(JsonData jsonData)
        {
            LoadJson(jsonData, false);
            AlarmLengthMap.Clear();
            mLoadedAlarmLengths = ParseAlarmLengths(jsonData);
        }

        /// <summary>
        /// The alarm length of each segment in order.
        /// </summary>
        private List<float> GetAlarmLengths()
        {
            List<float> lengths = new List<float>();
            for (int i = 0; i + 1 < PipePoints.Count; i++)
            {
                lengths.Add(GetAlarmLengthBySegIndex(i));
            }
            return lengths;
        }

        private static void WriteAlarmLengths(JsonWriter jsonWriter, List<float> lengths)
        {
            jsonWriter.WritePropertyName("alarm");
            jsonWriter.WriteArrayStart();
            for (int i = 0; i < lengths.Count; i++)
            {
                jsonWriter.Write(lengths[i].ToString(CultureInfo.InvariantCulture));
            }
            jsonWriter.WriteArrayEnd();
        }

        /// <summary>
        /// The "alarm" lengths, or null when jsonData has none.
        /// </summary>
        private static List<float> ParseAlarmLengths(JsonData jsonData)
        {
            if (!jsonData.ContainsKey("alarm") || !jsonData["alarm"].IsArray)
            {
                return null;
            }
            JsonData alarm = jsonData["alarm"];
            List<float> lengths = new List<float>();
            for (int i = 0; i < alarm.Count; i++)
            {
                lengths.Add(float.Parse(alarm[i].ToString(), CultureInfo.InvariantCulture));
            }
            return lengths;
        }

        public override BaseObject Clone(string cloneId, BaseObject parentObj)
        {
            LeakWaterLine clone = Create(cloneId, parentObj);
            clone.name = "(clone)" + name;
            clone.transform.localPosition = transform.localPosition;
            clone.mColor = mColor;
            for (int i = 0; i < PathPoints.Count; i++)
            {
                clone.AddPoint(PathPoints[i] + clone.transform.position);
            }
            clone.SectionType = SectionType;
            clone.mBodyMatScale = mBodyMatScale;
            clone.SectionRadius = SectionRadius;
            clone.mLoadedAlarmLengths = GetAlarmLengths();
            return clone;
        }

        public override IMemento CreateMemento()
        {
            return new LeakWaterLineMemento(this);
        }

        public override void RestoreMemento(IMemento mem)
        {
            LeakWaterLineMemento m = mem as LeakWaterLineMemento;
            if (m != null)
            {
                m.Restore(this);
                return;
            }
            base.RestoreMemento(mem);
        }

        /// <summary>
        /// The loft's undo record plus the alarm lengths.
        /// </summary>
        public class LeakWaterLineMemento : IMemento
        {
            private Loft.LoftMemento loftMem;
            private List<float> alarmLengths = new List<float>();

            public LeakWaterLineMemento()
            {
                loftMem = new Loft.LoftMemento();
            }

            public LeakWaterLineMemento(LeakWaterLine m)
            {
                loftMem = new Loft.LoftMemento(m);
                alarmLengths = m.GetAlarmLengths();
            }

            public string GetID()
            {
                return loftMem.GetID();
            }

            public string GetParentID()
            {
                return loftMem.GetParentID();
            }

            public string MementoType()
            {
                return "LeakWaterLine";
            }

            public void SerializeToJson(JsonWriter jsonWriter)
            {
                loftMem.SerializeToJson(jsonWriter);
                WriteAlarmLengths(jsonWriter, alarmLengths);
            }

            public void DeseriallizeFromJson(JsonData jsonData)
            {
                loftMem.DeseriallizeFromJson(jsonData);
                alarmLengths = ParseAlarmLengths(jsonData) ?? new List<float>();
            }

            public void Restore(LeakWaterLine m)
            {
                loftMem.Restore(m);
                m.AlarmLengthMap.Clear();
                m.mLoadedAlarmLengths = new List<float>(alarmLengths);
            }
        }
    }
}
