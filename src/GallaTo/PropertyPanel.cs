/*
 * Edits the string properties of one or more BaseObjects as a list of PropertyButton1 rows.
 * SetTarget chooses the objects; rows are rebuilt only in OnEnable and after a successful removal,
 * so SetTarget must come before the panel is enabled. With one target every pair is listed; with
 * several, keys are merged and each is classified with a CustomPropertyOption. Adds, renames and
 * value edits from the rows come back through SetKey, SetValue and RemoveProperty and are applied
 * to every target.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Dranonor;

namespace GallaTo
{
    public class PropertyPanel : MonoBehaviour
    {
        public GameObject propertyButtonPrefab;
        private Transform propertyItemTrans;
        private List<BaseObject> objList = new List<BaseObject>();

        public void SetTarget(BaseObject bo)
        {
            objList.Clear();
            objList.Add(bo);
        }

        /// <summary>
        /// The references are copied into the panel's own list, so later changes to the caller's
        /// list have no effect here.
        /// </summary>
        public void SetTarget(List<BaseObject> objs)
        {
            objList.Clear();
            objList.AddRange(objs);
        }

        void Awake()
        {
            propertyItemTrans = transform.FindChild("items");
        }

        void OnEnable()
        {
            ResetPropertyButtons();
        }

        void OnDisable()
        {
        }

        public void OnClickAddPorpertyButton()
        {
            // The new row holds localised placeholder text and is not yet in any dictionary; its
            // first value edit or rename writes it to every target.
            AddPropertyButton(Language.get("属性"), Language.get("属性值"), CustomPropertyOption.CPO_New);
        }

        public void OnClickSubPorpertyButton()
        {
            bool alert = false;
            // Only the first selected row is removed.
            for (int i = 0; i < propertyItemTrans.childCount; i++)
            {
                PropertyButton1 pBtn = propertyItemTrans.GetChild(i).GetComponent<PropertyButton1>();
                if (pBtn != null && pBtn.isSelected)
                {
                    bool b = false;
                    // A CPO_New row returns false, so it is only destroyed; a stored property
                    // triggers a full rebuild.
                    if (pBtn.RemoveProperty())
                    {
                        b = true;
                    }
                    Destroy(pBtn.gameObject);
                    alert = true;
                    if (b)
                    {
                        ResetPropertyButtons();
                    }
                    break;
                }
            }
            if (!alert)
            {
                Debug.Log("请先选择需要移除的属性!");
            }
        }

        private void ResetPropertyButtons()
        {
            for (int i = 0; i < propertyItemTrans.GetChildCount(); i++)
            {
                // Destroy takes effect only at the end of the frame, so DetachChildren also pulls
                // the old rows out at once. New rows then start at sibling index 0 and are not
                // counted with rows about to vanish.
                Destroy(propertyItemTrans.GetChild(i).gameObject);
            }
            propertyItemTrans.DetachChildren();

            // With no target, the list stays empty.
            if (objList.Count == 1)
            {
                foreach (var temp in objList[0].propertyDict)
                {
                    AddPropertyButton(temp.Key, temp.Value, CustomPropertyOption.CPO_KV);
                }
            }
            else if (objList.Count > 1)
            {
                // Maps each key to the values of the objects that hold it, in target order.
                Dictionary<string, List<string>> dt = new Dictionary<string, List<string>>();
                for (int i = 0; i < objList.Count; i++)
                {
                    foreach (KeyValuePair<string, string> pair in objList[i].propertyDict)
                    {
                        if (dt.ContainsKey(pair.Key))
                        {
                            dt[pair.Key].Add(pair.Value);
                        }
                        else
                        {
                            List<string> lt = new List<string>();
                            lt.Add(pair.Value);
                            dt.Add(pair.Key, lt);
                        }
                    }
                }

                foreach (KeyValuePair<string, List<string>> pair in dt)
                {
                    List<string> valueList = pair.Value;
                    // A key appears at most once per dictionary, so the count equals the number of
                    // targets only when every object has the key.
                    bool sameKey = (valueList.Count == objList.Count);
                    bool sameValue = true;
                    for (int i = 0; i < valueList.Count; i++)
                    {
                        if (valueList[i] != valueList[0])
                        {
                            sameValue = false;
                            break;
                        }
                    }
                    //key一致，value一致--共同属性
                    //key一致，value不一致--key重复
                    //key不一致，value一致--
                    //key不一致，value不一致
                    CustomPropertyOption opt = CustomPropertyOption.CPO_KV;
                    // Example with objects A{h:1}, B{h:2}, C{}: h has values [1,2], 2 ≠ 3 objects
                    // and the values differ, so the result is CPO_00. A{h:1}, B{h:1} gives KV,
                    // A{h:1}, B{h:2} gives K0, and A{h:1}, B{} gives 0V.
                    if (sameKey)
                    {
                        if (!sameValue)
                        {
                            opt = CustomPropertyOption.CPO_K0;
                        }
                    }
                    else
                    {
                        if (sameValue)
                        {
                            opt = CustomPropertyOption.CPO_0V;
                        }
                        else
                        {
                            opt = CustomPropertyOption.CPO_00;
                        }
                    }
                    // The first value is passed on; rows for K0 and 00 replace it with "*".
                    AddPropertyButton(pair.Key, valueList[0], opt);
                }
            }
        }

        /// <summary>
        /// New: added row not yet stored; KV: key on every object with one value; K0: key on every
        /// object, values differ; 0V: key on only some objects, one value; 00: key on only some
        /// objects, values differ.
        /// </summary>
        public enum CustomPropertyOption
        {
            CPO_New,
            CPO_KV,
            CPO_K0,
            CPO_0V,
            CPO_00
        }

        private void AddPropertyButton(string k, string v, CustomPropertyOption opt)
        {
            GameObject btnObj = Instantiate(propertyButtonPrefab);
            btnObj.transform.SetParent(propertyItemTrans);
            // Works with a prefab that lacks the component by adding one.
            PropertyButton1 btn = btnObj.GetComponent<PropertyButton1>();
            if (btn == null)
            {
                btn = btnObj.AddComponent<PropertyButton1>();
            }
            btn.SetNotifyPanel(this);
            // Called after SetParent so the index shown is the row's place at the end of the list.
            btn.ResetIndex();
            btn.SetKeyValue(k, v, opt);
        }

        /// <summary>
        /// 为物体移除属性
        /// </summary>
        public bool RemoveProperty(string key)
        {
            for (int i = 0; i < this.objList.Count; i++)
            {
                // Objects without the key are left as they are; the method always returns true, so
                // the caller rebuilds.
                this.objList[i].propertyDict.Remove(key);
            }
            return true;
        }

        /// <summary>
        /// 为物体设置Key
        /// </summary>
        public void SetKey(string oldKey, string newKey, string propValue, PropertyButton1 pBtn)
        {
            // Rows of type CPO_00 cannot be renamed; the row is redrawn with its old key.
            if (pBtn.option == CustomPropertyOption.CPO_00)
            {
                pBtn.SetKeyValue(oldKey, propValue, pBtn.option);
                return;
            }
            // Every target is checked before any is changed, so a clash with an existing key
            // leaves all dictionaries untouched.
            for (int i = 0; i < this.objList.Count; i++)
            {
                if (this.objList[i].propertyDict.ContainsKey(newKey))
                {
                    pBtn.SetKeyValue(oldKey, propValue, pBtn.option);
                    return;
                }
            }
            // Each object keeps its own value if it had the old key; the others get the row's
            // value. Example (0V): A{h:1}, B{} renaming h to w gives A{w:1}, B{w:1}, so the key is
            // now on every object.
            for (int i = 0; i < this.objList.Count; i++)
            {
                string value = propValue;
                if (this.objList[i].propertyDict.ContainsKey(oldKey))
                {
                    value = this.objList[i].propertyDict[oldKey];
                    this.objList[i].propertyDict.Remove(oldKey);
                }
                this.objList[i].propertyDict.Add(newKey, value);
            }

            // After the rename, every object holds the key. Values can still differ only for K0,
            // so every other option becomes KV.
            CustomPropertyOption opt = CustomPropertyOption.CPO_KV;
            if (pBtn.option == CustomPropertyOption.CPO_K0)
            {
                opt = CustomPropertyOption.CPO_K0;
            }
            pBtn.SetKeyValue(newKey, propValue, opt);
        }

        /// <summary>
        /// 为物体设置Property
        /// </summary>
        public void SetValue(string key, string propV, PropertyButton1 pBtn)
        {
            // Every target ends up with the same key and value, missing ones being added, so the
            // row is redrawn as CPO_KV whatever its option was.
            for (int i = 0; i < this.objList.Count; i++)
            {
                if (objList[i].propertyDict.ContainsKey(key))
                {
                    this.objList[i].propertyDict[key] = propV;
                }
                else
                {
                    this.objList[i].propertyDict.Add(key, propV);
                }
            }
            pBtn.SetKeyValue(key, propV, CustomPropertyOption.CPO_KV);
        }
    }
}
