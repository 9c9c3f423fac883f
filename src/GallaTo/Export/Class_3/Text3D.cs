/*
 * Exports 3D text as a plane entry with a parent-relative offset, a yaw angle, the plane size and
 * a material carrying the text, colour and font size. The constructor computes the offset and
 * angle once. Export assembles the entry by hand instead of calling a base Export.
 */
using Dranonor;
using UnityEngine;
using LitJson;

namespace GallaTo.Export.Class_3
{
    /// <summary>
    /// 3D text exported as a plane whose material carries the text, colour and font size.
    /// </summary>
    public class Text3D : BaseClass_3
    {
        private Dranonor.Text3D uText3D;

        private Vector3 offset;

        private float rotAngle;

        public Text3D(BaseObject obj, BaseClass_3 parent) : base (obj, parent)
        {
            uText3D = obj as Dranonor.Text3D;
            clsId = LanguageE.get("贴片");
            name = Language.get("文字");
            // Example: a position of (4,1,6) with the parent at (1,0,2) gives (3,1,4), which is
            // written as (3,1,-4). Unlike RoomInPark, y is kept.
            offset = Position - parent.Position;
            offset.z = -offset.z;
            // A RotateY of 30 gives -210. The value is written as text under "_ANGLE_".
            rotAngle = -(uText3D.RotateY + 180);
        }

        protected JsonData GetMaterialData()
        {
            JsonData map = new JsonData();
            JsonData colour = new JsonData();
            // Only r, g and b are written, in the 0-1 range. Alpha is left out, and unlike Loft
            // there is no scaling to 255.
            Color c = uText3D.GetColor();
            colour.Add((double)c.r);
            colour.Add((double)c.g);
            colour.Add((double)c.b);
            map["sceneBlend"] = true;
            map["fontShadow"] = false;
            map["text"] = uText3D.Text;
            map["fontColour"] = colour;
            map["fontSize"] = uText3D.GetFontSize();
            return map;
        }

        public override void Export(ref JsonData data)
        {
            JsonData map = new JsonData();
            JsonData extendMap = new JsonData();
            Vector3 size = uText3D.GetSize();
            extendMap["MATERIAL_JSON"] = GetMaterialData();
            // A size of (2, 0.5, 1) is written as "2*0.5*1".
            extendMap["PLANESIZE"] = size.x + "*" + size.y + "*" + size.z;
            extendMap["ISVERTICAL"] = uText3D.IsVertical;
            map[ExportDataKeys.ID] = id;
            map[ExportDataKeys.NAME] = name;
            map["_ANGLE_"] = rotAngle.ToString();
            map[ExportDataKeys.SHAPECLASS] = clsId;
            map["_OFFSET_"] = Util.ChangeVector3ToListF(offset);
            map[ExportDataKeys.BELONGTO] = parent.ID;
            map["_EXTEND_"] = extendMap;
            data[ID] = map;
        }
    }
}
