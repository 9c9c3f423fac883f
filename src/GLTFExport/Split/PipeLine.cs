using UnityEngine;
using Dranonor;
using LitJson;

namespace GLTFExport.Split
{
    using GLTFExport.All;
    /// <summary>
    /// ClsID 21 maps here through the Dranonor.BaseObject overload of CreateObject. All behaviour
    /// comes from BaseObject.
    /// </summary>
    public class PipeLine : BaseObject
    {

        public PipeLine()
        {
            
        }

    }
}
