using UnityEngine;
using LitJson;

namespace GLTFExport.Json
{
    /// <summary>
    /// A room's floor; loading and saving come entirely from BaseObject.
    /// </summary>
    public class Floor : BaseObject
    {
        public Floor() : base()
        {
        }
    }
}
