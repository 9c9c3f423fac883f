/*
 * Extends the base building so that it owns floor plans, facades and placement groups and carries
 * them through cloning, JSON save and load, and undo/redo snapshots. Awake builds the container
 * transforms, and NotifyParentChanged hooks the building into its World. Clone, SaveJson, LoadJson
 * and the memento's capture, restore and serialize steps walk the children in one order: plans,
 * then the StructShow flag, then facades, then groups. SaveJson writes each child as an object
 * keyed by its ID, and LoadJson recreates each child through ObjectManager under that key.
 * BuildingMemento holds a snapshot with nested child mementos that can be restored onto a building
 * or round-tripped through JSON.
 */
using LitJson;
using Dranonor;
using System.Collections.Generic;
using UnityEngine;

namespace GallaTo
{
    public class Building : Dranonor.Building
    {
        public Building():base()
        {
        }

        //
        // Summary:
        //     为了支持undo/redo，为Canvas2D提供了memento模式，为面板实现CreateMemeto和RestoreMemento方法
        //
        // Returns:
        //     如果可以支持undo/redo，返回IMemento对象，否则返回null（默认操作）
        public override IMemento CreateMemento()
        {
            // The snapshot is taken at once, so later edits to this building or its children do
            // not reach it.
            var mem = new BuildingMemento(this);
            return mem;
        }
        //
        // Summary:
        //     为了支持undo/redo，为Canvas2D提供了memento模式，为面板实现CreateMemeto和RestoreMemento方法
        public override void RestoreMemento(IMemento mem)
        {
            // The memento must be the BuildingMemento made by CreateMemento. Any other IMemento
            // becomes null through the as-cast and fails on the Restore call.
            var m = mem as BuildingMemento;
            m.Restore(this);
        }

        void Awake()
        {
            // Creates two empty child containers under the building at local zero, so anything
            // parented to them follows the building's own transform.
            planRoot = new GameObject("FloorPlans").transform;
            planRoot.parent = transform;
            planRoot.localPosition = Vector3.zero;
            facadeRoot = new GameObject("Facades").transform;
            facadeRoot.parent = transform;
            facadeRoot.localPosition = Vector3.zero;
        }
        //
        // Summary:
        //     当parent对象变化时处理一些事情，比如切换旋转角度时存储旋转值。
        protected override void NotifyParentChanged ()
        {
            // The parent is expected to be a World: the building moves under its buildingRoot
            // transform and is appended to its buildingList.
            World world = parentObject as World;
            transform.parent = world.buildingRoot;
            world.buildingList.Add(this);
        }
        //
        // Summary:
        //     克隆对象，并加入到场景中
        //
        // Parameters:
        //   cloneId:
        //     返回对象的id
        //
        //   parentObj:
        //     克隆对象之后，父对象，为空时父对象等于克隆对象的父对象
        public override BaseObject Clone(string cloneId, BaseObject parentObj)
        {
            // The clone is registered with ObjectManager under cloneId before its children are
            // cloned into it, so each child clone can take it as parent.
            Building clone = ObjectManager.Instance.CreateObject<Building>(cloneId, parentObj);
            // Local position and rotation are copied, so the clone sits at the same place relative
            // to its own parent.
            clone.pos = transform.localPosition;
            clone.rot = transform.localRotation;
            clone.volume = Volume;
            clone.CamInfo = CamInfo;

            // Each child is cloned under a fresh ID from manager.GenObjectID with the new building
            // as parent. The loops follow the same plan, flag, facade, group order as saving and
            // snapshots.
            for (int i = 0; i < planList.Count; i++)
            {
                FloorPlan plan = planList [i] as FloorPlan;
                plan.Clone (manager.GenObjectID (), clone);
            }
            clone.StructShow = StructShow;
            for (int i = 0; i < facadeList.Count; i++)
            {
                Dranonor.Facade facade = facadeList [i];
                facade.Clone (manager.GenObjectID (), clone);
            }
            for (int i = 0; i < groupList.Count; i++)
            {
                Dranonor.PlacementGroup group = groupList[i];
                group.Clone(manager.GenObjectID(), clone);
            }
            return clone;
        }

