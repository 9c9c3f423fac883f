using System;
using System.Globalization;
using UnityEngine;

namespace GallaTo
{
    /// <summary>
    /// IMGUI colour picker drawn inside a panel (MaterialPanel). Its square rect holds a
    /// saturation/value field with a hue strip on its right and, along the bottom, the old and the
    /// new colour side by side with the new colour's hex text. A press on the field or the strip
    /// starts a drag that Update follows while the button is held; every change sets newColor and
    /// raises OnChangeColor. Alpha is kept from the assigned colour.
    /// </summary>
    public class ColorPicker
    {
        public event Action<Color> OnChangeColor;

        /// <summary>
        /// The colour before the edit, shown beside the new one. Set by the owner.
        /// </summary>
        public Color oldColor = Color.white;

        /// <summary>
        /// The colour picked so far.
        /// </summary>
        public Color newColor = Color.white;

        const float HueWidth = 20;
        const float Gap = 6;
        const float BottomHeight = 24;
        const int FieldSize = 64;
        const int HueSize = 128;

        private enum DragMode { None, Field, Hue }

        private Rect rect;
        private Rect fieldRect;
        private Rect hueRect;
        private Rect oldRect;
        private Rect newRect;
        private Rect hexRect;

        private float hue = 0;
        private float saturation = 0;
        private float value = 1;
        private DragMode drag = DragMode.None;
        private string hexText = "FFFFFF";

        private Texture2D fieldTex;
        private Texture2D hueTex;
        private Texture2D oldTex;
        private Texture2D newTex;
        private Texture2D markerTex;
        private float fieldTexHue = -1;

        public void Setup(Rect rect)
        {
            hueTex = new Texture2D(1, HueSize);
            hueTex.wrapMode = TextureWrapMode.Clamp;
            Color[] hues = new Color[HueSize];
            for (int i = 0; i < HueSize; i++)
            {
                hues[i] = HSVToRGB((float)i / (HueSize - 1), 1, 1);
            }
            hueTex.SetPixels(hues);
            hueTex.Apply();

            fieldTex = new Texture2D(FieldSize, FieldSize);
            fieldTex.wrapMode = TextureWrapMode.Clamp;
            oldTex = SolidTexture(oldColor);
            newTex = SolidTexture(newColor);
            markerTex = SolidTexture(Color.white);

            ResetRect(rect);
            AssignColor(newColor);
        }

        /// <summary>
        /// Moves the picker to rect (panel coordinates). The parts are laid out again.
        /// </summary>
        public void ResetRect(Rect rect)
        {
            this.rect = rect;
            float fieldHeight = Mathf.Max(0, rect.height - BottomHeight - Gap);
            float fieldWidth = Mathf.Max(0, rect.width - HueWidth - Gap);
            fieldRect = new Rect(rect.x, rect.y, fieldWidth, fieldHeight);
            hueRect = new Rect(rect.x + fieldWidth + Gap, rect.y, HueWidth, fieldHeight);
            float bottom = rect.y + fieldHeight + Gap;
            oldRect = new Rect(rect.x, bottom, BottomHeight * 1.5f, BottomHeight);
            newRect = new Rect(oldRect.xMax, bottom, BottomHeight * 1.5f, BottomHeight);
            hexRect = new Rect(newRect.xMax + Gap, bottom, Mathf.Max(0, rect.xMax - newRect.xMax - Gap), BottomHeight);
        }

        /// <summary>
        /// Shows c as the current colour without raising OnChangeColor.
        /// </summary>
        public void AssignColor(Color c)
        {
            newColor = c;
            RGBToHSV(c, out hue, out saturation, out value);
            hexText = ToHex(c);
            drag = DragMode.None;
        }

        /// <summary>
        /// Draws the picker in panel coordinates. mouseDown is this frame's press of the left
        /// button; blocked means the press belongs to something drawn over the picker (an open
        /// dropdown), so it starts no drag.
        /// </summary>
        public void DrawGUI(bool mouseDown, bool blocked)
        {
            if (fieldTex == null)
            {
                Setup(rect);
            }

            if (mouseDown && !blocked && Event.current != null)
            {
                Vector2 mouse = Event.current.mousePosition;
                if (fieldRect.Contains(mouse))
                {
                    drag = DragMode.Field;
                    PickAt(mouse);
                }
                else if (hueRect.Contains(mouse))
                {
                    drag = DragMode.Hue;
                    PickAt(mouse);
                }
            }

            UpdateTextures();
            GUI.DrawTexture(fieldRect, fieldTex);
            GUI.DrawTexture(hueRect, hueTex);

            // Markers: a small square at the picked saturation/value and a line at the hue.
            float mx = fieldRect.x + saturation * fieldRect.width;
            float my = fieldRect.y + (1 - value) * fieldRect.height;
            GUI.DrawTexture(new Rect(mx - 3, my - 3, 6, 6), markerTex);
            float hy = hueRect.y + (1 - hue) * hueRect.height;
            GUI.DrawTexture(new Rect(hueRect.x - 2, hy - 1, hueRect.width + 4, 2), markerTex);

            GUI.DrawTexture(oldRect, oldTex);
            GUI.DrawTexture(newRect, newTex);

            string typedHex = GUI.TextField(hexRect, hexText, 8);
            if (typedHex != hexText)
            {
                hexText = typedHex;
                Color c;
                if (TryParseHex(typedHex, newColor.a, out c))
                {
                    RGBToHSV(c, out hue, out saturation, out value);
                    SetColor(c);
                }
            }
        }

