/*
 * Holds per-material texture bundle IDs and colors, read from a scene's "matList" and keyed by
 * each material's position in that list. Init fills the two dictionaries once; the lookups return
 * white or null for any index it did not record, and Placement.SaveJson calls them with the
 * material index it parses.
 */
using TorveLin;
using LitJson;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;
using Dranonor;

namespace GLTFExport.Json
{
    public class MatManager
    {
        private static MatManager _instance;
        /// <summary>
        /// Maps a material's position in "matList" to the bundle ID of its main texture.
        /// </summary>
        Dictionary<int, string> texBundleIdDic = new Dictionary<int, string>();
        /// <summary>
        /// Maps a material's position in "matList" to its "_Color" value.
        /// </summary>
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
        /// Each entry of "props" is read as an array with the property name at [0] and its value at
        /// [2]. Keys are only ever added, so a second Init keeps the values the first call stored
        /// for the same index.
        /// </summary>
        public void Init(JsonData jsonData)
        {
            if (jsonData.ContainsKey("matList"))
            {
                JsonData matDataList = jsonData["matList"];
                for (int i = 0; i < matDataList.Count; i++)
                {
                    JsonData props = matDataList[i]["props"];
                    string texBundleId = null;
                    Color color = Color.white;
                    for (int j = 0; j < props.Count; j++)
                    {
                        JsonData useData = props[j];
                        // Only "_MainTex" and "_Color" are read; every other property is ignored.
                        if (useData[0].Equals("_MainTex"))
                        {
                            try
                            {
                                string indexStr = useData[2].ToString();
                                // A texture marked "self" records no bundle ID, so GetCustomTexID
                                // returns null for that material.
                                if (indexStr != "self")
                                {
                                    texBundleId = SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(useData[2].ToString()));
                                    if (!texBundleIdDic.ContainsKey(i))
                                    {
                                        texBundleIdDic.Add(i, texBundleId);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // A bad texture index, or a lookup that fails, is logged and the
                                // scan goes on with the next property, so one bad texture does not
                                // stop Init.
                                Debug.LogError(e);
                            }

                        }
                        else if (useData[0].Equals("_Color"))
                        {
                            // Expects four space-separated invariant-culture floats, e.g. "1 0.5 0
                            // 1" gives r=1, g=0.5, b=0, a=1. Fewer parts or non-numeric text
                            // throws, and nothing here catches it.
                            string[] rgba = useData[2].ToString().Split(' ');
                            color = new Color(float.Parse(rgba[0], CultureInfo.InvariantCulture), float.Parse(rgba[1], CultureInfo.InvariantCulture), float.Parse(rgba[2], CultureInfo.InvariantCulture), float.Parse(rgba[3], CultureInfo.InvariantCulture));
                            if (!colorDic.ContainsKey(i))
                            {
                                colorDic.Add(i, color);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 把颜色数值转化为字符便于保存和再识别,算法为 R_G_B_A
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public string GetColorID(Color color)
        {
            // Each component is formatted with the current culture, so under a culture with a
            // comma decimal separator 0.5 becomes "0,5"; for example Color(1, 0.5, 0, 1) gives
            // "1_0.5_0_1" under a dot-decimal culture.
            return color.r +"_"+ color.g +"_"+ color.b +"_"+ color.a;
        }

        /// <summary>
        /// Returns white when Init recorded no "_Color" for that index, the same as for an index
        /// outside the list.
        /// </summary>
        public Color GetCustomColor(int index)
        {
            if (colorDic.ContainsKey(index))
            {
                return colorDic[index];
            }
            return Color.white;
        }

        /// <summary>
        /// Returns null when the material had no "_MainTex", or when its texture was "self" or
        /// failed to resolve.
        /// </summary>
        public string GetCustomTexID(int index)
        {
            if (texBundleIdDic.ContainsKey(index))
            {
                return texBundleIdDic[index];
            }
            return null;
        }
    }
}
