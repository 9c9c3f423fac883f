/*
 * Calls TimerFuncManager to unregister the timer named by the "name" key, which FromJson must read
 * first. If the key is absent, the name stays the empty string, and UnExecute does nothing to
 * re-register the timer.
 */
using LitJson;
using System.Linq.Expressions;
using UnityEngine;
using System.Security.Cryptography;
using UnityEngine.PlayerLoop;

namespace Dranonor
{
    class CmdUnregTimerCmd : BaseCommand
    {
        string name = string.Empty;

        public override void Execute()
        {
            TimerFuncManager.Instance.UnregTimerFunc(name);
        }

        public override void UnExecute()
        {
            
        }


        #region Json
        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("name"))
            {
                name = jsonData["name"].ToString();
            }
        }
        #endregion

    }

}
