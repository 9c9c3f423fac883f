namespace Dranonor
{
    /// <summary>
    /// Links two waypoints both ways, as CmdCreateWayPoint links a new point to its neighbours.
    /// Only the links that were missing are added, and undo removes just those.
    /// </summary>
    public class CmdCreateWayEdge : WayEdgeCommand
    {
        public static string CmdName = "CreateWayEdge";

        public CmdCreateWayEdge() : base(true)
        {
        }

        public CmdCreateWayEdge(WayPoint startPt, WayPoint endPt) : base(true, startPt, endPt)
        {
        }

        protected override string Name
        {
            get { return CmdName; }
        }
    }
}
