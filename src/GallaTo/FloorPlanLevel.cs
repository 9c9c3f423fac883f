/*
 * Drives editing inside one floor plan of a building. OnEnter destroys the plan's combined wall,
 * floor, roof, ceiling and placement meshes and reactivates its walls, corners, rooms and
 * placements so they can be edited one by one. OnLeave hands the plan back to
 * EditSceneLoader.CombineFloorPlanAndDisableWallRoot. The plan below is kept hidden as a reference
 * layer whose mode follows the Switch3DPanel toggle through Toggle3D, which is subscribed on entry
 * and removed on leave. FloorPlan.current is the state shared between entry and exit and is
 * cleared last in OnLeave.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dranonor;

namespace GallaTo
{
	internal class FloorPlanLevel : ObjLevel
	{
		/// <summary>
		/// Plan directly below the entered one, as found by Building.FindPrevPlan; null for the
		/// lowest plan.
		/// </summary>
		private FloorPlan belowPlan;

		/// <summary>
		/// Room owning the floor, ceiling, hung ceiling or roof under the pointer, or null.
		/// </summary>
		private Room pickedRoom;

		public FloorPlanLevel()
		{
		}

		public override void OnEnter(BaseObject obj)
		{
			// Entering the plan that is already entered does nothing, which also keeps Toggle3D
			// from being subscribed twice.
			if (enteredBaseObj != null && enteredBaseObj.ID.Equals(obj.ID))
			{
				return;
			}
			base.OnEnter(obj);

			FloorPlan floorPlan = obj as FloorPlan;

			FloorPlan.current = floorPlan;
			// Object.Destroy is deferred until the end of the frame, so childCount and GetChild(i)
			// stay valid while these loops destroy the combined children.
			int childCount = FloorPlan.current.combineWallRoot.childCount;
			for (int i = 0; i < childCount; i++)
			{
				Transform child = FloorPlan.current.combineWallRoot.GetChild(i);
				UnityEngine.Object.Destroy(child.gameObject);
			}
			FloorPlan.current.combineWallList.Clear();
			childCount = FloorPlan.current.combineFloorRoot.childCount;
			for (int j = 0; j < childCount; j++)
			{
				Transform child = FloorPlan.current.combineFloorRoot.GetChild(j);
				UnityEngine.Object.Destroy(child.gameObject);
			}
			FloorPlan.current.combineFloorList.Clear();
			childCount = FloorPlan.current.combineRoofRoot.childCount;
			for (int k = 0; k < childCount; k++)
			{
				Transform child = FloorPlan.current.combineRoofRoot.GetChild(k);
				UnityEngine.Object.Destroy(child.gameObject);
			}
			FloorPlan.current.combineRoofList.Clear();
			childCount = FloorPlan.current.combineCeilingRoot.childCount;
			for (int k = 0; k < childCount; k++)
			{
				Transform child = FloorPlan.current.combineCeilingRoot.GetChild(k);
				UnityEngine.Object.Destroy(child.gameObject);
			}
			FloorPlan.current.combineCeilingList.Clear();
			List<Wall> combineWallList = FloorPlan.current.wallList;
			childCount = FloorPlan.current.combinePlacmentRoot.childCount;
			for (int l = 0; l < childCount; l++)
			{
				Transform child = FloorPlan.current.combinePlacmentRoot.GetChild(l);
				UnityEngine.Object.Destroy(child.gameObject);
			}
			FloorPlan.current.combinePlacementList.Clear();
			// With the combined meshes gone, the individual placements, walls, corners and rooms
			// are switched back on.
			for (int m = 0; m < FloorPlan.current.placementList.Count; m++)
			{
				FloorPlan.current.placementList[m].gameObject.SetActive(true);
			}

			FloorPlan.current.cornerRoot.gameObject.SetActive(true);
			{
				List<Wall> tmpList = FloorPlan.current.wallList;
				for (int i = 0; i<tmpList.Count; i++)
				{
					tmpList[i].EnableActive = true;
					tmpList[i].Show(true);
				}
			}
			FloorPlan.current.roomRoot.gameObject.SetActive(true);

			Building building = floorPlan.ParentObject as Building;
			belowPlan = building.FindPrevPlan(floorPlan) as FloorPlan;
			// In an orthographic view the plan below is hidden and switched to reference mode.
			if (belowPlan != null && Global.mainCamera.orthographic)
			{
				if (belowPlan.IsShown)
				{
					belowPlan.Show(false);
				}
				belowPlan.EnableReferenceMode = true;
			}

			// Paired with the matching -= in OnLeave; delegates compare by target and method, so
			// the new instance there removes this one.
			Switch3DPanel.Instance.OnChanged += new Switch3DPanel.Change3DDelegate(Toggle3D);
			ToolBoxPanel.Instance.enabled = true;

			if (Building.current == null)
			{
				Building.current = floorPlan.ParentObject as Building;
			}

			LevelManager.Instance.InPlanOfBuilding = true;

			FloorPlan.current.tempShowRoof = false;
			FloorPlan.current.tempShowHung = false;
			Switch3DPanel.Instance.Toggle3D = true;

			if (CatalogPanel.Instance)
			{
				CatalogPanel.Instance.ActiveTable(1);
			}

			Global.mainCamera.backgroundColor = new Color(171f / 255, 169f / 255, 159f / 255);

			SkyBoxManager.Instance.ShowSky(false);

			Global.DirectionalLight.shadowStrength = 1f;
			Global.DirectionalLight.color = new Color(60F/255, 60F/255, 60F/255, 1);
			Global.DirectionalLight.transform.rotation = new Quaternion(0.5686767f, 0.05982409f, 0.2345839f, 0.7861287f);
			Global.DirectionalLight.intensity = 1f;

			World.current.plan.Show(false);

			if (Building.current == null)
			{
				building = floorPlan.ParentObject as Building;
			}
			else
			{
				building = Building.current as Building;
			}
			for (int i = 0; i < World.current.buildingList.Count; ++i)
			{
				Building build = World.current.buildingList[i] as Building;
				if (build.ID.CompareTo(building.ID) == 0)
				{
					continue;
				}
				build.Show(false);
			}

			building.Body.SetActive(false);
			Building.current.HideFacade();

			// Wall brushes follow the entered plan's height; a plan twice Wall.DefaultHeight tall
			// gives PREFABWALL_HEIGHTRATIO 2.
			Brush.MANUALWALL_HEIGHT = FloorPlan.current.Height;
			Brush.PREFABWALL_HEIGHTRATIO = FloorPlan.current.Height / Wall.DefaultHeight;
			Brush.WALL_PREFAB_BUNDLEID = null;

			// Every other plan of the building is hidden, so only the entered plan is shown.
			for (int i = 0; i < building.planList.Count; ++i)
			{
				FloorPlan fp = building.planList[i] as FloorPlan;
				if (fp.Equals(floorPlan))
				{
					continue;
				}
				fp.Show(false);
			}
			floorPlan.Show(true);

			Selector.Instance.ClearSelection();
			Selector.Instance.ClearCandidate();
			// Candidates are what QuerySelectObj accepts, so this limits selection to the entered
			// plan's contents.
			AddFloorPlanCandidate(floorPlan);

			OrbitCamera.FlyEndDelegate endAct = delegate
			{
				Selector.Instance.enabled = true;
			};
			
			// While flying, the selector stays off until endAct runs. Every flying branch below
			// passes endAct to FlyTo.
			Selector.Instance.enabled = !LevelManager.Instance.EnableFlyCamera;

			BaseObject preBaseObj = LevelManager.Instance.PreBaseObj;
			if (LevelManager.Instance.EnableFlyCamera)
			{
				// Coming from a sibling plan of the same building, the camera shifts vertically by
				// the difference in plan offsets rather than reframing.
				if (preBaseObj != null && preBaseObj.ClsID == ObjectFactory.CLSID_FLOORPLAN &&
				   preBaseObj.ParentObject.ID.Equals(floorPlan.ParentObject.ID))
				{
					if (floorPlan.CamInfo != null)
					{
						Vector3 p0 = floorPlan.transform.TransformPoint(floorPlan.CamInfo[0]);
						Vector3 p1 = floorPlan.transform.TransformPoint(floorPlan.CamInfo[1]);
						orbit.FlyTo(p0, p1, 0.32f, endAct);
					}
					else
					{
						FloorPlan plan = preBaseObj as FloorPlan;
						Vector3 p0 = orbit.transform.position;
						Vector3 lookAt = orbit.target.transform.position;
						// The camera keeps its height relative to the previous plan. For example,
						// camera y 13 with previous Offset 3 and new Offset 6 gives y 16. Without
						// a matching previous plan, the raw y is added to the new Offset.
						float offsetY0 = 0 + p0.y;
						float lookY0 = 0 + lookAt.y;
						if (plan && plan.ParentObject.ID == building.ID)
						{
							offsetY0 = p0.y - plan.Offset;
							lookY0 = lookAt.y - plan.Offset;
						}
						p0.y = floorPlan.Offset + offsetY0;
						lookAt.y = floorPlan.Offset + lookY0;
						orbit.FlyTo(p0, lookAt, 0.32f, endAct);
					}
				}
				else
				{
					if (floorPlan.CamInfo != null)
					{
						Vector3 p0 = floorPlan.transform.TransformPoint(floorPlan.CamInfo[0]);
						Vector3 p1 = floorPlan.transform.TransformPoint(floorPlan.CamInfo[1]);
						orbit.FlyTo(p0, p1, 0.5f, endAct);
					}
					else
					{
						Bounds bounds = ObjectUtil.CalculateBounds(floorPlan.gameObject);
						// Same framing as for a building: center + L * (-1, 1.5, -1.5), with L the
						// bounds' half-diagonal, and L = 20 when the bounds are empty.
						Vector3 ratio = new Vector3(-1f, 1.5f, -1.5f);
						Vector3 lookAt = bounds.center;
						float L = bounds.extents.magnitude;
						if (L == 0)
						{
							L = 20f;
						}
						Vector3 cameraPos = new Vector3(lookAt.x + L * ratio.x,
							lookAt.y + L * ratio.y, lookAt.z + L * ratio.z);
						orbit.FlyTo(cameraPos, lookAt, 0.5f, endAct);
					}
				}
			}
			CheckUnderGround();
			FloorPlan.current.SelectedCube.SetActive(false);
			EventManager.Instance.FireEvent(floorPlan, Dranonor.EventType.FromOutsideToInside, new EventParamsFromOutsideToInside(floorPlan));

			if (RealtimeReflection.Instance)
			{
				RealtimeReflection.Instance.SetReflectionMap(1);
			}
			Global.mainCamera.backgroundColor = Color.gray * 0.75f;
		}

		/// <summary>
		/// After half a second, if the previous object was a building or the world and the current
		/// plan belongs to a building, it switches to normal wall drawing with the default wall
		/// material and no wall prefab.
		/// </summary>
		private IEnumerator DelayChangePlanState(string planId)
		{
			yield return new WaitForSeconds(0.5f);
			BaseObject obj = LevelManager.Instance.PreBaseObj;
			if (obj.ClsID == ObjectFactory.CLSID_BUILDING || obj.ClsID == ObjectFactory.CLSID_WORLD)
			{
				if (FloorPlan.current != null && FloorPlan.current.ParentObject is Building)
				{
					Brush.WALL_MAT_BUNDLEID = StraightManualWall.DefaultWallBundleID;
					Brush.WALL_PREFAB_BUNDLEID = string.Empty;
					StateManager.Instance.ChangeState("DrawNormalWallState");
					ToolBoxPanel.Instance.CurrentStageAndAction = ToolBoxPanel.Instance.CurrentStage;
				}
			}
		}

		/// <summary>
		/// When 3D is turned on, reference mode for the plan below is turned off; when 3D is turned
		/// off, it is turned on. The plan stays hidden either way.
		/// </summary>
		private void Toggle3D(bool d)
		{
			if(belowPlan == null)
			{
				return;
			}
			if (belowPlan.IsShown)
			{
				belowPlan.Show(false);
			}
			if (d)
			{
				belowPlan.EnableReferenceMode = false;
			}
			else
			{
				belowPlan.EnableReferenceMode = true;
			}
		}

		public override void OnUpdate()
		{
			UpdatePickPos();

			if (pickedBaseObj != null)
			{
				// Rooms are reached only through their floor, ceiling, hung ceiling or roof; any
				// other pick leaves pickedRoom null.
				Room room = GetRoom(pickedBaseObj);
				if (room != null)
				{
					pickedRoom = room;
				}
				else
				{
					pickedRoom = null;
				}
			}
			else
			{
				pickedRoom = null;
			}
		}

		private Room GetRoom(BaseObject obj)
		{
			if (obj.ClsID == ObjectFactory.CLSID_FLOOR || obj.ClsID == ObjectFactory.CLSID_CEILING || obj.ClsID == ObjectFactory.CLSID_HUNGCEILING || obj.ClsID == ObjectFactory.CLSID_ROOF)
			{
				return obj.ParentObject as Room;
			}
			return null;
		}

		public override void OnLeave()
		{
			base.OnLeave();

			if (ToolBoxPanel.Instance != null)
				ToolBoxPanel.Instance.CurrentStageAndAction = (ToolStage)(-2);

			// Undo the reference mode set on the plan below at entry; this step reads
			// FloorPlan.current, so it must run before that is cleared.
			Building building = FloorPlan.current.ParentObject as Building;
			FloorPlan prevPlan = building.FindPrevPlan(FloorPlan.current) as FloorPlan;
			if (prevPlan != null)
			{
				if(prevPlan.IsShown)
					prevPlan.Show(false);
				prevPlan.EnableReferenceMode = false;
			}

			if (Wall.EnableAllLengthText)
			{
				List<Wall> list = FloorPlan.current.wallList;
				for (int i = 0; i < list.Count; i++)
				{
					list[i].ShowWallLengthTxt(false);
				}
			}
			Switch3DPanel.Instance.OnChanged -= new Switch3DPanel.Change3DDelegate(Toggle3D);
			// The selection cube hidden at entry is shown again. Bounds are recomputed before the
			// plan is recombined by the loader.
			FloorPlan.current.SelectedCube.SetActive(true);
			FloorPlan.current.CalBounds();

			EditSceneLoader loader = SceneLoader.Instance as EditSceneLoader;
			loader.CombineFloorPlanAndDisableWallRoot(FloorPlan.current as FloorPlan);

            FloorPlan.current = null;
        }

		/// <summary>
		/// Double-click has no action at this level.
		/// </summary>
		public override void OnDoubleClick(int index)
		{

        }

		/// <summary>
		/// Walks up from the hit transform, skipping objects that are not candidates. It returns
		/// the first candidate that is a floor, ceiling, roof, line point, arrow line, arrow data
		/// line or loft point, or any candidate whose ParentObject is the entered object. Returns
		/// null if nothing matches.
		/// </summary>
		public override BaseObject QuerySelectObj(Transform trans)
		{
			BaseObject baseObj = null;
			while (trans != null)
			{
				BaseObject obj = trans.GetComponent<BaseObject>();
				if (obj == null || !obj.IsCandidated)
				{
					trans = trans.parent;
					continue;
				}
				if (obj.ClsID == ObjectFactory.CLSID_FLOOR || obj.ClsID == ObjectFactory.CLSID_CEILING || obj.ClsID == ObjectFactory.CLSID_HUNGCEILING || obj.ClsID == ObjectFactory.CLSID_ROOF ||
				    obj.ClsID == ObjectFactory.CLSID_CURVELINEPOINT || obj.ClsID == ObjectFactory.CLSID_ARROWDATALINEPOINT || obj.ClsID == ObjectFactory.CLSID_ARROWLINE ||
				   obj.ClsID == ObjectFactory.CLSID_ARROWDATALINE || obj.ClsID == ObjectFactory.CLSID_ARROWDATALINEPOINT || obj.ClsID == ObjectFactory.CLSID_LOFTPOINT )
				{
					baseObj = obj;
					break;
				}
                else if (obj.ParentObject == enteredBaseObj)
                {
                    baseObj = obj;
                    break;
                }
                trans = trans.parent;
            }
            return baseObj;
        }
    }
}
