using System.Collections.Generic;

namespace HUAWEIDATA
{
    /// <summary>
    /// An imported floor: its rooms, walls and placements.
    /// </summary>
    public class FloorPlan : BaseObject
    {
        public List<Room> Rooms = new List<Room>();

        public List<Wall> Walls = new List<Wall>();

        public List<Placement> Placements = new List<Placement>();
    }
}
