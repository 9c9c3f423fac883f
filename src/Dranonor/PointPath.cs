using System.Collections.Generic;

namespace Dranonor
{
    /// <summary>
    /// A line of named points that the page has the user draw or edit: its id and its points in
    /// order. While the line is open in the line tool, the points follow the user's edits.
    /// </summary>
    public class PointPath
    {
        public string id = string.Empty;
        public List<LinePoint> points = new List<LinePoint>();
    }
}
