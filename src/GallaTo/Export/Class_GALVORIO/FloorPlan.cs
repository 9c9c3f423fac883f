/*
 * Builds the export tree for one floor from a Dranonor.FloorPlan and writes it as JSON entries.
 * The constructor parses everything first, making this floor the parent of each child. While
 * parsing, it registers straight walls, loose placements and built rooms in World.Current's lists.
 * Export then walks the children and writes each one as a sibling entry in the same JSON object as
 * the floor's own entry, keyed by its ID. ExportPlacments is a second pass that writes only the
 * placement-like children.
 */
using UnityEngine;
using LitJson;
using Dranonor;

namespace GallaTo.Export.Class_GALVORIO
{
    /// <summary>
    /// Exports one floor. Rooms become floor meshes (RoomInPark); straight walls, placements and
    /// rooms are also listed on World.Current for the plan data.
    /// </summary>
    public class FloorPlan : BaseGroup
    {
        /// <summary>
        /// The source floor, set by ParseChildren; it stays null when the parameterless constructor
        /// is used.
        /// </summary>
        private Dranonor.FloorPlan uFloorPlan;
        private Vector3 offset;

        public FloorPlan()
        {
        }

        public FloorPlan(Dranonor.BaseObject obj, BaseClass_3 pt) : base(obj, pt)
        {
            // Children are built with this floor as pt, so each child's parent link is the floor
            // rather than the floor's own parent.
            ParseChildren(obj, this);
            // Relies on the parent link set by the base constructor. Example: a floor at (0, 3, 5)
            // under a parent at (0, 0, 2) gives a difference of (0, 3, 3), stored as (0, 3, -3).
            offset = OffsetFromParent();
        }

        protected void ParseChildren(Dranonor.BaseObject obj, BaseClass_3 pt)
        {
            // obj must be a Dranonor.FloorPlan, because the cast yields null otherwise and every
            // list read below depends on it.
            uFloorPlan = obj as Dranonor.FloorPlan;
            ParseRooms(uFloorPlan, pt);
            for (int i = 0; i < uFloorPlan.wallList.Count; i++)
            {
                Dranonor.Wall wall = uFloorPlan.wallList[i];
                // Walls of any other class are not exported themselves, but the door and window
                // loop below still runs for them.
                if (wall.ClsID == ObjectFactory.CLSID_STRAIGHTMANUALWALL)
                {
                    foreach (Dranonor.Wall piece in Pieces(wall))
                    {
                        AddStraightWall(piece, pt);
                    }
                }
                else if (wall.ClsID == ObjectFactory.CLSID_PREFABWALL)
                {
                    foreach (Dranonor.Wall piece in Pieces(wall))
                    {
                        AddChild(new PrefabWall(piece, pt));
                    }
                }
                // Doors and windows are read from the original wall, never from its pieces.
                for (int j = 0; j < wall.doorOrWinList.Count; j++)
                {
                    AddChild(new DoorWin(wall.doorOrWinList[j], pt));
                }
            }
            for (int i = 0; i < uFloorPlan.groupList.Count; i++)
            {
                AddChild(new PlacementGroup(uFloorPlan.groupList[i], pt));
            }
            for (int i = 0; i < uFloorPlan.placementList.Count; i++)
            {
                Placement placement = new Placement(uFloorPlan.placementList[i], pt);
                // Only loose placements are registered here; placements inside a group become that
                // PlacementGroup's children and are not added to CadPlacements.
                World.Current.CadPlacements.Add(placement);
                AddChild(placement);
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
        /// Each wall's slot in World.Current.CadWalls is its WALLINDEX.
        /// </summary>
        private void AddStraightWall(Dranonor.Wall wall, BaseClass_3 pt)
        {
            StraightWall straightWall = new StraightWall(wall, pt);
            World.Current.CadWalls.Add(straightWall);
            // Count is read after Add, so the index is the slot just filled: with two walls
            // already listed, this wall gets 2.
            straightWall.WallArrayIndex = World.Current.CadWalls.Count - 1;
            AddChild(straightWall);
        }

        /// <summary>
        /// Only rooms marked ShouldBuild are exported, as floor meshes.
        /// </summary>
        protected virtual void ParseRooms(Dranonor.FloorPlan plan, BaseClass_3 pt)
        {
            for (int i = 0; i < plan.roomList.Count; i++)
            {
                Dranonor.Room room = plan.roomList[i];
                if (room.ShouldBuild)
                {
                    // A room is registered only when it is built, so CadRooms and this floor's
                    // RoomInPark children match one for one.
                    World.Current.CadRooms.Add(room);
                    AddChild(new RoomInPark(room, pt));
                }
            }
        }

        protected void ExportChildren(ref JsonData data)
        {
            // Each child writes its own entry into data, beside the floor's entry rather than
            // inside it.
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                mChildrenList[i].Export(ref data);
            }
        }

        /// <summary>
        /// Placement content only: walls, buildings and room meshes are skipped.
        /// </summary>
        public void ExportPlacments(ref JsonData data)
        {
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                BaseClass_3 child = mChildrenList[i];
                // These `is` tests also match subclasses of the skipped types.
                if (child is StraightWall || child is PrefabWall || child is Building || child is RoomInPark)
                {
                    continue;
                }
                child.Export(ref data);
            }
        }

        public override void Export(ref JsonData data)
        {
            JsonData itemData = new JsonData();
            base.Export(ref itemData);
            // The children's entries go into data before the floor's entry is stored under ID.
            ExportChildren(ref data);
            // A floor entry always carries its offset.
            WriteGroupEntry(itemData, LanguageE.get("楼层"), offset, true);
            data[ID] = itemData;
        }
    }
}
