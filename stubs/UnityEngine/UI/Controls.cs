// Stand-in for the Unity engine: UnityEngine.UI as a headless player has it. Graphics keep what is set and draw
// nothing; controls keep their values and raise their events when code sets them, and answer the pointer and
// selection events that code sends them as the engine's controls do.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Imitates UnityEngine.UI without drawing anything. Controls keep their state in fields, and
    /// Selectable tints its target graphic through CanvasRenderer colors. ScrollRect moves its
    /// content by local position, and GraphicRaycaster hit-tests the rectangle of each graphic
    /// under its canvas.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultUI;
        public static Material defaultGraphicMaterial
        {
            get { if (s_DefaultUI == null) s_DefaultUI = new Material(Shader.Find("UI/Default")); return s_DefaultUI; }
        }

        protected Material m_Material;
        Color m_Color = Color.white;

        public virtual Color color { get { return m_Color; } set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get; set; } = true;
        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
        public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { m_Material = value; SetMaterialDirty(); } }
        public virtual Texture mainTexture { get { return Texture2D.whiteTexture; } }
        /// <summary>
        /// Always 0 in this stub, whereas Unity returns the CanvasRenderer's absolute depth, or -1
        /// for a graphic the canvas has not drawn.
        /// </summary>
        public int depth { get { return 0; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public Canvas canvas
        {
            get
            {
                Canvas c = null;
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Canvas found = t.GetComponent<Canvas>();
                    if (found != null && found.isActiveAndEnabled) { c = found; break; }
                }
                return c;
            }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer r = GetComponent<CanvasRenderer>();
                if (r == null) r = gameObject.AddComponent<CanvasRenderer>();
                return r;
            }
        }

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        /// <summary>
        /// The three dirty marks do nothing in this stub, so nothing is ever rebuilt; Unity queues
        /// the graphic with the CanvasUpdateRegistry for a layout, vertex or material rebuild.
        /// </summary>
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }

        /// <summary>
        /// Reports only whether the graphic is active and enabled. Unity also asks the
        /// ICanvasRaycastFilter components and CanvasGroups up the hierarchy before it reports a
        /// hit.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) { return isActiveAndEnabled; }

        // Tweens are not run: the renderer's color takes the end value at once.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha) return;
            Color cur = canvasRenderer.GetColor();
            Color c = new Color(useRGB ? targetColor.r : cur.r, useRGB ? targetColor.g : cur.g, useRGB ? targetColor.b : cur.b, useAlpha ? targetColor.a : cur.a);
            canvasRenderer.SetColor(c);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            canvasRenderer.SetAlpha(alpha);
        }

        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }

    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? "";
                if (m_Text == v) return;
                m_Text = v;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public float lineSpacing { get; set; } = 1f;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public float pixelsPerUnit { get { Canvas c = canvas; return c == null ? 1f : c.scaleFactor; } }

        public override Texture mainTexture { get { return font != null && font.material != null ? font.material.mainTexture : base.mainTexture; } }

        // Rich text tags take no room.
        string Visible()
        {
            if (!supportRichText || m_Text.IndexOf('<') < 0) return m_Text;
            return System.Text.RegularExpressions.Regex.Replace(m_Text, "</?(b|i|size|color|material|quad)(=[^>]*)?>", "");
        }

        // The width the text takes on one line per line break, with the stand-in's character advances.
        public virtual float preferredWidth
        {
            get
            {
                float w = 0f, line = 0f;
                foreach (char c in Visible())
                {
                    if (c == '\n') { w = Mathf.Max(w, line); line = 0f; continue; }
                    line += Font.Advance(c, fontSize);
                }
                return Mathf.Ceil(Mathf.Max(w, line));
            }
        }

        /// <summary>
        /// Wraps character by character at the rect's width and gives lines times fontSize times
        /// 1.15 times lineSpacing. For example, 3 lines at size 14 give ceil(48.3) = 49. Unity
        /// measures with a TextGenerator that wraps at words, so heights can differ.
        /// </summary>
        public virtual float preferredHeight
        {
            get
            {
                int lines = 1;
                float avail = rectTransform != null ? rectTransform.rect.width : 0f;
                float line = 0f;
                foreach (char c in Visible())
                {
                    if (c == '\n') { lines++; line = 0f; continue; }
                    float a = Font.Advance(c, fontSize);
                    if (horizontalOverflow == HorizontalWrapMode.Wrap && avail > 0f && line + a > avail && line > 0f) { lines++; line = 0f; }
                    line += a;
                }
                return Mathf.Ceil(lines * fontSize * 1.15f * lineSpacing);
            }
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        public enum FillMethod
        {
            Horizontal = 0,
            Vertical = 1,
            Radial90 = 2,
            Radial180 = 3,
            Radial360 = 4
        }

        Sprite m_Sprite;
        Sprite m_OverrideSprite;
        float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } set { m_OverrideSprite = value; SetAllDirty(); } }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }

        public override Texture mainTexture
        {
            get
            {
                Sprite s = overrideSprite;
                if (s != null) return s.texture;
                return material != null && material.mainTexture != null ? material.mainTexture : Texture2D.whiteTexture;
            }
        }

        /// <summary>
        /// Gives the sprite's pixel size as it is. Unity divides by pixelsPerUnit and, for Sliced
        /// and Tiled images, uses the sprite's minimum size from its borders.
        /// </summary>
        public float preferredWidth { get { Sprite s = overrideSprite; return s == null ? 0f : s.rect.width; } }
        public float preferredHeight { get { Sprite s = overrideSprite; return s == null ? 0f : s.rect.height; } }
    }

    public class RawImage : MaskableGraphic
    {
        Texture m_Texture;

        public Texture texture { get { return m_Texture; } set { if (m_Texture == value) return; m_Texture = value; SetMaterialDirty(); } }

        public override Texture mainTexture
        {
            get
            {
                if (m_Texture != null) return m_Texture;
                return material != null && material.mainTexture != null ? material.mainTexture : Texture2D.whiteTexture;
            }
        }
    }

    [Serializable]
    public struct ColorBlock : IEquatable<ColorBlock>
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = new Color32(255, 255, 255, 255),
                    highlightedColor = new Color32(245, 245, 245, 255),
                    pressedColor = new Color32(200, 200, 200, 255),
                    disabledColor = new Color32(200, 200, 200, 128),
                    colorMultiplier = 1f,
                    fadeDuration = 0.1f
                };
            }
        }

        public bool Equals(ColorBlock other)
        {
            return normalColor == other.normalColor && highlightedColor == other.highlightedColor && pressedColor == other.pressedColor
                && disabledColor == other.disabledColor && colorMultiplier == other.colorMultiplier && fadeDuration == other.fadeDuration;
        }

        public override bool Equals(object obj) { return obj is ColorBlock && Equals((ColorBlock)obj); }
        public override int GetHashCode() { return normalColor.GetHashCode() ^ pressedColor.GetHashCode(); }
        public static bool operator ==(ColorBlock a, ColorBlock b) { return a.Equals(b); }
        public static bool operator !=(ColorBlock a, ColorBlock b) { return !a.Equals(b); }
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        public Mode mode { get; set; }

        public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
    }

    [Serializable]
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition
        {
            None = 0,
            ColorTint = 1,
            SpriteSwap = 2,
            Animation = 3
        }

        protected enum SelectionState
        {
            Normal = 0,
            Highlighted = 1,
            Pressed = 2,
            Disabled = 3
        }

        static readonly List<Selectable> s_List = new List<Selectable>();

        bool m_Interactable = true;
        bool m_GroupsAllowInteraction = true;
        bool m_PointerInside, m_PointerDown, m_HasSelection;
        Graphic m_TargetGraphic;
        bool m_TargetSet;

        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public SpriteState spriteState { get; set; }

        // Unset, the target graphic is the Graphic of the same object, as the editor sets it when the control is made.
        public Graphic targetGraphic
        {
            get
            {
                if (!m_TargetSet && gameObject != null) return GetComponent<Graphic>();
                return m_TargetGraphic;
            }
            set { m_TargetGraphic = value; m_TargetSet = true; }
        }

        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
        public Animator animator { get { return GetComponent<Animator>(); } }

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
                OnSetProperty();
            }
        }

        public virtual bool IsInteractable()
        {
            if (!m_GroupsAllowInteraction || !m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled)
                {
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) break;
                }
            }
            return true;
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (m_PointerDown && m_PointerInside) return SelectionState.Pressed;
                if (m_HasSelection || m_PointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_List.Add(this);
            OnSetProperty();
        }

        protected override void OnDisable()
        {
            s_List.Remove(this);
            m_PointerInside = m_PointerDown = m_HasSelection = false;
            base.OnDisable();
        }

        protected virtual void OnSetProperty() { DoStateTransition(currentSelectionState, true); }

        // The state shows as the target graphic's tint, taken at once.
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            // Only ColorTint acts in this stub; SpriteSwap and Animation change nothing. Unity
            // swaps the Image sprite from spriteState or sets the animator trigger for the state.
            if (transition != Transition.ColorTint || targetGraphic == null) return;
            ColorBlock cb = colors;
            Color c;
            switch (state)
            {
                case SelectionState.Highlighted: c = cb.highlightedColor; break;
                case SelectionState.Pressed: c = cb.pressedColor; break;
                case SelectionState.Disabled: c = cb.disabledColor; break;
                default: c = cb.normalColor; break;
            }
            targetGraphic.CrossFadeColor(c * cb.colorMultiplier, 0f, true, true);
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            m_PointerDown = true;
            OnSetProperty();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_PointerDown = false;
            OnSetProperty();
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { m_PointerInside = true; OnSetProperty(); }
        public virtual void OnPointerExit(PointerEventData eventData) { m_PointerInside = false; OnSetProperty(); }
        public virtual void OnSelect(BaseEventData eventData) { m_HasSelection = true; OnSetProperty(); }
        public virtual void OnDeselect(BaseEventData eventData) { m_HasSelection = false; OnSetProperty(); }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        /// <summary>
        /// Only invokes onClick, whereas Unity also shows the pressed tint and fades back over the
        /// fade duration.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        void Validate(Toggle toggle)
        {
            if (toggle == null || !m_Toggles.Contains(toggle))
                throw new ArgumentException(string.Format("Toggle {0} is not part of ToggleGroup {1}", toggle, this));
        }

        public void NotifyToggleOn(Toggle toggle) { NotifyToggleOn(toggle, true); }
        public void NotifyToggleOn(Toggle toggle, bool sendCallback)
        {
            Validate(toggle);
            foreach (Toggle t in m_Toggles.ToArray())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            }
        }

        public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }
        public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }

        public bool AnyTogglesOn() { return m_Toggles.Exists(t => t.isOn); }

        public void SetAllTogglesOff() { SetAllTogglesOff(true); }
        public void SetAllTogglesOff(bool sendCallback)
        {
            bool old = allowSwitchOff;
            allowSwitchOff = true;
            foreach (Toggle t in m_Toggles.ToArray())
            {
                if (sendCallback) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            }
            allowSwitchOff = old;
        }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        bool m_IsOn;
        ToggleGroup m_Group;

        public Graphic graphic { get; set; }
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null) m_Group.UnregisterToggle(this);
                m_Group = value;
                if (m_Group != null && IsActive()) m_Group.RegisterToggle(this);
                if (value != null && m_IsOn && IsActive()) value.NotifyToggleOn(this);
            }
        }

        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }

        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            PlayEffect();
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        void PlayEffect()
        {
            if (graphic == null) return;
            graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, 0f, true);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Group != null) m_Group.RegisterToggle(this);
            PlayEffect();
        }

        protected override void OnDisable()
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            base.OnDisable();
        }

        void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
    }

    public class InputField : Selectable, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType
        {
            Standard = 0,
            Autocorrected = 1,
            IntegerNumber = 2,
            DecimalNumber = 3,
            Alphanumeric = 4,
            Name = 5,
            EmailAddress = 6,
            Password = 7,
            Pin = 8,
            Custom = 9
        }

        public enum InputType
        {
            Standard = 0,
            AutoCorrect = 1,
            Password = 2
        }

        public enum LineType
        {
            SingleLine = 0,
            MultiLineSubmit = 1,
            MultiLineNewline = 2
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        string m_Text = "";
        Text m_TextComponent;
        bool m_TextComponentSet;
        bool m_AllowInput;

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        [Obsolete("onValueChange has been renamed to onValueChanged")]
        public OnChangeEvent onValueChange { get { return onValueChanged; } set { onValueChanged = value; } }

        /// <summary>
        /// A plain property in this stub, so choosing a content type configures nothing and a Pin
        /// field shows its text unmasked (UpdateLabel masks only Password). Unity sets inputType to
        /// Password for Pin, along with line type and character validation for each content type.
        /// </summary>
        public ContentType contentType { get; set; }
        public InputType inputType { get; set; }
        public LineType lineType { get; set; }
        public Graphic placeholder { get; set; }
        public char asteriskChar { get; set; } = '*';

        // Unset, the text component is a Text on a child of the field, as the editor sets it when the field is made.
        public Text textComponent
        {
            get
            {
                if (!m_TextComponentSet && gameObject != null)
                {
                    foreach (Text t in GetComponentsInChildren<Text>(true))
                        if (t.gameObject != gameObject && t != placeholder) return t;
                    return null;
                }
                return m_TextComponent;
            }
            set { m_TextComponent = value; m_TextComponentSet = true; UpdateLabel(); }
        }

        public string text
        {
            get { return m_Text; }
            set
            {
                string v = Validate(value ?? "");
                if (m_Text == v) return;
                m_Text = v;
                SendOnValueChangedAndUpdateLabel();
            }
        }

        public bool isFocused { get { return m_AllowInput; } }

        // A number field keeps only what a number may hold, as the engine's validation does each character:
        // digits, a leading '-', and for a decimal one '.'; "1a.5." becomes "1.5", "abc" nothing.
        string Validate(string v)
        {
            if (contentType != ContentType.IntegerNumber && contentType != ContentType.DecimalNumber) return v;
            System.Text.StringBuilder kept = new System.Text.StringBuilder();
            foreach (char ch in v)
            {
                if ((ch >= '0' && ch <= '9') || (ch == '-' && kept.Length == 0)
                    || (ch == '.' && contentType == ContentType.DecimalNumber && kept.ToString().IndexOf('.') < 0))
                    kept.Append(ch);
            }
            return kept.ToString();
        }

        void SendOnValueChangedAndUpdateLabel()
        {
            onValueChanged.Invoke(m_Text);
            UpdateLabel();
        }

        protected void UpdateLabel()
        {
            Text label = textComponent;
            if (label != null)
                label.text = contentType == ContentType.Password || inputType == InputType.Password ? new string(asteriskChar, m_Text.Length) : m_Text;
            if (placeholder != null) placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        // Takes the focus at once (the engine waits for the next frame).
        public void ActivateInputField()
        {
            if (textComponent == null || !IsActive() || !IsInteractable()) return;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject)
                EventSystem.current.SetSelectedGameObject(gameObject);
            m_AllowInput = true;
        }

        // Gives the focus up; a field that had it ends its edit and raises onEndEdit.
        public void DeactivateInputField()
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (textComponent != null && IsInteractable()) onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!isFocused) ActivateInputField();
        }

        /// <summary>
        /// Empty in this stub, so key presses never reach the field and its text changes only
        /// through the text property. Unity reads the queued keyboard events here while the field
        /// has focus.
        /// </summary>
        public virtual void OnUpdateSelected(BaseEventData eventData) { }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }

    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction
        {
            LeftToRight = 0,
            RightToLeft = 1,
            BottomToTop = 2,
            TopToBottom = 3
        }

        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        float m_Value;
        float m_Max = 1f;

        public Direction direction { get; set; }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float maxValue { get { return m_Max; } set { if (m_Max == value) return; m_Max = value; Set(m_Value); } }

        /// <summary>
        /// The lower bound is fixed at 0 and values are never rounded. Unity clamps between
        /// minValue and maxValue and rounds when wholeNumbers is set.
        /// </summary>
        float Clamp(float input)
        {
            return Mathf.Clamp(input, 0f, m_Max);
        }

        public virtual float value { get { return m_Value; } set { Set(value); } }

        protected virtual void Set(float input) { Set(input, true); }

        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Clamp(input);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }

        /// <summary>
        /// Dragging does nothing in this stub, whereas Unity moves the value to the pointer's
        /// position along the slider.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }
    }

    public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction
        {
            LeftToRight = 0,
            RightToLeft = 1,
            BottomToTop = 2,
            TopToBottom = 3
        }

        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        float m_Value;
        float m_Size = 0.2f;

        public Direction direction { get; set; }
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

        public float value { get { return m_Value; } set { Set(value, true); } }

        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }

        void Set(float input, bool sendCallback)
        {
            float old = value;
            m_Value = Mathf.Clamp01(input);
            if (old == value) return;
            if (sendCallback) onValueChanged.Invoke(value);
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }
    }

    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        Scrollbar m_H, m_V;

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public Scrollbar horizontalScrollbar
        {
            get { return m_H; }
            set
            {
                if (m_H != null) m_H.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
                m_H = value;
                if (m_H != null) m_H.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
            }
        }

        public Scrollbar verticalScrollbar
        {
            get { return m_V; }
            set
            {
                if (m_V != null) m_V.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
                m_V = value;
                if (m_V != null) m_V.onValueChanged.AddListener(SetVerticalNormalizedPosition);
            }
        }

        RectTransform View { get { return viewport != null ? viewport : transform as RectTransform; } }

        // The content's and the view's boxes in the view's space.
        bool Boxes(out Bounds view, out Bounds cont)
        {
            view = new Bounds(); cont = new Bounds();
            RectTransform v = View;
            if (content == null || v == null) return false;
            Rect vr = v.rect;
            view = new Bounds(vr.center, vr.size);
            Vector3[] corners = new Vector3[4];
            content.GetWorldCorners(corners);
            Vector3 min = v.InverseTransformPoint(corners[0]), max = min;
            for (int i = 1; i < 4; i++)
            {
                Vector3 p = v.InverseTransformPoint(corners[i]);
                min = Vector3.Min(min, p); max = Vector3.Max(max, p);
            }
            cont = new Bounds((min + max) * 0.5f, max - min);
            return true;
        }

        float Get(int axis)
        {
            Bounds view, cont;
            if (!Boxes(out view, out cont)) return 0f;
            float extra = cont.size[axis] - view.size[axis];
            if (extra <= 0f) return view.min[axis] > cont.min[axis] ? 1f : 0f;
            return (view.min[axis] - cont.min[axis]) / extra;
        }

        void Set(int axis, float value)
        {
            Bounds view, cont;
            if (!Boxes(out view, out cont)) return;
            float hidden = cont.size[axis] - view.size[axis];
            float target = view.min[axis] - value * hidden;
            float delta = target - cont.min[axis];
            if (Mathf.Abs(delta) < 0.01f) return;
            Vector3 lp = content.localPosition;
            lp[axis] += delta;
            content.localPosition = lp;
            // Raised here in the setter, once for each axis that moves, and the attached
            // scrollbars keep their old values. Unity raises onValueChanged from LateUpdate and
            // writes the normalized position back to the scrollbars there.
            onValueChanged.Invoke(normalizedPosition);
        }

        public float horizontalNormalizedPosition { get { return Get(0); } set { Set(0, value); } }
        public float verticalNormalizedPosition { get { return Get(1); } set { Set(1, value); } }
        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { Set(0, value.x); Set(1, value.y); }
        }

        void SetHorizontalNormalizedPosition(float value) { Set(0, value); }
        void SetVerticalNormalizedPosition(float value) { Set(1, value); }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { velocity = Vector2.zero; }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnScroll(PointerEventData data) { }
    }

    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }

            public string text { get; set; }
            public Sprite image { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        List<OptionData> m_Options = new List<OptionData>();
        int m_Value;

        public RectTransform template { get; set; }
        public Text captionText { get; set; }
        public Image captionImage { get; set; }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); }
        }

        public int value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        void Set(int input, bool sendCallback)
        {
            if (Application.isPlaying && (input == m_Value || m_Options.Count == 0)) return;
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            OptionData data = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
            if (captionText != null) captionText.text = data != null && data.text != null ? data.text : "";
            if (captionImage != null)
            {
                captionImage.sprite = data != null ? data.image : null;
                captionImage.enabled = captionImage.sprite != null;
            }
        }

        public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }

        public void AddOptions(List<string> options)
        {
            foreach (string s in options) m_Options.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void AddOptions(List<Sprite> options)
        {
            foreach (Sprite s in options) m_Options.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        // The list is not shown: nothing is drawn.
        public void Show() { }
        public void Hide() { }

        public virtual void OnPointerClick(PointerEventData eventData) { Show(); }
        public virtual void OnSubmit(BaseEventData eventData) { Show(); }
        public virtual void OnCancel(BaseEventData eventData) { Hide(); }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();

        public abstract void SetLayoutHorizontal();
    }

    // Cells are placed when the layout is asked for (SetLayoutHorizontal/Vertical), in rows or columns from the start corner.
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        public Corner startCorner { get; set; }
        public Axis startAxis { get; set; }
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; } = Vector2.zero;
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;

        List<RectTransform> Children()
        {
            List<RectTransform> list = new List<RectTransform>();
            foreach (Transform t in transform)
            {
                RectTransform r = t as RectTransform;
                if (r != null && r.gameObject.activeInHierarchy) list.Add(r);
            }
            return list;
        }

        public override void SetLayoutHorizontal() { Arrange(); }

        void Arrange()
        {
            RectTransform me = transform as RectTransform;
            List<RectTransform> kids = Children();
            if (me == null || kids.Count == 0) return;
            Rect r = me.rect;
            int cols, rows;
            if (constraint == Constraint.FixedColumnCount) { cols = Math.Max(1, constraintCount); rows = (kids.Count + cols - 1) / cols; }
            else if (constraint == Constraint.FixedRowCount) { rows = Math.Max(1, constraintCount); cols = (kids.Count + rows - 1) / rows; }
            else
            {
                cols = Math.Max(1, Mathf.FloorToInt((r.width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
                rows = (kids.Count + cols - 1) / cols;
            }
            for (int i = 0; i < kids.Count; i++)
            {
                int cx, cy;
                if (startAxis == Axis.Horizontal) { cx = i % cols; cy = i / cols; }
                else { cy = i % rows; cx = i / rows; }
                if (startCorner == Corner.UpperRight || startCorner == Corner.LowerRight) cx = cols - 1 - cx;
                if (startCorner == Corner.LowerLeft || startCorner == Corner.LowerRight) cy = rows - 1 - cy;
                RectTransform k = kids[i];
                k.anchorMin = new Vector2(0f, 1f);
                k.anchorMax = new Vector2(0f, 1f);
                k.sizeDelta = cellSize;
                float x = padding.left + cx * (cellSize.x + spacing.x) + cellSize.x * k.pivot.x;
                float y = padding.top + cy * (cellSize.y + spacing.y) + cellSize.y * (1f - k.pivot.y);
                k.anchoredPosition = new Vector2(x, -y);
            }
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }

        /// <summary>
        /// Only stored in this stub. In constant pixel size mode, Unity applies this value to the
        /// Canvas's scaleFactor, which Text.pixelsPerUnit reads.
        /// </summary>
        public float scaleFactor { get; set; } = 1f;
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public override Camera eventCamera
        {
            get
            {
                Canvas c = GetComponent<Canvas>();
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay) return null;
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        // The graphics of the canvas whose rectangles hold the pointer, the front-most (last drawn) first.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null) return;
            List<Graphic> hit = new List<Graphic>();
            foreach (Graphic g in canvas.GetComponentsInChildren<Graphic>())
            {
                if (!g.raycastTarget || !g.IsActive() || g.rectTransform == null) continue;
                if (RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, eventCamera) && g.Raycast(eventData.position, eventCamera))
                    hit.Add(g);
            }
            for (int i = hit.Count - 1; i >= 0; i--)
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = hit[i].gameObject,
                    module = this,
                    distance = 0f,
                    screenPosition = eventData.position,
                    index = resultAppendList.Count,
                    depth = i,
                    sortingOrder = canvas.sortingOrder
                });
        }
    }

    public class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
        public bool useGraphicAlpha { get; set; } = true;
    }

    public class Outline : Shadow
    {
    }
}
