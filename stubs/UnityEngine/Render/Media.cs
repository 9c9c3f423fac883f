// Stand-in for the Unity engine: sprites, text assets, fonts, 3D text, audio and animators, kept as data;
// nothing is drawn or heard. Animators keep the clock of the clip they play.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        public Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(rect.width, rect.height) / pixelsPerUnit;
                Vector2 c = (new Vector2(rect.width * 0.5f, rect.height * 0.5f) - pivot) / pixelsPerUnit;
                return new Bounds(new Vector3(c.x, c.y, 0f), new Vector3(size.x, size.y, 0.2f));
            }
        }

        // pivot is given relative to the rectangle (0..1); the sprite keeps it in pixels, as the engine does.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) return null;
            Sprite s = new Sprite();
            s.texture = texture;
            s.rect = rect;
            s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.pixelsPerUnit = pixelsPerUnit;
            s.name = texture.name;
            return s;
        }
    }

    public class TextAsset : Object
    {
        byte[] m_Bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes, string name) { m_Bytes = bytes ?? new byte[0]; this.name = name; }

        public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
        public byte[] bytes { get { return (byte[])m_Bytes.Clone(); } }
        public override string ToString() { return text; }
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }

        public string[] fontNames { get; set; } = new string[0];
        public int fontSize { get; private set; } = 16;
        /// <summary>
        /// Fixed to true in this stub; Unity reports false for a font imported without dynamic
        /// characters.
        /// </summary>
        public bool dynamic { get { return true; } }
        public Material material { get; set; }
        /// <summary>
        /// Estimated from the size in this stub; Unity takes the line height from the font's own
        /// metrics.
        /// </summary>
        public int lineHeight { get { return Mathf.CeilToInt(fontSize * 1.15f); } }

        public static Font CreateDynamicFontFromOSFont(string fontname, int size)
        {
            return CreateDynamicFontFromOSFont(new[] { fontname }, size);
        }

        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size)
        {
            Font f = new Font(fontnames != null && fontnames.Length > 0 ? fontnames[0] : "");
            f.fontNames = fontnames ?? new string[0];
            f.fontSize = size;
            return f;
        }

        // The advance of one character at a size, in pixels: wide (CJK) characters take a full em, others about half.
        internal static float Advance(char c, int size)
        {
            if (c >= 0x2E80) return size;
            if (c == ' ') return size * 0.28f;
            return size * 0.55f;
        }
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum TextAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "Hello World";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public float characterSize { get; set; } = 1f;
        public float lineSpacing { get; set; } = 1f;
        public float offsetZ { get; set; }
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
        public bool richText { get; set; } = true;
        public Color color { get; set; } = Color.white;
    }

    public sealed class AudioClip : Object
    {
        internal byte[] m_Data = new byte[0];

        AudioClip() { }

        internal static AudioClip FromBytes(byte[] data, string name)
        {
            AudioClip c = new AudioClip();
            c.m_Data = data ?? new byte[0];
            c.name = name;
            c.ReadWavHeader();
            return c;
        }

        public float length { get { return frequency > 0 && channels > 0 ? (float)samples / frequency : 0f; } }
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        // Reads the format of a RIFF/WAVE file; other formats keep their bytes and report no length.
        void ReadWavHeader()
        {
            byte[] d = m_Data;
            if (d.Length < 44 || d[0] != 'R' || d[1] != 'I' || d[2] != 'F' || d[3] != 'F' || d[8] != 'W' || d[9] != 'A') return;
            int pos = 12, bits = 16;
            while (pos + 8 <= d.Length)
            {
                string id = Encoding.ASCII.GetString(d, pos, 4);
                int len = BitConverter.ToInt32(d, pos + 4);
                if (id == "fmt " && pos + 24 <= d.Length)
                {
                    channels = BitConverter.ToInt16(d, pos + 10);
                    frequency = BitConverter.ToInt32(d, pos + 12);
                    bits = BitConverter.ToInt16(d, pos + 22);
                }
                else if (id == "data" && channels > 0 && bits > 0)
                {
                    samples = Math.Min(len, d.Length - pos - 8) / (channels * bits / 8);
                    return;
                }
                if (len < 0) return;
                pos += 8 + len + (len & 1);
            }
        }
    }

    // Kept as data with a clock: a clip counts as playing for its length from Play.
    public sealed class AudioSource : Behaviour
    {
        float m_Start = -1f;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        /// <summary>
        /// In this stub it keeps growing from Play, past the clip's end, and ignores pitch; Unity
        /// reports the play position inside the clip.
        /// </summary>
        public float time { get { return m_Start < 0f ? 0f : Time.time - m_Start; } }

        public bool isPlaying
        {
            get
            {
                if (m_Start < 0f || clip == null) return false;
                return loop || Time.time - m_Start < clip.length;
            }
        }

        public void Play() { m_Start = Time.time; }
        /// <summary>
        /// The delay is ignored in this stub, which starts at once; Unity waits that many samples
        /// first.
        /// </summary>
        public void Play(ulong delay) { m_Start = Time.time; }
        public void Stop() { m_Start = -1f; }
        /// <summary>
        /// Rewinds like Stop in this stub; Unity keeps the position so that UnPause resumes from
        /// it.
        /// </summary>
        public void Pause() { m_Start = -1f; }
    }

    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public bool isLooping { get { return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong; } }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal float m_Length;
        internal float m_NormalizedTime;
        internal bool m_Loop;

        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public bool loop { get { return m_Loop; } }
        /// <summary>
        /// Fixed to 1 in this stub; Unity reports the speed set on the state.
        /// </summary>
        public float speed { get { return 1f; } }
    }

    public class Animator : Behaviour
    {
        string m_State;
        float m_StateTime;
        float m_LastTime = -1f;
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;

        /// <summary>
        /// Unlike Unity's fixed hash, string.GetHashCode can give other values in each run on
        /// runtimes that randomize string hashes, so keep no hash across runs.
        /// </summary>
        public static int StringToHash(string name) { return (name ?? "").GetHashCode(); }

        AnimationClip Clip(string name)
        {
            if (runtimeAnimatorController == null || name == null) return null;
            foreach (AnimationClip c in runtimeAnimatorController.animationClips)
                if (c != null && c.name == name) return c;
            return null;
        }

        // The state's clock advances with the engine's time, scaled by speed, while the animator is enabled.
        void Advance()
        {
            float now = Time.time;
            if (m_LastTime >= 0f && enabled) m_StateTime += (now - m_LastTime) * speed;
            m_LastTime = now;
        }

        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
        /// <summary>
        /// The layer is ignored, and an unknown state name is still taken, with a one-second clock;
        /// Unity warns and leaves the state as it is.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            Advance();
            m_State = stateName;
            AnimationClip c = Clip(stateName);
            m_StateTime = (c != null ? c.length : 1f) * (float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
        }

        /// <summary>
        /// The transition time is ignored: the state switches at once from its start, where Unity
        /// blends over that time.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) { Play(stateName, -1, 0f); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { Play(stateName, layer, 0f); }

        public void Stop() { Advance(); m_State = null; m_StateTime = 0f; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Advance();
            AnimationClip c = Clip(m_State);
            float len = c != null ? c.length : 1f;
            return new AnimatorStateInfo
            {
                m_Length = len,
                m_NormalizedTime = len > 0f ? m_StateTime / len : 0f,
                m_Loop = c != null && c.isLooping
            };
        }

        public void SetFloat(string name, float value) { m_Floats[StringToHash(name)] = value; }
        public float GetFloat(string name) { float v; return m_Floats.TryGetValue(StringToHash(name), out v) ? v : 0f; }
    }
}
