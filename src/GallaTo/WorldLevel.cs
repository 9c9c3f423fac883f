/*
 * Puts the scene back into the whole-world view. OnEnter clears the current building and makes the
 * world plan the current floor plan. It shows all buildings, turns the sky and full shadows back
 * on, and makes the buildings and world-plan objects selection candidates. It also places the
 * camera from the view saved by the last OnLeave, the scene loader's view, or a fit around all
 * buildings. OnUpdate maps whatever is picked to the building that owns it, and a double-click on
 * that building runs a command to enter it or its only floor.
 */
using Dranonor;
using UnityEngine;


namespace GallaTo
{
	internal class WorldLevel : ObjLevel
	{
		public WorldLevel ()
		{
		}

		public override void OnEnter (BaseObject obj)
		{
			base.OnEnter(obj);
			
			ToolBoxPanel.Instance.enabled = true;

			manager.InPlanOfBuilding = false;

			//开启3D模式
			Switch3DPanel.Instance.Toggle3D = true;

			Global.DirectionalLight.shadowStrength = 1.0f;
			if (CatalogPanel.Instance) {
				CatalogPanel.Instance.ActiveTable(0);
			}

			Global.mainCamera.backgroundColor = DefaultResources.BackgroundColor * 0.8f;
			
			SkyBoxManager.Instance.ShowSky(true);

			Brush.MANUALWALL_HEIGHT = Wall.DefaultHeight;
			Brush.PREFABWALL_HEIGHTRATIO = 1f;

			Building.current = null;
			World.current.plan.Show(true);
			FloorPlan.current = World.current.plan;
			for (int i = 0; i < World.current.buildingList.Count; i++) {

				Building b = World.current.buildingList[i] as Building;

				b.Show(true);
			}

			if (LevelManager.Instance.EnableFlyCamera)
			{
				// The camera source is chosen in order: the view saved on leaving, then the scene
				// loader's view, then a fit to all buildings. A saved target at exactly the origin
				// counts as unset and also triggers a fit.
				if (camInfoWhenLeave == null) {
					if (SceneLoader.Instance.camInfo == null) {
						FitCamereToWorld();
					} else {
						orbit.FlyTo(SceneLoader.Instance.camInfo);
					}
				} else {
					if (camInfoWhenLeave[1] == Vector3.zero)
					{
						FitCamereToWorld();
					} else {
						orbit.FlyTo(camInfoWhenLeave);
					}
				}
			}

			CheckUnderGround();

			// OnLeave removes the light's flare, so the first entry records it and each later
			// entry puts it back.
			if (mainLightFlare == null) {
				mainLightFlare = Global.DirectionalLight.flare;
			} else {
				Global.DirectionalLight.flare = mainLightFlare;
			}

			Selector.Instance.ClearSelection();
			Selector.Instance.ClearCandidate();
			for (int i = 0; i < World.current.buildingList.Count; i++) {
				Building b = World.current.buildingList[i] as Building;
				Selector.Instance.AddCandidate(b);
			}
			AddFloorPlanCandidate(World.current.plan);


			if (isEditing) {
				StateManager.Instance.ChangeState("SelectState");
			}

			if (BaseMapPanel.Instance && BaseMapPanel.Instance.enabled) {
				BaseMapPanel.Instance.Close();
			}

			EventManager.Instance.FireEvent(FloorPlan.current, Dranonor.EventType.FromInsideToOutside, new EventParamsFromInsideToOutside(FloorPlan.current));

			if (RealtimeReflection.Instance) {
				RealtimeReflection.Instance.SetReflectionMap(0);
			}
		}

		/// <summary>
		/// The selector stays off during the 0.5 flight and is switched back on by the fly-end
		/// callback. The camera sits along (1,0.8,-1.5) scaled by the world radius: radius 2 around
		/// the origin gives (2,1.6,-3).
		/// </summary>
		private void FitCamereToWorld()
		{
			Bounds b = CalculateWorldBound();

			Vector3 orbitDir = new Vector3(1, 0.8f, -1.5f);

			Vector3 orbitTargetPosition = b.center;
			float r = b.extents.magnitude;
			if (r == 0) {
				r = 10;
			}
			
			Selector.Instance.enabled = false;
			OrbitCamera.FlyEndDelegate flyEnd = () => {
				Selector.Instance.enabled = true;
			};

			Vector3 cameraPosition = new Vector3(orbitTargetPosition.x + r * orbitDir.x, orbitTargetPosition.y + r * orbitDir.y, orbitTargetPosition.z + r * orbitDir.z);
			orbit.FlyTo(cameraPosition, orbitTargetPosition, 0.5f, flyEnd);
		}

		/// <summary>
		/// The first building's centre seeds the bounds, so Encapsulate does not stretch them to
		/// reach the origin. With no buildings the result is a zero-size box at the origin, whose
		/// zero radius the caller turns into 10.
		/// </summary>
		private Bounds CalculateWorldBound()
		{
			Bounds b = new Bounds();
			bool first = true;
			if (World.current.buildingList.Count > 0)
			{
				for (int i = 0; i < World.current.buildingList.Count; i ++)
				{
					Building building = World.current.buildingList[i] as Building;

					Bounds _bounds = building.ValidBounds;
					if (first)
					{
						b.center = _bounds.center;
						first = false;
					}
					b.Encapsulate(building.ValidBounds);
				}
			}

			return b;
		}

