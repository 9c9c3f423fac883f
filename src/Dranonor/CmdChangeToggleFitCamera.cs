/*
 * Asks the Switch3DPanel instance to fit its camera, and does nothing when there is no panel; the
 * command reads no JSON fields.
 */
using LitJson;
using UnityEngine;

namespace Dranonor
{
    class CmdChangeToggleFitCamera : BaseCommand
    {
        public CmdChangeToggleFitCamera() { }
        public override void Execute()
        {
            if (Switch3DPanel.Instance)
            {
                Switch3DPanel.Instance.FitCamera();
            }
        }

        public override void UnExecute()
        {
        }
        public override void FromJson(JsonData jsonData)
        {
        }
    }

    /// <summary>
    /// Adds no members, so it behaves exactly like its base class under a second command name.
    /// </summary>
    class CmdCameraFitToSelection : CmdChangeToggleFitCamera
    {
        public CmdCameraFitToSelection() : base()
        { }
    }
}
