using System.Collections.Generic;

namespace Dranonor
{
    /// <summary>
    /// Closes lines open in LineTool: their point objects are removed and the lines leave the
    /// tool, the paths keep their points. Undo opens them again on the floor plan they were on.
    /// Unknown ids are skipped.
    /// </summary>
    public class CmdEndEditLine : BaseCommand
    {
        private List<string> ids = new List<string>();
        private List<LineData> lines = new List<LineData>();
        private string planId = string.Empty;

        public CmdEndEditLine(string id) : this(new List<string> { id })
        {
        }

        public CmdEndEditLine(List<string> idList)
        {
            ids.AddRange(idList);
            dirtyScene = false;
        }

        public override void Execute()
        {
            lines.Clear();
            planId = FloorPlan.current != null ? FloorPlan.current.ID : string.Empty;
            for (int i = 0; i < ids.Count; i++)
            {
                LineData line = LineTool.Instance.GetLineData(ids[i]);
                if (line == null)
                {
                    continue;
                }
                line.Clear();
                LineTool.Instance.RemoveLineData(line);
                lines.Add(line);
            }
        }

        public override void UnExecute()
        {
            FloorPlan plan = ObjectManager.Instance.FindObject<FloorPlan>(planId);
            for (int i = 0; i < lines.Count; i++)
            {
                if (LineTool.Instance.AddLineData(lines[i]))
                {
                    lines[i].Build(plan);
                }
            }
            lines.Clear();
        }
    }
}
