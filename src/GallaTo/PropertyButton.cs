/*
 * One editable key/value row that writes straight into a single BaseObject's propertyDict. A click
 * deselects every row under the same parent and selects this one. Ending an edit on the key
 * renames the dictionary entry, refusing empty or duplicate names. Ending an edit on the value
 * overwrites the entry for the current key.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Dranonor;

namespace GallaTo
{
    public class PropertyButton : MonoBehaviour, IPointerClickHandler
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
        /// Set by SetKeyValue; while it is null, edits change only the text and not any dictionary.
        /// </summary>
        private BaseObject baseObject;
        private string key;
        private string propValue;

        /// <summary>
        /// 设置点击事件
        /// </summary>
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            // BroadcastMessage reaches every row under the parent, this one included, so after
            // Select only this row is marked selected.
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
            // The row prefab must contain children named "idx", "Key" and "Value".
            txtIdx = transform.FindChild("idx").GetComponent<Text>();
            txtKey = transform.FindChild("Key").GetComponent<InputField>();
            txtValue = transform.FindChild("Value").GetComponent<InputField>();
            bgImage = GetComponent<Image>();
            txtKey.onEndEdit.AddListener(OnKeyEnd);
            txtValue.onEndEdit.AddListener(OnVauleEnd);
        }

        /// <summary>
        /// 设置属性名和值
        /// </summary>
        public void SetKeyValue(string k, string v, BaseObject bo)
        {
            this.baseObject = bo;
            this.key = k;
            this.propValue = v;
            txtKey.text = k;
            txtValue.text = v;
        }

        /// <summary>
        /// 重制index
        /// </summary>
        public void ResetIndex()
        {
            // Shows the row's current position among its siblings, so it must be called again
            // after rows are added, removed or reordered.
            idx = transform.GetSiblingIndex();
            txtIdx.text = idx.ToString();
        }

        /// <summary>
        /// 移除属性
        /// </summary>
        public bool RemoveProperty()
        {
            if (baseObject == null)
            {
                return false;
            }
            // Returns false when the key is no longer in the dictionary.
            return baseObject.propertyDict.Remove(key);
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
            // An empty key is refused by putting the old key back in the field.
            if (string.IsNullOrEmpty(input))
            {
                txtKey.text = key;
                return;
            }
            if (input == key)
            {
                return;
            }
            if (baseObject == null)
            {
                return;
            }
            // A name already used by another property is refused: the message is logged and the
            // field shows the old key again.
            if (baseObject.propertyDict.ContainsKey(input))
            {
                Debug.Log("存在同名属性，操作无效！");
                txtKey.text = key;
                return;
            }
            // The rename is a remove followed by an add under the new key, carrying over the last
            // value this row knows.
            baseObject.propertyDict.Remove(key);
            key = input;
            baseObject.propertyDict.Add(key, propValue);
        }

        /// <summary>
        /// 设置属性值
        /// </summary>
        private void OnVauleEnd(string input)
        {
            if (input == propValue)
            {
                return;
            }
            if (baseObject == null)
            {
                return;
            }
            propValue = input;
            // The indexer also adds the key if it has been removed from the dictionary in the
            // meantime.
            baseObject.propertyDict[key] = propValue;
        }
    }
}
