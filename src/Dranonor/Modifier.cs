/*
 * Base for modifiers that track BaseObjects by ID, apply an effect to each one when it is added
 * and undo the effect when it is removed. objectDict gives lookup by ID and objectList keeps
 * insertion order; the two are always updated together. Subclasses override applyModify and
 * resetModify. AddObject and RemoveObject also report to manager, which must be set before either
 * is called.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    public class Modifier : MonoBehaviour
    {
        public string id;
        public ModifierManager manager;

        // -- dictionary to store id:BaseObject pairs
        public Dictionary<string, BaseObject> objectDict = new Dictionary<string, BaseObject>();
        // -- list to store all objects
        public List<BaseObject> objectList = new List<BaseObject>();

        protected virtual void applyModify(BaseObject bo){}
        protected virtual void resetModify(BaseObject bo){}
        
        /// <summary>
        /// return all items effected by this modifier.
        /// </summary>
        /// <returns></returns>
        public List<BaseObject> GetObjects()
        {
            return objectList;
        }

        public BaseObject FindObject(string id)
        {
            if (!objectDict.ContainsKey(id))
            {
                return null;
            }
            else
            {
                return objectDict[id];
            }
        }

        public void AddObject(BaseObject bo)
        {
            // A duplicate ID is ignored, so the effect is applied at most once per object.
            if (objectDict.ContainsKey(bo.ID))
                return;

            objectDict.Add(bo.ID, bo);
            objectList.Add(bo);

            applyModify(bo);
            this.manager.AddObjectModToDic(bo, this);
        }

        /// <summary>
        /// Objects whose ID is not tracked are ignored; otherwise the entry is dropped before the
        /// effect is undone.
        /// </summary>
        public void RemoveObject(BaseObject bo)
        {
            if (!objectDict.ContainsKey(bo.ID))
                return;

            objectDict.Remove(bo.ID);
            objectList.Remove(bo);

            resetModify(bo);
            this.manager.removeObjectModFormDic(bo, this);
        }

        /// <summary>
        /// Undoes the effect on each object and empties both collections, but unlike RemoveObject
        /// it does not notify manager.
        /// </summary>
        public virtual void Clear()
        {
            for (int i = 0; i < objectList.Count; i++)
            {
                BaseObject bo = objectList[i];
                this.resetModify(bo);
            }

            this.objectDict.Clear();
            this.objectList.Clear();
        }
    }
}
