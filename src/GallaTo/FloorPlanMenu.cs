/*
 * Context menu for a selected floor plan in the current building, turning button clicks into
 * CommandManager commands so each edit can be undone. Show stores the plan, and every click
 * handler reads it from there, so the handlers rely on Show(true, plan) having run first. Copy and
 * New are throttled by a timer: Update advances it, and each successful copy or creation resets
 * it. Both also wrap several commands in one Begin/Commit group. Up and Down move the plan one
 * slot in the building's plan list, and Delete chooses a command based on the plan's place in the
 * stack and the number of plans.
 */
using UnityEngine;
using System;
using Dranonor;
using UnityEngine.UI;

namespace GallaTo {
    public class FloorPlanMenu : BaseMenu {
        FloorPlan floorPlan;
        /// <summary>
        /// Seconds since the last copy or creation. Copy and New act only once this exceeds
        /// delayClonePlanMax.
        /// </summary>
        float delayClonePlan = 0.0f;
        float delayClonePlanMax = 0.5f;

        public FloorPlanMenu() : base() { }

        protected override void Init() {
            base.Init();
            this.menuTag = "FloorPlan";
        }

        public override bool Show(bool show, BaseObject obj) {
            base.Show(show, obj);
            this.show = show;
            if (show) {
                // An object that is not a FloorPlan leaves the field null and only logs an error;
                // the method still returns show.
                this.floorPlan = obj as FloorPlan;
                if (this.floorPlan == null) {
                    Debug.LogError("floorPlan == null");
                }
            } else {
                this.floorPlan = null;
            }

            return show;
        }

        public override Vector3 GetWorldPos() {
            if (this.floorPlan == null) {
                return base.GetWorldPos();
            }

            // With a plan set, the menu anchors at the base class's click position, with
            // Vector3.zero passed as the argument.
            return this.GetClickPos(Vector3.zero);
        }

        void Start() {

        }

        void Update() {
            // Stops adding once the timer reaches ten times the limit (5 s with the 0.5 s
            // default), so the value stays bounded while idle and still passes the throttle check.
            if (this.delayClonePlan < this.delayClonePlanMax * 10) {
                this.delayClonePlan += Time.deltaTime;//For delay check overflow
            }
        }

        public void OnClickEntry() {
            CommandManager.Instance.Execute(new CmdChangeObjectLevel(floorPlan));
        }

        public void OnClickCopy() {
            // Ignored while the command manager reports an uncommitted group, so a click cannot
            // start a group inside another.
            if (!CommandManager.Instance.IsCommitted()) {
                return;
            }

            FloorPlan plan = this.floorPlan;
            if (plan.IsEmpty()) {
                PromptPanel.Instance.ShowInfo(Language.get("本层无对象可以复制"), 1);
            } else if (this.delayClonePlan > this.delayClonePlanMax) {
                CommandManager.Instance.Begin("Clone FloorPlan");
                // The index is read before cloning, so index + 1 is the slot directly above the
                // source plan.
                int index = Building.current.planList.IndexOf(plan);

                var parentBuilding = (Building.current as Building);
                // The clone starts at the top of the current stack: highest offset plus the top
                // plan's height. For example, a highest offset of 6 and a top height of 3 give 9.
                float toffset = parentBuilding.GetHeightestOffset() + parentBuilding.GetTopPlan().Height;
                CmdCloneFloorPlan cmd = new CmdCloneFloorPlan(Building.current as Building, toffset, plan);
                // Executed directly and then pushed, so the clone exists and GetResult returns it
                // before the level-change command is built from it.
                cmd.Execute();
                FloorPlan newPlan = cmd.GetResult();
                CommandManager.Instance.Push(cmd);
                CommandManager.Instance.Execute(new CmdAdjustFloorPlanLevel(newPlan, index + 1));
                CommandManager.Instance.Commit();

                this.delayClonePlan = 0;
            }
        }

        public void OnClickNew() {
            if (!CommandManager.Instance.IsCommitted()) {
                return;
            }

            if (this.delayClonePlan > this.delayClonePlanMax) {
                Building parentBuilding = Building.current as Building;
                // An empty building starts the new plan at offset 0; otherwise it starts at the
                // stack top, as in OnClickCopy.
                float toffset = 0;
                if (parentBuilding.planList.Count > 0) {
                    toffset = parentBuilding.GetHeightestOffset() + parentBuilding.GetTopPlan().Height;
                }

                CommandManager.Instance.Begin("New FloorPlan");
                // If the menu's plan is not in the list, IndexOf gives -1 and the new plan goes to
                // slot 0.
                int index = Building.current.planList.IndexOf(this.floorPlan);
                CmdCreateFloorPlan cmd = new CmdCreateFloorPlan(Language.get("新楼层"), toffset, parentBuilding);
                CommandManager.Instance.Execute(cmd);
                FloorPlan newPlan = cmd.GetResult();
                CommandManager.Instance.Execute(new CmdAdjustFloorPlanLevel(newPlan, index + 1));
                CommandManager.Instance.Commit();
                this.delayClonePlan = 0;
            }
        }

        public void OnClickUp() {
            Building planContainer = this.floorPlan.ParentObject as Building;
            int index = planContainer.planList.IndexOf(floorPlan);
            // Example: with three plans and this one at index 2, index becomes 3, which is beyond
            // Count - 1 = 2, so nothing happens.
            index++;
            if (index > planContainer.planList.Count - 1) {
                return;
            }

            CommandManager.Instance.Execute(new CmdAdjustFloorPlanLevel(floorPlan, index));
        }

        public void OnClickDown() {
            Building planContainer = this.floorPlan.ParentObject as Building;
            int index = planContainer.planList.IndexOf(floorPlan);
            // At the bottom (index 0) the step gives -1 and the click is ignored.
            index--;
            if (index < 0) {
                return;
            }

            CommandManager.Instance.Execute(new CmdAdjustFloorPlanLevel(floorPlan, index));
        }

        public void OnClickDelete() {
            if (!CommandManager.Instance.IsCommitted()) {
                return;
            }

            // Acts only when the plan's parent carries the tag named after the Building type.
            if (this.floorPlan.ParentObject.CompareTag(typeof(Building).Name)) {
                Building planContainer = this.floorPlan.ParentObject as Building;
                FloorPlan delPlan = this.floorPlan;
                int count = planContainer.planList.Count;
                FloorPlan topPlan = planContainer.GetTopPlan() as FloorPlan;
                // There are three cases. The top plan of several is destroyed inside a named
                // group. A building's only plan goes through CmdClearFloorPlan instead of a
                // destroy command. Any other plan goes through CmdDestroyFloorPlan. A single plan
                // is also the top one, but the count > 1 test sends it to the second case.
                if (delPlan.ID == topPlan.ID && count > 1) {
                    FloorPlan prevPlan = planContainer.FindPrevPlan(delPlan) as FloorPlan;
                    CommandManager.Instance.Begin("Destroy Plan");
                    CommandManager.Instance.Execute(new CmdDestroyObject(delPlan));
                    CommandManager.Instance.Commit();
                } else if (count == 1) {
                    CommandManager.Instance.Execute(new CmdClearFloorPlan(delPlan));
                } else {
                    CommandManager.Instance.Execute(new CmdDestroyFloorPlan(delPlan));
                }
            }
        }
    }
}
