/*
 * Turns the 3D toggle of the Switch3DPanel instance on or off from the "state" value, and does
 * nothing when that panel is absent.
 */
using LitJson;
using UnityEngine;

namespace Dranonor
{
    class CmdChangeToggle3D : BaseCommand
    {
        /// <summary>
        /// Stays true when the JSON has no "state" key; bool.Parse throws on text other than true
        /// or false, in any letter case.
        /// </summary>
        protected bool state = true;
        public CmdChangeToggle3D() { }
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
            if (jsonData.ContainsKey("state"))
            {
                state = bool.Parse(jsonData["state"].ToString());
            }
        }
    }
}
