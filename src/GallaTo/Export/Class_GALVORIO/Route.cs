/*
 * Exports a route as a loft whose material is a blended arrow texture tinted with the route colour
 * and driven by texture script lines. It reuses the section and path points captured by the loft
 * constructor. Its Export writes the same record as the loft and also marks the route as shown by
 * default.
 */
using LitJson;
using UnityEngine;
using Dranonor;

namespace GallaTo.Export.Class_GALVORIO
{
    public class Route : Loft
    {
        Dranonor.Route uRoute;
        public Route(Dranonor.BaseObject obj, BaseClass_3 parent) : base(obj, parent)
        {
            uRoute = obj as Dranonor.Route;
            // Only the name changes; the class ID set by the loft constructor is kept.
            name = Language.get("线路");
        }

        /// <summary>
        /// Keeps the loft's 0–255 diffuse string and adds a blended arrow image and script lines,
        /// which are passed through as text in the order given.
        /// </summary>
        protected override JsonData GetMaterialData()
        {
            JsonData data = new LitJson.JsonData();
            Color c = uRoute.GetColor();
            data["diffuse"] = c.r * 255 + " " + c.g * 255 + " " + c.b * 255 + " " + c.a*255;
            data["image"] = "Arrow.png";
            data["sceneBlend"] = true;
            JsonData scriptLines = new JsonData();
            scriptLines.Add("scroll_anim 0.3 0");
            scriptLines.Add("scale 0.05 0.5");
            scriptLines.Add("scroll 0 0.5");
            scriptLines.Add("colour_op_ex source1 src_manual src_current 1.0 0.0 0.0");
            data["texScriptLines"] =scriptLines;
            return data;
        }

        public override void Export(ref LitJson.JsonData data)
        {
            JsonData itemData = new LitJson.JsonData();
            JsonData extendData = new LitJson.JsonData();
            JsonData sectionData = new LitJson.JsonData();
            JsonData sPointList = new LitJson.JsonData();
            JsonData pPointList = new LitJson.JsonData();
            for (int i = 0; i < sectionPoints.Count; i++)
            {
                Vector2 p = sectionPoints[i];
                JsonData d = new LitJson.JsonData();
                d.Add((double)p.x);
                d.Add(0);
                d.Add((double)p.y);
                sPointList.Add(d);
            }
            for (int i = 0; i < points.Count; i++)
            {
                Vector3 p = points[i];
                JsonData d = new LitJson.JsonData();
                d.Add((double)p.x);
                d.Add((double)p.y);
                d.Add((double)(-p.z));
                // As in the loft, the fourth path value is always 0.
                d.Add(0);
                pPointList.Add(d);
            }

            sectionData["name"] = ID + "_section";
            sectionData["close"] = true;
            sectionData["pointList"] = sPointList;

            extendData["pointList"] = pPointList;
            extendData["MATERIAL_JSON"] = GetMaterialData();
            extendData["section"] = sectionData;
            // This is the only key added beyond the loft's record. It is fixed to true, whatever
            // the defaultShow field holds.
            extendData["defaultShow"] = true;

            itemData[ExportDataKeys.ID] = id;
            itemData[ExportDataKeys.NAME] = name;
            itemData[ExportDataKeys.SHAPECLASS] = clsId;
            itemData[ExportDataKeys.BELONGTO] = parent.ID;
            itemData["_EXTEND_"] = extendData;
            data[ID] = itemData;
        }
    }
}
