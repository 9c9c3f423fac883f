/*
 * Assigns stable indices to bundle resources used during export and keeps one instantiated clone
 * per key. A single ordered list holds both plain bundle IDs and texture/color/bundle composite
 * keys, so both kinds share one numbering. The dictionary maps each key to its clone. The lazily
 * created singleton keeps this state, and nothing in this class clears the list or the dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;
using GLTFExport.Split;
namespace GLTFExport
{
	namespace All
	{
		public class BundleLibrary 
		{
			private static BundleLibrary _instance;

			/// <summary>
			/// A key's position in this list is the index returned to callers; this class only
			/// appends, so an index it has returned does not change.
			/// </summary>
			protected List<string> bundleIdUsedList = new List<string>();
			protected Dictionary<string, GameObject> bundleGameObjDic = new Dictionary<string, GameObject>();

		    public static BundleLibrary Instance
			{
				get
				{
					if(_instance == null )
					{
						_instance = new BundleLibrary();
					}
					return _instance;
				}
			}

			public List<string> BundleIDUserList{ get {return bundleIdUsedList;}}

            /// <summary>
            /// Returns the stored clone for a plain bundle ID or composite key, or null before that
            /// key has been registered.
            /// </summary>
            public GameObject GetGameObjByBundleId(string bundleId)
            {
                if(bundleGameObjDic.ContainsKey(bundleId))
                {
                    return bundleGameObjDic[bundleId];
                }
                return null;
            }

            /// <summary>
            /// The first call for an ID instantiates its prefab and appends the ID; for example "A"
            /// gives 0, "B" gives 1, and "A" again gives 0.
            /// </summary>
            public int GetUsedIndexByBundleId(string bundleId)
            {
                if (bundleIdUsedList.Contains(bundleId))
                {
                    return bundleIdUsedList.IndexOf(bundleId);
                }

                var obj = Dranonor.BundleLibrary.Instance.FindBundleObj(bundleId).prefab;
                bundleGameObjDic.Add(bundleId,GameObject.Instantiate(obj));
                bundleIdUsedList.Add(bundleId);

                return bundleIdUsedList.Count - 1;
            }

            public int GetUsedIndexByTextureId(string texID, string bundleID, Color color)
            {
                string colorId = string.Empty;
                // White is treated as no tint, which leaves the color part of the key empty.
                if (color != Color.white)
                {
                    colorId = MatManager.Instance.GetColorID(color);
                }

                // For example, texture "t1", white and bundle "b2" give "t1__b2"; a null texID
                // concatenates as empty, giving "__b2".
                string key = texID + "_" + colorId + "_" + bundleID;
                if(!bundleGameObjDic.ContainsKey(key))
                {

                    var obj = Dranonor.BundleLibrary.Instance.FindBundleObj(bundleID).prefab;
                    Texture2D texture = null;
                    if (texID != null)
                    {
                        var bundObj = Dranonor.BundleLibrary.Instance.FindBundleObj(texID);
                        texture = Dranonor.BundleLibrary.Instance.FindBundleObj(texID).texture;
                    }

                    // The clone, not the prefab, is retextured and tinted, and this happens once
                    // per key.
                    GameObject ret = GameObject.Instantiate(obj);
                    ChangeImageOfGameObject(texture, color, ret.transform);

                    bundleGameObjDic.Add(key, ret);
                }

                // Shares the list with GetUsedIndexByBundleId: after "b2" takes 0, "t1__b2" takes
                // 1.
                if(bundleIdUsedList.Contains(key))
                {
                    return bundleIdUsedList.IndexOf(key);
                }
                else
                {
                    bundleIdUsedList.Add(key);

                    return bundleIdUsedList.Count - 1;
                }
            }

            

            /// <summary>
            /// Applies texture and color to every material of each MeshRenderer in the hierarchy.
            /// The color is always set, and any alpha other than 1 also sets the "_Mode" float to
            /// 2.
            /// </summary>
            private void ChangeImageOfGameObject(Texture2D tex,Color color, Transform trans)
            {
                var render = trans.GetComponent<MeshRenderer>();
                if (render != null)
                {
                    var materials = render.materials;
                    foreach (var material in materials)
                    {
                        if (tex != null)
                        {
                            material.mainTexture = tex;
                        }

                        material.color = color;

                        if (color.a != 1.0f)
                        {
                            material.SetFloat("_Mode", 2);
                        }
                    }
                    render.materials = materials;
                }

               for(int i=0 ;i<trans.childCount ;i++)
               {
                    Transform child = trans.GetChild(i);
                    ChangeImageOfGameObject(tex,color, child);
               }
            }
			/// <summary>
			/// Returns the transform of the prefab found for the ID; unlike the index methods, no
			/// clone is made or recorded.
			/// </summary>
			public Transform GetBundleTransform(string bundleID)
			{
				var bundObj = Dranonor.BundleLibrary.Instance.FindBundleObj(bundleID);
				return bundObj.prefab.transform;
			}
		}
	}
}
