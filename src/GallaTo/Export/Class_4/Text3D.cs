/*
 * Exports a 3D text label as a flat plate record: the offset and angle are computed at
 * construction, and GetSelfExport writes the text, font settings, colour and plate size under
 * "_EXTEND_".
 */
using UnityEngine;
using LitJson;
using Dranonor;
namespace GallaTo.Export.Class_4
{
    public class Text3D : BaseClass_4
    {
        private Dranonor.Text3D uText3D;
        private Vector3 offset;
        private float rotAngle;

        public Text3D(Dranonor.BaseObject obj, BaseClass_4 parent)
            : base(obj, parent)
        {
            uText3D = obj as Dranonor.Text3D;
            clsId = LanguageE.get("贴片");
            name = Language.get("文字");
            offset = Position - parent.Position;

            // Z is negated as in the other exports; e.g. Position (2,0,3) against parent (0,0,1)
            // gives (2,0,-2).
            offset.z = -offset.z;

            // e.g. RotateY 30 gives -210.
            rotAngle = -(uText3D.RotateY + 180f);
        }

        protected JsonData GetMaterialData()
        {
            JsonData data = new JsonData();
            JsonData fontColourData = new JsonData();
            Color color = uText3D.GetColor();
            // Colour channels are written on a 0 to 1 scale without the 255 scaling the other
            // exports use, and alpha is left out.
            fontColourData.Add((double)color.r);
            fontColourData.Add((double)color.g);
            fontColourData.Add((double)color.b);
            data["sceneBlend"] = true;
            data["fontShadow"] = false;
            data["text"] = uText3D.Text;
            data["fontColour"] = fontColourData;
            data["fontSize"] = uText3D.GetFontSize();
            return data;
        }

        public override JsonData GetSelfExport()
        {
            JsonData selfData = new JsonData();
            JsonData extendData = new JsonData();
            Vector3 planeSize = uText3D.GetSize();
            extendData["MATERIAL_JSON"] = GetMaterialData();
            // Size is written as "x*y*z"; e.g. (2, 0.5, 0) gives "2*0.5*0".
            extendData["PLANESIZE"] = planeSize.x + "*" + planeSize.y + "*" + planeSize.z;
            extendData["ISVERTICAL"] = uText3D.IsVertical;

            selfData[ExportDataKeys.ID] = id;
            selfData[ExportDataKeys.NAME] = name;
             selfData["_ANGLE_"] = rotAngle.ToString();
            selfData[ExportDataKeys.SHAPECLASS] = clsId;
            selfData["_OFFSET_"] = Util.ChangeVector3ToListF(offset);
            selfData[ExportDataKeys.BELONGTO] = Parent.ID;

            selfData["_EXTEND_"] = extendData;

            return selfData;
        }


    }
}
