/*
 * When executed, sets the UserObjectManager's ValidityCheck switch from the "check" JSON key,
 * which defaults to false. UnExecute leaves the switch as it is.
 */
using Vectrosity;
using UnityEngine;

namespace Dranonor
{
    public class CmdCheckUserObjectValidity : BaseCommand
    {
        private bool check = false;

        public CmdCheckUserObjectValidity()
            : base()
        {
        }

        public override void Execute()
        {
            UserObjectManager.Instance.ValidityCheck = check;
        }

        public override void UnExecute()
        {

        }

        public override string ToJson()
        {
            LitJson.JsonWriter write = new LitJson.JsonWriter();
            return write.ToString();
        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("check"))
            {
                // bool.Parse accepts "true" or "false" in any letter case and throws on any other
                // text.
                check = bool.Parse(jsonData["check"].ToString());
            }
        }
    }
}
