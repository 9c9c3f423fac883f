/*
 * Wraps one scene placement for export and writes its JSON. It writes visibility, the local
 * transform taken from the attached core placement, and a "model" index chosen from material and
 * texture data. CorePlacement must be set before SaveJson; without it, only base fields and
 * visibility are written and a warning is logged.
 */
using Dranonor;
using LitJson;
using UnityEngine;

namespace GLTFExport.Split
{
	using GLTFExport.All;
	public class Placement : BaseObject
	{
		/// <summary>
		/// Assigned by whoever creates the wrapper, and supplies transform, bundle and material
		/// data to SaveJson.
		/// </summary>
		public TorveLin.Core_Placement CorePlacement;
		/// <summary>
        /// 此处对组内物体记录父级组的坐标，用于保存，计算得到组内物体的绝对坐标
        /// </summary>
		public Vector3 ParentPosition = Vector3.zero;

		public Placement ()
		{
			
		}

        public override void SaveJson (JsonWriter jsonWriter)
        {
            base.SaveJson(jsonWriter);
            // Only hidden placements get "isShown", written as the string "False"; visible ones
            // omit the key.
            bool displaySetState = Dranonor.SceneLoader.Instance.GetDisplaySetting().GetHidden(ID);
            if (displaySetState == true)
            {
                jsonWriter.WritePropertyName("isShown");
                jsonWriter.Write((!displaySetState).ToString());
            }
			if (CorePlacement != null) {
                jsonWriter.WritePropertyName("position");
                StringConverter.ToJsonArray(jsonWriter, CorePlacement.LocalPosition);
				// Rotation and scale are written only when they differ from identity and (1,1,1).
				// Quaternion.Equals compares components exactly, while Vector3 != allows Unity's
				// small tolerance.
				if (!CorePlacement.LocalRotation.Equals (Quaternion.identity)) {
					jsonWriter.WritePropertyName ("rotation");
                    StringConverter.ToJsonArray(jsonWriter, CorePlacement.LocalRotation);
				}
				if (CorePlacement.LocalScale != Vector3.one) {
					jsonWriter.WritePropertyName ("scale");
                    StringConverter.ToJsonArray(jsonWriter, CorePlacement.LocalScale);
                }

                if (CorePlacement.MatLoadInfo != null && CorePlacement.MatLoadInfo.Count > 0)
                {
                    // Takes the matHash of whichever entry the dictionary enumerates first.
                    // int.Parse then throws if that hash is not numeric.
                    string mh = null;
                    {
                        foreach (var item in CorePlacement.MatLoadInfo.Keys)
                        {
                            mh = CorePlacement.MatLoadInfo[item].matHash;
                            break;
                        }
                    }
                    int index = int.Parse(mh);

                    // The hash serves as a material index into MatManager. A texture or a
                    // non-white colour selects a custom model index; otherwise the plain bundle
                    // index is used.
                    string texId = MatManager.Instance.GetCustomTexID(index);
                    Color customColor = MatManager.Instance.GetCustomColor(index);
                    //bundle & texid & customColor
                    if (texId != null || customColor != Color.white)
                    {
                        jsonWriter.WritePropertyName("model");
                        jsonWriter.Write(BundleLibrary.Instance.GetUsedIndexByTextureId(texId, CorePlacement.BundleId, customColor).ToString());
                    }
                    else
                    {
                        jsonWriter.WritePropertyName("model");
                        jsonWriter.Write(BundleLibrary.Instance.GetUsedIndexByBundleId(CorePlacement.BundleId).ToString());
                    }
                }
                else if (CorePlacement.MatSetInfo != null && !string.IsNullOrEmpty(CorePlacement.MatSetInfo.texID))
                {

                    // Without load info, a MatSetInfo texture ID takes priority over
                    // CostomTexBundleId, and the bundle alone is the last fallback. Every branch
                    // writes "model" as a string.
                    jsonWriter.WritePropertyName("model");
                    jsonWriter.Write(BundleLibrary.Instance.GetUsedIndexByTextureId(CorePlacement.MatSetInfo.texID, CorePlacement.BundleId, Color.white).ToString());
                }
                else if (!string.IsNullOrEmpty(CorePlacement.CostomTexBundleId))
                {

                    jsonWriter.WritePropertyName("model");
                    jsonWriter.Write(BundleLibrary.Instance.GetUsedIndexByTextureId(CorePlacement.CostomTexBundleId, CorePlacement.BundleId, Color.white).ToString());
                }
                else
                {
                    jsonWriter.WritePropertyName("model");
                    jsonWriter.Write(BundleLibrary.Instance.GetUsedIndexByBundleId(CorePlacement.BundleId).ToString());
                }
            }
            else
            {
                Debug.LogWarning("Not find corePlacement");
            }
		}

	}

}
