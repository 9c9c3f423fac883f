/*
 * Handles drag-and-drop creation of a placement from a BundleObj passed as the state parameter.
 * While the pointer is off the GUI, Update creates a non-pickable preview object once, picks a
 * surface or a fallback floor plane, and moves the preview there. Left release creates the real
 * placement through an undoable command group, selects it and leaves the state. Right click
 * without dragging and Escape cancel. OnDisable always destroys the preview and restores camera
 * input.
 */
using System.Collections.Generic;
using UnityEngine;
using Dranonor;

namespace QuameLor
{
	public class DragPlacementState : MonoBehaviour
	{
		public DragPlacementState()
		{
		}

		/// <summary>
		/// Raised by CreateFinalObject only while deploying, with the created placement.
		/// </summary>
		public event CreateObjectDelegate OnCreateObjects;

		public static DragPlacementState Instance { get; private set; }


		private void Awake()
		{
			DragPlacementState.Instance = this;
		}

		private void OnEnable()
		{
			Dranonor.Selector.Instance.ClearSelection();
			object param = StateManager.Instance.Param;
			// Null when the state parameter is not a BundleObj.
			this.bundleObj = (param as BundleObj);
			DragIcon.Instance.AllowedIconOutside = false;
			DragIcon.Instance.ShowIcon(true, this.bundleObj);
			ObjectManager.Instance.OnCreateObject += this.OnCreateObjectByManager;
			PromptPanel.Instance.ShowInfo(Language.get("松开左键放置物体"), 2f);
			// Left-button camera orbiting is turned off so the drag does not rotate the view.
			// OnDisable turns it back on.
			OrbitCamera.Instance.enableLBInput = false;
			if (ToolBoxPanel.Instance)
			{
				ToolBoxPanel.Instance.RecordLastSelectButtonState();
			}
		}

		/// <summary>
		/// Tags are compared with the type names, so only Placement, Facade and VideoProbe objects
		/// become candidates.
		/// </summary>
		private void OnCreateObjectByManager(BaseObject bo)
		{
			if (bo.CompareTag(typeof(Placement).Name) || bo.CompareTag(typeof(Facade).Name) || bo.CompareTag(typeof(VideoProbe).Name))
			{
				Dranonor.Selector.Instance.AddCandidate(bo);
			}
		}

		private void OnDisable()
		{
			DragIcon.Instance.ShowIcon(false);
			ObjectManager.Instance.OnCreateObject -= this.OnCreateObjectByManager;
			// The preview is always discarded here, whether the drop was placed or cancelled. The
			// real object comes from the create command.
			if (this.puttingObject)
			{
				ObjectManager.Instance.DestroyObject(this.puttingObject.GetComponent<BaseObject>());
				this.puttingObject = null;
			}
			if (MiniMenu.Instance != null)
			{
				MiniMenu.Instance.UpdateWorldPos();
			}
			OrbitCamera.Instance.enableLBInput = true;
		}

		/// <summary>
		/// Builds the preview with creation events off, so creation listeners never see it. A
		/// single ID is generated with GenIdFunc set to 2. Both settings are restored afterwards.
		/// </summary>
		private void CreatePuttingObject()
		{
			bool enableFireEvent = ObjectManager.Instance.enableFireEvent;
			ObjectManager.Instance.enableFireEvent = false;
			ObjectManager instance = ObjectManager.Instance;
			int genIdFunc = instance.GenIdFunc;
			instance.GenIdFunc = 2;
			string id = ObjectManager.Instance.GenObjectID();
			instance.GenIdFunc = genIdFunc;
			Placement placement = ObjectManager.Instance.CreateObject<Placement>(id, FloorPlan.current);
			ObjectManager.Instance.enableFireEvent = enableFireEvent;
			Vector3 move = Vector3.zero;
			Quaternion direction = Quaternion.AngleAxis(180f, Vector3.up);
			placement.BuildParam("PuttingPlacement", this.bundleObj.id, move, direction);
			placement.SetPickEnabled(false);
			this.puttingObject = placement.gameObject;
		}

