// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUIStyle, GUISkin, GUIContent, GUIUtility, Event)
// as a headless player has it: nothing is drawn, no control is clicked, and every field returns what it was given.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        ScrollWheel = 6,
        Repaint = 7,
        Layout = 8,
        DragUpdated = 9,
        DragPerform = 10,
        DragExited = 15,
        Ignore = 11,
        Used = 12,
        ValidateCommand = 13,
        ExecuteCommand = 14,
        ContextClick = 16,
        MouseEnterWindow = 20,
        MouseLeaveWindow = 21,
        repaint = 7
    }

    public sealed class Event
    {

        public Event() { }
        public Event(Event other)
        {
            type = other.type; mousePosition = other.mousePosition; delta = other.delta; button = other.button;
            keyCode = other.keyCode; character = other.character; clickCount = other.clickCount;
            shift = other.shift; control = other.control; alt = other.alt; command = other.command;
            commandName = other.commandName;
        }

        // Outside a GUI pass there is no event: the current one is an ignored event at the mouse's place
        // (GUI coordinates run down from the top of the screen).
        public static Event current
        {
            // Unity gives null here when no GUI pass is running. This stub builds a fresh event on
            // each read, so a Use() or any change on it is gone by the next read, and the setter
            // discards the value it is given.
            get { return new Event { type = EventType.Ignore, mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) }; }
            set { }
        }

        public EventType type { get; set; }
        public Vector2 mousePosition { get; set; }
        public Vector2 delta { get; set; }
        public int button { get; set; }
        public int clickCount { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public string commandName { get; set; } = "";
        public bool shift { get; set; }
        public bool control { get; set; }
        public bool alt { get; set; }
        public bool command { get; set; }
        public bool isMouse { get { return type >= EventType.MouseDown && type <= EventType.MouseDrag; } }

        public void Use() { type = EventType.Used; }
    }

    public enum TextClipping
    {
        Overflow = 0,
        Clip = 1
    }

    public enum ImagePosition
    {
        ImageLeft = 0,
        ImageAbove = 1,
        ImageOnly = 2,
        TextOnly = 3
    }

    public enum ScaleMode
    {
        StretchToFill = 0,
        ScaleAndCrop = 1,
        ScaleToFit = 2
    }

    [Serializable]
    public class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }

        public Rect Add(Rect rect) { return new Rect(rect.x - left, rect.y - top, rect.width + horizontal, rect.height + vertical); }
        public Rect Remove(Rect rect) { return new Rect(rect.x + left, rect.y + top, rect.width - horizontal, rect.height - vertical); }

        internal RectOffset Copy() { return new RectOffset(left, right, top, bottom); }
        public override string ToString() { return string.Format("RectOffset (l:{0} r:{1} t:{2} b:{3})", left, right, top, bottom); }
    }

    [Serializable]
    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;
        internal GUIStyleState Copy() { return new GUIStyleState { background = background, textColor = textColor }; }
    }

    [Serializable]
    public class GUIContent
    {
        public GUIContent() : this("", null, "") { }
        public GUIContent(string text) : this(text, null, "") { }
        public GUIContent(Texture image) : this("", image, "") { }
        public GUIContent(string text, Texture image) : this(text, image, "") { }
        public GUIContent(string text, string tooltip) : this(text, null, tooltip) { }
        public GUIContent(Texture image, string tooltip) : this("", image, tooltip) { }
        public GUIContent(string text, Texture image, string tooltip) { this.text = text; this.image = image; this.tooltip = tooltip; }
        public GUIContent(GUIContent src) : this(src.text, src.image, src.tooltip) { }

        public string text { get; set; }
        public Texture image { get; set; }
        public string tooltip { get; set; }

        public static GUIContent none { get { return new GUIContent(""); } }
    }

    [Serializable]
    public sealed class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name;
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy(); onActive = other.onActive.Copy(); onFocused = other.onFocused.Copy();
            border = other.border.Copy(); margin = other.margin.Copy(); padding = other.padding.Copy(); overflow = other.overflow.Copy();
            font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; richText = other.richText; clipping = other.clipping; imagePosition = other.imagePosition;
            contentOffset = other.contentOffset; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
            stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight;
        }

        public string name { get; set; } = "";
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public GUIStyleState onFocused { get; set; } = new GUIStyleState();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset overflow { get; set; } = new RectOffset();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public TextClipping clipping { get; set; }
        public ImagePosition imagePosition { get; set; }
        public Vector2 contentOffset { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public bool stretchWidth { get; set; } = true;
        public bool stretchHeight { get; set; }

        /// <summary>
        /// Unity takes line height from the font's metrics. This stub fixes it at the size times
        /// 1.15, rounded, where the size is the style's fontSize, else the font's, else 13. An
        /// unset style therefore gives Mathf.Round(14.95) = 15 pixels per line.
        /// </summary>
        int Size { get { return fontSize > 0 ? fontSize : (font != null ? font.fontSize : 13); } }
        public float lineHeight { get { return Mathf.Round(Size * 1.15f); } }

        public static GUIStyle none { get { return new GUIStyle(); } }

        public static implicit operator GUIStyle(string str) { return GUI.skin.GetStyle(str); }

        // The size the content takes in this style, measured with the stand-in's character advances.
        public Vector2 CalcSize(GUIContent content)
        {
            float w = 0f, lineW = 0f;
            int lines = 1;
            string text = content != null && content.text != null ? content.text : "";
            foreach (char c in text)
            {
                if (c == '\n') { lines++; w = Mathf.Max(w, lineW); lineW = 0f; continue; }
                lineW += Font.Advance(c, Size);
            }
            w = Mathf.Max(w, lineW);
            float h = lines * lineHeight;
            if (content != null && content.image != null && imagePosition != ImagePosition.TextOnly)
            {
                w += content.image.width;
                h = Mathf.Max(h, content.image.height);
            }
            w += padding.horizontal;
            h += padding.vertical;
            if (fixedWidth > 0f) w = fixedWidth;
            if (fixedHeight > 0f) h = fixedHeight;
            return new Vector2(Mathf.Ceil(w), Mathf.Ceil(h));
        }

        public float CalcHeight(GUIContent content, float width)
        {
            // Unity breaks wrapped text at words. This stub estimates the line count as the
            // unwrapped text width divided by the inner width, rounded up. Example: text 250
            // pixels wide, width 120 and padding 10 on each side give an inner width of 100 and 3
            // lines. The height is then 3 times the one-line content height, plus 20.
            if (fixedHeight > 0f) return fixedHeight;
            Vector2 one = CalcSize(content);
            float inner = width - padding.horizontal;
            int lines = 1;
            if (wordWrap && inner > 0f) lines = Mathf.Max(1, Mathf.CeilToInt((one.x - padding.horizontal) / inner));
            return lines * (one.y - padding.vertical) + padding.vertical;
        }

        public override string ToString() { return "GUIStyle '" + name + "'"; }
    }

    [Serializable]
    public sealed class GUISettings
    {
        public Color cursorColor { get; set; } = Color.white;
    }

    [Serializable]
    public sealed class GUISkin : Object
    {
        public GUISkin()
        {
            box = Named("box"); label = Named("label"); textField = Named("textfield"); textArea = Named("textarea");
            button = Named("button"); toggle = Named("toggle"); window = Named("window");
            horizontalSlider = Named("horizontalslider"); horizontalSliderThumb = Named("horizontalsliderthumb");
            verticalSlider = Named("verticalslider"); verticalSliderThumb = Named("verticalsliderthumb");
            horizontalScrollbar = Named("horizontalscrollbar"); horizontalScrollbarThumb = Named("horizontalscrollbarthumb");
            horizontalScrollbarLeftButton = Named("horizontalscrollbarleftbutton"); horizontalScrollbarRightButton = Named("horizontalscrollbarrightbutton");
            verticalScrollbar = Named("verticalscrollbar"); verticalScrollbarThumb = Named("verticalscrollbarthumb");
            verticalScrollbarUpButton = Named("verticalscrollbarupbutton"); verticalScrollbarDownButton = Named("verticalscrollbardownbutton");
            scrollView = Named("scrollview");
        }

        static GUIStyle Named(string n) { return new GUIStyle { name = n }; }

        public Font font { get; set; }
        public GUIStyle box { get; set; }
        public GUIStyle label { get; set; }
        public GUIStyle textField { get; set; }
        public GUIStyle textArea { get; set; }
        public GUIStyle button { get; set; }
        public GUIStyle toggle { get; set; }
        public GUIStyle window { get; set; }
        public GUIStyle horizontalSlider { get; set; }
        public GUIStyle horizontalSliderThumb { get; set; }
        public GUIStyle verticalSlider { get; set; }
        public GUIStyle verticalSliderThumb { get; set; }
        public GUIStyle horizontalScrollbar { get; set; }
        public GUIStyle horizontalScrollbarThumb { get; set; }
        public GUIStyle horizontalScrollbarLeftButton { get; set; }
        public GUIStyle horizontalScrollbarRightButton { get; set; }
        public GUIStyle verticalScrollbar { get; set; }
        public GUIStyle verticalScrollbarThumb { get; set; }
        public GUIStyle verticalScrollbarUpButton { get; set; }
        public GUIStyle verticalScrollbarDownButton { get; set; }
        public GUIStyle scrollView { get; set; }
        public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];
        public GUISettings settings { get; } = new GUISettings();

        IEnumerable<GUIStyle> All()
        {
            yield return box; yield return label; yield return textField; yield return textArea; yield return button;
            yield return toggle; yield return window; yield return horizontalSlider; yield return horizontalSliderThumb;
            yield return verticalSlider; yield return verticalSliderThumb; yield return horizontalScrollbar;
            yield return horizontalScrollbarThumb; yield return horizontalScrollbarLeftButton; yield return horizontalScrollbarRightButton;
            yield return verticalScrollbar; yield return verticalScrollbarThumb; yield return verticalScrollbarUpButton;
            yield return verticalScrollbarDownButton; yield return scrollView;
            if (customStyles != null) foreach (GUIStyle s in customStyles) yield return s;
        }

        public GUIStyle FindStyle(string styleName)
        {
            foreach (GUIStyle s in All())
                if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            return null;
        }

        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle s = FindStyle(styleName);
            if (s != null) return s;
            Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
            return GUIStyle.none;
        }
    }

    public static class GUIUtility
    {
        public static int hotControl { get; set; }
        public static int keyboardControl { get; set; }
    }

    // Nothing is drawn and no control is used: buttons stay unpressed, fields and sliders return the value given.
    public static class GUI
    {
        static GUISkin s_Skin;
        static GUISkin s_Default;
        static string s_Focused = "";
        static readonly Stack<Vector2> s_Groups = new Stack<Vector2>();

        /// <summary>
        /// Unity clips everything inside a group or scroll view to its rectangle. This stub keeps
        /// only each open group's origin on a stack, and Offset adds them up, so nested groups at
        /// (10,20) and (5,5) give (15,25).
        /// </summary>
        internal static Vector2 Offset { get { Vector2 o = Vector2.zero; foreach (Vector2 g in s_Groups) o += g; return o; } }

        public static GUISkin skin
        {
            get
            {
                if (s_Skin != null) return s_Skin;
                if (s_Default == null) s_Default = new GUISkin { name = "GameSkin" };
                return s_Default;
            }
            set { s_Skin = value; }
        }

        public static string tooltip { get; set; } = "";
        public static int depth { get; set; }
        public static bool changed { get; set; }
        public static bool enabled { get; set; } = true;
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, Texture image) { }
        public static void Label(Rect position, GUIContent content) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, Texture image, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }

        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, Texture image) { }
        public static void Box(Rect position, GUIContent content) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, Texture image, GUIStyle style) { }
        public static void Box(Rect position, GUIContent content, GUIStyle style) { }

        public static bool Button(Rect position, string text) { return false; }
        public static bool Button(Rect position, Texture image) { return false; }
        public static bool Button(Rect position, GUIContent content) { return false; }
        public static bool Button(Rect position, string text, GUIStyle style) { return false; }
        public static bool Button(Rect position, Texture image, GUIStyle style) { return false; }
        public static bool Button(Rect position, GUIContent content, GUIStyle style) { return false; }

        public static bool RepeatButton(Rect position, string text) { return false; }
        public static bool RepeatButton(Rect position, Texture image) { return false; }
        public static bool RepeatButton(Rect position, GUIContent content) { return false; }
        public static bool RepeatButton(Rect position, string text, GUIStyle style) { return false; }
        public static bool RepeatButton(Rect position, Texture image, GUIStyle style) { return false; }
        public static bool RepeatButton(Rect position, GUIContent content, GUIStyle style) { return false; }

        static string Clip(string text, int maxLength) { return text != null && maxLength >= 0 && text.Length > maxLength ? text.Substring(0, maxLength) : text; }

        public static string TextField(Rect position, string text) { return text; }
        public static string TextField(Rect position, string text, int maxLength) { return Clip(text, maxLength); }
        public static string TextField(Rect position, string text, GUIStyle style) { return text; }
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style) { return Clip(text, maxLength); }

        public static string TextArea(Rect position, string text) { return text; }
        public static string TextArea(Rect position, string text, int maxLength) { return Clip(text, maxLength); }
        public static string TextArea(Rect position, string text, GUIStyle style) { return text; }
        public static string TextArea(Rect position, string text, int maxLength, GUIStyle style) { return Clip(text, maxLength); }

        public static bool Toggle(Rect position, bool value, string text) { return value; }
        public static bool Toggle(Rect position, bool value, Texture image) { return value; }
        public static bool Toggle(Rect position, bool value, GUIContent content) { return value; }
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style) { return value; }
        public static bool Toggle(Rect position, bool value, Texture image, GUIStyle style) { return value; }
        public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style) { return value; }

        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) { return selected; }
        public static int SelectionGrid(Rect position, int selected, Texture[] images, int xCount) { return selected; }
        public static int SelectionGrid(Rect position, int selected, GUIContent[] content, int xCount) { return selected; }
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount, GUIStyle style) { return selected; }
        public static int SelectionGrid(Rect position, int selected, Texture[] images, int xCount, GUIStyle style) { return selected; }
        public static int SelectionGrid(Rect position, int selected, GUIContent[] content, int xCount, GUIStyle style) { return selected; }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return value; }
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb) { return value; }

        public static float HorizontalScrollbar(Rect position, float value, float size, float leftValue, float rightValue) { return value; }
        public static float HorizontalScrollbar(Rect position, float value, float size, float leftValue, float rightValue, GUIStyle style) { return value; }
        public static float VerticalScrollbar(Rect position, float value, float size, float topValue, float bottomValue) { return value; }
        public static float VerticalScrollbar(Rect position, float value, float size, float topValue, float bottomValue, GUIStyle style) { return value; }

        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend) { }

        public static void BeginGroup(Rect position) { s_Groups.Push(new Vector2(position.x, position.y)); }
        public static void BeginGroup(Rect position, string text) { BeginGroup(position); }
        public static void BeginGroup(Rect position, Texture image) { BeginGroup(position); }
        public static void BeginGroup(Rect position, GUIContent content) { BeginGroup(position); }
        public static void BeginGroup(Rect position, GUIStyle style) { BeginGroup(position); }
        public static void BeginGroup(Rect position, string text, GUIStyle style) { BeginGroup(position); }
        public static void BeginGroup(Rect position, Texture image, GUIStyle style) { BeginGroup(position); }
        public static void BeginGroup(Rect position, GUIContent content, GUIStyle style) { BeginGroup(position); }
        public static void EndGroup() { if (s_Groups.Count > 0) s_Groups.Pop(); }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            return BeginScrollView(position, scrollPosition, viewRect, false, false);
        }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
        {
            // Unity moves the scroll position with input and returns the new one. Here the given
            // position comes back unchanged, and the pushed offset is the view's corner minus the
            // scroll. A view at (0,100) scrolled to (0,40) therefore offsets its contents by
            // (0,60), until EndScrollView pops it.
            s_Groups.Push(new Vector2(position.x - scrollPosition.x, position.y - scrollPosition.y));
            return scrollPosition;
        }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
        {
            return BeginScrollView(position, scrollPosition, viewRect, false, false);
        }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
        {
            return BeginScrollView(position, scrollPosition, viewRect, alwaysShowHorizontal, alwaysShowVertical);
        }
        public static void EndScrollView() { EndGroup(); }
        public static void EndScrollView(bool handleScrollWheel) { EndGroup(); }

        public static void SetNextControlName(string name) { }
        public static string GetNameOfFocusedControl() { return s_Focused; }
        /// <summary>
        /// Unity gives focus to a control named with SetNextControlName and reports that control's
        /// name. This stub ignores the names set and just stores the string FocusControl receives,
        /// with null becoming empty, and GetNameOfFocusedControl returns it unchanged.
        /// </summary>
        public static void FocusControl(string name) { s_Focused = name ?? ""; }
        public static void FocusWindow(int windowID) { }
    }

    // The legacy on-screen text element, kept as data.
    public sealed class GUIText : Behaviour
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public Color color { get; set; } = Color.white;
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
        public Vector2 pixelOffset { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public bool richText { get; set; } = true;
        public Material material { get; set; }
    }
}
