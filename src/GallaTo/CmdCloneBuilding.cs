/*
 * Undoable, JSON-serializable command that clones a building under the source's parent. The first
 * Execute clones the live source, builds it, and keeps a memento of the copy plus the parent ID.
 * Every later Execute, whether a redo or a run after FromJson, recreates the clone from that
 * memento under the stored parent with the same cloneID, so the source need not exist then.
 * UnExecute destroys the clone by its ID.
 */
using UnityEngine;
using Dranonor;
using LitJson;

namespace GallaTo
{
    public class CmdCloneBuilding : BaseCommand
    {
        public static string CmdName = "CloneBuilding";
        string sourceID;
       
        string cloneID;

        string parentID;
        IMemento cloneMem = null;

        Building resultObj = null;

        public CmdCloneBuilding() { }

        public CmdCloneBuilding(Building build) 
        {
            sourceID = build.ID;
            // The clone's ID is fixed at construction, so redo and serialized replays recreate an
            // object with the same ID.
            cloneID = ObjectManager.Instance.GenObjectID();
        }

        public BaseObject GetResult() { return resultObj; }

        public override void Execute()
        {
            // A null memento means nothing has been captured yet, so on this path the source
            // building must still be findable.
            if (cloneMem == null)
            {
                Building source = ObjectManager.Instance.FindObject<Building>(sourceID);
                Building clone = source.Clone(cloneID) as Building;
                clone.ParentObject = source.ParentObject;
                clone.Build();
                parentID = clone.ParentObject.ID;

                // The snapshot is taken after Build, so a redo restores the clone as it stood
                // after this first run.
                cloneMem = clone.CreateMemento();
                resultObj = clone;
            }
            else 
            {
                // On redo the parent is found again by ID, because no reference to the parent
                // object is kept.
                BaseObject parent = ObjectManager.Instance.FindObject(parentID);
                Building clone = ObjectManager.Instance.CreateObject<Building>(cloneID, parent);
                clone.RestoreMemento(cloneMem);
                clone.Build();
                resultObj = clone;
            }

            resultObj.Show(true);
        }

        public override void UnExecute()
        {
            ObjectManager.Instance.DestroyObject(cloneID);
        }

        /// <summary>
        /// Writes cmd, sID, dID, pID and a nested mem object, the keys FromJson reads back;
        /// cloneMem must already be set, so this only works after Execute or FromJson.
        /// </summary>
        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("cmd");
            writer.Write(CmdName);

            writer.WritePropertyName("sID");
            writer.Write(sourceID);

            writer.WritePropertyName("dID");
            writer.Write(cloneID);

            writer.WritePropertyName("pID");
            writer.Write(parentID);

            writer.WritePropertyName("mem");
            writer.WriteObjectStart();
            cloneMem.SerializeToJson(writer);
            writer.WriteObjectEnd();

            writer.WriteObjectEnd();

            return writer.ToString();
        }
        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            sourceID = jsonData["sID"].ToString();
            cloneID = jsonData["dID"].ToString();
            parentID = jsonData["pID"].ToString();

            JsonData memData = jsonData["mem"];
            // The memento's own type field picks the concrete memento class before its data is
            // read.
            cloneMem = ObjectFactory.CreateMemento(memData["type"].ToString());
            cloneMem.DeseriallizeFromJson(memData);
        }
    }
}
