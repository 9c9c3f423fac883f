namespace Dranonor
{
    /// <summary>
    /// Removes the link between the two waypoints of an edge, in both directions. Undo puts back
    /// exactly the link entries that were removed.
    /// </summary>
    public class CmdDeleteWayEdge : WayEdgeCommand
    {
        public static string CmdName = "DeleteWayEdge";

        public CmdDeleteWayEdge() : base(false)
        {
        }

        public CmdDeleteWayEdge(WayEdge edge) : base(false, edge.startWP, edge.endWP)
        {
        }

        protected override string Name
        {
            get { return CmdName; }
        }
    }
}