        public void GenerateRooms()
        {
            // The global current plan is saved here and put back at the end, so the caller's
            // selection survives the loop.
            FloorPlan cur = FloorPlan.current as FloorPlan;

            for (int i = 0; i < planList.Count; i++)
            {
                var plan = planList [i] as FloorPlan;
                // Each plan in turn is made current and its room container is activated before the
                // room-generation command runs on it.
                FloorPlan.current = plan;
                plan.roomRoot.gameObject.SetActive (true);

                BaseCommand cmd = new CmdGenerateAllRoomsForRotateBuilding(plan);
                cmd.Execute ();
            }

            FloorPlan.current = cur;
        }

        //
        // Summary:
        //     自身保存成json字符串
        //
        // Parameters:
        //   jsonWriter:
        public override void SaveJson(JsonWriter jsonWriter)
        {
            // The base class writes its own fields first, and the building's properties follow in
            // the same JSON object.
            base.SaveJson(jsonWriter);

            // Camera info is written only when set, as a two-element array of vector strings. Only
            // indices 0 and 1 are read.
            if (camInfo != null)
            {
                jsonWriter.WritePropertyName ("camInfo");
                jsonWriter.WriteArrayStart ();
                jsonWriter.Write(StringConverter.ToString(camInfo[0]));
                jsonWriter.Write(StringConverter.ToString(camInfo[1]));
                jsonWriter.WriteArrayEnd ();
            }
            // The volume is written only when it differs from DefaultVolume. A missing "vol" key
            // on load leaves the existing volume in place.
            if (volume != Dranonor.Building.DefaultVolume)
            {
                jsonWriter.WritePropertyName ("vol");
                jsonWriter.Write (StringConverter.ToString (volume));
            }
            jsonWriter.WritePropertyName ("pos");
            // The position is always written, so LoadJson can read "pos" without checking for it.
            jsonWriter.Write (StringConverter.ToString (transform.position));
            // The angle is written only when nonzero, with three decimals: 12.34567 is stored as
            // "12.346".
            if (rotAngle != 0) {
                jsonWriter.WritePropertyName ("angle");
                jsonWriter.Write (rotAngle.ToString ("F3"));
            }

            jsonWriter.WritePropertyName ("plans");
            // Plans are saved as one JSON object whose keys are plan IDs. Each value holds that
            // plan's own SaveJson output, and LoadJson turns each key back into the plan's ID.
            jsonWriter.WriteObjectStart ();
            for (int i = 0; i < planList.Count; i++)
            {
                var plan = planList [i] as FloorPlan;
                jsonWriter.WritePropertyName (plan.ID);
                jsonWriter.WriteObjectStart ();
                plan.SaveJson (jsonWriter);
                jsonWriter.WriteObjectEnd ();
            }
            jsonWriter.WriteObjectEnd ();

            jsonWriter.WritePropertyName ("show");
            // The flag is stored as the text "True" or "False", which bool.Parse reads back on
            // load.
            jsonWriter.Write (StructShow.ToString());

            jsonWriter.WritePropertyName ("facades");
            // Facades follow the same keyed-object layout as plans.
            jsonWriter.WriteObjectStart ();
            for (int i = 0; i < facadeList.Count; i++)
            {
                Dranonor.Facade facade = facadeList [i];
                jsonWriter.WritePropertyName (facade.ID);
                jsonWriter.WriteObjectStart ();
                facade.SaveJson (jsonWriter);
                jsonWriter.WriteObjectEnd ();
            }
            jsonWriter.WriteObjectEnd ();

            jsonWriter.WritePropertyName ("group");
            // Placement groups are stored under "group" with the same keyed-object layout.
            jsonWriter.WriteObjectStart ();
            for (int i = 0; i < groupList.Count; i++)
            {
                Dranonor.PlacementGroup group = groupList[i];
                jsonWriter.WritePropertyName (group.ID);
                jsonWriter.WriteObjectStart ();
                group.SaveJson (jsonWriter);
                jsonWriter.WriteObjectEnd ();
            }
            jsonWriter.WriteObjectEnd ();
        }

