using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// What the view does while one object (the world, a building, a floor plan or a room) is
    /// entered. LevelManager calls OnEnter and OnLeave when the entered object changes, OnUpdate
    /// every frame, and OnClick / OnDoubleClick with the mouse button for clicks away from the
    /// panels. A level decides which object a ray hit stands for: QueryPickObj for hovering,
    /// QuerySelectObj for selecting.
    /// </summary>
    public class ObjLevel
    {
        /// <summary>
        /// The object this level was entered with; null while the level is not current.
        /// </summary>
        protected BaseObject enteredBaseObj;

        /// <summary>
        /// The object under the mouse, as UpdatePickPos last found it.
        /// </summary>
        protected BaseObject pickedBaseObj;

        /// <summary>
        /// The world point under the mouse at the last UpdatePickPos.
        /// </summary>
        protected Vector3 pickedPos;

        public ObjLevel()
        {
        }

        /// <summary>
        /// The level manager that switches between the levels.
        /// </summary>
        protected LevelManager manager
        {
            get { return LevelManager.Instance; }
        }

        /// <summary>
        /// The orbit camera on the main camera, which the levels fly to their views.
        /// </summary>
        protected OrbitCamera orbit
        {
            get
            {
                if (OrbitCamera.Instance != null)
                {
                    return OrbitCamera.Instance;
                }
                return Global.mainCamera != null ? Global.mainCamera.GetComponent<OrbitCamera>() : null;
            }
        }

        /// <summary>
        /// True in the editor's scene, false in the viewer.
        /// </summary>
        protected bool isEditing
        {
            get { return BaseApp.Instance != null && BaseApp.Instance.IsEditing; }
        }

        public BaseObject EnteredBaseObj
        {
            get { return enteredBaseObj; }
        }

        public BaseObject PickedBaseObj
        {
            get { return pickedBaseObj; }
        }

        public virtual void OnEnter(BaseObject obj)
        {
            enteredBaseObj = obj;
            pickedBaseObj = null;
        }

        public virtual void OnLeave()
        {
            enteredBaseObj = null;
            pickedBaseObj = null;
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void OnClick(int index)
        {
        }

        public virtual void OnDoubleClick(int index)
        {
        }

        /// <summary>
        /// The nearest pickable scene object at or above trans.
        /// </summary>
        public virtual BaseObject QueryPickObj(Transform trans)
        {
            return FindUp(trans, false);
        }

        /// <summary>
        /// The nearest selection candidate at or above trans.
        /// </summary>
        public virtual BaseObject QuerySelectObj(Transform trans)
        {
            return FindUp(trans, true);
        }

        private static BaseObject FindUp(Transform trans, bool candidateOnly)
        {
            while (trans != null)
            {
                BaseObject obj = trans.GetComponent<BaseObject>();
                if (obj != null && (!candidateOnly || obj.IsCandidated) && obj.PickEnabled)
                {
                    return obj;
                }
                trans = trans.parent;
            }
            return null;
        }

        /// <summary>
        /// Makes the objects of plan selectable (see Util.AddFloorPlanCandidate).
        /// </summary>
        protected void AddFloorPlanCandidate(FloorPlan plan)
        {
            Util.AddFloorPlanCandidate(plan);
        }

        /// <summary>
        /// Hides the ground while the entered floor lies below it (a basement, under y = -1, as
        /// the screenshots name floors), so the ground does not cover it; shows it otherwise.
        /// </summary>
        protected void CheckUnderGround()
        {
            if (Ground.Instance == null)
            {
                return;
            }
            bool underGround = manager != null && manager.InPlanOfBuilding && FloorPlan.current != null
                && FloorPlan.current.transform.position.y < -1f;
            Ground.Instance.gameObject.SetActive(!underGround);
        }

        /// <summary>
        /// Finds the object under the mouse: the first hit of the current pick ray that
        /// QueryPickObj turns into an object. Nothing is picked while the mouse is over a panel.
        /// </summary>
        protected void UpdatePickPos()
        {
            pickedBaseObj = null;
            RaycastHit[] hits = null;
            if (PickManager.Instance != null)
            {
                hits = PickManager.Instance.RaycastResult;
            }
            else if (Global.mainCamera != null)
            {
                Ray ray = Global.mainCamera.ScreenPointToRay(Input.mousePosition);
                hits = Physics.RaycastAll(ray);
            }
            if (hits == null)
            {
                return;
            }
            float best = float.MaxValue;
            for (int i = 0; i < hits.Length; i++)
            {
                if (hits[i].transform == null || hits[i].distance >= best)
                {
                    continue;
                }
                BaseObject obj = QueryPickObj(hits[i].transform);
                if (obj != null)
                {
                    best = hits[i].distance;
                    pickedBaseObj = obj;
                    pickedPos = hits[i].point;
                }
            }
        }
    }
}
