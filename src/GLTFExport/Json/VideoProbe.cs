using UnityEngine;
using LitJson;

namespace GLTFExport.Json
{
    /// <summary>
    /// A video probe; it loads and saves like Placement.
    /// </summary>
    public class VideoProbe : Placement
    {
        public VideoProbe() : base()
        {
        }
    }
}
