using System.Collections.Generic;
using Dranonor;
using LitJson;

namespace GallaTo.Export.Class_3
{
    /// <summary>
    /// A leak line writes only its path, with the running alarm length in each point's fourth
    /// slot; it has no section and no material.
    /// </summary>
    public class LeakWaterLine : Loft
    {
        private Dranonor.LeakWaterLine uLeakWaterLine;

        public LeakWaterLine(BaseObject obj, BaseClass_3 parent) : base (obj, parent)
        {
            uLeakWaterLine = obj as Dranonor.LeakWaterLine;
            clsId = LanguageE.get("漏水线");
            name = Language.get("漏水线");
        }

        protected override JsonData GetExtendData()
        {
            JsonData extendMap = new JsonData();
            JsonData pointList = new JsonData();
            // 0 at the first point, then each later point adds its AlarmLengthMap entry.
            float curLength = 0;
            List<LoftPoint> pipePoints = uLeakWaterLine.PipePoints;
            for (int i = 0; i < points.Count; i++)
            {
                if (i != 0)
                {
                    curLength += uLeakWaterLine.AlarmLengthMap[pipePoints[i]];
                }
                pointList.Add(PathPoint(points[i], (double)curLength));
            }
            extendMap["pointList"] = pointList;
            return extendMap;
        }
    }
}
