/*
 * A route keeps Loft's path, section and colour export, and only adds to the material and extend
 * maps. Loft.GetExtendData calls the virtual GetMaterialData, so the arrow material below lands in
 * MATERIAL_JSON without Export being overridden.
 */
using Dranonor;
using LitJson;

namespace GallaTo.Export.Class_3
{
    /// <summary>
    /// A route is a loft drawn with a scrolling arrow texture and always shown.
    /// </summary>
    public class Route : Loft
    {
        public Route(BaseObject obj, BaseClass_3 parent) : base (obj, parent)
        {
            name = Language.get("线路");
        }

        protected override JsonData GetMaterialData()
        {
            // Starting from the base map keeps the "diffuse" colour string.
            JsonData map = base.GetMaterialData();
            map["image"] = "Arrow.png";
            map["sceneBlend"] = true;
            JsonData scriptLines = new JsonData();
            // The script lines are written in this order.
            scriptLines.Add("scroll_anim 0.3 0");
            scriptLines.Add("scale 0.05 0.5");
            scriptLines.Add("scroll 0 0.5");
            scriptLines.Add("colour_op_ex source1 src_manual src_current 1.0 0.0 0.0");
            map["texScriptLines"] = scriptLines;
            return map;
        }

        protected override JsonData GetExtendData()
        {
            JsonData extendMap = base.GetExtendData();
            extendMap["defaultShow"] = true;
            return extendMap;
        }
    }
}
