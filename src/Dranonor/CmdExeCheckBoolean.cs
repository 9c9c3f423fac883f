/*
 * Command that reads a boolean from ObjectManager through the fromBuffer path and then runs either
 * the trueCmds or the falseCmds JSON through CommandManager.
 */
using LitJson;
using System;

namespace Dranonor
{
    /// <summary>
    /// 命令类：判断布尔值以返回是否执行真假命令
    /// </summary>
	public class CmdExeCheckBoolean : ObjectCommand
    {
        private JsonData trueCmds;
        private JsonData falseCmds;
        
		public CmdExeCheckBoolean()
        {

		}

        public override void Execute()
        {
            // Only an ObjectManager source is supported; any other fromBuffer key throws.
            if (fromBuffer.Key == "ObjectManager")
            {
                // The property at the path must be a bool, or the unboxing cast fails.
                bool condition = (bool)Util.GetPropertyByPath(ObjectManager.Instance, fromBuffer.Value);
                if (condition==true)
                {
                    CommandManager.Instance.RunJson(trueCmds,true);
                }
                else
                {
                    CommandManager.Instance.RunJson(falseCmds, true);
                }             
            }
            else
            {
                throw new Exception("Command " + GetType().Name + " parse \"fromBuffer\", but cann't find " + fromBuffer.Key);
            }
        }

        public override void UnExecute()
        {
            
        }
        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            // A missing branch leaves its field null, and that null is still passed to RunJson if
            // that branch is chosen.
            if (jsonData.ContainsKey("trueCmds"))
            {
                trueCmds = jsonData["trueCmds"];
            }
            if (jsonData.ContainsKey("falseCmds"))
            {
                falseCmds = jsonData["falseCmds"];
            }
        }
    }
}
