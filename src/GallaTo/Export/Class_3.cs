/*
 * Builds a tree of export nodes that mirrors the scene's world, buildings and floor plans, and
 * writes them into one shared JsonData keyed by node ID. BaseClass declares three empty export
 * entry points, and BaseClass_3 holds the data each node writes. World creates its Building
 * children and then parses its own plan; each Building creates one FloorPlan child per plan, so
 * constructing the world builds the whole tree at once. Export then walks the tree, and each node
 * adds its children's records to the same data as its own.
 */
using UnityEngine;
using Dranonor;
namespace GallaTo.Export {
	/// <summary>
	/// we try to design a new export mngr
	/// </summary>
	public class BaseClass {
		public BaseClass() {

		}
		public virtual void Export(ref LitJson.JsonData data) {
		}
		//the splited JSONs are seperated according to Building
		public virtual void ExportOnlyBuildings(ref LitJson.JsonData data) {
		}
		public virtual void ExportLayout(ref LitJson.JsonData data) {
		}
	}

	namespace Class_3 {
		/// <summary>
		/// 暂时为了适应能够导出楼层平面和房间
		/// </summary>
		public class BaseClass_3 : BaseClass {
			protected string id;
			protected string name;
			protected BaseClass_3 parent;
			protected string clsId;
			protected Vector3 pos;
			protected BaseObject baseObj;
			protected bool pickedEnable = true;
			protected bool defaultShow = true;
			protected bool isShow = true;
			public BaseClass_3() {
			}
			/// <summary>
			/// The export ID is the object's UserID when one is set; otherwise it is the scene ID
			/// and the object ID joined by an underscore. Direct children of the world are made not
			/// pickable.
			/// </summary>
			public BaseClass_3(BaseObject obj, BaseClass_3 pt) {
				name = obj.name;
				if (string.IsNullOrEmpty(obj.UserID)) {
					id = UserInfo.sceneID + "_" + obj.ID;
				} else {
					id = obj.UserID;
				}
				clsId = LanguageE.get("独立设备");
				parent = pt;
				pos = obj.transform.position;
				baseObj = obj;
				if (pt is World) {
					pickedEnable = false;
				}
			}
			/// <summary>
			/// Gets or sets a value indicating whether export the parent id
			/// </summary>
			/// <value><c>true</c> if no export parent; otherwise, <c>false</c>.</value>
			public bool NoExportParent {
				get;set;
			}
			/// <summary>
			/// Gets the identifier.
			/// </summary>
			/// <value>The identifier.</value>
			public string ID {
				get {
					return id;
				}
			}
			public string Name {
				get {
					return name;
				}
			}
			public virtual Vector3 Position {
				get {
					return pos;
				}
			}
			public BaseClass_3 Parent {
				get {
					return parent;
				}
				set {
					parent = value;
				}
			}
			public override void Export(ref LitJson.JsonData data) {
				data[ExportDataKeys.ID] = id;
				data[ExportDataKeys.NAME] = name;
				data[ExportDataKeys.SHAPECLASS] = clsId;
				if (!NoExportParent) {
					// parent must be non-null unless NoExportParent is set, because its ID is read
					// here.
					data[ExportDataKeys.BELONGTO] = parent.ID;
				}
			}
		}
		/// <summary>
		/// the world 
		/// </summary>
		public class World : FloorPlan {
			private Dranonor.World uWorld;
			public World(BaseObject obj) {
				// Without a scene name, the world's ID combines the scene ID and the object ID and
				// its name is the object's Cls; otherwise both are the scene name.
				if (string.IsNullOrEmpty(UserInfo.sceneName)) {
					id = UserInfo.sceneID + "_" + obj.ID;
					name = obj.Cls;
				} else {
					id = UserInfo.sceneName;
					name = UserInfo.sceneName;
				}
				clsId = LanguageE.get("园区");
				pos = obj.transform.position;
				baseObj = obj;
				uWorld = obj as Dranonor.World;
				int count = uWorld.buildingList.Count;
				for (int i = 0; i < count; i++) {
					AddChild(new Building(uWorld.buildingList[i], this));
				}
				pickedEnable = false;
				ParseChildren(uWorld.plan, this);
			}
			public override void Export(ref LitJson.JsonData data) {
				// Children are written first; the world's own record has no parent field and is
				// stored under its ID.
				ExportChildren(ref data);
				LitJson.JsonData jsonData = new LitJson.JsonData();
				jsonData[ExportDataKeys.ID] = id;
				jsonData[ExportDataKeys.NAME] = name;
				jsonData[ExportDataKeys.SHAPECLASS] = clsId;
				data[id] = jsonData;
			}
			#region Export

