using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Dranonor.AssetBundle
{
    /// <summary>
    /// The name-to-MD5 tables of a model bundle, read from its "MainText" text asset. The text is a
    /// JSON object with two tables, each mapping a name used inside the bundle to the MD5 of its
    /// content: {"textures":{"name":"md5",...},"materials":{"name":"md5",...}}. A missing table is
    /// left empty, and text that is not JSON leaves both empty.
    /// </summary>
    public class MainTextTable
    {
        Dictionary<string, string> textureMD5Dict = new Dictionary<string, string>();
        Dictionary<string, string> materialMD5Dict = new Dictionary<string, string>();

        public void Read(string text, string bundleId)
        {
            Clear();
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            JsonData data;
            try
            {
                data = JsonMapper.ToObject(text);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning(bundleId + " MainText is not valid: " + e.Message);
                return;
            }
            if (!data.IsObject)
            {
                return;
            }
            ReadTable(data, "textures", textureMD5Dict);
            ReadTable(data, "materials", materialMD5Dict);
        }

        static void ReadTable(JsonData data, string key, Dictionary<string, string> dict)
        {
            if (!data.ContainsKey(key) || !data[key].IsObject)
            {
                return;
            }
            foreach (KeyValuePair<string, JsonData> item in data[key].Inst_Object)
            {
                if (item.Value != null)
                {
                    dict[item.Key] = item.Value.ToString();
                }
            }
        }

        /// <summary>
        /// Null when the name is not in the table.
        /// </summary>
        public string GetTextureMD5(string texName)
        {
            return Find(textureMD5Dict, texName);
        }

        public string GetMaterialMD5(string matName)
        {
            return Find(materialMD5Dict, matName);
        }

        /// <summary>
        /// After a material has been renamed to its MD5, its entry is keyed by the new name.
        /// </summary>
        public void RenameMaterial(string oldName, string newName)
        {
            string md5 = Find(materialMD5Dict, oldName);
            if (oldName != null)
            {
                materialMD5Dict.Remove(oldName);
            }
            if (newName != null)
            {
                materialMD5Dict[newName] = md5 ?? newName;
            }
        }

        public void Clear()
        {
            textureMD5Dict.Clear();
            materialMD5Dict.Clear();
        }

        static string Find(Dictionary<string, string> dict, string name)
        {
            string md5;
            if (name != null && dict.TryGetValue(name, out md5))
            {
                return md5;
            }
            return null;
        }
    }
}
