using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Tool cursors of the editing states.
    /// </summary>
    public enum CursorType
    {
        NONE,
        PEN,
        HAND,
        INSERT,
        MAGNET,
        FILL,
        FILLWALL,
        UNFILL,
        ERASERCORNER,
        ERASERWALL,
        UNERASER,
    }

    /// <summary>
    /// The cursor of the editing tools: the pointer takes the icon of the tool, and a marker object
    /// sits at the world point the tool acts on (for example the snapped wall point). Hidden, the
    /// pointer goes back to the system one.
    /// </summary>
    public class PuttingCursor : MonoBehaviour
    {
        public static PuttingCursor Instance { get; private set; }

        /// <summary>
        /// Icons are loaded from "Cursors/" plus the lower-case type name; the hot spot is the
        /// icon's bottom-left corner, where the pen tip and the other tool points are drawn.
        /// </summary>
        private const string IconFolder = "Cursors/";

        private Dictionary<CursorType, Texture2D> icons = new Dictionary<CursorType, Texture2D>();
        private GameObject marker;
        private bool shown;
        private CursorType shownType = CursorType.NONE;

        void Awake()
        {
            Instance = this;
            marker = new GameObject("CursorMarker");
            marker.transform.parent = transform;
            marker.SetActive(false);
        }

        void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void Show(bool show)
        {
            if (!show)
            {
                Hide();
                return;
            }
            marker.SetActive(true);
            shown = true;
        }

        public void Show(bool show, CursorType type, Vector3 pos)
        {
            if (!show || type == CursorType.NONE)
            {
                Hide();
                return;
            }
            marker.transform.position = pos;
            marker.SetActive(true);
            if (!shown || shownType != type)
            {
                Texture2D icon = GetIcon(type);
                Cursor.SetCursor(icon, icon != null ? new Vector2(0f, icon.height) : Vector2.zero, CursorMode.Auto);
            }
            shown = true;
            shownType = type;
        }

        private void Hide()
        {
            marker.SetActive(false);
            if (shown && shownType != CursorType.NONE)
            {
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            }
            shown = false;
            shownType = CursorType.NONE;
        }

        private Texture2D GetIcon(CursorType type)
        {
            Texture2D icon;
            if (!icons.TryGetValue(type, out icon))
            {
                icon = Resources.Load<Texture2D>(IconFolder + type.ToString().ToLowerInvariant());
                icons[type] = icon;
            }
            return icon;
        }
    }
}
