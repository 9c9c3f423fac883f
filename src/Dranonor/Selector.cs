using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// The selection. Only candidates can be picked with the mouse; the current level fills the
    /// candidate set with the objects of the entered world, building, floor or room. A left click
    /// selects what the current level makes of the object under the mouse, a click on nothing
    /// clears the selection, and with MultiSelect (or Ctrl/Shift held) clicks add and remove
    /// instead. A left drag draws a rectangle, when EnableRectangle is on and the left button does
    /// not orbit the camera (or Shift is held), and selects the candidates inside it.
    /// OnChangeSelection is raised at each change, OnSelectedComplete once at the end of a frame in
    /// which the selection changed or HasDirty was set.
    /// </summary>
    public class Selector : MonoBehaviour
    {
        public static Selector Instance { get; private set; }

        public delegate void ChangeSelectionDelegate();
        public delegate void SingleClickObjectDelegate(BaseObject obj);

        public event ChangeSelectionDelegate OnSelectedComplete;
        public event ChangeSelectionDelegate OnChangeSelection;
        public event SingleClickObjectDelegate OnObjectSingleClick;

        public List<BaseObject> SelectedList = new List<BaseObject>();

        private List<BaseObject> snapSelection = new List<BaseObject>();
        public List<BaseObject> SnapSelection
        {
            get { return snapSelection; }
        }

        public bool EnableRectangle = true;
        public bool MultiSelect = false;
        /// <summary>
        /// Whether a rectangle also takes wall corners.
        /// </summary>
        public bool EnableMultiSelectCorner = false;
        /// <summary>
        /// Whether the selection follows the rectangle while it is drawn, instead of only when it
        /// is released.
        /// </summary>
        public bool EnalbeCheckRectangleUpdate = false;
        /// <summary>
        /// Most objects one rectangle selects; 0 or less for no limit.
        /// </summary>
        public int limitRectangleSelectNum = 0;
        /// <summary>
        /// Seconds during which the mouse is ignored, for a click that a panel has already used.
        /// </summary>
        public float delayUpdateTime = 0f;
        public bool Pause = false;
        /// <summary>
        /// Set when the selection or the selected objects changed, so OnSelectedComplete is raised
        /// at the end of the frame.
        /// </summary>
        public bool HasDirty = false;

        private bool isDrawRectangle;
        public bool drawRectangle
        {
            get { return isDrawRectangle; }
        }

        private List<BaseObject> candidateList = new List<BaseObject>();

        /// <summary>
        /// A press that moves less than this many pixels before release is a click.
        /// </summary>
        private const float ClickPixels = 5f;

        private bool pressing;
        private Vector3 pressPos;
        private Rect selectRect;
        private List<BaseObject> rectBaseSelection = new List<BaseObject>();
        private ObjectManager hookedManager;

        void Awake()
        {
            Instance = this;
            HookObjectManager();
        }

        void Start()
        {
            HookObjectManager();
        }

        void OnDestroy()
        {
            if (hookedManager != null)
            {
                hookedManager.OnDestroyObject -= OnDestroyObject;
            }
            if (Instance == this)
            {
                Instance = null;
            }
        }

        void OnDisable()
        {
            pressing = false;
            isDrawRectangle = false;
        }

        private void HookObjectManager()
        {
            if (hookedManager == null && ObjectManager.Instance != null)
            {
                hookedManager = ObjectManager.Instance;
                hookedManager.OnDestroyObject += OnDestroyObject;
            }
        }

        private void OnDestroyObject(BaseObject obj)
        {
            if (obj == null)
            {
                return;
            }
            candidateList.Remove(obj);
            snapSelection.Remove(obj);
            if (SelectedList.Remove(obj))
            {
                MarkChanged();
            }
        }

        #region Mouse
        void Update()
        {
            if (delayUpdateTime > 0f)
            {
                delayUpdateTime -= Time.deltaTime;
                pressing = false;
                isDrawRectangle = false;
                return;
            }
            if (Pause)
            {
                return;
            }

            bool overUI = GUIManager.Instance != null && GUIManager.Instance.IsMouseOverAny();
            Vector3 mouse = Input.mousePosition;

            if (Input.GetMouseButtonDown(0) && !overUI)
            {
                pressing = true;
                pressPos = mouse;
                rectBaseSelection.Clear();
                rectBaseSelection.AddRange(SelectedList);
            }

            if (pressing && Input.GetMouseButton(0) && !isDrawRectangle && CanDrawRectangle()
                && (mouse - pressPos).magnitude > ClickPixels)
            {
                isDrawRectangle = true;
            }

            if (isDrawRectangle)
            {
                selectRect = MakeRect(pressPos, mouse);
                if (EnalbeCheckRectangleUpdate)
                {
                    RectSelect(selectRect);
                }
            }

            if (Input.GetMouseButtonUp(0) && pressing)
            {
                pressing = false;
                if (isDrawRectangle)
                {
                    RectSelect(MakeRect(pressPos, mouse));
                    isDrawRectangle = false;
                    HasDirty = true;
                }
                else if (!overUI && (mouse - pressPos).magnitude <= ClickPixels
                    && (OrbitCamera.Instance == null || !OrbitCamera.Instance.isControlling))
                {
                    ClickSelect();
                }
            }
        }

        void LateUpdate()
        {
            if (HasDirty)
            {
                HasDirty = false;
                if (OnSelectedComplete != null)
                {
                    OnSelectedComplete();
                }
            }
        }

        private bool CanDrawRectangle()
        {
            if (!EnableRectangle)
            {
                return false;
            }
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            return shift || OrbitCamera.Instance == null || !OrbitCamera.Instance.enableLBInput;
        }

        private bool IsAdditive()
        {
            return MultiSelect || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)
                || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        }

        private static Rect MakeRect(Vector3 a, Vector3 b)
        {
            float xMin = Mathf.Min(a.x, b.x);
            float yMin = Mathf.Min(a.y, b.y);
            return new Rect(xMin, yMin, Mathf.Abs(a.x - b.x), Mathf.Abs(a.y - b.y));
        }

        /// <summary>
        /// The first hit under the mouse, nearest first, that the current level turns into a
        /// selectable candidate; without a hit, the host of the placemark under the mouse.
        /// </summary>
        private BaseObject PickSelectObj()
        {
            PickManager pm = PickManager.Instance;
            if (pm == null)
            {
                return null;
            }
            RaycastHit[] hits = pm.RaycastResult;
            if (hits != null)
            {
                ObjLevel level = LevelManager.Instance != null ? LevelManager.Instance.CurObjLevel : null;
                for (int i = 0; i < hits.Length; i++)
                {
                    BaseObject obj = level != null ? level.QuerySelectObj(hits[i].transform) : FindCandidate(hits[i].transform);
                    if (obj != null)
                    {
                        return obj;
                    }
                }
                return null;
            }
            if (pm.PickedPlacemark != null)
            {
                Placement host = pm.PickedPlacemark.GetHost();
                if (host != null && host.IsCandidated && host.PickEnabled)
                {
                    return host;
                }
            }
            return null;
        }

        private BaseObject FindCandidate(Transform trans)
        {
            while (trans != null)
            {
                BaseObject obj = trans.GetComponent<BaseObject>();
                if (obj != null && obj.IsCandidated && obj.PickEnabled)
                {
                    return obj;
                }
                trans = trans.parent;
            }
            return null;
        }

        private void ClickSelect()
        {
            BaseObject obj = PickSelectObj();
            bool additive = IsAdditive();
            if (obj != null)
            {
                if (additive)
                {
                    if (IsSelected(obj))
                    {
                        Unselect(obj);
                    }
                    else
                    {
                        Select(obj);
                    }
                }
                else if (!(SelectedList.Count == 1 && SelectedList[0] == obj))
                {
                    ClearSelection();
                    Select(obj);
                }
                if (OnObjectSingleClick != null)
                {
                    OnObjectSingleClick(obj);
                }
            }
            else if (!additive && SelectedList.Count > 0)
            {
                ClearSelection();
            }
            HasDirty = true;
        }

        /// <summary>
        /// Candidates whose bounds centre is on screen inside rect. With MultiSelect or Ctrl they
        /// join the selection held when the drag began; otherwise they replace it.
        /// </summary>
        private void RectSelect(Rect rect)
        {
            Camera cam = Camera.main;
            if (cam == null)
            {
                return;
            }
            List<BaseObject> inside = new List<BaseObject>();
            for (int i = 0; i < candidateList.Count; i++)
            {
                BaseObject obj = candidateList[i];
                if (obj == null || !obj.PickEnabled || !obj.IsShown || !obj.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (!EnableMultiSelectCorner && obj is WallCorner)
                {
                    continue;
                }
                Bounds b = ObjectUtil.CalculateBounds(obj.gameObject);
                Vector3 screen = cam.WorldToScreenPoint(b.center);
                if (screen.z > 0f && rect.Contains(new Vector2(screen.x, screen.y)))
                {
                    inside.Add(obj);
                    if (limitRectangleSelectNum > 0 && inside.Count >= limitRectangleSelectNum)
                    {
                        break;
                    }
                }
            }

            // Shift may be what started the rectangle, so only Ctrl (or MultiSelect) adds here.
            bool additive = MultiSelect || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            List<BaseObject> result = new List<BaseObject>();
            if (additive)
            {
                result.AddRange(rectBaseSelection);
            }
            for (int i = 0; i < inside.Count; i++)
            {
                if (!result.Contains(inside[i]))
                {
                    result.Add(inside[i]);
                }
            }
            if (!SameObjects(result, SelectedList))
            {
                ClearSelection();
                SelectList(result);
            }
        }
        #endregion

        #region Selection
        private void MarkChanged()
        {
            HasDirty = true;
            if (OnChangeSelection != null)
            {
                OnChangeSelection();
            }
        }

        public bool IsSelected(BaseObject obj)
        {
            return obj != null && SelectedList.Contains(obj);
        }

        public bool IsSingleSelected()
        {
            return SelectedList.Count == 1;
        }

        public void Select(BaseObject obj)
        {
            if (obj == null || SelectedList.Contains(obj))
            {
                return;
            }
            SelectedList.Add(obj);
            obj.OnSelect();
            MarkChanged();
            EventManager.Instance.FireEvent(obj, EventType.AddToSelection, null);
        }

        public void SelectList(List<BaseObject> objs)
        {
            if (objs == null)
            {
                return;
            }
            List<BaseObject> added = new List<BaseObject>();
            for (int i = 0; i < objs.Count; i++)
            {
                BaseObject obj = objs[i];
                if (obj == null || SelectedList.Contains(obj))
                {
                    continue;
                }
                SelectedList.Add(obj);
                obj.OnSelect();
                added.Add(obj);
            }
            if (added.Count > 0)
            {
                MarkChanged();
                EventManager.Instance.FireEvent(null, EventType.AddListToSelection, null);
            }
        }

        public void Unselect(BaseObject obj)
        {
            if (obj == null || !SelectedList.Remove(obj))
            {
                return;
            }
            obj.OnDeselect();
            MarkChanged();
            EventManager.Instance.FireEvent(obj, EventType.RemoveFromSelection, null);
        }

        /// <summary>
        /// Leaves obj the only selected object.
        /// </summary>
        public void Reselect(BaseObject obj)
        {
            ClearSelection();
            Select(obj);
        }

        /// <summary>
        /// Reselects the object trans belongs to: the nearest object on it or above it.
        /// </summary>
        public void Reselect(Transform trans)
        {
            BaseObject obj = null;
            while (trans != null && obj == null)
            {
                obj = trans.GetComponent<BaseObject>();
                trans = trans.parent;
            }
            Reselect(obj);
        }

        public void ClearSelection()
        {
            if (SelectedList.Count == 0)
            {
                return;
            }
            List<BaseObject> old = new List<BaseObject>(SelectedList);
            SelectedList.Clear();
            for (int i = 0; i < old.Count; i++)
            {
                if (old[i] != null)
                {
                    old[i].OnDeselect();
                }
            }
            MarkChanged();
        }
        #endregion

        #region Candidate
        public void AddCandidate(BaseObject obj)
        {
            if (obj == null)
            {
                return;
            }
            obj.IsCandidated = true;
            if (!candidateList.Contains(obj))
            {
                candidateList.Add(obj);
            }
        }

        public void AddCandidateList(List<BaseObject> objs)
        {
            if (objs == null)
            {
                return;
            }
            for (int i = 0; i < objs.Count; i++)
            {
                AddCandidate(objs[i]);
            }
        }

        public void RemoveCandidate(BaseObject obj)
        {
            if (obj == null)
            {
                return;
            }
            obj.IsCandidated = false;
            candidateList.Remove(obj);
        }

        public void ClearCandidate()
        {
            for (int i = 0; i < candidateList.Count; i++)
            {
                if (candidateList[i] != null)
                {
                    candidateList[i].IsCandidated = false;
                }
            }
            candidateList.Clear();
        }

        public bool IsCandidate(BaseObject obj)
        {
            return obj != null && obj.IsCandidated;
        }

        /// <summary>
        /// Whether the object on trans itself is a candidate.
        /// </summary>
        public bool IsCandidate(Transform trans)
        {
            if (trans == null)
            {
                return false;
            }
            return IsCandidate(trans.GetComponent<BaseObject>());
        }
        #endregion

        #region Snapshot
        /// <summary>
        /// Keeps a copy of the selection, which CompareSnapshot and SnapSelection refer to.
        /// </summary>
        public void Snapshot()
        {
            snapSelection = new List<BaseObject>(SelectedList);
        }

        /// <summary>
        /// True when the selection differs from the snapshot, order aside.
        /// </summary>
        public bool CompareSnapshot()
        {
            return !SameObjects(snapSelection, SelectedList);
        }

        private static bool SameObjects(List<BaseObject> a, List<BaseObject> b)
        {
            if (a.Count != b.Count)
            {
                return false;
            }
            HashSet<BaseObject> set = new HashSet<BaseObject>(a);
            for (int i = 0; i < b.Count; i++)
            {
                if (!set.Contains(b[i]))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region Bounds
        /// <summary>
        /// Box around the renderers of the selected objects; an object without renderers counts
        /// by its position. Zero-sized at the origin for an empty selection.
        /// </summary>
        public Bounds _CalculateSelectedBounds()
        {
            bool found = false;
            Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
            for (int i = 0; i < SelectedList.Count; i++)
            {
                BaseObject obj = SelectedList[i];
                if (obj == null)
                {
                    continue;
                }
                Bounds b = ObjectUtil.CalculateBounds(obj.gameObject);
                if (!found)
                {
                    bounds = b;
                    found = true;
                }
                else
                {
                    bounds.Encapsulate(b);
                }
            }
            return bounds;
        }

        /// <summary>
        /// As _CalculateSelectedBounds, but an empty selection gives the box of the current
        /// level's object, so framing it still shows something.
        /// </summary>
        public Bounds CalculateSelectedBounds()
        {
            if (SelectedList.Count == 0 && LevelManager.Instance != null && LevelManager.Instance.CurBaseObj != null)
            {
                return ObjectUtil.CalculateBounds(LevelManager.Instance.CurBaseObj.gameObject);
            }
            return _CalculateSelectedBounds();
        }

        public Vector3 CalculateSelectedBoundsCenter()
        {
            return CalculateSelectedBounds().center;
        }

        /// <summary>
        /// Mean position of the selected objects, the origin for none.
        /// </summary>
        public Vector3 CalculateSelectedCenter()
        {
            Vector3 center = Vector3.zero;
            int count = 0;
            for (int i = 0; i < SelectedList.Count; i++)
            {
                if (SelectedList[i] != null)
                {
                    center += SelectedList[i].transform.position;
                    count++;
                }
            }
            return count == 0 ? center : center / count;
        }
        #endregion
    }
}
