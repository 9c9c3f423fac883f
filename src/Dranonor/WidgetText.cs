/*
 * A uGUI Text that can be set from outside and can carry an attached help button. SetJsonDataText
 * fills the text from JSON and shows a link-style button, created from a prefab, whose clicks run
 * JSON commands. SetText sets plain text and hides that button again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using LitJson;

namespace Dranonor
{
    public class WidgetText : Text
    {
        string des = string.Empty;
        public string ExternalDes
        {
            get { return des; }
            set { des = value; }
        }

        public string ExternalText
        {
            get { return text; }
            set { SetText(value); }
        }

        public JsonData ExternalJsonText
        {
            set { SetJsonDataText(value); }
        }
        

        public string ExternalPresetValue
        {
            get { return text; }
            set { SetText(value); }
        }

        public Color ExternalColor
        {
            get { return color; }
            set { color = value; }
        }

        /// <summary>
        /// ExternalColor, ExternalFontColor and FontColor all read and write the same text colour.
        /// </summary>
        public Color ExternalFontColor
        {
            get { return color; }
            set { color = value; }
        }
        public Color FontColor
        {
            get { return color; }
            set { color = value; }
        }

        public void SetColor(Color c)
        {
            color = c;
        }

        /// <summary>
        /// Created the first time JSON text is set, then reused.
        /// </summary>
        private Button helpButton;
        private Text helpButtonText;
        public void SetJsonDataText(JsonData jsonData)
        {
            if (null == helpButton)
            {
                CreateHelpButton();
            }
            else
            {
                if (false == helpButton.gameObject.activeSelf)
                {
                    helpButton.gameObject.SetActive(true);
                }
            }

            // Each JSON key is optional.
            if (jsonData.ContainsKey("text"))
            {
                text = jsonData["text"].ToString();
            }
            if (jsonData.ContainsKey("linkTitle"))
            {
                helpButtonText.text = jsonData["linkTitle"].ToString();
                // Read only when linkTitle is present. The colour is an array of 3 or 4 numbers
                // and goes on the button label, not the main text.
                if (jsonData.ContainsKey("fontColor"))
                {
                    Color color = Color.white;
                    JsonData fontColor = jsonData["fontColor"];
                    if (4 == fontColor.Count)
                    {
                        color = new Color(float.Parse(fontColor[0].ToString()), float.Parse(fontColor[1].ToString()),
                            float.Parse(fontColor[2].ToString()), float.Parse(fontColor[3].ToString()));
                    }
                    else
                    {
                        color = new Color(float.Parse(fontColor[0].ToString()),
                            float.Parse(fontColor[1].ToString()),
                            float.Parse(fontColor[2].ToString()));
                    }

                    helpButtonText.color = color;
                }
            }
            if (jsonData.ContainsKey("cmds"))
            {
                System.Func<JsonData, UnityAction> processFunc = jdCmd =>
                {
                    return () =>
                    {
                        CommandManager.Instance.RunJson(jdCmd);
                    };
                };
                // Listeners accumulate across calls until SetText removes them.
                helpButton.onClick.AddListener(processFunc(jsonData["cmds"]));
            }
        }
        public void SetText(string t)
        {
            text = t;
            if (null != helpButton)
            {
                // Checks the Button component's enabled flag, not whether the object is active.
                if (helpButton.enabled)
                {
                    helpButton.gameObject.SetActive(false);
                    helpButton.onClick.RemoveAllListeners();
                }
            }
        }

        void CreateHelpButton()
        {
            // Loaded from Resources; the prefab's first child must hold a Text.
            GameObject btnPrefab = Resources.Load<GameObject>("uGUI/Prefabs/" + "HelpButton");
            GameObject helpButtonObj = Object.Instantiate(btnPrefab) as GameObject;
            helpButtonObj.transform.SetParent(transform);
            helpButtonObj.transform.localScale = Vector3.one;

            Vector3 pos = Vector3.zero;
            // Example: a 200×40 text gives a local position of (180, −10).
            pos.x = rectTransform.sizeDelta.x - 20;
            pos.y = rectTransform.sizeDelta.y / 2 - 10;
            pos.y = -pos.y;
            helpButtonObj.transform.localPosition = pos;

            helpButton = helpButtonObj.GetComponent<Button>() as Button;
            helpButtonText = helpButtonObj.transform.GetChild(0).GetComponent<Text>() as Text;
        }
    }    
}
