/*
 * A Unity base component that lets the user, while working on one floor plan of the current
 * building, see through to the building's other floor plans and pick one of them as the edit
 * target. Ctrl+Q cycles curPhase. From EXIT it pauses creating, shows every other plan with its
 * walls off at half transparency, and moves to SELECTINGPLAN. From either other phase it restores
 * those plans, points editPlan back to the current plan and returns to EXIT. While selecting,
 * SelectPlanUpdate highlights a hovered plan and takes a clicked one; CheckPointInWhichPlanUpdate
 * instead chooses the plan whose space holds a point. Start and Update are empty, so nothing here
 * runs unless its methods are called from elsewhere.
 */
using System.Collections.Generic;
using UnityEngine;
using Dranonor;

namespace GallaTo {
    public class DrawByAcrossFloorPlanBaseState : MonoBehaviour {
        /// <summary>
        /// Phases of picking another plan. EXIT is idle and is the starting value; HotKeyUpdate
        /// moves EXIT to SELECTINGPLAN and moves both other phases back to EXIT.
        /// </summary>
        protected enum SelectNewPlanPhase {
            SELECTINGPLAN = 1,
            ENTERNEWPLAN = 2,
            EXIT = 3
        }
        protected SelectNewPlanPhase curPhase = SelectNewPlanPhase.EXIT;
        /// <summary>
        /// Plan that drawing should target. SelectPlanUpdate or CheckPointInWhichPlanUpdate set it
        /// to the picked plan; it is reset to FloorPlan.current when selection is left or cleared.
        /// </summary>
        protected FloorPlan editPlan;
        /// <summary>
        /// Set when SELECTINGPLAN is entered, and cleared when a plan is clicked or the phase
        /// returns to EXIT.
        /// </summary>
        protected bool pauseCreating;
        /// <summary>
        /// Records whether Ctrl+W has hidden the current plan's wall, placement and room roots, so
        /// that RecoverCurrentPlan knows whether to turn them back on.
        /// </summary>
        protected bool isHideOrgPlan;
        /// <summary>
        /// Plan last revealed by CheckPointInWhichPlanUpdate, kept so it can be hidden when the
        /// point leaves it or moves into another plan.
        /// </summary>
        FloorPlan lastInsidePlan = null;
        /// <summary>
        /// Floor-plan object that SelectPlanUpdate currently highlights, kept so it can be
        /// deselected when the hover moves to something else.
        /// </summary>
        protected BaseObject lastPickedBaseObj = null;

        void Start() {

        }

        void Update() {

        }

        /// <summary>
        /// Returns the first plan in the building's list whose IsInSpace accepts the position, or
        /// null when none does. If plan spaces overlap, list order decides which one wins.
        /// </summary>
        protected FloorPlan GetBelongToPlan(Vector3 pos, Building bd) {
            for (int i = 0; i < bd.planList.Count; ++i) {
                FloorPlan plan = bd.planList[i] as FloorPlan;
                if (plan.IsInSpace(pos)) {
                    return plan;
                }
            }

            return null;
        }

        public void CheckPointInWhichPlanUpdate(Vector3 point) {
            // Does nothing when there is no current plan, or when the current plan's parent is the
            // world object.
            if (FloorPlan.current == null || FloorPlan.current.ParentObject.ClsID == ObjectFactory.CLSID_WORLD)
                return;
            var bd = Building.current as Building;
            var plan = GetBelongToPlan(point, bd) as FloorPlan;
            if (plan != null) {
                // The point is inside the current plan, so everything is left as is, including any
                // plan still shown from an earlier call.
                if (plan.ID.Equals(FloorPlan.current.ID))
                    return;
                if (lastInsidePlan != null) {
                    // Still inside the plan revealed on the last call, which is already shown and
                    // transparent, so the modifiers are not applied again.
                    if (lastInsidePlan.ID.Equals(plan.ID))
                        return;
                    lastInsidePlan.Show(false);
                    lastInsidePlan = null;
                }
                // Reveals the entered plan with its walls off at 0.5 transparency and makes it the
                // edit target. For example, moving the point from plan A into plan B hides A first
                // and then shows B.
                plan.Show(true);
                editPlan = plan;
                lastInsidePlan = plan;
                plan.wallRoot.gameObject.SetActive(false);
                SetPlanTransparent(plan);
            } else {
                // The point is outside every plan, so the plan revealed earlier is hidden;
                // editPlan keeps its last value.
                if (lastInsidePlan != null) {
                    lastInsidePlan.Show(false);
                    lastInsidePlan = null;
                }
            }
        }

