/*
 * Creates a waypoint at a position on a floor, links it both ways to an optional incoming and
 * outgoing waypoint, and undoes this by unlinking and destroying it. The id is generated once in
 * the constructor, so running Execute again after UnExecute recreates the waypoint under the same
 * id.
 */
using UnityEngine;
using LitJson;

namespace Dranonor
{
    public class CmdCreateWayPoint : BaseCommand
    {
        private string        id;
        private string        name;
        private Vector3       pos;
        /// <summary>
        /// An empty id means there is no neighbor on that side, and both Execute and UnExecute skip
        /// it.
        /// </summary>
        private string        inPtId  = string.Empty;
        private string        outPtId = string.Empty;
        private bool          inFloor = false;
        private string        floorId;
        private WayPoint      wayPoint;

        public CmdCreateWayPoint(string name, Vector3 p, WayPoint inPt, WayPoint outPt)
        {
            this.id   = ObjectManager.Instance.GenObjectID();

            this.name = name;
            this.pos  = p; 

            if (inPt != null) inPtId = inPt.ID;
            if (outPt != null) outPtId = outPt.ID;

            inFloor = false;
        }

        /// <summary>
        /// With a null or missing floor, inFloor stays false and Execute falls back to
        /// FloorPlan.current.
        /// </summary>
        public CmdCreateWayPoint(string name, Vector3 p, WayPoint inPt, WayPoint outPt, FloorPlan floor)
        {
            this.id = ObjectManager.Instance.GenObjectID();

            this.name = name;
            this.pos = p;
            this.inPtId = (inPt != null) ? inPt.ID : string.Empty;
            this.outPtId = (outPt != null) ? outPt.ID : string.Empty;

            if (floor)
            {
                this.floorId = floor.ID;
                this.inFloor = true;
            }
            else
            {
                this.inFloor = false;
            }
        }

        /// <summary>
        /// Null until Execute has run.
        /// </summary>
        public WayPoint GetResult()
        {
            return wayPoint;
        }

        public override void Execute()
        {
            // The floor is found by id when Execute runs; the command does not keep a reference to
            // it.
            var floor = inFloor ? ObjectManager.Instance.FindObject<FloorPlan>(floorId) : FloorPlan.current;
            wayPoint = ObjectManager.Instance.CreateObject<WayPoint>(id, floor);
            wayPoint.BuildByParam(name, pos);

            //set pt neighbors
            if ( inPtId != string.Empty )
            {
                // Neighbors are also found by id at execute time, and one that no longer exists is
                // skipped without a log.
                var inPt = ObjectManager.Instance.FindObject<WayPoint>(inPtId);
                if (inPt)
                {
                    wayPoint.AddNeighborsPoint(inPt);
                    // The link is added on both sides, so each waypoint lists the other.
                    inPt.AddNeighborsPoint(wayPoint);
                }
            }
            if ( outPtId != string.Empty )
            {
                var outPt = ObjectManager.Instance.FindObject<WayPoint>(outPtId);
                if (outPt)
                {
                    wayPoint.AddNeighborsPoint(outPt);
                    outPt.AddNeighborsPoint(wayPoint);
                }
            }
        }

        public override void UnExecute()
        {
            // Looked up again by id. Links are removed only from the neighbors' side, because the
            // waypoint itself is destroyed right after.
            wayPoint = ObjectManager.Instance.FindObject<WayPoint>(this.id);
            //remove from neighbors
            if (inPtId != string.Empty )
            {
                var inPt = ObjectManager.Instance.FindObject<WayPoint>(inPtId);
                if (inPt)
                {
                    inPt.RemoveNeighborsPoint(wayPoint);
                }
            }
            if (outPtId != string.Empty )
            {
                var outPt = ObjectManager.Instance.FindObject<WayPoint>(outPtId);
                if (outPt)
                {
                    outPt.RemoveNeighborsPoint(wayPoint);
                }
            }

            ObjectManager.Instance.DestroyObject(this.id);
        }
 }
}
