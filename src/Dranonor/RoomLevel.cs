/*
 * Drives the scene when a single room is entered. OnEnter narrows everything to the room's floor
 * plan, hides the other buildings and storeys, lights the scene for an interior, and then keeps
 * visible only the placements, groups, texts, pipelines, leak lines and routes whose position lies
 * inside the room. It reads and writes shared static state such as Room.current,
 * FloorPlan.current, Building.current and the Brush wall sizes, so later code sees the room as the
 * active context. OnLeave undoes the per-object hiding and clears Room.current, so it must run
 * while FloorPlan.current still names the room's plan.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Dranonor
{
    /// <summary>
    /// A level whose entered object is a Room; enteredBaseObj, orbit and CheckUnderGround come from
    /// the inherited ObjLevel.
    /// </summary>
    class RoomLevel : ObjLevel
    {

        private List<Wall> isShowWalls = new List<Wall>();


        public RoomLevel()
            : base()
        {
        }

        public override void OnEnter(Dranonor.BaseObject obj)
        {

            // Entering the object that is already entered does nothing, so repeated requests don't
            // reset the view.
            if (enteredBaseObj != null && enteredBaseObj.ID.Equals(obj.ID))
            {
                return;
            }

            if (obj != null)
            {
                // A room whose floor plan hangs directly off the World rather than off a Building
                // has no building to focus on. The level manager is sent back to the previous
                // object, and none of the room setup below runs.
                if (obj.ParentObject.ParentObject is World)
                {
                    Dranonor.LevelManager.Instance.ChangeObjLevel(Dranonor.LevelManager.Instance.PreBaseObj);

                    return;
                }
            }


            // The base entry runs before the casts below. From here on, obj is treated as a Room
            // whose parent is a FloorPlan and whose grandparent is a Building.
            base.OnEnter(obj);

            Dranonor.Room room = obj as Dranonor.Room;
            // Room.current is set first because AddRoomCandidate, HideOtherObjs and the fired
            // event all read it instead of the local.
            Dranonor.Room.current = room;

            Dranonor.Building.current = room.ParentObject.ParentObject as Dranonor.Building;
            Dranonor.FloorPlan.current = room.ParentObject as Dranonor.FloorPlan;

            Dranonor.LevelManager.Instance.InPlanOfBuilding = true;
            Dranonor.Switch3DPanel.Instance.Toggle3D = true;
            // ui
            Dranonor.Global.DirectionalLight.shadowStrength = 0.25f;
            // A fixed interior background color; the sky is hidden and the light named
            // "Directional light" gets a fixed dim color for the indoor view.
            Dranonor.Global.mainCamera.backgroundColor = new Color(0.57254905f, 0.5686275f, 0.5372549f);
            BaseApp.Instance.uSkyShow(false);
            (UnityEngine.GameObject.Find("Directional light").GetComponent("Light") as Light).color = new Color(0.23529412f, 0.23529412f, 0.23529412f, 1.0f);


            // Only the room's own building stays visible: the world plan and every other building
            // (compared by ID) are hidden, and the current building's outer Body is deactivated.
            Dranonor.World.current.plan.Show(false);

            for (int i = 0; i < Dranonor.World.current.buildingList.Count; ++i)
            {
                Dranonor.Building cur_bulding = Dranonor.World.current.buildingList[i];
                if (cur_bulding.ID.CompareTo(Dranonor.Building.current.ID) == 0)
                {

                    continue;
                }
                cur_bulding.Show(false);
            }
            Dranonor.Building.current.Body.SetActive(false);

            // Brush sizes follow the plan's storey height; for example, a plan twice
            // Wall.DefaultHeight tall gives PREFABWALL_HEIGHTRATIO 2.
            Dranonor.Brush.MANUALWALL_HEIGHT = Dranonor.FloorPlan.current.Height;
            Dranonor.Brush.PREFABWALL_HEIGHTRATIO = Dranonor.FloorPlan.current.Height / Dranonor.Wall.DefaultHeight;

            // The other storeys of the same building are hidden and only the room's plan is shown,
            // so the room is seen without the floors above or below it.
            for (int i = 0; i < Dranonor.Building.current.planList.Count; ++i)
            {
                Dranonor.FloorPlan p = Dranonor.Building.current.planList[i];
                if (p.Equals(Dranonor.FloorPlan.current))
                {
                    continue;
                }
                p.Show(false);
            }
            Dranonor.FloorPlan.current.Show(true);


            // Display settings are reset to their defaults and their hidden and pickable flags
            // applied before HideOtherObjs, which then hides objects outside the room on top of
            // those defaults.
            Dranonor.SceneLoader.Instance.SetDefaultDisplaySetting();
            Dranonor.SceneLoader.Instance.GetDisplaySetting().ApplyHidden();
            Dranonor.SceneLoader.Instance.GetDisplaySetting().ApplyPickable();



            // Selection and candidates are cleared so that, after AddRoomCandidate, only objects
            // inside this room can be picked.
            Dranonor.Selector.Instance.ClearSelection();
            Dranonor.Selector.Instance.ClearCandidate();

            AddRoomCandidate(Dranonor.Room.current);

            if (Dranonor.LevelManager.Instance.EnableFlyCamera == true)
            {
                // The camera is placed along the fixed direction unit, scaled by the half-diagonal
                // of the room's bounds. For center (0,0,0) and extents (3,0,4), distance is 5 and
                // the camera flies to (-5, 7.5, -7.5). A room with zero extents falls back to
                // distance 10.
                Bounds bounds = Dranonor.ObjectUtil.CalculateBounds(room.gameObject);
                Vector3 unit = new Vector3(-1, 1.5f, -1.5f);

                Vector3 target = bounds.center;
                float distance = bounds.extents.magnitude;
                if (distance == 0)
                {
                    distance = 10;
                }

                Vector3 pos = new Vector3(target.x + distance * unit.x, target.y + distance * unit.y, target.z + distance * unit.z);
                // The delayed level load is completed from this half-second flight's end callback.
                orbit.FlyTo(pos, target, 0.5f, delegate
                {
                    Dranonor.LevelManager.Instance.CompleteDelayLoadLevel(obj);
                });

            }

            CheckUnderGround();

            HideOtherObjs();

            // Listeners are told last, after visibility, candidates and the camera flight have
            // been set up.
            Dranonor.EventManager.Instance.FireEvent(Dranonor.Room.current, Dranonor.EventType.EnterRoomLevel, new Dranonor.EventParamsEnterRoomLevel(Dranonor.Room.current));

        }




        /// <summary>
        /// Adds as selector candidates every placement and placement group of the current floor
        /// plan whose transform position the room contains. Only the origin is tested, so an object
        /// whose origin lies outside the room is left out even if its geometry reaches into it.
        /// </summary>
        private void AddRoomCandidate(Dranonor.Room room)
        {

            for (int i = 0; i < Dranonor.FloorPlan.current.placementList.Count; ++i)
            {
                Dranonor.Placement placement = Dranonor.FloorPlan.current.placementList[i];
                if (room.ContainPoint(placement.transform.position))
                {
                    Dranonor.Selector.Instance.AddCandidate(placement);
                }
            }
            for (int i = 0; i < Dranonor.FloorPlan.current.groupList.Count; ++i)
            {
                Dranonor.PlacementGroup plg = Dranonor.FloorPlan.current.groupList[i];
                if (room.ContainPoint(plg.transform.position))
                {
                    Dranonor.Selector.Instance.AddCandidate(plg);
                }
            }
        }


        /// <summary>
        /// Shows each object of the current plan whose position lies inside Room.current and hides
        /// the rest, across six lists: placements, groups, 3D texts, pipelines, leak water lines
        /// and routes. Texts are tested with GetPosition rather than with their transform.
        /// </summary>
        private void HideOtherObjs()
        {

            List<Dranonor.Placement> placementList = Dranonor.FloorPlan.current.placementList;
            for (int i = 0; i < placementList.Count; ++i)
            {
                Dranonor.Placement placement = placementList[i];
                if (Dranonor.Room.current.ContainPoint(placement.transform.position))
                {
                    placement.Show(true);
                }
                else
                {
                    placement.Show(false);
                }
            }

            List<Dranonor.PlacementGroup> groupList = Dranonor.FloorPlan.current.groupList;
            for (int i = 0; i < groupList.Count; ++i)
            {
                Dranonor.PlacementGroup group = groupList[i];
                if (Dranonor.Room.current.ContainPoint(group.transform.position))
                {
                    group.Show(true);
                }
                else
                {
                    group.Show(false);
                }
            }

            List<Dranonor.Text3D> text3DList = Dranonor.FloorPlan.current.text3DList;
            for (int i = 0; i < text3DList.Count; ++i)
            {
                Dranonor.Text3D text3d = text3DList[i];
                if (Dranonor.Room.current.ContainPoint(text3d.GetPosition()))
                {
                    text3d.Show(true);
                }
                else
                {
                    text3d.Show(false);
                }
            }

            List<Dranonor.PipeLine> pipeLineList = Dranonor.FloorPlan.current.pipeLineList;
            for (int i = 0; i < pipeLineList.Count; ++i)
            {
                Dranonor.PipeLine pl = pipeLineList[i];
                if (Dranonor.Room.current.ContainPoint(pl.transform.position))
                {
                    pl.Show(true);
                }
                else
                {
                    pl.Show(false);
                }
            }

            List<Dranonor.LeakWaterLine> leakWaterLineList = Dranonor.FloorPlan.current.leakWaterLineList;
            for (int i = 0; i < leakWaterLineList.Count; ++i)
            {
                Dranonor.LeakWaterLine lwl = leakWaterLineList[i];
                if (Dranonor.Room.current.ContainPoint(lwl.transform.position))
                {
                    lwl.Show(true);
                }
                else
                {
                    lwl.Show(false);
                }
            }

            List<Dranonor.Route> routeList = Dranonor.FloorPlan.current.routeList;
            for (int i = 0; i < routeList.Count; ++i)
            {
                Dranonor.Route r = routeList[i];
                if (Dranonor.Room.current.ContainPoint(r.transform.position))
                {
                    r.Show(true);
                }
                else
                {
                    r.Show(false);
                }
            }
        }


        /// <summary>
        /// Everything HideOtherObjs hid is shown again: placements, groups, texts, pipelines, leak
        /// lines and routes.
        /// </summary>
        public override void OnLeave()
        {
            // The base leave runs first; the restores below read FloorPlan.current, which must
            // still refer to the room's plan.
            base.OnLeave();

            List<Dranonor.Placement> placementList = Dranonor.FloorPlan.current.placementList;
            for (int i = 0; i < placementList.Count; ++i)
            {
                Dranonor.Placement placement = placementList[i];
                placement.Show(true);
            }
            for (int i = 0; i < Dranonor.FloorPlan.current.groupList.Count; ++i)
            {
                Dranonor.FloorPlan.current.groupList[i].Show(true);
            }
            for (int i = 0; i < Dranonor.FloorPlan.current.text3DList.Count; ++i)
            {
                Dranonor.FloorPlan.current.text3DList[i].Show(true);
            }
            for (int i = 0; i < Dranonor.FloorPlan.current.pipeLineList.Count; ++i)
            {
                Dranonor.FloorPlan.current.pipeLineList[i].Show(true);
            }
            for (int i = 0; i < Dranonor.FloorPlan.current.leakWaterLineList.Count; ++i)
            {
                Dranonor.FloorPlan.current.leakWaterLineList[i].Show(true);
            }
            for (int i = 0; i < Dranonor.FloorPlan.current.routeList.Count; ++i)
            {
                Dranonor.FloorPlan.current.routeList[i].Show(true);
            }

            // Picking on the room is turned back on before Room.current is cleared.
            Dranonor.Room.current.PickEnabled = true;
            Dranonor.EventManager.Instance.FireEvent(Dranonor.Room.current, Dranonor.EventType.LeaveRoomLevel, new Dranonor.EventParamsLeaveRoomLevel(Dranonor.Room.current));
            // Cleared only after the leave event, so its handlers can still read the room.
            Dranonor.Room.current = null;

        }
    }
}
