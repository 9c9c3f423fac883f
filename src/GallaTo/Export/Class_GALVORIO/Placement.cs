/*
 * Turns a placed model into its export record. The constructor reads the model's library entry for
 * class, product title and size, picks a display name, and computes an offset from the parent (or
 * from the group's parent), a mirrored Y angle and any non-unit scale. Export writes these fields
 * on top of the base record. Entries in the object's property dictionary can then replace the
 * product, set the pick and visibility flags, or add further keys.
 */
using UnityEngine;
using LitJson;
using Dranonor;
using System;

namespace GallaTo.Export.Class_GALVORIO
{
    public class Placement : BaseClass_3
    {
        protected string product;
        protected Vector3 offset;
        protected Vector3 scale = new Vector3(1, 1, 1);
        protected Quaternion quat = Quaternion.identity;
        protected float rotAngle;
        protected Color color = Color.red;
        protected Vector3 volume;
        private string customTexBundleID;

        public Placement(Dranonor.BaseObject obj,BaseClass_3 parent): base(obj,parent)
        {
            Dranonor.Placement placemnt = obj as Dranonor.Placement;
            BundleObj bobj = placemnt.GetBundleObj();
            if (!string.IsNullOrEmpty(bobj.clsId))
                clsId = bobj.clsId;
            
            product = bobj.title;
            // A name still equal to the localized default is replaced by the object's user ID when
            // one is set, and otherwise by the object ID.
            if (name.Equals(Language.get(Dranonor.Placement.DefaultName)) && string.IsNullOrEmpty(obj.UserID))
                name = id;
            else if (name.Equals(Language.get(Dranonor.Placement.DefaultName)) && !string.IsNullOrEmpty(obj.UserID))
                name = obj.UserID;

            if (parent is PlacementGroup)
            {
                // Inside a group, the offset is measured from the group's own parent, not from the
                // group.
                offset = Position - parent.Parent.Position;
            }
            else
            {
                offset = Position - parent.Position;
            }
            // z is mirrored, matching the negated z used for path and mesh points elsewhere in the
            // export.
            offset.z = -offset.z;
            // For example, a Y rotation of 30 degrees exports as -210.
            rotAngle = -(placemnt.RotYAngle + 180);

            quat = placemnt.transform.localRotation;

            Vector3 s = obj.transform.localScale;
            // Scale is recorded only when it differs from (1,1,1); otherwise the field keeps its
            // default of ones.
            if (s.x != 1 || s.y != 1 || s.z != 1)
            {
                scale = s;
            }

            volume = bobj.size;

            customTexBundleID = placemnt.GetCustomTextureID();
        }

        /// <summary>
        /// Returns seven numbers: the library size in x, y and z, then the colour as 0–255
        /// channels. The colour stays at its red default unless a subclass sets it.
        /// </summary>
        LitJson.JsonData GetManualData()
        {
            JsonData data = new LitJson.JsonData();
            data.Add((double)volume.x);
            data.Add((double)volume.y);
            data.Add((double)volume.z);
            data.Add((double)(color.r * 255));
            data.Add((double)(color.g * 255));
            data.Add((double)(color.b * 255));
            data.Add((double)(color.a * 255));
            return data;
        }

        /// <summary>
        /// Looks up the custom texture's library entry and names the image as its ID plus
        /// extension. Export calls this only when a custom texture ID is present.
        /// </summary>
        protected LitJson.JsonData GetCustomTexMaterialData()
        {
            JsonData data = new LitJson.JsonData();
            BundleObj bobj = BundleLibrary.Instance.FindBundleObj(customTexBundleID);
            data["image"] = bobj.id + "." + bobj.ext;
            return data;
        }

        public override void Export(ref LitJson.JsonData data)
        {
            LitJson.JsonData itemData = new LitJson.JsonData();
            LitJson.JsonData extendData = new LitJson.JsonData();
            // The base call fills ID, name, class and, unless NoExportParent is set, the parent
            // ID. BELONGTO is then written again below as a string, whatever NoExportParent says.
            base.Export(ref itemData);
            itemData[ExportDataKeys.SHAPETYPE] = product;
            itemData["_OFFSET_"] = Util.ChangeVector3ToListF(offset);
            itemData[ExportDataKeys.BELONGTO] = parent.ID.ToString();
            itemData["_ANGLE_"] = rotAngle.ToString();
            itemData["_MANUAL_"] = GetManualData();
            itemData["_QUAT_"] = Dranonor.StringConverter.ToString(quat);
            if (string.IsNullOrEmpty(customTexBundleID)==false)
            {
                extendData["MATERIAL_JSON"] = GetCustomTexMaterialData();
            }
            // When the property dictionary names a model, no scale list is written, and the loop
            // below replaces the product with that model.
            if (baseObj.PropertyDict.ContainsKey(Language.get("模型"))==false)
            {
                extendData["scaleList"] = Util.ChangeVector3ToListF(scale);
            }
            // Defaults are written first so the property loop can overwrite them.
            extendData["defaultShow"] = defaultShow;
            extendData["pickEnabled"] = pickedEnable;

            if (baseObj.PropertyDict.Count != 0)
            {
                foreach (var item in baseObj.PropertyDict.Keys)
                {
                    if (item.Equals(Language.get("模型")))
                    {
                        product = baseObj.PropertyDict[item];
                        itemData[ExportDataKeys.SHAPETYPE] = product;
                    }
                    else if (item.Equals("pickEnable"))
                    {
                        bool parsedPickEnable;
                        // Parsing is case-insensitive, so "False" turns picking off, while
                        // unparsable text such as "yes" leaves the field unchanged. The parsed
                        // value is kept on the object for later exports.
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
                        // Any other property becomes a top-level key, so a property with the same
                        // name as a key written above replaces it.
                        itemData[item] = baseObj.PropertyDict[item];
                    }
                }
            }
            itemData["_EXTEND_"] = extendData;
            data[ID] = itemData;
        }
    }
}
