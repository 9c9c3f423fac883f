using UnityEngine;
using LitJson;

namespace GLTFExport.Json
{
    /// <summary>
    /// A route; loading and saving come entirely from BaseObject.
    /// </summary>
    public class Route : BaseObject
    {
        public Route() : base()
        {
        }
    }
}
