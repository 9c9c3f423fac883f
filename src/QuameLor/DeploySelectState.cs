/*
 * Acts as the main selection and deploy state. While enabled it switches on the shared Selector
 * and registers newly created objects as pick candidates. Each frame, Pick fills pickedObj and
 * pickedPos from the current raycast hits. Update then uses them for shortcut keys, starting a
 * drag (through ChangeDragState), undoable selection changes, deletion, arrow-key nudging and
 * hover tooltips. OnEnable takes a selector snapshot, and Update compares it on mouse release to
 * decide whether to push a selection command.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Dranonor;
namespace QuameLor
{
	public class DeploySelectState : MonoBehaviour
	{

		/// <summary>
		/// When true, Update returns at its first line, so nothing is picked, no input is handled
		/// and tooltips are not refreshed.
		/// </summary>
		public bool Pause
		{
			get
			{
				return pause;
			}
			set
			{
				pause = value;
			}
		}
		/// <summary>
		/// Assigned in Awake, so if several instances exist, the one that woke last is returned.
		/// </summary>
		public static DeploySelectState Instance
		{
			get;
			private set;
		}

		private void Awake()
		{
			Instance = this;
			// Starts false, so Update takes the plain branch until a caller sets showHandle.
			showHandle = false;
			cam = Camera.main;
		}

		private void OnEnable()
		{
			// Caches the selector singleton for the whole state. The snapshot taken last is the
			// baseline Update compares against on left-button release.
			selector = Dranonor.Selector.Instance;
			selector.enabled = true;
			selector.HasDirty = true;
			ObjectManager.Instance.OnCreateObject += OnCreateObject;
			selector.Snapshot();
		}

		private void OnDisable()
		{
			// selector stays null if OnEnable never ran, and ObjectManager may already be gone, so
			// both are checked before use.
			if (selector != null)
			{
				selector.enabled = false;
			}
			if (ObjectManager.Instance != null)
			{
				ObjectManager.Instance.OnCreateObject -= OnCreateObject;
			}
		}

		/// <summary>
		/// Registers a newly created object as a selection candidate. It is registered only when
		/// the current level resolves its transform back to an object with the same ID. Buildings
		/// are skipped while planning a building. Floors, ceilings and roofs need their grandparent
		/// to be the current floor plan. Any class not listed needs its direct parent to be the
		/// current floor plan.
		/// </summary>
		private void OnCreateObject(BaseObject bo)
		{
			ObjLevel objLevel = LevelManager.Instance.CurObjLevel;
			BaseObject baseObject = objLevel.QueryPickObj(bo.transform);
			// Example: if QueryPickObj maps the transform to an enclosing object with a different
			// ID, the created object is not added.
			if (baseObject == null || bo.ID != baseObject.ID)
			{
				return;
			}
			if (bo.ClsID == ObjectFactory.CLSID_BUILDING)
			{
				if (!LevelManager.Instance.InPlanOfBuilding)
				{
					selector.AddCandidate(bo);
				}
			}
			else if (bo.ClsID == ObjectFactory.CLSID_FLOORPLAN)
			{
				selector.AddCandidate(bo);
			}
			else if (bo.ClsID == ObjectFactory.CLSID_FLOOR || bo.ClsID == ObjectFactory.CLSID_CEILING || bo.ClsID == ObjectFactory.CLSID_HUNGCEILING || bo.ClsID == ObjectFactory.CLSID_ROOF)
			{
				if (bo.ParentObject.ParentObject == FloorPlan.current)
				{
					selector.AddCandidate(bo);
				}
			}
			else if (bo.ClsID == ObjectFactory.CLSID_DOORORWINDOW)
			{
				selector.AddCandidate(bo);
			}
			else if (bo.ClsID == ObjectFactory.CLSID_ROUTE || bo.ClsID == ObjectFactory.CLSID_LOFTPOINT || bo.ClsID == ObjectFactory.CLSID_PIPELINE || bo.ClsID == ObjectFactory.CLSID_LEAKWATERLINE || bo.ClsID == ObjectFactory.CLSID_CURVELINE || bo.ClsID == ObjectFactory.CLSID_CURVELINEPOINT || bo.ClsID == ObjectFactory.CLSID_ARROWDATALINE || bo.ClsID == ObjectFactory.CLSID_ARROWLINE || bo.ClsID == ObjectFactory.CLSID_ARROWDATALINEPOINT)
			{
				selector.AddCandidate(bo);
			}
			else if (bo.ClsID == ObjectFactory.CLSID_TEXT3D)
			{
				selector.AddCandidate(bo);
			}
			else if (bo.ClsID == ObjectFactory.CLSID_WAYPOINT)
			{
				selector.AddCandidate(bo);
			}
			else if (bo.ClsID == ObjectFactory.CLSID_FACADE || bo.ClsID == ObjectFactory.CLSID_PLACEMENTGROUP)
			{
				selector.AddCandidate(bo);
			}
			else if (bo.ParentObject == FloorPlan.current)
			{
				selector.AddCandidate(bo);
			}
		}

		private void Update()
		{
			if (pause)
			{
				return;
			}
			// While the selector's delay timer is positive, the whole frame is skipped, including
			// picking.
			if (selector.delayUpdateTime > 0f)
			{
				return;
			}
			bool overUI = GUIManager.Instance.IsMouseOverAny();
			// Count is taken before anything below can change the selection, and the Delete
			// handling relies on it.
			int count = selector.SelectedList.Count;
			if (!overUI)
			{
				// An active measure UI is treated like hovering GUI, which blocks dragging,
				// selection commands and deletion.
				overUI = BaseApp.Instance.OnMeasureUI();
			}
			// With handles shown, the handles follow the selection. If CtrlHandleUpdateProcess
			// returns false, the selector is switched off and the rest of the frame is skipped, so
			// handle interaction takes priority over selection.
			if (showHandle)
			{
				BaseApp.Instance.SetCtrlHandleTargets(selector.SelectedList);
				if (!BaseApp.Instance.CtrlHandleUpdateProcess())
				{
					selector.enabled = false;
					return;
				}
				selector.enabled = true;
			}
			else
			{
				selector.enabled = true;
			}
			// V and B are ignored while text is being typed. After a state change the rest of this
			// frame still runs.
			if (Input.GetKeyDown(KeyCode.V) && !GUIManager.Instance.IsInputingText())
			{
				StateManager.Instance.ChangeState("AbsorbState");
			}
			if (Input.GetKeyDown(KeyCode.B) && !GUIManager.Instance.IsInputingText())
			{
				StateManager.Instance.ChangeState("MeasureState", new LineDrawParam(RuleLineType.Distance));
			}
			Pick();
			float mouseX = Input.GetAxis("Mouse X");
			float mouseY = Input.GetAxis("Mouse Y");
			// True when either mouse axis moved this frame.
			bool mouseMoved = (!mouseX.Equals(0f) || !mouseY.Equals(0f)) ? true : false;
			// Records which object was under the cursor at press time. A drag only starts while
			// the same object stays under the moving cursor.
			if (Input.GetMouseButtonDown(0))
			{
				mouseDownPos = Input.mousePosition;
				mouseDownObj = pickedObj;
			}
			if (!overUI && Input.GetMouseButton(0) && mouseMoved && (bool)pickedObj && pickedObj == mouseDownObj && !selector.drawRectangle)
			{
				bool isDragTarget = pickedObj.CompareTag("Placement") || pickedObj.CompareTag("PlacementGroup") || pickedObj.CompareTag("Facade") || pickedObj.CompareTag("Wall") || pickedObj.CompareTag("WallCorner") || pickedObj.CompareTag("Loft") || pickedObj.CompareTag("LoftPoint") || pickedObj.CompareTag("Text3D") || pickedObj.CompareTag("Building") || pickedObj.CompareTag("DoorOrWindow") || pickedObj.CompareTag("WayPoint") || pickedObj.CompareTag("CurveLine") || pickedObj.CompareTag("CurveLinePoint") || pickedObj.CompareTag("ArrowLine") || pickedObj.CompareTag("ArrowDataLine") || pickedObj.CompareTag("PosPoint");
				if (isDragTarget)
				{
					BaseObject component = pickedObj.GetComponent<BaseObject>();
					// With no current building, a part of a building drags the whole building, so
					// the building itself must be the selected object.
					if (Building.current == null && component.ParentObject.ClsID == ObjectFactory.CLSID_BUILDING)
					{
						component = component.ParentObject;
					}
					if ((bool)component && selector.IsSelected(component))
					{
						ChangeDragState();
					}
				}
			}
			// Clearing the press target over UI stops a press that crosses the GUI from starting a
			// drag later.
			if (overUI)
			{
				mouseDownObj = null;
			}
			// A selection command is pushed only while editing and only if the selection differs
			// from the snapshot. Re-snapshotting makes the next comparison start from the new
			// selection.
			if (Input.GetMouseButtonUp(0) && !overUI && selector.CompareSnapshot())
			{
				bool isEditing = BaseApp.Instance.IsEditing;
				if (isEditing)
				{
					CommandManager.Instance.Push(new CmdChangeSelection(selector.SnapSelection, selector.SelectedList));
					selector.Snapshot();
				}
			}
			// hotControl of 0 means no IMGUI control owns the input. A lone floor, roof, ceiling
			// or hung ceiling is not deleted, but the same classes inside a multiple selection
			// pass this check.
			if (GUIUtility.hotControl == 0 && Input.GetKeyUp(KeyCode.Delete) && count > 0)
			{
				bool canDelete = true;
				if (count == 1)
				{
					BaseObject baseObject = selector.SelectedList[0];
					if (baseObject.ClsID == ObjectFactory.CLSID_FLOOR || baseObject.ClsID == ObjectFactory.CLSID_ROOF || baseObject.ClsID == ObjectFactory.CLSID_CEILING || baseObject.ClsID == ObjectFactory.CLSID_HUNGCEILING)
					{
						canDelete = false;
					}
				}
				if (EventSystem.current.IsPointerOverGameObject())
				{
					canDelete = false;
				}
				if (canDelete)
				{
					BaseApp.Instance.DestroySelectionByCmd();
				}
			}
			UpdateArrowKey();
			// Tooltip shows an unselected placement, floor, placement group or facade under the
			// cursor. A picked object tagged Untagged leaves the previous text unchanged.
			if (pickedObj == null)
			{
				TooltipPanel.Instance.Description = string.Empty;
			}
			else if (pickedObj != null && !pickedObj.CompareTag("Untagged"))
			{
				BaseObject hovered = pickedObj.GetComponent<BaseObject>();
				if (hovered.ClsID == ObjectFactory.CLSID_PLACEMENT || hovered.ClsID == ObjectFactory.CLSID_FLOOR || hovered.ClsID == ObjectFactory.CLSID_PLACEMENTGROUP || hovered.ClsID == ObjectFactory.CLSID_FACADE)
				{
					if (!hovered.IsSelected && !string.IsNullOrEmpty(hovered.UserID) || !hovered.IsSelected && !string.IsNullOrEmpty(hovered.Name))
					{
						string tooltip = string.Empty;
						Floor floor = null;
						if (hovered.ClsID == ObjectFactory.CLSID_FLOOR)
						{
							// Floors show their room's name, and only when the current base object
							// is not the world. Otherwise the text stays empty.
							if ((bool)LevelManager.Instance && (bool)LevelManager.Instance.CurBaseObj && LevelManager.Instance.CurBaseObj.ClsID != ObjectFactory.CLSID_WORLD)
							{
								floor = (Floor)hovered;
								tooltip = floor.GetRoom().Name;
							}
						}
						else
						{
							tooltip = hovered.Name;
						}
						// Example: Name "Desk" and UserID "A1" give "Desk(A1)". An empty name
						// falls back to the UserID alone.
						if (tooltip != string.Empty)
						{
							if (floor == null)
							{
								if (!string.IsNullOrEmpty(hovered.UserID))
								{
									tooltip = tooltip + "(" + hovered.UserID + ")";
								}
							}
							else if (!string.IsNullOrEmpty(floor.GetRoom().UserID))
							{
								tooltip = tooltip + "(" + floor.GetRoom().UserID + ")";
							}
						}
						else if (floor == null)
						{
							tooltip = hovered.UserID;
						}
						else
						{
							tooltip = floor.GetRoom().UserID;
						}
						TooltipPanel.Instance.Description = tooltip;
					}
					else
					{
						TooltipPanel.Instance.Description = string.Empty;
					}
				}
				else
				{
					TooltipPanel.Instance.Description = string.Empty;
				}
			}
			// While deploying, the prompt panel is hidden on every frame.
			if ((bool)DeployManager.Instance && DeployManager.Instance.IsDeploying && PromptPanel.Instance.isShow)
			{
				PromptPanel.Instance.HidePanel();
			}
			// With several objects selected, the first being a wall corner, hovering any wall
			// corner switches state and passes that corner.
			if (Selector.Instance.SelectedList.Count > 1 && Selector.Instance.SelectedList[0].ClsID == ObjectFactory.CLSID_WALLCORNER && pickedObj != null)
			{
				WallCorner corner = pickedObj.GetComponent<WallCorner>();
				if (corner != null)
				{
					StateManager.Instance.ChangeState("SelectMoveMultiCornerIconState", corner);
				}
			}
		}

		/// <summary>
		/// Moves selected placements, placement groups and facades at 0.1 units per second. At 60
		/// frames per second each frame adds about 0.0017. Down overrides Up and Right overrides
		/// Left because each later check overwrites the axis. While deploying, the whole selection
		/// is reported in a DeployObjects event.
		/// </summary>
		private void UpdateArrowKey()
		{
			bool isArrowHeld = false;
			Vector3 offset = Vector3.zero;
			float d = 0.1f;
			if (Input.GetKey(KeyCode.UpArrow))
			{
				offset.z = d * Time.deltaTime;
				isArrowHeld = true;
			}
			if (Input.GetKey(KeyCode.DownArrow))
			{
				offset.z = (0f - d) * Time.deltaTime;
				isArrowHeld = true;
			}
			if (Input.GetKey(KeyCode.LeftArrow))
			{
				offset.x = (0f - d) * Time.deltaTime;
				isArrowHeld = true;
			}
			if (Input.GetKey(KeyCode.RightArrow))
			{
				offset.x = d * Time.deltaTime;
				isArrowHeld = true;
			}
			if (isArrowHeld)
			{
				int count = selector.SelectedList.Count;
				for (int i = 0; i < count; i++)
				{
					BaseObject baseObject = selector.SelectedList[i];
					if (!baseObject.CompareTag("Placement") && !baseObject.CompareTag("PlacementGroup") && !baseObject.CompareTag("Facade"))
					{
						continue;
					}
					Vector3 position = baseObject.transform.position + offset;
					baseObject.transform.position = position;
				}
				if ((bool)DeployManager.Instance && DeployManager.Instance.IsDeploying)
				{
					EventManager.Instance.FireEvent(null, Dranonor.EventType.DeployObjects, new EventParamsDeployObjects(selector.SelectedList));
				}
			}
		}
		/// <summary>
		/// Picks the move or edit state for the current selection, and only while editing or
		/// deploying. A single selection is dispatched by class. Several selections use the
		/// multi-corner state when the first is a wall corner, and MovePlacementState otherwise.
		/// </summary>
		private void ChangeDragState()
		{
			if (!BaseApp.Instance.IsEditing)
			{
				if (!DeployManager.Instance || !DeployManager.Instance.IsDeploying)
				{
					return;
				}
			}
			if (selector.IsSingleSelected())
			{
				BaseObject baseObject = selector.SelectedList[0];
				if (baseObject.ClsID == ObjectFactory.CLSID_PLACEMENT || baseObject.ClsID == ObjectFactory.CLSID_PLACEMENTGROUP || baseObject.ClsID == ObjectFactory.CLSID_FACADE || baseObject.ClsID == ObjectFactory.CLSID_VIDEOPROBE || baseObject.ClsID == ObjectFactory.CLSID_BUILDING)
				{
					StateManager.Instance.ChangeState("MovePlacementState", pickedPos);
				}
				else if (baseObject.ClsID == ObjectFactory.CLSID_DOORORWINDOW)
				{
					StateManager.Instance.ChangeState("EditDoorOrWinState");
				}
				else if (baseObject.CompareTag("Wall") || baseObject.CompareTag("WallCorner"))
				{
					// Walls and wall corners are only dragged in an orthographic view. In a
					// perspective view nothing happens.
					if (!cam.orthographic)
					{
						return;
					}
					StateManager.Instance.ChangeState("MoveWallState");
				}
				else if (baseObject.ClsID == ObjectFactory.CLSID_CURVELINE || baseObject.ClsID == ObjectFactory.CLSID_ARROWLINE || baseObject.ClsID == ObjectFactory.CLSID_ARROWDATALINE)
				{
					StateManager.Instance.ChangeState("MoveCurveLineState");
				}
				else if (baseObject.ClsID == ObjectFactory.CLSID_CURVELINEPOINT || baseObject.ClsID == ObjectFactory.CLSID_ARROWDATALINEPOINT)
				{
					StateManager.Instance.ChangeState("MoveCurveLinePointState");
				}
				// These separate ifs test class IDs not matched above, so at most one state change
				// happens for a single selection.
				if (baseObject.ClsID == ObjectFactory.CLSID_ROUTE || baseObject.ClsID == ObjectFactory.CLSID_PIPELINE || baseObject.ClsID == ObjectFactory.CLSID_LEAKWATERLINE)
				{
					StateManager.Instance.ChangeState("MoveRouteState");
				}
				if (baseObject.ClsID == ObjectFactory.CLSID_LOFTPOINT)
				{
					StateManager.Instance.ChangeState("MoveRoutePointState");
				}
				if (baseObject.ClsID == ObjectFactory.CLSID_TEXT3D)
				{
					StateManager.Instance.ChangeState("MoveText3DState");
				}
				if (baseObject.ClsID == ObjectFactory.CLSID_WAYPOINT)
				{
					StateManager.Instance.ChangeState("EditWayPointState", 1);
				}
			}
			else if (Selector.Instance.SelectedList[0].ClsID == ObjectFactory.CLSID_WALLCORNER)
			{
				StateManager.Instance.ChangeState("NewMoveMultiCornerByIconState", pickedPos);
			}
			else
			{
				StateManager.Instance.ChangeState("MovePlacementState", pickedPos);
			}
		}

		/// <summary>
		/// Walks from the transform up its parents to the first selection candidate. Placement-like
		/// nodes whose parent is also tagged are passed over, so the outer tagged ancestor is
		/// tested instead. Returns null when no candidate is found or picking is disabled on it.
		/// </summary>
		private BaseObject GetAvailableBaseObj(Transform trans)
		{
			Transform node = trans;
			bool found = false;
			while (node != null)
			{
				if (node.CompareTag("Placement") || node.CompareTag("PlacementGroup") || node.CompareTag("Facade") || node.CompareTag("DoorOrWindow"))
				{
					if (!node.parent.CompareTag("Untagged"))
					{
						node = node.parent;
						continue;
					}
				}
				if (selector.IsCandidate(node))
				{
					found = true;
					break;
				}
				node = node.parent;
			}
			if (!found)
			{
				return null;
			}
			BaseObject component = node.GetComponent<BaseObject>();
			if ((bool)component && !component.PickEnabled)
			{
				return null;
			}
			return component;
		}

		
		/// <summary>
		/// Refreshes pickedObj and the parallel hit lists each frame. Without raycast hits, the
		/// host placement of a picked placemark is used. Otherwise every hit the level can resolve
		/// is kept in hit order and the first one wins. pickedPos keeps its previous value when
		/// nothing is picked.
		/// </summary>
		private void Pick()
		{
			pickedObj = null;
			pickedObjList.Clear();
			pickedPosList.Clear();
			RaycastHit[] raycastResult = PickManager.Instance.RaycastResult;
			if (raycastResult == null)
			{
				if (PickManager.Instance.PickedPlacemark != null)
				{
					Placement host = PickManager.Instance.PickedPlacemark.GetHost();
					if (host != null)
					{
						pickedObjList.Add(host.gameObject);
						pickedObj = host.gameObject;
						pickedPosList.Add(host.transform.position);
						pickedPos = host.transform.position;
					}
				}
			}
			else
			{
				ObjLevel curObjLevel = LevelManager.Instance.CurObjLevel;
				if (curObjLevel == null)
				{
					// Without a current level, pickedObj stays null for this frame.
					return;
				}
				for (int i = 0; i < raycastResult.Length; i++)
				{
					RaycastHit raycastHit = raycastResult[i];
					BaseObject baseObject = curObjLevel.QuerySelectObj(raycastHit.transform);
					if (!(baseObject == null))
					{
						pickedObjList.Add(baseObject.gameObject);
						pickedPosList.Add(raycastHit.point);
					}
				}
				if (pickedObjList.Count > 0)
				{
					pickedObj = pickedObjList[0];
					pickedPos = pickedPosList[0];
				}
			}
			if (pickedObj != null)
			{
				BaseObject picked = pickedObj.GetComponent<BaseObject>();
				// A straight wall with a top offset or doors may cover its own door or window. A
				// door or window attached to that wall among the hits is preferred, together with
				// its own hit point.
				if (picked.ClsID == ObjectFactory.CLSID_STRAIGHTMANUALWALL)
				{
					StraightManualWall straightManualWall = picked as StraightManualWall;
					if (straightManualWall.TopOffSet != Vector3.zero || straightManualWall.doorOrWinList.Count != 0)
					{
						for (int j = 0; j < pickedObjList.Count; j++)
						{
							BaseObject hitObj = pickedObjList[j].GetComponent<BaseObject>();
							if (hitObj != null && hitObj.ClsID == ObjectFactory.CLSID_DOORORWINDOW)
							{
								DoorOrWindow doorOrWindow = hitObj as DoorOrWindow;
								if (doorOrWindow.AttachWall.ID == straightManualWall.ID)
								{
									pickedObj = doorOrWindow.gameObject;
									pickedPos = pickedPosList[j];
									break;
								}
							}
						}
					}
				}
			}
		}

		public DeploySelectState()
		{
		}

		/// <summary>
		/// Main camera, read when deciding whether walls can be dragged.
		/// </summary>
		private Camera cam;

		protected GameObject pickedObj;

		private GameObject mouseDownObj;

		/// <summary>
		/// Parallel to pickedPosList: entries at the same index come from the same raycast hit.
		/// </summary>
		private List<GameObject> pickedObjList = new List<GameObject>();

		private List<Vector3> pickedPosList = new List<Vector3>();

		/// <summary>
		/// Makes Update drive the control handles for the selection each frame.
		/// </summary>
		public bool showHandle;

		protected Vector3 pickedPos = Vector3.zero;

		private Vector3 mouseDownPos = Vector3.zero;

		private Dranonor.Selector selector;

		private bool pause;
	}
}
