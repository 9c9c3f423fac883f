/*
 * Drives the editor while one building is entered. OnEnter hides the world plan and every other
 * building; it also turns off the building's body, highlighter and facade, makes each floor plan a
 * selection candidate, and flies the camera to the building. OnUpdate resolves the picked object
 * to its owning floor plan each frame; OnClick selects that plan and OnDoubleClick runs a
 * CmdChangeObjectLevel command for it. The inited flag keeps both click handlers off until the
 * camera flight ends. OnLeave restores the light flare and highlighter changed on entry, so it
 * relies on OnEnter having run first.
 */
using System;
using UnityEngine;
using HighlightingSystem;
using Dranonor;

namespace GallaTo
{
	internal class BuildingLevel : ObjLevel
	{
		private DateTime clickDelayTime = DateTime.MinValue;

		/// <summary>
		/// Floor plan under the pointer, recomputed every frame in OnUpdate and cleared by OnClick
		/// when a facade or placement group is hit.
		/// </summary>
		private FloorPlan pickedPlan;

		/// <summary>
		/// Directional light flare saved in OnEnter and put back in OnLeave; the light has no flare
		/// while this level is active.
		/// </summary>
		private Flare flare;

		/// <summary>
		/// Camera position at the moment mouse button 0 went down; OnClick compares it to the
		/// current position to tell a click from a camera drag.
		/// </summary>
		private Vector3 recordRightMouseDownCamPos;

		/// <summary>
		/// The one plan this level last selected, so that the next selection can unselect it first.
		/// </summary>
		private FloorPlan selectedPlan;

		/// <summary>
		/// False until the camera flight ends, or set at once when flying is off; both click
		/// handlers return early while it is false. OnLeave resets it.
		/// </summary>
		private bool inited;

		public BuildingLevel()
		{
		}

		public override void OnEnter(BaseObject obj)
		{
			base.OnEnter(obj);
			Building building = obj as Building;
			Building.current = building;

            // With edit-mode file loading on, a file-backed building whose children are neither
            // loaded nor built gets a delayed load and build through the EditSceneLoader.
            if (UserInfo.enableLoadBuildingFromFileInEdit && building.IsLoadFromFile)
            {
                SceneLoader.Instance.InitLoadBuildingFromFile(building);
                if (!building.IsLoadedChildren && !building.IsBuildedChildren)
                {
                    EditSceneLoader loader = (EditSceneLoader)SceneLoader.Instance;
                    loader.DelayLoadAndBuildObjectFromFile(building);
                }
            }

			FloorPlan.current = null;

			StateManager.Instance.ChangeState("SelectState");

			LevelManager.Instance.InPlanOfBuilding = false;

			if (FloorPlan.current)
			{
				FloorPlan.current.tempShowRoof = false;
				FloorPlan.current.tempShowHung = false;
			}

			Switch3DPanel.Instance.Toggle3D = true;

			Global.DirectionalLight.shadowStrength = 0.25f;
			flare = Global.DirectionalLight.flare;
			Global.DirectionalLight.flare = null;

			if (CatalogPanel.Instance)
			{
				CatalogPanel.Instance.ActiveTable(1);
			}
			
			Global.mainCamera.backgroundColor = new Color(7f / 255, 87f / 255, 87f / 255);

			SkyBoxManager.Instance.ShowSky(false);

			GameObject.Find("Directional light").GetComponent<Light>().color = new Color(60F/255, 60F/255, 60F/255, 1);


			// Hide the world plan and every other building, matched by ID, so only the entered
			// building stays visible.
			World.current.plan.Show(false);
			for (int i = 0; i < World.current.buildingList.Count; ++i)
			{
				Building build = World.current.buildingList[i] as Building;
				if (build.ID.CompareTo(building.ID) == 0)
				{
					continue;
				}
				build.Show(false);
			}

			Highlighter highlighter = building.GetComponent<Highlighter>();
			if (highlighter != null)
			{
				highlighter.enabled = false;
			}

			// The body is switched off so the floor plans made visible and selectable below are
			// what the user sees and picks.
			building.Body.SetActive(false);

			Selector.Instance.ClearSelection();
			Selector.Instance.ClearCandidate();

			OrbitCamera.FlyEndDelegate endAct = delegate {
                Selector.Instance.enabled = true;
				inited = true;
            };

			// Re-enabled by endAct when the flight ends, or right away below if flying is
			// disabled.
			Selector.Instance.enabled = false;
            if (LevelManager.Instance.EnableFlyCamera)
            {
                if (building.CamInfo != null)
                {
                    // CamInfo holds a stored camera position and look-at point in the building's
                    // local space, turned into world space here.
                    Vector3 p0 = building.transform.TransformPoint(building.CamInfo[0]);
                    Vector3 p1 = building.transform.TransformPoint(building.CamInfo[1]);
                    orbit.FlyTo(p0, p1, 0.5f, endAct);
                }
                else
                {
                    building.CalBounds();
                    Bounds b = building.ValidBounds;
                    // With no stored view, the camera is placed along ratio scaled by the bounds'
                    // half-diagonal. For example, extents (3,4,0) give L = 5, so the camera sits
                    // at center + (-5, 7.5, -7.5). Empty bounds fall back to L = 50.
                    Vector3 ratio = new Vector3(-1f, 1.5f, -1.5f);
                    Vector3 lookAt = b.center;
                    float L = b.extents.magnitude;
                    if (L == 0)
                    {
                        L = 50f;
                    }
                    Vector3 cameraPos = new Vector3(lookAt.x + L * ratio.x,
                        lookAt.y + L * ratio.y, lookAt.z + L * ratio.z);
                    orbit.FlyTo(cameraPos, lookAt, 0.5f, endAct);
                }
            }
            else
            {
                Selector.Instance.enabled = true;
                inited = true;
            }

			// Each plan is shown, its DumpPlane hidden, and it is added as a candidate;
			// OnDoubleClick only acts on candidates.
			for (int i = 0; i < building.planList.Count; i++)
			{
				building.planList[i].Show(true);
				if (building.planList[i].DumpPlane)
				{
					building.planList[i].DumpPlane.SetActive(false);
				}
				Selector.Instance.AddCandidate(building.planList[i]);
			}

			if (isEditing)
			{
				LevelPanel.Instance.ShowStruct = Building.current.StructShow;
				LevelPanel.Instance.EditFacade = false;
			}
			Building.current.HideFacade();
			Global.mainCamera.backgroundColor = Color.gray;
		}

