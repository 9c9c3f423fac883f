using LitJson;

namespace Dranonor
{
    /// <summary>
    /// Removes the link between the two waypoints of an edge, in both directions. Undo puts back
    /// exactly the link entries that were removed.
    /// </summary>
    public class CmdDeleteWayEdge : BaseCommand
    {
        public static string CmdName = "DeleteWayEdge";

        private string startId;
        private string endId;
        // Which of the four link entries this command removed:
        // start.out, start.in, end.out, end.in.
        private bool[] removed = new bool[4];

        public CmdDeleteWayEdge()
        {
        }

        public CmdDeleteWayEdge(WayEdge edge)
        {
            startId = edge.startWP.ID;
            endId = edge.endWP.ID;
        }

        public CmdDeleteWayEdge(WayPoint startPt, WayPoint endPt)
        {
            startId = startPt.ID;
            endId = endPt.ID;
        }

        public override void Execute()
        {
            WayPoint startPt = ObjectManager.Instance.FindObject<WayPoint>(startId);
            WayPoint endPt = ObjectManager.Instance.FindObject<WayPoint>(endId);
            if (startPt == null || endPt == null)
            {
                removed = new bool[4];
                return;
            }
            removed[0] = startPt.RemoveOutPoint(endPt);
            removed[1] = startPt.RemoveInPoint(endPt);
            removed[2] = endPt.RemoveOutPoint(startPt);
            removed[3] = endPt.RemoveInPoint(startPt);
        }

        public override void UnExecute()
        {
            WayPoint startPt = ObjectManager.Instance.FindObject<WayPoint>(startId);
            WayPoint endPt = ObjectManager.Instance.FindObject<WayPoint>(endId);
            if (startPt == null || endPt == null)
            {
                return;
            }
            if (removed[0]) startPt.AddOutPoint(endPt);
            if (removed[1]) startPt.AddInPoint(endPt);
            if (removed[2]) endPt.AddOutPoint(startPt);
            if (removed[3]) endPt.AddInPoint(startPt);
            removed = new bool[4];
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("cmd");
            writer.Write(CmdName);
            writer.WritePropertyName("sID");
            writer.Write(startId);
            writer.WritePropertyName("eID");
            writer.Write(endId);
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            startId = jsonData["sID"].ToString();
            endId = jsonData["eID"].ToString();
        }
    }
}
