/*
 * Command that destroys a LeakWaterLine by ID and, on undo, recreates it under the same ID and
 * parent, restores its state from a memento and rebuilds it. The memento and the parent ID are
 * taken at construction, so the command must be built while the line still exists and has a
 * parent. In JSON the memento is nested as an object under mem, next to the ID and parent ID.
 */
using Dranonor;
using LitJson;
using UnityEngine;
using Vectrosity;

namespace GallaTo
{
    class CmdDestroyLeakWaterLine : BaseCommand
    {
        private string mID;
        private string mParentID;
        private IMemento mRouteMem;

        public CmdDestroyLeakWaterLine()
        {

        }

        public CmdDestroyLeakWaterLine(string id)
        {
            // The line must be found here, because Init reads its ID, parent and memento.
            var pl = ObjectManager.Instance.FindObject<LeakWaterLine>(id);
            Init(pl);
        }
        public CmdDestroyLeakWaterLine(LeakWaterLine pl)
        {
            Init(pl);
        }

        public static string CmdName = "DestroyLeakWaterLine";

        void Init(LeakWaterLine pl)
        {
            mID = pl.ID;
            mParentID = pl.ParentObject.ID;
            mRouteMem = pl.CreateMemento();
        }

        public override void Execute()
        {
            ObjectManager.Instance.DestroyObject(mID);
        }

        public override void UnExecute()
        {
            BaseObject parent = ObjectManager.Instance.FindObject(mParentID);
            // Recreating with the stored ID keeps later commands that find the line by ID working.
            var pl = ObjectManager.Instance.CreateObject<LeakWaterLine>(mID, parent);
            pl.RestoreMemento(mRouteMem);
            pl.Build();
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("id");
            writer.Write(mID);
            writer.WritePropertyName("pID");
            writer.Write(mParentID);

            writer.WritePropertyName("mem");
            writer.WriteObjectStart();
            // The memento writes its own properties inside the object opened here.
            mRouteMem.SerializeToJson(writer);
            writer.WriteObjectEnd();

            writer.WritePropertyName("cmd");
            writer.Write(CmdName);
            writer.WriteObjectEnd();
            return writer.ToString();
        }
        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);
            mID = jsonData["id"].ToString();
            mParentID = jsonData["pID"].ToString();

            // An empty LeakWaterLineMemento is made so it can be filled from the nested mem
            // object.
            mRouteMem = new LeakWaterLine.LeakWaterLineMemento();
            mRouteMem.DeseriallizeFromJson(jsonData["mem"]);
        }
    }
}
