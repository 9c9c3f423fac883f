/*
 * Handles entering and leaving one storey of a building. OnEnter makes the plan current and builds
 * its children if needed. It then hides the world plan, the other buildings, the building's body
 * and facade and its other storeys, resets brushes and selection, and flies the camera before
 * completing the delayed level load. While the plan is entered, a Switch3DPanel.OnChanged handler
 * keeps the storey below hidden until OnLeave removes it again. OnUpdate tracks the room under the
 * pointer, and QuerySelectObj decides what a click may select. OnLeave restores the selection
 * cube, recomputes the plan's bounds and clears FloorPlan.current.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using SkyBoxManager = GallaTo.SkyBoxManager;


namespace QuameLor
{
    class FloorPlanLevel : Dranonor.ObjLevel
    {

        /// <summary>
        /// The storey found by Building.FindPrevPlan for the entered plan; it may be null, in which
        /// case Toggle3D does nothing.
        /// </summary>
        private FloorPlan belowPlan;
        /// <summary>
        /// The Room that owns the wall, door, window or placement under the pointer, updated every
        /// frame by OnUpdate; null when nothing of that kind is picked.
        /// </summary>
        private Dranonor.Room pickedRoom;

        public FloorPlanLevel()
            : base()
        {

        }

        public override void OnEnter(Dranonor.BaseObject obj)
        {

            if (enteredBaseObj != null && enteredBaseObj.ID.Equals(obj.ID))
            {
                return;
            }

            base.OnEnter(obj);

            FloorPlan plan = obj as FloorPlan;
            Dranonor.FloorPlan.current = plan;

            // A plan whose children are not built yet is handed to the scene loader to build them
            // later; the cast assumes the scene loader is a ViewSceneLoader.
            if (!plan.IsBuildedChildren)
            {
                ViewSceneLoader scene_loader = Dranonor.SceneLoader.Instance as ViewSceneLoader;
                scene_loader.DelayBuildFloorPlan(plan);
            }


            Building building = obj.ParentObject as Building;
            belowPlan = building.FindPrevPlan(plan) as FloorPlan;


            // In orthographic view the storey below is hidden so it does not show through the
            // entered plan.
            if (belowPlan != null && Dranonor.Global.mainCamera.orthographic == true && belowPlan.IsShown == true)
            {
                belowPlan.Show(false);
            }



            // Each change of the 3D switch calls Toggle3D, which hides the storey below again. The
            // same handler is detached in OnLeave; without that, it would keep firing after the
            // level is left.
            Dranonor.Switch3DPanel.Instance.OnChanged += new Dranonor.Switch3DPanel.Change3DDelegate(Toggle3D);


            // Entering a plan directly, without first entering its building, leaves
            // Building.current unset, so it is taken from the plan's parent.
            if (Dranonor.Building.current == null)
            {
                Dranonor.Building.current = plan.ParentObject as Building;
            }

            Dranonor.LevelManager.Instance.InPlanOfBuilding = true;
            Dranonor.Switch3DPanel.Instance.Toggle3D = true;

            // ui
            Dranonor.Global.mainCamera.backgroundColor = new Color(0.67058825f, 0.6627451f, 0.62352943f);
            // Interior lighting: no sky, full-strength shadows, a dim fixed light color and a
            // fixed light rotation. The background color set just above is replaced at the end of
            // OnEnter.
            SkyBoxManager.Instance.ShowSky(false);
            Dranonor.Global.DirectionalLight.shadowStrength = 1.0f;
            Dranonor.Global.DirectionalLight.color = new Color(0.23529412f, 0.23529412f, 0.23529412f, 1.0f);
            Dranonor.Global.DirectionalLight.transform.rotation = new Quaternion(0.5686767f, 0.05982409f, 0.2345839f, 0.7861287f);


            Dranonor.Global.DirectionalLight.intensity = 1.0f;

            Dranonor.World.current.plan.Show(false);

            // cur_building is Building.current, or the plan's parent when that is unset. The loop
            // then keeps only this building visible (compared by ID) and deactivates its outer
            // Body.
            Building cur_building = null;
            if (Dranonor.Building.current == null)
            {
                cur_building = plan.ParentObject as Building;
            }
            else
            {
                cur_building = Dranonor.Building.current as Building;
            }

            for (int i = 0; i < Dranonor.World.current.buildingList.Count; ++i)
            {
                Building cur_bulding = Dranonor.World.current.buildingList[i] as Building;
                if (cur_bulding.ID.CompareTo(cur_building.ID) == 0)
                {

                    continue;
                }
                cur_bulding.Show(false);
            }
            cur_building.Body.SetActive(false);

            Dranonor.Building.current.HideFacade();

            // Brush wall sizes follow this storey's height: a plan 1.5 times Wall.DefaultHeight
            // tall gives PREFABWALL_HEIGHTRATIO 1.5.
            Dranonor.Brush.MANUALWALL_HEIGHT = Dranonor.FloorPlan.current.Height;
            Dranonor.Brush.PREFABWALL_HEIGHTRATIO = Dranonor.FloorPlan.current.Height / Dranonor.Wall.DefaultHeight;


            Dranonor.Brush.WALL_PREFAB_BUNDLEID = null;


            // Only the entered storey of the building stays shown.
            for (int i = 0; i < cur_building.planList.Count; ++i)
            {
                FloorPlan p = cur_building.planList[i] as FloorPlan;
                if (p.Equals(plan))
                {
                    continue;
                }
                p.Show(false);
            }
            plan.Show(true);


            // Display defaults are reapplied and the selection reset, so only the candidates that
            // AddFloorPlanCandidate adds for this plan are selectable.
            Dranonor.SceneLoader.Instance.SetDefaultDisplaySetting();
            Dranonor.SceneLoader.Instance.GetDisplaySetting().ApplyHidden();
            Dranonor.SceneLoader.Instance.GetDisplaySetting().ApplyPickable();



            Dranonor.Selector.Instance.ClearSelection();
            Dranonor.Selector.Instance.ClearCandidate();


            AddFloorPlanCandidate(plan);

            // Flight end callback: selection is switched back on and the level manager completes
            // the delayed load for the entered plan.
            Dranonor.OrbitCamera.FlyEndDelegate func = delegate
            {
                Dranonor.Selector.Instance.enabled = true;
                Dranonor.LevelManager.Instance.CompleteDelayLoadLevel(obj);
            };

            Dranonor.BaseObject pre_baseobj = Dranonor.LevelManager.Instance.PreBaseObj;
            if (Dranonor.LevelManager.Instance.EnableFlyCamera == true)
            {
                // The selector stays off during the flight so nothing is picked while the camera
                // moves.
                Dranonor.Selector.Instance.enabled = false;

                // Coming from another storey of the same building gives a short 0.32-second
                // flight; any other origin gets 0.5 seconds. CamInfo, when set, holds a camera
                // position and a target in the plan's local space, and both are converted to world
                // space.
                if (pre_baseobj != null && pre_baseobj.ClsID == Dranonor.ObjClsID.kPlan && pre_baseobj.ParentObject.ID.Equals(plan.ParentObject.ID))
                {
                    if (plan.CamInfo != null)
                    {
                        Vector3 pos = plan.transform.TransformPoint(plan.CamInfo[0]);
                        Vector3 target_pos = plan.transform.TransformPoint(plan.CamInfo[1]);
                        orbit.FlyTo(pos, target_pos, 0.32f, func);
                    }
                    else
                    {
                        // Without a stored camera, the current view is kept and only shifted
                        // vertically by the difference in storey offsets. Leaving a storey with
                        // Offset 3 at camera height 10 for one with Offset 6 gives 10 - 3 + 6 =
                        // 13.
                        FloorPlan pre_plan = pre_baseobj as FloorPlan;

                        Vector3 pos = orbit.transform.position;
                        Vector3 target_pos = orbit.target.transform.position;

                        float y = 0f + pos.y;
                        float t_y = 0f + target_pos.y;
                        // If the previous object is not a FloorPlan of this building, its offset
                        // is not subtracted, and the new plan's offset is simply added to the
                        // current heights.
                        if (pre_plan && pre_plan.ParentObject.ID == cur_building.ID)
                        {
                            y = pos.y - pre_plan.Offset;
                            t_y = target_pos.y - pre_plan.Offset;
                        }

                        pos.y = plan.Offset + y;
                        target_pos.y = plan.Offset + t_y;

                        orbit.FlyTo(pos, target_pos, 0.32f, func);
                    }
                }
                else
                {
                    if (plan.CamInfo != null)
                    {
                        Vector3 pos = plan.transform.TransformPoint(plan.CamInfo[0]);
                        Vector3 target_pos = plan.transform.TransformPoint(plan.CamInfo[1]);
                        orbit.FlyTo(pos, target_pos, 0.5f, func);
                    }
                    else
                    {
                        // Default framing comes from the plan's bounds along a fixed direction; a
                        // plan with zero extents falls back to distance 20.
                        Bounds bounds = Dranonor.ObjectUtil.CalculateBounds(plan.gameObject);
                        Vector3 unit = new Vector3(-1, 1.5f, -1.5f);

                        Vector3 target = bounds.center;
                        float distance = bounds.extents.magnitude;
                        if (distance == 0)
                        {
                            distance = 20;
                        }

                        Vector3 pos = new Vector3(target.x + distance * unit.x, target.y + distance * unit.y, target.z + distance * unit.z);
                        orbit.FlyTo(pos, target, 0.5f, func);
                    }
                }
            }
            else
            {
                // Without a flight, the load completes at once with the entered plan.
                Dranonor.Selector.Instance.enabled = true;
                // The plan entry completes here whether or not the fly camera is enabled, so the
                // level never waits on a flight that was not started.
                Dranonor.LevelManager.Instance.CompleteDelayLoadLevel(obj);
            }

            CheckUnderGround();

            // The plan's selection cube is hidden while inside the plan and shown again in
            // OnLeave.
            Dranonor.FloorPlan.current.SelectedCube.SetActive(false);

            Dranonor.EventManager.Instance.FireEvent(plan, Dranonor.EventType.FromOutsideToInside, new Dranonor.EventParamsFromOutsideToInside(plan));

            if (RealtimeReflection.Instance)
            {
                RealtimeReflection.Instance.SetReflectionMap(1);
            }
            // This replaces the background color set near the start of OnEnter.
            Dranonor.Global.mainCamera.backgroundColor = Color.gray * 0.75f;
        }
        /// <summary>
        /// A coroutine that waits half a second and then switches to the "DrawNormalWallState"
        /// state with the default wall brushes. It does so only when the previous object was a
        /// building or the world and the current plan belongs to a Building.
        /// </summary>
        private IEnumerator DelayChangePlanState(string planId)
        {
            yield return new WaitForSeconds(0.5f);
            Dranonor.BaseObject obj = Dranonor.LevelManager.Instance.PreBaseObj;
            if (obj.ClsID == Dranonor.ObjClsID.kBuilding || obj.ClsID == Dranonor.ObjClsID.kWorld)
            {
                if (Dranonor.FloorPlan.current != null && Dranonor.FloorPlan.current.ParentObject is Building)
                {
                    Dranonor.Brush.WALL_MAT_BUNDLEID = Dranonor.StraightManualWall.DefaultWallBundleID;
                    Dranonor.Brush.WALL_PREFAB_BUNDLEID = string.Empty;
                    Dranonor.StateManager.Instance.ChangeState("DrawNormalWallState");
                    Dranonor.ToolBoxPanel.Instance.CurrentStageAndAction = Dranonor.ToolBoxPanel.Instance.CurrentStage;
                }
            }

        }

        /// <summary>
        /// Whatever the new 3D state d is, the storey below is hidden if it is shown.
        /// </summary>
        void Toggle3D(bool d)
        {
            if (belowPlan == null)
            {
                return;
            }

            if (belowPlan.IsShown == true)
            {
                belowPlan.Show(false);
            }
        }

        /// <summary>
        /// pickedRoom follows the picked object every frame. It is set to that object's room, or to
        /// null when nothing is picked or the object has no Room parent.
        /// </summary>
        public override void OnUpdate()
        {
            UpdatePickPos();

            if (pickedBaseObj != null)
            {
                Dranonor.Room room = GetRoom(pickedBaseObj);
                if (room != null)
                {
                    pickedRoom = room;
                }
                else
                {
                    pickedRoom = null;
                }
            }
            else
            {
                pickedRoom = null;
            }
        }

        /// <summary>
        /// Returns the parent Room of a wall, door, window or placement; any other class, or a
        /// parent that is not a Room, gives null.
        /// </summary>
        Dranonor.Room GetRoom(Dranonor.BaseObject obj)
        {
            if (obj.ClsID == Dranonor.ObjClsID.kWall || obj.ClsID == Dranonor.ObjClsID.kDoor || obj.ClsID == Dranonor.ObjClsID.kWindow || obj.ClsID == Dranonor.ObjClsID.kPlacement)
            {
                return obj.ParentObject as Dranonor.Room;
            }

            return null;

        }

        public override void OnLeave()
        {
            base.OnLeave();

            if (Dranonor.ToolBoxPanel.Instance != null)
            {
                Dranonor.ToolBoxPanel.Instance.CurrentStageAndAction = -2;
            }

            // The plan below is looked up again from FloorPlan.current rather than from the field,
            // and hidden if it is shown.
            Building orign_building = Dranonor.FloorPlan.current.ParentObject as Building;
            FloorPlan belowPlan = orign_building.FindPrevPlan(Dranonor.FloorPlan.current) as FloorPlan;
            if (belowPlan != null && belowPlan.IsShown)
            {
                belowPlan.Show(false);
            }


            // Wall length labels of this plan are hidden on leave when length text is enabled for
            // all walls.
            if (Dranonor.Wall.EnableAllLengthText == true)
            {
                List<Dranonor.Wall> wallList = Dranonor.FloorPlan.current.wallList;
                for (int i = 0; i < wallList.Count; ++i)
                {
                    wallList[i].ShowWallLengthTxt(false);
                }
            }

            // Detaching with a new delegate works because delegates to the same method on the same
            // instance compare equal.
            Dranonor.Switch3DPanel.Instance.OnChanged -= new Dranonor.Switch3DPanel.Change3DDelegate(Toggle3D);

            Dranonor.FloorPlan.current.SelectedCube.SetActive(true);


            // Bounds are recalculated before FloorPlan.current is cleared, since that static is
            // the only reference to the plan used here.
            Dranonor.FloorPlan.current.CalBounds();


            Dranonor.FloorPlan.current = null;
        }

        public override void OnDoubleClick(int index)
        {
        }

        /// <summary>
        /// Walks up from the hit transform to the first BaseObject that is a selection candidate
        /// and is either a wall, door, window, placement, screen, functional area or sprinkler, or
        /// a direct child of the entered plan. Returns null when the root is passed without a
        /// match.
        /// </summary>
        public override Dranonor.BaseObject QuerySelectObj(Transform trans)
        {
            Dranonor.BaseObject obj = null;
            while (trans != null)
            {
                Dranonor.BaseObject baseObj = trans.GetComponent<Dranonor.BaseObject>();
                if (baseObj == null || !baseObj.IsCandidated)
                {
                    trans = trans.parent;
                    continue;
                }

                if (baseObj.ClsID == Dranonor.ObjClsID.kWall || baseObj.ClsID == Dranonor.ObjClsID.kDoor || baseObj.ClsID == Dranonor.ObjClsID.kWindow || baseObj.ClsID == Dranonor.ObjClsID.kPlacement || baseObj.ClsID == Dranonor.ObjClsID.kScreen || baseObj.ClsID == Dranonor.ObjClsID.kFunctionalArea || baseObj.ClsID == Dranonor.ObjClsID.kSprinkler)
                {
                    obj = baseObj;
                    break;
                }

                if (baseObj.ParentObject == enteredBaseObj)
                {
                    obj = baseObj;
                    break;
                }

                trans = trans.parent;
            }
            return obj;
        }

    }

}
