/*
 * Context menu for a selected floor plan. Show binds the plan when showing and clears it when
 * hiding. While a plan is bound, the menu is anchored at GetClickPos(Vector3.zero); otherwise it
 * uses the base position.
 */
using Dranonor;
using UnityEngine;

namespace QuameLor
{
    public class FloorPlanMenu : BaseMenu
    {
        private FloorPlan floorPlan;
        private float delayClonePlan   = 0f;
        private float delayClonePlanMax = 0.5f;

        protected override void Init()
        {
            base.Init();

            menuTag = "FloorPlan";
        }

        public override bool Show(bool show, BaseObject obj)
        {
            base.Show(show, obj);
            // Records the visibility state in the base menu's show field as well.
            this.show = show;

            if (show)
            {
                floorPlan = obj as FloorPlan;
                if (floorPlan == null)
                    Debug.LogError("floorPlan == null");
            }
            else
                floorPlan = null;

            return show;
        }

        public override Vector3 GetWorldPos()
        {
            if (floorPlan == null)
            {
                return base.GetWorldPos();
            }

            return GetClickPos(Vector3.zero);
        }

        void Start()
        {
        }

        void Update()
        {
        }

        public void OnClickEntry()
        {
        }

        public void OnClickCopy()
        {
        }

        public void OnClickNew()
        {
        }

        public void OnClickUp()
        {
        }

        public void OnClickDown()
        {
        }

        public void OnClickDelete()
        {
        }
    }
}
