/*
 * Handles the outermost level: the world and all its buildings. OnEnter clears Building.current,
 * makes the world plan current, shows every building, restores the sun flare and makes the
 * buildings and the world plan's contents selectable. It then flies the camera to the view saved
 * by the last OnLeave, to a scene-supplied view on first entry, or to a framing of all buildings.
 * OnUpdate tracks the building under the pointer, which OnDoubleClick uses to go into that
 * building or straight into its single storey. QueryPickObj and QuerySelectObj walk up the
 * transform hierarchy to decide what a hover or click refers to.
 */
using System;
using System.IO.Compression;
using UnityEngine;
using SkyBoxManager = GallaTo.SkyBoxManager;

namespace QuameLor
{
    class WorldLevel : Dranonor.ObjLevel
    {
        /// <summary>
        /// The directional light's flare, captured on the first entry; OnLeave removes the flare
        /// and each later entry puts this one back.
        /// </summary>
        private Flare mainLightFlare;

        /// <summary>
        /// The building that contains the object under the pointer, or null; set by OnUpdate and
        /// read by OnDoubleClick.
        /// </summary>
        private Building pickedBuilding;

        /// <summary>
        /// Camera position at index 0 and orbit target at index 1, as they were when the world
        /// level was last left; null until the first leave.
        /// </summary>
        protected Vector3[] camInfoWhenLeave;

        public WorldLevel()
            : base()
        {
        }

        public override void OnEnter(Dranonor.BaseObject obj)
        {
            base.OnEnter(obj);

            // Leaving building plan mode and clearing Building.current below mark that no building
            // is in focus at this level.
            manager.InPlanOfBuilding = false;
            Dranonor.Switch3DPanel.Instance.Toggle3D = true;
            // ui
            Dranonor.Global.DirectionalLight.shadowStrength = 1.0f;
            Dranonor.Global.mainCamera.backgroundColor = Dranonor.DefaultResources.BackgroundColor * 0.8f;
            SkyBoxManager.Instance.ShowSky(true);

            Dranonor.Building.current = null;
            Dranonor.World.current.plan.Show(true);
            // The world's own plan becomes FloorPlan.current for the display settings, the
            // candidates and the event below.
            Dranonor.FloorPlan.current = Dranonor.World.current.plan;
            for (int i = 0; i < Dranonor.World.current.buildingList.Count; ++i)
            {
                Building building = Dranonor.World.current.buildingList[i] as Building;
                building.Show(true);
            }

            Dranonor.SceneLoader.Instance.SetDefaultDisplaySetting();
            Dranonor.SceneLoader.Instance.GetDisplaySetting().ApplyHidden();
            Dranonor.SceneLoader.Instance.GetDisplaySetting().ApplyPickable();


            if (Dranonor.LevelManager.Instance.EnableFlyCamera == true)
            {
                // The first entry uses SceneLoader.camInfo if present, or else frames the whole
                // world. Later entries return to the view saved on leave, unless its target is the
                // zero vector, which is treated as having no saved view.
                if (camInfoWhenLeave == null)
                {
                    if (Dranonor.SceneLoader.Instance.camInfo == null)
                    {
                        FitCamereToWorld();
                    }
                    else
                    {
                        orbit.FlyTo(Dranonor.SceneLoader.Instance.camInfo, delegate
                        {
                            Dranonor.LevelManager.Instance.CompleteDelayLoadLevel(Dranonor.World.current);
                        });
                    }
                }
                else
                {

                    if (camInfoWhenLeave[1] == Vector3.zero)
                    {
                        FitCamereToWorld();
                    }
                    else
                    {
                        Dranonor.OrbitCamera.FlyEndDelegate func = delegate
                        {
                            Dranonor.LevelManager.Instance.CompleteDelayLoadLevel(Dranonor.World.current);
                        };
                        orbit.FlyTo(camInfoWhenLeave, func);
                    }
                }
            }
            else
            {
                // Without flying, the load completes at once.
                Dranonor.LevelManager.Instance.CompleteDelayLoadLevel(Dranonor.World.current);
            }

            CheckUnderGround();

            // The first entry captures the flare and later entries restore it, since OnLeave sets
            // it to null.
            if (mainLightFlare == null)
            {
                mainLightFlare = Dranonor.Global.DirectionalLight.flare;
            }
            else
            {
                Dranonor.Global.DirectionalLight.flare = mainLightFlare;
            }

            Dranonor.Selector.Instance.ClearSelection();
            Dranonor.Selector.Instance.ClearCandidate();

            // Every building, plus the world plan's own contents, becomes a selection candidate.
            for (int i = 0; i < Dranonor.World.current.buildingList.Count; ++i)
            {
                Building building = Dranonor.World.current.buildingList[i] as Building;

                Dranonor.Selector.Instance.AddCandidate(building);
            }

            AddFloorPlanCandidate(Dranonor.World.current.plan);

            Dranonor.BaseApp.Instance.BaseMapHide();


            Dranonor.EventManager.Instance.FireEvent(Dranonor.FloorPlan.current, Dranonor.EventType.FromInsideToOutside, new Dranonor.EventParamsFromInsideToOutside(Dranonor.FloorPlan.current));

            // Reflection map 0 is used here, while entering a floor plan sets map 1.
            if (RealtimeReflection.Instance)
            {
                RealtimeReflection.Instance.SetReflectionMap(0);
            }

        }

