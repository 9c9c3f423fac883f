using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// The editor puts it, disabled, on an object named "FacadesToggle" under the GUI panel root (EditApp).
    /// The code calls none of its members, so it holds none.
    /// </summary>
    public class FacadesToggle : MonoBehaviour
    {
    }
}
