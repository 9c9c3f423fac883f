/*
 * Static registry that maps keys to ScriptBundle instances.
 */
using System.Collections.Generic;
namespace Dranonor
{
    public class ScriptBunldeLib
    {
        private static Dictionary<string, ScriptBundle> typeDic;

        public static void Init(Dictionary<string, ScriptBundle> map)
        {
            typeDic = map;
        }

        /// <summary>
        /// Init must run before this; an unknown key returns null.
        /// </summary>
        public static ScriptBundle GetScriptBundle(string key)
        {
            if (typeDic.ContainsKey(key))
            {
                return typeDic[key];
            }
            return null;
        }
    }
}
