/*
 * Turns path-swept objects into JSON records: Loft and its Route and LeakWaterLine subclasses copy
 * the source path points at construction, and GetSelfExport writes them under "_EXTEND_" with Z
 * negated and a fourth value per point. Loft and Route also write a closed cross-section from the
 * source section points and a material from the overridable GetMaterialData, which Route replaces
 * with a scrolling arrow texture. LeakWaterLine writes neither and uses the fourth value for
 * distance along the line. Each record names Parent.ID as its owner.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using Dranonor;
namespace GallaTo.Export.Class_4
{
    public class Loft : BaseClass_4
    {

        private Dranonor.Loft uLoft;
        /// <summary>
        /// Both lists are replaced in the constructor by the source object's own lists.
        /// </summary>
        protected List<Vector2> sectionPoints = new List<Vector2>();
        protected List<Vector3> points = new List<Vector3>();

        public Loft(Dranonor.BaseObject obj, BaseClass_4 parent)
            : base(obj, parent)
        {
            uLoft = obj as Dranonor.Loft;
            points = uLoft.PathPoints;
            sectionPoints = uLoft.SectionPoints;
            clsId = LanguageE.get("放样物体");
            name = Language.get("管线");
        }

        /// <summary>
        /// Encodes the colour as a space-separated RGBA string on a 0 to 255 scale; e.g. opaque red
        /// (1,0,0,1) gives "255 0 0 255".
        /// </summary>
        protected virtual JsonData GetMaterialData()
        {
            JsonData data = new JsonData();
            Color color = uLoft.GetColor();
            data["diffuse"] = color.r * 255f + " " + color.g * 255f + " " + color.b * 255f + " " + color.a * 255f;

            return data;
        }

        public override LitJson.JsonData GetSelfExport()
        {
            JsonData selfData = new JsonData();
            JsonData extendData = new JsonData();

            JsonData sectionPointList = new JsonData();
            JsonData sectionData = new JsonData();
            JsonData pointListData = new JsonData();
            // Each 2D section point becomes (x, 0, y), laying the profile in the XZ plane; e.g.
            // (0.1, 0.2) is written as [0.1, 0, 0.2].
            for (int i = 0; i < sectionPoints.Count; i++)
            {
                Vector2 sectionPoint = sectionPoints[i];
                JsonData data = new JsonData();
                data.Add((double)sectionPoint.x);
                data.Add(0);
                data.Add((double)sectionPoint.y);
                sectionPointList.Add(data);
            }

            // Path points are written as (x, y, -z, 0), the Z flip matching the offsets used
            // elsewhere; the fourth value is fixed at 0 here, whereas LeakWaterLine stores a
            // running length in it.
            for (int i = 0; i < points.Count; i++)
            {
                Vector3 point = points[i];
                JsonData data = new JsonData();
                data.Add((double)point.x);
                data.Add((double)point.y);
                data.Add((double)(-point.z));
                data.Add(0);
                pointListData.Add(data);
            }
            // The section is named after this node's ID plus "_section" and is always flagged
            // closed.
            sectionData["name"] = ID + "_section";
            sectionData["close"] = true;
            sectionData["pointList"] = sectionPointList;
            extendData["pointList"] = pointListData;
            extendData["MATERIAL_JSON"] = GetMaterialData();
            extendData["section"] = sectionData;

            selfData[ExportDataKeys.ID] = id;
            selfData[ExportDataKeys.NAME] = name;
            selfData[ExportDataKeys.SHAPECLASS] = clsId;
            selfData[ExportDataKeys.BELONGTO] = Parent.ID;

            selfData["_EXTEND_"] = extendData;

            return selfData;
        }
    }

    //线路
    public class Route : Loft
    {
        private Dranonor.Route uRoute;
        public Route(Dranonor.BaseObject obj, BaseClass_4 parent)
            : base(obj, parent)
        {

            uRoute = obj as Dranonor.Route;
            // Route keeps the class ID set by the Loft constructor and only changes the name.
            name = Language.get("线路");

        }

        /// <summary>
        /// Same colour string as Loft, plus the arrow image with scene blending and texture script
        /// lines that scroll and scale it, passed on as plain strings.
        /// </summary>
        protected override JsonData GetMaterialData()
        {
            JsonData data = new JsonData();
            Color color = uRoute.GetColor();
            data["diffuse"] = color.r * 255f + " " + color.g * 255f + " " + color.b * 255f + " " + color.a * 255f;
            data["image"] = "Arrow.png";
            data["sceneBlend"] = true;
            JsonData texScriptLinesData = new JsonData();
            texScriptLinesData.Add("scroll_anim 0.3 0");
            texScriptLinesData.Add("scale 0.05 0.5");
            texScriptLinesData.Add("scroll 0 0.5");
            texScriptLinesData.Add("colour_op_ex source1 src_manual src_current 1.0 0.0 0.0");
            data["texScriptLines"] = texScriptLinesData;
            return data;
        }

        public override LitJson.JsonData GetSelfExport()
        {
            JsonData selfData = new JsonData();
            JsonData extendData = new JsonData();

            JsonData sectionPointList = new JsonData();
            JsonData sectionData = new JsonData();
            JsonData pointListData = new JsonData();
            for (int i = 0; i < sectionPoints.Count; i++)
            {
                Vector2 sectionPoint = sectionPoints[i];
                JsonData data = new JsonData();
                data.Add((double)sectionPoint.x);
                data.Add(0);
                data.Add((double)sectionPoint.y);
                sectionPointList.Add(data);
            }

            for (int i = 0; i < points.Count; i++)
            {
                Vector3 point = points[i];
                JsonData data = new JsonData();
                data.Add((double)point.x);
                data.Add((double)point.y);
                data.Add((double)(-point.z));
                data.Add(0);
                pointListData.Add(data);
            }
            sectionData["name"] = ID + "_section";
            sectionData["close"] = true;
            sectionData["pointList"] = sectionPointList;
            extendData["pointList"] = pointListData;
            extendData["MATERIAL_JSON"] = GetMaterialData();
            extendData["section"] = sectionData;
            // Apart from its material, Route's record differs from Loft's only by this flag, which
            // is always true.
            extendData["defaultShow"] = true;

            selfData[ExportDataKeys.ID] = id;
            selfData[ExportDataKeys.NAME] = name;
            selfData[ExportDataKeys.SHAPECLASS] = clsId;
            selfData[ExportDataKeys.BELONGTO] = Parent.ID;

            selfData["_EXTEND_"] = extendData;

            return selfData;
        }
    }
    //漏水管线
    public class LeakWaterLine : Loft
    {

        private Dranonor.LeakWaterLine uLeakWaterLine;
        public LeakWaterLine(Dranonor.BaseObject obj, BaseClass_4 parent)
            : base(obj, parent)
        {

            uLeakWaterLine = obj as Dranonor.LeakWaterLine;
            clsId = LanguageE.get("漏水线");
            name = Language.get("漏水线");

        }

        public override LitJson.JsonData GetSelfExport()
        {
            JsonData selfData = new JsonData();
            JsonData extendData = new JsonData();

            JsonData pointListData = new JsonData();
            // Running distance along the line, written into each point's fourth slot.
            float lastPointLength = 0f;
            List<LoftPoint> poins = uLeakWaterLine.PipePoints;
            for (int i = 0; i < points.Count; i++)
            {
                // The first point stays at 0 and each later point adds the AlarmLengthMap entry
                // for the PipePoints item at the same index; e.g. entries 3 and 4 for points 1 and
                // 2 give 0, 3, 7. PipePoints must have at least as many items as points, or the
                // list index throws.
                if (i != 0)
                {
                    lastPointLength += uLeakWaterLine.AlarmLengthMap[poins[i]];
                }
                Vector3 point = points[i];
                JsonData data = new JsonData();
                data.Add((double)point.x);
                data.Add((double)point.y);
                data.Add((double)(-point.z));
                data.Add((double)lastPointLength);
                pointListData.Add(data);
            }
            // Only the point list is written for this type: no section and no material.
            extendData["pointList"] = pointListData;

            selfData[ExportDataKeys.ID] = id;
            selfData[ExportDataKeys.NAME] = name;
            selfData[ExportDataKeys.SHAPECLASS] = clsId;
            selfData[ExportDataKeys.BELONGTO] = Parent.ID;

            selfData["_EXTEND_"] = extendData;

            return selfData;
        }
    }
}