		/// <summary>
		/// The preview is hidden while nothing is picked. With absorbPivot it snaps to the hit
		/// object's pivot, and absorbPlacement then projects that pivot onto the hit surface.
		/// Example: normal up, hit at y 1 and pivot at y 3 give distance 2, so it moves down 2 to y
		/// 1.
		/// </summary>
		private void UpdatePuttingObject()
		{
			if (this.puttingObject == null)
			{
				return;
			}
			if (!this.picked)
			{
				this.puttingObject.SetActive(false);
			}
			else
			{
				this.puttingObject.SetActive(true);
			}
			if (!this.picked)
			{
				return;
			}
            Vector3 position = pickedPos;
			this.puttingObject.transform.position = position;
			if (this.absorbPivot && this.pickedObj != null)
			{
				Vector3 position2 = this.pickedObj.transform.position;
				this.puttingObject.transform.position = position2;
				if (this.absorbPlacement)
				{
					Plane plane = new Plane(this.pickNormal, this.pickedPos);
					float distanceToPoint = plane.GetDistanceToPoint(position2);
					this.puttingObject.transform.Translate(this.pickNormal * -distanceToPoint, Space.World);
				}
			}
			if (this.absorbNormal && this.pickedObj != null)
			{
				// Facing the normal and then turning 90 degrees about local X makes the preview's
				// local up point along the surface normal.
				this.puttingObject.transform.LookAt(this.puttingObject.transform.position + this.pickNormal, Vector3.up);
				this.puttingObject.transform.Rotate(Vector3.right, 90f, Space.Self);
			}
		}

		/// <summary>
		/// The offset is relative to the current floor plan if there is one, otherwise to the
		/// world. The create and selection commands share one Begin/Commit group, and the selection
		/// is snapshotted first.
		/// </summary>
		protected virtual void CreateFinalObject()
		{
			if (!this.picked || this.puttingObject == null)
			{
				return;
			}
			CommandManager.Instance.Begin("CreatePlacement");
			Dranonor.Selector.Instance.Snapshot();
			Vector3 move = this.puttingObject.transform.position - Dranonor.World.current.transform.position;
			if (FloorPlan.current)
			{
				move = this.puttingObject.transform.position - FloorPlan.current.transform.position;
			}
			CmdCreatePlacement cmd = new CmdCreatePlacement(this.bundleObj.id, move, this.puttingObject.transform.rotation, Vector3.one, FloorPlan.current as FloorPlan);
			CommandManager.Instance.Execute(cmd);
			Placement result = cmd.GetResult();
			CommandManager.Instance.Execute(new CmdChangeSelection(Dranonor.Selector.Instance.SelectedList, result));
			this.resultPlacement = result;
			if (DeployManager.Instance && DeployManager.Instance.IsDeploying)
			{
				// While deploying, the new placement gets a user ID derived from its bundle title
				// before the events fire.
				result.UserID = result.CloneUserID(result.BundleObj.title);
				List<BaseObject> list = new List<BaseObject>();
				list.Add(result);
				EventManager.Instance.FireEvent(null, Dranonor.EventType.DeployObjects, new EventParamsDeployObjects(list));
				this.FireCreateEvent(result);
			}
			CommandManager.Instance.Commit();
		}

		protected void FireCreateEvent(Placement pm)
		{
			if (this.OnCreateObjects != null)
			{
				this.OnCreateObjects(pm);
			}
		}