			public override void ExportOnlyBuildings(ref LitJson.JsonData data) {
				int count = mChildrenList.Count;
				for (int i = 0; i < count; i++) {
					var child = mChildrenList[i];
					if (child is Building) {
						// NoExportParent drops the parent link, and in Building.Export it also
						// drops the offset.
						child.NoExportParent = true;
						child.Export(ref data);
					}
				}
			}
			protected override void ParseRooms(Dranonor.FloorPlan uFloorPlan, BaseClass_3 pt) {
				int count = uFloorPlan.roomList.Count;
				for (int i = 0; i < count; i++) {
					Dranonor.Room room = uFloorPlan.roomList[i];
					// Only rooms flagged ShouldBuild get a RoomInPark node.
					if (room.ShouldBuild) {
						RoomInPark roomIP = new RoomInPark(room, pt);
						AddChild(roomIP);
					}
				}
			}

			public override void ExportLayout(ref LitJson.JsonData data) {
				// Writes the world's own placements, then those of each floor plan directly under
				// each building; other children are skipped.
				ExportPlacments(ref data);
				int count1 = ChildrenList.Count;
				for (int i = 0; i < count1; i++) {
					var child = ChildrenList[i];
					if (child is Building) {
						var child2 = child as Building;
						int count2 = child2.ChildrenList.Count;
						for (int j = 0; j < count2; j++) {
							child = child2.ChildrenList[j];
							if (child is FloorPlan) {
								var child3 = child as FloorPlan;
								child3.ExportPlacments(ref data);
							}
						}
					}
				}
			}
			#endregion
		}
		public class Building : BaseGroup {
			private Dranonor.Building uBuilding;
			private Vector3 offset;
			public Building(BaseObject obj, BaseClass_3 pt) : base(obj, pt) {
				uBuilding = obj as Dranonor.Building;
				int count = uBuilding.planList.Count;
				for (int i = 0; i < count; i++) {
					AddChild(new FloorPlan(uBuilding.planList[i], this));
				}
				// The offset is the building's position relative to its parent, with z negated. A
				// building at (10,0,5) under a world at (0,0,2) gives (10,0,3), which is exported
				// as (10,0,-3).
				offset = Position - parent.Position;
				offset.z = -offset.z;
				// Set after the base constructor has run, so it replaces any value that
				// constructor left.
				pickedEnable = true;
			}
			public override void Export(ref LitJson.JsonData data) {
				LitJson.JsonData jsonData = new LitJson.JsonData();
				// The building's own record is filled by the base export in a separate object,
				// while its children write into the shared data; the shape class is then
				// overwritten.
				base.Export(ref jsonData);
				int count = mChildrenList.Count;
				for (int i = 0; i < count; i++) {
					var child = mChildrenList[i];
					child.Export(ref data);
				}
				jsonData[ExportDataKeys.SHAPECLASS] = LanguageE.get("建筑");
				if (!NoExportParent) {
					jsonData["_OFFSET_"] = Util.ChangeVector3ToListF(offset);
				}
				data[ID] = jsonData;
			}
		}
	}
}
