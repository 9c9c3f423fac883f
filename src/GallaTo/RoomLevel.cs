/*
 * Switches the scene into a single-room view and restores it on exit. On entry it sets the static
 * current room, floor plan and building from the room's parent chain. It then hides the world
 * plan, the other buildings, the other floor plans and every object on the floor whose position
 * lies outside the room. Only in-room placements and groups become selection candidates. It may
 * also fly the camera to the room, then fires EnterRoomLevel; OnLeave fires LeaveRoomLevel before
 * clearing Room.current.
 */
using System;
using System.Collections.Generic;
using Dranonor;
using UnityEngine;
using UnityEngine.UI;

using EventType = Dranonor.EventType;
namespace GallaTo
{
	internal class RoomLevel : ObjLevel
	{
		public RoomLevel ()
		{
		}

		public override void OnEnter (BaseObject obj)
		{
			// Re-entering the object that is already entered, matched by ID, changes nothing.
			if (enteredBaseObj != null && enteredBaseObj.ID.Equals(obj.ID)) {
				return;
			}

			// A room whose grandparent is the World, not a building, is not opened here; the level
			// manager goes back to its previous object instead.
			if (obj != null && obj.ParentObject.ParentObject is World) {
				LevelManager.Instance.ChangeObjLevel(LevelManager.Instance.PreBaseObj);
				return;
			}

			base.OnEnter(obj);

			Room room = obj as Room;
			Room.current = room;
			ToolBoxPanel.Instance.enabled = true;
			// Relies on the hierarchy room, then floor plan, then building; the casts give null if
			// a room sits elsewhere.
			Building.current = room.ParentObject.ParentObject as Building;
			FloorPlan.current = room.ParentObject as FloorPlan;
			LevelManager.Instance.InPlanOfBuilding = true;

			FloorPlan.current.tempShowRoof = false;
			FloorPlan.current.tempShowHung = false;

			//开启3D模式
			Switch3DPanel.Instance.Toggle3D = true;

			Global.DirectionalLight.shadowStrength = 0.25f;
			if (CatalogPanel.Instance) {
				CatalogPanel.Instance.ActiveTable(1);
			}

			Global.mainCamera.backgroundColor = new Color(0.57254905f, 0.5686275f, 0.5372549f);

			SkyBoxManager.Instance.ShowSky(false);
			GameObject.Find("Directional light").GetComponent<Light>().color = new Color(0.23529412f, 0.23529412f, 0.23529412f, 1f);

			World.current.plan.Show(false);
			for (int i = 0; i < World.current.buildingList.Count; i++) {
				Building bui = World.current.buildingList[i] as Building;

				if (bui.ID.CompareTo(Building.current.ID) == 0) {
					continue;
				}

				bui.Show(false);
			}
			// The building's own body is hidden so that only the floor plan shown below stands for
			// it.
			Building.current.Body.SetActive(false);

			Brush.MANUALWALL_HEIGHT = FloorPlan.current.Height;
			// Wall brushes follow this floor's height; a floor twice Wall.DefaultHeight gives a
			// ratio of 2.
			Brush.PREFABWALL_HEIGHTRATIO = FloorPlan.current.Height / Wall.DefaultHeight;
			
			for (int i = 0; i < Building.current.planList.Count; i++) {
				FloorPlan fp = Building.current.planList[i] as FloorPlan;

				if (fp.Equals(FloorPlan.current)) {
					continue;
				}
				fp.Show(false);
			}
			FloorPlan.current.Show(true);

			// Clearing first leaves only the candidates that AddRoomCandidate adds, so nothing
			// outside the room can be selected.
			Selector.Instance.ClearSelection();
			Selector.Instance.ClearCandidate();
			AddRoomCandidate(Room.current);


			if (LevelManager.Instance.EnableFlyCamera)
			{
				Bounds b = ObjectUtil.CalculateBounds(room.gameObject);
				Vector3 orbitDir = new Vector3(-1, 1.5f, -1.5f);
				
				Vector3 orbitTargetPosition = b.center;
				// The camera sits along orbitDir scaled by the room's bounding radius: centre
				// (0,0,0) with radius 2 puts it at (-2,3,-3). A zero radius falls back to 10.
				float r = b.extents.magnitude;
				if (r == 0) {
					r = 10;
				}
				Vector3 cameraPosition = new Vector3(orbitTargetPosition.x + r * orbitDir.x, orbitTargetPosition.y + r * orbitDir.y, orbitTargetPosition.z + r * orbitDir.z);
				orbit.FlyTo(cameraPosition, orbitTargetPosition);
			}

			CheckUnderGround();

			HideOtherObjs();

			EventManager.Instance.FireEvent(Room.current, EventType.EnterRoomLevel, new EventParamsEnterRoomLevel(Room.current));
		}
		
