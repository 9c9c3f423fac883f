/*
 * Command that resets the property list panel and fills it from a string dictionary held in a
 * buffer. When names are given, only those keys are shown, in the order of names, as alternating
 * key and value entries. Without names, the whole dictionary is passed to the panel.
 */
using LitJson;
using System.Collections.Generic;

namespace Dranonor
{
	public class CmdSetPropListPanelKeyValue : ObjectCommand
    {
        protected KeyValuePair<string,string> valueBuffer = new KeyValuePair<string, string>(string.Empty, string.Empty);
        protected JsonData names;
		public CmdSetPropListPanelKeyValue()
        {

		}

        public override void Execute()
        {
            PropListPanel.Instance.DefaultValues();
            // The buffer value must be a Dictionary<string,string>.
            Dictionary<string, string> values = (Dictionary<string,string>)GetFromBuffer(valueBuffer);
            if (names == null)
            {
                PropListPanel.Instance.SetValues(values);
            }
            else
            {
                List<string> keyValueArray = new List<string>();
                for (int i = 0; i < names.Count; i++)
                {
                    string key = names[i].ToString();
                    // Names that are missing from the dictionary are skipped, e.g. names [a,c]
                    // over {a:1,b:2} give [a,1].
                    if (values.ContainsKey(key))
                    {
                        keyValueArray.Add(key);
                        keyValueArray.Add(values[key]);
                    }
                }
                PropListPanel.Instance.SetValues(keyValueArray);

            }
        }

        public override void UnExecute()
        {

        }
        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            // Unlike names, valueBuffer is read without a ContainsKey check.
            valueBuffer = ParseBufferFromJson(jsonData["valueBuffer"]);
            if (jsonData.ContainsKey("names"))
            {
                names = jsonData["names"];
            }
        }
    }
}
