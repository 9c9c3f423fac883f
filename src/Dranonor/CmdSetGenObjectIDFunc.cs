/*
 * When executed, sets the ObjectManager's GenIdFunc selector to the integer from the "func" JSON
 * key, 0 by default. FromJson does not call the base FromJson, and UnExecute does nothing.
 */
using Vectrosity;
using UnityEngine;

namespace Dranonor
{
    public class CmdSetGenObjectIDFunc : BaseCommand
    {
        private int func = 0;

        public CmdSetGenObjectIDFunc()
            : base()
        {
        }

        public override void Execute()
        {
            ObjectManager.Instance.GenIdFunc = func;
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
            if (jsonData.ContainsKey("func"))
            {
                func = int.Parse(jsonData["func"].ToString());
            }
        }
    }
}
