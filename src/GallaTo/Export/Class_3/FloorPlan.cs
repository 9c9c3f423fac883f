/*
 * Turns one floor plan's scene objects into export nodes and writes them into one flat JSON map
 * keyed by node ID. The constructor parses rooms first, so later placements and groups can be
 * filed under the first room that contains them. Straight walls are not added as children. They
 * are grouped by left and right texture bundle and written as merged mesh entries of at most ten
 * walls each. Export writes every child, then those merged wall entries, then the floor plan's own
 * entry. ExportPlacments is a second pass that writes only room contents and non-wall children.
 */
using System;
using System.Collections.Generic;
using Dranonor;
using UnityEngine;
using LitJson;

namespace GallaTo.Export.Class_3
{
    public class FloorPlan : BaseGroup
    {

        /// <summary>
        /// Source floor plan, set in ParseChildren and read again only during parsing.
        /// </summary>
        private Dranonor.FloorPlan uFloorPlan;

        private Vector3 offset;

        /// <summary>
        /// Rooms that were built, in source order, so FindContainRoom checks them in that order.
        /// </summary>
        private List<Room> roomList = new List<Room>();

        /// <summary>
        /// Every straight wall piece, used for the merged "body" sub-mesh export, with the default
        /// wall picture as its title.
        /// </summary>
        private List<StraightWall> straightWallList = new List<StraightWall>();

        /// <summary>
        /// Right-side texture bundle ID mapped to the wall pieces that use it, exported from
        /// sub-mesh 0.
        /// </summary>
        private Dictionary<string, List<StraightWall>> rightSideWallMatMap = new Dictionary<string, List<StraightWall>>();

        /// <summary>
        /// Left-side texture bundle ID mapped to the wall pieces that use it, exported from
        /// sub-mesh 1.
        /// </summary>
        private Dictionary<string, List<StraightWall>> leftSideWallMatMap = new Dictionary<string, List<StraightWall>>();

        public FloorPlan() : base ()
        {
        }

        public FloorPlan(BaseObject obj, BaseClass_3 pt) : base (obj, pt)
        {
            // Children are parsed first, so rooms exist before the offset is taken. The offset is
            // relative to the parent node, and z is negated, as it is for every offset in these
            // export nodes.
            ParseChildren(obj, this);
            offset = Position - parent.Position;
            offset.z = -offset.z;
        }

