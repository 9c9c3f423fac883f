/*
 * Acts as the root object holding a building list and one outer FloorPlan, and implements
 * snapshot, build, clear and JSON load/save across them. WorldMemento stores the world ID plus one
 * memento per building and one for the plan. It writes them with the plan first and reads them
 * back by that position; Restore recreates each object through ObjectManager. Build creates the
 * plan on demand and then builds each building. Clear destroys buildings and plan and resets
 * inited, so a later Build starts over.
 */
using LitJson;
using System.Collections.Generic;
using UnityEngine;

namespace GallaTo
{
    public class World : Dranonor.World
    {
        public class WorldMemento : Dranonor.IMemento
        {
            /// <summary>
            /// Leaves the fields empty for DeseriallizeFromJson to fill.
            /// </summary>
            public WorldMemento()
            {
            }

            /// <summary>
            /// Takes building mementos in buildingList order, then the plan's; w.plan must already
            /// exist.
            /// </summary>
            public WorldMemento(World w)
            {
                _id = w.ID;
                for (int i = 0; i < w.buildingList.Count; i++)
                {
                    Building building = (Dranonor.BaseObject)w.buildingList[i] as Building;
                    _buildingMemList.Add(building.CreateMemento());
                }
                _planMem = w.plan.CreateMemento();
            }

            public string GetID()
            {
                return _id;
            }

            public string GetParentID()
            {
                // A world has no parent, so it reports none.
                return null;
            }

            public string MementoType()
            {
                return "World";
            }

            /// <summary>
            /// Output has type, id and a mems array whose element 0 is the plan and the rest the
            /// buildings in order; DeseriallizeFromJson relies on that position.
            /// </summary>
            public void SerializeToJson(JsonWriter jsonWriter)
            {
                // 序列化类型
                jsonWriter.WritePropertyName("type");
                jsonWriter.Write(ObjectFactory.CLSID_WORLD);
                // 序列化ID		
                jsonWriter.WritePropertyName("id");
                jsonWriter.Write(_id);

                // 序列化子对象Memento
                jsonWriter.WritePropertyName("mems");
                jsonWriter.WriteArrayStart();
                jsonWriter.WriteObjectStart();
                _planMem.SerializeToJson(jsonWriter);
                jsonWriter.WriteObjectEnd();
                for (int i = 0; i < _buildingMemList.Count; i++)
                {
                    jsonWriter.WriteObjectStart();
                    _buildingMemList[i].SerializeToJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteArrayEnd();
            }

            public void DeseriallizeFromJson(JsonData jsonData)
            {
                // 解析ID
                _id = jsonData["id"].ToString();
                // 后序遍历，因为子对象需要父对象的数据去初始化
                JsonData mems = jsonData["mems"];
                // Every memento is created by ObjectFactory from its own "type" and then filled.
                // With no buildings, mems has one element and the loop adds nothing.
                _planMem = ObjectFactory.CreateMemento(mems[0]["type"].ToString());
                _planMem.DeseriallizeFromJson(mems[0]);
                // Cleared so a repeated call does not add buildings to the ones already read.
                _buildingMemList.Clear();
                for (int i = 1; i < mems.Count; i++)
                {
                    Dranonor.IMemento mem = ObjectFactory.CreateMemento(mems[i]["type"].ToString());
                    mem.DeseriallizeFromJson(mems[i]);
                    _buildingMemList.Add(mem);
                }
            }

            /// <summary>
            /// Buildings are created with w as their parent and restored first; then w.plan is set
            /// to a new FloorPlan built from the plan memento.
            /// </summary>
            public void Restore(World w)
            {
                for (int i = 0; i < _buildingMemList.Count; i++)
                {
                    Dranonor.IMemento mem = _buildingMemList[i];
                    Building bd = Dranonor.ObjectManager.Instance.CreateObject<Building>(mem.GetID(), w);
                    bd.RestoreMemento(mem);
                }
                w.plan = Dranonor.ObjectManager.Instance.CreateObject<FloorPlan>(_planMem.GetID(), w);
                w.plan.RestoreMemento(_planMem);
            }

            private string _id;
            private List<Dranonor.IMemento> _buildingMemList = new List<Dranonor.IMemento>();
            private Dranonor.IMemento _planMem;
        }
        public override Dranonor.IMemento CreateMemento()
        {
            WorldMemento mem = new WorldMemento(this);
            return mem;
        }

