/*
 * Drives the building-level view: entering a building hides the other buildings, the world plan
 * and the sky, starts deferred loading or building of its children, and flies the orbit camera to
 * a stored or computed viewpoint. During that flight the selector is off, and the callback then
 * turns it back on and reports the level load complete. While the level is active, OnUpdate turns
 * the object under the cursor into its floor plan. A single left click selects that plan, and a
 * left double-click moves the level manager into it. The inited flag blocks both click handlers
 * until entry has finished. OnLeave restores the light flare and folds expanded plans.
 */
using System;
using System.Linq;
using Dranonor;
using UnityEngine;
using SkyBoxManager = GallaTo.SkyBoxManager;
using Dranonor.AssetBundle;


namespace QuameLor
{
    class BuildingLevel : Dranonor.ObjLevel
    {
        /// <summary>
        /// Floor plan under the cursor, recomputed on every OnUpdate; OnClick clears it when the
        /// ray hits a Facade or PlacementGroup.
        /// </summary>
        FloorPlan pickedPlan;
        /// <summary>
        /// Flare taken off the directional light on entry and put back in OnLeave.
        /// </summary>
        Flare flare;
        DateTime clickDelayTime = DateTime.MinValue;

        /// <summary>
        /// Camera position at the last button 0 press; OnClick ignores the click if the camera has
        /// moved since, as it does after an orbit drag.
        /// </summary>
        Vector3 recordRightMouseDownCamPos = new Vector3();

        /// <summary>
        /// Plan chosen by the previous click, so the next click can unselect it before selecting
        /// another.
        /// </summary>
        FloorPlan selectedPlan;
        /// <summary>
        /// Becomes true when the camera flight callback runs, or at once when there is no flight
        /// and the children are ready; reset in OnLeave.
        /// </summary>
        bool inited=false;
        public BuildingLevel()
        {


            
            
        }

        public override void OnEnter(BaseObject obj)
        {


            base.OnEnter(obj);


            // obj must be a Building; any other type leaves building null, and the member accesses
            // below would throw.
            Building building = obj as Building;


            Building.current = building;


            // Children that are neither loaded nor built are loaded and then built; when both
            // flags are already set, neither branch runs.
            if (!building.IsLoadedChildren && !building.IsBuildedChildren)
            {

                ViewSceneLoader loader = SceneLoader.Instance as ViewSceneLoader;
                loader.DelayLoadAndBuildObject(building);
                
            }
            // Children already loaded but not built only need the build step.
            if (building.IsLoadedChildren && !building.IsBuildedChildren)
            {
                ViewSceneLoader loader = SceneLoader.Instance as ViewSceneLoader;
                loader.DelayBuildBuilding(building);
            }

            FloorPlan.current = null;


            //InPlanOfBuilding
            LevelManager.Instance.InPlanOfBuilding = false;

            LevelPanel.Instance.tempShowToggle = false;
            Switch3DPanel.Instance.Toggle3D = true;

            // Weakens shadows and stores the flare before removing it, so OnLeave can bring it
            // back.
            Global.DirectionalLight.shadowStrength = 0.25f;
            flare = Global.DirectionalLight.flare;
            Global.DirectionalLight.flare = null;

            //差异化处理景观室外场景和室内场景下的背景色
            Global.mainCamera.backgroundColor = new Color(0xC7 / 255f, 0xC4 / 255f, 0xB7 / 255f);
            SkyBoxManager.Instance.ShowSky(false);

            GameObject.Find("Directional light").GetComponent<Light>().color = new Color(60/255f,60/255f,60/255f,255/255f);
            World.current.plan.Show(false);

            // Every building except the entered one, matched by ID, is hidden.
            for (int i = 0; i < World.current.buildingList.Count; i++)
            {
                Building b = World.current.buildingList[i] as Building;
                if (b.ID.CompareTo(building.ID) == 0)
                {
                    continue;
                }
                b.Show(false);


                
            }


            building.Body.SetActive(false);


            Selector.Instance.ClearSelection();
            Selector.Instance.ClearCandidate();
            // Runs when the camera flight ends, finishing the entry that the flight branch delays.
            OrbitCamera.FlyEndDelegate callback = delegate() { 
                Selector.Instance.enabled=true;
                inited = true;
                LevelManager.Instance.CompleteDelayLoadLevel(obj);
            };
            if (LevelManager.Instance.EnableFlyCamera)
            {
                Selector.Instance.enabled = false;
                if (building.CamInfo != null)
                {

                    // CamInfo holds two points in the building's local space, which are turned
                    // into world space before the flight.
                    Vector3 center = building.transform.TransformPoint(building.CamInfo[0]);
                    Vector3 normal = building.transform.TransformPoint(building.CamInfo[1]);

                    orbit.FlyTo(center, normal, 0.5f, callback);
                }
                else
                {
                    // With no stored view, the camera is placed from the bounds. Example: center
                    // (0,0,0) and extents (3,4,0) give distance 5 and position (-5, 7.5, -7.5).
                    // Empty bounds give distance 0, which is replaced by 50.
                    building.CalBounds();
                    Bounds bounds = ObjectUtil.CalculateBounds(building.gameObject);
                    Vector3 normal = new Vector3(-1, 1.5f, -1.5f);
                    Vector3 center = bounds.center;
                    float distance = bounds.extents.magnitude;
                    if (distance == 0) distance = 50;
                    normal = new Vector3(center.x + distance * normal.x, center.y + distance * normal.y, center.z + distance * normal.z);

                    orbit.FlyTo(normal, center, 0.5f, callback);
                }
            }
            else if (building.IsLoadedChildren && building.IsBuildedChildren)
            {
                Selector.Instance.enabled = true;
                inited = true;
                LevelManager.Instance.CompleteDelayLoadLevel(building);
            }



            // Each plan is shown, its DumpPlane hidden if present, and added as a selector
            // candidate so that it can be picked.
            for (int i = 0; i < building.planList.Count; i++)
            {

                building.planList[i].Show(true);


                if (building.planList[i].DumpPlane)
                {
                    building.planList[i].DumpPlane.SetActive(false);
                }
                Selector.Instance.AddCandidate(building.planList[i]);
            }

            SceneLoader.Instance.SetDefaultDisplaySetting();
            SceneLoader.Instance.GetDisplaySetting().ApplyHidden();
            SceneLoader.Instance.GetDisplaySetting().ApplyPickable();
            Building.current.HideFacade();

            
            //差异化处理景观室外场景和室内场景下的背景色
            Global.mainCamera.backgroundColor = Color.gray;
        }

