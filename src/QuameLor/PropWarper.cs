/*
 * Maps a selected scene object to the property adapter that edits it, as an extension method on
 * object. One shared adapter instance exists per kind. Each call points the matching adapter at
 * the target and returns it, or returns null when nothing matches. prevProp and prevTarget
 * remember the last call so adapters are reset when the selection moves away. This lets a
 * reselected object reload its custom ID instead of showing stale unsaved text.
 */
using Beebyte.Obfuscator;
using UnityEngine;
using Dranonor;


namespace QuameLor
{
    [Skip]
    public static class PropWarper
    {
        

        /// <summary>
        /// One instance per kind, shared by every call and created with a null target.
        /// </summary>
        static PlacementProp plcProp = new PlacementProp(null);
        static BuildingProp buildProp = new BuildingProp(null);
        static FloorProp floorProp = new FloorProp(null);
        static RoomProp roomProp = new RoomProp(null);
        static DoorProp doorProp = new DoorProp(null);
        static TextProp textProp = new TextProp(null);
        static RouteProp routeProp = new RouteProp(null);
        static PipelineProp lineProp = new PipelineProp(null);
        static LeakWaterLineProp waterProp = new LeakWaterLineProp(null);
        static WallProp wallProp = new WallProp(null);
        static PrefabWallProp prefabWallProp = new PrefabWallProp(null);

        static ObjectProp prevProp = null;
        static object prevTarget = null;

        public static object GetPropWarper(this object target)
        {
            // Clearing the selection resets the last adapter and returns null.
            if (target == null)
            {
                if(prevProp != null)
                {
                    prevProp.Reset();
                    prevProp = null;
                }

                prevTarget = target;
                return null;
            }


            // The reset on selection change matters when an object comes back. Select door A, then
            // building B (the door prop is reset), then A again: doorProp.SetTarget sees a null
            // target, so it rereads A's UserID. Without the reset it would skip A and keep the old
            // tempID text.
            if (prevTarget != target)
            {
                if (prevProp != null)
                {
                    prevProp.Reset();
                }
            }

            ObjectProp curProp = null;

            // Type tests run in order and the first match wins, so an object that passes several
            // tests gets the earlier adapter.
            if (target is DoorOrWindow)
            {
                doorProp.SetTarget(target as DoorOrWindow);
                curProp = doorProp;
            }
            else if (target is Placement)
            {
                plcProp.SetTarget(target as Placement);
                curProp = plcProp;
            }
            else if (target is Building)
            {
                buildProp.SetTarget(target as Building);
                curProp = buildProp;
            }
            else if(target is Ceiling)
            {
                // floorProp only serves these three cases, and each sets its Title first, so the
                // shared Title always matches the current kind.
                floorProp.SetTarget(target as Floor);
                floorProp.Title = Language.get("天花板属性设置");
                curProp = floorProp;
            }
            else if (target is HungCeiling)
            {
                floorProp.SetTarget(target as Floor);
                floorProp.Title = Language.get("吊顶属性设置");
                curProp = floorProp;
            }
            else if (target is Roof)
            {
                floorProp.SetTarget(target as Floor);
                floorProp.Title = Language.get("天花板属性设置");
                curProp = floorProp;
            }
            else if (target is Floor)
            {
                // A Floor that matches none of the tests above is edited as a room.
                roomProp.SetTarget(target as Floor);
                curProp = roomProp;
            }
            else if (target is Text3D)
            {
                textProp.SetTarget(target as Text3D);
                curProp = textProp;
            }
            else if (target is Route)
            {
                routeProp.SetTarget(target as Route);
                curProp = routeProp;
            }
            else if (target is PipeLine)
            {
                lineProp.SetTarget(target as PipeLine);
                curProp = lineProp;
            }
            else if (target is LeakWaterLine)
            {
                waterProp.SetTarget(target as LeakWaterLine);
                curProp = waterProp;
            }
            else if(target is PrefabWall)
            {
                prefabWallProp.SetTarget(target as PrefabWall);
                curProp = prefabWallProp;
            }
            else if (target is Wall)
            {
                wallProp.SetTarget(target as Wall);
                curProp = wallProp;
            }

            // Switching adapter kind resets the old adapter. An unmatched type makes curProp null,
            // resets the old adapter and returns null.
            if (curProp != prevProp)
            {
                if (prevProp != null)
                {
                    prevProp.Reset();
                }
                prevProp = curProp;
            }
            prevTarget = target;


            return curProp;

        }

    }
}
