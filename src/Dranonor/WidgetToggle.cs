/*
 * A uGUI Toggle that exposes its state, label, descriptions and two command sets. ExeCommands
 * records whether a state change made through an External property should run commands; this class
 * only stores the flag and the commands.
 */
using UnityEngine;
using LitJson;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Dranonor
{
    public class WidgetToggle : Toggle
    {
        Text textObj;
        string[] des = new string[] { string.Empty, string.Empty };
        JsonData unCheckCmds;
        JsonData checkCmds;
        public bool ExeCommands = true;

        public string[] ExternalDes
        {
            get { return des; }
            set { des = value; }
        }

        /// <summary>
        /// state check and Uncheck
        /// </summary>
        public bool Checked
        {
            set { isOn = value; }
            get { return isOn; }
        }

        public bool ExternalChecked
        {
            set
            {
                // The flag is set before isOn, because changing isOn raises onValueChanged
                // immediately and listeners should see the new flag.
                ExeCommands = true;
                isOn = value;
            }
            get { return isOn; }
        }

        public bool ExternalCheckedNotRunCommand
        {
            set
            {
                ExeCommands = false;
                isOn = value;
            }
            get { return isOn; }
        }

        /// <summary>
        /// toggle content show
        /// </summary>
        public string ExternalTitle
        {
            get
            {
                FindText();
                return textObj.text;
            }
            set
            {
                FindText();
                textObj.text = value;
            }

        }

        public JsonData ExternalCheckCmds
        {
            get { return checkCmds; }
            set { checkCmds = value; }
        }

        public JsonData ExternalUnCheckCmds
        {
            get { return unCheckCmds; }
            set { unCheckCmds = value; }
        }

        /// <summary>
        /// Looks for a child named "Label" only when children exist; otherwise textObj stays null.
        /// </summary>
        void FindText()
        {
            if (null == textObj)
            {
                if (0 != transform.childCount)
                {
                    textObj = transform.Find("Label").GetComponent<Text>();
                }
            }
        }

        public void SetText(string val)
        {
            FindText();
            textObj.text = val;
        }

        public void SetColor(ColorBlock c)
        {
            colors = c;
        }
    }
}
