/*
 * Exports the line as a path of points only, with no section or material. Each exported point
 * carries x, y, mirrored z and a running total of per-point lengths, looked up in the source
 * object's alarm length map.
 */
using LitJson;
using System.Collections.Generic;
using UnityEngine;
using Dranonor;

namespace GallaTo.Export.Class_GALVORIO
{
    public class LeakWaterLine :Loft
    {
        Dranonor.LeakWaterLine uLeakWaterLine;
        public LeakWaterLine(Dranonor.BaseObject obj, BaseClass_3 parent) : base(obj, parent)
        {
            uLeakWaterLine = obj as Dranonor.LeakWaterLine;
            clsId = LanguageE.get("漏水线");
            name = Language.get("漏水线");
        }

        public override void Export(ref LitJson.JsonData data)
        {
            JsonData itemData = new LitJson.JsonData();
            JsonData extendData = new LitJson.JsonData();
            JsonData sectionData = new LitJson.JsonData();
            JsonData sPointList = new LitJson.JsonData();
            JsonData pPointList = new LitJson.JsonData();
            float curLenght = 0;
            // This local list of source pipe points is used only as keys into the length map.
            // Coordinates come from the base class's path list, so both lists are read with the
            // same index i and must line up point for point.
            List<LoftPoint> points = uLeakWaterLine.PipePoints;
            for (int i = 0; i < this.points.Count; i++)
            {
                if (i != 0)
                {
                    // The first point starts at 0, and each later point adds the length mapped to
                    // it. For example, lengths 2 and 3 for points 1 and 2 give 0, 2, 5.
                    curLenght += uLeakWaterLine.AlarmLengthMap[points[i]];
                }
                Vector3 p = this.points[i];
                JsonData d = new LitJson.JsonData();
                d.Add((double)p.x);
                d.Add((double)p.y);
                d.Add((double)(-p.z));
                d.Add((double)curLenght);
                pPointList.Add(d);
            }

            extendData["pointList"] = pPointList;

            itemData[ExportDataKeys.ID] = id;
            itemData[ExportDataKeys.NAME] = name;
            itemData[ExportDataKeys.SHAPECLASS] = clsId;
            itemData[ExportDataKeys.BELONGTO] = parent.ID;
            itemData["_EXTEND_"] = extendData;
            // The record is keyed by ID, so an entry with the same ID already in data is replaced.
            data[ID] = itemData;
        }
    }
}
