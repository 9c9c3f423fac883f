/*
 * Reads material entries from scene JSON and keeps, for each material index, a texture bundle ID
 * and a colour for later lookup. Init fills two dictionaries from "matList". GetCustomTexID and
 * GetCustomColor answer by index, returning null or white when nothing was stored. The instance is
 * created lazily and its dictionaries are never cleared, so a later Init only adds indices not
 * seen before.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using Dranonor;

namespace GLTFExport.Split
{
    public class MatManager
    {
        private static MatManager _instance;
        Dictionary<int, string> texBundleIdDic = new Dictionary<int, string>();
        Dictionary<int, Color> colorDic = new Dictionary<int, Color>();

        public static MatManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MatManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Each matList item needs a "props" array. Each prop is read at position 0 for its name
        /// and position 2 for its value, and the material's position in matList becomes its index.
        /// </summary>
        public void Init(JsonData jsonData)
        {
            if (jsonData.ContainsKey("matList"))
            {
                JsonData matList = jsonData["matList"];
                for (int i = 0; i < matList.Count; i++)
                {
                    JsonData propsData = matList[i]["props"];
                    string texID = null;
                    Color color = Color.white;
                    for (int p = 0; p < propsData.Count; p++)
                    {
                        JsonData propdata = propsData[p];
                        if (propdata[0].Equals("_MainTex"))
                        {
                            try
                            {
                                string bundleIndex = propdata[2].ToString();
                                // A _MainTex value other than "self" is a used-bundle index that
                                // SceneLoader maps to a bundle ID. A parse or lookup failure is
                                // logged, and that material simply gets no texture entry.
                                if (bundleIndex != "self")
                                {
                                    texID = SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(propdata[2].ToString()));
                                    // The first value stored for an index wins; repeated props or
                                    // later Init calls do not overwrite it.
                                    if (!texBundleIdDic.ContainsKey(i))
                                    {
                                        texBundleIdDic.Add(i, texID);
                                    }
                                }
                            }
                            catch (System.Exception e)
                            {
                                Debug.LogError(e);
                            }

                        }
                        else if (propdata[0].Equals("_Color"))
                        {
                            // The colour value is four space-separated floats parsed with the
                            // invariant culture, so "1 0.5 0 1" gives r=1, g=0.5, b=0, a=1. A
                            // malformed string throws out of Init, because only the texture branch
                            // catches errors.
                            string[] cs = propdata[2].ToString().Split(' ');
                            color = new Color(float.Parse(cs[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(cs[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(cs[2], System.Globalization.CultureInfo.InvariantCulture), float.Parse(cs[3], System.Globalization.CultureInfo.InvariantCulture));
                            if (!colorDic.ContainsKey(i))
                            {
                                colorDic.Add(i, color);
                            }
                        }

                    }
                }
            }
        }

        public string GetColorID(Color color)
        {
            // Joins the components with underscores in the current culture's float format. For
            // example, (1, 0.5, 0, 1) gives "1_0.5_0_1".
            return color.r + "_" + color.g + "_" + color.b + "_" + color.a;
        }

        public Color GetCustomColor(int index)
        {
            if (colorDic.ContainsKey(index))
            {
                return colorDic[index];
            }
            else
            {
                // White doubles as "no custom colour": Placement.SaveJson treats a white result as
                // unset.
                return Color.white;
            }
        }

        public string GetCustomTexID(int index)
        {
            if (texBundleIdDic.ContainsKey(index))
            {
                return texBundleIdDic[index];
            }
            else
            {
                return null;
            }
        }
    }
}
