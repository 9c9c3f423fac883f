/*
 * Removes the placemark template whose name comes from the JSON "name" key. A missing template is
 * only written to the regular log, not reported as an error, and UnExecute does not restore a
 * removed template.
 */
using LitJson;
using System.Collections.Generic;
using UnityEngine;


namespace Dranonor
{
    class CmdDestroyPlacemarkTemplate : BaseCommand
    {
        protected string templateName;

        public CmdDestroyPlacemarkTemplate() { }
        public override void Execute()
        {
            if (PlacemarkManager.Instance.PlacemarkTemplate.ContainsKey(templateName))
            {
                PlacemarkManager.Instance.PlacemarkTemplate.Remove(templateName);
            }
            else
            {
                Debug.Log("The template [" + templateName + "] not exists!");
            }
        }

        public override void UnExecute()
        {
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("name"))
            {
                templateName = jsonData["name"].ToString();
            }
        }
    }
}
