/*
 * Edits the custom properties of one or more BaseObjects as a list of PropertyButton1 rows.
 * SetTarget fixes the targets. OnEnable rebuilds the rows from their propertyDict entries, merging
 * keys across targets and tagging each row with how far its key and value agree. Rows report key
 * and value edits back through SetKey and SetValue, which write to every target and redraw the
 * row. Removing a stored property rebuilds every row. Targets should be set before the panel is
 * enabled, because the merged rows are built only in OnEnable and after a removal.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Dranonor;

namespace QuameLor
{
    public class PropertyPanel : MonoBehaviour 
    {
        public GameObject propertyButtonPrefab;
        Transform propertyItemTrans;
        /// <summary>
        /// The current targets; each property change is applied to all of them.
        /// </summary>
        List<BaseObject> objList = new List<BaseObject>();

        /// <summary>
        /// The row state worked out by ResetPropertyButtons. CPO_New marks a row added by hand
        /// whose key is not stored on any target yet.
        /// </summary>
        public enum CustomPropertyOption
        {
            CPO_New,//新增空白属性
            CPO_KV,//key和value统一的属性
            CPO_K0,//key统一,value不统一的属性
            CPO_0V,//key不统一,value统一的属性
            CPO_00,//key和value都不统一的属性
        }

        public void SetTarget(BaseObject bo)
        {            
            // Replaces the targets instead of adding to them; the rows are not rebuilt here.
            objList.Clear();
            objList.Add(bo);
        }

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
            // Adds only a row with localized placeholder key and value. The targets stay unchanged
            // until one of its fields is edited.
            AddPropertyButton(Language.get("属性"), Language.get("属性值"), CustomPropertyOption.CPO_New);
        }

        public void OnClickSubPorpertyButton()
        {
            bool haveSelect = false;
            // Because of the break, only the first selected row is handled. A CPO_New row is only
            // destroyed; a stored row is also removed from every target, and then the list is
            // rebuilt.
            for (int i = 0; i < propertyItemTrans.childCount; ++i)
            {
                PropertyButton1 pb = propertyItemTrans.GetChild(i).GetComponent<PropertyButton1>();
                if (pb != null && pb.isSelected)
                {
                    bool needReset = false;
                    if (pb.RemoveProperty())
                    {
                        needReset = true;
                    }
                    Destroy(pb.gameObject);
                    haveSelect = true;
                    if (needReset)
                    {
                        ResetPropertyButtons();
                    }
                    break;
                }
            }

            if (!haveSelect)
            {
                Debug.Log("请先选择需要移除的属性!");
            }
        }

        void ResetPropertyButtons()
        {
            // Destroy waits until the end of the frame, so DetachChildren empties the container
            // now, and the rows added below are its only children.
            for (int i = 0; i < propertyItemTrans.GetChildCount(); ++i)
            {
                Destroy(propertyItemTrans.GetChild(i).gameObject);
            }
            propertyItemTrans.DetachChildren();

            // With one target, each entry becomes a CPO_KV row. With no target, the list stays
            // empty.
            if (objList.Count == 1)
            {
                foreach (KeyValuePair<string, string> v in objList[0].propertyDict)
                {
                    AddPropertyButton(v.Key, v.Value , CustomPropertyOption.CPO_KV);
                }
            }
            else if (objList.Count > 1)
            {
                // Maps each key to the values found for it, one per target that has it, since a
                // dictionary holds a key only once.
                Dictionary<string, List<string>> ks = new Dictionary<string, List<string>>();
                for (int i = 0; i < objList.Count; i++)
                {
                    foreach (KeyValuePair<string, string> v in objList[i].propertyDict)
                    {
                        if (ks.ContainsKey(v.Key))
                        {
                            ks[v.Key].Add(v.Value);
                        }
                        else
                        {
                            List<string> vs = new List<string>();
                            vs.Add(v.Value);
                            ks.Add(v.Key, vs);
                        }
                    }
                }

                foreach (KeyValuePair<string, List<string>> v in ks)
                {
                    List<string> vs = v.Value;
                    // Example with three targets: key a holding x, x in two of them gives sameKey
                    // false and sameValue true, so the row is CPO_0V showing x. Key b holding 1,
                    // 2, 1 in all three gives CPO_K0, shown as *.
                    bool sameKey = vs.Count == objList.Count;
                    bool sameValue = true;
                    for (int j = 0; j < vs.Count; j++)
                    {
                        if (vs[j] != vs[0])
                        {
                            sameValue = false;
                            break;
                        }
                    }
                    CustomPropertyOption cpo = CustomPropertyOption.CPO_KV;
                    if (sameKey)
                    {
                        if (!sameValue)
                        {
                            cpo = CustomPropertyOption.CPO_K0;
                        }
                    }
                    else
                    {
                        if (sameValue)
                        {
                            cpo = CustomPropertyOption.CPO_0V;
                        }
                        else
                        {
                            cpo = CustomPropertyOption.CPO_00;
                        }
                    }
                    // The first value found is passed along; SetKeyValue replaces it with * for
                    // CPO_K0 and CPO_00.
                    AddPropertyButton(v.Key, vs[0], cpo);
                }
            }
        }

        void AddPropertyButton(string k, string v, CustomPropertyOption opt)
        {
            GameObject pbgo = Instantiate(propertyButtonPrefab) as GameObject;
            // SetParent comes before ResetIndex, so the row's number is its new position as the
            // last child.
            pbgo.transform.SetParent(propertyItemTrans);

            PropertyButton1 pb = pbgo.GetComponent<PropertyButton1>();
            if (pb == null)
            {
                pb = pbgo.AddComponent<PropertyButton1>();
            }
            pb.SetNotifyPanel(this);
            pb.ResetIndex();
            pb.SetKeyValue(k, v, opt);
        }

        public bool RemoveProperty(string key)
        {
            for (int i = 0; i < objList.Count; i++)
            {
                objList[i].propertyDict.Remove(key);
            }
            // Always true, whether or not any target held the key, so the caller always rebuilds
            // the list.
            return true;
        }

        public void SetKey(string oldKey, string newKey, string propValue, PropertyButton1 pBtn)
        {
            // A key that differs across targets, or a new key already used by a target, is never
            // renamed. The row is redrawn with the old key.
            if (pBtn.option == CustomPropertyOption.CPO_00 || IsKeyTaken(oldKey, newKey))
            {
                pBtn.SetKeyValue(oldKey, propValue, pBtn.option);
            }
            else
            {
                for (int i = 0; i < objList.Count; i++)
                {
                    // Each target keeps its own value under the new key, and targets without the
                    // old key get the row's value. For a CPO_0V row that is the shared value; for
                    // a CPO_New row it is the placeholder value.
                    string v = propValue;

                    if (objList[i].propertyDict.ContainsKey(oldKey))
                    {
                        v = objList[i].propertyDict[oldKey];
                        objList[i].propertyDict.Remove(oldKey);
                    }

                    objList[i].propertyDict.Add(newKey, v);
                }
                // After the rename every target holds the key, so the row becomes CPO_KV unless
                // its values still differ (CPO_K0).
                CustomPropertyOption cpo = CustomPropertyOption.CPO_KV;
                if (pBtn.option == CustomPropertyOption.CPO_K0)
                {
                    cpo = CustomPropertyOption.CPO_K0;
                }
                pBtn.SetKeyValue(newKey, propValue, cpo);
            }
        }

        private bool IsKeyTaken(string oldKey, string newKey)
        {
            // Keeping the same key counts as free.
            if (newKey == oldKey)
            {
                return false;
            }
            for (int i = 0; i < objList.Count; i++)
            {
                // A key held by any one target blocks the rename, so the Add in SetKey cannot meet
                // a duplicate.
                if (objList[i].propertyDict.ContainsKey(newKey))
                {
                    return true;
                }
            }
            return false;
        }

        public void SetValue(string key, string propV, PropertyButton1 pBtn)
        {
            // Writes the value to every target, adding the key where it is missing, so afterwards
            // key and value agree everywhere and the row is redrawn as CPO_KV. A CPO_New row
            // edited here stores its placeholder key on all targets.
            for (int i = 0; i < objList.Count; i++)
            {
                if (objList[i].propertyDict.ContainsKey(key))
                {
                    objList[i].propertyDict[key] = propV;
                }
                else
                {
                    objList[i].propertyDict.Add(key, propV);
                }
            }

            pBtn.SetKeyValue(key, propV, CustomPropertyOption.CPO_KV);
        }
    }
}
