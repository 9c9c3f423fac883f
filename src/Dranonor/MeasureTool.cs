using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Keeps the measurements taken with MeasureState: a polyline whose length, or a polygon whose
    /// area, is shown in a label. Each is drawn with a line renderer and a text label in the scene.
    /// The labels are the tool's on-screen UI: OnUI tells whether the mouse is over one, and a
    /// click on one opens that measurement in MeasureModifyState.
    /// </summary>
    public class MeasureTool : MonoBehaviour
    {
        public static MeasureTool Instance { get; private set; }

        public class Measurement
        {
            public RuleLineType type;
            public List<Vector3> points = new List<Vector3>();
            public LineRenderer line;
            public TextMesh label;

            /// <summary>
            /// Length of the polyline, or area of the polygon on the x/z plane.
            /// </summary>
            public float Value
            {
                get
                {
                    if (type == RuleLineType.Area)
                    {
                        return MeasureTool.Area(points);
                    }
                    return MeasureTool.Length(points, false);
                }
            }

            public string Text
            {
                get
                {
                    if (type == RuleLineType.Area)
                    {
                        return Value.ToString("F2") + "m²";
                    }
                    return Value.ToString("F2") + "m";
                }
            }

            /// <summary>
            /// Where the label sits: the middle of the points.
            /// </summary>
            public Vector3 LabelPos
            {
                get
                {
                    if (points.Count == 0)
                    {
                        return Vector3.zero;
                    }
                    Vector3 sum = Vector3.zero;
                    for (int i = 0; i < points.Count; i++)
                    {
                        sum += points[i];
                    }
                    return sum / points.Count + Vector3.up * 0.1f;
                }
            }
        }

        /// <summary>
        /// Screen size of a label's clickable area, centred on the label.
        /// </summary>
        private static readonly Vector2 LabelSize = new Vector2(90f, 26f);
        private static readonly Color LineColor = new Color(1f, 0.5f, 0f, 1f);

        private List<Measurement> measurements = new List<Measurement>();

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            Clear();
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public static float Length(List<Vector3> points, bool closed)
        {
            float len = 0f;
            for (int i = 1; i < points.Count; i++)
            {
                len += Vector3.Distance(points[i - 1], points[i]);
            }
            if (closed && points.Count > 2)
            {
                len += Vector3.Distance(points[points.Count - 1], points[0]);
            }
            return len;
        }

        /// <summary>
        /// Shoelace area of the polygon's projection on the x/z plane.
        /// </summary>
        public static float Area(List<Vector3> points)
        {
            if (points.Count < 3)
            {
                return 0f;
            }
            float sum = 0f;
            for (int i = 0; i < points.Count; i++)
            {
                Vector3 a = points[i];
                Vector3 b = points[(i + 1) % points.Count];
                sum += a.x * b.z - b.x * a.z;
            }
            return Mathf.Abs(sum) * 0.5f;
        }

        /// <summary>
        /// Keeps a measurement and draws it. Measurements with too few points (two for a length,
        /// three for an area) are not kept.
        /// </summary>
        public Measurement Add(RuleLineType type, List<Vector3> points)
        {
            int min = type == RuleLineType.Area ? 3 : 2;
            if (points == null || points.Count < min)
            {
                return null;
            }
            Measurement m = new Measurement();
            m.type = type;
            m.points.AddRange(points);

            GameObject go = new GameObject("Measure" + measurements.Count);
            go.transform.parent = transform;
            m.line = go.AddComponent<LineRenderer>();
            m.line.useWorldSpace = true;
            m.line.startWidth = 0.04f;
            m.line.endWidth = 0.04f;
            m.line.startColor = LineColor;
            m.line.endColor = LineColor;

            GameObject textObj = new GameObject("Label");
            textObj.transform.parent = go.transform;
            m.label = textObj.AddComponent<TextMesh>();
            m.label.anchor = TextAnchor.MiddleCenter;
            m.label.characterSize = 0.1f;

            measurements.Add(m);
            Refresh(m);
            return m;
        }

        /// <summary>
        /// Redraws a measurement after its points changed.
        /// </summary>
        public void Refresh(Measurement m)
        {
            if (m == null || m.line == null)
            {
                return;
            }
            bool closed = m.type == RuleLineType.Area;
            int count = m.points.Count + (closed && m.points.Count > 2 ? 1 : 0);
            m.line.positionCount = count;
            for (int i = 0; i < m.points.Count; i++)
            {
                m.line.SetPosition(i, m.points[i]);
            }
            if (count > m.points.Count)
            {
                m.line.SetPosition(count - 1, m.points[0]);
            }
            m.label.text = m.Text;
            m.label.transform.position = m.LabelPos;
        }

        public void Remove(Measurement m)
        {
            if (m == null || !measurements.Remove(m))
            {
                return;
            }
            if (m.line != null)
            {
                Destroy(m.line.gameObject);
            }
        }

        public void Clear()
        {
            for (int i = 0; i < measurements.Count; i++)
            {
                if (measurements[i].line != null)
                {
                    Destroy(measurements[i].line.gameObject);
                }
            }
            measurements.Clear();
        }

        /// <summary>
        /// The measurement whose label is under the mouse, the last drawn first; null for none.
        /// </summary>
        public Measurement PickLabel()
        {
            Camera cam = Camera.main;
            if (cam == null)
            {
                return null;
            }
            Vector3 mouse = Input.mousePosition;
            for (int i = measurements.Count - 1; i >= 0; i--)
            {
                Vector3 screen = cam.WorldToScreenPoint(measurements[i].LabelPos);
                if (screen.z <= 0f)
                {
                    continue;
                }
                Rect rect = new Rect(screen.x - LabelSize.x * 0.5f, screen.y - LabelSize.y * 0.5f, LabelSize.x, LabelSize.y);
                if (rect.Contains(new Vector2(mouse.x, mouse.y)))
                {
                    return measurements[i];
                }
            }
            return null;
        }

        /// <summary>
        /// True while the mouse is over one of the measurement labels.
        /// </summary>
        public bool OnUI()
        {
            return PickLabel() != null;
        }

        /// <summary>
        /// A click on a label, in one of the selection states, opens its measurement for editing.
        /// </summary>
        void Update()
        {
            if (!Input.GetMouseButtonUp(0) || StateManager.Instance == null)
            {
                return;
            }
            // Only from the idle selection states; the tools keep their clicks.
            StateManager sm = StateManager.Instance;
            if (!sm.CompareCurState(typeof(SelectState).Name) && !sm.CompareCurState("PreviewState")
                && !sm.CompareCurState("DeploySelectState"))
            {
                return;
            }
            Measurement m = PickLabel();
            if (m != null && StateManager.Instance.GetState("MeasureModifyState") != null)
            {
                StateManager.Instance.ChangeState("MeasureModifyState", m);
            }
        }
    }
}
