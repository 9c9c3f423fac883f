using System.Collections.Generic;
using UnityEngine;

namespace HUAWEIDATA
{
    /// <summary>
    /// An imported room, given by the points of its outline.
    /// </summary>
    public class Room : BaseObject
    {
        public List<Vector3> ShapePoints = new List<Vector3>();
    }
}
