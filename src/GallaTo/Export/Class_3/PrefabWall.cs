/*
 * Exports a prefab wall by splitting its wall objects into sub-object entries. The prefab wall
 * writes no entry of its own. For a prefab with doors or windows, each wall object yields a frame
 * entry and a body entry, and the bundle ID carries a "_frame" or "_body" suffix. Otherwise each
 * wall object yields one entry. Sub-objects name the prefab's parent as their owner and are
 * positioned relative to it.
 */
using System;
using System.Collections.Generic;
using Dranonor;
using UnityEngine;
using LitJson;

namespace GallaTo.Export.Class_3
{
    public class PrefabWall : BaseClass_3
    {
        private GallaTo.PrefabWall uWall;

        
        private List<SubObject> subObjList = new List<SubObject>();

        public PrefabWall(BaseObject obj, BaseClass_3 parent) :base (obj, parent)
        {
            uWall = obj as GallaTo.PrefabWall;

            // Sub-object IDs are built from the scene ID and the wall ID, with a per-object index.
            string subId = UserInfo.sceneID + "_" + uWall.ID;
            //if prefab wall include door or window
            if (uWall is SubDoorWinPrefabWall)
            {
                SubDoorWinPrefabWall prefabWall = uWall as SubDoorWinPrefabWall;
                for (int i = 0; i < uWall.WallObjList.Count; i++)
                {
                    // For wall object i, the IDs end in "_i_1" for the frame and "_i_2" for the
                    // body. The suffixed bundle IDs are resolved in SubObject.
                    subObjList.Add(new SubObject(subId + "_" + i + "_1", prefabWall.GetFrameObj(uWall.WallObjList[i]), parent, uWall.BundleID + "_frame"));
                    subObjList.Add(new SubObject(subId + "_" + i + "_2", prefabWall.GetBodyObj(uWall.WallObjList[i]), parent, uWall.BundleID + "_body"));
                }
            }
            else// if not
                for (int i = 0; i < uWall.WallObjList.Count; i++)
                {
                    // For plain prefab walls, each wall object keeps the prefab's own bundle ID.
                    subObjList.Add(new SubObject(subId + "_" + i, uWall.WallObjList[i], parent, uWall.BundleID));
                }
        }

        public override void Export(ref JsonData data)
        {
            // Only the sub-objects are written. This node has no entry of its own.
            for (int i = 0; i < subObjList.Count; i++)
            {
                subObjList[i].Export(ref data);
            }
        }

        /// <summary>
        /// A single exported piece of a prefab wall. It is built from a Unity GameObject rather
        /// than a source object, so it sets its own ID, name, class, parent and position by hand.
        /// </summary>
        private class SubObject : BaseClass_3
        {
            private string product;

            private Vector3 offset;

            private float rotAngle;

            private Vector3 volume;

            private Color color = Color.red;

            private Vector3 scale = new Vector3(1, 1, 1);

            public SubObject(string subId, GameObject obj, BaseClass_3 pt, string bundleId)
            {
                id = subId;
                name = Language.get("墙");
                clsId = LanguageE.get("小品");
                // The parent is the prefab wall's parent, so BELONGTO and the offset refer to that
                // node.
                parent = pt;
                pos = obj.transform.position;
                BundleObj bundleObj = BundleLibrary.Instance.FindBundleObj(bundleId);
                string[] strs = null;
                // If the suffixed bundle ID is unknown, the part before the last '_' is looked up
                // instead and the part after it is appended to the title. For example, "b_frame"
                // looks up "b" and yields "<title>_frame".
                if (bundleObj == null)
                {
                    int sep = bundleId.LastIndexOf('_');
                    strs = sep < 0 ? new string[] { bundleId } : new string[] { bundleId.Substring(0, sep), bundleId.Substring(sep + 1) };
                    bundleObj = BundleLibrary.Instance.FindBundleObj(strs[0]);
                }
                if (!string.IsNullOrEmpty(bundleObj.clsId))
                {
                    clsId = bundleObj.clsId;
                }
                product = bundleObj.title;

                if (strs != null)
                {
                    // The suffix found by the fallback lookup is appended to the product title.
                    product += "_" + strs[1];
                }
                
                // The offset is relative to the parent, with z negated, like every other node
                // here.
                offset = Position - parent.Position;
                offset.z = -offset.z;
                // Uses the world Y rotation. Example: 30 becomes -(30 + 180) = -210.
                rotAngle = -(obj.transform.rotation.eulerAngles.y + 180);
                Vector3 s = obj.transform.localScale;
                if (s.x != 1 || s.y != 1 || s.z != 1)
                {
                    scale = s;
                }
                volume = bundleObj.size;
            }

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

            public override void Export(ref JsonData data)
            {
                JsonData map = new JsonData();
                JsonData extendMap = new JsonData();
                // Unlike Placement, the scale list is always written, even when it is (1,1,1).
                extendMap["scaleList"] = Util.ChangeVector3ToListF(scale);
                map[ExportDataKeys.ID] = id;
                map[ExportDataKeys.NAME] = name;
                map[ExportDataKeys.SHAPECLASS] = clsId;
                map[ExportDataKeys.SHAPETYPE] = product;
                map["_OFFSET_"] = Util.ChangeVector3ToListF(offset);
                map[ExportDataKeys.BELONGTO] = parent.ID;
                map["_ANGLE_"] = rotAngle.ToString();
                map["_MANUAL_"] = GetManualData();
                map["_EXTEND_"] = extendMap;
                data[ID] = map;
            }
        }
    }
}
