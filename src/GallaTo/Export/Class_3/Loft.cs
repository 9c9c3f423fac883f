using System.Collections.Generic;
using Dranonor;
using UnityEngine;
using LitJson;

namespace GallaTo.Export.Class_3
{
    /// <summary>
    /// A pipe exported as a closed cross-section swept along its path. Path points are made
    /// relative to the loft's parent object.
    /// </summary>
    public class Loft : BaseClass_3
    {
        private Dranonor.Loft uLoft;

        protected List<Vector2> sectionPoints = new List<Vector2>();

        protected List<Vector3> points = new List<Vector3>();

        public Loft(BaseObject obj, BaseClass_3 parent) : base (obj, parent)
        {
            uLoft = obj as Dranonor.Loft;
            // Path points are local to the loft: adding its position and taking away its parent
            // object's gives points relative to the parent.
            for (int i = 0; i < uLoft.PathPoints.Count; i++)
            {
                points.Add(uLoft.PathPoints[i] + obj.transform.position - obj.ParentObject.transform.position);
            }
            sectionPoints = uLoft.SectionPoints;
            clsId = LanguageE.get("放样物体");
            name = Language.get("管线");
        }

        /// <summary>
        /// The colour as a space-separated RGBA string scaled to 0-255.
        /// </summary>
        protected virtual JsonData GetMaterialData()
        {
            JsonData map = new JsonData();
            Color c = uLoft.GetColor();
            map["diffuse"] = c.r * 255 + " " + c.g * 255 + " " + c.b * 255 + " " + c.a * 255;
            return map;
        }

        /// <summary>
        /// Section points go to the XZ plane as (x, 0, y); path points are written as x, y, -z
        /// and a fourth slot fixed at 0.
        /// </summary>
        protected JsonData GetSectionPointList()
        {
            JsonData list = new JsonData();
            for (int i = 0; i < sectionPoints.Count; i++)
            {
                Vector2 p = sectionPoints[i];
                JsonData d = new JsonData();
                d.Add((double)p.x);
                d.Add(0);
                d.Add((double)p.y);
                list.Add(d);
            }
            return list;
        }

        protected JsonData GetPathPointList()
        {
            JsonData list = new JsonData();
            for (int i = 0; i < points.Count; i++)
            {
                list.Add(PathPoint(points[i], 0));
            }
            return list;
        }

        /// <summary>
        /// A path point as x, y, -z and the fourth slot w.
        /// </summary>
        protected static JsonData PathPoint(Vector3 p, JsonData w)
        {
            JsonData d = new JsonData();
            d.Add((double)p.x);
            d.Add((double)p.y);
            d.Add((double)(-p.z));
            d.Add(w);
            return d;
        }

        /// <summary>
        /// The "_EXTEND_" entry: path, material and closed section.
        /// </summary>
        protected virtual JsonData GetExtendData()
        {
            JsonData extendMap = new JsonData();
            JsonData sectionMap = new JsonData();
            sectionMap["name"] = ID + "_section";
            sectionMap["close"] = true;
            sectionMap["pointList"] = GetSectionPointList();
            extendMap["pointList"] = GetPathPointList();
            extendMap["MATERIAL_JSON"] = GetMaterialData();
            extendMap["section"] = sectionMap;
            return extendMap;
        }

        public override void Export(ref JsonData data)
        {
            JsonData map = new JsonData();
            base.Export(ref map);
            map["_EXTEND_"] = GetExtendData();
            data[ID] = map;
        }
    }
}
