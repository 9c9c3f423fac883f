using System;
using System.Collections.Generic;

namespace Dranonor
{
    /// <summary>
    /// Opens point paths for editing in LineTool: each path becomes a LineData that builds its
    /// points on the current floor plan and reports point changes through the two callbacks. A
    /// path with no points is a new line that the user draws. Undo closes the lines again.
    /// </summary>
    public class CmdEditLine : BaseCommand
    {
        private List<PointPath> paths = new List<PointPath>();
        private Action<PosPointParam> updateFunc;
        private Func<string, string> nameFunc;
        private List<LineData> lines = new List<LineData>();

        public CmdEditLine(List<PointPath> pathList, Action<PosPointParam> update, Func<string, string> name)
        {
            paths.AddRange(pathList);
            updateFunc = update;
            nameFunc = name;
            dirtyScene = false;
        }

        public CmdEditLine(PointPath path, Action<PosPointParam> update, Func<string, string> name)
            : this(new List<PointPath> { path }, update, name)
        {
        }

        public override void Execute()
        {
            lines.Clear();
            for (int i = 0; i < paths.Count; i++)
            {
                LineData line = new LineData(paths[i], updateFunc, nameFunc);
                // A line already open under this id is left as it is.
                if (!LineTool.Instance.AddLineData(line))
                {
                    continue;
                }
                line.Build(FloorPlan.current);
                lines.Add(line);
            }
        }

        public override void UnExecute()
        {
            for (int i = lines.Count - 1; i >= 0; i--)
            {
                lines[i].Clear();
                LineTool.Instance.RemoveLineData(lines[i]);
            }
            lines.Clear();
        }
    }
}
