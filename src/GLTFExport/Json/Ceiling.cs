using UnityEngine;
using LitJson;

namespace GLTFExport.Json
{
    /// <summary>
    /// A room's ceiling; loading and saving come entirely from BaseObject.
    /// </summary>
    public class Ceiling : BaseObject
    {
        public Ceiling() : base()
        {
        }
    }
}