        public override void RestoreMemento(Dranonor.IMemento mem)
        {
            // Only a WorldMemento is expected here; its Restore does the work.
            WorldMemento wm = mem as WorldMemento;
            wm.Restore(this);
        }

        // Use this for initialization
        //will be called by ObjectManager.Instance.CreateObject
        void Awake()
        {
            this.name = "World";
            // Registers this world as current and gives it a "Buildings" child that serves as
            // buildingRoot.
            Dranonor.World.current = this;
            buildingRoot = new GameObject("Buildings").transform;
            buildingRoot.parent = transform;
        }

        /// <summary>
        /// BuildAfterCallback runs last, after the plan and every building are built.
        /// </summary>
        public override void Build()
        {
            // 先初始化自己，再初始化底下的子对象
            BuildSelf();

            for (int i = 0; i < buildingList.Count; ++i)
            {
                Building building = (Dranonor.BaseObject)buildingList[i] as Building;
                building.Build();
            }
            inited = true;

            BuildAfterCallback();
        }

        public void BuildSelf()
        {
            // Once inited, further calls do nothing.
            if (inited)
            {
                return;
            }

            // 自建FloorPlan
            if (plan == null)
            {
                // A plan loaded from JSON or a memento is kept; only a missing one is created,
                // with a fresh ID.
                plan = manager.CreateObject<FloorPlan>(manager.GenObjectID(), this);
                plan.IsInner = false;
            }
            plan.BuildParam("FloorPlan", 0.0f);
            inited = true;
        }

        public override void Clear()
        {
            // Without inited there is nothing of this class's own to remove after the base clear.
            base.Clear();
            if (!inited)
                return;
            // Buildings are destroyed from last to first, each detached from its parent before
            // DestroyObject.
            for (int i = buildingList.Count - 1; i >= 0; i--)
            {
                Building building = (Dranonor.BaseObject)buildingList[i] as Building;
                building.transform.parent = null;
                manager.DestroyObject(building.ID);
            }
            buildingList.Clear();

            // 不要忘记FloorPlan
            manager.DestroyObject(plan.ID);
            plan = null;
            inited = false;
        }

        public override void SaveJson(JsonWriter jsonWriter)
        {
            base.SaveJson(jsonWriter);

            //! building list
            if (buildingList.Count > 0)
            {
                jsonWriter.WritePropertyName("bds");
                jsonWriter.WriteObjectStart();
                for (int i = 0; i < buildingList.Count; i++)
                {
                    Building building = (Dranonor.BaseObject)buildingList[i] as Building;
                    jsonWriter.WritePropertyName(building.ID);
                    jsonWriter.WriteObjectStart();
                    building.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteObjectEnd();
            }

            // FloorPlan
            jsonWriter.WritePropertyName("plan");
            jsonWriter.WriteObjectStart();
            // "placementID" : {
            jsonWriter.WritePropertyName(plan.ID);
            // {
            jsonWriter.WriteObjectStart();
            //{ Save all meta data of placement  }
            plan.SaveJson(jsonWriter);
            //}
            jsonWriter.WriteObjectEnd();
            // }
            jsonWriter.WriteObjectEnd();
        }

        public override void LoadJson(JsonData jsonData)
        {
            base.LoadJson(jsonData);
            // Set before children are created, so they can find this world as current.
            Dranonor.World.current = this;

            // 处理子对象
            if (jsonData.Inst_Object.ContainsKey("bds"))
            {
                foreach (KeyValuePair<string, JsonData> kvp in jsonData["bds"].Inst_Object)
                {
                    string id = kvp.Key.ToString();
                    JsonData data = kvp.Value;
                    // Each "bds" key becomes the ID of a new Building parented to this world.
                    Building building = manager.CreateObject<Building>(id, this);
                    building.LoadJson(data);
                }
            }

            if (jsonData.Inst_Object.ContainsKey("plan"))
            {
                // Only the first entry of "plan" is used. IsInner and Offset are set before
                // LoadJson, and the local plan is stored into the field.
                foreach (KeyValuePair<string, JsonData> kvp in jsonData["plan"].Inst_Object)
                {
                    string id = kvp.Key.ToString();
                    JsonData data = kvp.Value;
                    FloorPlan plan = manager.CreateObject<FloorPlan>(id, this);
                    plan.IsInner = false;
                    plan.Offset = 0.0f;
                    plan.LoadJson(data);
                    this.plan = plan;
                    break;
                }
            }
        }
    }
}
