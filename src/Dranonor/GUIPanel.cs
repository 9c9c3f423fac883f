using System.Collections;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Base of the immediate-mode panels. GUIManager draws every enabled panel once per OnGUI, in
    /// ascending Depth, so a higher Depth is drawn later and lies on top. A panel lays itself out
    /// in CalculateRect (screen rect in rcPanel, GUI coordinates with y down) and draws in panel
    /// coordinates: GUIManager opens a group at rcPanel, shifted by a running slide and faded by
    /// fadeValue, and calls OnDraw, which by default calls DrawGUI.
    /// </summary>
    public class GUIPanel : MonoBehaviour
    {
        public enum SlideDir
        {
            /// <summary>Enters from above the screen, moving down.</summary>
            TopBottom,
            /// <summary>Enters from the left edge, moving right.</summary>
            LeftRight,
            /// <summary>Enters from the right edge, moving left.</summary>
            RightLeft,
        }

        /// <summary>
        /// Depth of the top panels (main panel, tooltips). Panels one below it draw under them,
        /// and a handle at TopDepth + 1 draws over them.
        /// </summary>
        public const int TopDepth = 100;

        public int Depth = 0;

        protected Rect rcPanel = new Rect(0, 0, 0, 0);
        protected int panelX;
        protected int panelY;
        protected int panelWidth;
        protected int panelHeight;

        /// <summary>
        /// Opacity the panel is drawn with, 0 to 1. FadeIn runs it up to 1.
        /// </summary>
        protected float fadeValue = 1f;

        /// <summary>
        /// Offset of a running SlideIn, added to rcPanel when drawing and hit testing.
        /// </summary>
        Vector2 slideOffset = Vector2.zero;

        public Rect PanelRect
        {
            get { return rcPanel; }
        }

        public int PanelWidth
        {
            get { return panelWidth; }
        }

        public int PanelHeight
        {
            get { return panelHeight; }
        }

        /// <summary>
        /// The screen rect the panel is drawn at this frame, slide included.
        /// </summary>
        public Rect DrawRect
        {
            get { return new Rect(rcPanel.x + slideOffset.x, rcPanel.y + slideOffset.y, rcPanel.width, rcPanel.height); }
        }

        /// <summary>
        /// Lays the panel out for the current screen; GUIManager calls it for every panel when the
        /// screen size changes.
        /// </summary>
        public virtual void CalculateRect()
        {
            rcPanel = new Rect(panelX, panelY, panelWidth, panelHeight);
        }

        /// <summary>
        /// Draws the panel inside its group. The default draws the panel's content.
        /// </summary>
        public virtual void OnDraw()
        {
            DrawGUI();
        }

        public virtual void DrawGUI()
        {
        }

        /// <summary>
        /// Whether a point in GUI coordinates (y down) lies on the visible panel.
        /// </summary>
        public virtual bool IsPointOver(Vector2 point)
        {
            if (!enabled || !gameObject.activeInHierarchy || fadeValue <= 0f)
                return false;
            return DrawRect.Contains(point);
        }

        /// <summary>
        /// Converts a point in GUI coordinates into the panel's own coordinates.
        /// </summary>
        protected Vector2 GuiToPanelPoint(Vector2 point)
        {
            Rect rc = DrawRect;
            return new Vector2(point.x - rc.x, point.y - rc.y);
        }

        /// <summary>
        /// Converts a point in screen coordinates (y up, as Input.mousePosition) into the panel's
        /// own coordinates.
        /// </summary>
        protected Vector2 ScreenToPanelPoint(Vector2 point)
        {
            return GuiToPanelPoint(new Vector2(point.x, Screen.height - point.y));
        }

        /// <summary>
        /// The child of root at path ("a/b"), each missing object on the way made as a
        /// RectTransform child. The uGUI panels use it for the controls their prefab may lack.
        /// </summary>
        public static Transform FindOrMake(Transform root, string path)
        {
            Transform tf = root;
            string[] names = path.Split('/');
            for (int i = 0; i < names.Length; i++)
            {
                Transform child = tf.Find(names[i]);
                if (child == null)
                {
                    GameObject go = new GameObject(names[i]);
                    go.AddComponent<RectTransform>();
                    go.transform.SetParent(tf, false);
                    child = go.transform;
                }
                tf = child;
            }
            return tf;
        }

        /// <summary>
        /// The component T on the child of root at path, made with the path when missing.
        /// </summary>
        public static T FindOrMake<T>(Transform root, string path) where T : Component
        {
            Transform tf = FindOrMake(root, path);
            T comp = tf.GetComponent<T>();
            if (comp == null)
                comp = tf.gameObject.AddComponent<T>();
            return comp;
        }

        /// <summary>
        /// Called by GUIManager from its OnGUI.
        /// </summary>
        public void DrawPanel()
        {
            if (fadeValue <= 0f)
                return;

            Color oldColor = GUI.color;
            if (fadeValue < 1f)
            {
                Color c = oldColor;
                c.a *= fadeValue;
                GUI.color = c;
            }

            GUI.BeginGroup(DrawRect);
            OnDraw();
            GUI.EndGroup();

            GUI.color = oldColor;
        }

        #region Animation
        /// <summary>
        /// Slides the panel into place from outside the screen. from is the share of the way
        /// already done at the start (0 starts fully outside), duration and delay are seconds.
        /// </summary>
        public void SlideIn(SlideDir dir, float from, float duration, float delay)
        {
            SetSlide(dir, Mathf.Clamp01(from));
            StartCoroutine(SlideRoutine(dir, Mathf.Clamp01(from), duration, delay));
        }

        /// <summary>
        /// Fades the panel in from the opacity from to fully opaque.
        /// </summary>
        public void FadeIn(float from, float duration, float delay)
        {
            fadeValue = Mathf.Clamp01(from);
            StartCoroutine(FadeRoutine(fadeValue, duration, delay));
        }

        IEnumerator SlideRoutine(SlideDir dir, float from, float duration, float delay)
        {
            if (delay > 0f)
                yield return new WaitForSeconds(delay);

            float t = from;
            while (duration > 0f && t < 1f)
            {
                SetSlide(dir, t);
                yield return null;
                t += Time.deltaTime / duration;
            }
            slideOffset = Vector2.zero;
        }

        IEnumerator FadeRoutine(float from, float duration, float delay)
        {
            if (delay > 0f)
                yield return new WaitForSeconds(delay);

            float t = from;
            while (duration > 0f && t < 1f)
            {
                fadeValue = t;
                yield return null;
                t += Time.deltaTime / duration;
            }
            fadeValue = 1f;
        }

        /// <summary>
        /// Places the panel at the share t of its slide, 0 just outside the screen, 1 in place.
        /// </summary>
        void SetSlide(SlideDir dir, float t)
        {
            float rest = 1f - t;
            switch (dir)
            {
                case SlideDir.TopBottom:
                    slideOffset = new Vector2(0, -rcPanel.yMax * rest);
                    break;
                case SlideDir.LeftRight:
                    slideOffset = new Vector2(-rcPanel.xMax * rest, 0);
                    break;
                case SlideDir.RightLeft:
                    slideOffset = new Vector2((Screen.width - rcPanel.x) * rest, 0);
                    break;
            }
        }
        #endregion
    }
}
