/*
 * Sorts objects into CombineObject batches keyed by render id, keeping each batch's vertex count
 * below CombineObject.MaxVerticesCount. AddObject is the entry point for objects and does nothing
 * here. GetCombineObject picks a fitting batch or makes one. Every batch it makes is also kept in
 * combineObjList, which Build walks and GetCombineObjs returns.
 */
using System.Collections.Generic;
using UnityEngine;
using TorveLin;
namespace Dranonor {
    public class CombineBaseProcessor {
        protected string type;
        protected FloorPlan curPlan;
        protected List<string> combineIdList = new List<string>();
        protected List<CombineObject> combineObjList = new List<CombineObject>();
        /// <summary>
        /// Maps a render id to its batches. Only batches in these lists can be reused, while
        /// combineObjList keeps every batch ever made for building.
        /// </summary>
        protected Dictionary<string, List<CombineObject>> combineObjectMaps = new Dictionary<string, List<CombineObject>>();
        public CombineBaseProcessor() {
        }
        /// <summary>
        /// 根据renderId和一个预期的vertices长度获取CombineObject
        /// </summary>
        /// <param name="renderHashId"></param>
        /// <param name="expectedVerticeCount"></param>
        /// <returns></returns>
        protected CombineObject GetCombineObject(string renderHashId, int expectedVerticeCount) {
            if (combineObjectMaps.ContainsKey(renderHashId)) {
                List<CombineObject> comObjs = combineObjectMaps[renderHashId];
                CombineObject result = null;
                // Walks backward so that Remove does not shift unvisited items. Dropped batches
                // leave only this map list: they stay in combineObjList and are still built.
                for (int i = comObjs.Count - 1; i > -1; i--) {
                    CombineObject o = comObjs[i];
                    if (o.IsExceedLimit) {
                        comObjs.Remove(o);
                    }
                }

                for (int oi = 0; oi < comObjs.Count; oi++) {
                    CombineObject o = comObjs[oi];
                    int resultCount = o.Vertices.Count + expectedVerticeCount;
                    // The first batch in list order with room is taken, and the test is strict. A
                    // batch holding 100 vertices with an expected 20 is taken only if the limit is
                    // above 120; a sum equal to the limit is rejected.
                    if (resultCount < CombineObject.MaxVerticesCount) {
                        result = o;
                        break;
                    }
                }

                if (result == null) {
                    result = new CombineObject(curPlan, type);
                    result.PickEnabled = CombineManager.PickEnabled;
                    combineObjList.Add(result);
                    comObjs.Add(result);
                    result.RenderID = renderHashId;
                }
                return result;
            }

            // On the first request for an id, a fresh batch is returned with no vertex check and
            // without PickEnabled being set.
            CombineObject co = new CombineObject(curPlan, type);
            combineObjectMaps[renderHashId] = new List<CombineObject>();
            combineObjectMaps[renderHashId].Add(co);
            combineObjList.Add(co);
            co.RenderID = renderHashId;
            return co;

        }
        public virtual void AddObject(Core_BaseObject obj) {
        }
        public List<CombineObject> GetCombineObjs() {
            return combineObjList;
        }
        /// <summary>
        /// 构建CombineObject
        /// </summary>
        public virtual void Build() {
            for (int i = 0; i < combineObjList.Count; i++) {
                combineObjList[i].Build();
            }
        }
    }
}
