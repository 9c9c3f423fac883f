using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// What happened to a point of an edited line: added, removed, moved while dragging, moved
    /// and released (move_down, with the old and new positions) or renamed.
    /// </summary>
    public enum PointPosEvent
    {
        add = 0,
        remove = 1,
        move = 2,
        rename = 3,
        move_down = 4,
    }

    /// <summary>
    /// A point change of an edited line, as reported to the page: the line, the kind of change
    /// (a PointPosEvent), the point's index and position, and for a release or a rename the
    /// positions or names before and after.
    /// </summary>
    public class PosPointParam
    {
        public string lineId;
        public int mode;
        public int idx;
        public Vector3 pos;
        public Vector3 newPos;
        public Vector3 oldPos;
        public string newName;
        public string oldName;
    }
}
