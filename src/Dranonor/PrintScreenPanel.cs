using System.Collections;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// The screenshot bar that WebWork shows while the interface is hidden for a screenshot: a
    /// frame round the screen and two buttons, one that takes the picture and saves it to the
    /// server, one that leaves. state switches the bar off as a whole (the page may turn the
    /// screenshot feature off); the panel draws nothing while it is false.
    /// </summary>
    public class PrintScreenPanel : GUIPanel
    {
        public static PrintScreenPanel Instance { get; private set; }

        public bool state = true;

        bool capturing;

        const int barWidth = 240;
        const int barHeight = 40;

        void Awake()
        {
            Instance = this;
            panelWidth = barWidth;
            panelHeight = barHeight;
        }

        public override void CalculateRect()
        {
            rcPanel = new Rect((Screen.width - panelWidth) / 2, Screen.height - panelHeight - 20, panelWidth, panelHeight);
        }

        public override bool IsPointOver(Vector2 point)
        {
            return state && base.IsPointOver(point);
        }

        public override void DrawGUI()
        {
            if (!state || capturing)
                return;

            if (GUI.Button(new Rect(0, 0, barWidth / 2 - 4, barHeight), Language.get("保存截图")))
            {
                StartCoroutine(Capture());
            }
            if (GUI.Button(new Rect(barWidth / 2 + 4, 0, barWidth / 2 - 4, barHeight), Language.get("取消")))
            {
                WebWork.Instance.HidePrintScreenPanel();
            }
        }

        /// <summary>
        /// Takes the picture at the end of this frame, then uploads it on the next, which also
        /// closes this bar.
        /// </summary>
        IEnumerator Capture()
        {
            capturing = true;
            WebWork.Instance.PrintScreen();
            yield return new WaitForEndOfFrame();
            yield return null;
            capturing = false;
            WebWork.Instance.PrintScreenToService();
        }
    }
}