        public override void OnLeave()
        {

            base.OnLeave();
            // When the flight callback never ran, the selector may still be disabled from OnEnter.
            if (!inited)
            {
                Selector.Instance.enabled = true;
            }
            inited = false;
            Building building = Building.current as Building;

            if (building.IsExpanded)
            {
                building.FoldingPlans();
            }





            Global.DirectionalLight.flare = flare;

            // Forces a garbage collection after the scene objects have been hidden and released.
            System.GC.Collect();
        }

      

        public override void OnUpdate()
        {

            if (Input.GetMouseButtonDown(0))
            {
                recordRightMouseDownCamPos = Global.mainCamera.transform.position;
            }

            UpdatePickPos();

            if (pickedBaseObj != null)
            {
                // The as cast gives null when the parent lookup returns something other than a
                // FloorPlan.
                FloorPlan plan = Dranonor.Util.GetFloorPlanFromParent(pickedBaseObj) as FloorPlan;
                pickedPlan = plan;
            }
            else
            {
                pickedPlan = null;
            }
        }
        public override void OnDoubleClick(int index)
        {
            if (!inited)
            {
                return;
            }
            // Only button 0 enters a plan, and it uses the plan found by the latest OnUpdate.
            if (index == 0 && pickedPlan != null)
            {
                manager.ChangeObjLevel(pickedPlan);
            }
        }





        public override void OnClick(int index)
        {

            if (!inited)
            {
                return;
            }
            // A nonzero hotControl means an IMGUI control holds the mouse, so the click belongs to
            // the GUI.
            if (GUIUtility.hotControl != 0)
            {
                return;
            }

           
            


            

            if (index == 0)
            {

                if (!Util.IsVector3ApproximatelyEqual(recordRightMouseDownCamPos, Global.mainCamera.transform.position)) {
                    return;
                }

                // A rectangle drag is handled by the selector, not as a single-plan click.
                if (Selector.Instance.drawRectangle)
                {
                     
                    return;
                }

                bool same=true;
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;

                if (Physics.Raycast(ray, out hit))
                {
                    // Walks up from the hit object; when a Facade or PlacementGroup ancestor is
                    // found, pickedPlan is cleared so the click does not select the plan behind
                    // it.
                    for (Transform trans = hit.transform; trans; trans = trans.parent)
                    {
                        if (trans.CompareTag("Facade") || trans.CompareTag("PlacementGroup"))
                        {
                            if (Selector.Instance.SelectedList.Count > 0)
                            {
                                BaseObject same2 = Selector.Instance.SelectedList[0];
                                if (same2.CompareTag("Facade") || same2.CompareTag("PlacementGroup"))
                                {
                                    same = false;
                                }
                            }
                            if (pickedPlan)
                            {
                                pickedPlan = null;                              
                            }
                            break;
                        }
                    }
                }

                if (CtrlHandle.Instance != null && CtrlHandle.Instance.IsShow())
                {
                    ray = CtrlHandle.Instance.cam.ScreenPointToRay(Input.mousePosition);
                    // The handle raycast uses the handle's own camera and only the CtrlHandle
                    // layer mask.
                    if (Physics.Raycast(ray, out hit, float.PositiveInfinity, 1 << LayerMask.NameToLayer("CtrlHandle")))
                    {
                        same = false;
                    }
                }
                if (pickedPlan != null)
                {
                   
  
                        // Only one plan stays selected: the previous one is unselected before the
                        // new one is selected.
                        if (selectedPlan != null)
                        {
                            Selector.Instance.Unselect(selectedPlan as BaseObject);
                        }
                        Selector.Instance.Select(pickedPlan as BaseObject);

                        selectedPlan = pickedPlan;
                }

            }
        }


        /// <summary>
        /// Returns false at the first plan whose group, placement, room, corner, wall, route or
        /// text3D list is non-empty; with no plans, or all lists empty, it returns true.
        /// </summary>
        private bool IsBuildingEmpty(Building building)
        {

            for (int i = 0; i < building.planList.Count; i++)
            {
                FloorPlan plan = building.planList[i] as FloorPlan;
                if (plan.groupList.Count > 0 || plan.placementList.Count > 0 || plan.roomList.Count > 0 || plan.cornerList.Count > 0 || plan.wallList.Count > 0 || plan.routeList.Count > 0 || plan.text3DList.Count>0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Climbs from the hit transform to the nearest ancestor tagged FloorPlan and returns its
        /// BaseObject. It returns null when no ancestor has that tag or trans is null.
        /// </summary>
        public override BaseObject QueryPickObj(Transform trans)
        {
            BaseObject pickedObj = null;

            while (trans != null)
            {
                if (trans.CompareTag("FloorPlan"))
                {
                    pickedObj = trans.GetComponent<BaseObject>();
                    break;
                }
                trans = trans.parent;
            }

            return pickedObj;
        }
    }

}