        protected void ParseChildren(BaseObject obj, BaseClass_3 pt)
        {
            uFloorPlan = obj as Dranonor.FloorPlan;
            //房间
            ParseRooms(uFloorPlan, pt);
            //墙
            for (int i = 0; i < uFloorPlan.wallList.Count; i++)
            {
                Wall wall = uFloorPlan.wallList[i];
                // Straight manual walls become StraightWall pieces tracked in the lists and maps
                // above. Prefab walls become ordinary children. Any other wall class adds no wall
                // node, but its doors and windows are still exported below.
                if (wall.ClsID == ObjectFactory.CLSID_STRAIGHTMANUALWALL)
                {
                    //直墙
                    StraightManualWall data = wall as StraightManualWall;
                    StraightWall child = null;
                    string rightTextureBundleID = data.RightTextureBundleID;
                    string leftTextureBundleID = data.LeftTextureBundleID;
                    // Both side maps get a list for this wall's textures before any piece is
                    // added, so the indexer below always finds a list.
                    if (!rightSideWallMatMap.ContainsKey(rightTextureBundleID))
                    {
                        rightSideWallMatMap.Add(rightTextureBundleID, new List<StraightWall>());
                    }
                    if (!leftSideWallMatMap.ContainsKey(leftTextureBundleID))
                    {
                        leftSideWallMatMap.Add(leftTextureBundleID, new List<StraightWall>());
                    }
                    // A wall with sub-walls is exported as one piece per sub-wall, and each piece
                    // is filed under the parent wall's textures. Otherwise the wall itself is the
                    // only piece.
                    if (wall.subWallList.Count > 0)
                    {
                        for (int j = 0; j < wall.subWallList.Count; j++)
                        {
                            Dranonor.Wall subWall = wall.subWallList[j];
                            child = new StraightWall(subWall, pt);
                            straightWallList.Add(child);
                            rightSideWallMatMap[rightTextureBundleID].Add(child);
                            leftSideWallMatMap[leftTextureBundleID].Add(child);
                        }
                    }
                    else
                    {
                        child = new StraightWall(wall, pt);
                        straightWallList.Add(child);
                        rightSideWallMatMap[rightTextureBundleID].Add(child);
                        leftSideWallMatMap[leftTextureBundleID].Add(child);
                    }
                }
                else if (wall.ClsID == ObjectFactory.CLSID_PREFABWALL)
                {
                    //预设墙
                    if (wall.subWallList.Count > 0)
                    {
                        for (int j = 0; j < wall.subWallList.Count; j++)
                        {
                            Dranonor.Wall subWall = wall.subWallList[j];
                            AddChild(new Export.Class_3.PrefabWall(subWall, pt));
                        }
                    }
                    else
                    {
                        AddChild(new Export.Class_3.PrefabWall(wall, pt));
                    }
                }
                // door and win
                if (wall.doorOrWinList.Count > 0)
                {
                    for (int j = 0; j < wall.doorOrWinList.Count; j++)
                    {
                        // Doors and windows are taken from every wall, whatever its class, and are
                        // attached to the floor plan, not to a room.
                        AddChild(new DoorWin(wall.doorOrWinList[j], pt));
                    }
                }
            }
            //拥有Group属性的放置物
            for (int i = 0; i < uFloorPlan.groupList.Count; i++)
            {
                Dranonor.PlacementGroup u = uFloorPlan.groupList[i];
                // A group inside a room becomes that room's child, so it is exported through the
                // room. Otherwise it hangs on the floor plan.
                Export.Class_3.Room room = FindContainRoom(u);
                if (room != null)
                {
                    room.AddChild(new PlacementGroup(uFloorPlan.groupList[i], room));
                }
                else
                {
                    AddChild(new PlacementGroup(uFloorPlan.groupList[i], pt));
                }
            }
            //放置物
            for (int i = 0; i < uFloorPlan.placementList.Count; i++)
            {
                Dranonor.Placement p = uFloorPlan.placementList[i];
                // Same placement rule as groups: the first containing room in roomList wins, and
                // otherwise the floor plan is the parent.
                Export.Class_3.Room room = FindContainRoom(p);
                if (room != null)
                {
                    room.AddChild(new Placement(uFloorPlan.placementList[i], room));
                }
                else
                {
                    AddChild(new Placement(uFloorPlan.placementList[i], pt));
                }
            }
            //路线
            for (int i = 0; i < uFloorPlan.routeList.Count; i++)
            {
                Dranonor.Route r = uFloorPlan.routeList[i];
                AddChild(new Export.Class_3.Route(r, pt));
            }
            //文字
            for (int i = 0; i < uFloorPlan.text3DList.Count; i++)
            {
                Dranonor.Text3D r = uFloorPlan.text3DList[i];
                AddChild(new Export.Class_3.Text3D(r, pt));
            }
            //地漏
            for(int i = 0; i < uFloorPlan.leakWaterLineList.Count; i++)
            {
                Dranonor.LeakWaterLine leakWaterLine = uFloorPlan.leakWaterLineList[i];
                AddChild(new Export.Class_3.LeakWaterLine(leakWaterLine, pt));
            }
            //管道
            for(int i = 0; i < uFloorPlan.pipeLineList.Count; i++)
            {
                Dranonor.PipeLine pipeLine = uFloorPlan.pipeLineList[i];
                AddChild(new Export.Class_3.Loft(pipeLine, pt));
            }
        }

        /// <summary>
        /// Rooms with ShouldBuild false are skipped entirely, so they cannot contain placements
        /// either.
        /// </summary>
        protected virtual void ParseRooms(Dranonor.FloorPlan uFloorPlan, BaseClass_3 pt)
        {
            for(int i = 0; i < uFloorPlan.roomList.Count; i++)
            {
                Dranonor.Room room = uFloorPlan.roomList[i];
                if(room.ShouldBuild)
                {
                    Room r = new Room(room, pt);
                    // Each room gets the floor plan's height, which Room uses to lift its ceiling
                    // and roof meshes.
                    r.Height = uFloorPlan.Height;
                    roomList.Add(r);
                    AddChild(r);
                }
            }
        }

        private Room FindContainRoom(Dranonor.BaseObject obj)
        {
            for(int i = 0; i < roomList.Count; i++)
            {
                // Containment is tested with the object's transform position, so an object counts
                // as inside a room if its pivot is inside.
                if(roomList[i].Contian(obj))
                {
                    return roomList[i];
                }
            }
            return null;
        }

        private void GetWallExportInfo(ref JsonData map)
        {
            foreach(string title in rightSideWallMatMap.Keys)
            {
                List<StraightWall> list = rightSideWallMatMap[title];
                // For each texture, one set of entries holds that texture's walls from sub-mesh 0
                // (right side) or sub-mesh 1 (left side). The body sub-mesh 2 of all walls is
                // written once, under the default picture.
                SplitToExportWallInfo(title, "rightWall", 0, list, ref map);
            }

            foreach(string title in leftSideWallMatMap.Keys)
            {
                List<StraightWall> list = leftSideWallMatMap[title];
                SplitToExportWallInfo(title, "leftWall", 1, list, ref map);
            }

            SplitToExportWallInfo(Setting.DEFAULTWALLSIDEPIC, "bodyWall", 2, straightWallList, ref map);
        }

