/*
 * Exposes the selection to Jurassic scripts. Its properties rebuild script arrays from Selector
 * and from the first building's plan list on each read. Its methods add candidates by ID or by
 * object, and fetch the first selected item. All arrays are created with the engine passed to the
 * constructor.
 */
using System.Collections.Generic;
using UnityEngine;
using Jurassic.Library;
using Jurassic;

namespace Dranonor.Script
{
    public class SelectorWapper
    {
        ScriptEngine e;
        ArrayInstance array;

        public ObjectInstance objects;
        public ArrayInstance objectList;

        public SelectorWapper(ScriptEngine engine)
        {
            e = engine;
            array = e.Array.Construct();

            objects = engine.Object.Construct();
            objectList = engine.Array.Construct();
        }

        public ArrayInstance selectedList   // 当前选中的ID
        {
            get
            {
                // A new array is built on every read, so an array a script got earlier keeps its
                // old IDs.
                array = e.Array.Construct();
                for (int i = 0; i < Selector.Instance.SelectedList.Count; i++)
                {
                    array.Push(Selector.Instance.SelectedList[i].ID);
                }
                return array;
            }
        }

        public ArrayInstance selectedObjList
        {
            get
            {
                var planList = World.current.buildingList[0].planList;
                // Setting Length first trims leftover entries when the plan list has shrunk; the
                // same objectList is refilled and returned each time.
                objectList.Length = (uint)planList.Count;
                for (uint i = 0; (long)i < planList.Count; ++i)
                {
                    // Each plan is wrapped in a ClrInstanceWrapper so scripts can reach its CLR
                    // members.
                    objectList.SetPropertyValue(i, new ClrInstanceWrapper(e, planList[(int)i]), false);
                }
                return objectList;
            }
        }

        public void testPassContainer(List<BaseObject> list)
        {
            Debug.Log(list);
        }

        public void addCandidate(string id)
        {
            // Looks the object up by ID; a null result is ignored by the overload below.
            BaseObject obj = ObjectManager.Instance.FindObject(id);
            addCandidate(obj);
        }

        public void addCandidate(BaseObject obj)
        {
            if(obj != null)
                Selector.Instance.AddCandidate(obj);
        }

        /// <summary>
        /// 获取当前所选择单体或设备（没有选中则返回null）
        /// </summary>
        public BaseObject getCurrentSingleSelectedObject()
        {
            // Only the first selected item is returned, even when several are selected.
            if (Selector.Instance.SelectedList.Count > 0)
            {
                return Selector.Instance.SelectedList[0];
            }
            return null;
        }
    }
}
