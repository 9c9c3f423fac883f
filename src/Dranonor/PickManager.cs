using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Dranonor
{
    /// <summary>
    /// Once a frame, looks at what is under the mouse: the placemark whose screen UI the pointer
    /// is over (PickedPlacemark), and otherwise the scene hits along the mouse ray, nearest first
    /// (RaycastResult, null when the pointer is over UI or the ray hits nothing). PickedPos is the
    /// nearest hit point, or where the ray meets the current floor's plane. Entering and leaving an
    /// object, as the current level picks it, fire OnMouseEnterObject and OnMouseLeaveObject.
    /// </summary>
    public class PickManager : MonoBehaviour
    {
        public static PickManager Instance { get; private set; }

        public RaycastHit[] RaycastResult { get; private set; }
        public Vector3 PickedPos { get; private set; }
        public Placemark PickedPlacemark { get; private set; }

        private BaseObject hoverObj;
        private List<RaycastResult> uiResults = new List<RaycastResult>();

        void Awake()
        {
            Instance = this;
            PickedPos = Vector3.zero;
        }

        void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        void Update()
        {
            Camera cam = Camera.main;
            if (cam == null)
            {
                RaycastResult = null;
                PickedPlacemark = null;
                return;
            }

            Vector3 mouse = Input.mousePosition;
            bool overUI = PickUI(mouse);

            Ray ray = cam.ScreenPointToRay(mouse);
            RaycastHit[] hits = null;
            if (!overUI)
            {
                hits = Physics.RaycastAll(ray, Mathf.Infinity);
                if (hits != null && hits.Length > 1)
                {
                    System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
                }
                if (hits != null && hits.Length == 0)
                {
                    hits = null;
                }
            }
            RaycastResult = hits;

            if (hits != null)
            {
                PickedPos = hits[0].point;
            }
            else
            {
                float height = FloorPlan.current != null ? FloorPlan.current.transform.position.y : 0f;
                Plane plane = new Plane(Vector3.up, new Vector3(0f, height, 0f));
                float enter;
                if (plane.Raycast(ray, out enter))
                {
                    PickedPos = ray.GetPoint(enter);
                }
            }

            UpdateHover(hits);
        }

        /// <summary>
        /// Sets PickedPlacemark from the UI under the pointer and tells whether the pointer is over
        /// any UI at all.
        /// </summary>
        private bool PickUI(Vector3 mouse)
        {
            PickedPlacemark = null;
            EventSystem es = EventSystem.current;
            if (es == null)
            {
                return false;
            }
            PointerEventData pointerData = new PointerEventData(es);
            pointerData.position = new Vector2(mouse.x, mouse.y);
            uiResults.Clear();
            es.RaycastAll(pointerData, uiResults);
            if (uiResults.Count == 0)
            {
                return false;
            }
            if (PlacemarkManager.Instance != null)
            {
                for (int i = 0; i < uiResults.Count && PickedPlacemark == null; i++)
                {
                    PickedPlacemark = PlacemarkManager.Instance.QueryPickPlacemark(uiResults[i].gameObject);
                }
            }
            return true;
        }

        private void UpdateHover(RaycastHit[] hits)
        {
            BaseObject obj = null;
            if (hits != null)
            {
                ObjLevel level = LevelManager.Instance != null ? LevelManager.Instance.CurObjLevel : null;
                if (level != null)
                {
                    obj = level.QueryPickObj(hits[0].transform);
                }
            }
            else if (PickedPlacemark != null)
            {
                obj = PickedPlacemark.GetHost();
            }

            if (obj == hoverObj)
            {
                return;
            }
            BaseObject left = hoverObj;
            hoverObj = obj;
            if (left != null)
            {
                EventManager.Instance.FireEvent(left, EventType.OnMouseLeaveObject, null);
            }
            if (obj != null)
            {
                EventManager.Instance.FireEvent(obj, EventType.OnMouseEnterObject, null);
            }
        }
    }
}