        /// <summary>
        /// Follows a drag begun in DrawGUI. mousePos is the mouse in panel coordinates.
        /// </summary>
        public void Update(Vector2 mousePos)
        {
            if (drag == DragMode.None)
            {
                return;
            }
            if (!Input.GetMouseButton(0))
            {
                drag = DragMode.None;
                return;
            }
            PickAt(mousePos);
        }

        private void PickAt(Vector2 pos)
        {
            if (drag == DragMode.Field)
            {
                saturation = fieldRect.width > 0 ? Mathf.Clamp01((pos.x - fieldRect.x) / fieldRect.width) : 0;
                value = fieldRect.height > 0 ? 1 - Mathf.Clamp01((pos.y - fieldRect.y) / fieldRect.height) : 1;
            }
            else if (drag == DragMode.Hue)
            {
                hue = hueRect.height > 0 ? 1 - Mathf.Clamp01((pos.y - hueRect.y) / hueRect.height) : 0;
            }
            else
            {
                return;
            }
            Color c = HSVToRGB(hue, saturation, value);
            c.a = newColor.a;
            hexText = ToHex(c);
            SetColor(c);
        }

        private void SetColor(Color c)
        {
            if (c == newColor)
            {
                return;
            }
            newColor = c;
            if (OnChangeColor != null)
            {
                OnChangeColor(c);
            }
        }

        private void UpdateTextures()
        {
            if (fieldTexHue != hue)
            {
                fieldTexHue = hue;
                Color[] pixels = new Color[FieldSize * FieldSize];
                for (int y = 0; y < FieldSize; y++)
                {
                    for (int x = 0; x < FieldSize; x++)
                    {
                        pixels[y * FieldSize + x] = HSVToRGB(hue, (float)x / (FieldSize - 1), (float)y / (FieldSize - 1));
                    }
                }
                fieldTex.SetPixels(pixels);
                fieldTex.Apply();
            }
            FillTexture(oldTex, oldColor);
            FillTexture(newTex, newColor);
        }

        private static Texture2D SolidTexture(Color c)
        {
            Texture2D tex = new Texture2D(1, 1);
            FillTexture(tex, c);
            return tex;
        }

        private static void FillTexture(Texture2D tex, Color c)
        {
            if (tex.GetPixel(0, 0) != c)
            {
                tex.SetPixel(0, 0, c);
                tex.Apply();
            }
        }

        #region Colour conversion

        /// <summary>
        /// h, s and v from 0 to 1.
        /// </summary>
        private static Color HSVToRGB(float h, float s, float v)
        {
            h = Mathf.Repeat(h, 1) * 6;
            int sector = Mathf.FloorToInt(h) % 6;
            float f = h - Mathf.Floor(h);
            float p = v * (1 - s);
            float q = v * (1 - s * f);
            float t = v * (1 - s * (1 - f));
            switch (sector)
            {
                case 0: return new Color(v, t, p);
                case 1: return new Color(q, v, p);
                case 2: return new Color(p, v, t);
                case 3: return new Color(p, q, v);
                case 4: return new Color(t, p, v);
                default: return new Color(v, p, q);
            }
        }

        private static void RGBToHSV(Color c, out float h, out float s, out float v)
        {
            float max = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
            float min = Mathf.Min(c.r, Mathf.Min(c.g, c.b));
            float delta = max - min;
            v = max;
            s = max > 0 ? delta / max : 0;
            if (delta <= 0)
            {
                h = 0;
                return;
            }
            if (max == c.r)
            {
                h = (c.g - c.b) / delta;
            }
            else if (max == c.g)
            {
                h = 2 + (c.b - c.r) / delta;
            }
            else
            {
                h = 4 + (c.r - c.g) / delta;
            }
            h = Mathf.Repeat(h / 6, 1);
        }

        private static string ToHex(Color c)
        {
            return ToByte(c.r).ToString("X2") + ToByte(c.g).ToString("X2") + ToByte(c.b).ToString("X2");
        }

        private static int ToByte(float f)
        {
            return Mathf.Clamp(Mathf.RoundToInt(f * 255), 0, 255);
        }

        /// <summary>
        /// "RRGGBB" or "RRGGBBAA", with or without '#'. Alpha is kept when not given.
        /// </summary>
        private static bool TryParseHex(string text, float alpha, out Color c)
        {
            c = Color.white;
            string hex = text.Trim().TrimStart('#');
            if (hex.Length != 6 && hex.Length != 8)
            {
                return false;
            }
            uint n;
            if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out n))
            {
                return false;
            }
            if (hex.Length == 6)
            {
                c = new Color(((n >> 16) & 0xFF) / 255f, ((n >> 8) & 0xFF) / 255f, (n & 0xFF) / 255f, alpha);
            }
            else
            {
                c = new Color(((n >> 24) & 0xFF) / 255f, ((n >> 16) & 0xFF) / 255f, ((n >> 8) & 0xFF) / 255f, (n & 0xFF) / 255f);
            }
            return true;
        }

        #endregion
    }
}
