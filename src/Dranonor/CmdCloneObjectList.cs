/*
 * Clones a set of objects as one undoable command under a parent chosen from the current scene
 * context, and can be written to and read from JSON. Each constructor snapshots its sources as
 * mementos in cloneMems, keyed by a freshly generated clone ID, and these pairs are what Execute,
 * UnExecute and serialization all work from. Execute builds one clone per pair and collects them
 * in result, and UnExecute destroys everything registered under the clone IDs. ToJson writes the
 * parent ID and the pairs, and FromJson reads them back in the same layout.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Dranonor
{
	public class CmdCloneObjectList : BaseCommand
	{
        public static string CmdName = "CloneObjectList"; //类名

        /// <summary>
        /// ID of the object every clone is attached to in the first Execute branch, also written as
        /// pID in JSON.
        /// </summary>
        private string parentID; //克隆的父节点ID
        /// <summary>
        /// Maps each new clone ID to the memento of its source, and the memento's own ID identifies
        /// the source object; Dictionary.Add throws if a generated ID repeats.
        /// </summary>
        private Dictionary<string, IMemento> cloneMems = new Dictionary<string, IMemento>();
		private bool			firstExecute = true;	//是否是第一次执行这个命令

		
        // result data
		public List<BaseObject>			result = new List<BaseObject>();

        public List<BaseObject> GetResultList()
        {
			return result;
        }

		public CmdCloneObjectList()
		{
			firstExecute = true;
		}

		//克隆得到objectList
        public CmdCloneObjectList(List<GameObject> objs)
        {
			// Ends up holding the type name of the last element that has a BaseObject, so only
			// that element decides the parent. If none has one, it stays empty and never matches
			// Building.
			string namespaceTypeFull = string.Empty;
            for(int i = 0; i < objs.Count; i++)
            {
                BaseObject bo = objs[i].GetComponent<BaseObject>();
				if (bo == null)
				{
					// GameObjects without a BaseObject get no clone ID and no memento, so they are
					// left out of the command entirely.
					continue;
				}

                string id = ObjectManager.Instance.GenObjectID();
                IMemento memento = bo.CreateMemento();
                cloneMems.Add(id, memento);

				namespaceTypeFull = bo.GetType().Name;
            }

			// 全局对象，应当克隆给World
			if (namespaceTypeFull == typeof(Building).Name)
			{
				parentID = World.current.ID;
			}
			// 区域对象，应当克隆给Building
			else if (FloorPlan.current == null)
			{
				parentID = Building.current.ID;
			}
			// 设施，应当克隆给FloorPlan
			else
			{
				parentID = FloorPlan.current.ID;
			}

            firstExecute = true;
        }

		//克隆得到BaseObject
		public CmdCloneObjectList(List<BaseObject> boList)
        {
			// For example, with [Placement, Building] the last name is Building and all clones go
			// to World.current, even the Placement.
			string namespaceTypeFull = string.Empty;
            for(int i = 0; i < boList.Count; i++)
            {
                BaseObject bo = boList[i];
                string id = ObjectManager.Instance.GenObjectID();
                IMemento memento = bo.CreateMemento();
                cloneMems.Add(id, memento);

				namespaceTypeFull = bo.GetType().Name;
            }

			// 全局对象，应当克隆给World
			if (namespaceTypeFull == typeof(Building).Name)
			{
				parentID = World.current.ID;
			}
			// 区域对象，应当克隆给Building
			else if (FloorPlan.current == null)
			{
				parentID = Building.current.ID;
			}
			// 设施，应当克隆给FloorPlan
			else
			{
				parentID = FloorPlan.current.ID;
			}

            firstExecute = true;
        }

		//只有Memento
		public CmdCloneObjectList(List<IMemento> memList)
		{
            foreach(IMemento memento in memList)
			{
				string id = ObjectManager.Instance.GenObjectID();
				this.cloneMems.Add(id, memento);
			}

			// 全局对象，应当克隆给World; 区域对象，应当克隆给Building; 设施，应当克隆给FloorPlan
			if (memList[0].MementoType() == typeof(Building).Name)
			{
				this.parentID = World.current.ID;
			}
			else if (FloorPlan.current == null)
			{
				this.parentID = Building.current.ID;
			}
			else
			{
				this.parentID = FloorPlan.current.ID;
			}

			this.firstExecute = true;
		}

		public override void Execute()
		{
			this.result.Clear();
            if (this.firstExecute)
			{
				// For every pair the parent is looked up again. A pair whose source or parent no
				// longer resolves is skipped and adds nothing to result.
				foreach(var pair in this.cloneMems)
				{
					string cloneID = pair.Key;
                    IMemento ime = pair.Value;
                    string id = ime.GetID();
                    BaseObject objSrc = ObjectManager.Instance.FindObject(id);
					BaseObject parent = ObjectManager.Instance.FindObject(this.parentID);
                    
                    if(objSrc != null && parent != null)
                    {
                        // The clone takes the dictionary key as its ID, which is what lets
                        // UnExecute destroy it by that key.
                        BaseObject objClone = objSrc.Clone(cloneID, parent);
                        objClone.Build();

						this.result.Add(objClone);

						if (ime.MementoType() == "Building")
						{
							// Only clones whose memento type is Building are explicitly shown
							// after they are built.
							objClone.Show(true);
						}
                    }
				}
            }
            else   
            {
				// This branch rebuilds each object from its memento alone and does not need the
				// source to exist. It uses the memento's own parent ID, not this.parentID, and
				// skips types CreateObject cannot make.
				foreach(var pair in this.cloneMems)
				{
					string cloneID = pair.Key;
                    IMemento m = pair.Value;
                    string parentID = m.GetParentID(); //parent stay, use old memento's parentID
                    BaseObject parent = ObjectManager.Instance.FindObject(parentID);
                    BaseObject objNew = ObjectManager.Instance.CreateObject(cloneID, parent, m.MementoType());
					if (objNew == null)
					{
						continue;
					}

					
                    objNew.RestoreMemento(pair.Value);
                    objNew.Build();
					this.result.Add(objNew);
				}
            }
		}

		public override void UnExecute()
        {
			// Destroys by clone ID, so it covers exactly what Execute created under those keys,
			// whichever branch made them.
			foreach(var pair in this.cloneMems)
			{
				//与execute对应，clone出来的对象destroy就相当于撤销了
				ObjectManager.Instance.DestroyObject(pair.Key);
			}
        }

        public override string ToJson()       //序列化
        {
            JsonWriter jw = new JsonWriter();
            jw.WriteObjectStart();

			//write cmd
            jw.WritePropertyName("cmd");
            jw.Write(CmdName);

            //parent id
            jw.WritePropertyName("pID");
            jw.Write(this.parentID);

			//write IDs
			int count = 0;
			// Each pair is written as idx0, idx1, … in dictionary enumeration order, with the
			// clone ID under id and the memento inside mem.
			foreach(var pair in this.cloneMems)
			{
                //object id
                jw.WritePropertyName("idx" + count);
                jw.WriteObjectStart();
                     jw.WritePropertyName("id");
                     jw.Write(pair.Key);
                    
                     //memento
                     jw.WritePropertyName("mem");
                     jw.WriteObjectStart();
                         pair.Value.SerializeToJson(jw);
                     jw.WriteObjectEnd();
                jw.WriteObjectEnd();
				++count;
			}

            jw.WriteObjectEnd();
		
			return jw.ToString();
        }

        public override void FromJson(JsonData jsonData)      //反序列化
        {
            base.FromJson(jsonData);

			this.parentID = jsonData["pID"].ToString();

			// Reading stops at the first missing idx key. For example, idx0, idx1 and idx3 load
			// two pairs.
			this.cloneMems.Clear();
            int count = 0;
            string key = "idx" + count;
            while(jsonData.ContainsKey(key))
            {
                JsonData jd = jsonData[key];
                // The memento's concrete class is picked from mem.type before the rest of mem is
                // deserialized into it.
                IMemento memento = GallaTo.ObjectFactory.CreateMemento(jd["mem"]["type"].ToString());
                memento.DeseriallizeFromJson(jd["mem"]);
                this.cloneMems.Add(jd["id"].ToString(), memento);

				++count;
				key = "idx" + count;
            }
        }
	}
}
