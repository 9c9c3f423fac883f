/*
 * Runs the waypoint editing tool while this component is enabled, in one of two modes taken from
 * the state parameter on enable. In the default mode each left click does one of four things: it
 * starts a path from an existing point, links the current point to another, inserts a point on an
 * existing link, or creates a new point chained after the current one. Meanwhile a preview point
 * follows the cursor on the floor plane. In the point-editing mode, holding the left button drags
 * the one selected point, and releasing it records the move as a command and returns to
 * "SelectState". Creation, insertion, linking and moves all go through CommandManager, and
 * activeWP is the shared state that every click reads and updates.
 */
using UnityEngine;
using System.Collections.Generic;
using Dranonor;

namespace Dranonor
{
	public class EditWayPointState : MonoBehaviour
	{
		/// <summary>
		/// Mode values: STATE_NONE is set on disable, and the int read from
		/// StateManager.Instance.Param on enable is compared against the other two.
		/// </summary>
		private const int STATE_NONE = -1;
		private const int STATE_DEFAULT = 0;
		private const int STATE_EDITPOINT = 1;

		/// <summary>
		/// The current point, null until the user picks or creates one. In the default mode it is
		/// where the next link or inserted point starts; in the editing mode it is the dragged
		/// point.
		/// </summary>
		private WayPoint activeWP = null;
		/// <summary>
		/// Set only by PickWayEdge when asked to, and read by DeleteActiveWayEdge.
		/// </summary>
		private WayEdge activeWE = null;
		/// <summary>
		/// Instance of WayPointManager.wayPointPreviewPrefab made in Start; it holds activeWP as
		/// its out point, so its edge render runs from the current point to the cursor.
		/// </summary>
		private WayPoint wayPointPreview = null;
		private FloorPlan plan = null;
		/// <summary>
		/// Floor plane through the plan (or world) origin, used for placing new points and moving
		/// the preview and dragged point; linePickReferPlane is the same plane lifted one unit
		/// along world Y, used for picking links and placing points inserted on them.
		/// </summary>
		private Plane referPlane;
		private bool dragWayPoint = false;
		/// <summary>
		/// Position of activeWP when the editing mode began, given to CmdMoveWayPoint as the start
		/// of the move.
		/// </summary>
		private Vector3 rawPos;
		private bool needUpdate = false;

		private Plane linePickReferPlane;
		private int editState;

		public static EditWayPointState Instance { get; private set; }
		/// <summary>
		/// Set true on enable and false on disable.
		/// </summary>
		public bool mouseCtrl = false;
		private bool showRename = false;

		void Awake()
		{
			// The last instance to wake becomes Instance.
			Instance = this;
			editState = STATE_DEFAULT;
		}

		void Start()
		{
			// The prefab is expected to carry a WayPoint script; the preview starts hidden until a
			// point becomes active.
			GameObject go = Object.Instantiate(WayPointManager.Instance.wayPointPreviewPrefab) as GameObject;
			wayPointPreview = go.GetComponent<WayPoint>();

			if ( wayPointPreview == null )
			{
				Debug.LogError("WayPointPreviewPrefab don't have WayPoint script. ");
			}

			ShowPreviewWayPoint(false);
		}

		void OnEnable()
		{
			if ( FloorPlan.current != null )
			{
				plan = FloorPlan.current;
				// The planes face the plan's up axis; without a current floor plan they fall back
				// to World.current, whose transform must then exist.
				referPlane = new Plane(plan.transform.up, plan.transform.position);
				linePickReferPlane = new Plane(plan.transform.up, plan.transform.position + new Vector3(0, 1, 0));
			}
			else
			{
				plan = null;
				referPlane = new Plane(World.current.transform.up, World.current.transform.position);
				linePickReferPlane = new Plane(World.current.transform.up, World.current.transform.position + new Vector3(0, 1, 0));
			}

			WayPointManager.Instance.ShowWayPoint(true);
			mouseCtrl = true;

			Selector.Instance.enabled = false;

			// Param must hold a boxed int here, otherwise the unboxing cast throws.
			editState = (int)StateManager.Instance.Param;

			// 进入编辑状态, 如果选中了一个点,激活这个点
			if ( editState == STATE_EDITPOINT && Selector.Instance.SelectedList.Count == 1 )
			{
				// Only a single selection activates a point; with none or several, activeWP stays
				// null and the drag code does nothing.
				activeWP = Selector.Instance.SelectedList[0].GetComponent<WayPoint>();
				rawPos = activeWP.transform.position;
			}
		}

		void OnDisable()
		{
			// Clears the per-session state and hands clicks back to Selector, which was disabled
			// on enable.
			activeWP = null;
			dragWayPoint = false;
			ShowPreviewWayPoint(false);
			mouseCtrl = false;
			PuttingCursor.Instance.Show(false);

			Selector.Instance.enabled = true;

			editState = STATE_NONE;
		}


