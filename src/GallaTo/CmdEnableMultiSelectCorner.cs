/*
 * Sets the shared Selector's EnableMultiSelectCorner flag as soon as the command is read from
 * JSON; Execute and UnExecute do nothing, so running or undoing the command changes nothing.
 */
using UnityEngine;
using Dranonor;
using LitJson;

namespace GallaTo
{
    public class CmdEnableMultiSelectCorner:ObjectCommand
    {
        public CmdEnableMultiSelectCorner()
        {
        }

        public override void Execute()
        {
        }

        public override void UnExecute()
        {
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("enable"))
            {
                Selector.Instance.EnableMultiSelectCorner = bool.Parse(jsonData["enable"].ToString());
            }
        }
    }
}
