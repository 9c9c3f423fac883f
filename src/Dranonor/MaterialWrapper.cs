using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Dranonor
{
    /// <summary>
    /// A material with the values of its registered shader properties (props) and its hash, the key
    /// MatManager dedupes materials by. Every Set* call writes both the material and props; the
    /// hash is only renewed by UpdateHash (or MatManager.UpdateUMaterial), so callers rehash once
    /// after a batch of changes.
    /// </summary>
    public class MaterialWrapper
    {
        /// <summary>
        /// The Standard shader's blend modes, in the order of its _Mode values.
        /// </summary>
        public enum RenderingMode
        {
            Opaque,
            Cutout,
            Fade,
            Transparent
        }

        public string hash;
        public string shaderName = string.Empty;
        public List<MatPropertyWrapper> props = new List<MatPropertyWrapper>();

        private Material material;

        public MaterialWrapper(Material mat)
        {
            material = mat;
            if (mat != null && mat.shader != null)
            {
                shaderName = mat.shader.name;
            }
        }

        public Material GetMaterial()
        {
            return material;
        }

        /// <summary>
        /// Reads every property that the shader config registers for the material's shader, and
        /// registers its textures with MatManager. False for a null material or an unregistered
        /// shader, which MatManager cannot hash.
        /// </summary>
        public bool InitAllProperty()
        {
            if (material == null || MatManager.Instance == null)
            {
                return false;
            }
            shaderName = material.shader != null ? material.shader.name : string.Empty;
            List<MatPropertyWrapper> refProps = MatManager.Instance.FindShader(shaderName);
            if (refProps == null)
            {
                return false;
            }

            props.Clear();
            for (int i = 0; i < refProps.Count; i++)
            {
                MatPropertyWrapper refProp = refProps[i];
                object value = refProp.Value;
                if (material.HasProperty(refProp.name))
                {
                    switch (refProp.type)
                    {
                        case (int)MpType.COLOR:
                            value = material.GetColor(refProp.name);
                            break;
                        case (int)MpType.VECTOR:
                            value = material.GetVector(refProp.name);
                            break;
                        case (int)MpType.FLOAT:
                        case (int)MpType.RANGE:
                            value = material.GetFloat(refProp.name);
                            break;
                        case (int)MpType.TEX:
                            Texture tex = material.GetTexture(refProp.name);
                            if (tex == null)
                            {
                                value = string.Empty;
                            }
                            else
                            {
                                TextureWrapper uTex = MatManager.Instance.FindTexture(tex);
                                if (uTex == null)
                                {
                                    uTex = MatManager.Instance.AddTexture(tex, string.Empty);
                                }
                                value = uTex.hash;
                            }
                            break;
                    }
                }
                props.Add(new MatPropertyWrapper(refProp.index, refProp.name, refProp.type, value));
            }

            UpdateHash();
            return !string.IsNullOrEmpty(hash);
        }

        /// <summary>
        /// A registered shader is hashed by MatManager from its property values. Otherwise the
        /// material can only be told apart by its instance.
        /// </summary>
        public void UpdateHash()
        {
            string newHash = null;
            if (material != null && MatManager.Instance != null && MatManager.Instance.FindShader(shaderName) != null)
            {
                newHash = MatManager.Instance.GetMaterialHash(material);
            }
            if (string.IsNullOrEmpty(newHash))
            {
                string key = shaderName + "#" + (material == null ? 0 : material.GetInstanceID());
                newHash = MD5Hasher.GetMd5Hash(key);
            }
            hash = newHash;
        }

        #region Set properties

        public void SetColor(string name, Color color)
        {
            if (material != null)
            {
                material.SetColor(name, color);
            }
            SetPropValue(name, (int)MpType.COLOR, color);
        }

        public void SetVector(string name, Vector4 vtr)
        {
            if (material != null)
            {
                material.SetVector(name, vtr);
            }
            SetPropValue(name, (int)MpType.VECTOR, vtr);
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(name, (int)MpType.FLOAT, value);
        }

        private void SetFloat(string name, int type, float value)
        {
            if (material != null)
            {
                material.SetFloat(name, value);
            }
            SetPropValue(name, type, value);
        }

        /// <summary>
        /// The property's value becomes the wrapper's hash, which for a placeholder names the
        /// texture it waits for.
        /// </summary>
        public void SetTexture(string name, TextureWrapper tex)
        {
            if (material != null)
            {
                material.SetTexture(name, tex == null ? null : tex.texture);
            }
            SetPropValue(name, (int)MpType.TEX, tex == null ? string.Empty : tex.hash);
        }

        /// <summary>
        /// Sets a property by its type code: a Color, a Vector4, a number, or a TextureWrapper (or
        /// Texture) for a texture.
        /// </summary>
        public void SetProperty(string name, int type, object value)
        {
            switch (type)
            {
                case (int)MpType.COLOR:
                    SetColor(name, (Color)value);
                    break;
                case (int)MpType.VECTOR:
                    SetVector(name, (Vector4)value);
                    break;
                case (int)MpType.FLOAT:
                case (int)MpType.RANGE:
                    SetFloat(name, type, Convert.ToSingle(value));
                    break;
                case (int)MpType.TEX:
                    TextureWrapper uTex = value as TextureWrapper;
                    if (uTex == null && value is Texture)
                    {
                        uTex = MatManager.Instance != null ? MatManager.Instance.AddTexture((Texture)value, string.Empty) : new TextureWrapper((Texture)value, string.Empty);
                    }
                    SetTexture(name, uTex);
                    break;
            }
        }

        /// <summary>
        /// Sets up the Standard shader's blend state for the mode, as its inspector does, and
        /// records _Mode.
        /// </summary>
        public void SetMaterialRenderingMode(RenderingMode mode)
        {
            switch (mode)
            {
                case RenderingMode.Opaque:
                    SetBlend(BlendMode.One, BlendMode.Zero, 1, null, -1);
                    break;
                case RenderingMode.Cutout:
                    SetBlend(BlendMode.One, BlendMode.Zero, 1, "_ALPHATEST_ON", 2450);
                    break;
                case RenderingMode.Fade:
                    SetBlend(BlendMode.SrcAlpha, BlendMode.OneMinusSrcAlpha, 0, "_ALPHABLEND_ON", 3000);
                    break;
                case RenderingMode.Transparent:
                    SetBlend(BlendMode.One, BlendMode.OneMinusSrcAlpha, 0, "_ALPHAPREMULTIPLY_ON", 3000);
                    break;
            }
            SetFloat("_Mode", (float)(int)mode);
        }

        /// <summary>
        /// Of the three alpha keywords only keyword (if any) stays on.
        /// </summary>
        private void SetBlend(BlendMode src, BlendMode dst, int zWrite, string keyword, int renderQueue)
        {
            if (material == null)
            {
                return;
            }
            material.SetInt("_SrcBlend", (int)src);
            material.SetInt("_DstBlend", (int)dst);
            material.SetInt("_ZWrite", zWrite);
            foreach (string k in new string[] { "_ALPHATEST_ON", "_ALPHABLEND_ON", "_ALPHAPREMULTIPLY_ON" })
            {
                if (k == keyword)
                {
                    material.EnableKeyword(k);
                }
                else
                {
                    material.DisableKeyword(k);
                }
            }
            material.renderQueue = renderQueue;
        }

        /// <summary>
        /// Updates the entry for name, keeping its type code, or adds one at the end.
        /// </summary>
        private void SetPropValue(string name, int type, object value)
        {
            for (int i = 0; i < props.Count; i++)
            {
                if (props[i].name == name)
                {
                    props[i].Value = value;
                    return;
                }
            }
            props.Add(new MatPropertyWrapper(props.Count, name, type, value));
        }

        #endregion
    }
}
