/*
 * Changes one setting in a placemark template's "showMapping" object. FromJson reads the template
 * name, a path and a config value. Execute looks the template up by name and passes its
 * "showMapping" entry, the path and the config to PlacemarkManager.setPropertyByPath. An unknown
 * template name logs an error.
 */
using LitJson;
using UnityEngine;

namespace Dranonor
{
    class CmdSetPlacemarkTemplateConfig : BaseCommand
    {
        protected string name;
        protected string path;
        protected JsonData config;

        public CmdSetPlacemarkTemplateConfig() { }
        public override void Execute()
        {
            if (PlacemarkManager.Instance.PlacemarkTemplate.ContainsKey(name))
            {
                var template = PlacemarkManager.Instance.PlacemarkTemplate[name];
                // Inst_Object is LitJson's underlying key-value store for a JSON object, so the
                // template must be an object that holds a "showMapping" entry.
                var showMapping = template.Inst_Object["showMapping"];
                PlacemarkManager.Instance.setPropertyByPath(showMapping, path, config);
            }
            else
            {
                UnityEngine.Debug.LogError("The template [" + name + "] does not exist!");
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
                name = jsonData["name"].ToString();
            }
            if (jsonData.ContainsKey("path"))
            {
                path = jsonData["path"].ToString();
            }
            if (jsonData.ContainsKey("config"))
            {
                // Kept as raw JsonData, so config can be a scalar, an array or an object.
                config = jsonData["config"];
            }
        }
    }
}
