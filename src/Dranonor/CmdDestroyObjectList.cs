/*
 * Deletes a list of objects as one undoable command and recreates them on undo. The constructor
 * keeps three parallel lists that share one index: the object's ID, its parent's ID and a memento
 * captured before deletion. Execute deselects and destroys each object by ID. UnExecute recreates
 * each one with the same ID and type under its recorded parent, restores the memento and rebuilds
 * it. ToJson and FromJson round-trip the three lists as idx0, idx1, … entries.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Dranonor
{
	public class CmdDestroyObjectList : BaseCommand
	{
        public static string CmdName = "DestroyObjectList"; //类名

        private List<string> idList = new List<string>();
        private List<string> parentIdList = new List<string>();
        private List<IMemento> memList = new List<IMemento>();


		public CmdDestroyObjectList()
		{
		}

		/// <summary>
		/// Each object must have a ParentObject, since its ID is read here. The memento is taken
		/// now, while the object still exists.
		/// </summary>
		public CmdDestroyObjectList(List<BaseObject> boList)
            {
                for(int i = 0; i < boList.Count; i++)
                {
                    BaseObject bo = boList[i];
                    IMemento memento = bo.CreateMemento();
                    idList.Add(bo.ID);
                    parentIdList.Add(bo.ParentObject.ID);
                    memList.Add(memento);
                }
            }

        public override void Execute()
        {
            for(int i = 0; i < this.idList.Count; i++)
            {
                string id = this.idList[i];
                BaseObject bo = ObjectManager.Instance.FindObject(id);
                // Selected objects are unselected before destruction, so the selector is no longer
                // holding them once they are gone.
                if(bo.IsSelected)
                {
                    Selector.Instance.Unselect(bo);
                }
                
                ObjectManager.Instance.DestroyObject(bo);
            }
        }
        public override void UnExecute()
        {
            // Recreation follows list order, and for each index i the ID, parent ID and memento
            // are read from the same position.
            for (int i = 0; i < this.idList.Count; i++)
            {
                string id = this.idList[i];
                string parentId = this.parentIdList[i];
                IMemento mem = memList[i];
                string type = mem.MementoType();

                BaseObject parent = ObjectManager.Instance.FindObject(parentId);
                // The object is recreated under its original ID, so later commands that refer to
                // it by ID find it again.
                BaseObject newObj = ObjectManager.Instance.CreateObject(id, parent, type);
                newObj.RestoreMemento(mem);
                newObj.Build();

                // Objects with a non-empty UserID are registered again with UserObjectManager as
                // well as being recreated.
                if(!string.IsNullOrEmpty(newObj.UserID))
                {
                    UserObjectManager.Instance.AddObject(newObj);
                }
            }
        }

        public override string ToJson()       //序列化
        {
            JsonWriter jw = new JsonWriter();
            jw.WriteObjectStart();

            //write cmd
            jw.WritePropertyName("cmd");
            jw.Write(CmdName);

            //write IDs
            for (int i=0; i<this.idList.Count; i++)
            {
                jw.WritePropertyName("idx" + i);
                jw.WriteObjectStart();
                     //object id
                    jw.WritePropertyName("id");
                    jw.Write(this.idList[i]);

                    //parent id
                    jw.WritePropertyName("pID");
                    jw.Write(this.parentIdList[i]);

                    //memento
                    jw.WritePropertyName("mem");
                    jw.WriteObjectStart();
                        memList[i].SerializeToJson(jw);
                    jw.WriteObjectEnd();
                jw.WriteObjectEnd();
            }

            jw.WriteObjectEnd();
		
			return jw.ToString();
        }

        public override void FromJson(JsonData jsonData)      //反序列化
        {
            base.FromJson(jsonData);

            // All three lists are replaced together so their indices stay aligned, and reading
            // stops at the first missing idx key.
            this.idList = new List<string>();
            this.parentIdList = new List<string>();
            this.memList = new List<IMemento>();

            int count = 0;
            string strName = "idx" + count;
            while(jsonData.ContainsKey(strName))
            {
                JsonData jd = jsonData[strName];
                string id = jd["id"].ToString();
                this.idList.Add(id);
                string pID = jd["pID"].ToString();
                this.parentIdList.Add(pID);
                IMemento mem = GallaTo.ObjectFactory.CreateMemento(jd["mem"]["type"].ToString());
                mem.DeseriallizeFromJson(jd["mem"]);
                this.memList.Add(mem);

                ++count;
                strName = "idx" + count;
            }
        }
	}
}
