/*
 * One editable key/value row that writes straight into a single BaseObject's propertyDict.
 * SetKeyValue binds the row to an object and fills both fields. Ending an edit of the key renames
 * the entry, and ending an edit of the value overwrites it. Clicking a row deselects every row
 * under the same parent and selects this one.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Dranonor;

namespace QuameLor
{
    public class PropertyButton : MonoBehaviour, IPointerClickHandler
    {
        public bool isSelected = false;
        protected Image bgImage;
        protected Image selectedImage;

        protected Text txtIdx;
        protected InputField txtKey;
        protected InputField txtValue;

        protected int idx;

        protected Color focusColor = new Color(0.8f, 0.4f, 0.0f, 0.5f);
        protected Color normalColor = new Color(0.8f, 0.8f, 0.8f, 0.5f);

        BaseObject baseObject;
        string key;
        string propValue;

        public void OnPointerClick(PointerEventData eventData)
        {
            // BroadcastMessage reaches this row too, so after Select only this row stays selected
            // among its siblings.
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
        }

        public void SetKeyValue(string k, string v, BaseObject bo)
        {
            baseObject = bo;
            key = k;
            propValue = v;
            txtKey.text = k;
            txtValue.text = v;
        }

        public void ResetIndex()
        {
            // The number shown is the row's position under its parent, counting from 0.
            idx = transform.GetSiblingIndex();
            txtIdx.text = idx.ToString();
        }

        public bool RemoveProperty()
        {
            if (baseObject == null)
            {
                return false;
            }

            // Returns false when there is no object or the key is not in its dictionary.
            return baseObject.propertyDict.Remove(key);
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
            // An empty key is refused, and the field is put back to the old key.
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

            // A key already used on the object is refused. Otherwise the old entry is removed and
            // the current value is added under the new key, so Add cannot meet a duplicate.
            if (baseObject.propertyDict.ContainsKey(input))
            {
                Debug.Log("存在同名属性，操作无效！");
                txtKey.text = key;
                return;
            }

            baseObject.propertyDict.Remove(key);
            key = input;
            baseObject.propertyDict.Add(key, propValue);
        }

        void OnVauleEnd(string input)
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
            // The indexer adds the key when it is missing and replaces the value when it is
            // present.
            baseObject.propertyDict[key] = propValue;
        }
    }
}
