using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Moves a waypoint from one world position to another. The point has usually been dragged
    /// there already, so Execute sets the end position again and redraws its edges; undo sets the
    /// start position.
    /// </summary>
    public class CmdMoveWayPoint : BaseCommand
    {
        public static string CmdName = "MoveWayPoint";

        private string id;
        private Vector3 fromPos;
        private Vector3 toPos;

        public CmdMoveWayPoint()
        {
        }

        public CmdMoveWayPoint(WayPoint wp, Vector3 from, Vector3 to)
        {
            id = wp.ID;
            fromPos = from;
            toPos = to;
        }

        private void MoveTo(Vector3 pos)
        {
            WayPoint wp = ObjectManager.Instance.FindObject<WayPoint>(id);
            if (wp == null)
            {
                return;
            }
            wp.transform.position = pos;
            // Depth 1 also redraws the neighbours whose lines end at this point.
            wp.ResetEdgeRender(1);
        }

        public override void Execute()
        {
            MoveTo(toPos);
        }

        public override void UnExecute()
        {
            MoveTo(fromPos);
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("cmd");
            writer.Write(CmdName);
            writer.WritePropertyName("id");
            writer.Write(id);
            writer.WritePropertyName("from");
            writer.Write(StringConverter.ToString(fromPos));
            writer.WritePropertyName("to");
            writer.Write(StringConverter.ToString(toPos));
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            id = jsonData["id"].ToString();
            fromPos = StringConverter.ParseVector3(jsonData["from"].ToString());
            toPos = StringConverter.ParseVector3(jsonData["to"].ToString());
        }
    }
}