        /// <summary>
        /// Reads the same fields as LoadJson plus "camInfo", but it does not read "plans". Floor
        /// plans therefore have to come from elsewhere when this path is used.
        /// </summary>
        public void LoadSelfJson(JsonData jsonData)
        {
            base.LoadJson (jsonData);

            // When the key is absent or not an array, the current camInfo is left as it is.
            if (jsonData.Inst_Object.ContainsKey ("camInfo") && jsonData.Inst_Object ["camInfo"].IsArray) {
                camInfo = new Vector3[2];
                var json = jsonData ["camInfo"];
                // The array always gets length 2. Each JSON entry is parsed into the slot with the
                // same index.
                for (int i = 0; i < json.Count; i++) {
                    camInfo [i] = StringConverter.ParseVector3 (json[i].ToString());
                }
            }
            if (jsonData.Inst_Object.ContainsKey ("vol"))
                volume = StringConverter.ParseVector3 (jsonData ["vol"].ToString());
            // "pos" is required. A missing key or an unparsable value stops the load here, after
            // the base fields have been read.
            pos = StringConverter.ParseVector3 (jsonData ["pos"].ToString());
            if (jsonData.Inst_Object.ContainsKey ("rot"))
                rot = StringConverter.ParseQuaternion (jsonData ["rot"].ToString());
            // The angle is reset to 0 with calRotAngle true. It stays that way when no "angle" key
            // exists; when one is read, the stored value is used and calRotAngle becomes false.
            rotAngle = 0;
            calRotAngle = true;
            if (jsonData.Inst_Object.ContainsKey ("angle")) {
                rotAngle = float.Parse (jsonData ["angle"].ToString ());
                calRotAngle = false;
            }
            if (jsonData.ContainsKey ("show"))
                StructShow = bool.Parse(jsonData ["show"].ToString ());
            if (jsonData.ContainsKey ("facades")) {
                foreach (var item in jsonData["facades"].Inst_Object) {
                    string key = item.Key.ToString ();
                    JsonData json = item.Value;

                    // Each facade key becomes the ID of a new facade created with this building as
                    // parent, and the facade then loads its own fields.
                    Dranonor.Facade facade = ObjectManager.Instance.CreateObject<Dranonor.Facade> (key, this);
                    facade.LoadJson (json);
                }
            }

            if (jsonData.ContainsKey ("group")) {
                foreach (var item in jsonData["group"].Inst_Object) {
                    string key = item.Key.ToString ();
                    JsonData json = item.Value;

                    Dranonor.PlacementGroup group = ObjectManager.Instance.CreateObject<Dranonor.PlacementGroup>(key, this);
                    group.LoadJson (json);
                }
            }
        }
        //
        // Summary:
        //     加载Json表示的数据
        //
        // Parameters:
        //   jsonData:
        public override void LoadJson(JsonData jsonData)
        {
            // This is the full load path: base fields, then transform values, then plans, flag,
            // facades and groups, mirroring SaveJson.
            base.LoadJson (jsonData);

            if (jsonData.Inst_Object.ContainsKey ("vol"))
                volume = StringConverter.ParseVector3 (jsonData ["vol"].ToString());
            pos = StringConverter.ParseVector3 (jsonData ["pos"].ToString());
            if (jsonData.Inst_Object.ContainsKey ("rot"))
                rot = StringConverter.ParseQuaternion (jsonData ["rot"].ToString());
            // The angle follows the same rule as in LoadSelfJson: 0 with calRotAngle true unless
            // an "angle" key is present.
            rotAngle = 0;
            calRotAngle = true;
            if (jsonData.Inst_Object.ContainsKey ("angle")) {
                rotAngle = float.Parse (jsonData ["angle"].ToString ());
                calRotAngle = false;
            }
            // "plans" is required here. Each key recreates a FloorPlan with that ID under this
            // building before the plan reads its own data.
            foreach (var item in jsonData["plans"].Inst_Object) {
                string key = item.Key.ToString ();
                JsonData json = item.Value;

                FloorPlan plan = ObjectManager.Instance.CreateObject<FloorPlan> (key, this);
                plan.LoadJson (json);
            }
            if (jsonData.ContainsKey ("show"))
                StructShow = bool.Parse (jsonData ["show"].ToString ());
            if (jsonData.ContainsKey ("facades")) {
                foreach (var item in jsonData["facades"].Inst_Object) {
                    string key = item.Key.ToString ();
                    JsonData json = item.Value;

                    Dranonor.Facade facade = ObjectManager.Instance.CreateObject<Dranonor.Facade> (key, this);
                    facade.LoadJson (json);
                }
            }

            if (jsonData.ContainsKey ("group")) {
                foreach (var item in jsonData["group"].Inst_Object) {
                    string key = item.Key.ToString ();
                    JsonData json = item.Value;

                    Dranonor.PlacementGroup group = ObjectManager.Instance.CreateObject<Dranonor.PlacementGroup>(key, this);
                    group.LoadJson (json);
                }
            }
        }

