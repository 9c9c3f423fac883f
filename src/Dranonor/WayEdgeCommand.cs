using LitJson;

namespace Dranonor
{
    /// <summary>
    /// Base of the commands that link or unlink two waypoints both ways. It keeps which of the four
    /// link entries (start.out, start.in, end.out, end.in) Execute changed, so undo touches just
    /// those.
    /// </summary>
    public abstract class WayEdgeCommand : BaseCommand
    {
        private readonly bool link;
        private string startId;
        private string endId;
        private bool[] changed = new bool[4];

        protected WayEdgeCommand(bool link)
        {
            this.link = link;
        }

        protected WayEdgeCommand(bool link, WayPoint startPt, WayPoint endPt) : this(link)
        {
            startId = startPt.ID;
            endId = endPt.ID;
        }

        protected abstract string Name { get; }

        /// <summary>
        /// Adds (link) or removes the four entries; only is null for all of them, otherwise the
        /// entries it marks. Returns which entries changed: an Add reports false for a link that
        /// already exists, a Remove for one that is missing.
        /// </summary>
        private static bool[] SetLinks(WayPoint startPt, WayPoint endPt, bool link, bool[] only)
        {
            bool[] result = new bool[4];
            for (int i = 0; i < 4; i++)
            {
                if (only != null && !only[i])
                {
                    continue;
                }
                WayPoint from = i < 2 ? startPt : endPt;
                WayPoint to = i < 2 ? endPt : startPt;
                if (i % 2 == 0)
                {
                    result[i] = link ? from.AddOutPoint(to) : from.RemoveOutPoint(to);
                }
                else
                {
                    result[i] = link ? from.AddInPoint(to) : from.RemoveInPoint(to);
                }
            }
            return result;
        }

        public override void Execute()
        {
            WayPoint startPt = ObjectManager.Instance.FindObject<WayPoint>(startId);
            WayPoint endPt = ObjectManager.Instance.FindObject<WayPoint>(endId);
            // A point is never linked to itself.
            if (startPt == null || endPt == null || (link && startPt == endPt))
            {
                changed = new bool[4];
                return;
            }
            changed = SetLinks(startPt, endPt, link, null);
        }

        public override void UnExecute()
        {
            WayPoint startPt = ObjectManager.Instance.FindObject<WayPoint>(startId);
            WayPoint endPt = ObjectManager.Instance.FindObject<WayPoint>(endId);
            if (startPt == null || endPt == null)
            {
                return;
            }
            SetLinks(startPt, endPt, !link, changed);
            changed = new bool[4];
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("cmd");
            writer.Write(Name);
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
