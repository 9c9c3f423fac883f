using UnityEngine;
using Dranonor;
using LitJson;

namespace GLTFExport.Split
{
    using GLTFExport.All;
    /// <summary>
    /// ClsID 24 maps here through the Dranonor.BaseObject overload of CreateObject. All behaviour
    /// comes from BaseObject.
    /// </summary>
    public class LeakWaterLine : BaseObject
    {

        public LeakWaterLine()
        {
            
        }
    }
}