        /// <summary>
        /// Snapshot of a building for undo/redo. It is filled either from a live building through
        /// the constructor or from JSON through DeseriallizeFromJson, and then applied with
        /// Restore.
        /// </summary>
        public class BuildingMemento : IMemento
        {
            string _name;
            string _id;
            string _parentId;

            Vector3 _volume;
            Vector3 _pos;
            Quaternion _rot;
            /// <summary>
            /// This holds the same array reference as the building's CamInfo at capture time, or
            /// null when the building had none.
            /// </summary>
            protected Vector3[] _camInfo;

            /// <summary>
            /// Child snapshots are stored in the building's list order, and Restore recreates the
            /// children in that order.
            /// </summary>
            List<IMemento> _planMemsList = new List<IMemento>();
            bool _showStrcut;
            List<IMemento> _facadeList = new List<IMemento>();
            List<IMemento> _groupList = new List<IMemento>();

            /// <summary>
            /// The empty constructor leaves every field at its default, for use before
            /// DeseriallizeFromJson fills it.
            /// </summary>
            public BuildingMemento() { }
            //
            //    // Summary:
            //    //     构造Memento对象时，保存当前Building对象的相关信息
            public BuildingMemento(Building bd)
            {
                _id = bd.ID;
                // The building must already have a parent, because its ID is read here without a
                // null check.
                _parentId = bd.ParentObject.ID;
                _name = bd.name;
                _volume = bd.volume;
                _pos = bd.transform.localPosition;
                _rot = bd.transform.localRotation;
                _camInfo = bd.CamInfo;

                // Each plan, facade and group contributes its own memento, so the snapshot covers
                // the whole child tree.
                for (int i = 0; i < bd.planList.Count; i++)
                {
                    var plan = bd.planList [i] as FloorPlan;
                    _planMemsList.Add (plan.CreateMemento ());
                }
                _showStrcut = bd.StructShow;
                for (int i = 0; i < bd.facadeList.Count; i++)
                {
                    Dranonor.Facade facade = bd.facadeList [i];
                    _facadeList.Add (facade.CreateMemento ());
                }
                for (int i = 0; i < bd.groupList.Count; i++)
                {
                    Dranonor.PlacementGroup group = bd.groupList [i];
                    _groupList.Add (group.CreateMemento ());
                }
            }

