/*
 * Builds the GALVORIO export tree from the scene and writes it as flat JSON. A World node is the
 * root: it registers itself in the static Current, takes the site's id and name, adds a Building
 * node per scene building (each with its floors) and then the outdoor plan's contents. Export
 * walks the tree children first, storing each entry in one shared object keyed by its ID, so a
 * later entry with the same ID replaces an earlier one. ExportCadData separately turns the walls,
 * rooms and placements held in the site's Cad lists into plan arrays.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using Dranonor;

namespace GallaTo.Export.Class_GALVORIO
{
    /// <summary>
    /// Base export node of the GALVORIO format: id, name, class and parent link of one scene
    /// object.
    /// </summary>
    public class BaseClass_3 : ExportNode<BaseClass_3>
    {
        public BaseClass_3()
        {
        }

        /// <summary>
        /// Objects directly under the World are not pickable.
        /// </summary>
        public BaseClass_3(Dranonor.BaseObject obj, BaseClass_3 pt) : base(obj, pt)
        {
            if (pt is World)
            {
                pickedEnable = false;
            }
        }

        public override void Export(ref JsonData data)
        {
            // The fields go straight into data rather than under ID, so a caller passes a new
            // object and stores it under ID itself, as the overrides below do with itemData.
            WriteEntry(data, !NoExportParent);
        }
    }

    /// <summary>
    /// The site. Current is the most recently built World; the Cad lists collect the walls,
    /// rooms and placements of every floor for ExportCadData.
    /// </summary>
    public class World : FloorPlan
    {
        private Dranonor.World uWorld;
        /// <summary>
        /// Overwritten by every World constructor, so it reaches only the latest site's Cad lists.
        /// </summary>
        public static World Current;

        public List<StraightWall> CadWalls = new List<StraightWall>();
        public List<Dranonor.Room> CadRooms = new List<Dranonor.Room>();
        public List<Placement> CadPlacements = new List<Placement>();

        public World(Dranonor.BaseObject obj)
        {
            // Set before any child is built, so Current already points at this site while its
            // buildings and floors are constructed.
            Current = this;
            // Must run before the buildings are added, because each building measures its offset
            // from this node's position.
            InitSite(obj);
            // obj has to be a Dranonor.World; otherwise uWorld is null and the loop below throws.
            uWorld = obj as Dranonor.World;
            for (int i = 0; i < uWorld.buildingList.Count; i++)
            {
                AddChild(new Building(uWorld.buildingList[i], this));
            }
            pickedEnable = false;
            // The outdoor plan's contents are added after the buildings, so buildings come first
            // in the child list and are exported first.
            ParseChildren(uWorld.plan, this);
        }

        /// <summary>
        /// Children are written flat into data, then the site entry without a parent link.
        /// </summary>
        public override void Export(ref JsonData data)
        {
            // The site entry is stored last, so it wins if a child has the same ID.
            ExportChildren(ref data);
            JsonData itemData = new JsonData();
            WriteEntry(itemData, false);
            data[id] = itemData;
        }

        public override void ExportOnlyBuildings(ref JsonData data)
        {
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                BaseClass_3 child = mChildrenList[i];
                if (child is Building)
                {
                    // The flag stays set, so any later Export of this building also leaves out its
                    // parent link and offset.
                    child.NoExportParent = true;
                    child.Export(ref data);
                }
            }
        }

        /// <summary>
        /// The site's placements, then those of each floor plan directly under a building.
        /// </summary>
        public override void ExportLayout(ref JsonData data)
        {
            ExportPlacments(ref data);
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                Building building = mChildrenList[i] as Building;
                if (building == null)
                {
                    continue;
                }
                // Only floors directly under a building are visited; deeper nodes are not.
                for (int j = 0; j < building.ChildrenList.Count; j++)
                {
                    FloorPlan floorPlan = building.ChildrenList[j] as FloorPlan;
                    if (floorPlan != null)
                    {
                        floorPlan.ExportPlacments(ref data);
                    }
                }
            }
        }

        /// <summary>
        /// Plan data: "placements" (world positions, only when there are any), "walls" (x and z
        /// of both ends) and "rooms" (outline as x, -z around the room centre, with the centre's
        /// offset from its floor and the floor's position).
        /// </summary>
        public void ExportCadData(ref JsonData data)
        {
            // "placements" is left out when empty, while "walls" and "rooms" are always written,
            // typed as arrays so that an empty list still gives an array.
            if (CadPlacements.Count > 0)
            {
                JsonData placementsArray = new JsonData();
                data["placements"] = placementsArray;
                for (int i = 0; i < CadPlacements.Count; i++)
                {
                    Vector3 p = CadPlacements[i].Position;
                    JsonData pData = new JsonData();
                    JsonData position = new JsonData();
                    position.Add((double)p.x);
                    position.Add((double)p.y);
                    position.Add((double)p.z);
                    pData["position"] = position;
                    placementsArray.Add(pData);
                }
            }
            JsonData wallsArray = new JsonData();
            wallsArray.SetJsonType(JsonType.Array);
            data["walls"] = wallsArray;
            for (int i = 0; i < CadWalls.Count; i++)
            {
                StraightWall wall = CadWalls[i];
                JsonData wallData = new JsonData();
                JsonData startPos = new JsonData();
                JsonData endPos = new JsonData();
                // Walls are flat x, z pairs with z kept as is, unlike room points, which negate
                // it.
                startPos.Add((double)wall.StartPosition.x);
                startPos.Add((double)wall.StartPosition.z);
                endPos.Add((double)wall.EndPosition.x);
                endPos.Add((double)wall.EndPosition.z);
                wallData["start"] = startPos;
                wallData["end"] = endPos;
                wallsArray.Add(wallData);
            }
            JsonData roomArray = new JsonData();
            roomArray.SetJsonType(JsonType.Array);
            data["rooms"] = roomArray;
            for (int i = 0; i < CadRooms.Count; i++)
            {
                Dranonor.Room room = CadRooms[i];
                Vector3 center = room.Center;
                Vector3 parentPos = room.ParentObject.transform.position;
                JsonData roomItem = new JsonData();
                JsonData points = new JsonData();
                List<Vector3> sPoints = room.SurroundPointsV3;
                for (int j = 0; j < sPoints.Count; j++)
                {
                    // Room-local point plus the room's world position, minus the centre. Example:
                    // point (1,0,2), room at (10,0,5), centre (11,0,6) gives (0,0,1), written as
                    // [0, -1].
                    Vector3 p = sPoints[j] + room.transform.position - center;
                    JsonData d = new JsonData();
                    d.Add((double)p.x);
                    d.Add((double)(-p.z));
                    points.Add(d);
                }
                roomItem["points"] = points;
                // Height is dropped here but kept in parentPosition, and z is not negated.
                // Example: centre (11,0,6), floor at (5,3,2) gives offset (6,0,4).
                Vector3 offset = center - parentPos;
                offset.y = 0;
                JsonData offsetData = new JsonData();
                offsetData.Add((double)offset.x);
                offsetData.Add((double)offset.y);
                offsetData.Add((double)offset.z);
                JsonData parentPosition = new JsonData();
                parentPosition.Add((double)parentPos.x);
                parentPosition.Add((double)parentPos.y);
                parentPosition.Add((double)parentPos.z);
                roomItem["parentPosition"] = parentPosition;
                roomItem["offset"] = offsetData;
                roomArray.Add(roomItem);
            }
        }
    }

    public class Building : BaseGroup
    {
        private Dranonor.Building uBuilding;
        private Vector3 offset;

        public Building(Dranonor.BaseObject obj, BaseClass_3 pt) : base(obj, pt)
        {
            uBuilding = obj as Dranonor.Building;
            for (int i = 0; i < uBuilding.planList.Count; i++)
            {
                // The floors are built before the offset is taken; each gets this building as
                // parent.
                AddChild(new FloorPlan(uBuilding.planList[i], this));
            }
            // Example: building at (12,0,5) under a site at (2,0,1) gives (10,0,-4).
            offset = OffsetFromParent();
            pickedEnable = true;
        }

        /// <summary>
        /// Floors are written flat into data next to the building's own entry.
        /// </summary>
        public override void Export(ref JsonData data)
        {
            JsonData itemData = new JsonData();
            base.Export(ref itemData);
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                // Floor entries reach data before the building's own entry.
                mChildrenList[i].Export(ref data);
            }
            // Replaces the class written by base.Export with the building class; the offset is
            // added only when the parent link is.
            WriteGroupEntry(itemData, LanguageE.get("建筑"), offset, !NoExportParent);
            data[ID] = itemData;
        }
    }
}
