/*
 * Serialises the current scene into one LitJson document and returns it as JSON text from
 * DoExport. DoExport recreates the shared data2 field and writes the world, camera, location and
 * sky nodes. For the outdoor plan and every building floor it then calls ExportplanToMAXFile,
 * which writes placements and recurses through ExportgrouplistToMAXFile for groups. It also calls
 * Exportallwall, which writes doors, windows, walls, combined meshes and room floors. Each object
 * becomes a top-level entry keyed by its ID, with a prt field naming its parent. Bundle IDs are
 * written as indexes from FindListIndex, and bundelidlist is joined into world.bidlist last so
 * those indexes can be mapped back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dranonor;
using Jurassic;
using LitJson;

namespace GallaTo
{
	class ExportToMax : MonoBehaviour
	{
		/// <summary>
		/// Assigned in Awake, so when several of these components exist, the last one to wake is
		/// the one reached through it.
		/// </summary>
		public static ExportToMax Instance { get; private set; }

		private bool planeVisibility;

		/// <summary>
		/// Both are overwritten at the start of every DoExport from the main camera and its
		/// OrbitCamera target.
		/// </summary>
		public GameObject Mycamera;
		public Transform CameraTarget;
	    /// <summary>
	    /// Bundle IDs in first-seen order; an entry's position is the BId number written for every
	    /// object using that bundle. DoExport does not clear it, so on one instance it keeps IDs
	    /// from earlier exports and they reappear in later bidlist values.
	    /// </summary>
	    private List<string> bundelidlist = new List<string>();
        /// <summary>
        /// The document being built. DoExport replaces it on each call and Exportallwall writes
        /// into it directly, while the plan and group methods receive it as a parameter.
        /// </summary>
        private LitJson.JsonData data2 = new LitJson.JsonData();
		void Awake()
		{
			Instance = this;
		}

        /// <summary>
        /// Writes a group node, then each of its placements, then recurses into child groups,
        /// changing the passed JsonData in place and returning it. A group or placement whose ID is
        /// in the display HiddenList gets the hide variant of its CID. Assigning opdata[id]
        /// replaces any existing entry, so a repeated ID keeps only the last object written.
        /// </summary>
        private JsonData ExportgrouplistToMAXFile(JsonData opdata, PlacementGroup opplan,string paretid)
        {
            string floorid = opplan.ID;

            opdata[floorid] = new JsonData();
            HashSet<string> hideList = SceneLoader.Instance.GetDisplaySetting().HiddenList;
            List<string> list = hideList.ToList();
            if (list.Contains(floorid))
            {
                opdata[floorid]["CID"] = "组hide";
            }
            else
            {
                opdata[floorid]["CID"] = "组";
            }
            opdata[floorid]["prt"] = paretid;
            opdata[floorid]["pos"] = opplan.transform.position.ToString("G");
            opdata[floorid]["rot"] = opplan.transform.rotation.ToString("G");
            opdata[floorid]["scl"] = opplan.transform.localScale.ToString("G");

            for (int placementIndex = 0; placementIndex < opplan.placementList.Count; placementIndex++)
            {
                Placement placement = opplan.placementList[placementIndex];
                string placementID = placement.ID;

                opdata[placementID] = new JsonData();
                // ctx is the custom texture ID plus the bundle's extension; for example, texture
                // ID T with ext png gives T.png. It is empty when no bundle is found for that ID.
                string ctx = placement.GetCustomTextureID();
                BundleObj bundle = BundleLibrary.Instance.FindBundleObj(ctx);

                if (bundle != null)
                {
                    opdata[placementID]["ctx"] = ctx + "." + bundle.ext;
                }
                else
                {
                    opdata[placementID]["ctx"] = string.Empty;
                }


                if (list.Contains(placementID))
                {
                    opdata[placementID]["CID"] = "小品hide";
                }
                else {
                    opdata[placementID]["CID"] = "小品";
                }

                // BId is the bundle's index in bundelidlist, not the ID itself; ver still looks
                // the bundle up by its ID.
                opdata[placementID]["BId"] = FindListIndex( placement.BundleId.ToString()); ;
                opdata[placementID]["ver"] = BundleLibrary.Instance.FindBundleObj(placement.BundleId).version;
                // Placements in a group point to the group ID, whereas in ExportplanToMAXFile they
                // take the parent ID passed in.
                opdata[placementID]["prt"] = opplan.ID;

                // info packs every property with a non-empty value as key^value^, then uid^UserID^
                // if a user ID is set. For example, properties {a:1, b:''} with UserID U give
                // a^1^uid^U^.
                string infos = string.Empty;
                foreach (KeyValuePair<string, string> info in placement.PropertyDict)
                {
                    if (info.Value != null && info.Value != string.Empty)
                    {
                        infos += info.Key + "^" + info.Value + "^";
                    }

                }
                if (placement.UserID != null && placement.UserID != string.Empty)
                    infos += "uid^" + placement.UserID + "^";
                opdata[placementID]["info"] = infos;
                opdata[placementID]["pos"] = placement.transform.position.ToString("G");
                opdata[placementID]["rot"] = placement.transform.rotation.ToString("G");
                opdata[placementID]["scl"] = placement.transform.localScale.ToString("G");
            }

            for (int groupIndex = 0; groupIndex < opplan.groupList.Count; groupIndex++)
            {
                // Child groups take this group's ID as their parent, so nesting follows the group
                // tree to any depth.
                opdata = ExportgrouplistToMAXFile(opdata, opplan.groupList[groupIndex], opplan.ID);
            }
            return opdata;
        }
		/// <summary>
		/// Writes each placement held directly in a plan and then every top-level group, giving
		/// both paretid as their parent. It writes no node for the plan itself, so the caller must
		/// add that entry. Like the group method, it mutates and returns the same JsonData.
		/// </summary>
		private JsonData ExportplanToMAXFile(JsonData opdata, Dranonor.FloorPlan opplan,string paretid)
		{
			for (int placementIndex = 0; placementIndex < opplan.placementList.Count; placementIndex++)
			{
				Placement placement = opplan.placementList[placementIndex];
				string placementID = placement.ID;

				opdata[placementID] = new JsonData();
				string ctx = placement.GetCustomTextureID();
				BundleObj bundle = BundleLibrary.Instance.FindBundleObj(ctx);

				if (bundle != null)
				{
					opdata[placementID]["ctx"] = ctx + "." + bundle.ext;
				}
				else {
					opdata[placementID]["ctx"] = string.Empty;
				}

                // The hidden set is fetched again for each placement, so it reflects the display
                // setting at the moment that placement is written.
                HashSet<string> hideList = SceneLoader.Instance.GetDisplaySetting().HiddenList;
                List<string> list = hideList.ToList();

                if (list.Contains(placementID))
                {
                    opdata[placementID]["CID"] = "小品hide";
                }
                else
                {
                    opdata[placementID]["CID"] = "小品";
                }
			    opdata[placementID]["BId"] = FindListIndex( placement.BundleId.ToString()); ;
                opdata[placementID]["ver"] = BundleLibrary.Instance.FindBundleObj(placement.BundleId).version;
				opdata[placementID]["prt"] = paretid;

				string infos = string.Empty;
				foreach (KeyValuePair<string, string> info in placement.PropertyDict)
				{
					if (info.Value != null && info.Value != string.Empty)
					{
						infos += info.Key + "^" + info.Value + "^";
					}

				}
				if (placement.UserID != null && placement.UserID != string.Empty)
					infos += "uid^" + placement.UserID + "^";
				opdata[placementID]["info"] = infos;
				opdata[placementID]["pos"] = placement.transform.position.ToString("G");
				opdata[placementID]["rot"] = placement.transform.rotation.ToString("G");
				opdata[placementID]["scl"] = placement.transform.localScale.ToString("G");
            }

            for (int groupIndex = 0; groupIndex < opplan.groupList.Count; groupIndex++)
			{
				// Top-level groups get paretid, the plan's node, while their own placements and
				// subgroups point back to the group.
				opdata = ExportgrouplistToMAXFile(opdata,  opplan.groupList[groupIndex],paretid);
			}
            

            return opdata;
        }
        /// <summary>
        /// Writes every door or window, prefab wall and its parts, and the combined straight-wall
        /// meshes; for building floors it also writes combined room meshes. It then writes each
        /// built room and its floor mesh, all directly into data2 under parentid. inout is false
        /// for the outdoor plan and true for building floors; it is copied into mesh entries and
        /// decides whether room meshes are exported.
        /// </summary>
        private void Exportallwall(Dranonor.FloorPlan fp,string parentid,bool inout)
        {

            // Combined straight walls are fetched before anything is written, but their meshes are
            // written only after the individual walls.
            List<CombineObject> groupObjList = CombineManager.Instance.GetCombineStraightWalls(fp);
            for (int doorWindowIndex = 0; doorWindowIndex < fp.doorOrWindowList.Count; doorWindowIndex++)
            {

                DoorOrWindow window = fp.doorOrWindowList[doorWindowIndex];
                string doorWindowID = window.ID;
                data2[doorWindowID] = new JsonData();
                data2[doorWindowID]["CID"] = "门窗";
                data2[doorWindowID]["prt"] = parentid;
                data2[doorWindowID]["BId"] = FindListIndex( window.BundleId.ToString());
                data2[doorWindowID]["ver"] = BundleLibrary.Instance.FindBundleObj(window.BundleId).version;
                data2[doorWindowID]["pos"] = window.transform.position.ToString("G");
                // Unlike other objects, rotation, scale and height come from the door or window's
                // own Rot, CoreDoorOrWin.Scale and Suspend values rather than from its transform.
                data2[doorWindowID]["rot"] = window.Rot.ToString("G");
                data2[doorWindowID]["scl"] = window.CoreDoorOrWin.Scale.ToString("G");
				data2[doorWindowID]["hig"] = window.Suspend.ToString("G");
            }
            for (int wallIndex = 0; wallIndex < fp.wallList.Count; wallIndex++)
            {
                // Only walls whose ClsID is the prefab-wall class ID are exported here; the cast
                // below relies on that check.
                if (fp.wallList[wallIndex].ClsID == ObjectFactory.CLSID_PREFABWALL)
                {
                    Wall west_wall = fp.wallList[wallIndex];
                    string wallID = west_wall.ID;

                    data2[wallID] = new JsonData();
                    data2[wallID]["CID"] = "墙";
                    data2[wallID]["prt"] = parentid;
                    data2[wallID]["pos"] = west_wall.transform.position.ToString("G");
                    data2[wallID]["rot"] = west_wall.transform.rotation.ToString("G");
                    data2[wallID]["scl"] = west_wall.transform.localScale.ToString("G");

                    PrefabWall prefabwall_ = west_wall as PrefabWall;
                    // A wall with no sub-walls exports its own model objects directly. Each gets a
                    // freshly generated ID, so these keys differ between exports.
                    if (prefabwall_.subWallList.Count == 0)
                    {
                        for (int i = 0; i < prefabwall_.WallObjList.Count; i++)
                        {
                            GameObject obj = prefabwall_.WallObjList[i];
                            string subSubWallID = Dranonor.ObjectManager.Instance.GenObjectID();

                            data2[subSubWallID] = new JsonData();
                            data2[subSubWallID]["CID"] = "模型墙";
                            data2[subSubWallID]["prt"] = west_wall.ID;
                            data2[subSubWallID]["BId"] = FindListIndex(prefabwall_.BundleID.ToString()); ;
                            data2[subSubWallID]["ver"] = BundleLibrary.Instance.FindBundleObj(prefabwall_.BundleID).version;

                            data2[subSubWallID]["pos"] = obj.transform.position.ToString("G");
                            data2[subSubWallID]["rot"] = obj.transform.rotation.ToString("G");
                            data2[subSubWallID]["scl"] = obj.transform.localScale.ToString("G");
                        }
                    }
                    // Sub-walls are exported as walls under the outer wall, and their model
                    // objects also point to the outer wall, not to the sub-wall.
                    for (int i = 0; i < prefabwall_.subWallList.Count; i++)
                    {
                        Wall subwall = prefabwall_.subWallList[i];
                        string subwallID = subwall.ID;

                        data2[subwallID] = new JsonData();
                        data2[subwallID]["CID"] = "墙";
                        data2[subwallID]["prt"] = prefabwall_.ID;
                        data2[subwallID]["pos"] = subwall.transform.position.ToString("G");
                        data2[subwallID]["rot"] = subwall.transform.rotation.ToString("G");
                        data2[subwallID]["scl"] = subwall.transform.localScale.ToString("G");

                        PrefabWall prefabwall = subwall as PrefabWall;
                        for (int index = 0; index < prefabwall.WallObjList.Count; index++)
                        {
                            GameObject obj = prefabwall.WallObjList[index];
                            string subSubWallID = Dranonor.ObjectManager.Instance.GenObjectID();
                            PrefabWall prefabwalltmp = subwall as PrefabWall;
                            data2[subSubWallID] = new JsonData();
                            // The type test is an exact match, so a class derived from
                            // SubDoorWinPrefabWall takes the plain model-wall branch. Door-window
                            // walls take their scale from the child splitsection/Splitbody rather
                            // than from the model object itself.
                            if ((object)subwall.GetType() != typeof(SubDoorWinPrefabWall)) {
                                data2[subSubWallID]["CID"] = "模型墙";
                                data2[subSubWallID]["scl"] = obj.transform.localScale.ToString("G");
                            }
                            else
                            {
                                data2[subSubWallID]["CID"] = "模型门窗墙";
					            data2[subSubWallID]["scl"] = obj.transform.FindChild("splitsection").FindChild("Splitbody").localScale.ToString("G"); ;
                            }
                            data2[subSubWallID]["prt"] = prefabwall_.ID;
                            data2[subSubWallID]["BId"] = FindListIndex( prefabwalltmp.BundleID.ToString());
                            data2[subSubWallID]["ver"] = BundleLibrary.Instance.FindBundleObj(prefabwalltmp.BundleID).version;
                            data2[subSubWallID]["pos"] = obj.transform.position.ToString("G");
                            data2[subSubWallID]["rot"] = obj.transform.rotation.ToString("G");

                        }

                    }

                }
            }
            for (int groupIndex = 0; groupIndex < groupObjList.Count; groupIndex++)
            {
                CombineObject groupObj = groupObjList[groupIndex];
                for (int j = 0; j < groupObj.Triangles.Count; j++)
                {
                    // Each triangle list in a combined object becomes one mesh entry with a new
                    // generated ID.
                    string subsubwallID = Dranonor.ObjectManager.Instance.GenObjectID();
                    data2[subsubwallID] = new JsonData();
                    // A triangle list whose hash ID equals this fixed value is labelled as a wall
                    // edge. If reading the hash ID throws, for example because HashIDs has fewer
                    // entries than Triangles, it falls back to a plain mesh wall, and tex below
                    // falls back the same way.
                    try{
                    if (groupObj.HashIDs[j].ToString() == "EB9ECFA1101C4A0ABB770ED3A9865441"){
                        data2[subsubwallID]["CID"] = "mesh墙边";
                    }else{
                        data2[subsubwallID]["CID"] = "mesh墙";
                    }
                }catch{
                data2[subsubwallID]["CID"] = "mesh墙";
                }
                    data2[subsubwallID]["prt"] = parentid;
                    try{
                    data2[subsubwallID]["tex"] = groupObj.HashIDs[j].ToString();
                    }catch{
                    data2[subsubwallID]["tex"] = "错误";
                    }
                    data2[subsubwallID]["inout"] = inout.ToString();
                    data2[subsubwallID]["mesh"] = new JsonData();
                    // An empty node is added before the loop and filled afterwards; since JsonData
                    // is a reference, the fields appear in the array. Each index adds one more
                    // node, so 2 triangles (6 indices) produce 6 filled vertex nodes plus a
                    // trailing node with no fields. Vertices are repeated per triangle, not
                    // shared.
                    JsonData node = new JsonData();
                    data2[subsubwallID]["mesh"].Add(node);
                    for (int k = 0; k < groupObj.Triangles[j].Count; k++)
                    {
                        // pos, uv and nor all use the same vertex index taken from the triangle
                        // list.
                        node["pos"] = groupObj.Vertices[groupObj.Triangles[j][k]].ToString("G");
                        node["uv"] = groupObj.Uvs[groupObj.Triangles[j][k]].ToString("G");
                        node["nor"] = groupObj.Normals[groupObj.Triangles[j][k]].ToString("G");
                        node = new JsonData();
                        data2[subsubwallID]["mesh"].Add(node);
                    }
                }

            }
            if (inout)
            {
                // The static combine flag is set to false before asking for room meshes and is not
                // restored afterwards.
                Dranonor.CombineManager.IsCombineFloor = false;
                List<CombineObject> groupObjList2 = CombineManager.Instance.GetCombineRooms(fp);
                for (int groupIndex = 0; groupIndex < groupObjList2.Count; groupIndex++)
                {
                    CombineObject groupObj = groupObjList2[groupIndex];
                    for (int j = 0; j < groupObj.Triangles.Count; j++)
                    {
                        string subsubwallID = Dranonor.ObjectManager.Instance.GenObjectID();
                        data2[subsubwallID] = new JsonData();
                        // Room meshes put the label in abc and the combined object's Name in CID,
                        // the reverse of the wall mesh entries.
                        data2[subsubwallID]["abc"] = "mesh楼板";
                        data2[subsubwallID]["CID"] = groupObj.Name;
                        data2[subsubwallID]["prt"] = parentid;
                        data2[subsubwallID]["tex"] = groupObj.HashIDs[j].ToString();
                        data2[subsubwallID]["mesh"] = new JsonData();
                        JsonData node = new JsonData();
                        data2[subsubwallID]["mesh"].Add(node);
                        for (int k = 0; k < groupObj.Triangles[j].Count; k++)
                        {
                            node["pos"] = groupObj.Vertices[groupObj.Triangles[j][k]].ToString("G");
                            node["uv"] = groupObj.Uvs[groupObj.Triangles[j][k]].ToString("G");
                            node["nor"] = groupObj.Normals[groupObj.Triangles[j][k]].ToString("G");
                            node = new JsonData();
                            data2[subsubwallID]["mesh"].Add(node);
                        }

                    }
                }
            }
            for (int roomIndex = 0; roomIndex < fp.roomList.Count; roomIndex++)
            {
                Room room_ = fp.roomList[roomIndex];
                // Only rooms marked ShouldBuild are written, and the room name falls back to the
                // room ID when UserID is empty.
                if (room_.ShouldBuild)
                {
                    string roomID = room_.ID;
                    data2[roomID] = new JsonData();
                    data2[roomID]["CID"] = "房间";
                    data2[roomID]["prt"] = parentid;
                    if (string.IsNullOrEmpty(room_.UserID))
                    {
                        data2[roomID]["name"] = roomID;
                    }
                    else
                    {
                        data2[roomID]["name"] = room_.UserID;
                    }
                    
                    data2[roomID]["pos"] = room_.transform.position.ToString("G");
                    data2[roomID]["rot"] = room_.transform.rotation.ToString("G");
                    data2[roomID]["scl"] = room_.transform.localScale.ToString("G");
                    Floor floor = room_.GetFloor();
                    // A floor that is not shown writes no mesh. A floor whose texture bundle is
                    // missing or has no scriptKey is labelled floor, otherwise floor_S; apart from
                    // that label the two branches are identical.
                    if (floor.StateShow)
                    {
                        BundleObj bundle = BundleLibrary.Instance.FindBundleObj(floor.TextureBundleID);
                        if (bundle == null || string.IsNullOrEmpty(bundle.scriptKey))
                        {
                            MeshFilter mesh = floor.GetComponent<MeshFilter>();

                            string subwallID = Dranonor.ObjectManager.Instance.GenObjectID();
                            data2[subwallID] = new JsonData();
                            data2[subwallID]["CID"] = "floor";
                            data2[subwallID]["prt"] = roomID;
                            data2[subwallID]["tex"] = floor.TextureBundleID;
                            data2[subwallID]["inout"] = inout.ToString();
                            data2[subwallID]["mesh"] = new JsonData();
                            JsonData node = new JsonData();
                            data2[subwallID]["mesh"].Add(node);
                            for (int i = 0; i < mesh.mesh.triangles.Length; i++)
                            {
                                int trignality = mesh.mesh.triangles[i];
                                // Only the floor's world position is added to the local vertices,
                                // so its rotation and scale are not applied. For example, a vertex
                                // at (1,0,2) on a floor at (10,0,0) is written at 11,0,2.
                                node["pos"] = (mesh.mesh.vertices[trignality] + floor.transform.position).ToString("G");
                                node["uv"] = mesh.mesh.uv[trignality].ToString("G");
                                node["nor"] = mesh.mesh.normals[trignality].ToString("G");
                                node = new JsonData();
                                data2[subwallID]["mesh"].Add(node);
                            }

                        }
                        else
                        {
                            MeshFilter mesh = floor.GetComponent<MeshFilter>();
                            string subwallID = Dranonor.ObjectManager.Instance.GenObjectID();
                            data2[subwallID] = new JsonData();
                            data2[subwallID]["CID"] = "floor_S";
                            data2[subwallID]["prt"] = roomID;
                            data2[subwallID]["tex"] = floor.TextureBundleID;
                            data2[subwallID]["inout"] = inout.ToString();
                            data2[subwallID]["mesh"] = new JsonData();
                            JsonData node = new JsonData();
                            data2[subwallID]["mesh"].Add(node);
                            for (int i = 0; i < mesh.mesh.triangles.Length; i++)
                            {
                                int trignality = mesh.mesh.triangles[i];
                                node["pos"] = (mesh.mesh.vertices[trignality] + floor.transform.position).ToString("G");
                                node["uv"] = mesh.mesh.uv[trignality].ToString("G");
                                node["nor"] = mesh.mesh.normals[trignality].ToString("G");
                                node = new JsonData();
                                data2[subwallID]["mesh"].Add(node);
                            }

                        }
                    }

                }
            }
        }


		/// <summary>
		/// Builds the whole scene document and returns it as JSON text. It needs Camera.main to
		/// have an OrbitCamera component. data2 is recreated here but bundelidlist is not, so BId
		/// indexes continue from earlier exports on the same instance.
		/// </summary>
		public string DoExport()
		{
		    Mycamera = Camera.main.gameObject;
            CameraTarget = Camera.main.gameObject.GetComponent<OrbitCamera>().target;
            data2 = new JsonData();
           data2["world"] = new JsonData();
		    data2["world"]["CID"] = "world";
            data2["camera"] = new JsonData();
			data2["camera"]["CID"] = "摄像机";
            data2["camera"]["prt"] = "world";
            if (Mycamera != null)
			{
				data2["camera"]["pos"] = Mycamera.transform.position.ToString("G");
				data2["camera"]["rot"] = Mycamera.transform.rotation.ToString("G");
			}
			if (CameraTarget != null)
			{
				data2["camera"]["Targetpos"] = CameraTarget.position.ToString("G");
			}

		    // where records the current view: CID 1 when there is no current building, 2 with a
		    // building but no floor plan (adding BID), and 3 with both (adding BID and FID).
		    data2["where"] = new JsonData();
		    if (Building.current == null)
		    {
		        data2["where"]["CID"] = "1";
		    }
            else if ( FloorPlan.current == null)
            {
                data2["where"]["CID"] = "2";
                data2["where"]["BID"] = Building.current.ID;
            }
            else
            {
                data2["where"]["CID"] = "3";
                data2["where"]["BID"] = Building.current.ID;
                data2["where"]["FID"] = FloorPlan.current.ID;
            }

            uSkyManager Sky = SkyBoxManager.Instance.Sky;
            data2["sky"] = new JsonData();
            data2["sky"]["CID"] = "sky";
            data2["sky"]["prt"] = "world";
            // Sky timeline and sun direction are cast to double before being stored in JsonData.
            data2["sky"]["tl"] =(double)( Sky.Timeline);
            data2["sky"]["sd"] =(double)( Sky.SunDirection);
            // The outdoor plan becomes a group node under world. Its placements are written before
            // its walls, while building floors below write walls first, and this order decides the
            // order in which bundle indexes are assigned.
            Dranonor.FloorPlan outdoorFloorPlan = World.current.plan;
			string outdoorFloorID = outdoorFloorPlan.ID;


            data2[outdoorFloorID] = new JsonData();
            data2[outdoorFloorID]["CID"] = "组";
            data2[outdoorFloorID]["prt"] = "world";
            data2[outdoorFloorID]["pos"] = outdoorFloorPlan.transform.position.ToString("G");
            data2[outdoorFloorID]["rot"] = outdoorFloorPlan.transform.rotation.ToString("G");
            data2[outdoorFloorID]["scl"] = outdoorFloorPlan.transform.localScale.ToString("G");

            data2 = ExportplanToMAXFile(data2, outdoorFloorPlan, outdoorFloorID);
            Exportallwall(outdoorFloorPlan, outdoorFloorID, false);

            foreach (Building building in World.current.buildingList)
			{
				string buildingID = building.ID;

                data2[buildingID] = new JsonData();
                data2[buildingID]["CID"] = "建筑";
                data2[buildingID]["prt"] = "world";
			    // The building name is its UserID, or the GameObject name when UserID is empty.
			    if (string.IsNullOrEmpty(building.UserID))
			    {
			        data2[buildingID]["name"] = building.name;
			    }
			    else
			    {
                    data2[buildingID]["name"] = building.UserID; 
			    }
                
                data2[buildingID]["pos"] = building.transform.position.ToString("G");
                data2[buildingID]["rot"] = building.transform.rotation.ToString("G");
                data2[buildingID]["scl"] = building.transform.localScale.ToString("G");

				for (int floorIndex = 0; floorIndex < building.planList.Count; floorIndex++)
				{
					Dranonor.FloorPlan floor = building.planList[floorIndex];
					string floorID = floor.ID;

                    data2[floorID] = new JsonData();
                    data2[floorID]["CID"] = "楼层";
                    // A floor still carrying the default floor name gets its 1-based position
                    // appended, so the third floor with that name gets a 3 after it.
                    if (floor.name == "新楼层")
                    {
                        data2[floorID]["name"] = floor.name + (floorIndex + 1).ToString();
                    }
                    else
                    {
                        data2[floorID]["name"] = floor.name;
                    }

                    data2[floorID]["prt"] = building.ID;
                    data2[floorID]["pos"] = floor.transform.position.ToString("G");
                    data2[floorID]["rot"] = floor.transform.rotation.ToString("G");
                    data2[floorID]["scl"] = floor.transform.localScale.ToString("G");
                    Exportallwall(floor, floor.ID, true);
                    data2 = ExportplanToMAXFile(data2, floor, floor.ID);


                }
            }
            // Bundle IDs are joined in index order with a comma after each, so [a, b] becomes a,b,
            // and the position of each ID matches the BId values written earlier.
            string bundelidsString = string.Empty;
            for (int i = 0; i < bundelidlist.Count; i++)
            {
                bundelidsString += bundelidlist[i];
                bundelidsString += ",";
            }
            data2["world"]["bidlist"] = bundelidsString;
            string content = data2.ToJson();

            return content;
		}

        /// <summary>
        /// Returns the position of bid in bundelidlist, appending it when absent. On an empty list,
        /// x gives 0, y gives 1 and x again gives 0. The search is linear in the number of distinct
        /// bundles.
        /// </summary>
        private int FindListIndex(string bid)
        {
            for (int i = 0; i < bundelidlist.Count; i++)
            {
                if (bundelidlist[i] == bid)
                {
                    return i;
                }
                
            }
            bundelidlist.Add(bid);
            return bundelidlist.Count - 1;
        }
	}
}
