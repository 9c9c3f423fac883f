/*
 * Switches off the Switch3DPanel component when the panel exists; the command reads no JSON
 * fields.
 */
using LitJson;
using UnityEngine;

namespace Dranonor
{
    class CmdHideSwitch3DPanel : BaseCommand
    {
        public CmdHideSwitch3DPanel() { }
        public override void Execute()
        {
            if (Switch3DPanel.Instance)
            {
                // Only the component's enabled flag changes, and the GameObject's active state is
                // left as it is.
                Switch3DPanel.Instance.enabled = false;
            }
        }

        public override void UnExecute()
        {
        }
        public override void FromJson(JsonData jsonData)
        {
        }
    }
}
