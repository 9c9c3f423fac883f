/*
 * Duplicates an existing placemark template under a new name in PlacemarkManager's template table.
 * FromJson reads the source name from "OriginName" and the target from "newName". The copy is made
 * only when the source exists and the target name is free; otherwise an error is logged and
 * nothing changes.
 */
using LitJson;
using UnityEngine;


namespace Dranonor
{
    class CmdCopyPlacemarkTemplate : BaseCommand
    {
        protected string originName;
        protected string newName;
        public CmdCopyPlacemarkTemplate() { }

        public override void Execute()
        {
            if (PlacemarkManager.Instance.PlacemarkTemplate.ContainsKey(originName))
            {
                var originTemplate = PlacemarkManager.Instance.PlacemarkTemplate[originName];
                // An existing template under newName is never overwritten.
                if (!PlacemarkManager.Instance.PlacemarkTemplate.ContainsKey(newName))
                {
                    // Serializing and re-parsing builds a separate JsonData tree, so setting the
                    // copy's "name" on the next line leaves the original template unchanged.
                    var newTemplate = JsonMapper.ToObject(originTemplate.ToJson());
                    newTemplate["name"] = newName;
                    PlacemarkManager.Instance.PlacemarkTemplate[newName] = newTemplate;
                }
                else
                {
                    UnityEngine.Debug.LogError("The template [" + newName + "] already exists!");
                }

            }
            else
            {
                UnityEngine.Debug.LogError("The template [" + originName + "] does not exist!");
            }
        }


        public override void UnExecute()
        {
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("newName"))
            {
                newName = jsonData["newName"].ToString();
            }
            if (jsonData.ContainsKey("OriginName"))
            {
                originName = jsonData["OriginName"].ToString();
            }

        }
    }
}
