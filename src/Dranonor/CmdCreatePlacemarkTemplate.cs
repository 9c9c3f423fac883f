/*
 * Adds a new placemark template to PlacemarkManager, keyed by the template's own "name" field. If
 * that name is already taken, it logs an error and keeps the existing template.
 */
using LitJson;
using UnityEngine;

namespace Dranonor
{
    class CmdCreatePlacemarkTemplate : BaseCommand
    {
        protected JsonData template;
        protected string name;

        public CmdCreatePlacemarkTemplate() { }

        public override void Execute()
        {
            if (!PlacemarkManager.Instance.PlacemarkTemplate.ContainsKey(name))
            {
                PlacemarkManager.Instance.PlacemarkTemplate.Add(name, template);
            }
            else
            {
                UnityEngine.Debug.LogError("The template [" + name + "] already exists!");
            }
        }


        public override void UnExecute()
        {
        }
        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("template"))
            {
                template = jsonData["template"];
                // The key comes from inside the template, so the stored name always matches the
                // template's "name" field.
                name = template["name"].ToString();
            }
        }
    }
}
