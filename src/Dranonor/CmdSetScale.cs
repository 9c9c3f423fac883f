/*
 * Sets the local scale of every object found by the base lookup to one vector read from JSON.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

namespace Dranonor
{
    public class CmdSetScale : ObjectCommand
    {
        private List<string> childNameList = new List<string>();
        private Vector3 scale = Vector3.one;

        public CmdSetScale()
        {

        }

        public override void Execute()
        {
            List<BaseObject> objList = FindObjects();

            ObjectManager manager = ObjectManager.Instance;
            for(int i = 0; i < objList.Count; i++)
            {
                BaseObject obj = objList[i];
                // The value replaces the old local scale outright; it is not multiplied with it.
                obj.transform.localScale = scale;
            }
        }


        public override void UnExecute()
        {

        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();

            writer.WriteObjectStart();

            writer.WriteObjectEnd();

            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            // Without a scale key the scale stays (1,1,1), so Execute sets the objects to unit
            // scale.
            if(jsonData.ContainsKey("scale"))
            {
                JsonData parsedData = jsonData["scale"];
                this.scale = JsonConverter.ParseVector3(parsedData);
            }
        }

    }
}