		private void Update()
		{
			bool overUI = GUIManager.Instance.IsMouseOverAny();
			if (Input.GetMouseButtonDown(1))
			{
				this.mouseDownPos = Input.mousePosition;
			}
			if (overUI)
			{
				if (this.puttingObject && this.puttingObject.activeSelf)
				{
					this.puttingObject.SetActive(false);
				}
			}
			else
			{
				if (this.puttingObject == null)
				{
					this.CreatePuttingObject();
				}
				else if (!this.puttingObject.activeSelf)
				{
					this.puttingObject.SetActive(true);
				}
				this.Pick();
				this.UpdatePuttingObject();
				if (Input.GetMouseButtonUp(0))
				{
					this.CreateFinalObject();
					// Returns to SelectState after the drop. If SelectState was the last state and
					// a toolbox exists, the toolbox restores its previous button instead.
					if (StateManager.Instance.LastStateName != "SelectState")
					{
						StateManager.Instance.ChangeState(typeof(SelectState).Name);
					}
					else if (ToolBoxPanel.Instance)
					{
						ToolBoxPanel.Instance.ChangePreSelectButtonState();
					}
					else
					{
						StateManager.Instance.ChangeState(typeof(SelectState).Name);
					}
				}
			}
			// Only a right click released within 100 pixels of its press cancels, so right-drag
			// camera moves do not.
			if (Input.GetMouseButtonUp(1) && Vector3.Distance(this.mouseDownPos, Input.mousePosition) < 100f)
			{
				StateManager.Instance.ChangeState(typeof(SelectState).Name);
			}
			if (Input.GetKeyUp(KeyCode.Escape))
			{
				StateManager.Instance.ChangeState(typeof(SelectState).Name);
			}
		}

		/// <summary>
		/// Surface picking only runs when an absorb flag is set, and counts only hits under a
		/// Placement or Wall ancestor. Otherwise the ray hits a horizontal plane at floor plan
		/// height plus Floor.DefaultHeight, or y 0 without a floor plan, raised by the bundle's
		/// above value.
		/// </summary>
		private bool Pick()
		{
			Vector3 mousePosition = Input.mousePosition;
			mousePosition.z = 0f;
			Ray ray = Camera.main.ScreenPointToRay(mousePosition);
			bool useFallbackPlane = true;
			this.pickedObj = null;
			if (this.absorbPlacement || this.absorbNormal || this.absorbPivot)
			{
				RaycastHit raycastHit;
				if (Physics.Raycast(ray, out raycastHit))
				{
					Transform node = raycastHit.transform;
					while (node != null)
					{
						if (node.CompareTag("Placement") || node.CompareTag("Wall"))
						{
							useFallbackPlane = false;
							break;
						}
						node = node.parent;
					}
					if (!useFallbackPlane)
					{
						this.pickedObj = raycastHit.transform.gameObject;
						this.pickNormal = raycastHit.normal;
						this.pickedPos = raycastHit.point;
						this.picked = true;
					}
				}
			}
			if (useFallbackPlane)
			{
				// A Plane with normal up and distance d holds the points with y equal to -d.
				// Example: floor plan y 3 with height 0.5 gives d -3.5, so the plane lies at y
				// 3.5.
				float distance = (FloorPlan.current == null) ? 0f : (-(FloorPlan.current.transform.position.y + Floor.DefaultHeight));
                Plane plane = new Plane(Vector3.up, distance); 
				float distanceToPoint = 0f;
				if (plane.Raycast(ray, out distanceToPoint))
				{
					this.pickedPos = ray.GetPoint(distanceToPoint);
					this.pickedPos.y = this.pickedPos.y + this.bundleObj.above;
					this.picked = true;
				}
				else
				{
					this.picked = false;
				}
			}
			return this.picked;
		}

		protected GameObject puttingObject;

		protected BundleObj bundleObj;

		protected Placement resultPlacement;

		public bool absorbPlacement;

		public bool absorbNormal;

		public bool absorbPivot;

		/// <summary>
		/// Stays as last set when no branch assigns it.
		/// </summary>
		protected bool picked;

		protected GameObject pickedObj;

		/// <summary>
		/// Updated only on a surface hit, and read by the absorb options.
		/// </summary>
		protected Vector3 pickNormal;

		protected Vector3 mouseDownPos = Vector3.zero;

		protected Vector3 pickedPos = Vector3.zero;

		public delegate void CreateObjectDelegate(BaseObject obj);
	}
}
