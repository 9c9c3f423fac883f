/*
 * Base for a set of component types that can be attached to and removed from a bundle object's
 * GameObject.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    public abstract class ScriptBundle
    {
        protected List<System.Type> types;

        public virtual void AddScriptToObj(GameObject obj, BundleObj bundleObj)
        { }

        /// <summary>
        /// Destroys the first component of each listed type. Subclasses must fill types before this
        /// is called.
        /// </summary>
        public virtual void RemoveScriptFromObj(GameObject obj, BundleObj bundleObj)
        {
            List<System.Type> types = this.types;
            for (int x = 0; x < types.Count; x++)
            {
                Component cp = obj.GetComponent(types[x]);
                if (cp != null)
                {
                    Object.DestroyObject(cp);
                }
            }
        }
    }
}
