using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Inserts a new waypoint into an edge: the edge's link is removed and the new point is linked
    /// to both of its ends. When another point is active (the path being drawn), it is linked to
    /// the new point as well. Made of the single-step waypoint commands, undone in reverse.
    /// </summary>
    public class CmdInsertWayPoint : BaseCommand
    {
        private CmdDeleteWayEdge deleteEdgeCmd;
        private CmdCreateWayPoint createCmd;
        private string activeId = string.Empty;
        private CmdCreateWayEdge activeEdgeCmd;

        public CmdInsertWayPoint(string name, Vector3 pos, WayEdge edge, WayPoint activeWP, FloorPlan plan)
        {
            deleteEdgeCmd = new CmdDeleteWayEdge(edge);
            createCmd = new CmdCreateWayPoint(name, pos, edge.startWP, edge.endWP, plan);
            if (activeWP != null && activeWP != edge.startWP && activeWP != edge.endWP)
            {
                activeId = activeWP.ID;
            }
        }

        public WayPoint GetResult()
        {
            return createCmd.GetResult();
        }

        public override void Execute()
        {
            deleteEdgeCmd.Execute();
            createCmd.Execute();
            WayPoint wp = createCmd.GetResult();

            activeEdgeCmd = null;
            if (!string.IsNullOrEmpty(activeId) && wp != null)
            {
                WayPoint activeWP = ObjectManager.Instance.FindObject<WayPoint>(activeId);
                if (activeWP != null)
                {
                    activeEdgeCmd = new CmdCreateWayEdge(activeWP, wp);
                    activeEdgeCmd.Execute();
                }
            }
        }

        public override void UnExecute()
        {
            if (activeEdgeCmd != null)
            {
                activeEdgeCmd.UnExecute();
            }
            createCmd.UnExecute();
            deleteEdgeCmd.UnExecute();
        }
    }
}
