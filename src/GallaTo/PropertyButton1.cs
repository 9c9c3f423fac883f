/*
 * A key/value row of PropertyPanel that can stand for a property shared by several objects. Edits
 * are not written here but passed to the panel through SetKey/SetValue. The panel writes them to
 * every target and calls SetKeyValue back to redraw the row. The option decides the colouring and
 * the shown value: keys or values that differ across objects are tinted red and shown as "*", and
 * rows not yet stored are tinted blue.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Dranonor;

namespace GallaTo
{
    public class PropertyButton1 : MonoBehaviour, IPointerClickHandler
    {
        protected Color focusColor = new Color(0.8f, 0.4f, 0.0f, 0.5f);
        protected Color normalColor = new Color(0.8f, 0.8f, 0.8f, 0.5f);

        public bool isSelected;

        protected Image bgImage;
        protected Image selectedImage;

        protected Text txtIdx;
        protected InputField txtKey;
        protected InputField txtValue;

        protected int idx;

        /// <summary>
        /// Built in Setup. Fields not set in the initialisers (disabled colour, fade duration) keep
        /// their zero defaults.
        /// </summary>
        private ColorBlock newColorBlock;
        private ColorBlock alertColorBlock;

        private string key;
        private string propValue;
        private PropertyPanel propPanel;
        public PropertyPanel.CustomPropertyOption option;

        /// <summary>
        /// 设置点击事件
        /// </summary>
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            transform.parent.BroadcastMessage("Deselect");
            Select();
        }

        void Awake()
        {
            Setup();
        }

        /// <summary>
        /// PropertyButton控件初始化
        /// </summary>
        protected virtual void Setup()
        {
            txtIdx = transform.FindChild("idx").GetComponent<Text>();
            txtKey = transform.FindChild("Key").GetComponent<InputField>();
            txtValue = transform.FindChild("Value").GetComponent<InputField>();
            bgImage = GetComponent<Image>();
            txtKey.onEndEdit.AddListener(OnKeyEnd);
            txtValue.onEndEdit.AddListener(OnVauleEnd);

            // Red tint for keys or values that are not the same on every object; blue tint for
            // newly added rows.
            Color color = new Color(0.6f, 0.0f, 0.0f, 0.5f);
            Color color2 = new Color(0.0f, 0.0f, 0.6f, 0.5f);
            alertColorBlock = new ColorBlock()
            {
                normalColor = color,
                highlightedColor = color,
                pressedColor = color,
                colorMultiplier = 1f,
            };
            newColorBlock = new ColorBlock()
            {
                normalColor = color2,
                highlightedColor = color2,
                pressedColor = color2,
                colorMultiplier = 1f,
            };
        }

        /// <summary>
        /// Must be called before any edit; while propPanel is null, key and value edits are ignored
        /// and RemoveProperty returns false.
        /// </summary>
        public void SetNotifyPanel(PropertyPanel panel)
        {
            propPanel = panel;
        }

        /// <summary>
        /// 设置属性名和值
        /// </summary>
        public void SetKeyValue(string k, string v, PropertyPanel.CustomPropertyOption opt)
        {
            key = k;
            propValue = v;
            option = opt;

            // Example: a property "h" with values 1 and 2 arrives as CPO_K0. The key keeps the
            // default colours, and the value turns red and reads "*".
            switch (opt)
            {
                case PropertyPanel.CustomPropertyOption.CPO_New:
                    txtKey.colors = newColorBlock;
                    txtValue.colors = newColorBlock;
                    break;
                case PropertyPanel.CustomPropertyOption.CPO_KV:
                    txtKey.colors = ColorBlock.defaultColorBlock;
                    txtValue.colors = ColorBlock.defaultColorBlock;
                    break;
                case PropertyPanel.CustomPropertyOption.CPO_K0:
                    // propValue itself becomes "*". On a later key rename, SetKey still keeps each
                    // object's own stored value, because every target already has the key.
                    propValue = "*";
                    txtKey.colors = ColorBlock.defaultColorBlock;
                    txtValue.colors = alertColorBlock;
                    break;
                case PropertyPanel.CustomPropertyOption.CPO_0V:
                    txtKey.colors = alertColorBlock;
                    txtValue.colors = ColorBlock.defaultColorBlock;
                    break;
                case PropertyPanel.CustomPropertyOption.CPO_00:
                    propValue = "*";
                    txtKey.colors = alertColorBlock;
                    txtValue.colors = alertColorBlock;
                    break;
                default:
                    break;
            }

            txtKey.text = key;
            txtValue.text = propValue;
        }

        /// <summary>
        /// 重制index
        /// </summary>
        public void ResetIndex()
        {
            idx = transform.GetSiblingIndex();
            txtIdx.text = idx.ToString();
        }

        /// <summary>
        /// 移除属性
        /// </summary>
        public bool RemoveProperty()
        {
            if (propPanel == null)
            {
                return false;
            }
            // A new row not yet written to the objects returns false, so the panel destroys it
            // without rebuilding.
            if (option == PropertyPanel.CustomPropertyOption.CPO_New)
            {
                return false;
            }
            // The panel removes the key from every target and returns true, which makes it rebuild
            // the rows.
            return propPanel.RemoveProperty(key);
        }

        /// <summary>
        /// 属性名取消选中，设置背景，标识
        /// </summary>
        public void Deselect()
        {
            bgImage.color = normalColor;
            isSelected = false;
        }

        /// <summary>
        /// 属性名正被选中，设置背景，标识
        /// </summary>
        public virtual void Select()
        {
            bgImage.color = focusColor;
            isSelected = true;
        }

        /// <summary>
        /// 设置属性名key的值
        /// </summary>
        private void OnKeyEnd(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                txtKey.text = key;
                return;
            }
            if (input == key)
            {
                return;
            }
            if (propPanel == null)
            {
                return;
            }
            // A key that is neither on every object nor equal in value cannot be renamed; the
            // field simply reverts.
            if (option == PropertyPanel.CustomPropertyOption.CPO_00)
            {
                txtKey.text = key;
                return;
            }
            // The panel either applies the rename or refuses it, and in both cases it redraws this
            // row through SetKeyValue.
            propPanel.SetKey(key, input, propValue, this);
        }

        /// <summary>
        /// 设置属性值
        /// </summary>
        private void OnVauleEnd(string input)
        {
            // Each exit path deactivates the field, so editing ends even when nothing changes.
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
            // SetValue writes the value to every target and redraws this row as CPO_KV.
            propPanel.SetValue(key, input, this);
            txtValue.DeactivateInputField();
        }
    }
}
