using UnityEngine;
using LitJson;

namespace GLTFExport.Json
{
    /// <summary>
    /// A room's roof; loading and saving come entirely from BaseObject.
    /// </summary>
    public class Roof : BaseObject
    {
        public Roof() : base()
        {
        }
    }
}
