using UnityEngine;
using LitJson;

namespace GLTFExport.Json
{
    /// <summary>
    /// A building; loading and saving come entirely from BaseObject.
    /// </summary>
    public class Building : BaseObject
    {
        public Building() : base()
        {
        }
    }
}
