using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Dranonor
{
    /// <summary>
    /// The editor's selection mode, the state the tools return to. Each frame it picks the object
    /// under the cursor, hands a drag of a selected object to the matching move state, records
    /// selection changes as undo commands, deletes the selection on Delete and fills the hover
    /// tooltip. While showHandle is set the transform handle of the selection takes the mouse
    /// first.
    /// </summary>
    public class SelectState : MonoBehaviour
    {
        public static SelectState Instance { get; private set; }

        public bool showHandle;

        public bool Pause { get; set; }

        private Selector selector;
        private GameObject pickedObj;
        private GameObject mouseDownObj;
        private Vector3 pickedPos = Vector3.zero;
        private List<GameObject> pickedObjList = new List<GameObject>();
        private List<Vector3> pickedPosList = new List<Vector3>();

        void Awake()
        {
            Instance = this;
            showHandle = false;
        }

        /// <summary>
        /// The snapshot gives the first mouse-up a baseline equal to the selection on entry.
        /// </summary>
        void OnEnable()
        {
            selector = Selector.Instance;
            selector.enabled = true;
            selector.HasDirty = true;
            selector.Snapshot();
        }

        void OnDisable()
        {
            showHandle = false;
            mouseDownObj = null;
            if (BaseApp.Instance != null)
            {
                BaseApp.Instance.SetCtrlHandleTargets(new List<BaseObject>());
            }
        }

        void Update()
        {
            if (Pause)
            {
                return;
            }
            if (selector.delayUpdateTime > 0f)
            {
                return;
            }

            bool overUI = GUIManager.Instance.IsMouseOverAny();
            if (!overUI)
            {
                overUI = BaseApp.Instance.OnMeasureUI();
            }
            int count = selector.SelectedList.Count;

            if (showHandle)
            {
                BaseApp.Instance.SetCtrlHandleTargets(selector.SelectedList);
                // While the handle is being dragged it owns the mouse.
                if (!BaseApp.Instance.CtrlHandleUpdateProcess())
                {
                    selector.enabled = false;
                    return;
                }
            }
            selector.enabled = true;

            if (!GUIManager.Instance.IsInputingText())
            {
                if (Input.GetKeyDown(KeyCode.V))
                {
                    ChangeStateIfRegistered("AbsorbState", null);
                    return;
                }
                if (Input.GetKeyDown(KeyCode.B))
                {
                    ChangeStateIfRegistered("MeasureState", new LineDrawParam(RuleLineType.Distance));
                    return;
                }
            }

            Pick();

            bool mouseMoved = Input.GetAxis("Mouse X") != 0f || Input.GetAxis("Mouse Y") != 0f;
            if (Input.GetMouseButtonDown(0))
            {
                mouseDownObj = overUI ? null : pickedObj;
            }
            // A drag of a selected object, begun on it and not over the panels, moves it.
            if (!overUI && Input.GetMouseButton(0) && mouseMoved && pickedObj != null
                && pickedObj == mouseDownObj && !selector.drawRectangle)
            {
                BaseObject bo = pickedObj.GetComponent<BaseObject>();
                if (bo != null && selector.IsSelected(bo))
                {
                    mouseDownObj = null;
                    if (ChangeDragState(bo))
                    {
                        return;
                    }
                }
            }
            if (overUI)
            {
                mouseDownObj = null;
            }

            if (Input.GetMouseButtonUp(0) && !overUI && selector.CompareSnapshot())
            {
                CommandManager.Instance.Push(new CmdChangeSelection(selector.SnapSelection, selector.SelectedList));
                selector.Snapshot();
            }

            // Rooms and their floors are not deleted from here.
            if (GUIUtility.hotControl == 0 && Input.GetKeyUp(KeyCode.Delete) && count > 0 && !GUIManager.Instance.IsInputingText())
            {
                bool canDelete = true;
                if (count == 1)
                {
                    int cls = selector.SelectedList[0].ClsID;
                    canDelete = cls != 11 && cls != 12 && cls != 13 && cls != 40;
                }
                if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
                {
                    canDelete = false;
                }
                if (canDelete)
                {
                    BaseApp.Instance.DestroySelectionByCmd();
                }
            }

            UpdateTooltip();
        }

        private bool ChangeStateIfRegistered(string stateName, object param)
        {
            if (StateManager.Instance.GetState(stateName) == null)
            {
                return false;
            }
            StateManager.Instance.ChangeState(stateName, param);
            return true;
        }

        /// <summary>
        /// A single selection goes to the move state of its class; several corners led by a corner
        /// move together; any other multi-selection moves as placements. False when there is no
        /// such state.
        /// </summary>
        private bool ChangeDragState(BaseObject dragged)
        {
            if (selector.IsSingleSelected())
            {
                BaseObject bo = selector.SelectedList[0];
                int cls = bo.ClsID;
                if (cls == 3 || cls == 4 || cls == 27 || cls == 25 || cls == 1)
                {
                    return ChangeStateIfRegistered("MovePlacementState", pickedPos);
                }
                if (cls == 10)
                {
                    return ChangeStateIfRegistered("EditDoorOrWinState", null);
                }
                if (bo is Wall)
                {
                    return ChangeStateIfRegistered("SelectMoveWallIconState", null);
                }
                if (bo is WallCorner)
                {
                    return ChangeStateIfRegistered("SelectMoveCornerIconState", null);
                }
                if (cls == 28 || cls == 31 || cls == 32)
                {
                    return ChangeStateIfRegistered("MoveCurveLineState", null);
                }
                if (cls == 29 || cls == 33)
                {
                    return ChangeStateIfRegistered("MoveCurveLinePointState", null);
                }
                if (cls == 15 || cls == 21 || cls == 24)
                {
                    return ChangeStateIfRegistered("MoveRouteState", null);
                }
                if (cls == 23)
                {
                    return ChangeStateIfRegistered("MoveRoutePointState", null);
                }
                if (cls == 17)
                {
                    return ChangeStateIfRegistered("MoveText3DState", null);
                }
                if (cls == 18)
                {
                    return ChangeStateIfRegistered("EditWayPointState", 1);
                }
                return false;
            }
            if (selector.SelectedList[0].ClsID == ObjectFactory.CLSID_WALLCORNER)
            {
                return ChangeStateIfRegistered("NewMoveMultiCornerByIconState", pickedPos);
            }
            return ChangeStateIfRegistered("MovePlacementState", pickedPos);
        }

        /// <summary>
        /// The nearest hit the current level makes a selectable object of; without a hit, the
        /// host of the placemark under the pointer. pickedPos keeps its old value when nothing is
        /// picked.
        /// </summary>
        private void Pick()
        {
            pickedObj = null;
            pickedObjList.Clear();
            pickedPosList.Clear();
            PickManager pm = PickManager.Instance;
            if (pm == null)
            {
                return;
            }
            RaycastHit[] hits = pm.RaycastResult;
            if (hits == null)
            {
                if (pm.PickedPlacemark != null)
                {
                    Placement host = pm.PickedPlacemark.GetHost();
                    if (host != null)
                    {
                        pickedObj = host.gameObject;
                        pickedPos = host.transform.position;
                    }
                }
                return;
            }
            ObjLevel level = LevelManager.Instance.CurObjLevel;
            if (level == null)
            {
                return;
            }
            for (int i = 0; i < hits.Length; i++)
            {
                BaseObject bo = level.QuerySelectObj(hits[i].transform);
                if (bo != null)
                {
                    pickedObjList.Add(bo.gameObject);
                    pickedPosList.Add(hits[i].point);
                }
            }
            if (pickedObjList.Count == 0)
            {
                return;
            }
            pickedObj = pickedObjList[0];
            pickedPos = pickedPosList[0];

            // A door or window in a wall that was hit first is taken instead of the wall, so
            // openings can be picked through their wall.
            Wall wall = pickedObj.GetComponent<Wall>();
            if (wall != null)
            {
                for (int j = 1; j < pickedObjList.Count; j++)
                {
                    DoorOrWindow dw = pickedObjList[j].GetComponent<DoorOrWindow>();
                    if (dw != null && dw.AttachWall != null && dw.AttachWall.ID == wall.ID)
                    {
                        pickedObj = dw.gameObject;
                        pickedPos = pickedPosList[j];
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Name(UserID) of the unselected placement or group under the mouse, the name or the
        /// user id alone when only one is set.
        /// </summary>
        private void UpdateTooltip()
        {
            if (TooltipPanel.Instance == null)
            {
                return;
            }
            string text = string.Empty;
            BaseObject bo = pickedObj != null ? pickedObj.GetComponent<BaseObject>() : null;
            if (bo != null && !bo.IsSelected && (bo.ClsID == ObjectFactory.CLSID_PLACEMENT || bo.ClsID == ObjectFactory.CLSID_PLACEMENTGROUP || bo.ClsID == ObjectFactory.CLSID_FACADE))
            {
                if (!string.IsNullOrEmpty(bo.Name) && !string.IsNullOrEmpty(bo.UserID))
                {
                    text = bo.Name + "(" + bo.UserID + ")";
                }
                else if (!string.IsNullOrEmpty(bo.Name))
                {
                    text = bo.Name;
                }
                else if (!string.IsNullOrEmpty(bo.UserID))
                {
                    text = bo.UserID;
                }
            }
            TooltipPanel.Instance.Description = text;
        }
    }
}
