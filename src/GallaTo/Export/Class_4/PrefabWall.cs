/*
 * Splits a prefab wall into one export record per wall piece. The constructor builds a private
 * SubObject for each entry in WallObjList, or two per entry (frame and body) for a
 * SubDoorWinPrefabWall, and Export appends their records to the data list; the wall writes no
 * record of its own. Each SubObject resolves its bundle, takes its offset, angle and scale from
 * the piece's transform, and writes a record shaped like Placement's.
 */
using LitJson;
using Dranonor;
using GallaTo;
using UnityEngine;
using System.Collections.Generic;
namespace GallaTo.Export.Class_4
{
    public class PrefabWall : BaseClass_4
    {
        private GallaTo.PrefabWall uWall;
        private List<SubObject> subObjList = new List<SubObject>();
        public PrefabWall(Dranonor.BaseObject obj, BaseClass_4 parent)
            : base(obj, parent)
        {
            uWall = obj as GallaTo.PrefabWall;
            // Sub IDs build on the scene ID and wall ID: plain pieces get "_i", while door/window
            // pieces get "_i_1" for the frame and "_i_2" for the body.
            string wallId = Dranonor.UserInfo.sceneID + "_" + uWall.ID;
            
            if (uWall is SubDoorWinPrefabWall)
            {
                SubDoorWinPrefabWall subUWall = uWall as SubDoorWinPrefabWall;
                for (int i = 0; i < uWall.WallObjList.Count; i++)
                {
                    // Pieces get the wall's parent, not the wall, so their offset and BELONGTO
                    // refer to that parent; the "_frame" and "_body" suffixes are what SubObject
                    // falls back on when the full bundle ID is not found.
                    subObjList.Add(new SubObject(wallId + "_" + i+"_1", subUWall.GetFrameObj(uWall.WallObjList[i] ), parent, uWall.BundleID + "_frame"));
                    subObjList.Add(new SubObject(wallId + "_" + i+"_2", subUWall.GetBodyObj(uWall.WallObjList[i]), parent, uWall.BundleID + "_body"));
                }
            }
            else
            {
                for (int i = 0; i < uWall.WallObjList.Count; i++)
                {
                    subObjList.Add(new SubObject(wallId + "_" + i, uWall.WallObjList[i], parent, uWall.BundleID));
                }
            }
          

        }



        public override void Export(ref JsonData data)
        {
            for (int i = 0; i < subObjList.Count; i++)
            {
                // Records are appended with Add rather than stored under an ID key as
                // SubObject.Export does.
                data.Add(subObjList[i].GetSelfExport());
            }
        }

        private class  SubObject:BaseClass_4
        {
            private string product;//shapeType
            private UnityEngine.Color color = UnityEngine.Color.red;
            private Vector3 scale = new Vector3(1, 1, 1);
            private Vector3 offset;

            private float rotAngle;
            private Vector3 volume;
            /// <summary>
            /// Sets the node fields directly instead of going through the base constructor that
            /// takes a source object.
            /// </summary>
            public SubObject(string subId, UnityEngine.GameObject obj, BaseClass_4 pt, string bundleId)
            {
                id = subId;

                name = Language.get("墙");
                clsId = LanguageE.get("小品");
                parent = pt;
                pos = obj.transform.position;

                BundleObj bundleObj = BundleLibrary.Instance.FindBundleObj(bundleId);
                string[] sss = null;
                // When the full bundle ID is not found, only the text before the first underscore
                // is looked up and the second segment is appended to the shape type; e.g.
                // "W1_frame" resolves "W1" and yields the bundle title plus "_frame".
                if (bundleObj == null)
                {
                    sss = bundleId.Split('_');
                    bundleObj = BundleLibrary.Instance.FindBundleObj(sss[0]);

                }
                if (!string.IsNullOrEmpty(bundleObj.clsId))
                {
                    clsId = bundleObj.clsId;
                }         
                product = bundleObj.title;
                if (sss != null)
                {
                    product = product + "_" + sss[1];
                }
                    // Offset from the wall's parent with Z negated, as in Placement.
                    offset = Position - parent.Position;

                offset.z = -offset.z;

                // The angle comes from the piece's world rotation, not its local one.
                rotAngle = -(obj.transform.rotation.eulerAngles.y + 180);
                Vector3 scaleTemp = obj.transform.localScale;
                if (scaleTemp.x != 1f || scaleTemp.y != 1f || scaleTemp.z != 1f)
                {
                    scale = scaleTemp;
                }

                volume = bundleObj.size;
            }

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


            public override LitJson.JsonData GetSelfExport()
            {
                JsonData selfData = new JsonData();
                JsonData extendData = new JsonData();

                // Unlike Placement, scaleList is always written here.
                extendData["scaleList"] = Util.ChangeVector3ToListF(scale);


                selfData[ExportDataKeys.ID] = id;
                selfData[ExportDataKeys.NAME] = name;
                selfData[ExportDataKeys.SHAPECLASS] = clsId;
                selfData[ExportDataKeys.SHAPETYPE] = product;
                selfData["_OFFSET_"] = Util.ChangeVector3ToListF(offset);
                selfData[ExportDataKeys.BELONGTO] = Parent.ID;
                selfData["_ANGLE_"] = rotAngle.ToString();
                selfData["_MANUAL_"] = GetManualData();
                selfData["_EXTEND_"] = extendData;

                return selfData;
            }
            public override void Export(ref LitJson.JsonData data)
            {
                data[ID] = GetSelfExport();
            }
        }
    }



}
