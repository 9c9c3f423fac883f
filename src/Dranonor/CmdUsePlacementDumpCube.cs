/*
 * When executed, sets the static Placement.UseDumpCube switch from the "enable" JSON key, which
 * defaults to true. The base FromJson is not called, and UnExecute does nothing.
 */
using UnityEngine;

namespace Dranonor
{
    public class CmdUsePlacementDumpCube : BaseCommand
    {
        private bool check = true;

        public CmdUsePlacementDumpCube()
            : base()
        {
        }

        public override void Execute()
        {
            Placement.UseDumpCube = check;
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
            if (jsonData.ContainsKey("enable"))
            {
                check = bool.Parse(jsonData["enable"].ToString());
            }
        }
    }
}
