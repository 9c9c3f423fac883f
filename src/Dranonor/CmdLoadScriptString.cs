/*
 * Runs a script string taken from the command's JSON. UserInfo.usedScriptLanguageName picks the
 * engine: "Scropio" goes to ScriptManager.LoadString and "Jurassic" goes to
 * JSUtil.ExecuteScriptString. FromJson must fill the script before Execute runs.
 */
using LitJson;
using System;

using Jurassic;
using Jurassic.Library;

namespace Dranonor
{
    public class CmdLoadScriptString : BaseCommand
    {
        private string script;

        public CmdLoadScriptString ()
        {
        }

        public override void Execute()
        {
            // With any other language name nothing runs, and UnExecute has nothing to undo.
            if (UserInfo.usedScriptLanguageName.Equals("Scropio"))
            {
                ScriptManager.GetInstance().LoadString(script);
            }
            else if (UserInfo.usedScriptLanguageName.Equals("Jurassic"))
            {
                JSUtil.ExecuteScriptString(script);
            }
        }

        public override void UnExecute ()
        {
        }

        public override void FromJson (JsonData jsonData)
        {
            base.FromJson (jsonData);
            // Without a "script" key, the script keeps its earlier value.
            if (jsonData.ContainsKey ("script"))
            {
                script = jsonData ["script"].ToString ();
            }
        }
    }
}
