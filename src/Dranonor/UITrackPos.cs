using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Keeps a uGUI element on the screen point of a fixed world position, for the labels that
    /// scripts attach through JSUtil.AddUITrackPos. The element is hidden while the point is
    /// behind the camera.
    /// </summary>
    public class UITrackPos : MonoBehaviour
    {
        public Vector3 pos = Vector3.zero;

        void LateUpdate()
        {
            if (Camera.main == null)
                return;
            PlaceAt(transform, pos);
        }

        /// <summary>
        /// Moves a screen-space element onto the screen point of world; its graphics are turned
        /// off while the point lies behind the camera.
        /// </summary>
        public static void PlaceAt(Transform element, Vector3 world)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            bool visible = screen.z > 0;
            CanvasRenderer[] renderers = element.GetComponentsInChildren<CanvasRenderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].cull = !visible;
            }
            if (visible)
                element.position = new Vector3(screen.x, screen.y, 0);
        }
    }
}