        /// <summary>
        /// Undoes CheckPointInWhichPlanUpdate across the whole building. It clears the transparency
        /// modifiers, hides every plan except the current one, then points editPlan back to the
        /// current plan. FloorPlan.current must be set, because its ID is read inside the loop.
        /// </summary>
        public void ClearPointInWhichPlanUpdate() {
            if (Building.current == null)
                return;
            var bd = Building.current as Building;
            lastInsidePlan = null;
            for (int i = 0; i < bd.planList.Count; i++) {
                FloorPlan plan = bd.planList[i] as FloorPlan;
                if (plan.ID.Equals(FloorPlan.current.ID))
                    continue;
                RecoverPlanTransparent(plan);
                plan.Show(false);
            }
            editPlan = FloorPlan.current as FloorPlan;
        }

        /// <summary>
        /// Shows every other plan of the building with its walls and dump plane off at 0.5
        /// transparency, then hides the current plan's own dump plane; HotKeyUpdate calls it when
        /// entering SELECTINGPLAN.
        /// </summary>
        protected void SetOtherPlansTransparent() {
            if (Building.current == null)
                return;
            var bd = Building.current as Building;
            FloorPlan currPlan = FloorPlan.current as FloorPlan;
            for (int i = 0; i < bd.planList.Count; i++) {
                FloorPlan plan = bd.planList[i] as FloorPlan;
                if (plan.ID.Equals(currPlan.ID))
                    continue;
                plan.Show(true);
                plan.wallRoot.gameObject.SetActive(false);
                if (plan.DumpPlane)
                    plan.DumpPlane.SetActive(false);
                SetPlanTransparent(plan);
            }
            FloorPlan.current.DumpPlane.SetActive(false);
        }

        /// <summary>
        /// Reverses SetOtherPlansTransparent: turns walls back on, hides the other plans, clears
        /// their modifiers and switches the current plan's dump plane on again.
        /// </summary>
        protected void RecoverOtherPlansTransparent() {
            var bd = Building.current as Building;
            if (bd == null)
                return;
            FloorPlan currPlan = FloorPlan.current as FloorPlan;
            for (int i = 0; i < bd.planList.Count; i++) {
                FloorPlan plan = bd.planList[i] as FloorPlan;
                if (plan.ID.Equals(currPlan.ID))
                    continue;
                plan.wallRoot.gameObject.SetActive(true);
                plan.Show(false);
                RecoverPlanTransparent(plan);
            }
            FloorPlan.current.DumpPlane.SetActive(true);
        }

        /// <summary>
        /// Toggles only the plan's combined-wall, room and placement roots; wallRoot is left
        /// untouched.
        /// </summary>
        protected void ShowPlan(FloorPlan plan, bool flag) {
            plan.combineWallRoot.gameObject.SetActive(flag);
            plan.roomRoot.gameObject.SetActive(flag);
            plan.placementRoot.gameObject.SetActive(flag);
        }

