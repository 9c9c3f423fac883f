/*
 * Ends editing of all lines in the line tool unless the JSON sets clear to false, and leaves the
 * tool enabled.
 */
using UnityEngine;
using LitJson;

namespace Dranonor
{
    public class CmdStopEditLines : ObjectCommand
    {
        private bool clear = true;

        public override void Execute()
        {
            if(this.clear) {
                LineTool.Instance.EndEditAll();
            }
            if(!LineTool.Instance.enabled) {
                LineTool.Instance.enabled = true;
            }
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            clear = true;
            if(jsonData.ContainsKey("clear")) {
                // bool.Parse accepts only true or false, in any case; any other text throws.
                clear = bool.Parse(jsonData["clear"].ToString());
            }
        }
    }
}
