/*
 * Registry of textures keyed by string id and mirrored in a list, with a singleton set in Awake.
 * AddTexture checks ContainTexture before adding, while AddTextureNoCheck adds directly.
 * DestroyTexture removes a texture from both collections and raises OnDestroyTexture before
 * destroying it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dranonor
{
    public class TextureManager : MonoBehaviour
    {	
        public delegate void CreateTextureDelegate(Texture mat); 
        public delegate void DestroyTextureDelegate(Texture mat);
        
		
		
        public Dictionary<string, Texture> textureDict = new Dictionary<string, Texture>();
        public List<Texture> textureList = new List<Texture>();
        
        /// <summary>
        /// Raised while the texture still exists, so handlers can read it or drop their references
        /// before Destroy runs.
        /// </summary>
        public event DestroyTextureDelegate OnDestroyTexture;
    	
    	private int baseIdx = 0;
    	private int genIdFunc = 0;
    
    	public static TextureManager Instance
    	{ 
    		get; 
    		private set; 
    	}
    	
    	public int BaseIdx
    	{
    		get{ return baseIdx; }
    		set{ baseIdx = value; }
    	}
    	
    	public int GenIdFunc
    	{
    		get{ return genIdFunc; }
    		set{ genIdFunc = value; }
    	}
     
        private void Awake()
        {
            Instance = this;
        }

        public Texture FindTexture(string id)
        {
            if (textureDict.ContainsKey(id))
            {
                Texture ret = textureDict[id];
                return ret;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// A null or empty id returns false before reaching ContainsKey, which throws on a null
        /// key.
        /// </summary>
        public bool ContainTexture(string id)
        {
            if (string.IsNullOrEmpty(id))
                return false;

            if (textureDict.ContainsKey(id))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void AddTexture(string id,Texture tex)
        {
            if (!ContainTexture(id))
            {
                textureDict.Add(id, tex);
                textureList.Add(tex);
            }
        }

        /// <summary>
        /// Skips the check, so a duplicate or null id makes Dictionary.Add throw; the list is
        /// appended only after the dictionary add succeeds.
        /// </summary>
        public void AddTextureNoCheck(string id, Texture tex)
        {
            textureDict.Add(id, tex);
            textureList.Add(tex);
        }

        public void DestroyTexture(string id)
        {
            if (ContainTexture(id))
            {
                Texture tex = textureDict[id];
                textureDict.Remove(id);
                textureList.Remove(tex);

                if (OnDestroyTexture != null)
                    OnDestroyTexture(tex);

                Destroy(tex);
            }
        }

        public void DestroyAllTextures()
        {
            // Only empties the collections: the textures themselves are not destroyed and
            // OnDestroyTexture is not raised.
            textureDict.Clear();
            textureList.Clear();
        }
    }
}
