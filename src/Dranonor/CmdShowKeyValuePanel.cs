/*
 * Command that shows the key/value panel for the first object found. It reads a JsonData object or
 * a string dictionary at path on that object and lists its pairs. The title is the object's
 * UserID, or its ID when the UserID is empty. When no object is found or the value at the path is
 * null, the panel is left untouched; any other value type throws.
 */
using LitJson;
using System;
using System.Collections.Generic;

namespace Dranonor
{
	public class CmdShowKeyValuePanel : ObjectCommand
    {
        protected string path;
		public CmdShowKeyValuePanel()
        {
		}
        public override void Execute()
        {
            List<BaseObject> baseObjects = FindObjects();
            // Only the first object is used, even when several match.
            if (baseObjects == null ||baseObjects.Count==0)
            {
                return;
            }
            BaseObject item = baseObjects[0];


            object obj = Util.GetPropertyByPath(item, path);
            string title = item.UserID;
            if (string.IsNullOrEmpty(title))
            {
                title = item.ID;
            }
            if (obj != null)
            {
                List<string> keyValueArray = new List<string>();
                // The type is compared exactly, so subclasses of either type fall through to the
                // exception.
                if (obj.GetType() == Util.GetTypeBuffer("JsonData"))
                {
                    JsonData keyValue = (JsonData)obj;
                    foreach (KeyValuePair<string, JsonData> entry in keyValue.Inst_Object)
                    {
                        string key = entry.Key;
                        string value = entry.Value.ToString();
                        // Keys and values alternate in one list, with each value turned into text,
                        // e.g. {a:1,b:2} gives [a,1,b,2].
                        keyValueArray.Add(key);
                        keyValueArray.Add(value);
                    }
                }
                else if (obj.GetType() == Util.GetTypeBuffer("Dictionary<string,string>"))
                {
                    Dictionary<string, string> keyValue = (Dictionary<string, string>)obj;
                    foreach (KeyValuePair<string, string> entry in keyValue)
                    {
                        string key = entry.Key;
                        string value = entry.Value.ToString();
                        keyValueArray.Add(key);
                        keyValueArray.Add(value);
                    }
                }
                else
                {
                    throw new Exception("Command " + GetType().Name + " cann't support type " + obj.GetType().Name);
                }
                // The title and values are set before Show, so the panel opens already filled.
                KeyValuePanel.Instance.SetTitle(title);
                KeyValuePanel.Instance.SetValues(keyValueArray);
                KeyValuePanel.Instance.Show(true);
            }
        }

        public override void UnExecute()
        {

        }
        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            
            if (jsonData.ContainsKey("path"))
            {
                // Without a path field, path stays null when passed to GetPropertyByPath.
                path = jsonData["path"].ToString();
            }
        }

    }
}
