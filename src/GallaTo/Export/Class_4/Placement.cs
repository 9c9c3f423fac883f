/*
 * Builds the export record for a single placed model. The constructor reads the bundle entry for
 * class ID, shape type and size, picks a display name, and computes the offset from the parent (or
 * from the grandparent when inside a PlacementGroup), the Y angle, rotation and scale.
 * GetSelfExport extends the base record with these values, then applies PropertyDict entries,
 * which can override the shape type and the pick and show flags, or add arbitrary top-level keys.
 */
using System;
using UnityEngine;
using LitJson;
using Dranonor;
namespace GallaTo.Export.Class_4
{
    public class Placement : BaseClass_4
    {
        protected string product;  //shapeType
        protected UnityEngine.Color color = UnityEngine.Color.red;
        protected Vector3 scale = new Vector3(1, 1, 1);
        protected Vector3 offset;
        protected Quaternion quat = Quaternion.identity;
        protected float rotAngle;
        protected Vector3 volume;
        private string customTexBundleID;
        public Placement(Dranonor.BaseObject obj, BaseClass_4 parent)
            : base(obj, parent)
        {
            Dranonor.Placement place = obj as Dranonor.Placement;

            //得到一个组中的一个物体 测量值坐标从这里取相对轴偏移与旋转
           
            Dranonor.BundleObj bundleObj = place.GetBundleObj();
            // The bundle's class ID replaces the inherited one only when it is non-empty.
            if (!string.IsNullOrEmpty(bundleObj.clsId))
            {
                clsId = bundleObj.clsId;
            }         
            product = bundleObj.title;
            // A name still equal to the localized default is replaced by UserID when one is set,
            // otherwise by the node's id.
            if (name.Equals(Language.get(Dranonor.Placement.DefaultName)) && string.IsNullOrEmpty(obj.UserID))
            {
                name = id;
            }
            else if (name.Equals(Language.get(Dranonor.Placement.DefaultName)) && !string.IsNullOrEmpty(obj.UserID))
            {
                name = obj.UserID;
            }
  

            // Children of a PlacementGroup measure from the group's parent, so grouped and
            // ungrouped objects share the same reference point.
            if (parent is PlacementGroup)
            {
                offset = Position - parent.Parent.Position;
            }
            else
            {
                offset = Position - parent.Position;
            }

            // Z is negated for export; e.g. Position (4,0,1) against (1,0,3) gives (3,0,-2) before
            // the flip and (3,0,2) after.
            offset.z = -offset.z;

            // e.g. RotYAngle 90 gives -270.
            rotAngle = -(place.RotYAngle + 180);
            quat = place.transform.localRotation;
            Vector3 scaleTemp = obj.transform.localScale;
            if (scaleTemp.x != 1f || scaleTemp.y != 1f || scaleTemp.z != 1f)
            {
                scale = scaleTemp;
            }
            volume= bundleObj.size;

            customTexBundleID = place.GetCustomTextureID();
        }

        /// <summary>
        /// Seven numbers: bundle size x, y, z, then the colour channels scaled to 0 to 255; with
        /// the red initializer this ends 255, 0, 0, 255.
        /// </summary>
        private JsonData GetManualData()
        {
            JsonData manualData = new JsonData();

            manualData.Add((double)volume.x);
            manualData.Add((double)volume.y);
            manualData.Add((double)volume.z);
            manualData.Add((double)(color.r * 255f));
            manualData.Add((double)(color.g * 255f));
            manualData.Add((double)(color.b * 255f));
            manualData.Add((double)(color.a * 255f));

            return manualData;
        }

        /// <summary>
        /// The image name is the bundle's id and extension joined by a dot; it is only called when
        /// customTexBundleID is non-empty.
        /// </summary>
        protected JsonData GetCustomTexMaterialData()
        {
            JsonData data = new JsonData();
            BundleObj bundleObj = BundleLibrary.Instance.FindBundleObj(customTexBundleID);
            data["image"] = bundleObj.id + "." + bundleObj.ext;
            return data;
        }

        public override JsonData GetSelfExport()
        {
            JsonData selfData = base.GetSelfExport();
            JsonData extendData = new JsonData();


            selfData[ExportDataKeys.SHAPETYPE] = product;
            selfData["_OFFSET_"] = Util.ChangeVector3ToListF(offset);
            selfData[ExportDataKeys.BELONGTO] = Parent.ID;
            selfData["_ANGLE_"] = rotAngle.ToString();
            selfData["_MANUAL_"] = GetManualData();
            selfData["_QUAT_"] = Dranonor.StringConverter.ToString(quat);


            if (!string.IsNullOrEmpty(customTexBundleID))
            {
                extendData["MATERIAL_JSON"] = GetCustomTexMaterialData();
            }
            // When PropertyDict has the model key, no scaleList is written, because that entry
            // replaces the shape type below.
            if (!baseObj.PropertyDict.ContainsKey(Language.get("模型")))
            {

                extendData["scaleList"] = Util.ChangeVector3ToListF(scale);
            }


            // Defaults are written first so that the PropertyDict loop below can overwrite them.
            extendData["defaultShow"] = defaultShow;
            extendData["pickEnabled"] = pickedEnable;
            if (baseObj.PropertyDict.Count != 0)
            {
                // Parsed pickEnable and defaultShow values are also stored in the node's fields
                // and persist into later exports; a value that fails bool.TryParse keeps the
                // previous flag. Any other key is copied as a top-level string and overwrites a
                // standard key of the same name.
                foreach (var item in baseObj.PropertyDict.Keys)
                {
                    if (item.Equals(Language.get("模型")))
                    {
                        //改变舞台上模型显示问题
                        product = baseObj.PropertyDict[item];
                        selfData[ExportDataKeys.SHAPETYPE] = product;
                    }
                    else if (item.Equals("pickEnable"))
                    {
                        bool parsedPickEnable;
                        if (bool.TryParse(baseObj.PropertyDict[item], out parsedPickEnable))
                        {
                            pickedEnable = parsedPickEnable;
                        }

                        extendData["pickEnabled"] = pickedEnable;
                    }
                    else if (item.Equals("defaultShow"))
                    {
                        bool parsedDefaultShow;
                        if (bool.TryParse(baseObj.PropertyDict[item], out parsedDefaultShow))
                        {
                            defaultShow = parsedDefaultShow;
                        }
                        extendData["defaultShow"] = defaultShow;
                    }
                    else
                    {
                        selfData[item] = baseObj.PropertyDict[item];
                    }
                }
            }

            selfData["_EXTEND_"] = extendData;

            return selfData;
        }
    }
}
