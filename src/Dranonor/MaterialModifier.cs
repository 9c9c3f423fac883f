/*
 * Replaces the materials of placements, facades and door/window objects with copies built on
 * effectShaderName, so transparency and tint change on the copies rather than the originals. It
 * also drives frame-by-frame transparency and color animations. applyModify saves each object's
 * original material config under its ID in matHashs and builds one copy per material hash, and
 * resetModify passes that saved config to MatManager. Fade and ColorFade store a start value, an
 * end value and a duration, and Update interpolates between them through SetTransparency or
 * SetColor. Flash and ColorFlash start a new fade in the opposite direction each time the previous
 * one ends.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    public class MaterialModifier : Modifier
    {
        /// <summary>
        /// Callback invoked by StopFade with this modifier, whether the fade reached its end in
        /// Update or was stopped early.
        /// </summary>
        public delegate void FadeEndDelegate(MaterialModifier mod);
        public delegate void ColorFadeEndDelegate(MaterialModifier mod);

        /// <summary>
        /// Keyed by material hash; the value is the shared copy plus the number of renderer slots
        /// that applyModify has pointed at it.
        /// </summary>
        private Dictionary<string, KeyValuePair<Material, int>> copyMatDict = new Dictionary<string, KeyValuePair<Material, int>>();
        /// <summary>
        /// Every copy created by applyModify, across all objects. SetTransparency and SetColor walk
        /// this list, so all objects of this modifier change together.
        /// </summary>
        public List<Material> copyMatList = new List<Material>();

        /// <summary>
        /// Original material config per object ID, written by applyModify and removed by
        /// resetModify.
        /// </summary>
        private Dictionary<string, Dictionary<string, MatManager.MatConfig>> matHashs = new Dictionary<string, Dictionary<string, MatManager.MatConfig>>();

        /// <summary>
        /// Last alpha applied; UpdateModify treats 0 as unset.
        /// </summary>
        public float _transparency;
        public Color focusColor = Color.yellow;
        /// <summary>
        /// Last tint and ratio; UpdateModify treats white as unset.
        /// </summary>
        private Color _color = Color.white;
        private float _colorRatio_ = 1.0f;

        private bool _fade_actived;
        private float _fade_start;
        private float _fade_end;
        private float _fade_time;
        /// <summary>
        /// Seconds elapsed in the current fade, accumulated from Time.deltaTime in Update.
        /// </summary>
        private float _fade_curTime;
        private FadeEndDelegate FadeEndCB;
        private bool _flash_actived;
        private float _flash_start;
        private float _flash_end;
        private float _flash_time;
        /// <summary>
        /// Sign flips each time a flash leg ends; after Flash sets it to 1, the first flip gives
        /// -1, which runs the fade in reverse.
        /// </summary>
        private float _flash_dir = 1.0f;

        private bool _colorFade_actived;
        private float _colorFade_start;
        private float _colorFade_end;
        private float _colorFade_time;
        private float _colorFade_curTime;
        private ColorFadeEndDelegate ColorFadeEndCB;
        private Color _colorFade_color = Color.red;
        private bool _colorFlash_actived;
        private float _colorFlash_start;
        private float _colorFlash_end;
        private float _colorFlash_time;
        private Color _colorFlash_color = Color.red;
        private float _colorFlash_dir = 1.0f;
        /// <summary>
        /// Holds a single object whose cachedRenderers were null; a later not-ready object replaces
        /// it. Update retries it every frame.
        /// </summary>
        private BaseObject _waitInitObject;

        /// <summary>
        /// Shader used for new copies. SetColor(Color, float) acts only when this is
        /// "Custom/FocusDiffuse" or "Standard".
        /// </summary>
        public string effectShaderName = "Standard";

        protected override void applyModify(BaseObject bo)
        {
            // Only objects tagged Placement or Facade, or of the door/window class ID, are
            // modified; everything else is ignored.
            if (bo == null || (!bo.CompareTag("Placement") && !bo.CompareTag("Facade") && bo.ClsID != ObjectFactory.CLSID_DOORORWINDOW))
            {
                return;
            }

            // -- no cachedRenderers
            if (bo.cachedRenderers == null)
            {
                _waitInitObject = bo;
                return;
            }

            // -- get originals, keep for resetting
            Placement p = bo as Placement;
            // Saves the config taken before this call replaces any materials; applying to the same
            // ID again overwrites the earlier entry.
            Dictionary<string, MatManager.MatConfig> orgMats = MatManager.FillMaterialConfig(p.cachedRenderers);
            if (matHashs.ContainsKey(p.ID))
            {
                matHashs[p.ID] = orgMats;
            }
            else
            {
                matHashs.Add(p.ID, orgMats);
            }

            // -- get the materials, construct copy material dict
            
            BundleObj bundle_obj = p.GetBundleObj();
            for (int i = 0; i < p.cachedRenderers.Length; i++)
            {
                Renderer curRenderer = p.cachedRenderers[i].Render;
                // Particle renderers keep their own materials.
                if (curRenderer is ParticleSystemRenderer || curRenderer is ParticleRenderer) continue;
                List<MaterialWrapper> materials = p.cachedRenderers[i].mats;
                // Holds one slot per material. A null original leaves its slot null in the array
                // assigned below.
                Material[] copyMats = new Material[materials.Count];

                for (int j = 0; j < materials.Count; j++)
                {
                    Material originalMat = materials[j].GetMaterial();
                    string hash = materials[j].hash;

                    if (originalMat == null) continue;

                    // Slots with the same hash share one copy, even across objects, so changing
                    // that copy affects all of them.
                    if (!copyMatDict.ContainsKey(hash))
                    {
                        // -- create a copy
                        Material copyMat = new Material(Shader.Find(this.effectShaderName));
                        if (originalMat.mainTexture)
                        {
                            copyMat.mainTexture = originalMat.mainTexture;
                        }
                        Color color = Color.white;
                        if (originalMat.HasProperty("_Color"))
                        {
                            color = originalMat.color;
                        }
                        copyMat.color = color;
                        copyMat.mainTextureScale = originalMat.mainTextureScale;
                        copyMat.mainTextureOffset = originalMat.mainTextureOffset;
                        copyMat.name = originalMat.name;
                        // The use count starts at 1 for the slot that created the copy.
                        KeyValuePair<Material, int> keyValuePair = new KeyValuePair<Material, int>(copyMat, 1);
                        copyMatDict[hash] = keyValuePair;
                        copyMatList.Add(copyMat);

                        copyMats[j] = copyMat;
                    }
                    else
                    {
                        KeyValuePair<Material, int> keyValuePair = copyMatDict[hash];
                        // KeyValuePair is immutable, so the count is raised by storing a new pair
                        // with the same copy and Value + 1.
                        KeyValuePair<Material, int> keyValuePair2 = new KeyValuePair<Material, int>(keyValuePair.Key, keyValuePair.Value + 1);
                        copyMats[j] = keyValuePair2.Key;
                        copyMatDict[hash] = keyValuePair2;
                    }
                }
                // Replaces the renderer's whole shared material array with the copies.
                curRenderer.sharedMaterials = copyMats;
            }
        }

        /// <summary>
        /// Re-applies the stored transparency and tint to every copy in copyMatList. A transparency
        /// of exactly 0 or a color equal to white is skipped, even if it was set on purpose.
        /// </summary>
        public void UpdateModify()
        {
            if (this._transparency != 0)
            {
                SetTransparency(this._transparency);
            }
            if (this._color != Color.white)
            {
                SetColor(this._color, this._colorRatio_);
            }
        }


        /// <summary>
        /// Uses the same object filter as applyModify. An ID with no saved config returns early,
        /// and the entry is removed afterwards, so a second reset of the same object does nothing.
        /// </summary>
        protected override void resetModify(BaseObject bo)
        {
            if (bo == null || (!bo.CompareTag("Placement") && !bo.CompareTag("Facade") && bo.ClsID != ObjectFactory.CLSID_DOORORWINDOW))
            {
                return;
            }

            Placement p = bo as Placement;
            if (!matHashs.ContainsKey(p.ID))
                return;
            MatManager.Instance.ReadyCloneMaterial(p.cachedRenderers, matHashs[p.ID]);
            matHashs.Remove(p.ID);
        }

        public float GetTransparency()
        {
            return this._transparency;
        }
        /// <summary>
        /// Keeps each copy's RGB and changes only alpha. It also switches the copy to the Standard
        /// shader's Fade mode (_Mode 2), with alpha blending, depth writes off and render queue
        /// 3000, so alpha takes effect.
        /// </summary>
        public virtual void SetTransparency(float trans)
        {
            _transparency = trans;

            for (int i = 0; i < copyMatList.Count; i++)
            {
                Material curMat = copyMatList[i];

                Color color = curMat.color;
                color.a = _transparency;

                curMat.SetFloat("_Mode", 2f);

                curMat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                curMat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                curMat.SetInt("_ZWrite", 0);
                curMat.DisableKeyword("_ALPHATEST_ON");
                curMat.EnableKeyword("_ALPHABLEND_ON");
                curMat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                curMat.SetColor("_Color", color);
                curMat.renderQueue = 3000;
            }
        }

        #region Color
        public Color GetColor()
        {
            return this._color;
        }

        /// <summary>
        /// Overwrites the whole main color, alpha included, so it replaces any transparency set
        /// before. The ratio goes back to 1.
        /// </summary>
        public void SetColor(Color c)
        {
            this._color = c;
            this._colorRatio_ = 1.0f;

            for (int i = 0; i < copyMatList.Count; i++)
            {
                Material curMat = copyMatList[i];
                curMat.color = this._color;
            }
        }

        /// <summary>
        /// With FocusDiffuse, the ratio is stored in the color's alpha. With Standard, the ratio
        /// scales RGB into the emission color: red (1,0,0) at 0.5 gives (0.5,0,0). Any other shader
        /// leaves both the materials and the stored _color unchanged.
        /// </summary>
        public void SetColor(Color color, float ratio)
        {
            if (effectShaderName == "Custom/FocusDiffuse")
            {
                this._color = color;
                this._colorRatio_ = ratio;

                for (int i = 0; i < copyMatList.Count; i++)
                {
                    Material curMat = copyMatList[i];
                    Color cc = this._color;
                    cc.a = this._colorRatio_;
                    curMat.color = cc;
                }
            }
            else if (effectShaderName == "Standard")
            {
                this._color = color;
                this._colorRatio_ = ratio;
                Color cc = this._color;
                cc.r = cc.r * this._colorRatio_;
                cc.g = cc.g * this._colorRatio_;
                cc.b = cc.b * this._colorRatio_;

                for (int i = 0; i < copyMatList.Count; i++)
                {
                    Material curMat = copyMatList[i];
                    curMat.EnableKeyword("_EMISSION");
                    curMat.SetColor("_EmissionColor", cc);
                }
            }
        }
        #endregion

        #region Fade
        /// <summary>
        /// Only records the animation; Update advances it and calls cb when it ends.
        /// </summary>
        public void Fade(float val1, float val2, float time, FadeEndDelegate cb)
        {
            _fade_actived = true;
            _fade_start = val1;
            _fade_end = val2;
            _fade_time = time;
            FadeEndCB = cb;
            _fade_curTime = 0f;
        }

        /// <summary>
        /// Clears any callback left by an earlier Fade, so a flash leg cannot trigger it.
        /// </summary>
        public void Fade(float val1, float val2, float time)
        {
            _fade_actived = true;
            _fade_start = val1;
            _fade_end = val2;
            _fade_time = time;
            FadeEndCB = null;
            _fade_curTime = 0f;
        }

        /// <summary>
        /// FadeEndCB is not cleared here, so it fires on every StopFade until a new Fade replaces
        /// it. Flash calls StopFade first, so a pending callback fires then too.
        /// </summary>
        public void StopFade()
        {
            _fade_actived = false;
            _fade_start = 0f;
            _fade_end = 0f;
            _fade_time = 0f;
            _fade_curTime = 0f;
            if (this.FadeEndCB != null)
            {
                this.FadeEndCB(this);
            }
        }

        public void FadeOut()
        {
            this.FadeOut(1f);
        }

        /// <summary>
        /// Fades from opaque to fully transparent. At the end it hides every tracked object and
        /// asks ModifierManager to destroy this modifier.
        /// </summary>
        public void FadeOut(float time)
        {
            this.Fade(1f, 0f, time, delegate(MaterialModifier mod)
            {
                var bos = this.GetObjects();
                for (int i = 0; i < bos.Count; i++)
                {
                    bos[i].Show(false);
                }
                ModifierManager.Instance.DestroyModifier(mod);
            });
        }

        public void FadeIn()
        {
            this.FadeIn(1f);
        }

        /// <summary>
        /// Shows the objects before fading from 0 to 1, so they are visible for the whole fade. The
        /// modifier is destroyed when the fade ends.
        /// </summary>
        public void FadeIn(float time)
        {
            var bos = this.GetObjects();
            for (int i = 0; i < bos.Count; i++)
            {
                bos[i].Show(true);
            }
            this.Fade(0f, 1f, time, delegate(MaterialModifier mod)
            {
                ModifierManager.Instance.DestroyModifier(mod);
            });
        }
        #endregion


        #region Flash
        /// <summary>
        /// Runs the first leg as a plain fade with no callback. Update then alternates direction
        /// each time a leg ends, until StopFlash.
        /// </summary>
        public void Flash(float val1, float val2, float time)
        {
            this.StopFade();
            _flash_actived = true;
            _flash_start = val1;
            _flash_end = val2;
            _flash_time = time;
            _flash_dir = 1f;

            this.Fade(val1, val2, time);
        }

        public void StopFlash()
        {
            StopFade();
            _flash_actived = false;
            _flash_start = 0f;
            _flash_end = 0f;
            _flash_time = 0f;
            _flash_dir = 1f;
        }
        #endregion

        #region ColorFade
        /// <summary>
        /// Animates the ratio passed to SetColor(Color, float) from val1 to val2, while the color
        /// stays fixed.
        /// </summary>
        public void ColorFade(Color color, float val1, float val2, float time, ColorFadeEndDelegate cb)
        {
            _colorFade_actived = true;
            _colorFade_color = color;
            _colorFade_start = val1;
            _colorFade_end = val2;
            _colorFade_time = time;
            _colorFade_curTime = 0f;
            ColorFadeEndCB = cb;
        }

        public void ColorFade(Color color, float val1, float val2, float time)
        {
            _colorFade_actived = true;
            _colorFade_color = color;
            _colorFade_start = val1;
            _colorFade_end = val2;
            _colorFade_time = time;
            _colorFade_curTime = 0f;
            ColorFadeEndCB = null;
        }

        public void StopColorFade()
        {
            _colorFade_actived = false;
            _colorFade_start = 0f;
            _colorFade_end = 0f;
            _colorFade_time = 0f;
            if (this.ColorFadeEndCB != null)
            {
                this.ColorFadeEndCB(this);
            }
        }
        #endregion

        #region ColorFlash
        /// <summary>
        /// Works like Flash, but on the color ratio: each finished ColorFade leg starts the reverse
        /// leg in Update.
        /// </summary>
        public void ColorFlash(Color color, float val1, float val2, float time)
        {
            this.StopColorFade();
            _colorFlash_actived = true;
            _colorFlash_color = color;
            _colorFlash_start = val1;
            _colorFlash_end = val2;
            _colorFlash_time = time;
            _colorFlash_dir = 1f;

            this.ColorFade(color, val1, val2, time);
        }

        public void StopColorFlash()
        {
            this.StopColorFade();
            _colorFlash_actived = false;
            _colorFlash_start = 0f;
            _colorFlash_end = 0f;
            _colorFlash_time = 0f;
            _colorFlash_dir = 1f;
        }
        #endregion

        /// <summary>
        /// Runs the pending apply, then the fade, then the flash restart, then the same two steps
        /// for color. A leg that ends this frame is therefore restarted in the same frame.
        /// </summary>
        private void Update()
        {
            if (_waitInitObject != null)
            {
                if (_waitInitObject.cachedRenderers != null)
                {
                    this.applyModify(_waitInitObject);
                    _waitInitObject = null;
                }
            }

            if (_fade_actived)
            {
                _fade_curTime += Time.deltaTime;
                float total = _fade_end - _fade_start;
                // Linear interpolation: start 1, end 0, time 2 and 0.5 s elapsed give 1 + (-1 / 2)
                // * 0.5 = 0.75.
                float val = _fade_start + total / _fade_time * _fade_curTime;
                bool end = false;
                // The end test depends on direction: a rising fade ends once val reaches or passes
                // the end from below, and a falling fade ends once it reaches or passes it from
                // above.
                if (total >= 0)
                {
                    if (val - _fade_end >= 0)
                    {
                        end = true;
                    }
                }
                else
                {
                    if (val - _fade_end <= 0)
                    {
                        end = true;
                    }
                }

                if (end)
                {
                    // Sets the exact end value so overshoot from the last frame's step is not
                    // applied, then fires the callback through StopFade.
                    SetTransparency(_fade_end);
                    StopFade();
                }
                else
                {
                    SetTransparency(val);
                }
            }

            // A new leg starts only once the previous fade has stopped.
            if (_flash_actived && !_fade_actived)
            {
                _flash_dir = -_flash_dir;
                if (_flash_dir > 0)
                {
                    Fade(_flash_start, _flash_end, _flash_time);
                }
                else
                {
                    Fade(_flash_end, _flash_start, _flash_time);
                }
            }

            if (_colorFade_actived)
            {
                _colorFade_curTime += UnityEngine.Time.deltaTime;
                float colorTotal = this._colorFade_end - this._colorFade_start;
                // Same linear step as the transparency fade, but applied to the color ratio.
                float colorVal = this._colorFade_start + colorTotal / this._colorFade_time * this._colorFade_curTime;
                bool colorEnd = false;
                if (colorTotal >= 0f)
                {
                    if (colorVal - this._colorFade_end >= 0f)
                    {
                        colorEnd = true;
                    }
                }
                else if (colorVal - this._colorFade_end <= 0f)
                {
                    colorEnd = true;
                }
                if (colorEnd)
                {
                    // Sets the exact end ratio before the ColorFade callback runs.
                    SetColor(_colorFade_color, _colorFade_end);
                    StopColorFade();
                }
                else
                {
                    SetColor(_colorFade_color, colorVal);
                }
            }

            if (_colorFlash_actived && !_colorFade_actived)
            {
                _colorFlash_dir = -_colorFlash_dir;
                if (_colorFlash_dir > 0)
                {
                    ColorFade(_colorFlash_color, _colorFlash_start, _colorFlash_end, _colorFlash_time);
                }
                else
                {
                    ColorFade(_colorFlash_color, _colorFlash_end, _colorFlash_start, _colorFlash_time);
                }
            }
        }
    }
}