        /// <summary>
        /// Transparency goes through three modifiers, each named by its kind plus the plan ID, for
        /// example "setPlanTransparent_" + ID. Each plan therefore gets its own set, and later
        /// calls reuse the modifiers they find instead of creating new ones.
        /// </summary>
        protected void SetPlanTransparent(FloorPlan plan, float trans = 0.5f) {
            string setPlanTransName = "setPlanTransparent";
            string roomSetPlanTransName = "roomSetPlanTransparent";
            string combineSetTransName = "combineSetTransparent";
            string tag = plan.ID;
            setPlanTransName = setPlanTransName + "_" + tag;
            roomSetPlanTransName = roomSetPlanTransName + "_" + tag;
            combineSetTransName = combineSetTransName + "_" + tag;
            //setPlanTransparent
            MaterialModifier setPlanTransparent = ModifierManager.Instance.FindModifier<MaterialModifier>(setPlanTransName);
            // Created on first use; RecoverPlanTransparent later finds it again under the same
            // name.
            if (setPlanTransparent == null) {
                setPlanTransparent = ModifierManager.Instance.CreateModifier<MaterialModifier>(setPlanTransName);
            }
            setPlanTransparent.SetTransparency(trans);
            //roomTransparency modifier
            RoomTransparencyModifier roomSetPlanTransparent = ModifierManager.Instance.FindModifier<RoomTransparencyModifier>(roomSetPlanTransName);
            if (roomSetPlanTransparent == null) {
                roomSetPlanTransparent = ModifierManager.Instance.CreateModifier<RoomTransparencyModifier>(roomSetPlanTransName);
            }
            roomSetPlanTransparent.SetTransparency(trans);
            //combine mesh
            CombineObjModifer combineSetTransparent = ModifierManager.Instance.FindModifier<CombineObjModifer>(combineSetTransName);
            if ( combineSetTransparent == null) {
                combineSetTransparent = ModifierManager.Instance.CreateModifier<CombineObjModifer>(combineSetTransName);
            }
            combineSetTransparent.SetTransparency(trans);

            // The material modifier receives the loose placements, the placements inside nested
            // groups (via AddGroupToModifier) and the doors and windows. Rooms go to the room
            // modifier, and the plan itself goes to the combine-mesh modifier.
            List<Placement> placementList = plan.placementList;
            for (int i = 0; i < placementList.Count; ++i) {
                Placement pl = placementList[i];
                setPlanTransparent.AddObject(pl);
            }
            List<PlacementGroup> groupList = plan.groupList;
            for (int i = 0; i < groupList.Count; ++i) {
                AddGroupToModifier(groupList[i], setPlanTransparent);
            }
            List<DoorOrWindow> dowList = plan.doorOrWindowList;
            for (int i = 0; i < dowList.Count; ++i) {
                setPlanTransparent.AddObject(dowList[i]);
            }
            List<Room> roomList = plan.roomList;
            for (int i = 0; i < roomList.Count; ++i) {
                Room rm = roomList[i];
                roomSetPlanTransparent.AddObject(rm);
            }
            combineSetTransparent.AddObject(plan);
            // Of the three modifiers, only the material modifier gets an explicit UpdateModify
            // call here.
            setPlanTransparent.UpdateModify();           
        }

        /// <summary>
        /// Clears the three per-plan modifiers, looked up by the same names that SetPlanTransparent
        /// builds. Any modifier that was never created is skipped.
        /// </summary>
        protected void RecoverPlanTransparent(FloorPlan plan) {
            string setPlanTransName = "setPlanTransparent";
            string roomSetPlanTransName = "roomSetPlanTransparent";
            string combineSetTransName = "combineSetTransparent";
            string tag = plan.ID;
            setPlanTransName = setPlanTransName + "_" + tag;
            roomSetPlanTransName = roomSetPlanTransName + "_" + tag;
            combineSetTransName = combineSetTransName + "_" + tag;
            //setPlanTransparent
            MaterialModifier setPlanTransparent = ModifierManager.Instance.FindModifier<MaterialModifier>(setPlanTransName);
            if (setPlanTransparent != null) {
                setPlanTransparent.Clear();
            }
            //roomTransparency modifier
            RoomTransparencyModifier roomSetPlanTransparent = ModifierManager.Instance.FindModifier<RoomTransparencyModifier>(roomSetPlanTransName);
            if (roomSetPlanTransparent != null) {
                roomSetPlanTransparent.Clear();
            }
            //combine mesh
            CombineObjModifer combineSetTransparent = ModifierManager.Instance.FindModifier<CombineObjModifer>(combineSetTransName);
            if (combineSetTransparent != null) {
                combineSetTransparent.Clear();
            }
        }

        /// <summary>
        /// Adds the group's placements to the modifier, then recurses into every nested group; the
        /// group objects themselves are never added.
        /// </summary>
        protected void AddGroupToModifier(PlacementGroup group, Modifier modifier) {
            List<Placement> placementList = group.placementList;
            for (int i = 0; i < placementList.Count; ++i) {
                Placement pl = placementList[i];
                modifier.AddObject(pl);
            }
            List<PlacementGroup> groupList = group.groupList;
            for (int i = 0; i < groupList.Count; ++i) {
                AddGroupToModifier(groupList[i], modifier);
            }
        }

