using LitJson;

namespace Dranonor
{
    /// <summary>
    /// Links two waypoints both ways, as CmdCreateWayPoint links a new point to its neighbours.
    /// Only the links that were missing are added, and undo removes just those.
    /// </summary>
    public class CmdCreateWayEdge : BaseCommand
    {
        public static string CmdName = "CreateWayEdge";

        private string startId;
        private string endId;
        // Which of the four link entries this command added:
        // start.out, start.in, end.out, end.in.
        private bool[] added = new bool[4];

        public CmdCreateWayEdge()
        {
        }

        public CmdCreateWayEdge(WayPoint startPt, WayPoint endPt)
        {
            startId = startPt.ID;
            endId = endPt.ID;
        }

        public override void Execute()
        {
            WayPoint startPt = ObjectManager.Instance.FindObject<WayPoint>(startId);
            WayPoint endPt = ObjectManager.Instance.FindObject<WayPoint>(endId);
            if (startPt == null || endPt == null || startPt == endPt)
            {
                added = new bool[4];
                return;
            }
            // Each Add returns false for a link that already exists.
            added[0] = startPt.AddOutPoint(endPt);
            added[1] = startPt.AddInPoint(endPt);
            added[2] = endPt.AddOutPoint(startPt);
            added[3] = endPt.AddInPoint(startPt);
        }

        public override void UnExecute()
        {
            WayPoint startPt = ObjectManager.Instance.FindObject<WayPoint>(startId);
            WayPoint endPt = ObjectManager.Instance.FindObject<WayPoint>(endId);
            if (startPt == null || endPt == null)
            {
                return;
            }
            if (added[0]) startPt.RemoveOutPoint(endPt);
            if (added[1]) startPt.RemoveInPoint(endPt);
            if (added[2]) endPt.RemoveOutPoint(startPt);
            if (added[3]) endPt.RemoveInPoint(startPt);
            added = new bool[4];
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
