using UnityEngine;

namespace HUAWEIDATA
{
    /// <summary>
    /// One object of an imported site description: its ID and its position.
    /// </summary>
    public class BaseObject
    {
        public string ID { get; set; }

        public Vector3 Position { get; set; }
    }
}
