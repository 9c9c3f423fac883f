/*
 * Edits a measurement that MeasureTool already keeps, which arrives as the state parameter.
 * OnEnable turns off the Selector and saves the camera's left-button setting, and OnDisable puts
 * both back. Every exit from Update goes through MeasureState.Leave.
 */
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Editing one measurement of MeasureTool (the state parameter): a point pressed with the left
    /// button follows the mouse until release, Delete removes the measurement, and Escape, a right
    /// click or a click away from its points ends the editing.
    /// </summary>
    public class MeasureModifyState : MonoBehaviour
    {
        /// <summary>
        /// A press within this many pixels of a point grabs it.
        /// </summary>
        private const float GrabPixels = 12f;

        private MeasureTool.Measurement measurement;
        private int dragIndex = -1;
        private bool selectorWasEnabled;
        private bool lbInputWasEnabled;

        void OnEnable()
        {
            // A parameter that is not a Measurement leaves this null, and the first Update then
            // leaves the state.
            measurement = StateManager.Instance.Param as MeasureTool.Measurement;
            dragIndex = -1;
            selectorWasEnabled = Selector.Instance.enabled;
            Selector.Instance.enabled = false;
            // Only saved here; the camera's left-button input is switched off just while a point
            // is dragged, then restored from this value.
            lbInputWasEnabled = OrbitCamera.Instance.enableLBInput;
        }

        void OnDisable()
        {
            if (Selector.Instance != null)
            {
                Selector.Instance.enabled = selectorWasEnabled;
            }
            if (OrbitCamera.Instance != null)
            {
                OrbitCamera.Instance.enableLBInput = lbInputWasEnabled;
            }
            measurement = null;
        }

        void Update()
        {
            if (measurement == null || MeasureTool.Instance == null)
            {
                MeasureState.Leave();
                return;
            }
            if (Input.GetKeyUp(KeyCode.Delete) && !GUIManager.Instance.IsInputingText())
            {
                MeasureTool.Instance.Remove(measurement);
                MeasureState.Leave();
                return;
            }
            if (StateUtil.ShouldCancel())
            {
                MeasureState.Leave();
                return;
            }

            bool overUI = GUIManager.Instance.IsMouseOverAny();
            if (Input.GetMouseButtonDown(0) && !overUI)
            {
                // The index of the grabbed point, or -1 when no visible point is within GrabPixels
                // of the mouse.
                dragIndex = NearestPoint();
                if (dragIndex < 0)
                {
                    // A press on this measurement's label keeps editing; anywhere else ends it.
                    if (MeasureTool.Instance.PickLabel() != measurement)
                    {
                        MeasureState.Leave();
                    }
                    return;
                }
                // Keeps the orbit camera from turning on the same left-button drag that moves the
                // point.
                OrbitCamera.Instance.enableLBInput = false;
            }

            if (dragIndex >= 0 && PickManager.Instance != null)
            {
                // This also runs on the press frame, so the point jumps to the picked position at
                // once and MeasureTool redraws its line and label.
                measurement.points[dragIndex] = PickManager.Instance.PickedPos;
                MeasureTool.Instance.Refresh(measurement);
                // Either a release this frame or a button no longer held ends the drag, so a
                // missed release event cannot leave the point stuck to the mouse.
                if (Input.GetMouseButtonUp(0) || !Input.GetMouseButton(0))
                {
                    dragIndex = -1;
                    OrbitCamera.Instance.enableLBInput = lbInputWasEnabled;
                }
            }
        }

        private int NearestPoint()
        {
            Camera cam = Camera.main;
            if (cam == null)
            {
                return -1;
            }
            Vector3 mouse = Input.mousePosition;
            int best = -1;
            // Starting at GrabPixels admits only points within 12 pixels. With points 5 and 9
            // pixels away the 5-pixel one wins, and ties go to the later point.
            float bestDistance = GrabPixels;
            for (int i = 0; i < measurement.points.Count; i++)
            {
                Vector3 screen = cam.WorldToScreenPoint(measurement.points[i]);
                if (screen.z <= 0f)
                {
                    continue;
                }
                float d = Vector2.Distance(new Vector2(screen.x, screen.y), new Vector2(mouse.x, mouse.y));
                if (d <= bestDistance)
                {
                    best = i;
                    bestDistance = d;
                }
            }
            return best;
        }
    }
}
