/*
 * Turns one floor of the source model into export nodes and textured wall batches. ParseChildren
 * does the parsing, called either from the constructor or directly by World on its plan. It builds
 * the rooms, sorts the straight manual wall pieces into per-texture lists for each face, and
 * attaches everything else as children, putting groups and placements under the first room that
 * contains them. Export writes every child, then the wall batches, then the floor's own entry, all
 * into the same flat data map. ExportPlacments is a narrower pass that writes placement content
 * only.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using Dranonor;

namespace GallaTo.Export.Class_4
{
    /// <summary>
    /// Exports one floor. Rooms, placement groups, placements, doors and windows, prefab walls,
    /// routes, labels, leak lines and pipes become children; straight walls are written as
    /// triangle batches grouped by texture.
    /// </summary>
    public class FloorPlan : BaseGroup
    {
        private Dranonor.FloorPlan uFloorPlan;
        private Vector3 offset;
        /// <summary>
        /// This holds only the rooms that were exported, in plan order. FindContainRoom searches
        /// it.
        /// </summary>
        private List<Room> roomList = new List<Room>();
        /// <summary>
        /// This holds every straight wall piece, and it feeds the body batches.
        /// </summary>
        private List<StraightWall> straightWallList = new List<StraightWall>();
        /// <summary>
        /// This maps a texture bundle id to the pieces whose right face uses it; the map below does
        /// the same for the left face. Each piece sits in exactly one list of each map and also in
        /// straightWallList.
        /// </summary>
        private Dictionary<string, List<StraightWall>> rightSideWallMatMap = new Dictionary<string, List<StraightWall>>();
        private Dictionary<string, List<StraightWall>> leftSideWallMatMap = new Dictionary<string, List<StraightWall>>();

        public FloorPlan()
        {
        }

        public FloorPlan(Dranonor.BaseObject obj, BaseClass_4 pt)
            : base(obj, pt)
        {
            ParseChildren(obj, this);
            offset = OffsetFromParent();
        }

        /// <summary>
        /// Rooms come first, because groups and placements go under the room that contains them.
        /// </summary>
        protected void ParseChildren(Dranonor.BaseObject obj, BaseClass_4 pt)
        {
            uFloorPlan = obj as Dranonor.FloorPlan;
            ParseRooms(uFloorPlan, pt);
            for (int i = 0; i < uFloorPlan.wallList.Count; i++)
            {
                Dranonor.Wall wall = uFloorPlan.wallList[i];
                // A wall of any other class gets no wall node here, but its doors and windows are
                // still added below.
                if (wall.ClsID == ObjectFactory.CLSID_STRAIGHTMANUALWALL)
                {
                    StraightManualWall straightWall = wall as StraightManualWall;
                    string rightTextureBundleID = straightWall.RightTextureBundleID;
                    string leftTextureBundleID = straightWall.LeftTextureBundleID;
                    // The bundle id is used as a dictionary key, so a null id makes these calls
                    // throw.
                    if (!rightSideWallMatMap.ContainsKey(rightTextureBundleID))
                    {
                        rightSideWallMatMap.Add(rightTextureBundleID, new List<StraightWall>());
                    }
                    if (!leftSideWallMatMap.ContainsKey(leftTextureBundleID))
                    {
                        leftSideWallMatMap.Add(leftTextureBundleID, new List<StraightWall>());
                    }
                    // The pieces share the wall's textures.
                    foreach (Dranonor.Wall piece in Pieces(wall))
                    {
                        // Straight wall pieces are not added as children. They are exported only
                        // through the wall batches, so the children loops never see them.
                        StraightWall child = new StraightWall(piece, pt);
                        straightWallList.Add(child);
                        rightSideWallMatMap[rightTextureBundleID].Add(child);
                        leftSideWallMatMap[leftTextureBundleID].Add(child);
                    }
                }
                else if (wall.ClsID == ObjectFactory.CLSID_PREFABWALL)
                {
                    foreach (Dranonor.Wall piece in Pieces(wall))
                    {
                        // Prefab wall pieces, unlike straight ones, become ordinary children.
                        AddChild(new PrefabWall(piece, pt));
                    }
                }
                for (int j = 0; j < wall.doorOrWinList.Count; j++)
                {
                    AddChild(new DoorWin(wall.doorOrWinList[j], pt));
                }
            }
            for (int i = 0; i < uFloorPlan.groupList.Count; i++)
            {
                // When rooms overlap, the group goes to the earliest matching room in roomList.
                Room room = FindContainRoom(uFloorPlan.groupList[i]);
                if (room != null)
                {
                    room.AddChild(new PlacementGroup(uFloorPlan.groupList[i], room));
                }
                else
                {
                    // With no containing room, the parent is pt, which is the World itself when
                    // World parses its plan.
                    AddChild(new PlacementGroup(uFloorPlan.groupList[i], pt));
                }
            }
            for (int i = 0; i < uFloorPlan.placementList.Count; i++)
            {
                Room room = FindContainRoom(uFloorPlan.placementList[i]);
                if (room != null)
                {
                    room.AddChild(new Placement(uFloorPlan.placementList[i], room));
                }
                else
                {
                    // Placements follow the same rule as groups: the first containing room,
                    // otherwise pt.
                    AddChild(new Placement(uFloorPlan.placementList[i], pt));
                }
            }
            for (int i = 0; i < uFloorPlan.routeList.Count; i++)
            {
                AddChild(new Route(uFloorPlan.routeList[i], pt));
            }
            for (int i = 0; i < uFloorPlan.text3DList.Count; i++)
            {
                AddChild(new Text3D(uFloorPlan.text3DList[i], pt));
            }
            for (int i = 0; i < uFloorPlan.leakWaterLineList.Count; i++)
            {
                AddChild(new LeakWaterLine(uFloorPlan.leakWaterLineList[i], pt));
            }
            for (int i = 0; i < uFloorPlan.pipeLineList.Count; i++)
            {
                AddChild(new Loft(uFloorPlan.pipeLineList[i], pt));
            }
        }

        /// <summary>
        /// Only rooms marked ShouldBuild are exported; each takes the floor's height for its
        /// ceiling and roof.
        /// </summary>
        protected virtual void ParseRooms(Dranonor.FloorPlan plan, BaseClass_4 pt)
        {
            for (int i = 0; i < plan.roomList.Count; i++)
            {
                Dranonor.Room room = plan.roomList[i];
                if (room.ShouldBuild)
                {
                    Room r = new Room(room, pt);
                    // The height is set after construction, so Room's constructor cannot rely on
                    // it.
                    r.Height = plan.Height;
                    roomList.Add(r);
                    AddChild(r);
                }
            }
        }

        private Room FindContainRoom(Dranonor.BaseObject obj)
        {
            for (int i = 0; i < roomList.Count; i++)
            {
                // The first match is returned, and rooms later in the list are not checked.
                if (roomList[i].Contian(obj))
                {
                    return roomList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Falls back to ".jpg" when the bundle is unknown or has no extension.
        /// </summary>
        private string GetImageName(string bundleId)
        {
            BundleObj obj = BundleLibrary.Instance.FindBundleObj(bundleId);
            if (obj != null && !string.IsNullOrEmpty(obj.ext))
            {
                return bundleId + "." + obj.ext;
            }
            return bundleId + ".jpg";
        }

        /// <summary>
        /// Right faces, left faces and wall bodies each go out in batches by texture.
        /// </summary>
        private void GetWallExportInfo(ref JsonData data)
        {
            foreach (string title in rightSideWallMatMap.Keys)
            {
                SplitToExportWallInfo(title, "rightWall", 0, rightSideWallMatMap[title], ref data);
            }
            foreach (string title in leftSideWallMatMap.Keys)
            {
                SplitToExportWallInfo(title, "leftWall", 1, leftSideWallMatMap[title], ref data);
            }
            // Body batches use one default picture for all straight walls, whatever the wall's
            // face textures are.
            SplitToExportWallInfo(Setting.DEFAULTWALLSIDEPIC, "bodyWall", 2, straightWallList, ref data);
        }

        /// <summary>
        /// At most 10 walls per entry; the entries are numbered "_0", "_1" and so on.
        /// </summary>
        private void SplitToExportWallInfo(string title, string side, int subMeshIndex, List<StraightWall> wallList, ref JsonData data)
        {
            // Example: 23 walls give batches starting at 0, 10 and 20 with counts 10, 10 and 3,
            // named "_0", "_1" and "_2".
            int subListSupply = 10;
            // The side and the texture are both part of the id, so right, left and body batches,
            // and batches of different textures, get separate entries.
            string wallID = ID + "_" + side + "_" + title;
            int batch = 0;
            for (int start = 0; start < wallList.Count; start += subListSupply)
            {
                int count = Mathf.Min(subListSupply, wallList.Count - start);
                // GetRange copies the slice, so the batch method gets its own list.
                GetSubMeshOfWallExportInfo(wallID + "_" + batch, title, subMeshIndex, wallList.GetRange(start, count), ref data);
                batch++;
            }
        }

        private void GetSubMeshOfWallExportInfo(string entryId, string imageName, int subMeshIndex, List<StraightWall> wallList, ref JsonData data)
        {
            JsonData selfData = new JsonData();
            selfData[ExportDataKeys.ID] = entryId;
            selfData[ExportDataKeys.NAME] = Language.get("墙");
            selfData[ExportDataKeys.SHAPECLASS] = "ManualObject";
            // Each batch entry names this floor as its parent, although no child node stands for
            // it.
            selfData[ExportDataKeys.BELONGTO] = ID;
            JsonData extendData = new JsonData();
            JsonData pointList = new JsonData();
            extendData["IsWall"] = true;
            // The title is the texture bundle id, turned here into a file name.
            extendData["matImage"] = GetImageName(imageName);
            extendData["renderOperationType"] = "4";
            extendData["pickEnabled"] = pickedEnable;
            for (int i = 0; i < wallList.Count; i++)
            {
                StraightWall wall = wallList[i];
                // 0 selects right faces, 1 selects left faces, and any other value selects wall
                // bodies. Each wall appends its triangles to the shared pointList.
                if (subMeshIndex == 0)
                {
                    wall.GetRightPointList(ref pointList);
                }
                else if (subMeshIndex == 1)
                {
                    wall.GetLeftPointList(ref pointList);
                }
                else
                {
                    wall.GetBodyPointList(ref pointList);
                }
            }
            extendData["points"] = pointList;
            selfData["_EXTEND_"] = extendData;
            data[entryId] = selfData;
        }

        protected void ExportChildren(ref JsonData data)
        {
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                mChildrenList[i].Export(ref data);
            }
            // Batches are written only when the floor has straight walls. They come after all
            // children.
            if (straightWallList.Count > 0)
            {
                GetWallExportInfo(ref data);
            }
        }

        /// <summary>
        /// Placement content only: rooms give their children, walls and buildings are skipped.
        /// </summary>
        public void ExportPlacments(ref JsonData data)
        {
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                BaseClass_4 child = mChildrenList[i];
                // For a room, only its children are written, not the room's own entry.
                if (child is Room)
                {
                    (child as Room).ExportChildren(ref data);
                }
                else if (child is StraightWall || child is PrefabWall || child is Building)
                {
                    // Walls and buildings are left out. Since straight walls never become
                    // children, this applies in practice to prefab walls and to the buildings that
                    // World holds.
                    continue;
                }
                else
                {
                    // Every other child is exported in full, including doors, windows, routes,
                    // texts, leak lines and pipes.
                    child.Export(ref data);
                }
            }
        }

        public override JsonData GetSelfExport()
        {
            JsonData selfData = base.GetSelfExport();
            // The parent link is always written here, whatever NoExportParent says.
            WriteGroupEntry(selfData, LanguageE.get("楼层"), offset, true);
            return selfData;
        }

        public override void Export(ref JsonData data)
        {
            ExportChildren(ref data);
            // The floor's own entry is written after everything it contains.
            data[ID] = GetSelfExport();
        }
    }
}
