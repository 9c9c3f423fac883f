/*
 * Command that asks the hosting web page to hide its window, calling the page's JavaScript
 * function uModel.externalInterface with HideWindow through Unity's Application.ExternalCall; it
 * reads nothing from JSON.
 */
using Dranonor;
using UnityEngine;
using LitJson;

namespace QuameLor
{
    class CmdHideWindow : BaseCommand
    {
        private string html;
        private string title;
        private string width;
        private string height;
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

        public override void FromJson(JsonData jsonData)
        {
            
        }

    }
}
