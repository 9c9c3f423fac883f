/*
 * Collects the points of a new measurement and draws them live. OnEnable reads the line type from
 * the state parameter, turns off the Selector and builds a preview line with a text child.
 * OnDisable destroys them, hides the pen cursor and restores the Selector. Update turns clicks
 * into points and keys into ending the state. Finish hands the points to MeasureTool, and Leave
 * picks the next state, which MeasureModifyState also uses.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Measuring: each left click adds the point under the mouse (PickManager.PickedPos) to a
    /// polyline, whose length, or the area of the polygon it closes (LineDrawParam), shows while
    /// drawing. A double click, a right click or Enter keeps the measurement in MeasureTool;
    /// Escape drops it. Either way the state before comes back.
    /// </summary>
    public class MeasureState : MonoBehaviour
    {
        private const float DoubleClickTime = 0.3f;

        private RuleLineType lineType = RuleLineType.Distance;
        private List<Vector3> points = new List<Vector3>();
        private LineRenderer previewLine;
        private TextMesh previewText;
        private float lastClickTime = -1f;
        private bool selectorWasEnabled;

        void OnEnable()
        {
            LineDrawParam param = StateManager.Instance.Param as LineDrawParam;
            // Without a LineDrawParam the measurement is a length.
            lineType = param != null ? param.LineType : RuleLineType.Distance;
            points.Clear();
            lastClickTime = -1f;

            selectorWasEnabled = Selector.Instance.enabled;
            Selector.Instance.enabled = false;

            GameObject lineObj = new GameObject("MeasurePreview");
            lineObj.transform.parent = transform;
            previewLine = lineObj.AddComponent<LineRenderer>();
            previewLine.useWorldSpace = true;
            previewLine.startWidth = 0.04f;
            previewLine.endWidth = 0.04f;
            // Zero positions until the first click, so nothing is drawn before it.
            previewLine.positionCount = 0;

            GameObject textObj = new GameObject("MeasurePreviewText");
            // Parented under the line object, so destroying that object in OnDisable removes the
            // text as well.
            textObj.transform.parent = lineObj.transform;
            previewText = textObj.AddComponent<TextMesh>();
            previewText.anchor = TextAnchor.MiddleCenter;
            previewText.characterSize = 0.1f;
            previewText.text = string.Empty;
        }

        void OnDisable()
        {
            if (previewLine != null)
            {
                Destroy(previewLine.gameObject);
            }
            previewLine = null;
            previewText = null;
            PuttingCursor.Instance.Show(false);
            if (Selector.Instance != null)
            {
                Selector.Instance.enabled = selectorWasEnabled;
            }
        }

        void Update()
        {
            // Escape is tested before the finishing keys, so on a frame where both fire the points
            // are dropped rather than kept.
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                Leave();
                return;
            }
            if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter) || StateUtil.ShouldCancel())
            {
                Finish();
                return;
            }

            Vector3 pos = PickManager.Instance != null ? PickManager.Instance.PickedPos : Vector3.zero;
            bool overUI = GUIManager.Instance.IsMouseOverAny();
            if (overUI)
            {
                PuttingCursor.Instance.Show(false);
            }
            else
            {
                PuttingCursor.Instance.Show(true, CursorType.PEN, pos);
            }

            // A release that ends an orbit drag of the camera adds no point.
            if (!overUI && Input.GetMouseButtonUp(0) && !OrbitCamera.Instance.isControlling)
            {
                // Clicks at 1.0 s and 1.2 s are 0.2 s apart, within 0.3 s, so the second one
                // finishes instead of adding a point; the first click's point stays.
                bool isDouble = lastClickTime >= 0f && Time.time - lastClickTime <= DoubleClickTime;
                lastClickTime = Time.time;
                if (isDouble)
                {
                    Finish();
                    return;
                }
                points.Add(pos);
            }

            UpdatePreview(pos);
        }

        private void UpdatePreview(Vector3 cursor)
        {
            // The cursor is added as a trailing point once one point exists, so the last segment
            // follows the mouse.
            List<Vector3> shown = new List<Vector3>(points);
            if (points.Count > 0)
            {
                shown.Add(cursor);
            }
            // An area closes with an extra position back to the first point: two placed points
            // plus the cursor give three shown points and four positions.
            bool closed = lineType == RuleLineType.Area && shown.Count > 2;
            previewLine.positionCount = shown.Count + (closed ? 1 : 0);
            for (int i = 0; i < shown.Count; i++)
            {
                previewLine.SetPosition(i, shown[i]);
            }
            if (closed)
            {
                previewLine.SetPosition(shown.Count, shown[0]);
            }

            // Below two shown points there is no length or area to show, and the label is not
            // moved.
            if (shown.Count < 2)
            {
                previewText.text = string.Empty;
                return;
            }
            previewText.text = lineType == RuleLineType.Area
                ? MeasureTool.Area(shown).ToString("F2") + "m²"
                : MeasureTool.Length(shown, false).ToString("F2") + "m";
            previewText.transform.position = cursor + Vector3.up * 0.2f;
        }

        private void Finish()
        {
            if (MeasureTool.Instance != null)
            {
                // Add keeps nothing with fewer than two points, or three for an area, so finishing
                // early ends the state without a measurement.
                MeasureTool.Instance.Add(lineType, points);
            }
            Leave();
        }

        /// <summary>
        /// Back to the state before, or to the idle state of the app when there was none.
        /// </summary>
        internal static void Leave()
        {
            StateManager sm = StateManager.Instance;
            string prev = sm.LastStateName;
            // Returning to either measure state would start measuring again, so those names fall
            // through to the idle state.
            if (!string.IsNullOrEmpty(prev) && prev != "MeasureState" && prev != "MeasureModifyState" && sm.GetState(prev) != null)
            {
                sm.ChangePrevState();
            }
            else
            {
                // SelectState is used when it is registered; otherwise the state named
                // PreviewState.
                sm.ChangeState(sm.GetState(typeof(SelectState).Name) != null ? typeof(SelectState).Name : "PreviewState");
            }
        }
    }
}
