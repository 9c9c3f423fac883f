using System;
using System.Collections.Generic;

namespace Dranonor
{
    /// <summary>
    /// Finds the scene objects for the search boxes (SearchPage, SearchPanel).
    /// </summary>
    public static class Searcher
    {
        /// <summary>
        /// The objects whose name or user ID contains text, ignoring case. Empty text finds
        /// nothing.
        /// </summary>
        public static List<BaseObject> Search(string text)
        {
            List<BaseObject> result = new List<BaseObject>();
            if (string.IsNullOrEmpty(text) || ObjectManager.Instance == null)
            {
                return result;
            }
            foreach (BaseObject bo in ObjectManager.Instance.objectDict.Values)
            {
                if (bo == null)
                {
                    continue;
                }
                if (Contains(bo.Name, text) || Contains(bo.UserID, text))
                {
                    result.Add(bo);
                }
            }
            return result;
        }

        static bool Contains(string value, string text)
        {
            return !string.IsNullOrEmpty(value) && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
