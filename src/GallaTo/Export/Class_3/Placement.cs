/*
 * Builds export nodes for placed objects, and for doors and windows derived from them, from the
 * source placement and its bundle data. The constructor resolves the name, class, product title,
 * parent-relative offset, rotation, scale and size. Export writes one flat JSON entry in which the
 * object's property dictionary can override the model, the pick flag and the show flag, or add
 * extra keys. DoorWin reuses all of this but replaces the rotation, height, name, class and offset
 * with values from the door or window.
 */
using System;
using Dranonor;
using UnityEngine;
using LitJson;

namespace GallaTo.Export.Class_3
{
    public class Placement : BaseClass_3
    {
        protected String product;

        protected Vector3 offset;

        protected float rotAngle;

        protected Vector3 volume;

        protected Color color = Color.red;

        protected Vector3 scale = new Vector3(1, 1, 1);

        protected Quaternion quat = Quaternion.identity;

        private string customTexBundleID;

        public Placement(BaseObject obj, BaseClass_3 parent) : base (obj, parent)
        {
            Dranonor.Placement p = obj as Dranonor.Placement;
            Dranonor.BundleObj bundleObj = p.GetBundleObj();
            // The bundle's class ID replaces the inherited one only when it is set.
            if(!string.IsNullOrEmpty(bundleObj.clsId))
            {
                clsId = bundleObj.clsId;
                
            }
            product = bundleObj.title;
            // An object that still has the localized default name is renamed to its user ID when
            // it has one, and otherwise to its own ID.
            if(name.Equals(Language.get(Dranonor.Placement.DefaultName)) && string.IsNullOrEmpty(obj.UserID))
            {
                name = id;
            }
            else if(name.Equals(Language.get(Dranonor.Placement.DefaultName)) && !string.IsNullOrEmpty(obj.UserID))
            {
                name = obj.UserID;
            }

            // Inside a placement group, the offset is taken against the group's parent, so group
            // members share the group's reference point instead of the group's position.
            if (parent is Export.Class_3.PlacementGroup)
            {
                offset = Position - parent.Parent.Position;
            }
            else
            {
                offset = Position - parent.Position;
            }
            
            offset.z = -offset.z;
            // Example: a source Y rotation of 90 is exported as -(90 + 180) = -270.
            rotAngle = -(p.RotYAngle + 180);
            quat = p.transform.localRotation;
            Vector3 s = obj.transform.localScale;
            // Scale is replaced only when it differs from (1,1,1), so unit scale keeps the
            // default.
            if (s.x != 1 || s.y != 1 || s.z != 1)
            {
                scale = s;
            }
            volume = bundleObj.size;

            customTexBundleID = p.GetCustomTextureID();
        }

        /// <summary>
        /// Seven numbers: size x, y and z, then red, green, blue and alpha scaled to 0–255. The
        /// default red colour gives 255, 0, 0, 255.
        /// </summary>
        private JsonData GetManualData()
        {
            JsonData list = new JsonData();
            list.Add((double)volume.x);
            list.Add((double)volume.y);
            list.Add((double)volume.z);
            list.Add((double)(color.r * 255));
            list.Add((double)(color.g * 255));
            list.Add((double)(color.b * 255));
            list.Add((double)(color.a * 255));
            return list;
        }

        protected JsonData GetCustomTexMaterialData()
        {
            JsonData map = new JsonData();
            BundleObj bundleObj = BundleLibrary.Instance.FindBundleObj(customTexBundleID);
            // The image name is the bundle ID plus its extension.
            map["image"] = bundleObj.id + "." + bundleObj.ext;
            return map;
        }

        public override void Export(ref JsonData data)
        {
            JsonData map = new JsonData();
            JsonData extendMap = new JsonData();
            base.Export(ref map);
            map[ExportDataKeys.SHAPETYPE] = product;
            map["_OFFSET_"] = Util.ChangeVector3ToListF(offset);
            map[ExportDataKeys.BELONGTO] = parent.ID;
            map["_ANGLE_"] = rotAngle.ToString();
            map["_MANUAL_"] = GetManualData();  
            map["_QUAT_"] = Dranonor.StringConverter.ToString(quat);
            if(!string.IsNullOrEmpty(customTexBundleID))
            {
                extendMap["MATERIAL_JSON"] = GetCustomTexMaterialData();
            }
            // When the properties name a model, no scale list is written, because that model
            // replaces the product.
            if(!baseObj.PropertyDict.ContainsKey(Language.get("模型")))
            {
                extendMap["scaleList"] = Util.ChangeVector3ToListF(scale);
            }
            extendMap["defaultShow"] = defaultShow;
            extendMap["pickEnabled"] = pickedEnable;
            // Properties are applied after the defaults, so their values win. A pick or show value
            // that does not parse as a boolean leaves the current flag in place. Any other key is
            // copied into the entry as a top-level field.
            if(baseObj.PropertyDict.Count != 0)
            {
                var ke = baseObj.PropertyDict.Keys.GetEnumerator();
                while (ke.MoveNext())
                {
                    string key = ke.Current;
                    if (key.Equals(Language.get("模型")))
                    {
                        // This also changes the product field itself, so it stays changed after
                        // this export.
                        product = baseObj.PropertyDict[key];
                        map[ExportDataKeys.SHAPETYPE] = product;
                    }
                    else if (key.Equals("pickEnable"))
                    {
                        bool parsedPickEnable;
                        if (Boolean.TryParse(baseObj.PropertyDict[key], out parsedPickEnable))
                        {
                            pickedEnable = parsedPickEnable;
                        }
                        extendMap["pickEnabled"] = pickedEnable;
                    }
                    else if (key.Equals("defaultShow"))
                    {
                        bool parsedDefaultShow;
                        if (Boolean.TryParse(baseObj.PropertyDict[key], out parsedDefaultShow))
                        {
                            defaultShow = parsedDefaultShow;
                        }
                        extendMap["defaultShow"] = defaultShow;
                    }
                    else
                    {
                        map[key] = baseObj.PropertyDict[key];
                    }
                }
            }
            map["_EXTEND_"] = extendMap;
            data[ID] = map;
        }
    }

    public class DoorWin : Placement
    {
        private DoorOrWindow uDoorWin;

        public DoorWin(BaseObject obj, BaseClass_3 parent) : base (obj, parent)
        {
            uDoorWin = obj as DoorOrWindow;
            // The door or window's own rotation replaces the value the base constructor took from
            // the placement.
            rotAngle = -(uDoorWin.Rot.eulerAngles.y + 180);
            // Raises the position by the door or window's suspend height.
            pos.y += uDoorWin.Suspend;
            if (uDoorWin.IsWindow)
            {
                name = Language.get("窗户");
                clsId = Language.get("窗户").ToLower();
            }
            else
            {
                clsId = Language.get("门").ToLower();
                name = Language.get("门");
            }
            // The offset is recomputed against the direct parent, replacing the base constructor's
            // value.
            offset = Position - parent.Position;
            offset.z = -offset.z;
        }

    }
}