        /// <summary>
        /// Per-frame picking. A null pick, an object without a BaseObject component, or the current
        /// plan itself is ignored right away.
        /// </summary>
        protected void SelectPlanUpdate(GameObject pickedGameObj) {
            GameObject pickedObj = pickedGameObj;
            if (pickedObj == null)
                return;
            var pickedBaseObj = pickedObj.GetComponent<BaseObject>();
            if (pickedBaseObj == null || pickedBaseObj.ID.Equals(FloorPlan.current.ID))
                return;
            // Hovering a floor plan highlights it and deselects the previous highlight if it was a
            // different object. Hovering anything else removes the highlight.
            if (pickedBaseObj.ClsID == ObjectFactory.CLSID_FLOORPLAN) {
                if (lastPickedBaseObj != null && !lastPickedBaseObj.ID.Equals(pickedBaseObj.ID)) {
                    lastPickedBaseObj.OnDeselect();
                }
                pickedBaseObj.OnSelect();
                lastPickedBaseObj = pickedBaseObj;
            } else {
                if (lastPickedBaseObj != null) {
                    lastPickedBaseObj.OnDeselect();
                }
                lastPickedBaseObj = null;
            }
            // On left-button release over a floor plan, all plans except the current one and the
            // picked one are hidden. The picked plan becomes editPlan with its selection cube off
            // and dump plane on, and creating resumes.
            if (Input.GetMouseButtonUp(0) && pickedBaseObj.ClsID == ObjectFactory.CLSID_FLOORPLAN) {
                var bd = Building.current as Building;
                FloorPlan currPlan = FloorPlan.current as FloorPlan;
                for (int i = 0; i < bd.planList.Count; i++) {
                    FloorPlan plan = bd.planList[i] as FloorPlan;
                    if (plan.ID.Equals(currPlan.ID) || plan.ID.Equals(pickedBaseObj.ID))
                        continue;
                    plan.Show(false);
                }
                editPlan = pickedBaseObj as FloorPlan;
                editPlan.OnDeselect();
                editPlan.SelectedCube.SetActive(false);
                editPlan.DumpPlane.SetActive(true);
                pauseCreating = false;
            }
        }

        /// <summary>
        /// Turns the current plan's roots back on if Ctrl+W left them hidden; isHideOrgPlan itself
        /// is not reset here.
        /// </summary>
        protected void RecoverCurrentPlan() {
            if (isHideOrgPlan) {
                FloorPlan.current.wallRoot.gameObject.SetActive(true);
                FloorPlan.current.placementRoot.gameObject.SetActive(true);
                FloorPlan.current.roomRoot.gameObject.SetActive(true);
            }
        }

        protected void HotKeyUpdate() {
            // Ctrl+Q is ignored while the current plan's parent is the world object. Leaving
            // either non-EXIT phase restores the other plans and points editPlan back to the
            // current plan.
            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Q)) {
                if (FloorPlan.current != null && FloorPlan.current.ParentObject.ClsID == ObjectFactory.CLSID_WORLD)
                    return;
                switch (curPhase) {
                    case SelectNewPlanPhase.EXIT:
                        pauseCreating = true;
                        SetOtherPlansTransparent();
                        curPhase = SelectNewPlanPhase.SELECTINGPLAN;
                        break;
                    case SelectNewPlanPhase.ENTERNEWPLAN:
                        pauseCreating = false;
                        RecoverOtherPlansTransparent();
                        editPlan = FloorPlan.current as FloorPlan;
                        curPhase = SelectNewPlanPhase.EXIT;
                        break;
                    case SelectNewPlanPhase.SELECTINGPLAN:
                        pauseCreating = false;
                        RecoverOtherPlansTransparent();
                        editPlan = FloorPlan.current as FloorPlan;
                        curPhase = SelectNewPlanPhase.EXIT;
                        break;
                }
            }
            // Ctrl+W toggles the current plan's wall, placement and room roots, with the same
            // world-parent guard. A return taken by the Ctrl+Q guard also skips this check for
            // that frame.
            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.W)) {
                if (FloorPlan.current != null && FloorPlan.current.ParentObject.ClsID == ObjectFactory.CLSID_WORLD)
                    return;
                if (isHideOrgPlan == false) {
                    FloorPlan.current.wallRoot.gameObject.SetActive(false);
                    FloorPlan.current.placementRoot.gameObject.SetActive(false);
                    FloorPlan.current.roomRoot.gameObject.SetActive(false);
                    isHideOrgPlan = true;
                }
                else {
                    FloorPlan.current.wallRoot.gameObject.SetActive(true);
                    FloorPlan.current.placementRoot.gameObject.SetActive(true);
                    FloorPlan.current.roomRoot.gameObject.SetActive(true);
                    isHideOrgPlan = false;
                }
            }
        }
    }
}
