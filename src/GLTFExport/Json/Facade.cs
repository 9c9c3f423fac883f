using UnityEngine;
using LitJson;

namespace GLTFExport.Json
{
    /// <summary>
    /// A facade; it loads and saves like Placement.
    /// </summary>
    public class Facade : Placement
    {
        public Facade() : base()
        {
        }
    }
}
