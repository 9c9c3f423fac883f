/*
 * Keeps a measuring line and its length label over the floor's reference image while this
 * component is enabled. Enabling turns off selection and the camera's left-button input, lays the
 * line across the image's width, and creates or reshows the line and label; disabling hides them
 * and turns that input back on. The drag handlers map a screen point onto the horizontal plane
 * through the image's centre, then either move the image and line together or move one end, and
 * each change runs UpdateMeasure.
 */
using Dranonor;
using UnityEngine;

namespace GallaTo
{
    /// <summary>
    /// Placing the floor's reference image (BaseMapPanel). The handles of the map dialog are
    /// dragged on screen (DragImage): "pivot" moves the image so its centre follows the pointer on
    /// the floor, and "start" and "end" set the two ends of a measuring line drawn over the image
    /// with its length. Escape or a right click ends the state, back to SelectState with the map
    /// dialog open again.
    /// </summary>
    public class SetMapInfoState : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy only while it still points to this component, so a
        /// newer instance is not wiped.
        /// </summary>
        public static SetMapInfoState Instance { get; private set; }

        /// <summary>
        /// World-space ends of the measuring line: OnEnable resets them, the drags move them, and
        /// UpdateMeasure draws them.
        /// </summary>
        private Vector3 startPos;
        private Vector3 endPos;
        private LineRenderer measureLine;
        private TextMesh measureText;

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        void OnEnable()
        {
            Selector.Instance.enabled = false;
            OrbitCamera.Instance.enableLBInput = false;

            // Example: an image 10 wide centred at (0, 0.1, 0) starts the line at (-5, 0.1, 0) and
            // ends it at (5, 0.1, 0), labelled 10.00m. Without the panel, both ends sit on the
            // centre.
            Vector3 center = MapCenter();
            startPos = center;
            endPos = center;
            if (BaseMapPanel.Instance != null)
            {
                Vector2 size = BaseMapPanel.Instance.GetSize();
                startPos = center - new Vector3(size.x * 0.5f, 0f, 0f);
                endPos = center + new Vector3(size.x * 0.5f, 0f, 0f);
            }
            EnsureMeasureObjects();
            UpdateMeasure();
        }

        void OnDisable()
        {
            if (measureLine != null)
            {
                measureLine.gameObject.SetActive(false);
            }
            if (measureText != null)
            {
                measureText.gameObject.SetActive(false);
            }
            if (Selector.Instance != null)
            {
                Selector.Instance.enabled = true;
            }
            if (OrbitCamera.Instance != null)
            {
                OrbitCamera.Instance.enableLBInput = true;
            }
        }

        void Update()
        {
            if (StateUtil.ShouldCancel())
            {
                StateManager.Instance.ChangeState(typeof(SelectState).Name);
                if (BaseMapPanel.Instance != null)
                {
                    BaseMapPanel.Instance.gameObject.SetActive(true);
                }
            }
        }

        private Vector3 MapCenter()
        {
            if (BaseMapPanel.Instance != null && BaseMapPanel.Instance.BaseMapObject != null)
            {
                return BaseMapPanel.Instance.BaseMapObject.transform.position;
            }
            // Without an image, the centre falls back to the origin, 0.1 above the current floor,
            // or at height 0.1 when there is no floor.
            float y = FloorPlan.current != null ? FloorPlan.current.transform.position.y + 0.1f : 0.1f;
            return new Vector3(0f, y, 0f);
        }

        /// <summary>
        /// Where the screen point lies on the image's plane; false when the view ray misses it.
        /// </summary>
        private bool ScreenToMap(Vector2 screen, out Vector3 world)
        {
            world = Vector3.zero;
            Camera cam = Camera.main;
            if (cam == null)
            {
                return false;
            }
            Ray ray = cam.ScreenPointToRay(new Vector3(screen.x, screen.y, 0f));
            // The plane is horizontal through the image's centre, so the hit point has the
            // centre's height. Raycast is false when the ray runs parallel to the plane or points
            // away from it.
            Plane plane = new Plane(Vector3.up, MapCenter());
            float enter;
            if (!plane.Raycast(ray, out enter))
            {
                return false;
            }
            world = ray.GetPoint(enter);
            return true;
        }

        public void OnDragPivot(Vector2 screenPos)
        {
            Vector3 world;
            if (!ScreenToMap(screenPos, out world) || BaseMapPanel.Instance == null || FloorPlan.current == null)
            {
                return;
            }
            // Example: a centre of (2, 0.1, 3) and a pointer hit of (5, 0.1, 1) pass (-3, 0, 2) to
            // SetPos, moving the image by (3, 0, -2). Both line ends shift by the same amount, so
            // the measurement stays on the image.
            Vector3 old = MapCenter();
            // SetPos moves the image by minus its argument in x and z.
            BaseMapPanel.Instance.SetPos(old - world);
            Vector3 moved = new Vector3(world.x - old.x, 0f, world.z - old.z);
            startPos += moved;
            endPos += moved;
            UpdateMeasure();
        }

        public void OnDragStart(Vector2 screenPos)
        {
            Vector3 world;
            // When the ray misses, the end stays where it was.
            if (ScreenToMap(screenPos, out world))
            {
                startPos = world;
                UpdateMeasure();
            }
        }

        public void OnDragEnd(Vector2 screenPos)
        {
            Vector3 world;
            if (ScreenToMap(screenPos, out world))
            {
                endPos = world;
                UpdateMeasure();
            }
        }

        private void EnsureMeasureObjects()
        {
            // Created once as children of this object and kept; OnDisable only hides them, so
            // later enables reuse them.
            if (measureLine == null)
            {
                GameObject lineObj = new GameObject("MapMeasureLine");
                lineObj.transform.parent = transform;
                measureLine = lineObj.AddComponent<LineRenderer>();
                measureLine.useWorldSpace = true;
                measureLine.positionCount = 2;
                measureLine.startWidth = 0.05f;
                measureLine.endWidth = 0.05f;
                measureLine.startColor = Color.red;
                measureLine.endColor = Color.red;
            }
            if (measureText == null)
            {
                GameObject textObj = new GameObject("MapMeasureText");
                textObj.transform.parent = transform;
                measureText = textObj.AddComponent<TextMesh>();
                measureText.anchor = TextAnchor.LowerCenter;
                measureText.characterSize = 0.1f;
            }
            // Shown again on each call, since OnDisable deactivates them.
            measureLine.gameObject.SetActive(true);
            measureText.gameObject.SetActive(true);
        }

        private void UpdateMeasure()
        {
            if (measureLine == null || measureText == null)
            {
                return;
            }
            measureLine.SetPosition(0, startPos);
            measureLine.SetPosition(1, endPos);
            // Example: ends (0, 0, 0) and (3, 0, 4) give the label 5.00m, placed at (1.5, 0.05,
            // 2), just above the line's midpoint.
            measureText.text = Vector3.Distance(startPos, endPos).ToString("F2") + "m";
            measureText.transform.position = (startPos + endPos) * 0.5f + Vector3.up * 0.05f;
        }
    }
}
