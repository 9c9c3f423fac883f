using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Picking under the mouse through the main camera: the point where the mouse ray meets a
    /// plane, and the object its ray hits first.
    /// </summary>
    public static class Mouse
    {
        static Camera PickCamera
        {
            get { return Global.mainCamera != null ? Global.mainCamera : Camera.main; }
        }

        /// <summary>
        /// Where the ray through the current mouse position meets plane; fallback when there is
        /// no camera or the ray runs parallel to the plane or away from it.
        /// </summary>
        public static Vector3 PickupPoint(Plane plane, Vector3 fallback)
        {
            Camera cam = PickCamera;
            if (cam == null)
            {
                return fallback;
            }
            Ray ray = cam.ScreenPointToRay(Input.mousePosition);
            float distance;
            if (plane.Raycast(ray, out distance))
            {
                return ray.GetPoint(distance);
            }
            return fallback;
        }

        /// <summary>
        /// The object whose collider the ray through screenPos hits first within maxDistance, on
        /// the layers of layerMask; null when nothing is hit.
        /// </summary>
        public static GameObject PickupObject(Vector3 screenPos, float maxDistance, int layerMask)
        {
            Camera cam = PickCamera;
            if (cam == null)
            {
                return null;
            }
            Ray ray = cam.ScreenPointToRay(screenPos);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, maxDistance, layerMask))
            {
                return hit.collider != null ? hit.collider.gameObject : hit.transform.gameObject;
            }
            return null;
        }
    }
}
