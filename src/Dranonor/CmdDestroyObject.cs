/*
 * Destroys objects as an undoable command. Execute destroys every object the base lookup finds,
 * unselecting selected ones and firing PLACEMENT_DELETE first. UnExecute recreates one object from
 * the stored memento under the stored parent and id. The memento and parent id come from the
 * BaseObject constructor or from JSON.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

namespace Dranonor
{
    public class CmdDestroyObject : ObjectCommand
    {
        private string parentId;
        private IMemento mem;

        public static string CmdName = "DestroyObject";

        public CmdDestroyObject()
        {

        }

        public CmdDestroyObject(BaseObject bo)
        {
            this.id = bo.ID;
            // The object must have a parent, since its id is read here.
            this.parentId = bo.ParentObject.ID;
            // The snapshot is taken before any destroy, so undo can rebuild the object as it was.
            this.mem = bo.CreateMemento();
        }

        public override void Execute()
        {
            List<BaseObject> objectList = FindObjects();
            if (objectList == null)
            {
                return;
            }

            for(int i = 0; i < objectList.Count; i++) {
                // Selected objects are unselected before the destroy, and the event fires while
                // the object still exists.
                if (objectList[i].IsSelected)
                {
                    Selector.Instance.Unselect(objectList[i]);
                }
                CommandEventManager.Instance.FireEvent(CommandEventType.PLACEMENT_DELETE, objectList[i]);

                ObjectManager.Instance.DestroyObject(objectList[i].ID);
                // id ends as the ID of the last object in the list, the one UnExecute recreates.
                this.id = objectList[i].ID;
            }
        }

        public override void UnExecute()
        {
            //restore
            string cls = this.mem.MementoType();
            BaseObject parentObj = ObjectManager.Instance.FindObject(this.parentId);
            // The memento's type name picks the class to create.
            BaseObject deleted = ObjectManager.Instance.CreateObject(this.id, parentObj, cls);
            deleted.RestoreMemento(this.mem);
            deleted.Build();
            // Objects with a user id are registered again so that lookups by user id find them.
            if(!string.IsNullOrEmpty(deleted.UserID)) {
                UserObjectManager.Instance.AddObject(deleted);
            }
        }


        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();

            writer.WriteObjectStart();

            writer.WritePropertyName("cmd");
            writer.Write(CmdName);

            writer.WritePropertyName("id");
            writer.Write(this.id);

            writer.WritePropertyName("pID");
            writer.Write(this.parentId);

            writer.WritePropertyName("mem");
            writer.WriteObjectStart();
            this.mem.SerializeToJson(writer);
            writer.WriteObjectEnd();

            writer.WriteObjectEnd();

            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            // The id comes from the base parse. The parent id and the memento are read here.
            if(jsonData.ContainsKey("pID")) {
                this.parentId = jsonData["pID"].ToString();
            }
            if(jsonData.ContainsKey("mem")) {
                // The memento class comes from the type field inside mem.
                this.mem = GallaTo.ObjectFactory.CreateMemento(jsonData["mem"]["type"].ToString());
                this.mem.DeseriallizeFromJson(jsonData["mem"]);
            }
        }
    }
}
