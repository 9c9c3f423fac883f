using UnityEngine;
using LitJson;

namespace GLTFExport.Json
{
    /// <summary>
    /// An arrow data line; loading and saving come entirely from BaseObject.
    /// </summary>
    public class ArrowDataLine : BaseObject
    {
        public ArrowDataLine() : base()
        {
        }
    }
}
