using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// BaseApp puts it on an object named "ColliderHelper" under the singleton object.
    /// The code calls none of its members, so it holds none.
    /// </summary>
    public class ColliderHelper : MonoBehaviour
    {
    }
}
