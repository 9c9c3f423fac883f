using UnityEngine;
using LitJson;

namespace GLTFExport.Json
{
    /// <summary>
    /// A room; loading and saving come entirely from BaseObject.
    /// </summary>
    public class Room : BaseObject
    {
        public Room() : base()
        {
        }
    }
}