            //
            // Summary:
            //     获取对象id
            public string GetID()
            {
                return _id;
            }
            //
            // Summary:
            //     获取父对象
            public string GetParentID()
            {
                return _parentId;
            }
            //
            // Summary:
            //     获取Memento对象的类别
            public string MementoType()
            {
                return "Building";
            }
            //
            // Summary:
            //     当模式对象的类型为Building时，通过调用Restore方法将对象恢复到某一状态
            public void Restore(Building bd)
            {
                bd.name = _name;
                bd.volume = _volume;
                bd.CamInfo = _camInfo;
                // The parent is looked up by the saved ID only when the building currently has
                // none. An existing parent is kept as it is.
                if(bd.ParentObject == null )
                    bd.ParentObject = ObjectManager.Instance.FindObject<BaseObject>(_parentId);

                // Every child is created anew through ObjectManager with its saved ID and this
                // building as parent, then filled from its memento. Existing children are not
                // matched or reused.
                for (int i = 0; i < _planMemsList.Count; i++)
                {
                    IMemento mem = _planMemsList [i];
                    FloorPlan plan = ObjectManager.Instance.CreateObject<FloorPlan> (mem.GetID (), bd);
                    plan.RestoreMemento (mem);
                }
                bd.StructShow = _showStrcut;
                for (int i = 0; i < _facadeList.Count; i++)
                {
                    IMemento mem = _facadeList [i];
                    Dranonor.Facade facade = ObjectManager.Instance.CreateObject<Dranonor.Facade> (mem.GetID (), bd);
                    facade.RestoreMemento (mem);
                }
                for (int i = 0; i < _groupList.Count; i++)
                {
                    IMemento mem = _groupList[i];
                    Dranonor.PlacementGroup group = ObjectManager.Instance.CreateObject<Dranonor.PlacementGroup>(mem.GetID(), bd);
                    group.RestoreMemento(mem);
                }
                // Position and rotation are applied last, after all children have been recreated.
                bd.pos = _pos;
                bd.rot = _rot;
            }
            //
            // Summary:
            //     将Memento对象序列化为Json数组
            //
            // Parameters:
            //   jsonWriter:
            public void SerializeToJson(JsonWriter jsonWriter)
            {
                // The "type" field is written first. Nested mementos are read back the same way:
                // their "type" string is passed to ObjectFactory.CreateMemento to pick the class.
                jsonWriter.WritePropertyName ("type");
                jsonWriter.Write (1);
                jsonWriter.WritePropertyName ("name");
                jsonWriter.Write (_name);
                jsonWriter.WritePropertyName ("id");
                jsonWriter.Write (_id);
                jsonWriter.WritePropertyName ("pID");
                jsonWriter.Write (_parentId);
                jsonWriter.WritePropertyName ("vol");
                jsonWriter.Write (StringConverter.ToString(_volume));
                jsonWriter.WritePropertyName ("pos");
                jsonWriter.Write (StringConverter.ToString (_pos));
                jsonWriter.WritePropertyName ("rot");
                jsonWriter.Write (StringConverter.ToString (_rot));
                // Plan snapshots are written as a JSON array under "Mems". Facade and group
                // snapshots go into their own arrays below.
                jsonWriter.WritePropertyName ("Mems");
                jsonWriter.WriteArrayStart ();
                for (int i = 0; i < _planMemsList.Count; i++)
                {
                    _planMemsList [i].SerializeToJson (jsonWriter);
                }
                jsonWriter.WriteArrayEnd ();
                jsonWriter.WritePropertyName ("showStruct");
                // The flag is written as "True" or "False" text, matching the bool.Parse call in
                // DeseriallizeFromJson.
                jsonWriter.Write (_showStrcut.ToString());
                jsonWriter.WritePropertyName ("facadeMems");
                jsonWriter.WriteArrayStart ();
                for (int i = 0; i < _facadeList.Count; i++)
                {
                    _facadeList [i].SerializeToJson (jsonWriter);
                }
                jsonWriter.WriteArrayEnd ();

                jsonWriter.WritePropertyName ("groupMems");
                jsonWriter.WriteArrayStart ();
                for (int i = 0; i < _groupList.Count; i++)
                {
                    _groupList [i].SerializeToJson (jsonWriter);
                }
                jsonWriter.WriteArrayEnd ();

                if (_camInfo != null) {
                    jsonWriter.WritePropertyName ("camInfo");
                    jsonWriter.WriteArrayStart ();
                    jsonWriter.Write (StringConverter.ToString (_camInfo [0]));
                    jsonWriter.Write (StringConverter.ToString (_camInfo [1]));
                    jsonWriter.WriteArrayEnd ();
                }
            }
            //
            // Summary:
            //     从Json对象恢复Memento对象
            //
            // Parameters:
            //   jsonData:
            public void DeseriallizeFromJson(JsonData jsonData)
            {
                // "name", "id", "pID", "pos", "rot", "vol" and "Mems" are required. "showStruct",
                // "facadeMems", "groupMems" and "camInfo" are optional and leave their fields
                // unchanged when absent.
                _name = jsonData ["name"].ToString();
                _id = jsonData ["id"].ToString();
                _parentId = jsonData ["pID"].ToString();
                _pos = StringConverter.ParseVector3 (jsonData ["pos"].ToString());
                _rot = StringConverter.ParseQuaternion (jsonData ["rot"].ToString());
                _volume = StringConverter.ParseVector3 (jsonData ["vol"].ToString());

                // Only the plan list is cleared before refilling. The facade and group loops
                // append to their existing lists.
                _planMemsList.Clear ();
                JsonData json = jsonData ["Mems"];
                for (int i = 0; i < json.Count; i++)
                {
                    JsonData planJsonData = json [i];
                    IMemento mem = ObjectFactory.CreateMemento (planJsonData ["type"].ToString ());
                    // Each child memento parses its own JSON text, so its fields are handled by
                    // its own class.
                    mem.DeseriallizeFromJson (planJsonData.ToString ());
                    _planMemsList.Add (mem);
                }

                if (jsonData.ContainsKey ("showStruct"))
                    _showStrcut = bool.Parse (jsonData ["showStruct"].ToString ());
                if (jsonData.ContainsKey ("facadeMems")) {
                    JsonData json1 = jsonData ["facadeMems"];
                    for (int i = 0; i < json1.Count; i++) {
                        JsonData planJsonData = json1 [i];
                        IMemento mem = ObjectFactory.CreateMemento (planJsonData ["type"].ToString ());
                        mem.DeseriallizeFromJson (planJsonData.ToString ());
                        _facadeList.Add (mem);
                    }
                }

                if (jsonData.ContainsKey ("groupMems")) {
                    JsonData json2 = jsonData["groupMems"];
                    for (int i = 0; i < json2.Count; i++) {
                        JsonData planJsonData = json2 [i];
                        IMemento mem = ObjectFactory.CreateMemento (planJsonData ["type"].ToString ());
                        mem.DeseriallizeFromJson (planJsonData.ToString ());
                        _groupList.Add (mem);
                    }
                }

                if (jsonData.ContainsKey ("camInfo") && jsonData ["camInfo"].IsArray) {
                    _camInfo = new Vector3[2];
                    JsonData camJson = jsonData ["camInfo"];
                    // The loop stops at whichever runs out first, the JSON array or the two slots.
                    // A three-element array fills only slots 0 and 1, and a one-element array
                    // leaves slot 1 as the zero vector.
                    for (int i = 0; i < camJson.Count && i < _camInfo.Length; i++) {
                        _camInfo [i] = StringConverter.ParseVector3 (camJson [i].ToString());
                    }
                }
            }
        }
    }
}
