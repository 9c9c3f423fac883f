/*
 * Splits named child transforms out of existing placements into placements of their own. For each
 * placement from the base lookup and each name in childNameList, every matching transform in its
 * hierarchy is wrapped in a new parent object. That wrapper is registered as a new Placement
 * beside the source and shares its bundle. The renderer caches of the new and the source
 * placements are rebuilt because the moved renderers leave the source. The new placements go into
 * the command buffer named by toBuffer.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

namespace Dranonor
{
    public class CmdCreatePlacementFromChildren : ObjectCommand
    {
        protected bool receiveData;
        protected List<string> childNameList = new List<string>();

        public CmdCreatePlacementFromChildren()
        {

        }

        public override void Execute()
        {
            List<BaseObject> objList = FindObjects();
            List<BaseObject> resultList = new List<BaseObject>();

            ObjectManager manager = ObjectManager.Instance;
            for(int i = 0; i < objList.Count; i++)
            {
                // The name loop sits inside the object loop, so each name is searched in each
                // placement in turn.
                for(int nm = 0; nm < childNameList.Count; nm++)
                {
                    string searchName = this.childNameList[nm];
                    BaseObject obj = objList[i];

                    Placement pmp = obj as Placement;
                    if(pmp == null) {
                        continue;
                    }

                    //CreateObject父物体，generate新物体
                    foreach(Transform tf in obj.gameObject.GetComponentsInChildren<Transform>())
                    {
                        if(searchName == tf.name)
                        {
                             
							string newId = manager.GenObjectID();
                            GameObject newParentObject = new GameObject(tf.name);
                            // The matched transform is moved under the new wrapper and renamed, so
                            // the wrapper carries the searched name and the original object
                            // becomes its child RealObject.
                            tf.parent = newParentObject.transform;
                            tf.name = "RealObject";

                            // Created under the source's parent, so the new placement sits beside
                            // the source rather than inside it.
                            Placement pm = manager.CreateObjectFrom<Placement>(newId, obj.ParentObject, newParentObject);

                            // The user id joins the source's user id and the child name; for
                            // example "pump1" and "valve" give "pump1_valve". The GameObject gets
                            // the same name.
                            string userId = obj.UserID + "_" + searchName;
                            pm.name = userId;
							
							
                            Renderer[] rends = pm.GetComponentsInChildren<Renderer>(true);
                            pm.cachedRenderers = new RendererWrapper[rends.Length];
                            for(int j = 0; j < pm.cachedRenderers.Length; j++)
                            {
                                pm.cachedRenderers[j] = new RendererWrapper();
                                pm.cachedRenderers[j].Init(rends[j]);
                            }

                            //bundleObj
                            pm.BundleObj = pmp.BundleObj;
                            pm.BundleId = pmp.BundleId;

                            pm.UserID = userId;

                            pm.ReceiveDataEnabled = this.receiveData;

                            resultList.Add(pm);
                            
                        }
                    }

                    

                    // Rebuilt after each name pass, since the moved renderers no longer belong to
                    // the source.
                    Renderer[] crends = pmp.GetComponentsInChildren<Renderer>(true);
                    pmp.cachedRenderers = new RendererWrapper[crends.Length];
                    for(int j = 0; j < pmp.cachedRenderers.Length; j++)
                    {
                        pmp.cachedRenderers[j] = new RendererWrapper();
                        pmp.cachedRenderers[j].Init(crends[j]);
                    }
                }
            }
            // Nothing is written to the buffer when no child matched.
            if(resultList.Count > 0) {
                SaveToBuffer(this.toBuffer, resultList);
            }
        }


        public override void UnExecute()
        {

        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();

            writer.WriteObjectStart();

            writer.WriteObjectEnd();

            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if(jsonData.ContainsKey("childNameList"))
            {
                JsonData list = jsonData["childNameList"];
                // Names are appended, so each FromJson call adds to the names already held.
                for(int i = 0; i < list.Count; i++)
                {
                    string s = list[i].ToString();
                    this.childNameList.Add(s);
                }
            }

            if(jsonData.ContainsKey("receiveData"))
            {
                bool.TryParse(jsonData["receiveData"].ToString(), out receiveData);
            }
        }

    }
}
