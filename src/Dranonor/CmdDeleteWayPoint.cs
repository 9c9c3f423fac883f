using System.Collections.Generic;
using LitJson;

namespace Dranonor
{
    /// <summary>
    /// Deletes a waypoint and the links its neighbours hold to it. A memento taken at Execute
    /// keeps name, position and links, so undo recreates the point under its id and links the
    /// neighbours back.
    /// </summary>
    public class CmdDeleteWayPoint : BaseCommand
    {
        public static string CmdName = "DeleteWayPoint";

        private string id;
        private string planId;
        private IMemento mem;
        private List<string> inPts = new List<string>();
        private List<string> outPts = new List<string>();

        public CmdDeleteWayPoint()
        {
        }

        public CmdDeleteWayPoint(WayPoint wp, FloorPlan plan)
        {
            id = wp.ID;
            if (plan != null)
            {
                planId = plan.ID;
            }
            else if (wp.ParentObject != null)
            {
                planId = wp.ParentObject.ID;
            }
        }

        public override void Execute()
        {
            WayPoint wp = ObjectManager.Instance.FindObject<WayPoint>(id);
            if (wp == null)
            {
                return;
            }
            if (wp.ParentObject != null)
            {
                planId = wp.ParentObject.ID;
            }
            mem = wp.CreateMemento();
            inPts = new List<string>(wp.inPts);
            outPts = new List<string>(wp.outPts);

            // Drops this point from its neighbours' lists (and redraws them) before it goes.
            wp.Clear(true, true);
            ObjectManager.Instance.DestroyObject(wp);
        }

        public override void UnExecute()
        {
            if (mem == null)
            {
                return;
            }
            BaseObject plan = ObjectManager.Instance.FindObject(planId);
            if (plan == null)
            {
                plan = FloorPlan.current;
            }
            WayPoint wp = ObjectManager.Instance.CreateObject<WayPoint>(id, plan);
            wp.RestoreMemento(mem);
            // The restored lists are the memento's own, so they are replaced by copies.
            wp.inPts = new List<string>(inPts);
            wp.outPts = new List<string>(outPts);
            wp.Build();

            // Neighbours get their links back: whoever this point came from lists it as an out
            // point, whoever it led to as an in point.
            for (int i = 0; i < inPts.Count; i++)
            {
                WayPoint n = ObjectManager.Instance.FindObject<WayPoint>(inPts[i]);
                if (n != null)
                {
                    n.AddOutPoint(wp);
                }
            }
            for (int i = 0; i < outPts.Count; i++)
            {
                WayPoint n = ObjectManager.Instance.FindObject<WayPoint>(outPts[i]);
                if (n != null)
                {
                    n.AddInPoint(wp);
                }
            }
            wp.ResetEdgeRender(1);
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("cmd");
            writer.Write(CmdName);
            writer.WritePropertyName("id");
            writer.Write(id);
            writer.WritePropertyName("pID");
            writer.Write(planId);
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            id = jsonData["id"].ToString();
            planId = jsonData.ContainsKey("pID") ? jsonData["pID"].ToString() : string.Empty;
        }
    }
}
