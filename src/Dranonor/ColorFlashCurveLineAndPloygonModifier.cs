/*
 * Gives each modified object its own copy material built from effectShaderName, then animates
 * transparency or colour on every copy collected in copyMatList. applyModify swaps the copy in and
 * resetModify puts the recorded original back, both keyed by the object's ID. Fade and ColorFade
 * store a start, end and duration, and Update moves the value linearly each frame through
 * SetTransparency or SetColor. Flash and ColorFlash sit on top of these and start a reverse run
 * each time the underlying one finishes. The transparency and colour runs are independent and can
 * advance in the same frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Dranonor{
	public class ColorFlashCurveLineAndPloygonModifier : Modifier	 {
		/// <summary>
		/// Materials that every transparency and colour call writes to, one entry per distinct
		/// material instance, filled only by applyModify.
		/// </summary>
		public List<Material> copyMatList = new List<Material> ();
		/// <summary>
		/// Material each object had before its first applyModify, keyed by BaseObject.ID; applying
		/// the same ID again keeps the first record.
		/// </summary>
		private Dictionary<string, Material> orgMatDic = new Dictionary<string, Material> ();
		//增加了一个拷贝的材质
		private Dictionary<string, Material> copyMatDic = new Dictionary<string, Material> ();
		public Color focusColor = Color.yellow;
		/// <summary>
		/// Last alpha given to SetTransparency; UpdateModify treats zero as not set.
		/// </summary>
		public float _transparency = 0;
		/// <summary>
		/// Last colour and ratio given to SetColor; UpdateModify treats white as not set.
		/// </summary>
		private Color _color = Color.white;
		private float _colorRatio_ = 1.0f;
		private bool _fade_actived = false;
		private float _fade_start;
		private float _fade_end;
		private float _fade_time;
		private float _fade_curTime;
		/// <summary>
		/// Direction of the current flash half-cycle: Update flips it before each new Fade, so +1
		/// runs start to end and -1 runs end to start.
		/// </summary>
		private float _flash_dir = 1.0f;
		private FadeEndDelegate FadeEndCB;  // 淡入淡出结束回调
		
		private bool _flash_actived = false;
		private float _flash_start;
		private float _flash_end;
		private float _flash_time;
		private bool _colorFade_actived = false;
		private float _colorFade_start;
		private float _colorFade_end;
		private float _colorFade_time;
		private float _colorFade_curTime;
		private Color _colorFade_color = Color.red;
		private ColorFadeEndDelegate ColorFadeEndCB;  // 淡入淡出结束回调
		
		private bool _colorFlash_actived = false;
		private float _colorFlash_start;
		private float _colorFlash_end;
		private float _colorFlash_time;
		
		private Color _colorFlash_color = Color.red;
		private float _colorFlash_dir = 1.0f;
		public string effectShaderName = ("Standard");
		private BaseObject _waitInitObject = null;

		protected override void applyModify (BaseObject bo)
		{
			MeshRenderer rend = bo.GetComponent<MeshRenderer>();
			
			//记录原材质
			string key = bo.ID;
			if (!orgMatDic.ContainsKey (bo.ID)) {
				orgMatDic.Add (key, rend.material);
			}
			rend.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
			//记录自定义的闪烁材质
			if (!copyMatDic.ContainsKey (key)) {
				// The copy starts in _Mode 3 and reuses the original's texture, offset and scale,
				// so only blending and colour differ.
				Material material = new Material(Shader.Find (effectShaderName));
				material.SetFloat("_Mode",3.0f);
				material.mainTexture = orgMatDic[key].mainTexture;
				copyMatDic.Add(key, material);
				
				material.mainTextureOffset = orgMatDic[key].mainTextureOffset;
				material.mainTextureScale = orgMatDic[key].mainTextureScale;
			}
			// Assigning the shared copy and then reading rend.material makes Unity hand back a
			// material instance for this renderer, and that instance replaces the dictionary
			// entry, so later writes affect this renderer only.
			rend.sharedMaterial = copyMatDic[key];
			copyMatDic[key] = rend.material;
			
			// Guards against listing the same instance twice when applyModify runs again for an
			// object already in the list.
			if(!copyMatList.Contains(copyMatDic[key])){
				copyMatList.Add(copyMatDic[key]);
			}
		} 

		/// <summary>
		/// Reapplies the stored state to the copies, for example after more objects were applied;
		/// zero transparency and white colour are skipped.
		/// </summary>
		public void UpdateModify(){
			if (_transparency != 0) {
				this.SetTransparency(_transparency);
			}
			if (_color != Color.white) {
				this.SetColor(_color,_colorRatio_);
			}
		}
		
		protected override void resetModify (BaseObject bo)
		{
			if (orgMatDic.ContainsKey (bo.ID)) {
				MeshRenderer rend = bo.GetComponent<MeshRenderer> ();
				rend.sharedMaterial = orgMatDic[bo.ID];
				// The original gets the copy's main texture, so a texture set on the copy while
				// modified carries over.
				rend.sharedMaterial.mainTexture = copyMatDic[bo.ID].mainTexture;
			}
		}
		public float GetTransparency(){
			return _transparency;
		}
		/// <summary>
		/// Writes alpha trans into every copy and switches it to alpha blending: source alpha over
		/// one minus source alpha, no depth writes, alpha-blend keyword on, render queue 3000 (the
		/// transparent queue).
		/// </summary>
		public virtual void SetTransparency (float trans)
		{
			_transparency = trans;
			foreach (Material item in copyMatList) {
				Material material = item;
				Color color = material.color;
				color.a = _transparency;
				
				material.SetFloat ("_Mode", 2.0f);
				material.SetInt ("_SrcBlend", 5);         // SrcAlpha (UnityEngine.Rendering.sr
				material.SetInt ("_DstBlend", 10);        // OneMinusSrcAlpha (UnityEngine.Rende
				material.SetInt ("_ZWrite", 0);
				material.DisableKeyword ("_ALPHATEST_ON");
				material.EnableKeyword ("_ALPHABLEND_ON");
				material.DisableKeyword ("_ALPHAPREMULTIPLY_ON");
				material.SetColor ("_Color", color);
				material.renderQueue = 3000;
				
			}
		}
		
		public Color GetColor ()
		{
			return _color;
		}
		/// <summary>
		/// Sets the base colour of every copy as given and resets the ratio to 1, which
		/// UpdateModify later passes to the two-argument overload.
		/// </summary>
		public void SetColor(Color c){
			_color = c;
			_colorRatio_ = 1.0f;
			for(int i=0;i<copyMatList.Count;i++){
				Material material = copyMatList[i];
				
				material.color = _color;
				
			}
		}
		/// <summary>
		/// Only two shader names are handled; with any other effectShaderName the call changes
		/// neither the stored colour nor the materials.
		/// </summary>
		public void SetColor(Color c,float ratio){
			if (this.effectShaderName == "Custom/FocusDiffuse") {
				_color = c;
				_colorRatio_ = ratio;

				for (int i = 0; i < copyMatList.Count; i++) {
					Material material = copyMatList [i];

					Color color = _color;
					color.a = _colorRatio_;
					material.color = color;
				}
			} else 
			if (this.effectShaderName == "Standard") {
				_color = c;
				_colorRatio_ = ratio;

				Color emissionColor = _color;
				emissionColor.r *= _colorRatio_;
				emissionColor.g *= _colorRatio_;
				emissionColor.b *= _colorRatio_;
				float ap = emissionColor.a * _colorRatio_;
				Color standardkColor = _color;
				standardkColor.a = ap;
				
				for (int i = 0; i < copyMatList.Count; i++) {
					Material mat = copyMatList [i];
					mat.EnableKeyword ("_EMISSION");
					mat.SetColor ("_EmissionColor", emissionColor);
					mat.SetFloat ("_Mode", 3.0f);                                //	RenderingMode - Transparent
					mat.SetInt ("_SrcBlend", 5);                                     //SrcAlpha (UnityEngine.Render
					mat.SetInt ("_DstBlend", 10);                                    //OneMinusSrcAlpha (UnityEngine
					mat.SetInt ("_ZWrite", 0);
					mat.DisableKeyword ("_ALPHATEST_ON");
					mat.EnableKeyword ("_ALPHABLEND_ON");
					mat.DisableKeyword ("_ALPHAPREMULTIPLY_ON");
					mat.SetColor ("_Color", standardkColor);
						
		            mat.renderQueue = 3000;
				}
			}
		}

		/// <summary>
		/// Starts a linear transparency run from val1 to val2 over time seconds, replacing any run
		/// in progress; Update calls cb once the end value is reached.
		/// </summary>
		public void Fade (float val1, float val2, float time, FadeEndDelegate cb)
		{
			_fade_actived = true;
			_fade_start = val1;
			_fade_end = val2;
			_fade_time = time;
			FadeEndCB = cb;
			_fade_curTime = 0;
		}
		
		public void Fade (float val1, float val2, float time)
		{
			_fade_actived = true;
			_fade_start = val1;
			_fade_end = val2;
			_fade_time = time;
			FadeEndCB = null;
			_fade_curTime = 0;
		}


		
		/// <summary>
		/// Clears the run and invokes the end callback if one is set. Flash and StopFlash both call
		/// this, so they trigger a pending FadeOut or FadeIn callback.
		/// </summary>
		public void StopFade ()
		{
			_fade_actived = false;
			_fade_start = 0;
			_fade_end = 0;
			_fade_time = 0;
			_fade_curTime = 0;
			if (FadeEndCB != null) {
				FadeEndCB (this);
			}
		}

		
		public void FadeOut ()
		{
			FadeOut (1.0f);
		}
		
		/// <summary>
		/// Fades alpha from 1 to 0, then hides every object this modifier holds and asks
		/// ModifierManager to destroy the modifier.
		/// </summary>
		public void FadeOut (float time)
		{
			Fade (1.0f, 0, time, delegate(ColorFlashCurveLineAndPloygonModifier mod) {
				List<BaseObject> objs = GetObjects();
				for(int i=0;i<objs.Count;i++){
						objs[i].Show(false);
				}
				ModifierManager.Instance.DestroyModifier(mod);
			});
		}
		
		public void FadeIn ()
		{
			FadeIn (1.0f);
		}
		
		/// <summary>
		/// Objects are shown before the fade from 0 to 1 starts so the fade-in is visible; the
		/// modifier is destroyed when the fade ends.
		/// </summary>
		public void FadeIn (float time)
		{
			List<BaseObject> objs = GetObjects();
			for(int i=0;i<objs.Count;i++){
				objs[i].Show(true);
			}
			Fade (0, 1.0f, time, delegate(ColorFlashCurveLineAndPloygonModifier mod) {
				ModifierManager.Instance.DestroyModifier(mod);
			});
		}


		/// <summary>
		/// StopFade comes first so a running fade and its callback finish before the flash takes
		/// over; the first half-cycle runs val1 to val2.
		/// </summary>
		public void Flash (float val1, float val2, float time)
		{
			StopFade ();
			_flash_actived = true;
			_flash_start = val1;
			_flash_end = val2;
			_flash_time = time;
			_flash_dir = 1.0f;
			Fade (val1, val2, time);
		}
		
		public void StopFlash ()
		{
			StopFade ();
			_flash_actived = false;
			_flash_start = 0;
			_flash_end = 0;
			_flash_time = 0;
			_flash_dir = 1.0f;
		}

		public delegate void FadeEndDelegate (ColorFlashCurveLineAndPloygonModifier mod);
		public delegate void ColorFadeEndDelegate (ColorFlashCurveLineAndPloygonModifier mod);
		/// <summary>
		/// Same as Fade, but drives SetColor's ratio with the given colour; the end value is
		/// applied exactly before the callback runs.
		/// </summary>
		public void ColorFade (Color color,float val1, float val2, float time, ColorFadeEndDelegate cb)
		{
			_colorFade_actived = true;
			_colorFade_color = color;
			_colorFade_start = val1;
			_colorFade_end = val2;
			_colorFade_time = time;
			_colorFade_curTime = 0;
			ColorFadeEndCB = cb;
		}
		
		public void ColorFade (Color color,float val1, float val2, float time)
		{
			_colorFade_actived = true;
			_colorFade_color = color;
			_colorFade_start = val1;
			_colorFade_end = val2;
			_colorFade_time = time;
			_colorFade_curTime = 0;
			ColorFadeEndCB = null;
		}
		
		
		
		public void StopColorFade ()
		{
			_colorFade_actived = false;
			_colorFade_start = 0;
			_colorFade_end = 0;
			_colorFade_time = 0;
			if (ColorFadeEndCB != null) {
				ColorFadeEndCB (this);
			}

		}

		
		
		/// <summary>
		/// Like Flash, ping-pongs ColorFade between val1 and val2 with the given colour until
		/// StopColorFlash.
		/// </summary>
		public void ColorFlash (Color color,float val1, float val2, float time)
		{
			StopColorFade ();
			_colorFlash_actived = true;
			_colorFlash_color = color;
			_colorFlash_start = val1;
			_colorFlash_end = val2;
			_colorFlash_time = time;
			_colorFlash_dir = 1.0f;
			ColorFade (color,val1, val2, time);
		}
		
		public void StopColorFlash ()
		{
			StopColorFade ();
			_colorFlash_actived = false;
			_colorFlash_start = 0;
			_colorFlash_end = 0;
			_colorFlash_time = 0;
			_colorFlash_dir = 1.0f;
		}
		
		void Update ()
		{
			if (_waitInitObject != null && _waitInitObject.cachedRenderers != null) {
				applyModify (_waitInitObject);
				_waitInitObject = null;
			}
			if (_fade_actived) {
				// Linear step: with start 1, end 0 and time 2, after 0.5 s val is 1 + (-1 / 2) *
				// 0.5 = 0.75. The run ends on the first frame that val reaches or passes end, and
				// end is then written exactly so no overshoot shows.
				_fade_curTime += UnityEngine.Time.deltaTime;
				float chs = _fade_end - _fade_start;
				float val = _fade_start + chs / _fade_time * _fade_curTime;
				bool end = false;
				if (chs >= 0) {
					if ((val - _fade_end) >= 0) {
						end = true;
					}
				} else {
					if ((val - _fade_end) <= 0) {
						end = true;
					}
				}
				if (end) {
					SetTransparency(_fade_end);
					StopFade ();
				} else {
					SetTransparency(val);
				}
				
			}
			
			// This runs after the fade block, so when a half-cycle ends the reverse one starts in
			// the same frame. From dir 1 set by Flash, the first flip gives -1 and runs end to
			// start; the next gives +1 and runs start to end.
			if (_flash_actived) {
				if (!_fade_actived) {
					_flash_dir = -_flash_dir;
					if (_flash_dir > 0) {
						Fade (_flash_start, _flash_end, _flash_time);
					} else {
						Fade (_flash_end, _flash_start, _flash_time);
					}
				}
				
			}
			
			// Same linear stepping as the fade block, passing val to SetColor as the ratio.
			if (_colorFade_actived) {
				_colorFade_curTime += UnityEngine.Time.deltaTime;
				float chs = _colorFade_end - _colorFade_start;
				float val = _colorFade_start + chs / _colorFade_time * _colorFade_curTime;
				bool end = false;
				if (chs >= 0) {
					if ((val - _colorFade_end) >= 0) {
						end = true;
					}
				} else {
					if ((val - _colorFade_end) <= 0) {
						end = true;
					}
				}
				if (end) {
					SetColor(_colorFade_color,_colorFade_end);
					StopColorFade ();
				} else {
					SetColor(_colorFade_color,val);
				}
			}
			
			// Reverses the colour run each time it finishes, mirroring the flash block above.
			if (_colorFlash_actived) {
				if (!_colorFade_actived) {
					_colorFlash_dir = -_colorFlash_dir;
					if (_colorFlash_dir > 0) {
						ColorFade (_colorFlash_color,_colorFlash_start, _colorFlash_end, _colorFlash_time);
					} else {
						ColorFade (_colorFlash_color,_colorFlash_end, _colorFlash_start, _colorFlash_time);
					}
				}
				
			}
		}

	}
}
