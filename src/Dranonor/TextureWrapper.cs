using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// A texture with the uri it was fetched by (a bundle id, or empty for a default texture or one
    /// taken from a renderer's own material) and its hash, the key MatManager dedupes textures by.
    /// A placeholder wrapper has no texture and a hash that names what it waits for.
    /// </summary>
    public class TextureWrapper
    {
        public Texture texture;
        public string uri;
        public string hash;

        public TextureWrapper(Texture tex, string uri)
        {
            this.texture = tex;
            this.uri = uri == null ? string.Empty : uri;
            this.hash = GetTextureHash(tex);
        }

        /// <summary>
        /// Bundle textures are named after the MD5 of their content (BundleLibrary.ProcessMaterial)
        /// and image textures after their bundle id, so the name and size identify the content. An
        /// unnamed texture is told apart by its instance. A null texture gives an empty hash, the
        /// shader config's default for a texture property.
        /// </summary>
        public static string GetTextureHash(Texture tex)
        {
            if (tex == null)
            {
                return string.Empty;
            }
            string key;
            if (string.IsNullOrEmpty(tex.name))
            {
                key = "#" + tex.GetInstanceID();
            }
            else
            {
                key = tex.name;
            }
            return MD5Hasher.GetMd5Hash(key + ":" + tex.width + "x" + tex.height);
        }
    }
}
