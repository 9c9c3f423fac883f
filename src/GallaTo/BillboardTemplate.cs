/*
 * Represents one billboard template whose editable texts map in order to the placement keys
 * title0, title1 and so on. SetUI fills the texts from a placement, GetConfig(plc) writes them
 * back, and GetConfig() formats them as one string.
 */
using UnityEngine;

namespace GallaTo
{ 
    public class BillboardTemplate : MonoBehaviour
    {
        public EditText[] texts;
        /// <summary>
        /// Template number matching the dropdown index; when left at -1 it becomes the sibling
        /// position plus one, so the first sibling is 1 and 0 stays free for "none".
        /// </summary>
        public int index = -1;
        
        void Awake()
        {
            if (index == -1)
            {
                index = transform.GetSiblingIndex() + 1;
            }
            
            if (texts == null || texts.Length == 0)
            {
                texts = transform.GetComponentsInChildren<EditText>();
            }
        }

        public void SetDefaultUI()
        {
            for(int i=0;i<texts.Length;i++)
            {
                texts[i].SetDefaultText();
            }
        }

        /// <summary>
        /// Fills the texts only when the placement uses this template. If none of the title keys
        /// exist, all texts fall back to their defaults. If only some exist, the missing ones keep
        /// their current text.
        /// </summary>
        public void SetUI(Dranonor.Placement plc)
        {
            if (plc == null || plc.BillboardIdx != index)
            {
                SetDefaultUI();
                return;
            }

            int noDataCount = 0;
            for (int i = 0; i < texts.Length; i++)
            {
                string name = "title"+i;
                if (plc.propertyDict.ContainsKey(name))//编辑的数据存在
                {
                    texts[i].SetText(plc.propertyDict[name]);
                }else
                {
                    noDataCount++;
                }
            }
            if (noDataCount == texts.Length)//没有编辑的数据
            {
                for (int i = 0; i < texts.Length; i++)
                {
                    texts[i].SetDefaultText();
                }
            }
        }

        /// <summary>
        /// With index 2 and texts "A" and "B", the result is "2 =( A | B |  )".
        /// </summary>
        public string GetConfig() {
            string icon = index.ToString()+" =( ";
            for(int i=0;i<texts.Length;i++)
            {
                icon += texts[i].input.text+" | ";
            }
            icon += " )";
            return icon;
        }

        /// <summary>
        /// Sets the placement's template index and writes each text under title0, title1 and so on,
        /// replacing any value already stored under that key.
        /// </summary>
        public void GetConfig(Dranonor.Placement plc)
        {
            if (plc == null)
            {
                return;
            }
            plc.BillboardIdx = index;
            for (int i = 0; i < texts.Length; i++)
            {
                string str = texts[i].input.text;
                // Empty fields are stored too, so a cleared field replaces an earlier value
                // under that title in propertyDict.
                if (str != null)
                {
                    string name = "title" + i;
                    if (plc.propertyDict.ContainsKey(name))
                    {
                        plc.propertyDict[name] = str;
                    }
                    else
                    {
                        plc.propertyDict.Add(name, str);
                    }
                }
            }
        }
    }
}
