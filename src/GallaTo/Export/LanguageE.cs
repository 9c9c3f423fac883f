/*
 * Translates a fixed set of Chinese structure words into English once the static constructor has
 * filled the table. Translation happens only when Language.language is "en".
 */
using UnityEngine;
using Dranonor;
using System.Collections.Generic;
using System;
namespace GallaTo.Export
{
    public class LanguageE
    {
        static Dictionary<string, string> enDict;
        static LanguageE()
        {
            Dictionary<string, string> tempDict = new Dictionary<string, string>();
            //structure word
            tempDict.Add("园区", "Park");
            tempDict.Add("小品", "Sundries");
            tempDict.Add("建筑", "Building");
            tempDict.Add("楼层", "Floor");
            tempDict.Add("房间", "Room");
            tempDict.Add("组", "Group");
            tempDict.Add("门", "Door");
            tempDict.Add("放样物体", "LoftingObject");
            tempDict.Add("漏水线", "WaterLeakageDetector");
            tempDict.Add("贴片", "Paster");
            tempDict.Add("版本", "Version");
            tempDict.Add("独立设备", "IndependentDevice");
            tempDict.Add("数据来源", "DataSource");
            tempDict.Add("来源版本", "FromVersion");

            enDict = tempDict;
        }
        /// <summary>
        /// Example: with "en", get("楼层") returns "Floor", while an unknown word logs a warning and
        /// comes back unchanged. In any other language the input is returned without lookup. A null
        /// input under "en" makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public static string get(string givenString)
        {
            string outString = givenString;
            if (Language.language.Equals("en"))
            {
                if (enDict.ContainsKey(outString))
                {
                    return enDict[outString];
                }
                else
                {
                    Debug.LogWarning("Do not have Translation");
                }
            }
            return outString;
        }
    }
}
