/*
 * Drives mesh combining: it sorts the walls, placements, placement groups, doors or windows and
 * rooms of a floor plan into processors, builds them and hands back their CombineObject batches.
 * Each Create method registers its processor in CombineProcessorList. That list is shared state:
 * the world passes and the GetCombine methods clear it, fill it, build it with BuildProcessors and
 * read it back through GetAllCombineObjects. Every Combine method except CombineDoorOrWins has an
 * Asyn coroutine twin that feeds the same processors but waits at intervals, spreading the work
 * over frames. The Init methods turn scene objects into Core_ data, capturing transforms, changed
 * materials and floor meshes.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using TorveLin;

namespace Dranonor {
    public class CombineManager {

        #region temporal singleton

        /// <summary>
        /// Copied into the PickEnabled of batches that GetCombineObject creates for an already
        /// known render id.
        /// </summary>
        public static bool PickEnabled = false;
        /// <summary>
        /// When false, CombineRooms skips floors and InitCoreRoom copies no floor mesh;
        /// AsynCombineRooms does not read it.
        /// </summary>
        public static bool IsCombineFloor = true;
        public static bool IsCombinePlacement = true;
        public static bool IsCombineDoorOrWin = false;
        protected static CombineManager instance;

        public static CombineManager Instance {
            get {
                if (instance == null) {
                    InitInstance();
                }
                return instance;
            }
        }

        protected static void InitInstance() {
        }

        #endregion

        /// <summary>
        /// Every Create method appends here, and Build, bounds work and GetAllCombineObjects read
        /// from here. Whoever clears it drops the processors of any earlier pass.
        /// </summary>
        public List<CombineBaseProcessor> CombineProcessorList = new List<CombineBaseProcessor>();

        public IEnumerator DelayCombineWorld() {
            DateTime start = DateTime.Now;
            // Starting empty means processors from a previous pass are not built again.
            CombineProcessorList.Clear();
            float allElapseTime = 0;
            float elapseTime = 0;
            var bdList = World.current.buildingList;
            for (int i = 0; i < bdList.Count; i++) {
                Building bd = bdList[i];
                Bounds validBounds = new Bounds();
                // Only buildings whose children are both loaded and built are combined and marked.
                // The others stay unmarked but still get their bounds recalculated below.
                if (bd.IsLoadedChildren && bd.IsBuildedChildren) {
                    for (int pli = 0; pli < bd.planList.Count; pli++) {
                        CombineFloorPlan(bd.planList[pli]);
                        bd.planList[pli].IsCombined = true;
                        validBounds.Encapsulate(bd.planList[pli].ValidBounds);
                        // The counter grows by Time.fixedDeltaTime per plan, not by wall-clock
                        // time, and carries over into the build loop. With a fixedDeltaTime of 0.2
                        // it reads 0.2, 0.4 and then 0.6, so the third plan waits for the next
                        // fixed update and resets it.
                        allElapseTime += Time.fixedDeltaTime;
                        elapseTime += Time.fixedDeltaTime;
                        if (elapseTime > 0.5f) {
                            elapseTime = 0;
                            yield return new WaitForFixedUpdate();
                        }
                    }
                    bd.IsCombined = true;
                }
            }
            // The world's own plan is combined after all buildings. Its ValidBounds are then reset
            // to an empty Bounds at the origin.
            CombineFloorPlan(World.current.plan);
            World.current.plan.IsCombined = true;
            World.current.plan.ValidBounds = new Bounds();
            // Build runs once per processor only after every plan has been fed, so objects added
            // by later plans are included.
            for (int i = 0; i < CombineProcessorList.Count; i++) {
                CombineProcessorList[i].Build();
                allElapseTime += Time.fixedDeltaTime;
                elapseTime += Time.fixedDeltaTime;
                if (elapseTime > 0.5f) {
                    elapseTime = 0;
                    yield return new WaitForFixedUpdate();
                }
            }
            // Bounds are recalculated for every building, combined or not, once all processors are
            // built.
            for (int i = 0; i < bdList.Count; i++) {
                Building bd = bdList[i];
                bd.CalFacadeBounds();
                for (int ri = 0; ri < bd.planList.Count; ri++) {
                    bd.planList[ri].CalBounds();
                }
            }
            yield return new WaitForFixedUpdate();
        }

        /// <summary>
        /// 地皮
        /// </summary>
        public virtual void CombineWorld() {
            // Follows the same sequence as DelayCombineWorld in one call, with no waits and no
            // time counter.
            DateTime start = DateTime.Now;
            CombineProcessorList.Clear();
            var bdList = World.current.buildingList;
            for (int i = 0; i < bdList.Count; i++) {
                Building bd = bdList[i];
                Bounds validBounds = new Bounds();
                if (bd.IsLoadedChildren && bd.IsBuildedChildren) {
                    for (int pli = 0; pli < bd.planList.Count; pli++) {
                        CombineFloorPlan(bd.planList[pli]);
                        bd.planList[pli].IsCombined = true;
                        validBounds.Encapsulate(bd.planList[pli].ValidBounds);
                    }
                    bd.IsCombined = true;
                }
            }
            CombineFloorPlan(World.current.plan);
            World.current.plan.IsCombined = true;
            World.current.plan.ValidBounds = new Bounds();
            for (int i = 0; i < CombineProcessorList.Count; i++) {
                CombineProcessorList[i].Build();
            }
            for (int i = 0; i < bdList.Count; i++) {
                Building bd = bdList[i];
                bd.CalFacadeBounds();
                for (int ri = 0; ri < bd.planList.Count; ri++) {
                    bd.planList[ri].CalBounds();
                }
            }
        }

        /// <summary>
        /// Builds processors in registration order.
        /// </summary>
        public void BuildProcessors() {
            for (int i = 0; i < CombineProcessorList.Count; i++) {
                CombineProcessorList[i].Build();
            }
        }
        /// <summary>
        /// Copies the batches of all processors, in processor order, into a new list. Adding to or
        /// removing from the result leaves the processors' own lists unchanged.
        /// </summary>
        public List<CombineObject> GetAllCombineObjects() {
            List<CombineObject> comObjs = new List<CombineObject>();
            for (int i = 0; i < CombineProcessorList.Count; i++) {
                comObjs.AddRange(CombineProcessorList[i].GetCombineObjs());
            }
            return comObjs;
        }

        /// <summary>
        /// Here each lookup returns a new empty list. The GetCombine methods then build empty
        /// processors and return no batches unless a subclass overrides this.
        /// </summary>
        public virtual List<TorveLin.Core_Wall> GetCoreWallsInPlan(FloorPlan plan) {
            return new List<TorveLin.Core_Wall>();
        }

        public virtual List<TorveLin.Core_Placement> GetCorePlacementsInPlan(FloorPlan plan) {
            return new List<Core_Placement>();
        }
        public virtual List<TorveLin.Core_PlacementGroup> GetCorePlacementGroupsInPlan(FloorPlan plan) {
            return new List<Core_PlacementGroup>();
        }
        public virtual List<TorveLin.Core_Room> GetCoreRoomsInPlan(FloorPlan plan) {
            return new List<Core_Room>();
        }

        /// <summary>
        /// Empty here, so the world passes register no processors from this class alone.
        /// </summary>
        public virtual void CombineFloorPlan(FloorPlan plan) {

        }

        /// <summary>
        /// Here it only waits 0.05 seconds of scaled time.
        /// </summary>
        public virtual IEnumerator AsynCombineFloorPlanAndBuild(FloorPlan plan) {
            yield return new WaitForSeconds(0.05f);
        }

        /// <summary>
        /// Groups visible prefab walls by BundleID and feeds them to a single prefab wall
        /// processor, one bundle at a time.
        /// </summary>
        public void CombinePrefabWall(FloorPlan plan, List<Core_Wall> wallList) {
            Dictionary<string, List<Core_PrefabWall>> pbWallList = new Dictionary<string, List<Core_PrefabWall>>();
            for (int i = 0; i < wallList.Count; i++) {
                Core_Wall wall = wallList[i];
                if (wall.IsShowStatus) {
                    if (wall is Core_PrefabWall) {
                        Core_PrefabWall pbWall = wall as Core_PrefabWall;
                        if (!pbWallList.ContainsKey(pbWall.BundleID)) {
                            pbWallList.Add(pbWall.BundleID, new List<Core_PrefabWall>());
                        }
                        // A wall split into sub-walls is replaced by its sub-walls. They go under
                        // the parent's BundleID and are not checked for visibility themselves.
                        if (pbWall.subWallList.Count == 0) {
                            pbWallList[pbWall.BundleID].Add(pbWall);
                        } else {
                            List<Core_Wall> subWalls = wall.subWallList;
                            for (int wi = 0; wi < subWalls.Count; wi++) {
                                Core_PrefabWall subPrefabWall = subWalls[wi] as Core_PrefabWall;
                                pbWallList[pbWall.BundleID].Add(subPrefabWall);
                            }
                        }
                    }
                }
            }

            // One processor serves the whole plan. InitCurPrefabBundleObj switches it to each
            // bundle before that bundle's walls are added, so the init call must come first. The
            // lookup result is passed on without a null test.
            CombinePrefabWallProcessor cpbWall = CreateCombinePrefabWallProcessor(plan);
            foreach (string bundleId in pbWallList.Keys) {
                BundleObj bundleObj = BundleLibrary.Instance.FindBundleObj(bundleId);
                List<Core_PrefabWall> walls = pbWallList[bundleId];
                cpbWall.InitCurPrefabBundleObj(bundleObj);
                for (int wi = 0; wi < walls.Count; wi++) {
                    cpbWall.AddObject(walls[wi]);
                }
            }
        }

        /// <summary>
        /// Nothing is filtered: every group goes into one newly registered processor.
        /// </summary>
        protected void CombinePlacementGroups(FloorPlan plan, List<Core_PlacementGroup> groupList) {
            CombinePlacementGroupProcessor comGroups = CreateCombinePlacementGroupClass(plan);
            for (int gi = 0; gi < groupList.Count; gi++) {
                Core_PlacementGroup group = groupList[gi];
                comGroups.AddObject(group);
            }
        }

        protected void CombinePlacements(FloorPlan plan, List<Core_Placement> plcList) {
            // Grouping by BundleId lets each bundle be looked up and initialised once for all its
            // placements.
            Dictionary<string, List<Core_Placement>> plcs = new Dictionary<string, List<Core_Placement>>();
            for (int i = 0; i < plcList.Count; i++) {
                Core_Placement plc = plcList[i];
                if (!plcs.ContainsKey(plc.BundleId)) {
                    plcs.Add(plc.BundleId, new List<Core_Placement>());
                }
                plcs[plc.BundleId].Add(plc);
            }
            CombinePlacementProcessor cplcClass = CreateCombinePlacementClass(plan);
            foreach (string bid in plcs.Keys) {
                BundleObj bundleObj = BundleLibrary.Instance.FindBundleObj(bid);
                List<Core_Placement> _plcs = plcs[bid];
                // A missing bundle or prefab is logged and its placements are skipped. A false
                // result from InitCurPrefabBundleObj skips them silently. The processor stays
                // registered and is built even if every bundle is skipped.
                if (bundleObj == null || bundleObj.prefab == null) {
                    Debug.LogError(bid + " bundleObj or prefabObj is null");
                    continue;
                } else {
                    bool isValid = cplcClass.InitCurPrefabBundleObj(bundleObj);
                    if (!isValid) {
                        continue;
                    }
                }
                for (int pi = 0; pi < _plcs.Count; pi++) {
                    cplcClass.AddObject(_plcs[pi]);
                }
            }

        }

        /// <summary>
        /// Only visible Core_StraightManualWall entries are taken; other wall types are ignored.
        /// </summary>
        public void CombineStraightWall(FloorPlan plan, List<Core_Wall> wallList) {
            CombineStraightWallProcessor csw = CreateCombineStraightWallProcessor(plan);
            for (int wi = 0; wi < wallList.Count; wi++) {
                Core_Wall wall = wallList[wi];
                if (wall.IsShowStatus) {
                    if (wall is Core_StraightManualWall) {
                        Core_StraightManualWall sw = wall as Core_StraightManualWall;
                        // Sub-walls replace the parent and are added without their own visibility
                        // or type check.
                        if (wall.subWallList.Count > 0) {
                            for (int swi = 0; swi < wall.subWallList.Count; swi++) {
                                Core_Wall sub_wall = wall.subWallList[swi];
                                csw.AddObject(sub_wall);
                            }
                        } else {
                            csw.AddObject(sw);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Doors and windows are grouped by BundleId with no visibility filter. Bundles with no
        /// object or prefab, or a failed init, are skipped as in CombinePlacements.
        /// </summary>
        public void CombineDoorOrWins(FloorPlan plan, List<Core_DoorOrWindow> doorOrWinList) {
            Dictionary<string, List<Core_Placement>> pbWallList = new Dictionary<string, List<Core_Placement>>();
            for (int i = 0; i < doorOrWinList.Count; i++) {
                Core_Placement doorOrWin = doorOrWinList[i];
                if (!pbWallList.ContainsKey(doorOrWin.BundleId)) {
                    pbWallList.Add(doorOrWin.BundleId, new List<Core_Placement>());
                }
                pbWallList[doorOrWin.BundleId].Add(doorOrWin);
            }

            CombineDoorOrWinsProcessor cDoorOrWin = CreateCombineDoorOrWinProcessor(plan);
            foreach (string bundleId in pbWallList.Keys) {
                BundleObj bundleObj = BundleLibrary.Instance.FindBundleObj(bundleId);
                List<Core_Placement> doorOrWins = pbWallList[bundleId];
                if (bundleObj == null || bundleObj.prefab == null) {
                    Debug.LogError(bundleId + " bundleObj or prefabObj is null");
                    continue;
                } else {
                    bool isValid = cDoorOrWin.InitCurPrefabBundleObj(bundleObj);
                    if (!isValid) {
                        continue;
                    }
                }
                for (int wi = 0; wi < doorOrWins.Count; wi++) {
                    cDoorOrWin.AddObject(doorOrWins[wi]);
                }
            }
        }


        /// <summary>
        /// All three processors are registered even for an empty room list, so each is still built
        /// later.
        /// </summary>
        protected void CombineRooms(FloorPlan plan, List<TorveLin.Core_Room> roomList) {
            CombineFloorProcessor cfc = CreateCombineFloorClass(plan);
            CombineCeilingProcessor cceiling = CreateCombineCeilingClass(plan);
            CombineRoofProcessor croof = CreateCombineRoofClass(plan);
            for (int ri = 0; ri < roomList.Count; ri++) {
                TorveLin.Core_Room room = roomList[ri];
                TorveLin.Core_Roof tempRoof = room.GetRoof();
                TorveLin.Core_Ceiling tempCeiling = room.GetCeiling();
                TorveLin.Core_Floor tempFloor = room.GetFloor();
                // Floors also need IsCombineFloor, while ceilings and roofs need only IsShown.
                // GetRoof, GetCeiling and GetFloor results are used without a null test.
                if (IsCombineFloor && tempFloor.IsShown) {
                    cfc.AddObject(tempFloor);
                }
                if (tempCeiling.IsShown) {
                    cceiling.AddObject(tempCeiling);
                }
                if (tempRoof.IsShown) {
                    croof.AddObject(tempRoof);
                }
            }
        }

        /// <summary>
        /// Unlike CombineRooms, every floor, ceiling and roof is added regardless of IsShown or
        /// IsCombineFloor.
        /// </summary>
        public IEnumerator AsynCombineRooms(FloorPlan plan, List<TorveLin.Core_Room> roomList) {
            float elapseTime = 0;
            CombineFloorProcessor cfc = CreateCombineFloorClass(plan);
            CombineCeilingProcessor cceiling = CreateCombineCeilingClass(plan);
            CombineRoofProcessor croof = CreateCombineRoofClass(plan);
            int count = roomList.Count;
            for (int ri = 0; ri < roomList.Count; ri++) {
                TorveLin.Core_Room room = roomList[ri];
                TorveLin.Core_Roof tempRoof = room.GetRoof();
                TorveLin.Core_Ceiling tempCeiling = room.GetCeiling();
                TorveLin.Core_Floor tempFloor = room.GetFloor();
                cfc.AddObject(tempFloor);
                cceiling.AddObject(tempCeiling);
                croof.AddObject(tempRoof);
                // The counter is tested before it grows, and only after the item is added, so the
                // first item never waits. With a fixedDeltaTime of 0.02 the counter is 0.02 at the
                // second check (not above 0.02) and 0.04 at the third. The third check waits 0.05
                // seconds and resets, and after that every second item waits.
                if (elapseTime > 0.02f) {
                    elapseTime = 0;
                    yield return new WaitForSeconds(0.05f);
                }
                elapseTime += Time.fixedDeltaTime;

            }
        }

        public IEnumerator AsynCombineStraightWall(FloorPlan plan, List<Core_Wall> wallList) {
            float elapseTime = 0;
            CombineStraightWallProcessor csw = CreateCombineStraightWallProcessor(plan);
            for (int wi = 0; wi < wallList.Count; wi++) {
                Core_Wall wall = wallList[wi];
                // Hidden walls leave through continue before the counter grows, so they never
                // bring a wait closer.
                if (!wall.IsShowStatus) {
                    continue;
                }
                if (wall is Core_StraightManualWall) {
                    Core_StraightManualWall sw = wall as Core_StraightManualWall;
                    if (wall.subWallList.Count > 0) {
                        for (int swi = 0; swi < wall.subWallList.Count; swi++) {
                            Core_Wall sub_wall = wall.subWallList[swi];
                            csw.AddObject(sub_wall);
                        }
                    } else {
                        csw.AddObject(sw);
                    }
                }
                if (elapseTime > 0.02f) {
                    elapseTime = 0;
                    yield return new WaitForSeconds(0.05f);
                }
                elapseTime += Time.fixedDeltaTime;
            }
        }

        /// <summary>
        /// Every grouped placement is added. Unlike CombinePlacements, neither the bundle lookup
        /// nor the return of InitCurPrefabBundleObj is used to skip a bundle.
        /// </summary>
        public IEnumerator AsynCombinePlacements(FloorPlan plan, List<Core_Placement> plcList) {
            float elapseTime = 0;
            Dictionary<string, List<Core_Placement>> plcs = new Dictionary<string, List<Core_Placement>>();
            for (int i = 0; i < plcList.Count; i++) {
                Core_Placement plc = plcList[i];
                if (!plcs.ContainsKey(plc.BundleId)) {
                    plcs.Add(plc.BundleId, new List<Core_Placement>());
                }
                plcs[plc.BundleId].Add(plc);
            }
            CombinePlacementProcessor cplcClass = CreateCombinePlacementClass(plan);
            foreach (string bid in plcs.Keys) {
                BundleObj bundleObj = BundleLibrary.Instance.FindBundleObj(bid);
                List<Core_Placement> _plcs = plcs[bid];
                cplcClass.InitCurPrefabBundleObj(bundleObj);
                for (int pi = 0; pi < _plcs.Count; pi++) {
                    cplcClass.AddObject(_plcs[pi]);
                    // Waits are checked per placement, not per bundle, so a large bundle can be
                    // split across several waits.
                    if (elapseTime > 0.02f) {
                        elapseTime = 0;
                        yield return new WaitForSeconds(0.05f);
                    }
                    elapseTime += Time.fixedDeltaTime;
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as CombinePlacementGroups, adding every group while the counter
        /// paces the waits.
        /// </summary>
        public IEnumerator AsynCombinePlacementGroups(FloorPlan plan, List<Core_PlacementGroup> groupList) {
            float elapseTime = 0;
            CombinePlacementGroupProcessor comGroups = CreateCombinePlacementGroupClass(plan);
            for (int gi = 0; gi < groupList.Count; gi++) {
                Core_PlacementGroup group = groupList[gi];
                comGroups.AddObject(group);
                if (elapseTime > 0.02f) {
                    elapseTime = 0;
                    yield return new WaitForSeconds(0.05f);
                }
                elapseTime += Time.fixedDeltaTime;
            }
        }

        /// <summary>
        /// Groups walls exactly as CombinePrefabWall does. Only the adding loop can wait; the
        /// grouping pass runs in one go.
        /// </summary>
        public IEnumerator AsynCombinePrefabWall(FloorPlan plan, List<Core_Wall> wallList) {
            float elapseTime = 0;
            Dictionary<string, List<Core_PrefabWall>> prefabWalls = new Dictionary<string, List<Core_PrefabWall>>();
            for (int i = 0; i < wallList.Count; i++) {
                Core_Wall wall = wallList[i];
                if (wall.IsShowStatus) {
                    if (wall is Core_PrefabWall) {
                        Core_PrefabWall pbWall = wall as Core_PrefabWall;
                        if (!prefabWalls.ContainsKey(pbWall.BundleID)) {
                            prefabWalls.Add(pbWall.BundleID, new List<Core_PrefabWall>());
                        }
                        if (pbWall.subWallList.Count == 0) {
                            prefabWalls[pbWall.BundleID].Add(pbWall);
                        } else {
                            List<Core_Wall> subWalls = wall.subWallList;
                            for (int wi = 0; wi < subWalls.Count; wi++) {
                                Core_PrefabWall subPrefabWall = subWalls[wi] as Core_PrefabWall;
                                prefabWalls[pbWall.BundleID].Add(subPrefabWall);
                            }
                        }
                    }
                }
            }
            CombinePrefabWallProcessor cpw = CreateCombinePrefabWallProcessor(plan);
            foreach (string bundleId in prefabWalls.Keys) {
                BundleObj bundleObj = BundleLibrary.Instance.FindBundleObj(bundleId);
                List<Core_PrefabWall> walls = prefabWalls[bundleId];
                cpw.InitCurPrefabBundleObj(bundleObj);
                for (int wi = 0; wi < walls.Count; wi++) {
                    cpw.AddObject(walls[wi]);
                    if (elapseTime > 0.02f) {
                        elapseTime = 0;
                        yield return new WaitForSeconds(0.05f);
                    }
                    elapseTime += Time.fixedDeltaTime;
                }
            }
        }

        /// <summary>
        /// Clears the shared list first, so the result holds only this plan's straight-wall batches
        /// and earlier processors are dropped from the list.
        /// </summary>
        public List<CombineObject> GetCombineStraightWalls(FloorPlan plan) {
            CombineProcessorList.Clear();
            CombineStraightWall(plan, GetCoreWallsInPlan(plan));
            BuildProcessors();
            return GetAllCombineObjects();
        }

        /// <summary>
        /// Clears the shared list first, like GetCombineStraightWalls, and returns only prefab wall
        /// batches for this plan.
        /// </summary>
        public List<CombineObject> GetCombinePrefabWalls(FloorPlan plan) {
            CombineProcessorList.Clear();
            CombinePrefabWall(plan, GetCoreWallsInPlan(plan));
            BuildProcessors();
            return GetAllCombineObjects();
        }


        /// <summary>
        /// Clears the shared list first. The result mixes the floor, ceiling and roof batches of
        /// this plan.
        /// </summary>
        public List<CombineObject> GetCombineRooms(FloorPlan plan) {
            CombineProcessorList.Clear();
            CombineRooms(plan, GetCoreRoomsInPlan(plan));
            BuildProcessors();
            return GetAllCombineObjects();
        }

        /// <summary>
        /// Each Create call makes and registers a new processor. Running two Combine methods on one
        /// plan gives two separate processors.
        /// </summary>
        protected CombineStraightWallProcessor CreateCombineStraightWallProcessor(FloorPlan plan) {
            CombineStraightWallProcessor cw = new CombineStraightWallProcessor(plan);
            CombineProcessorList.Add(cw);
            return cw;
        }

        protected CombineDoorOrWinsProcessor CreateCombineDoorOrWinProcessor(FloorPlan plan) {
            CombineDoorOrWinsProcessor cdoorOrWin = new CombineDoorOrWinsProcessor(plan);
            CombineProcessorList.Add(cdoorOrWin);
            return cdoorOrWin;
        }

        public CombinePrefabWallProcessor CreateCombinePrefabWallProcessor(FloorPlan plan) {
            CombinePrefabWallProcessor cw = new CombinePrefabWallProcessor(plan);
            CombineProcessorList.Add(cw);
            return cw;
        }

        public CombinePlacementProcessor CreateCombinePlacementClass(FloorPlan plan) {
            CombinePlacementProcessor cplace = new CombinePlacementProcessor(plan);
            CombineProcessorList.Add(cplace);
            return cplace;
        }
        public CombinePlacementGroupProcessor CreateCombinePlacementGroupClass(FloorPlan plan) {
            CombinePlacementGroupProcessor croom = new CombinePlacementGroupProcessor(plan);
            CombineProcessorList.Add(croom);
            return croom;
        }
        CombineFloorProcessor CreateCombineFloorClass(FloorPlan plan) {
            CombineFloorProcessor cfc = new CombineFloorProcessor(plan);
            CombineProcessorList.Add(cfc);
            return cfc;
        }
        CombineCeilingProcessor CreateCombineCeilingClass(FloorPlan plan) {
            CombineCeilingProcessor cceiling = new CombineCeilingProcessor(plan);
            CombineProcessorList.Add(cceiling);
            return cceiling;
        }
        CombineRoofProcessor CreateCombineRoofClass(FloorPlan plan) {
            CombineRoofProcessor croof = new CombineRoofProcessor(plan);
            CombineProcessorList.Add(croof);
            return croof;
        }

        /// <summary>
        /// Copies a placement's id, local transform, bundle id and custom texture id into a new
        /// Core_Placement, then records each material that has changed since load.
        /// </summary>
        public Core_Placement InitCorePlacement(Placement plc) {
            Core_Placement obj = new Core_Placement();
            obj.ID = plc.ID;
            obj.LocalPosition = plc.transform.localPosition;
            obj.LocalRotation = plc.transform.localRotation;
            obj.LocalScale = plc.transform.localScale;
            obj.BundleId = plc.BundleId;
            obj.CostomTexBundleId = plc.GetCustomTextureID();
            Dictionary<string, MatManager.MatConfig> matCfgs = plc.MatCfgInfo;
            RendererWrapper[] reWrappers = plc.cachedRenderers;
            // Returns null when there are no cached renderers or any scale axis is below 0.01. A
            // mirrored axis such as an x of -1 also counts. InitCorePlacementGroup drops such
            // nulls.
            if (reWrappers == null || obj.LocalScale.x < 0.01f || obj.LocalScale.y < 0.01f || obj.LocalScale.z < 0.01f)      //无子物体或物体缩放为0
            {
                return null;
            }
            for (int ri = 0; ri < reWrappers.Length; ri++) {
                for (int mti = 0; mti < reWrappers[ri].mats.Count; mti++) {
                    string matHash = reWrappers[ri].rawMatHash[mti];
                    // Only material slots whose current hash differs from the raw hash are
                    // recorded. Unchanged slots add nothing to MatLoadInfo.
                    if (matHash != reWrappers[ri].mats[mti].hash) {
                        int matIndex = MatManager.Instance.CollectSaveMats(reWrappers[ri].mats[mti]);
                        // Shadow flags are stored as 0 or 1.
                        int shadowC = reWrappers[ri].castShadows ? 1 : 0;
                        int shadowR = reWrappers[ri].receiveShadows ? 1 : 0;
                        int reflec = reWrappers[ri].reflection;
                        Transform tParent = reWrappers[ri].Render.transform;
                        // The key starts with the raw material index, then climbs through untagged
                        // objects, adding each one's sibling index, and stops at the first tagged
                        // one. Take raw index 2 on an untagged renderer at sibling index 3, under
                        // an untagged parent at sibling index 0 whose own parent is tagged: the
                        // key is 2.3.0. A tagged renderer gives just 2.
                        string matInfo = reWrappers[ri].GetMatRawIndex(mti).ToString() + ".";
                        while (tParent.tag == "Untagged") {
                            matInfo += tParent.GetSiblingIndex() + ".";
                            tParent = tParent.parent;
                        }
                        // Each entry maps the path key to the saved material index and the
                        // renderer's shadow and reflection settings.
                        obj.MatLoadInfo.Add(matInfo, new Core_Placement.LoadMatConfig(matIndex.ToString(), shadowC, shadowR, reflec));
                        MatManager.Instance.loadMats = MatManager.Instance.willSaveMats;
                    }

                }

            }
            return obj;
        }

        /// <summary>
        /// Recursive, so nested groups convert the same way. Placements that convert to null are
        /// dropped; nested groups never are, since this method always returns an object.
        /// </summary>
        public Core_PlacementGroup InitCorePlacementGroup(PlacementGroup group) {
            Core_PlacementGroup cGroup = new Core_PlacementGroup();
            cGroup.ID = group.ID;
            cGroup.LocalPosition = group.transform.localPosition;
            cGroup.LocalRotation = group.transform.localRotation;
            cGroup.LocalScale = group.transform.localScale;
            for (int pi = 0; pi < group.placementList.Count; pi++) {
                Core_Placement place = InitCorePlacement(group.placementList[pi]);
                if (place != null) {
                    cGroup.PlacementList.Add(place);
                }
            }
            for (int gi = 0; gi < group.groupList.Count; gi++) {
                cGroup.GroupList.Add(InitCorePlacementGroup(group.groupList[gi]));
            }
            return cGroup;
        }

        /// <summary>
        /// Ceiling and roof go through the same copier as the floor, which the Floor and Core_Floor
        /// parameter types allow. Without IsCombineFloor, the core floor keeps whatever the new
        /// Core_Room gave it.
        /// </summary>
        public Core_Room InitCoreRoom(Room room) {
            Core_Room croom = new Core_Room();
            Core_Floor cfloor = croom.GetFloor();
            Core_Ceiling cceiling = croom.GetCeiling();
            Core_Roof croof = croom.GetRoof();
            Floor floor = room.GetFloor();
            Ceiling ceiling = room.GetCeiling();
            Roof roof = room.GetRoof();
            if (IsCombineFloor) {
                FillFloorMeshInfo(floor, cfloor);
            }
            FillFloorMeshInfo(ceiling, cceiling);
            FillFloorMeshInfo(roof, croof);
            return croom;
        }
        /// <summary>
        /// Reading mesh and material rather than sharedMesh and sharedMaterial makes Unity give
        /// this object its own instances. Position is world space, unlike the local transforms kept
        /// for placements.
        /// </summary>
        protected void FillFloorMeshInfo(Floor floor, Core_Floor coreFloor) {
            MeshFilter meshFilter = floor.GetComponent<MeshFilter>();
            MeshRenderer meshRenderer = floor.GetComponent<MeshRenderer>();
            Mesh mesh = meshFilter.mesh;
            coreFloor.MeshVertices = mesh.vertices;
            coreFloor.MeshUV = mesh.uv;
            coreFloor.MeshNormals = mesh.normals;
            coreFloor.TextureBundleID = floor.TextureBundleID;
            coreFloor.BundleMat = meshRenderer.material;
            // One index array per submesh: a mesh with two submeshes gives Triangles two arrays,
            // filled by GetIndices in submesh order.
            coreFloor.Triangles = new int[mesh.subMeshCount][];
            coreFloor.Position = floor.transform.position;
            for (int i = 0; i < mesh.subMeshCount; i++) {
                coreFloor.Triangles[i] = mesh.GetIndices(i);
            }
            coreFloor.IsShown = floor.StateShow;
        }
    }
}
