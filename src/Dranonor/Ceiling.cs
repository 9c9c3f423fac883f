/*
 * Turns the inherited floor surface into a ceiling, with its own default texture, block size and
 * height 0.1 below the parent floor plan's height. Awake seeds these defaults, and BuildParam
 * resets them along with angle, offset and visibility. CreateMesh flips the supplied floor
 * geometry so it faces downward and caches wrappers for its renderers. ShowBody, SimpleShow and
 * SetPickEnabled then use the first cached renderer and the object's layer, so CreateMesh must run
 * before any of these has visible effect.
 */
using UnityEngine;

namespace Dranonor{
	public class Ceiling:Floor {
		
		static public Vector2 DefaultBlockSize = new Vector2(0.6f,0.6f);

		public Ceiling():base(){			
		}
				
		public override string Cls {
			get {
				return "Ceiling";
			}
		}
		
		public override int ClsID {
			get {
				return (int)BaseTypeID.CLASS_CEILING;
			}
		}

		public override string TagString{
			get{
				return "Ceiling";
			}
		}
		
		public override string GetDefaultTextureID(){
			
			return DefaultResources.DefaultCeilingID;
		}
		
		public override Texture2D GetDefaultTexture(){
			return DefaultTexture;
		}
		
		protected override float GetDefaultHeight(){
			FloorPlan fp = GetRoom().ParentObject as FloorPlan;
			// The ceiling sits just under the plan's top, so a 3.0 plan height gives 2.9.
			return fp.Height-0.1f;
		}
		
		protected override Vector2 GetDefaultBlockSize(){
			return DefaultBlockSize;
		}
		
		
		public override void BuildParam(){
			base.TextureBundleID = GetDefaultTextureID();
			base.BlockSize = DefaultBlockSize;
			
			base.height = GetDefaultHeight();
			
			base.blockAngle = 0;
			base.blockOffset = Vector2.zero;
			
			// Zero hides the ceiling, and any other value shows it.
			int tempShow = GetTempShow();
			if(tempShow == 0){
				showState = false;
			}
			else{
				showState = true;
			}			
			
		}
		public override void CreateMesh(Vector3[] vertices,
		                                Vector3[] normals,
		                                Vector2[] uvs,
		                                int[] tris){
			// The copies are divided by the block size so the texture repeats once per block: u =
			// 1.2 with a 0.6 block gives 2.0, two tiles. Cloning leaves the caller's array
			// untouched.
			Vector2[] tuvs = uvs.Clone() as Vector2[];
			for(int i=0;i<tuvs.Length;i++){
				tuvs[i].x = tuvs[i].x/base.blockSize.x;
				tuvs[i].y = tuvs[i].y/base.blockSize.y;
			}
			// Despite its name, this array holds the replacement normals, and every one points
			// down.
			Vector3[] nvertices = new Vector3[normals.Length];
			for(int i=0;i<nvertices.Length;i++){
				nvertices[i]=Vector3.down;
			}
			int[] ntris = tris.Clone() as int[];
			// Reversing the whole index array reverses the winding of each triangle, so the faces
			// match the downward normals.
			System.Array.Reverse(ntris);
			CreateMesh (vertices,nvertices,tuvs,ntris,gameObject,texture);

			
			// The true argument also wraps renderers on inactive children.
			Renderer[] renderers=gameObject.GetComponentsInChildren<Renderer>(true);
			cachedRenderers=new RendererWrapper[renderers.Length];
			for(int i=0;i<cachedRenderers.Length;i++){
				cachedRenderers[i]=new RendererWrapper();
				cachedRenderers[i].Init(renderers[i]);
			}
		}
		
		void Awake(){
			
			this.bundleID = GetDefaultTextureID ();
			this.blockSize = GetDefaultBlockSize ();
			this.height = FloorPlan.DefaultHeight;
			DefaultTexture = DefaultResources.CeilingTexture;
		}
		public override void ShowBody(int showMode){
			// Nothing is drawn until CreateMesh has filled the cache.
			if(cachedRenderers == null || cachedRenderers[0]==null)
				return;
			Renderer render=cachedRenderers[0].Render;
			if(render!=null){
				if(StateShow){
					MatChanger.SetEnable(cachedRenderers[0],true);
					// A new material is built only when StateShow changed since the last call, not
					// on every call.
					if(prevShowState!=StateShow){
						Material mat=new Material(DefaultResources.FloorMaterial);
						mat.mainTexture=texture as Texture;
						MatChanger.SetMaterial(cachedRenderers[0],mat);
					}
				}
				else if(showMode==0){
					MatChanger.SetEnable(cachedRenderers[0],false);
				}
				else if(showMode==1 && !BaseApp.Instance.IsEditing){
					MatChanger.SetEnable(cachedRenderers[0],false);
				}
				else{
					MatChanger.SetEnable(cachedRenderers[0],true);
					if(prevShowState!=StateShow){
						Material mat=new Material(DefaultResources.FloorTransMaterial);
						color.a=0.5f;
						mat.color=color;
						mat.mainTexture=texture as Texture;
						MatChanger.SetMaterial(cachedRenderers[0],mat);
					}
				}
				prevShowState = StateShow;
				// A disabled renderer moves the object to the ignore-raycast layer, so clicks pass
				// through it.
				this.gameObject.layer = render.enabled?Global.LayerMaskDefault:BaseLyaerCode.LayerMask.IGNORERAYCAST;
			}
		}
		
		/// <summary>
		/// Toggles the renderer and picking directly, without swapping materials.
		/// </summary>
		public void SimpleShow(bool show)
		{
			if(cachedRenderers!=null&&cachedRenderers[0]!=null)
			{
				MatChanger.SetEnable(cachedRenderers[0],show);
			}
			PickEnabled=show;
		}

		public override void SetPickEnabled (bool bEnable)
		{
			base.SetPickEnabled (bEnable);
			this.gameObject.layer = bEnable?Global.LayerMaskDefault:BaseLyaerCode.LayerMask.IGNORERAYCAST;
		}
	}

}
