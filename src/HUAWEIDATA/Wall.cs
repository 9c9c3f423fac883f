using UnityEngine;

namespace HUAWEIDATA
{
    /// <summary>
    /// An imported straight wall, from its start point to its end point.
    /// </summary>
    public class Wall : BaseObject
    {
        public Vector3 StartPosition { get; set; }

        public Vector3 EndPosition { get; set; }
    }
}
