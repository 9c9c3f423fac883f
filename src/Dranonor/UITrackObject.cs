using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Keeps a uGUI element on the screen point of a scene object (plus a world offset), for the
    /// labels that scripts attach through JSUtil.AddUITrackObject. The element is hidden while
    /// the point is behind the camera.
    /// </summary>
    public class UITrackObject : MonoBehaviour
    {
        public GameObject target;
        public Vector3 offset = Vector3.zero;

        void LateUpdate()
        {
            if (target == null || Camera.main == null)
                return;
            UITrackPos.PlaceAt(transform, target.transform.position + offset);
        }
    }
}
