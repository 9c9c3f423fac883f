/*
 * Creates an empty floor plan inside a building and sets its name and height through BuildParam.
 * The plan's ID is generated in the constructor, so undo destroys that ID and redo recreates the
 * plan under the same ID. ToJson and FromJson round-trip the ID, name, height and building ID.
 */
using UnityEngine;
using Dranonor;
using LitJson;

namespace GallaTo
{
    class CmdCreateFloorPlan : BaseCommand
    {
        public static string CmdName = "CreateFloorPlan";

        public CmdCreateFloorPlan()
        {

        }

        public CmdCreateFloorPlan(string flName, float ht, Building building)
        {
            id = ObjectManager.Instance.GenObjectID();
            name = flName;
            height = ht;
            buildingId = building.ID;
        }



        string name;
        string id;
        float height;
        string buildingId;

        FloorPlan floor;

        public FloorPlan GetResult()
        {
            return floor;
        }
        public override void Execute()
        {
            Building building = ObjectManager.Instance.FindObject<Building>(buildingId);
            // The building is looked up at execution time, so the command needs the building to
            // exist under the stored ID.
            floor = ObjectManager.Instance.CreateObject<FloorPlan>(id, building);

            floor.BuildParam(name, height);
        }

        public override void UnExecute()
        {
            ObjectManager.Instance.DestroyObject(id);
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();

            writer.WritePropertyName("cmd");
            writer.Write(CmdName);

            writer.WritePropertyName("id");
            writer.Write(id);

            writer.WritePropertyName("name");
            writer.Write(name);

            writer.WritePropertyName("height");
            // Height is written as text with float.ToString and read back with float.Parse. Both
            // follow the current culture's number format.
            writer.Write(height.ToString());

            writer.WritePropertyName("bID");
            writer.Write(buildingId);

            writer.WriteObjectEnd();


            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);

            // If any of the four keys is missing, the method logs an error and returns without
            // assigning any field.
            if (!jsonData.ContainsKey("id") ||
                !jsonData.ContainsKey("name") ||
                !jsonData.ContainsKey("height") ||
                !jsonData.ContainsKey("bID"))
            {
                Debug.LogError(CmdName + " : 格式不正确！ 必须包含（id，name，height， bID）");
                return;
            }
            id = jsonData["id"].ToString();
            name = jsonData["name"].ToString();
            height = float.Parse(jsonData["height"].ToString());
            buildingId = jsonData["bID"].ToString();
    
        }
   

    }
}
