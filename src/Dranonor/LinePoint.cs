using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// One point of a point path as the page sends it: its id, its name and its position on the
    /// floor plan.
    /// </summary>
    public class LinePoint
    {
        public string id;
        public string name;
        public Vector3 pos;

        public LinePoint()
        {
        }

        public LinePoint(string id, string name, Vector3 pos)
        {
            this.id = id;
            this.name = name;
            this.pos = pos;
        }
    }
}
