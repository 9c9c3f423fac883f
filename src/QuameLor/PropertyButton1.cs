/*
 * One key/value row of the property panel, working on all selected targets through PropertyPanel
 * rather than on one object. SetKeyValue stores the row's option, which says whether the key and
 * value agree across the targets. It colors the fields to match: blue for a new row, red for a
 * part that differs, and default otherwise. Ending an edit sends the change to the panel's SetKey
 * or SetValue. These update every target and then call SetKeyValue again to redraw the row. Setup,
 * run from Awake, must come before SetKeyValue uses the color blocks.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Dranonor;

namespace QuameLor
{
    public class PropertyButton1 : MonoBehaviour, IPointerClickHandler
    {
        public bool isSelected = false;
        protected Image bgImage;
        protected Image selectedImage;

        protected Text txtIdx;
        protected InputField txtKey;
        protected InputField txtValue;

        protected int idx;

        //颜色属性设置
        private ColorBlock newColorBlock;
        private ColorBlock alertColorBlock;

        string key;
        string propValue;
        PropertyPanel propPanel;

        /// <summary>
        /// Set by SetKeyValue. RemoveProperty and OnKeyEnd branch on it, and PropertyPanel reads it
        /// in SetKey.
        /// </summary>
        public PropertyPanel.CustomPropertyOption option;

        protected Color focusColor = new Color(0.8f, 0.4f, 0.0f, 0.5f);
        protected Color normalColor = new Color(0.8f, 0.8f, 0.8f, 0.5f);

        public void OnPointerClick(PointerEventData eventData)
        {
            transform.parent.BroadcastMessage("Deselect");
            Select();
        }

        void Awake()
        {
            Setup();
        }

        protected virtual void Setup()
        {
            txtIdx = transform.FindChild("idx").GetComponent<Text>();
            txtKey = transform.FindChild("Key").GetComponent<InputField>();
            txtValue = transform.FindChild("Value").GetComponent<InputField>();
            bgImage = GetComponent<Image>();

            txtKey.onEndEdit.AddListener(OnKeyEnd);
            txtValue.onEndEdit.AddListener(OnVauleEnd);

            //初始化颜色值
            Color alertColor = new Color(0.6f, 0.0f, 0.0f, 0.5f);//error color
            Color otherColor = new Color(0.0f, 0.0f, 0.6f, 0.5f);//normal color

            alertColorBlock = new UnityEngine.UI.ColorBlock()
            {
                normalColor = alertColor,
                highlightedColor = alertColor,
                pressedColor = alertColor,
                colorMultiplier = 1.0f,
            };

            newColorBlock = new UnityEngine.UI.ColorBlock()
            {
                normalColor = otherColor,
                highlightedColor = otherColor,
                pressedColor = otherColor,
                colorMultiplier = 1.0f
            };
        }

        public void SetNotifyPanel(PropertyPanel panel)
        {
            propPanel = panel;
        }

        public void SetKeyValue(string k, string v, PropertyPanel.CustomPropertyOption opt)
        {
            key = k;
            propValue = v;
            option = opt;
            // When values differ across targets (CPO_K0, CPO_00), the field shows * instead of one
            // target's value, and that * is also kept as propValue. When only the key differs
            // (CPO_0V), the shared value is shown and the key field turns red.
            switch (opt)
            {
                case PropertyPanel.CustomPropertyOption.CPO_New:
                    txtKey.colors = newColorBlock;
                    txtValue.colors = newColorBlock;
                    break;
                case PropertyPanel.CustomPropertyOption.CPO_KV:
                    txtKey.colors = UnityEngine.UI.ColorBlock.defaultColorBlock;
                    txtValue.colors = UnityEngine.UI.ColorBlock.defaultColorBlock;
                    break;
                case PropertyPanel.CustomPropertyOption.CPO_K0:
                    propValue = "*";
                    txtKey.colors = UnityEngine.UI.ColorBlock.defaultColorBlock;
                    txtValue.colors = alertColorBlock;
                    break;
                case PropertyPanel.CustomPropertyOption.CPO_0V:
                    txtKey.colors = alertColorBlock;
                    txtValue.colors = UnityEngine.UI.ColorBlock.defaultColorBlock;
                    break;
                case PropertyPanel.CustomPropertyOption.CPO_00:
                    propValue = "*";
                    txtKey.colors = alertColorBlock;
                    txtValue.colors = alertColorBlock;
                    break;
            }

            txtKey.text = key;
            txtValue.text = propValue;
        }

        public void ResetIndex()
        {
            idx = transform.GetSiblingIndex();
            txtIdx.text = idx.ToString();
        }

        public bool RemoveProperty()
        {
            if (propPanel == null)
            {
                return false;
            }

            // A new row whose key and value were never written is not removed from the targets.
            // The panel then only destroys the row.
            if (option == PropertyPanel.CustomPropertyOption.CPO_New)
            {
                return false;
            }

            // PropertyPanel.RemoveProperty returns true, so removing a stored row this way makes
            // the panel rebuild all rows.
            return propPanel.RemoveProperty(key);
        }

        public void Deselect()
        {
            bgImage.color = normalColor;
            isSelected = false;
        }

        public virtual void Select()
        {
            bgImage.color = focusColor;
            isSelected = true;
        }

        void OnKeyEnd(string input)
        {
            // An empty key is refused, and the old key is put back.
            if (string.IsNullOrEmpty(input))
            {
                txtKey.text = key;
                return;
            }

            if (input == key)
            {
                return;
            }

            // With no panel, the edit is dropped and the field keeps the typed text.
            if (propPanel == null)
            {
                return;
            }

            //能修改PropertyButton的唯一情况是KeyValue统一的属性，所以通知修改的时候要通知所有的对应控件
            //修改Key
            if (option == PropertyPanel.CustomPropertyOption.CPO_00)
            {
                txtKey.text = key;
                return;
            }

            //发消息PropertyPanel，PropertyPanel统一执行SetKey
            propPanel.SetKey(key, input, propValue, this);
        }

        void OnVauleEnd(string input)
        {
            // Every exit takes the field out of edit mode, including the unchanged and no-panel
            // cases. For a CPO_K0 row propValue is *, so typing * leaves the targets untouched.
            // Otherwise the panel writes the value to every target and redraws the row as CPO_KV.
            if (input == propValue)
            {
                txtValue.DeactivateInputField();
                return;
            }

            if (propPanel == null)
            {
                txtValue.DeactivateInputField();
                return;
            }

            //修改Value
            propPanel.SetValue(key, input, this);
            txtValue.DeactivateInputField();
        }
    }
}
