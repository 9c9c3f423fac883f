/*
 * Root of the export tree. Constructing it registers the instance as the static Current and builds
 * one Building child for each building of the source world. Export writes all children before the
 * world's own minimal record, which has no parent key. ExportCadData writes flat arrays of
 * placement positions, wall endpoints and room outlines from the three public Cad lists.
 * ExportLayout gathers placements from the world and from the floor plans under each building.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using HUAWEIDATA;
using Dranonor;

namespace GallaTo.Export.Class_GALVORIOData
{
    public class World : FloorPlan
    {
        HUAWEIDATA.World uWorld;
        /// <summary>
        /// Each new World overwrites this, so only the most recently constructed world is reachable
        /// through it.
        /// </summary>
        public static World Current;

        public List<StraightWall> CadWalls = new List<StraightWall>();
        public List<Room> CadRooms = new List<Room>();
        public List<Placement> CadPlacements = new List<Placement>();

        public World(HUAWEIDATA.BaseObject obj) {
            Current = this;
            id = obj.ID;
            clsId = LanguageE.get("园区");
            pos = obj.Position;
            uWorld = obj as HUAWEIDATA.World;
            for (int i = 0; i < uWorld.Buildings.Count; i++) {
                AddChild(new Building(uWorld.Buildings[i], this));
            }
            // Set explicitly because this constructor does not go through the base rule that turns
            // off picking under the world.
            pickedEnable = false;
        }

        public override void Export(ref LitJson.JsonData data)
        {
            // Children are written first. Since keys are IDs, a child sharing the world's ID would
            // be replaced by the world record.
            ExportChildren(ref data);
            JsonData itemData = new LitJson.JsonData();
            itemData[ExportDataKeys.ID] = id;
            itemData[ExportDataKeys.NAME] = name;
            itemData[ExportDataKeys.SHAPECLASS] = clsId;
            data[id] = itemData;
        }

        public void ExportCadData(ref LitJson.JsonData data)
        {
            // The placements key is left out when there are none, while the walls and rooms arrays
            // are always added, even when empty.
            if (CadPlacements.Count>0)
            {
                JsonData placementsArray = new JsonData();
                data["placements"] = placementsArray;
                for (int i = 0; i < CadPlacements.Count; i++)
                {
                    Placement placement = CadPlacements[i];
                    JsonData pData = new JsonData();
                    JsonData pos = new JsonData();
                    pos.Add((double)placement.Position.x);
                    // Placement positions keep their raw world z, and wall endpoints below use raw
                    // x and z, while room points negate z.
                    pos.Add((double)( placement.Position.y));
                    pos.Add((double)placement.Position.z);
                    pData["position"] = pos;
                    placementsArray.Add(pData);
                }
            }
            JsonData wallsArray = new JsonData();
            data["walls"] = wallsArray;

            for (int i = 0; i < CadWalls.Count; i++)
            {
                StraightWall wall = CadWalls[i];
                JsonData wallData = new JsonData();
                JsonData startPos = new JsonData();
                JsonData endPos = new JsonData();
                startPos.Add((double)wall.StartPosition.x);
                // Walls are 2D: the y of each corner is dropped.
                startPos.Add((double)wall.StartPosition.z);
                endPos.Add((double)wall.EndPosition.x);
                endPos.Add((double)wall.EndPosition.z);
                wallData["start"] = startPos;
                wallData["end"] = endPos;
                wallsArray.Add(wallData);
            }
            JsonData roomArray = new JsonData();
            data["rooms"] = roomArray;
            for (int i = 0; i < CadRooms.Count; i++)
            {
                Room room = CadRooms[i];
                JsonData roomItem = new JsonData();
                JsonData points = new JsonData();
                List<Vector3> sPoints = room.SurroundPoints;
                for (int j = 0; j < sPoints.Count; j++)
                {
                    Vector3 p = sPoints[j];
                    JsonData d = new JsonData();
                    d.Add((double)p.x);
                    // Room outline points are 2D with z negated, so (3, 0, 4) becomes [3, -4].
                    d.Add((double)(-p.z));
                    points.Add(d);
                }
                roomItem["points"] = points;
                Vector3 realPos = room.Center;
                JsonData realPosData = new JsonData();
                realPosData.Add((double)realPos.x);
                realPosData.Add((double)(-realPos.z));
                JsonData offset = new JsonData();
                // The offset is written in full 3D and unmirrored, next to the parent's raw
                // position.
                offset.Add((double)room.Offset.x);
                offset.Add((double)room.Offset.y);
                offset.Add((double)room.Offset.z);
                JsonData parentPosition = new JsonData();
                parentPosition.Add((double)room.Parent.Position.x);
                parentPosition.Add((double)room.Parent.Position.y);
                parentPosition.Add((double)room.Parent.Position.z);
                roomItem["parentPosition"] = parentPosition;
                roomItem["offset"] = offset;
                roomArray.Add(roomItem);
            }
        }

        /// <summary>
        /// Left empty, so the world itself parses no rooms.
        /// </summary>
        protected override void ParseRooms(HUAWEIDATA.FloorPlan uFloorPlan,BaseClass_3 pt) { }

        public override void ExportLayout(ref LitJson.JsonData data)
        {
            // The world's own placements come first, then each floor plan's, in building and child
            // order. Only floor plans that are direct children of a building are visited.
            ExportPlacments(ref data);          
            for (int i = 0; i < ChildrenList.Count; i++)
            {
                BaseClass_3 item = ChildrenList[i];
                if (item is Building)
                {
                    Building building = item as Building;
                    for (int j = 0; j < building.ChildrenList.Count; j++)
                    {
                        item = building.ChildrenList[j];
                        if (item is FloorPlan)
                        {
                            FloorPlan floorPlan = item as FloorPlan;
                            floorPlan.ExportPlacments(ref data);
                        }
                    }
                }
            }
        }
    }
}
