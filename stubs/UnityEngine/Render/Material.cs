// Stand-in for the Unity engine: Material and Shader, data holders that keep what is set on them; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        Shader(string name) { this.name = name; }

        // No shader sources ship with the headless player: every name finds a shader of that name.
        public static Shader Find(string name)
        {
            if (name == null) return null;
            lock (s_Shaders)
            {
                Shader s;
                // A name no shader has gets a new shader here, where Unity's Shader.Find gives
                // null.
                if (!s_Shaders.TryGetValue(name, out s)) { s = new Shader(name); s_Shaders[name] = s; }
                return s;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                int id;
                if (!s_Ids.TryGetValue(name, out id))
                {
                    id = s_Ids.Count + 1;
                    s_Ids[name] = id;
                    s_Names[id] = name;
                }
                return id;
            }
        }

        /// <summary>
        /// The queue is guessed from the name alone, 3000 when it contains "Transparent" in any
        /// case and 2000 otherwise, whereas Unity takes it from the Queue tag of the shader.
        /// </summary>
        public int renderQueue { get { return name != null && name.IndexOf("Transparent", StringComparison.OrdinalIgnoreCase) >= 0 ? 3000 : 2000; } }
    }

    public class Material : Object
    {
        Dictionary<int, Color> m_Colors = new Dictionary<int, Color>();
        Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        Dictionary<int, Vector4> m_Vectors = new Dictionary<int, Vector4>();
        Dictionary<int, Texture> m_Textures = new Dictionary<int, Texture>();
        Dictionary<int, Vector2> m_Scales = new Dictionary<int, Vector2>();
        Dictionary<int, Vector2> m_Offsets = new Dictionary<int, Vector2>();
        Dictionary<int, Matrix4x4> m_Matrices = new Dictionary<int, Matrix4x4>();
        Dictionary<string, string> m_Tags = new Dictionary<string, string>();
        List<string> m_Keywords = new List<string>();
        int m_RenderQueue = -1;
        Shader m_Shader;

        // What every shader of the player is taken to declare, besides what is set.
        static readonly int s_ColorId = Shader.PropertyToID("_Color");
        static readonly int s_MainTexId = Shader.PropertyToID("_MainTex");

        public Material(Shader shader)
        {
            m_Shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

        public Color color { get { return GetColor(s_ColorId); } set { SetColor(s_ColorId, value); } }
        public Texture mainTexture { get { return GetTexture(s_MainTexId); } set { SetTexture(s_MainTexId, value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale(s_MainTexId); } set { SetTextureScale(s_MainTexId, value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset(s_MainTexId); } set { SetTextureOffset(s_MainTexId, value); } }

        public int renderQueue
        {
            get { return m_RenderQueue >= 0 ? m_RenderQueue : (m_Shader != null ? m_Shader.renderQueue : 2000); }
            set { m_RenderQueue = value; }
        }

        public void EnableKeyword(string keyword) { if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }

        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        public bool HasProperty(int nameID)
        {
            // _Color and _MainTex count as present for any shader, and other names only once a
            // value is set on this material; Unity answers from the properties the shader
            // declares.
            return nameID == s_ColorId || nameID == s_MainTexId || m_Colors.ContainsKey(nameID) || m_Floats.ContainsKey(nameID)
                || m_Vectors.ContainsKey(nameID) || m_Textures.ContainsKey(nameID) || m_Matrices.ContainsKey(nameID);
        }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_Colors[nameID] = value; m_Vectors[nameID] = new Vector4(value.r, value.g, value.b, value.a); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID)
        {
            Color c;
            if (m_Colors.TryGetValue(nameID, out c)) return c;
            Vector4 v;
            if (m_Vectors.TryGetValue(nameID, out v)) return new Color(v.x, v.y, v.z, v.w);
            return nameID == s_ColorId ? Color.white : new Color(0f, 0f, 0f, 0f);
        }

        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_Vectors[nameID] = value; m_Colors[nameID] = new Color(value.x, value.y, value.z, value.w); }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID)
        {
            Vector4 v;
            if (m_Vectors.TryGetValue(nameID, out v)) return v;
            Color c = GetColor(nameID);
            return new Vector4(c.r, c.g, c.b, c.a);
        }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_Floats[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { float f; return m_Floats.TryGetValue(nameID, out f) ? f : 0f; }

        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_Textures[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { Texture t; return m_Textures.TryGetValue(nameID, out t) ? t : null; }

        public void SetTextureScale(string name, Vector2 value) { SetTextureScale(Shader.PropertyToID(name), value); }
        public void SetTextureScale(int nameID, Vector2 value) { m_Scales[nameID] = value; }
        public Vector2 GetTextureScale(string name) { return GetTextureScale(Shader.PropertyToID(name)); }
        public Vector2 GetTextureScale(int nameID) { Vector2 v; return m_Scales.TryGetValue(nameID, out v) ? v : Vector2.one; }

        public void SetTextureOffset(string name, Vector2 value) { SetTextureOffset(Shader.PropertyToID(name), value); }
        public void SetTextureOffset(int nameID, Vector2 value) { m_Offsets[nameID] = value; }
        public Vector2 GetTextureOffset(string name) { return GetTextureOffset(Shader.PropertyToID(name)); }
        public Vector2 GetTextureOffset(int nameID) { Vector2 v; return m_Offsets.TryGetValue(nameID, out v) ? v : Vector2.zero; }

        public string GetTag(string tag, bool searchFallbacks) { return GetTag(tag, searchFallbacks, ""); }
        /// <summary>
        /// Nothing in this class adds a tag, so the default value comes back and searchFallbacks is
        /// ignored, whereas Unity reads the tag from the shader's subshaders and can search its
        /// fallbacks.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks, string defaultValue) { string v; return m_Tags.TryGetValue(tag, out v) ? v : defaultValue; }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) throw new ArgumentNullException("mat");
            m_Colors = new Dictionary<int, Color>(mat.m_Colors);
            m_Floats = new Dictionary<int, float>(mat.m_Floats);
            m_Vectors = new Dictionary<int, Vector4>(mat.m_Vectors);
            m_Textures = new Dictionary<int, Texture>(mat.m_Textures);
            m_Scales = new Dictionary<int, Vector2>(mat.m_Scales);
            m_Offsets = new Dictionary<int, Vector2>(mat.m_Offsets);
            m_Matrices = new Dictionary<int, Matrix4x4>(mat.m_Matrices);
            m_Tags = new Dictionary<string, string>(mat.m_Tags);
            m_Keywords = new List<string>(mat.m_Keywords);
            m_RenderQueue = mat.m_RenderQueue;
        }

        internal override void OnCloned(Object original)
        {
            CopyPropertiesFromMaterial((Material)original);
        }

        // Interpolates the colors and floats that both materials hold.
        public void Lerp(Material start, Material end, float t)
        {
            foreach (KeyValuePair<int, Color> kv in start.m_Colors)
            {
                Color e;
                if (end.m_Colors.TryGetValue(kv.Key, out e)) SetColor(kv.Key, Color.Lerp(kv.Value, e, t));
            }
            foreach (KeyValuePair<int, float> kv in start.m_Floats)
            {
                float e;
                if (end.m_Floats.TryGetValue(kv.Key, out e)) SetFloat(kv.Key, Mathf.Lerp(kv.Value, e, t));
            }
        }
    }
}
