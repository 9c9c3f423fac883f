using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Guide lines shown while a drawing tool snaps a point into line with an existing corner: one
    /// for the x alignment and one for the z alignment, each drawn from the corner to the point.
    /// Sits on the main camera.
    /// </summary>
    public class AlignLine : MonoBehaviour
    {
        public static AlignLine Instance { get; private set; }

        private static readonly Color LineColor = new Color(0f, 0.6f, 1f, 1f);
        private const float LineWidth = 0.03f;

        private LineRenderer lineX;
        private LineRenderer lineZ;

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            if (lineX != null)
            {
                Destroy(lineX.gameObject);
            }
            if (lineZ != null)
            {
                Destroy(lineZ.gameObject);
            }
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private LineRenderer CreateLine(string name)
        {
            // Not parented to the camera, so the line stays put in the world when the camera moves.
            GameObject go = new GameObject(name);
            LineRenderer line = go.AddComponent<LineRenderer>();
            line.useWorldSpace = true;
            line.positionCount = 2;
            line.startWidth = LineWidth;
            line.endWidth = LineWidth;
            line.startColor = LineColor;
            line.endColor = LineColor;
            go.SetActive(false);
            return line;
        }

        /// <summary>
        /// Shows the guide of the x alignment (same x as the corner) from corner to point.
        /// </summary>
        public void ShowX(Vector3 corner, Vector3 point)
        {
            if (lineX == null)
            {
                lineX = CreateLine("AlignLineX");
            }
            Show(lineX, corner, point);
        }

        /// <summary>
        /// Shows the guide of the z alignment (same z as the corner) from corner to point.
        /// </summary>
        public void ShowZ(Vector3 corner, Vector3 point)
        {
            if (lineZ == null)
            {
                lineZ = CreateLine("AlignLineZ");
            }
            Show(lineZ, corner, point);
        }

        private static void Show(LineRenderer line, Vector3 from, Vector3 to)
        {
            line.SetPosition(0, from);
            line.SetPosition(1, to);
            line.gameObject.SetActive(true);
        }

        public void HideX()
        {
            if (lineX != null)
            {
                lineX.gameObject.SetActive(false);
            }
        }

        public void HideZ()
        {
            if (lineZ != null)
            {
                lineZ.gameObject.SetActive(false);
            }
        }
    }
}
