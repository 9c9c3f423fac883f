/*
 * Sets the Switch3DPanel's 3D toggle like CmdChangeToggle3D, but reads the value from the "enable"
 * key.
 */
using LitJson;
using UnityEngine;

namespace Dranonor
{
    class CmdSwitchCameraTo3D : BaseCommand
    {
        protected bool state = true;
        public CmdSwitchCameraTo3D() { }
        public override void Execute()
        {
            if (Switch3DPanel.Instance)
            {
                Switch3DPanel.Instance.Toggle3D = state;
            }
        }

        public override void UnExecute()
        {
        }
        public override void FromJson(JsonData jsonData)
        {
            // A missing key leaves state true, and text other than true or false makes bool.Parse
            // throw.
            if (jsonData.ContainsKey("enable"))
            {
                state = bool.Parse(jsonData["enable"].ToString());
            }
        }
    }
}
