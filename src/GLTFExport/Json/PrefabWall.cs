using UnityEngine;
using LitJson;

namespace GLTFExport.Json
{
    /// <summary>
    /// A wall built from prefab pieces; it loads and saves like Wall.
    /// </summary>
    public class PrefabWall : Wall
    {
        public PrefabWall() : base()
        {
        }
    }
}