        /// <summary>
        /// Flies to a view of all buildings from a fixed direction, scaled by the half-diagonal of
        /// their combined bounds. Extents (6,0,8) give distance 10 and a position of center + (10,
        /// 8, -15). Empty bounds fall back to distance 10. The selector stays off until the
        /// flight's end callback re-enables it and completes the load.
        /// </summary>
        private void FitCamereToWorld()
        {
            Bounds bounds = CalculateWorldBound();
            Vector3 unit = new Vector3(1, 0.8f, -1.5f);

            Vector3 target = bounds.center;
            float distance = bounds.extents.magnitude;
            if (distance == 0)
            {
                distance = 10;
            }
            Dranonor.Selector.Instance.enabled = false;



            Dranonor.OrbitCamera.FlyEndDelegate func = delegate
            {
                Dranonor.Selector.Instance.enabled = true;
                Dranonor.LevelManager.Instance.CompleteDelayLoadLevel(Dranonor.World.current);
            };

            Vector3 pos = new Vector3(target.x + distance * unit.x, target.y + distance * unit.y, target.z + distance * unit.z);
            orbit.FlyTo(pos, target, 0.5f, func);

        }

        /// <summary>
        /// Combines the ValidBounds of all buildings. The first building's center seeds the result,
        /// so the default zero-size bounds at the origin does not pull the union towards the
        /// origin. With no buildings, the zero bounds is returned.
        /// </summary>
        private Bounds CalculateWorldBound()
        {
            Bounds bounds = new Bounds();
            bool isFirst = true;
            if (Dranonor.World.current.buildingList.Count > 0)
            {
                for (int i = 0; i < Dranonor.World.current.buildingList.Count; ++i)
                {
                    Building building = Dranonor.World.current.buildingList[i] as Building;
                    Bounds cur_bound = building.ValidBounds;
                    if (isFirst == true)
                    {
                        bounds.center = cur_bound.center;
                        isFirst = false;
                    }
                    bounds.Encapsulate(building.ValidBounds);
                }
            }
            return bounds;
        }




        /// <summary>
        /// Returns the object itself if it is a building, otherwise the nearest Building among its
        /// ParentObject ancestors, or null if there is none.
        /// </summary>
        Building GetBuildingFromPickedObj(Dranonor.BaseObject obj)
        {
            if (obj.ClsID == Dranonor.ObjClsID.kBuilding)
            {
                return obj as Building;
            }

            Dranonor.BaseObject parent = obj.ParentObject;
            while (parent != null)
            {
                if (parent is Building)
                {
                    return parent as Building;
                }
                parent = parent.ParentObject;
            }

            return null;
        }


        public override void OnUpdate()
        {
            UpdatePickPos();

            if (pickedBaseObj != null)
            {
                Building building = GetBuildingFromPickedObj(pickedBaseObj);
                if (building != null)
                {
                    pickedBuilding = building;
                }
                else
                {
                    pickedBuilding = null;
                }
            }
            else
            {
                pickedBuilding = null;
            }

        }

