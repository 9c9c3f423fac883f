/*
 * Expands one prefab wall into several separate export records: one per wall piece, or two per
 * piece (frame and body) for the door/window variant. Each piece becomes a nested SubObject that
 * resolves its own library entry, offset, angle and scale when it is constructed. The wall writes
 * nothing of its own and only forwards Export to its pieces, in list order. Piece IDs combine the
 * scene ID, the wall ID and the piece index, so they stay distinct from one another.
 */
using LitJson;
using System.Collections.Generic;
using UnityEngine;
using Dranonor;

namespace GallaTo.Export.Class_GALVORIO
{
    public class PrefabWall : BaseClass_3
    {
        private GallaTo.PrefabWall uWall;
        List<SubObject> subObjList = new List<SubObject>();
        public PrefabWall(Dranonor.BaseObject obj, BaseClass_3 parent) : base(obj, parent)
        {
            uWall = obj as GallaTo.PrefabWall;
            // For example, scene "s" and wall "w" give "s_w"; pieces become "s_w_0", or "s_w_0_1"
            // and "s_w_0_2" for frame and body.
            string sid = UserInfo.sceneID + "_" + uWall.ID;
            if (uWall is SubDoorWinPrefabWall)
            {
                SubDoorWinPrefabWall SubDW = uWall as SubDoorWinPrefabWall;
                for (int i = 0; i < uWall.WallObjList.Count; i++)
                {
                    // Frame and body use the wall's bundle ID plus a suffix. The SubObject
                    // constructor falls back to the unsuffixed ID when the suffixed one is not in
                    // the library.
                    subObjList.Add(new SubObject(sid + "_" + i + "_1", SubDW.GetFrameObj(uWall.WallObjList[i]), parent, uWall.BundleID + "_frame"));
                    subObjList.Add(new SubObject(sid + "_" + i + "_2", SubDW.GetBodyObj(uWall.WallObjList[i]), parent, uWall.BundleID + "_body"));
                }
            }
            else
            {
                for (int i = 0; i < uWall.WallObjList.Count; i++)
                {
                    subObjList.Add(new SubObject(sid + "_" + i, uWall.WallObjList[i], parent, uWall.BundleID));
                }
            }
        }

        public override void Export(ref LitJson.JsonData data)
        {
            for (int i = 0; i < subObjList.Count; i++)
            {
                // Each piece writes under its own ID, so the wall's own ID never appears as a key
                // in the output.
                subObjList[i].Export(ref data);
            }
        }

        /// <summary>
        /// A reduced placement record built from a raw game object rather than a scene object. It
        /// uses the parameterless base constructor, so the constructor sets every base field it
        /// needs by hand.
        /// </summary>
        private class SubObject : BaseClass_3
        {
            string product;
            Vector3 offset;
            Vector3 scale = new Vector3(1, 1, 1);
            float rotAngle;
            Color color = Color.red;
            Vector3 volume;
            public SubObject(string subId, GameObject obj, BaseClass_3 pt, string bundleId)
            {
                id = subId;
                name = Language.get("墙");
                clsId = LanguageE.get("小品");
                // pt is the wall's parent, not the wall, so each piece is attached directly to
                // that parent and its offset is measured from it.
                parent = pt;
                // This is the piece's world position, which Position returns when the offset below
                // is computed.
                pos = obj.transform.position;
                BundleObj bobj = BundleLibrary.Instance.FindBundleObj(bundleId);
                string[] bundleIdFilter = null;
                if (bobj == null)//墙体格式门窗等bundleid带着后缀未在本地库中查找到资源的临时处理
                {
                    // Example: "abc_frame" is looked up as "abc", and the product becomes
                    // title_frame. The suffix after the last underscore is appended, so the ID
                    // must contain one.
                    int sep = bundleId.LastIndexOf('_');
                    bundleIdFilter = sep < 0 ? new string[] { bundleId } : new string[] { bundleId.Substring(0, sep), bundleId.Substring(sep + 1) };
                    bobj = BundleLibrary.Instance.FindBundleObj(bundleIdFilter[0]);
                }
                if (!string.IsNullOrEmpty(bobj.clsId))
                    clsId = bobj.clsId;
                product = bobj.title;
                if (bundleIdFilter!=null)
                    product = product + "_" + bundleIdFilter[1];

                offset = Position - parent.Position;
                offset.z = -offset.z;
                // The angle uses the piece's world rotation; for example, 90 degrees gives -270.
                rotAngle = -(obj.transform.rotation.eulerAngles.y + 180);
                Vector3 s = obj.transform.localScale;
                if (s.x != 1 || s.y != 1 || s.z != 1)
                {
                    scale = s;
                }
                volume = bobj.size;
            }

            /// <summary>
            /// Uses the same seven-value layout as Placement: size, then the red default colour as
            /// 0–255 channels.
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

            public override void Export(ref LitJson.JsonData data)
            {
                JsonData itemData = new LitJson.JsonData();
                JsonData extendData = new LitJson.JsonData();
                // Unlike Placement, the scale list is always written, even when it is (1,1,1).
                extendData["scaleList"] = Util.ChangeVector3ToListF(scale);
                itemData[ExportDataKeys.ID] = id;
                itemData[ExportDataKeys.NAME] = name;
                itemData[ExportDataKeys.SHAPECLASS] = clsId;
                itemData[ExportDataKeys.SHAPETYPE] = product;
                itemData["_OFFSET_"] = Util.ChangeVector3ToListF(offset);
                itemData[ExportDataKeys.BELONGTO] = parent.ID;
                itemData["_ANGLE_"] = rotAngle.ToString();
                itemData["_MANUAL_"] = GetManualData();
                itemData["_EXTEND_"] = extendData;
                data[ID] = itemData;
            }
        }
    }
}
