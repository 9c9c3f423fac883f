/*
 * Command that deletes a PipeLine by ID and, on undo, recreates it with the same ID under the same
 * parent, restores it from a memento and rebuilds it. The parent ID and the memento are read at
 * construction, so the pipe must exist and have a parent at that point. ToJson nests the memento
 * under mem, and FromJson reads it back as a Loft memento.
 */
using Dranonor;
using LitJson;
using UnityEngine;
using Vectrosity;

namespace GallaTo
{
    class CmdDestroyPipeLine : BaseCommand
    {
        private string mID;
        private string mParentID;
        private IMemento mRouteMem;

        public CmdDestroyPipeLine()
        {

        }

        public CmdDestroyPipeLine(string id)
        {
            // The ID constructor looks the pipe up first; the pipe must be found, since Init reads
            // its fields.
            var pl = ObjectManager.Instance.FindObject<PipeLine>(id);
            Init(pl);
        }
        public CmdDestroyPipeLine(PipeLine pl)
        {
            Init(pl);
        }

        public static string CmdName = "DestroyPipe";

        void Init(PipeLine pl)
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
            // Creating the pipe under the stored ID keeps commands that look it up by ID valid
            // after undo.
            var pl = ObjectManager.Instance.CreateObject<PipeLine>(mID, parent);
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

            // The memento is given the type CreateMemento gives a pipeline, the LoftMemento that
            // RestoreMemento reads, before it can be read from JSON.
            mRouteMem = new Loft.LoftMemento();
            mRouteMem.DeseriallizeFromJson(jsonData["mem"]);
        }
    }
}