        public override void OnLeave()
        {
            base.OnLeave();
            // The flare is removed outside the world view and restored on the next OnEnter.
            Dranonor.Global.DirectionalLight.flare = null;

            // The array is allocated once and overwritten on every leave, so the next OnEnter can
            // fly back to this view.
            if (camInfoWhenLeave == null)
            {
                camInfoWhenLeave = new Vector3[2];
            }
            camInfoWhenLeave[0] = orbit.cam.transform.position;
            camInfoWhenLeave[1] = orbit.target.transform.position;


            // Forces a garbage collection whenever the world level is left.
            System.GC.Collect();
        }

        public override void OnDoubleClick(int index)
        {
            // The do/while(false) block lets each check exit with break. Only a double click with
            // index 0 on a picked building tagged "Building" does anything.
            do
            {
                if (index != 0)
                {
                    break;
                }

                if (pickedBuilding == null)
                {
                    break;
                }

                Dranonor.BaseObject picked = pickedBuilding;
                if (picked.CompareTag("Building"))
                {
                    // 双击进入FloorPlan的条件是该Building只有一层或是一个空Building
                    Building bd = picked as Building;
                    // Going straight to the first storey also needs the building's children to be
                    // loaded and built; otherwise the building level itself is entered.
                    if (bd.IsLoadedChildren && bd.IsBuildedChildren && (bd.IsEmpty() || bd.planList.Count == 1))
                    {
                        manager.ChangeObjLevel(bd.planList[0]);
                        break;
                    }
                    else
                    {
                        manager.ChangeObjLevel(bd);
                        break;
                    }
                }

            } while (false);

        }

        public override void OnClick(int index)
        {
        }

        /// <summary>
        /// Walks up from the hit transform, skipping objects without a BaseObject or with picking
        /// disabled, to the first building, wall, direct child of the world plan, screen,
        /// functional area or stretch. Returns null if none is found.
        /// </summary>
        public override Dranonor.BaseObject QueryPickObj(Transform trans)
        {
            Dranonor.BaseObject obj = null;
            while (trans != null)
            {

                Dranonor.BaseObject baseObj = trans.GetComponent<Dranonor.BaseObject>();

                if (baseObj == null || !baseObj.PickEnabled)
                {
                    trans = trans.parent;
                    continue;
                }

                if (baseObj.ClsID == Dranonor.ObjClsID.kBuilding)
                {
                    obj = baseObj;
                    break;
                }

                if (baseObj.ClsID == Dranonor.ObjClsID.kWall)
                {
                    obj = baseObj;
                    break;
                }

                if (baseObj.ParentObject == Dranonor.World.current.plan)
                {
                    obj = baseObj;
                    break;
                }

                if (baseObj.ClsID == Dranonor.ObjClsID.kScreen || baseObj.ClsID == Dranonor.ObjClsID.kFunctionalArea || baseObj.ClsID == Dranonor.ObjClsID.kStretch)
                {
                    obj = baseObj;
                    break;
                }

                trans = trans.parent;
            }
            return obj;
        }

        /// <summary>
        /// Works like QueryPickObj, but the object must also be a selection candidate, and
        /// sprinklers and pipelines qualify while stretches do not.
        /// </summary>
        public override Dranonor.BaseObject QuerySelectObj(Transform trans)
        {
            Dranonor.BaseObject obj = null;
            while (trans != null)
            {

                Dranonor.BaseObject baseObj = trans.GetComponent<Dranonor.BaseObject>();

                if (baseObj == null || !baseObj.IsCandidated || baseObj.PickEnabled == false)
                {
                    trans = trans.parent;
                    continue;
                }

                if (baseObj.ClsID == Dranonor.ObjClsID.kBuilding)
                {
                    obj = baseObj;
                    break;
                }

                if (baseObj.ClsID == Dranonor.ObjClsID.kWall)
                {
                    obj = baseObj;
                    break;
                }

                if (baseObj.ParentObject == Dranonor.World.current.plan)
                {
                    obj = baseObj;
                    break;
                }

                if (baseObj.ClsID == Dranonor.ObjClsID.kSprinkler)
                {
                    obj = baseObj;
                    break;
                }

                if (baseObj.ClsID == Dranonor.ObjClsID.kScreen || baseObj.ClsID == Dranonor.ObjClsID.kPipeLine || baseObj.ClsID == Dranonor.ObjClsID.kFunctionalArea)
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
