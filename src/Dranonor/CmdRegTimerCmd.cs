/*
 * Registers a named timer that replays the JSON list under the "runCmds" key through
 * CommandManager when it fires, with its delay and looping taken from "time" and "loop". A name
 * that is already registered leaves the existing timer untouched.
 */
using System;
using LitJson;
using System.Linq.Expressions;
using UnityEngine;
using System.Security.Cryptography;
using UnityEngine.PlayerLoop;

namespace Dranonor
{
    class CmdRegTimerCmd : BaseCommand
    {
        /// <summary>
        /// A missing "name" key leaves the empty string as the timer's name.
        /// </summary>
        string name = string.Empty;
        JsonData runCmds;
        float time;
        bool loop = false;

        public override void Execute()
        {
            if (!TimerFuncManager.Instance.IsRegTimerFunc(name))
            {
                System.Action act = () => {
                    if (runCmds != null)
                    {
                        CommandManager.Instance.RunJson(runCmds, true);
                    }
                };
                TimerFuncManager.Instance.RegTimerFunc(name, time, act, loop);
            }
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
            if (jsonData.ContainsKey("time"))
            {
                // On a failed parse, TryParse writes 0 into time (and false into loop below), so a
                // malformed value replaces any earlier one rather than being ignored.
                float.TryParse(jsonData["time"].ToString(), out time);
            }
            if (jsonData.ContainsKey("loop"))
            {
                bool.TryParse(jsonData["loop"].ToString(), out loop);
            }
            if (jsonData.ContainsKey("runCmds"))
            {
                runCmds = jsonData["runCmds"];
            }
        }
        #endregion

    }

}
