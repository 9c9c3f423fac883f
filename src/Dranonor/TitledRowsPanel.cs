using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Dranonor
{
    /// <summary>
    /// A uGUI panel of a title and rows of key and value: the Text "Title" and the Text pairs under
    /// "Items" (key, value, key, value ...), made when the prefab lacks them. The property-list and
    /// key-value panels show these.
    /// </summary>
    public class TitledRowsPanel : MonoBehaviour
    {
        /// <summary>
        /// How many rows are made when the prefab has none.
        /// </summary>
        public int defaultRowCount = 10;

        Text title;
        List<Text> rowTexts = new List<Text>();

        protected void MakeRows()
        {
            title = GUIPanel.FindOrMake<Text>(transform, "Title");

            Transform items = GUIPanel.FindOrMake(transform, "Items");
            rowTexts.AddRange(items.GetComponentsInChildren<Text>(true));
            if (rowTexts.Count == 0)
            {
                for (int i = 0; i < defaultRowCount * 2; i++)
                {
                    Transform t = GUIPanel.FindOrMake(items, (i % 2 == 0 ? "Key" : "Value") + (i / 2));
                    rowTexts.Add(t.gameObject.AddComponent<Text>());
                }
            }
        }

        public void Show(bool show)
        {
            gameObject.SetActive(show);
        }

        public void SetTitle(string text)
        {
            title.text = text == null ? string.Empty : text;
        }

        /// <summary>
        /// Empties every row and hides it.
        /// </summary>
        public void DefaultValues()
        {
            for (int i = 0; i < rowTexts.Count; i++)
            {
                rowTexts[i].text = string.Empty;
                rowTexts[i].gameObject.SetActive(false);
            }
        }

        public void SetValues(Dictionary<string, string> values)
        {
            List<string> keyValues = new List<string>();
            foreach (KeyValuePair<string, string> item in values)
            {
                keyValues.Add(item.Key);
                keyValues.Add(item.Value);
            }
            SetValues(keyValues);
        }

        /// <summary>
        /// keyValues alternates key and value; pairs beyond the rows are left out.
        /// </summary>
        public void SetValues(List<string> keyValues)
        {
            DefaultValues();
            for (int i = 0; i + 1 < keyValues.Count && i + 1 < rowTexts.Count; i += 2)
            {
                rowTexts[i].text = keyValues[i];
                rowTexts[i + 1].text = keyValues[i + 1];
                rowTexts[i].gameObject.SetActive(true);
                rowTexts[i + 1].gameObject.SetActive(true);
            }
        }
    }
}
