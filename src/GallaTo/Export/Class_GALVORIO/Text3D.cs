/*
 * Exports 3D text as a flat panel. The record carries the offset from the parent with mirrored z,
 * the mirrored Y angle, the panel size, an orientation flag and a material holding the text,
 * colour and font size.
 */
using LitJson;
using UnityEngine;
using Dranonor;

namespace GallaTo.Export.Class_GALVORIO
{
    public class Text3D : BaseClass_3
    {
        Dranonor.Text3D uText3D;
        Vector3 offset;
        float rotAngle;
        public Text3D(Dranonor.BaseObject obj, BaseClass_3 parent) : base(obj, parent)
        {
            uText3D = obj as Dranonor.Text3D;
            clsId = LanguageE.get("贴片");
            name = Language.get("文字");

            offset = Position - parent.Position;
            offset.z = -offset.z;
            // For example, a RotateY of 0 exports as -180.
            rotAngle = -(uText3D.RotateY + 180);
        }

        protected JsonData GetMaterialData()
        {
            JsonData data = new LitJson.JsonData();
            JsonData color = new JsonData();
            Color c = uText3D.GetColor();
            // Colour is written as three 0–1 values without alpha, unlike the 0–255 strings used
            // for lofts.
            color.Add((double)c.r);
            color.Add((double)c.g);
            color.Add((double)c.b);
            data["sceneBlend"] = true;
            data["fontShadow"] = false;
            data["text"] =uText3D.Text;
            data["fontColour"] = color;
            data["fontSize"] = uText3D.GetFontSize();
            return data;
        }

        public override void Export(ref LitJson.JsonData data)
        {
            JsonData itemData = new LitJson.JsonData();
            JsonData extendData = new LitJson.JsonData();
            Vector3 size = uText3D.GetSize();
            extendData["MATERIAL_JSON"] = GetMaterialData();
            // Size is joined with asterisks, so (2, 0.5, 1) gives "2*0.5*1".
            extendData["PLANESIZE"] = size.x + "*" + size.y +"*" + size.z;
            extendData["ISVERTICAL"] = uText3D.IsVertical;

            itemData[ExportDataKeys.ID] = id;
            itemData[ExportDataKeys.NAME] = name;
            itemData["_ANGLE_"] = rotAngle.ToString();
            itemData[ExportDataKeys.SHAPECLASS] = clsId;
            itemData["_OFFSET_"] = Util.ChangeVector3ToListF(offset);
            itemData[ExportDataKeys.BELONGTO] = parent.ID;
            itemData["_EXTEND_"] = extendData;
            data[ID] = itemData;
        }
    }
}
