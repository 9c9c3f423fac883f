/*
 * Asks the hosting web page to hide its window through Application.ExternalCall; undo does nothing
 * and the command reads nothing from JSON.
 */
using UnityEngine;
using Dranonor;

namespace GallaTo
{
    class CmdHideWindow : BaseCommand
    {
        string html;
        string title;
        string width;
        string height;

        public CmdHideWindow()
        {

        }

        public override void Execute()
        {
            Application.ExternalCall("uModel.externalInterface", "HideWindow");
        }

        public override void UnExecute()
        {

        }

        public override void FromJson(LitJson.JsonData jsonData)
        {

        }
    }
}