		/// <summary>
		/// Returns the object itself if its class ID is Building, else the nearest Building among
		/// its ancestors, or null if there is none.
		/// </summary>
		private Building GetBuildingFromPickedObj(BaseObject obj)
		{
			if (obj.ClsID == BaseObject.ClassID.Building) {
				return obj as Building;
			}

			for (BaseObject parent = obj.ParentObject; parent != null; parent = parent.ParentObject) {
				if (parent is Building) {
					return parent as Building;
				}
			}

			return null;
		}

		/// <summary>
		/// pickedBuilding is recomputed every update from the current pick and read by
		/// OnDoubleClick.
		/// </summary>
		public override void OnUpdate()
		{
			UpdatePickPos();
			if (pickedBaseObj != null)
			{
				Building b = GetBuildingFromPickedObj(pickedBaseObj);
				if (b != null) {
					pickedBuilding = b;
				} else {
					pickedBuilding = null;
				}
			} else
			{
				pickedBuilding = null;
			}
		}

		public override void OnLeave ()
		{
			base.OnLeave ();

			Global.DirectionalLight.flare = null;

			if (camInfoWhenLeave == null) {
				camInfoWhenLeave = new Vector3[2];
			}
			camInfoWhenLeave[0] = orbit.cam.transform.position;
			camInfoWhenLeave[1] = orbit.target.transform.position;
		}

		/// <summary>
		/// Only index 0 acts. A building loaded from file, when that is allowed in edit, opens at
		/// building level. An empty or single-floor building opens straight at its first floor
		/// plan, and any other building opens at building level.
		/// </summary>
		public override void OnDoubleClick(int index)
		{
			if (index == 0) {
				if (pickedBuilding != null) {
					BaseObject p = pickedBuilding as BaseObject;
					if (p.CompareTag("Building")) {
						Building _building = p as Building;

						if (UserInfo.enableLoadBuildingFromFileInEdit && _building.IsLoadFromFile) {
							CommandManager.Instance.Execute(new CmdChangeObjectLevel(_building));
						} else {
							if (_building.IsEmpty() || _building.planList.Count == 1) {
								CommandManager.Instance.Execute(new CmdChangeObjectLevel(_building.planList[0]));
							} else {
								CommandManager.Instance.Execute(new CmdChangeObjectLevel(_building));
							}
						}
					}
				}
			}
		}



		public override void OnClick(int index)
		{
		}

		/// <summary>
		/// Walks up from the hit transform, skipping nodes with no BaseObject or with picking
		/// disabled. It stops at the first building, marker, child of the world plan, fixed object,
		/// placement or group, and returns null if the root is passed.
		/// </summary>
		public override BaseObject QueryPickObj(Transform trans)
		{
			BaseObject pick = null;
			while (trans != null)
			{
				BaseObject obj = trans.GetComponent<BaseObject>();
				if (obj == null || !obj.PickEnabled) {
					trans = trans.parent;
					continue;
				}

				if (obj.ClsID == BaseObject.ClassID.Building) {
					pick = obj;
					break;
				} else if (obj.ClsID == BaseObject.ClassID.Marker) {
					pick = obj;
					break;
				} else if (obj.ParentObject == World.current.plan) {
					pick = obj;
					break;
				} else if (obj.ClsID == BaseObject.ClassID.FixedObject || obj.ClsID == BaseObject.ClassID.Placement) {
					pick = obj;
					break;
				} else if (obj.ClsID == BaseObject.ClassID.PlacementGroup) {
					pick = obj;
					break;
				} else {
					trans = trans.parent;
				}
			}
			return pick;
		}

		/// <summary>
		/// Same walk as QueryPickObj but also skips anything not a candidate, so only what OnEnter
		/// added to the selector can be selected.
		/// </summary>
		public override BaseObject QuerySelectObj(Transform trans)
		{
			BaseObject pick = null;
			while (trans != null) {
				BaseObject obj = trans.GetComponent<BaseObject>();
				if (obj == null || !obj.IsCandidated || !obj.PickEnabled) {
					trans = trans.parent;
					continue;
				}

				if (obj.ClsID == BaseObject.ClassID.Building) {
					pick = obj;
					break;
				} else if (obj.ClsID == BaseObject.ClassID.Marker) {
					pick = obj;
					break;
				} else if (obj.ParentObject == World.current.plan) {
					pick = obj;
					break;
				} else if (obj.ClsID == BaseObject.ClassID.FixedObject) {
					pick = obj;
					break;
				} else if (obj.ClsID == BaseObject.ClassID.Placement) {
					pick = obj;
					break;
				} else if (obj.ClsID == BaseObject.ClassID.PlacementGroup) {
					pick = obj;
					break;
				} else {
					trans = trans.parent;
				}
			}
			return pick;
		}
		
		/// <summary>
		/// Holds the light's flare between leaving and re-entering this level.
		/// </summary>
		private Flare mainLightFlare = null;

		private Building pickedBuilding = null;

		/// <summary>
		/// Index 0 is the camera position and index 1 the orbit target, both written in OnLeave;
		/// null until the level is first left.
		/// </summary>
		protected Vector3[] camInfoWhenLeave = null;
	}
}
