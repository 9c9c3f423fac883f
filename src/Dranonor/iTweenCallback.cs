using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Holder of the commands to run when one tween ends: CmdMoveTo puts it on its own object and
    /// names that object as the tween's oncomplete target. On the oncomplete message the commands
    /// are queued on the CommandManager and the holder is removed.
    /// </summary>
    public class iTweenCallback : MonoBehaviour
    {
        /// <summary>
        /// One command object or an array of them, as CommandManager.RunJson takes.
        /// </summary>
        public JsonData Cmds;

        void oncomplete()
        {
            if (Cmds != null && CommandManager.Instance != null)
            {
                CommandManager.Instance.RunJson(Cmds);
            }
            Cmds = null;
            Destroy(gameObject);
        }
    }
}
