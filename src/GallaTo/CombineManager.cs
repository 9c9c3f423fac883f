/*
 * Turns a GallaTo floor plan's walls, placements, placement groups and rooms into core objects and
 * hands them to the base class's Combine steps. CombineFloorPlan filters each kind first: walls by
 * IsShowStatus, rooms by ShouldBuild, and placements and groups by the should-combine checks.
 * Those checks pass only while the static IsCombinePlacement flag is true. The constructor clears
 * that flag, so creating the instance through Instance turns placement combining off until the
 * flag is set again. AsynCombineFloorPlanAndBuild combines as a coroutine, then builds every
 * processor while driving the progress bar.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using System;
using TorveLin;

namespace GallaTo
{
    public class CombineManager : Dranonor.CombineManager
    {
        /// <summary>
        /// Hides the base Instance. The first access creates a GallaTo CombineManager, and later
        /// accesses return whatever the shared instance field holds.
        /// </summary>
        public static new Dranonor.CombineManager Instance
        {
            get
            {
                if (instance == null)
                {
                    InitInstance();
                }
                return instance;
            }
        }

        protected static void InitInstance()
        {
            // Replaces the shared instance with a new object whose constructor also clears
            // IsCombinePlacement.
            instance = new CombineManager();
        }

        public CombineManager()
        {
            // IsCombinePlacement is read through the base type elsewhere, so this sets the shared
            // flag for every caller, not just for this object.
            IsCombinePlacement = false;
        }

        public override void CombineFloorPlan(Dranonor.FloorPlan uPlan)
        {           
            Debug.Log("Start to combine floorplan");
            // uPlan must be a GallaTo FloorPlan. Any other type casts to null and the first list
            // access throws.
            FloorPlan plan = uPlan as FloorPlan;
            List<Core_Wall> walls = new List<Core_Wall>();
            List<Core_Placement> plcs = new List<Core_Placement>();
            List<Core_PlacementGroup> groups = new List<Core_PlacementGroup>();
            List<Core_Room> rooms = new List<Core_Room>();

            for (int i = 0; i < plan.wallList.Count; i++)
            {
                Dranonor.Wall wall = plan.wallList[i];
                if (!wall.IsShowStatus)
                {
                    continue;
                }

                // The core wall is taken from the wall as it is, not built through an Init helper
                // like the other kinds.
                walls.Add(plan.wallList[i].CoreWall);
            }

            // Both gathering and combining of placements and groups sit behind the flag; with it
            // false, only walls and rooms are combined.
            if (IsCombinePlacement)
            {
                for (int i = 0; i < plan.placementList.Count; i++)
                {
                    Dranonor.Placement plc = plan.placementList[i];
                    if (IsPlacementShouldCombine(plc))
                    {
                        plcs.Add(InitCorePlacement(plc));
                    }
                }

                for (int i = 0; i < plan.groupList.Count; i++)
                {
                    Dranonor.PlacementGroup group = plan.groupList[i];
                    if (IsGroupShouldCombine(group))
                    {
                        groups.Add(InitCorePlacementGroup(group));
                    }
                }
            }
            
            for (int i = 0; i < plan.roomList.Count; i++)
            {
                Dranonor.Room room = plan.roomList[i];
                if (!room.ShouldBuild)
                {
                    continue;
                }
                rooms.Add(InitCoreRoom(room));
            }

            CombineStraightWall(plan, walls);
            // Both wall passes receive the same filtered list.
            CombinePrefabWall(plan, walls);

            if (IsCombinePlacement)
            {
                CombinePlacements(plan, plcs);
                CombinePlacementGroups(plan, groups);
            }

            CombineRooms(plan, rooms);

            Debug.Log("Completion of combine floorplan");
        }

        /// <summary>
        /// This method does not check IsCombinePlacement itself; the filters do. So while the flag
        /// is false, both lists stay empty and the Combine calls receive empty lists.
        /// </summary>
        public void CombinePlacementOfFloorPlan(Dranonor.FloorPlan plan)
        {            
            List<Core_Placement> plcs = new List<Core_Placement>();
            List<Core_PlacementGroup> groups = new List<Core_PlacementGroup>();

            for (int i = 0; i < plan.placementList.Count; i++)
            {
                Dranonor.Placement plc = plan.placementList[i];
                if (IsPlacementShouldCombine(plc))
                {
                    plcs.Add(InitCorePlacement(plc));
                }
            }

            for (int i = 0; i < plan.groupList.Count; i++)
            {
                Dranonor.PlacementGroup group = plan.groupList[i];
                if (IsGroupShouldCombine(group))
                {
                    groups.Add(InitCorePlacementGroup(group));
                }
            }

            CombinePlacements(plan, plcs);
            CombinePlacementGroups(plan, groups);
        }

        /// <summary>
        /// Recursive: a group passes only if its own checks pass and every placement and sub-group
        /// under it passes too. One failing descendant at any depth keeps the whole group out,
        /// while an empty group passes on its own checks alone.
        /// </summary>
        public bool IsGroupShouldCombine(Dranonor.PlacementGroup group)
        {
            string id = group.ID;
            if (!IsObjectShouldCombine(group))
            {
                return false;
            }
            // Hidden or pickable ids stay out, and so does every group while IsCombinePlacement is
            // false.
            if (Dranonor.SceneLoader.Instance.GetDisplaySetting().GetHidden(id) || Dranonor.SceneLoader.Instance.GetDisplaySetting().GetPickable(id) || !IsCombinePlacement)
            {
                return false;
            }

            List<Dranonor.Placement> subPlcs = group.placementList;
            for (int i = 0; i < subPlcs.Count; i++)
            {
                if (!IsPlacementShouldCombine(subPlcs[i]))
                {
                    return false;
                }
            }

            List<Dranonor.PlacementGroup> subGroups = group.groupList;
            for (int i = 0; i < subGroups.Count; i++)
            {
                if (!IsGroupShouldCombine(subGroups[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The checks stop at the first failure, in this order: object checks, display settings and
        /// the flag, mesh info for the bundle, no properties, no received data, no negative scale
        /// axis, no user id or animation, then the bundle prefab.
        /// </summary>
        public bool IsPlacementShouldCombine(Dranonor.Placement plc)
        {
            string id = plc.ID;
            if (!IsObjectShouldCombine(plc))
            {
                return false;
            }
            if (Dranonor.SceneLoader.Instance.GetDisplaySetting().GetHidden(id) || Dranonor.SceneLoader.Instance.GetDisplaySetting().GetPickable(id) || !Dranonor.CombineManager.IsCombinePlacement)
            {
                return false;
            }
			
			string bundleid = plc.BundleId;
			if(Dranonor.BundleMeshInfoManager.Instance.GetChildMeshInfos(bundleid) == null)
			{
				return false;
			}			
			
            if (plc.PropertyDict.Count != 0)
            {
                return false;
            }

            if (plc.ReceiveDataEnabled)
            {
                return false;
            }

            Vector3 sca = plc.transform.localScale;
            // Any negative axis keeps the placement out, for example a scale of (-1, 1, 1).
            if (sca.x < 0 || sca.y < 0 || sca.z < 0)
            {
                return false;
            }
           
            if (!string.IsNullOrEmpty(plc.UserID) || plc.animInfo != null)
            {
                return false;
            }

            var bundleId = plc.BundleId;
            var bundleObj = Dranonor.BundleLibrary.Instance.FindBundleObj(bundleId);

            // When the bundle is not found, the prefab checks are skipped and the placement
            // passes. When it is found, it needs a prefab with no particle systems or particle
            // renderers among its children.
            if (bundleObj != null)
            {
                if (bundleObj.prefab == null)
                {                    
                    return false;
                }                

                var parSys = bundleObj.prefab.GetComponentsInChildren<ParticleSystem>();
                if (parSys.Length != 0)
                {                    
                    return false;
                }

                var parRenderers = bundleObj.prefab.GetComponentsInChildren<ParticleRenderer>();
                if (parRenderers.Length != 0)
                {                    
                    return false;
                }
            }


            return true;
        }

        public bool IsObjectShouldCombine(Dranonor.BaseObject uBaseObject)
        {
            // Shared by placements and groups: any entry in PropertyDict, a non-empty UserID or a
            // pickable id rules the object out.
            if (uBaseObject.PropertyDict.Count > 0 || !string.IsNullOrEmpty(uBaseObject.UserID))
            {              
                return false;
            }
            if (Dranonor.SceneLoader.Instance.GetDisplaySetting().GetPickable(uBaseObject.ID))
            {                
                return false;
            }
            return true;
        }

        public override IEnumerator AsynCombineFloorPlanAndBuild(Dranonor.FloorPlan uPlan)
        {
            float elapseTime = 0;
            float loadProg = 0;
            Dranonor.ProgressBar.Instance.gameObject.SetActive(true);
            Dranonor.ProgressBar.Instance.Progress.value = 0;
            FloorPlan plan = uPlan as FloorPlan;
            List<Core_Wall> walls = new List<Core_Wall>();
            List<Core_Placement> plcs = new List<Core_Placement>();
            List<Core_PlacementGroup> groups = new List<Core_PlacementGroup>();
            List<Core_Room> rooms = new List<Core_Room>();

            // Unlike CombineFloorPlan, this gathers every wall, placement and group with no
            // show-status, flag or should-combine check; only rooms are filtered, by ShouldBuild.
            for (int i = 0; i < plan.wallList.Count; i++)
            {
                walls.Add(plan.wallList[i].CoreWall);
            }
            for (int i = 0; i < plan.placementList.Count; i++)
            {
                Dranonor.Placement plc = plan.placementList[i];
                plcs.Add(InitCorePlacement(plc));
            }
            for (int i = 0; i < plan.groupList.Count; i++)
            {
                Dranonor.PlacementGroup group = plan.groupList[i];
                groups.Add(InitCorePlacementGroup(group));
            }
            for (int i = 0; i < plan.roomList.Count; i++)
            {
                Dranonor.Room room = plan.roomList[i];
                if (!room.ShouldBuild)
                {
                    continue;
                }
                rooms.Add(InitCoreRoom(room));
            }

            // Each combine step is followed by a 0.05 s wait so the bar can redraw, moving it from
            // 0 to 50 in steps of 10.
            Dranonor.ProgressBar.Instance.SetProgressBar(0, Language.get("载入中"));
            CombineStraightWall(plan, walls);            
            yield return new WaitForSeconds(0.05f);
            Dranonor.ProgressBar.Instance.SetProgressBar(10, Language.get("载入中"));
            CombinePrefabWall(plan, walls);            
            yield return new WaitForSeconds(0.05f);
            Dranonor.ProgressBar.Instance.SetProgressBar(20, Language.get("载入中"));
            CombinePlacements(plan, plcs);           
            yield return new WaitForSeconds(0.05f);
            Dranonor.ProgressBar.Instance.SetProgressBar(30, Language.get("载入中"));
            CombinePlacementGroups(plan, groups);            
            yield return new WaitForSeconds(0.05f);
            Dranonor.ProgressBar.Instance.SetProgressBar(40, Language.get("载入中"));
            CombineRooms(plan, rooms);            
            yield return new WaitForSeconds(0.05f);
            Dranonor.ProgressBar.Instance.SetProgressBar(50, Language.get("载入中"));

            List<Dranonor.CombineBaseProcessor> processorList = CombineProcessorList;
            // Processors fill the second half of the bar. elapseTime adds Time.fixedDeltaTime per
            // processor rather than measured time, so with a step of 0.02 the check first passes
            // on the third processor and then on every second one. loadProg lags one step behind:
            // with 10 processors, the yield at i = 2 shows 0.1 * 50 + 50 = 55.
            for (int i = 0; i < processorList.Count; ++i)
            {
                processorList[i].Build();
                if (elapseTime > 0.02f)
                {
                    elapseTime = 0;
                    float percent = loadProg;
                    Dranonor.ProgressBar.Instance.SetProgressBar(percent * 50 + 50, Language.get("载入中"));
                    yield return new WaitForSeconds(0.05f);
                }
                elapseTime += Time.fixedDeltaTime;
                loadProg = (float)i / (float)processorList.Count;
            }

            // The bar is set to 100 and hidden right away, with no wait between.
            Dranonor.ProgressBar.Instance.SetProgressBar(100, Language.get("载入完成"));
            Dranonor.ProgressBar.Instance.Hide();
            yield break;
        }

        /// <summary>
        /// Uses the same filter as CombineFloorPlan: only walls with IsShowStatus are returned.
        /// </summary>
        public override List<Core_Wall> GetCoreWallsInPlan(Dranonor.FloorPlan plan)
        {
            List<Core_Wall> resultWalls = new List<Core_Wall>();
            for (int i = 0; i < plan.wallList.Count; i++)
            {
                Dranonor.Wall wall = plan.wallList[i] as Dranonor.Wall;
                if (!wall.IsShowStatus)
                {
                    continue;
                }
                resultWalls.Add(plan.wallList[i].CoreWall);
            }
            return resultWalls;
        }

        /// <summary>
        /// Every placement is returned, without the should-combine filter used by the combine
        /// paths.
        /// </summary>
        public override List<Core_Placement> GetCorePlacementsInPlan(Dranonor.FloorPlan plan)
        {
            List<Core_Placement> resultPlacements = new List<Core_Placement>();
            for (int i = 0; i < plan.placementList.Count; i++)
            {
                Dranonor.Placement plc = plan.placementList[i] as Dranonor.Placement;
                resultPlacements.Add(InitCorePlacement(plc));
            }
            return resultPlacements;
        }

        /// <summary>
        /// Every group is returned without filtering.
        /// </summary>
        public override List<Core_PlacementGroup> GetCorePlacementGroupsInPlan(Dranonor.FloorPlan plan)
        {
            List<Core_PlacementGroup> resultPlacements = new List<Core_PlacementGroup>();
            for (int i = 0; i < plan.groupList.Count; i++)
            {
                Dranonor.PlacementGroup group = plan.groupList[i] as Dranonor.PlacementGroup;
                resultPlacements.Add(InitCorePlacementGroup(group));
            }
            return resultPlacements;
        }

        /// <summary>
        /// Only rooms marked ShouldBuild are returned, matching the room filter in both combine
        /// paths.
        /// </summary>
        public override List<Core_Room> GetCoreRoomsInPlan(Dranonor.FloorPlan plan)
        {
            List<Core_Room> resultRooms = new List<Core_Room>();
            for (int i = 0; i < plan.roomList.Count; i++)
            {
                Dranonor.Room room = plan.roomList[i];
                if (!room.ShouldBuild)
                {
                    continue;
                }
                resultRooms.Add(InitCoreRoom(room));
            }
            return resultRooms;
        }
    }
}
