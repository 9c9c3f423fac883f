using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// BaseApp puts it on an object named "FloorPlanTipManager" under the singleton object.
    /// The code calls none of its members, so it holds none.
    /// </summary>
    public class FloorPlanTipManager : MonoBehaviour
    {
    }
}