		void Update()
		{
			// Here right-button release exits only while no point is active; the default mode also
			// checks it in CreateWayPointPath.
			if ( activeWP == null)
			{
				if ( Input.GetMouseButtonUp(1) )
				{
					StateManager.Instance.ChangeState("SelectState");
				}
			}
			else
			{
				// Spins the active point 200 degrees per second around its own Y axis, scaled by
				// frame time.
				activeWP.transform.Rotate(new Vector3(0, 200 * Time.deltaTime, 0));
			}

			// While the mouse is over any GUI element, no picking or clicking is handled, so UI
			// clicks never create or move points.
			if ( GUIManager.Instance.IsMouseOverAny() )
			{
				return;
			}

			switch (editState)
			{
				case STATE_DEFAULT:
				{
					CreateWayPointPath();
				}
				break;

				case STATE_EDITPOINT:
				{
					MoveWayPoint();
				}
				break;
			}
		}


		/// <summary>
		/// 获取鼠标转换过的点
		/// </summary>
		/// <returns>The cursor position.</returns>
		Vector3 GetCurorPos()
		{
			// Unprojects the mouse to a world point 100 units in front of the camera, used only to
			// place the cursor icon.
			return Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 100f));
		}


		/// <summary>
		/// 默认状态
		/// </summary>
		void CreateWayPointPath()
		{
			// The mask holds only the "WayPoint" layer; the hit object is a child whose parent
			// carries the WayPoint script.
			GameObject targetObj = Mouse.PickupObject(Input.mousePosition, Mathf.Infinity, 1 << LayerMask.NameToLayer("WayPoint"));
			WayEdge pickWayEdge = null;

			if ( targetObj )
			{
				// 拾取到路径点，显示放大镜，字符“+”
				PuttingCursor.Instance.Show(true, CursorType.MAGNET, GetCurorPos());
			}
			else
			{
				// 拾取到路径, 可插入路径点, 显示放大镜，线段
				Vector3 refPos = ( activeWP ? activeWP.transform.position : Vector3.zero );
				// Links are picked on the plane one unit above the floor, with the active point
				// (or origin) as fallback when the ray misses it.
				Vector3 pickPoint = MousePickPoint(refPos, linePickReferPlane);
				pickWayEdge = PickWayEdge(pickPoint, false);


				if ( pickWayEdge != null )
				{
					PuttingCursor.Instance.Show(true, CursorType.MAGNET, GetCurorPos());
				}
				else
				{
					// 拾取不到任何点, 显示彩笔
					PuttingCursor.Instance.Show(true, CursorType.PEN, GetCurorPos());
				}

			}


			if ( Input.GetMouseButtonDown(0) )
			{
				if ( targetObj )
				{
					// 点击在路径点上
					WayPoint pickWayPoint = targetObj.transform.parent.GetComponent<WayPoint>();

					// Clicking the already active point does nothing; clicking another links the
					// active point to it and moves activity along, so consecutive clicks chain
					// points into a path.
					if ( activeWP == null )
					{
						// 可以创建路径
						activeWP = pickWayPoint;
						ShowPreviewWayPoint(true);
					}
					else
					{
						// 不相同创建边
						if ( activeWP != pickWayPoint )
						{
							CreateWayEdge(activeWP, pickWayPoint);
							activeWP = pickWayPoint;
							ShowPreviewWayPoint(true);
						}
					}

				}
				else
				{
					Vector3 refPos = ( activeWP ? activeWP.transform.position : Vector3.zero );
					Vector3 localPos; //  可能点击是世界坐标要转换为楼层坐标

					if ( pickWayEdge != null )  // 在导航线上插入点
					{
						localPos = MousePickPoint(refPos, linePickReferPlane);
						// Height is forced to zero before the point is converted into the local
						// space of the floor plan's parent, when there is a current floor plan.
						localPos.y = 0;
						Vector3 insertPos = ( FloorPlan.current != null ? FloorPlan.current.transform.parent.InverseTransformPoint(localPos) : localPos );
						WayPoint wp = InsertWayPoint(insertPos, pickWayEdge);
						activeWP = wp;
						ShowPreviewWayPoint(true);
					}
					else
					{
						// Plain clicks are placed on the floor plane itself, not on the raised
						// picking plane.
						localPos = MousePickPoint(refPos, referPlane);
						localPos.y = 0;
						Vector3 insertPos = ( FloorPlan.current != null ? FloorPlan.current.transform.parent.InverseTransformPoint(localPos) : localPos );
						// CreateNextWayPoint makes the new point active, so the next click
						// continues from it.
						CreateNextWayPoint(insertPos);
						ShowPreviewWayPoint(true);
					}
				}
			}


			if ( activeWP )
			{
				// The preview follows the cursor on the floor plane; if the ray misses the plane
				// it keeps the active point's height.
				Vector3 previewPos = MousePickPoint(activeWP.transform.position, referPlane);
				SetPreviewWayPointPositoin(previewPos);
			}


			if ( Input.GetMouseButtonUp(1) )
			{
				StateManager.Instance.ChangeState("SelectState");
			}

		}


		/// <summary>
		/// 编辑状态
		/// </summary>
		void MoveWayPoint()
		{
			// Dragging only moves the transform and redraws edges; nothing is recorded until the
			// button is released.
			if ( Input.GetMouseButton(0) && activeWP )
			{
				Vector3 newPos = MousePickPoint(activeWP.transform.position, referPlane);
				SetActiveWayPointPositoin(newPos);
			}


			if ( Input.GetMouseButtonUp(0) )
			{
				if (activeWP)
				{
					// The command receives both start and end positions while the point already
					// stands at the end.
					CommandManager.Instance.Execute(new CmdMoveWayPoint(activeWP, rawPos, activeWP.transform.position)); ;
				}


				// 需求：操作完一次导航点转换回选择状态，不能累积操作
				StateManager.Instance.ChangeState("SelectState");
			}
		}



		// 计算鼠标选择的点
		Vector3 MousePickPoint(Vector3 defPoint, Plane plane)
		{
			// When the ray misses the plane (parallel to it, or the plane behind the camera), x
			// and z come from the point 10000 units along the ray and y stays at defPoint's
			// height; e.g. defPoint (0,2,0) and a far point (500,-30,9000) give (500,2,9000).
			Vector3 pos = defPoint;
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			float distance;

			if ( plane.Raycast(ray, out distance) )
			{
				//投射焦点
				pos = ray.GetPoint(distance);
			}
			else
			{
				// 视线和平面平行
				Vector3 endPos = ray.GetPoint(10000);
				pos.x = endPos.x;
				pos.z = endPos.z;
			}
			return pos;
		}


		Vector3 LimitRange(Vector3 pos)
		{
			if ( plan == null )
			{
				return pos;
			}


			Vector3 newPos = pos;

			Vector3 listPos = Vector3.zero;

			float listSizeX = float.MaxValue;
			float listSizeZ = float.MaxValue;


			Vector3 min = new Vector3(-listSizeX, pos.y - 0.1f, -listSizeZ);
			Vector3 max = new Vector3(listSizeX, pos.y + 0.1f, listSizeZ);

			newPos.x = Mathf.Max(min.x, Mathf.Min(max.x, pos.x));
			newPos.y = Mathf.Max(min.y, Mathf.Min(max.y, pos.y));
			newPos.z = Mathf.Max(min.z, Mathf.Min(max.z, pos.z));


			float k = ( pos.z - listPos.z ) / ( pos.x - listPos.x );
			float b = listPos.z - k * listPos.x;


			if ( newPos.x != pos.x )
			{
				float newZ = k * newPos.x + b;

				if ( newZ > min.z && newZ < max.z )
				{
					newPos.z = newZ;
					return newPos;
				}
			}


			if ( newPos.z != pos.z )
			{
				float newX = ( newPos.z - b ) / k;

				if ( newX > min.x && newX < max.x )
				{
					newPos.x = newX;
					return newPos;
				}
			}


			return newPos;
		}


		/// <summary>
		/// 创建路径节点
		/// </summary>
		/// <returns>The way point.</returns>
		WayPoint CreateWayPoint(Vector3 pos)
		{
			// The shorter overloads fill in the default name from WayPointManager and pass no in
			// or out links.
			return CreateWayPoint(WayPointManager.Instance.DefWayPointName, pos );
		}

		WayPoint CreateWayPoint(string title, Vector3 pos)
		{
			return CreateWayPoint(title, pos, null, null);
		}

		/// <summary>
		/// 创建路径节点
		/// </summary>
		/// <returns>The way point.</returns>
		/// <param name="title">Title.</param>
		/// <param name="pos">Position.</param>
		/// <param name="inPt">In point.</param>
		/// <param name="outPt">Out point.</param>
		WayPoint CreateWayPoint(string title, Vector3 pos, WayPoint inPt, WayPoint outPt)
		{
			// The command builds the point on the current plan; its result becomes activeWP, is
			// added to Selector's candidates and is selected, so the new point is also the
			// selection.
			CmdCreateWayPoint cmd = new CmdCreateWayPoint(title, pos, inPt, outPt, plan);
			CommandManager.Instance.Execute(cmd);
			WayPoint wp = cmd.GetResult();

			activeWP = wp;

			Selector.Instance.AddCandidate(wp);
			Selector.Instance.Reselect(wp);

			return wp;
		}

		// 在activePt 后创建路径节点
		WayPoint CreateNextWayPoint(Vector3 pos)
		{
			WayPoint wp = null;

			if ( activeWP )
			{
				// Passing activeWP as the in point links the new point after it; with no active
				// point a standalone point is made.
				wp = CreateWayPoint(WayPointManager.Instance.DefWayPointName, pos, activeWP, null);

			}
			else
			{
				wp = CreateWayPoint(pos);
			}

			return wp;
		}



		/// <summary>
		/// 插入路径节点
		/// </summary>
		WayPoint InsertWayPoint(Vector3 pos, WayEdge edge)
		{
			// Like CreateWayPoint, but the command also gets the picked link and activeWP; the
			// inserted point becomes active and selected.
			CmdInsertWayPoint cmd = new CmdInsertWayPoint(WayPointManager.Instance.DefWayPointName, pos, edge, activeWP, plan);
			CommandManager.Instance.Execute(cmd);
			WayPoint wp = cmd.GetResult();

			activeWP = wp;

			Selector.Instance.AddCandidate(wp);
			Selector.Instance.Reselect(wp);

			return wp;
		}


		void DeleteWayPoint(WayPoint wp)
		{
			CommandManager.Instance.Execute(new CmdDeleteWayPoint(wp, plan));
		}


		void CreateWayEdge(WayPoint startPt, WayPoint endPt)
		{
			CommandManager.Instance.Execute(new CmdCreateWayEdge(startPt, endPt));
		}


		void DeleteActiveWayEdge()
		{
			if ( activeWE != null )
			{
				CommandManager.Instance.Execute(new CmdDeleteWayEdge(activeWE));
			}
		}


		/// <summary>
		/// 激活路径点
		/// </summary>
		void SetActiveWayPointPositoin(Vector3 pos)
		{
			if ( activeWP )
			{
				activeWP.transform.position = pos;
				// ResetEdgeRender follows each move so attached edges stay joined to the point.
				activeWP.ResetEdgeRender(1);
			}
		}



		/// <summary>
		/// 预览路径
		/// </summary>
		void ShowPreviewWayPoint(bool show)
		{
			// Whenever the preview is shown with an active point, its links are cleared and
			// rebuilt to that point, so calling this after activeWP changes retargets the preview
			// edge.
			wayPointPreview.gameObject.SetActive(show);

			if ( activeWP && wayPointPreview.gameObject.activeSelf )
			{
				wayPointPreview.Clear(false, false);
				wayPointPreview.AddOutPoint(activeWP);
			}
		}


		/// <summary>
		/// 预览路径点
		/// </summary>
		void SetPreviewWayPointPositoin(Vector3 pos)
		{
			wayPointPreview.gameObject.transform.position = pos;
			wayPointPreview.ResetEdgeRender(0);
		}



		/// <summary>
		/// 拾取导航线
		/// </summary>
		/// <returns>The way edge.</returns>
		/// <param name="pos">Position.</param>
		/// <param name="setActive">If set to <c>true</c> set active.</param>
		WayEdge PickWayEdge(Vector3 pos, bool setActive)
		{
			List<WayPoint> list = WayPointManager.Instance.wayPoints;

			WayEdge rs = null;

			for ( int i = 0 ; i < list.Count ; i ++ )
			{
				for ( int j = 0 ; j < list[i].outPts.Count ; j ++ )
				{
					// outPts holds identifiers resolved through ObjectManager; each link is
					// wrapped in a temporary WayEdge only for the hit test.
					WayPoint toPoint = ObjectManager.Instance.FindObject<WayPoint>(list[i].outPts[j]);

					WayEdge edge = new WayEdge(list[i], toPoint);

					// The first link containing the point wins and later overlapping links are not
					// tested; with no match the result is null and, if setActive, activeWE is
					// cleared.
					if ( edge.PointOnLine(pos) )
					{
						rs = edge;

						if ( setActive )
						{
							activeWE = rs;
						}

						return rs;
					}

				}
			}

			if ( setActive )
			{
				activeWE = null;
			}
			return rs;
		}



		/// <summary>
		/// 删除导航点
		/// </summary>
		public void DestroyAllWayPoint()
		{
			// Destroys each point's GameObject and empties the manager's list directly, without
			// going through CommandManager.
			List<WayPoint> list = WayPointManager.Instance.wayPoints;

			for ( int i = 0 ; i < list.Count ; i ++ )
			{
				DestroyObject(list[i].gameObject);
			}

			list.Clear();
		}
	}
}