		public override void OnLeave()
		{
			base.OnLeave();
			inited = false;
			Global.DirectionalLight.flare = flare;
			Building building = Building.current as Building;
			Highlighter highlighter = building.GetComponent<Highlighter>();
			if (highlighter != null)
			{
				highlighter.enabled = true;
			}
		}

		public override void OnUpdate()
		{
			// Recorded on every button-0 press so that OnClick can ignore a release that follows
			// an orbit drag.
			if (Input.GetMouseButtonDown(0))
			{
				recordRightMouseDownCamPos = Global.mainCamera.transform.position;
			}
			// While facades are being edited, nothing is picked, so pickedPlan becomes null as
			// well.
			if (LevelPanel.Instance && LevelPanel.Instance.EditFacade)
			{
				pickedBaseObj = null;
			}
			else
			{
				UpdatePickPos();
			}

			if (pickedBaseObj != null)
			{
				// The picked object may be deep inside a plan; it is mapped to the FloorPlan that
				// contains it.
				FloorPlan plan = Util.GetFloorPlanFromParent(pickedBaseObj) as FloorPlan;
				pickedPlan = plan;
			}
			else
			{
				pickedPlan = null;
			}
		}

		public override void OnDoubleClick(int index)
		{
			if(!this.inited)
			{
				return;
			}
			if (index == 0 && pickedPlan != null && Selector.Instance.IsCandidate(pickedPlan))
			{
				CommandManager.Instance.Execute(new CmdChangeObjectLevel(pickedPlan));
			}
		}

		public override void OnClick(int index)
		{
			if (!this.inited)
			{
				return;
			}
			if (index == 0)
			{
				// The camera moved between press and click, so this was a drag and nothing is
				// selected.
				if (!Util.IsVector3ApproximatelyEqual(recordRightMouseDownCamPos, Global.mainCamera.transform.position))
				{
					return;
				}


				if (Selector.Instance.drawRectangle)
				{
					return;
				}
				bool bSelect = true;
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit;
				if (Physics.Raycast(ray, out hit))
                {
                    // Walk up from the hit object. A Facade or PlacementGroup ancestor clears
                    // pickedPlan, which blocks plan selection for this click.
                    for (Transform tran = hit.transform; tran; tran = tran.parent)
                    {
                        if (tran.CompareTag("Facade") || tran.CompareTag("PlacementGroup"))
                        {
                            if (Selector.Instance.SelectedList.Count > 0)
                            {
                                BaseObject baseObject = Selector.Instance.SelectedList[0];
                                if (baseObject.CompareTag("Facade") || baseObject.CompareTag("PlacementGroup"))
                                {
                                    bSelect = false;
                                }
                            }
                            if (pickedPlan)
                            {
                                pickedPlan = null;
                            }
                            break;
                        }
                    }
                }
                // A hit on the CtrlHandle layer, cast from the handle's own camera, also blocks
                // plan selection.
                if (CtrlHandle.Instance != null && CtrlHandle.Instance.IsShow())
                {
                    ray = CtrlHandle.Instance.cam.ScreenPointToRay(Input.mousePosition);
                    if (Physics.Raycast(ray, out hit, float.PositiveInfinity, 1 << LayerMask.NameToLayer("CtrlHandle")))
                    {
                        bSelect = false;
                    }
                }
				if (bSelect && pickedPlan != null)
				{
					// Unselect the earlier plan before selecting the new one. This keeps a single
					// plan selected by this level, even when the same plan is clicked again.
					if (selectedPlan != null)
					{
						Selector.Instance.Unselect(selectedPlan);
					}
					Selector.Instance.Select(pickedPlan);
					selectedPlan = pickedPlan;
				}
			}
		}

		/// <summary>
		/// Returns false as soon as any plan has a group, placement, room, corner, wall, route or
		/// 3D text. A building with no plans counts as empty.
		/// </summary>
		private bool IsBuildingEmpty(Building building)
		{
			for(int i = 0; i < building.planList.Count; i++)
			{
				FloorPlan plan = building.planList[i] as FloorPlan;

				if (plan.groupList.Count > 0 || plan.placementList.Count > 0 || plan.roomList.Count> 0 ||
				   plan.cornerList.Count > 0 || plan.wallList.Count > 0 || plan.routeList.Count > 0 ||
				   plan.text3DList.Count > 0)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the BaseObject on the transform or its nearest ancestor tagged FloorPlan, or
		/// null if none is tagged.
		/// </summary>
		public override BaseObject QueryPickObj(Transform trans)
		{
			BaseObject baseObj = null;
			while (trans != null)
			{
				if (trans.CompareTag("FloorPlan"))
				{
					baseObj = trans.GetComponent<BaseObject>();
					break;
				}
				trans = trans.parent;
			}
			return baseObj;
		}
	}
}
