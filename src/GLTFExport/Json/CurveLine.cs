using UnityEngine;
using LitJson;

namespace GLTFExport.Json
{
    /// <summary>
    /// A curve line; loading and saving come entirely from BaseObject.
    /// </summary>
    public class CurveLine : BaseObject
    {
        public CurveLine() : base()
        {
        }
    }
}
