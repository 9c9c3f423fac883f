/*
 * Indexes BaseObjects by UserID. objectList keeps every added object, and objectDict keeps one
 * object per id, pointing at the most recently added one. AddObject also records in prefixDict,
 * for each id prefix, the largest numeric suffix seen after the last underscore. Lookups by id
 * check objectDict first, so FindObjects returns an empty list for an id with no dictionary entry.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dranonor
{
    public class UserObjectManager : MonoBehaviour
    {		
        private Dictionary<string, BaseObject> objectDict = new Dictionary<string, BaseObject>();
        
        public List<BaseObject> objectList = new List<BaseObject>();
        /// <summary>
        /// Largest integer suffix seen for each prefix: "Wall_3" followed by "Wall_7" leaves "Wall"
        /// mapped to 7. Only AddObject writes it, so removing objects never lowers a value.
        /// </summary>
        public Dictionary<string, int> prefixDict = new Dictionary<string, int>();
        
        /// <summary>
        /// When false, AddObject skips counting existing objects with the same id and returns 1.
        /// </summary>
        bool validityCheck = true;

        public bool ValidityCheck
        {
            get { return validityCheck; }
            set { validityCheck = value; }
        }

        public static UserObjectManager Instance
        {
            get;
            private set;
        }

        void Awake()
        {
            Instance = this;
        }
 
		public int getObjectNum()
		{
			return objectList.Count;
		}
		
		/// <summary>
		/// Only indexes past the end give null, so i must not be negative.
		/// </summary>
		public BaseObject getObjectByIdx(int i)
		{
			if(i >= objectList.Count){
				return null;
			}
			return objectList[i];
		}


        /// <summary>
        /// Returns 1 plus the number of objects already listed under this UserID when validityCheck
        /// is on and the id is already registered; otherwise it returns 1. Example: with two
        /// objects already under "Door_2", adding a third returns 3, makes it the dictionary entry,
        /// and sets prefixDict["Door"] to at least 2.
        /// </summary>
        public int AddObject(BaseObject baseObj)
        {
            int count = 0;
            if ( validityCheck && objectDict.ContainsKey(baseObj.UserID))
            {
                for (int i = 0; i < objectList.Count; ++i)
                {
                    BaseObject bo = objectList[i];
                    if (bo.UserID == baseObj.UserID)
                    {
                        count++;
                    }
                        
                }
            }
          

            objectDict[baseObj.UserID] = baseObj;
            objectList.Add(baseObj);
            count++;
            // Ids without an underscore, or with a suffix that does not parse as an integer, such
            // as "Door_a" or "Door_", leave prefixDict unchanged.
            int lastIdx = baseObj.UserID.LastIndexOf("_");
      
            if (lastIdx >= 0)
            {
                int basevalue;
                string prefix = baseObj.UserID.Substring(0, lastIdx);
                string time = baseObj.UserID.Substring(lastIdx + 1);
                if (time != null && time.Length > 0 && int.TryParse(time,out basevalue))
                {
                    int oldvalue = 0;
                    if (prefixDict.ContainsKey(prefix))
                    {
                        oldvalue = prefixDict[prefix];
                    }
                    if (basevalue > oldvalue)
                    {
                        prefixDict[prefix] = basevalue;
                    }
                }
            }

            return count;
        }


        /// <summary>
        /// Removes the id's dictionary entry and drops baseObj from the list. The dictionary then
        /// points back at the last remaining list entry with the same id, if there is one, so
        /// FindObject keeps working while duplicates remain.
        /// </summary>
        public void RemoveObject(BaseObject baseObj)
        {
            if(string.IsNullOrEmpty(baseObj.UserID))
                return;

            if (!objectDict.ContainsKey(baseObj.UserID))
            {
                return;
            }

            objectDict.Remove(baseObj.UserID);

            for (int i = 0; i < objectList.Count; ++i)
            {
                BaseObject bo = objectList[i];
                if (bo.UserID == baseObj.UserID)
                {
                    // Removes baseObj itself by reference, not the element at index i.
                    objectList.Remove(baseObj);
                }
            }

            for (int i = objectList.Count - 1; i >= 0; --i)
            {
                if (objectList[i].UserID == baseObj.UserID)
                {
                    objectDict[baseObj.UserID] = objectList[i];
                    break;
                }
            }
        }

        public void OnDestroyObject(BaseObject bo)
        {
            RemoveObject(bo);
        }

        public BaseObject FindObject(string userId)
        {
            if (!objectDict.ContainsKey(userId))
            {
                return null;
            }
            
            BaseObject ret = objectDict[userId];
            return ret;
        }

        public List<BaseObject> FindObjects(string userId)
        {
            return FindObjects(userId, null);
        }

        /// <summary>
        /// A null or empty tag returns every object with the id; otherwise only those whose
        /// GameObject tag equals tag are returned.
        /// </summary>
        public List<BaseObject> FindObjects(string userId, string tag)
        {
            bool withTag = !string.IsNullOrEmpty(tag);

            List<BaseObject> objs = new List<BaseObject>();
            if (!objectDict.ContainsKey(userId))
            {
                return objs;
            }

            for (int i = 0; i < objectList.Count; ++i)
            {
                BaseObject bo = objectList[i];
                if (bo.UserID == userId)
                {
                    if (withTag)
                    {
                        if (bo.CompareTag(tag))
                        {
                            objs.Add(bo);
                        }
                    }
                    else
                    {
                        objs.Add(bo);
                    }
                }
            }
            

            return objs;
        }

        /// <summary>
        /// Matches on a Unity tag equal to the type's simple name, not on the object's runtime
        /// type, so an object with that tag but of another type yields a null entry from the as
        /// cast.
        /// </summary>
        public List<T> FindAllObjectByType<T>() where T : BaseObject
        {
            string tag = typeof(T).Name;
            List<T> retList = new List<T>();
            for (int i = 0; i < objectList.Count; ++i)
            {
                if (objectList[i].CompareTag(tag))
                {
                    T tobj = objectList[i] as T;
                    retList.Add(tobj);
                }
            }
            return retList;
        }

         /// <summary>
         /// A null or empty id logs an error and returns false.
         /// </summary>
         public bool ContainObject(string userId)
         {
             if (string.IsNullOrEmpty(userId))
             {
                 Debug.LogError("FindObject User Id is null");
                 return false;
             }
             	
             if (objectDict.ContainsKey(userId))
             {
                 return true;
             }           
             return false;
         }
    }
}