        private void SplitToExportWallInfo(String title, String name, int subMeshIndex, List<StraightWall> wallList, ref JsonData map)
        {
            // Walls are split into chunks of ten. With 23 walls, 23/10 is integer division and
            // gives 2, so chunks _0 and _1 hold ten walls each and chunk _2 holds the remaining 3.
            // With 20 walls the remainder is 0, so no extra chunk is written.
            int subListSupply = 10;
            // Entry IDs join the floor plan ID, the side name, the texture title and the chunk
            // index, so a texture and side pair never collides with another.
            string wallID = ID + "_" + name + "_" + title;
            int subCount = Mathf.CeilToInt(wallList.Count / subListSupply);
            int remainCount = wallList.Count - subCount * subListSupply;
            List<StraightWall> templist;
            for (int i = 0; i < subCount; i++)
            {
                templist = wallList.GetRange(i * subListSupply, subListSupply);
                GetSubMeshOfWallExportInfo(wallID + "_" + i, name, title, subMeshIndex, templist, ref map);
            }
            if (remainCount != 0)
            {
                templist = wallList.GetRange(subCount * subListSupply, remainCount);
                GetSubMeshOfWallExportInfo(wallID + "_" + subCount, name, title, subMeshIndex, templist, ref map);
            }
        }

        /// <summary>
        /// Falls back to the .jpg extension when the bundle is unknown or has no extension.
        /// </summary>
        private string GetImageName(string bundleId)
        {
            BundleObj obj = BundleLibrary.Instance.FindBundleObj(bundleId);
            if (obj != null)
            {
                if (string.IsNullOrEmpty(obj.ext))
                {
                    return bundleId + ".jpg";
                }
                else
                {
                    return bundleId + "." + obj.ext;
                }
            }
            return bundleId + ".jpg";
        }

        private void GetSubMeshOfWallExportInfo(String id, string name, string imageName, int subMeshIndex, List<StraightWall> wallList, ref JsonData data)
        {
            // Each chunk becomes one "ManualObject" entry owned by the floor plan. Its "points"
            // list holds the triangle vertices of the given sub-mesh, concatenated across all
            // walls in the chunk.
            JsonData obj = new JsonData();
            obj[ExportDataKeys.ID] = id;
            obj[ExportDataKeys.NAME] = Language.get("墙");
            obj[ExportDataKeys.SHAPECLASS] = "ManualObject";
            obj[ExportDataKeys.BELONGTO] = ID;
            JsonData extendMap = new JsonData();
            JsonData pointList = new JsonData();
            extendMap["IsWall"] = true;
            extendMap["matImage"] = GetImageName(imageName);
            extendMap["renderOperationType"] = "4";
            extendMap["pickEnabled"] = pickedEnable;
            for (int i = 0; i < wallList.Count; i++)
            {
                StraightWall wall = wallList[i];
                wall.GetSubMeshPointList(subMeshIndex, ref pointList);
            }
            extendMap["points"] = pointList;
            obj["_EXTEND_"] = extendMap;
            data[id] = obj;
        }

        /// <summary>
        /// Children are written first. Merged wall entries are written only when at least one
        /// straight wall piece exists.
        /// </summary>
        protected void ExportChildren(ref JsonData data)
        {
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                BaseClass_3 child = mChildrenList[i];
                child.Export(ref data);
            }
            if(straightWallList.Count > 0)
            {
                GetWallExportInfo(ref data);
            }
        }

        public void ExportPlacments(ref JsonData data)
        {
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                BaseClass_3 child = mChildrenList[i];
                // For a room, only its contents are written and not the room entry itself. Wall
                // and building kinds are skipped, and every other child is written as in a full
                // export.
                if(child is Room)
                {
                    Room r = child as Room;
                    r.ExportChildren(ref data);
                }
                else if(child is Placement)
                {
                    child.Export(ref data);
                }
                else if(child is StraightWall || child is PrefabWall || child is Building || child is RoomInPark)
                {
                    continue;
                }
                else
                {
                    child.Export(ref data);
                }
            }
        }

        public override void Export(ref JsonData data)
        {
            JsonData map = new JsonData();
            // The floor plan's own fields go into a separate map, while children are written into
            // the shared data map. The two are joined only when the map is stored under this ID.
            base.Export(ref map);
            ExportChildren(ref data);
            map["_OFFSET_"] = Util.ChangeVector3ToListF(offset);
            map[ExportDataKeys.SHAPECLASS] = LanguageE.get("楼层");
            data[ID] = map;
        }
    }
}
