using UnityEngine;
using LitJson;

namespace GLTFExport.Json
{
    /// <summary>
    /// The scene's world; loading and saving come entirely from BaseObject.
    /// </summary>
    public class World : BaseObject
    {
        public World() : base()
        {
        }
    }
}
