/*
 * Root scene node. Awake registers the instance as Dranonor.World.current and creates a Buildings
 * container. LoadJson creates the buildings and the outdoor floor plan through the object manager,
 * and Build builds the world's plan before every building. Clear destroys the buildings and the
 * plan and resets inited so the world can be built again.
 */
using Dranonor;
using UnityEngine;
using System.Collections.Generic;
using LitJson;


namespace QuameLor
{
    public class World : Dranonor.World
    {
        void Awake()
        {
            name = "World";
            Dranonor.World.current = this;
            buildingRoot = new GameObject("Buildings").transform;
            buildingRoot.parent = transform;
        }

        public override void Build()
        {
            BuildSelf();
            for (int i = 0; i < buildingList.Count; i++)
            {
                Building building = buildingList[i] as Building;
                building.Build();
            }
            inited = true;
            BuildAfterCallback();
        }

        /// <summary>
        /// Builds the outdoor plan once. If no plan was loaded, it creates an empty non-inner one
        /// before calling BuildParam. Because inited stays true afterwards, a second Build skips
        /// this step but still builds every building.
        /// </summary>
        public void BuildSelf()//BuildSelf
        {
            if (inited)
            {
                return;
            }

            if (plan == null)
            {
                plan = manager.CreateObject<FloorPlan>(manager.GenObjectID(), this) as FloorPlan;
                plan.IsInner = false;
            }
            plan.BuildParam("FloorPlan", 0);

            inited = true;
        }

        public override void Clear()//Clear all the data
        {
            // base.Clear always runs, but the buildings and the plan are only destroyed if the
            // world was built. Each building is detached from its parent before it is destroyed,
            // going from last to first.
            base.Clear();
            if (!inited)
            {
                return;
            }
            for (int i = buildingList.Count - 1; i >= 0; i--)
            {
                Building building = buildingList[i] as Building;
                building.transform.parent = null;
                manager.DestroyObject(building.ID);
            }
            buildingList.Clear();

            manager.DestroyObject(plan.ID);
            plan = null;

            inited = false;
        }

        /// <summary>
        /// Load world data from json data
        /// </summary>
        /// <param name="jsonData">Json data which is read from file </param>
        public override void LoadJson(JsonData jsonData)
        {
            World.current = this;
            if (jsonData.Inst_Object.ContainsKey("bds"))
            {
                foreach (KeyValuePair<string, JsonData> pair in jsonData["bds"].Inst_Object)
                {
                    string key = pair.Key.ToString();

                    JsonData childJsonData = pair.Value;
                    Building building = manager.CreateObject<Building>(key, this);
                    building.LoadJson(childJsonData);
                }
            }
            // Only the first entry under the plan key is used, because the loop breaks after it.
            // Offset is set to 0 before LoadJson, which then applies an offset key if one is
            // present.
            if (jsonData.Inst_Object.ContainsKey("plan"))
            {
                foreach (KeyValuePair<string, JsonData> pair in jsonData["plan"].Inst_Object)
                {
                    string key = pair.Key.ToString();
                    JsonData childJsonData = pair.Value;
                    FloorPlan floorPlan = manager.CreateObject<FloorPlan>(key, this);
                    floorPlan.IsInner = false;
                    floorPlan.Offset = 0;
                    floorPlan.LoadJson(childJsonData);
                    plan = floorPlan;
                    break;
                }
            }
        }
    }
}
