/*
 * Builds the export record for a swept shape: a closed 2D cross-section, a 3D path and a diffuse
 * colour material. The constructor captures the path points once, relative to the parent scene
 * object. Export then writes the section points into the x/z plane and the path points with
 * mirrored z, under the object's ID. Subclasses here reuse the captured lists and override
 * GetMaterialData to change the material.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using Dranonor;

namespace GallaTo.Export.Class_GALVORIO
{
    public class Loft : BaseClass_3
    {
        Dranonor.Loft uLoft;
        protected List<Vector2> sectionPoints = new List<Vector2>();
        protected List<Vector3> points = new List<Vector3>();
        public Loft(Dranonor.BaseObject obj, BaseClass_3 parent) : base(obj, parent)
        {
            uLoft = obj as Dranonor.Loft;
            for (int i = 0; i < uLoft.PathPoints.Count; i++)
            {
                // Path points are local to the object, so adding the object's world position and
                // subtracting its parent's gives a position relative to the parent. For example,
                // point (1,0,0) on an object at (5,0,0) under a parent at (2,0,0) becomes (4,0,0).
                points.Add(uLoft.PathPoints[i] + obj.transform.position - obj.ParentObject.transform.position);
            }
            sectionPoints = uLoft.SectionPoints;

            clsId = LanguageE.get("放样物体");
            name = Language.get("管线");
        }

        virtual protected JsonData GetMaterialData()
        {
            JsonData data = new LitJson.JsonData();
            Color c = uLoft.GetColor();
            // Channels are scaled from 0–1 to 0–255 and joined with spaces, so opaque pure red
            // gives "255 0 0 255".
            data["diffuse"] = c.r * 255+ " " + c.g * 255 + " " + c.b * 255 + " " + c.a * 255;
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
                // Section points are 2D: y goes into the third slot with a 0 between, so the
                // profile lies in the x/z plane.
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
                // z is negated here. The fourth value is a constant 0, in the slot where the leak
                // line subclass writes its running length.
                d.Add((double)(-p.z));
                d.Add(0);
                pPointList.Add(d);
            }

            // The section is named after the item ID and marked closed, so its last point joins
            // back to its first.
            sectionData["name"] = ID + "_section";
            sectionData["close"] = true;
            sectionData["pointList"] = sPointList;

            extendData["pointList"] = pPointList;
            extendData["MATERIAL_JSON"] =GetMaterialData();
            extendData["section"] = sectionData;
            itemData[ExportDataKeys.ID] = id;
            itemData[ExportDataKeys.NAME] = name;
            itemData[ExportDataKeys.SHAPECLASS] = clsId;
            itemData[ExportDataKeys.BELONGTO] = parent.ID;
            itemData["_EXTEND_"] = extendData;
            data[ID] = itemData;
        }
    }
}