		/// <summary>
		/// Only each item's pivot position is tested, so an item counts as inside when its origin
		/// lies in the room, whatever its extent.
		/// </summary>
		private void AddRoomCandidate(Room room)
		{
			for (int i = 0; i < FloorPlan.current.placementList.Count; i++) {
				Placement p = FloorPlan.current.placementList[i];
				if (room.ContainPoint(p.transform.position)) {
					Selector.Instance.AddCandidate(p);
				}
			}
			for (int i = 0; i < FloorPlan.current.groupList.Count; i++) {
				PlacementGroup p = FloorPlan.current.groupList[i];
				if (room.ContainPoint(p.transform.position)) {
					Selector.Instance.AddCandidate(p);
				}
			}
		}

		/// <summary>
		/// Each of the six lists is split by the same rule: items whose position the room contains
		/// are shown and the rest hidden. Text3D uses GetPosition rather than its transform.
		/// </summary>
		private void HideOtherObjs()
		{
			{
				List<Placement> placementList = FloorPlan.current.placementList;
				for (int i = 0; i < placementList.Count; i++) {
					Placement p = placementList[i];
					if (Room.current.ContainPoint(p.transform.position)) {
						p.Show(true);
					} else {
						p.Show(false);
					}
				}
			}

			{
				List<PlacementGroup> placementList = FloorPlan.current.groupList;
				for (int i = 0; i < placementList.Count; i++) {
					PlacementGroup p = placementList[i];
					if (Room.current.ContainPoint(p.transform.position)) {
						p.Show(true);
					} else {
						p.Show(false);
					}
				}
			}

			{
				List<Text3D> text3DList = FloorPlan.current.text3DList;
				for (int i = 0; i < text3DList.Count; i++) {
					Text3D p = text3DList[i];
					if (Room.current.ContainPoint(p.GetPosition())) {
						p.Show(true);
					} else {
						p.Show(false);
					}
				}
			}

			{
				List<PipeLine> pipeLineList = FloorPlan.current.pipeLineList;
				for (int i = 0; i < pipeLineList.Count; i++) {
					PipeLine p = pipeLineList[i];
					if (Room.current.ContainPoint(p.transform.position)) {
						p.Show(true);
					} else {
						p.Show(false);
					}
				}
			}

			{
				List<LeakWaterLine> leakWaterLineList = FloorPlan.current.leakWaterLineList;
				for (int i = 0; i < leakWaterLineList.Count; i++) {
					LeakWaterLine p = leakWaterLineList[i];
					if (Room.current.ContainPoint(p.transform.position)) {
						p.Show(true);
					} else {
						p.Show(false);
					}
				}
			}

			{
				List<Route> routeList = FloorPlan.current.routeList;
				for (int i = 0; i < routeList.Count; i++) {
					Route r = routeList[i];
					if (Room.current.ContainPoint(r.transform.position)) {
						r.Show(true);
					} else {
						r.Show(false);
					}
				}
			}

		}

		/// <summary>
		/// Only placements are shown again here; the other lists keep the visibility HideOtherObjs
		/// gave them. The event fires before Room.current is set to null, so handlers still see the
		/// room.
		/// </summary>
		public override void OnLeave ()
		{
			base.OnLeave ();

			List<Placement> placementList = FloorPlan.current.placementList;
			for (int i = 0; i < placementList.Count; i++) {
				Placement p = placementList[i];
				p.Show(true);
			}

			Room.current.PickEnabled = true;

			EventManager.Instance.FireEvent(Room.current, EventType.LeaveRoomLevel, new EventParamsLeaveRoomLevel(Room.current));
			Room.current = null;
		}
		

		private List<Wall> isShowWalls = new List<Wall>();
	}
}
