using System.Collections.Generic;
using Dranonor;
using UnityEngine;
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

        public override void Export(ref JsonData data)
        {
            JsonData map = new JsonData();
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
                Vector3 p = points[i];
                JsonData d = new JsonData();
                d.Add((double)p.x);
                d.Add((double)p.y);
                d.Add((double)(-p.z));
                d.Add((double)curLength);
                pointList.Add(d);
            }
            extendMap["pointList"] = pointList;
            map[ExportDataKeys.ID] = id;
            map[ExportDataKeys.NAME] = name;
            map[ExportDataKeys.SHAPECLASS] = clsId;
            map[ExportDataKeys.BELONGTO] = parent.ID;
            map["_EXTEND_"] = extendMap;
            data[ID] = map;
        }
    }
}
