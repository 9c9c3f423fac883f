/*
 * Command that removes a Route by ID and, on undo, recreates it with the same ID under the same
 * parent, restores it from a memento and rebuilds it. Both the parent ID and the memento are
 * captured at construction, so the route must exist and have a parent at that point. ToJson nests
 * the memento under mem beside the ID and parent ID, and FromJson reads it back.
 */
using Dranonor;
using LitJson;
using UnityEngine;
using Vectrosity;

namespace GallaTo
{
    class CmdDestroyRoute : BaseCommand
    {
        private string mID;
        private string mParentID;
        private IMemento mRouteMem;

        public CmdDestroyRoute()
        {

        }

        public CmdDestroyRoute(string id)
        {
            // The route must be found here, because Init reads its ID, parent and memento.
            var pl = ObjectManager.Instance.FindObject<Route>(id);
            Init(pl);
        }
        public CmdDestroyRoute(Route pl)
        {
            Init(pl);
        }

        public static string CmdName = "DestroyRoute";

        void Init(Route pl)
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
            // Creating the route under the stored ID lets later commands that find it by ID still
            // work.
            var pl = ObjectManager.Instance.CreateObject<Route>(mID,parent);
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

            // The memento must be given its concrete type before it can be read from JSON: the
            // LoftMemento that a route's CreateMemento gives and its RestoreMemento reads.
            mRouteMem = new Loft.LoftMemento();
            mRouteMem.DeseriallizeFromJson(jsonData["mem"]);
        }
    }
}
