/*
 * Switches the application to its welcome screen through BaseApp when executed; undo and JSON
 * loading do nothing.
 */
using UnityEngine;
using Dranonor;
using GallaTo;

namespace GallaTo
{
    class CmdLoadAutoSavedScene : BaseCommand
    {
        public CmdLoadAutoSavedScene()
        {
        }

        public override void Execute()
        {
            BaseApp.Instance.ChangeToWelcome();
        }

        public override void UnExecute()
        {

        }

        public override void FromJson(LitJson.JsonData jsonData)
        {

        }
    }
}
