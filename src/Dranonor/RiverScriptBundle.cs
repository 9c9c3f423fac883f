using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Script bundle "River": an object that takes the material gets a WaterEffect, which scrolls
    /// the material's texture so the surface flows. RemoveScriptFromObj (ScriptBundle) takes it off.
    /// </summary>
    public class RiverScriptBundle : ScriptBundle
    {
        public RiverScriptBundle()
        {
            types = new List<System.Type>() { typeof(WaterEffect) };
        }

        public override void AddScriptToObj(GameObject obj, BundleObj bundleObj)
        {
            for (int i = 0; i < types.Count; i++)
            {
                if (obj.GetComponent(types[i]) == null)
                {
                    obj.AddComponent(types[i]);
                }
            }
        }
    }
}
