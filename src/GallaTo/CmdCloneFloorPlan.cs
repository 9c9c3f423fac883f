/*
 * Clones a source floor plan into a building at a given height offset, as an undoable command. The
 * clone's ID is fixed when the command is constructed, so every redo recreates the object under
 * the same ID. The first Execute clones from the live source and keeps a memento of the result.
 * Later runs, and runs after FromJson, recreate the clone from that memento instead of reading the
 * source again. ToJson writes the memento, so Execute must have run before serialising.
 */
using LitJson;
using UnityEngine;
using Dranonor;

namespace GallaTo
{
    class CmdCloneFloorPlan : BaseCommand
    {
        public static string CmdName = "CloneFloorPlan";

        public CmdCloneFloorPlan()
        {

        }

        public CmdCloneFloorPlan(Building building, float offset, FloorPlan sourcePlan)
        {
            buildingId = building.ID;
            baseHeight = offset;
            sourceId = sourcePlan.ID;
            // The ID is generated once here and reused by Execute, UnExecute and serialisation.
            cloneId = ObjectManager.Instance.GenObjectID();
        }


        string sourceId;
        string cloneId;
        IMemento mem;
        string buildingId;
        float baseHeight;


        /// <summary>
        /// Holds the plan produced by the most recent Execute. It is cleared at the start of each
        /// Execute.
        /// </summary>
        FloorPlan result;


        public FloorPlan GetResult()
        {
            return result;
        }
        public override void Execute()
        {
            Building building = ObjectManager.Instance.FindObject<Building>(buildingId);
            // If the building lookup fails the boolean test, the command does nothing.
            if (!building)
                return;

            result = null;
            // No memento means this is the first run, so the clone is taken from the current state
            // of the source plan.
            if (mem == null)
            {
                FloorPlan sourcePlan = ObjectManager.Instance.FindObject<FloorPlan>(sourceId);

                FloorPlan cloneFloor = (sourcePlan.Clone(cloneId, building)) as FloorPlan;

                cloneFloor.ParentObject = building;
                cloneFloor.Offset = baseHeight;

                cloneFloor.Build();

                // The snapshot is taken after Build, so a redo restores the finished clone even if
                // the source plan has changed since.
                mem = cloneFloor.CreateMemento();
                result = cloneFloor;
            }
            else
            {
                // On redo an empty plan is created under the same clone ID and filled from the
                // memento.
                FloorPlan cloneFloor = ObjectManager.Instance.CreateObject<FloorPlan>(cloneId, building);

                cloneFloor.RestoreMemento(mem);

                cloneFloor.Build();

                result = cloneFloor;
            }
        }

        public override void UnExecute()
        {
            Building building = ObjectManager.Instance.FindObject<Building>(buildingId);
            if (!building)
                return;

            ObjectManager.Instance.DestroyObject(cloneId);
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();

            writer.WritePropertyName("cmd");
            writer.Write(CmdName);

            writer.WritePropertyName("sID");
            writer.Write(sourceId);

            writer.WritePropertyName("dID");
            writer.Write(cloneId);

            writer.WritePropertyName("bID");
            writer.Write(buildingId);

            // A zero offset is left out of the JSON, and FromJson treats a missing "h" as 0. For
            // example, an offset of 0 round-trips as 0, while 2.5 is written as "h": 2.5.
            if (baseHeight != 0)
            {
                writer.WritePropertyName("h");
                writer.Write(baseHeight);
            }


            writer.WritePropertyName("mem");
            writer.WriteObjectStart();
            mem.SerializeToJson(writer);
            writer.WriteObjectEnd();


            writer.WriteObjectEnd();

            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            sourceId = jsonData["sID"].ToString();
            cloneId = jsonData["dID"].ToString();
            buildingId = jsonData["bID"].ToString();
            baseHeight = 0;
            if (jsonData.ContainsKey("h"))
                baseHeight = float.Parse(jsonData["h"].ToString());

            JsonData jd = jsonData["mem"];
            // The memento class is chosen by the "type" field inside the "mem" object. This lets a
            // later Execute take the restore branch.
            mem = ObjectFactory.CreateMemento(jd["type"].ToString());
            mem.DeseriallizeFromJson(jd);

     

        }

    }
}
