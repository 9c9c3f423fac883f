using Dranonor;
using UnityEngine;
using LitJson;

namespace GallaTo.Export.Class_3
{
    /// <summary>
    /// A route is a loft drawn with a scrolling arrow texture and always shown.
    /// </summary>
    public class Route : Loft
    {
        private Dranonor.Route uRoute;

        public Route(BaseObject obj, BaseClass_3 parent) : base (obj, parent)
        {
            uRoute = obj as Dranonor.Route;
            name = Language.get("线路");
        }

        protected override JsonData GetMaterialData()
        {
            JsonData map = new JsonData();
            Color c = uRoute.GetColor();
            map["diffuse"] = c.r * 255 + " " + c.g * 255 + " " + c.b * 255 + " " + c.a * 255;
            map["image"] = "Arrow.png";
            map["sceneBlend"] = true;
            JsonData scriptLines = new JsonData();
            scriptLines.Add("scroll_anim 0.3 0");
            scriptLines.Add("scale 0.05 0.5");
            scriptLines.Add("scroll 0 0.5");
            scriptLines.Add("colour_op_ex source1 src_manual src_current 1.0 0.0 0.0");
            map["texScriptLines"] = scriptLines;
            return map;
        }

        public override void Export(ref JsonData data)
        {
            JsonData map = new JsonData();
            JsonData extendMap = new JsonData();
            JsonData sectionMap = new JsonData();
            sectionMap["name"] = ID + "_section";
            sectionMap["close"] = true;
            sectionMap["pointList"] = GetSectionPointList();
            extendMap["pointList"] = GetPathPointList();
            extendMap["MATERIAL_JSON"] = GetMaterialData();
            extendMap["section"] = sectionMap;
            extendMap["defaultShow"] = true;
            map[ExportDataKeys.ID] = id;
            map[ExportDataKeys.NAME] = name;
            map[ExportDataKeys.SHAPECLASS] = clsId;
            map[ExportDataKeys.BELONGTO] = parent.ID;
            map["_EXTEND_"] = extendMap;
            data[ID] = map;
        }
    }
}
