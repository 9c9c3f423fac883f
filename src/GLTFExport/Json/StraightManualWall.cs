using UnityEngine;
using LitJson;

namespace GLTFExport.Json
{
    /// <summary>
    /// A straight wall drawn by hand; it loads and saves like Wall.
    /// </summary>
    public class StraightManualWall : Wall
    {
        public StraightManualWall() : base()
        {
        }
    }
}
