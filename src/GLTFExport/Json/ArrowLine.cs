using UnityEngine;
using LitJson;

namespace GLTFExport.Json
{
    /// <summary>
    /// An arrow line; loading and saving come entirely from BaseObject.
    /// </summary>
    public class ArrowLine : BaseObject
    {
        public ArrowLine() : base()
        {
        }
    }
}
