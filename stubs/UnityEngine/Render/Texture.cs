// Stand-in for the Unity engine: textures, data holders that keep their size, pixels and loaded bytes; nothing is drawn.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RHalf = 15,
        RGHalf = 16,
        RGBAHalf = 17,
        RFloat = 18,
        RGFloat = 19,
        RGBAFloat = 20,
        PVRTC_RGB2 = 30,
        PVRTC_RGBA2 = 31,
        PVRTC_RGB4 = 32,
        PVRTC_RGBA4 = 33,
        ETC_RGB4 = 34,
        ATC_RGB4 = 35,
        ATC_RGBA8 = 36,
        ETC2_RGB = 45,
        ETC2_RGBA8 = 47
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Default = 7,
        ARGBFloat = 11,
        DefaultHDR = 9
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        protected Texture() { }

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] m_Pixels;          // null until a pixel is set: a blank (clear) texture
        byte[] m_Loaded;           // the image bytes given to LoadImage, while the pixels are untouched
        TextureFormat m_Format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must not be negative");
            m_Width = width;
            m_Height = height;
            m_Format = textureFormat;
        }

        public TextureFormat format { get { return m_Format; } }

        static Texture2D s_White;
        public static Texture2D whiteTexture { get { if (s_White == null) { s_White = new Texture2D(4, 4); s_White.Fill(Color.white); } return s_White; } }

        void Fill(Color c)
        {
            Color[] p = Pixels();
            for (int i = 0; i < p.Length; i++) p[i] = c;
        }

        Color[] Pixels()
        {
            if (m_Pixels == null || m_Pixels.Length != m_Width * m_Height) m_Pixels = new Color[m_Width * m_Height];
            m_Loaded = null;
            return m_Pixels;
        }

        Color Read(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0 || m_Pixels == null || m_Pixels.Length != m_Width * m_Height) return new Color(0f, 0f, 0f, 0f);
            x = wrapMode == TextureWrapMode.Clamp ? Mathf.Clamp(x, 0, m_Width - 1) : ((x % m_Width) + m_Width) % m_Width;
            y = wrapMode == TextureWrapMode.Clamp ? Mathf.Clamp(y, 0, m_Height - 1) : ((y % m_Height) + m_Height) % m_Height;
            return m_Pixels[y * m_Width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            Pixels()[y * m_Width + x] = color;
        }

        public Color GetPixel(int x, int y) { return Read(x, y); }

        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * m_Width - 0.5f, y = v * m_Height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            Color a = Color.Lerp(Read(x0, y0), Read(x0 + 1, y0), fx);
            Color b = Color.Lerp(Read(x0, y0 + 1), Read(x0 + 1, y0 + 1), fx);
            return Color.Lerp(a, b, fy);
        }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, m_Width, m_Height, colors); }
        /// <summary>
        /// The mip level is ignored: the colors always go to the full-size level, whereas Unity
        /// writes the given mip level.
        /// </summary>
        public void SetPixels(Color[] colors, int miplevel) { SetPixels(0, 0, m_Width, m_Height, colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException("colors");
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            Color[] p = Pixels();
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                {
                    int px = x + i, py = y + j;
                    if (px < 0 || py < 0 || px >= m_Width || py >= m_Height) continue;
                    p[py * m_Width + px] = colors[j * blockWidth + i];
                }
        }

        public Color[] GetPixels() { return GetPixels(0, 0, m_Width, m_Height); }
        /// <summary>
        /// The mip level is ignored and the full-size level is read, whereas Unity returns the
        /// pixels of the given mip level.
        /// </summary>
        public Color[] GetPixels(int miplevel) { return GetPixels(0, 0, m_Width, m_Height); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    r[j * blockWidth + i] = Read(x + i, y + j);
            return r;
        }

        public Color32[] GetPixels32()
        {
            Color[] c = GetPixels();
            Color32[] r = new Color32[c.Length];
            for (int i = 0; i < c.Length; i++) r[i] = c[i];
            return r;
        }

        /// <summary>
        /// The Apply overloads are empty here; in Unity they upload the changed pixels to the GPU,
        /// and makeNoLongerReadable drops the CPU copy so later pixel reads fail, while here the
        /// pixels stay readable.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        /// <summary>
        /// Empty here, so format keeps its value; in Unity this compresses the texture to a DXT
        /// format, which changes format.
        /// </summary>
        public void Compress(bool highQuality) { }

        public bool Resize(int width, int height)
        {
            m_Width = width; m_Height = height; m_Pixels = null; m_Loaded = null;
            return true;
        }

        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            m_Format = format;
            return Resize(width, height);
        }

        // Keeps the bytes and takes the size from the PNG or JPEG header; the pixels are not decoded (blank).
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            int w, h;
            if (data == null || !ImageCodec.ReadSize(data, out w, out h))
            {
                // Unity shows a red-question-mark 8x8 texture for data it can't read.
                m_Width = 8; m_Height = 8; m_Pixels = null; m_Loaded = null;
                return false;
            }
            m_Width = w; m_Height = h; m_Pixels = null;
            m_Loaded = (byte[])data.Clone();
            m_Format = ImageCodec.IsPng(data) ? TextureFormat.ARGB32 : TextureFormat.RGB24;
            return true;
        }

        public byte[] EncodeToJPG() { return EncodeToJPG(75); }
        public byte[] EncodeToJPG(int quality)
        {
            if (m_Loaded != null && ImageCodec.IsJpeg(m_Loaded)) return (byte[])m_Loaded.Clone();
            return ImageCodec.EncodeJpeg(m_Width, m_Height, GetPixels32(), quality);
        }

        // Copies from RenderTexture.active (or the screen); nothing is drawn, so what is read is the
        // render texture's pixels if any were kept, else black.
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            int sw = Mathf.FloorToInt(source.width), sh = Mathf.FloorToInt(source.height);
            Color[] p = Pixels();
            for (int j = 0; j < sh; j++)
                for (int i = 0; i < sw; i++)
                {
                    int x = destX + i, y = destY + j;
                    if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) continue;
                    p[y * m_Width + x] = Color.black;
                }
        }

        internal override void OnCloned(Object original)
        {
            if (m_Pixels != null) m_Pixels = (Color[])m_Pixels.Clone();
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        /// <summary>
        /// Always true here and nothing is allocated; in Unity it returns false when the render
        /// texture cannot be created.
        /// </summary>
        public bool Create() { return true; }
        /// <summary>
        /// Empty here; in Unity it frees the render texture's GPU memory.
        /// </summary>
        public void Release() { }
    }

    public sealed class Cubemap : Texture
    {
        public Cubemap(int width, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = width;
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }
        /// <summary>
        /// Empty here; in Unity it uploads the cubemap's face pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }
}
