/*
 * A placed model: LoadJson reads its local transform and model bundle into a Core_Placement and
 * then turns it half a turn about Y, and SaveJson writes the model index and transform back out,
 * leaving out rotation and scale when they are at their identity values. The transform lives in
 * CorePlacement, which is null until LoadJson has run. When material data is present, SaveJson
 * looks it up in MatManager.
 */
using UnityEngine;
using Dranonor;
using LitJson;
using TorveLin;

namespace GLTFExport.Json
{
    public class Placement : BaseObject
    {
        /// <summary>
        /// Created fresh by each LoadJson call, so loading twice replaces the earlier transform.
        /// </summary>
        public TorveLin.Core_Placement CorePlacement;
        private BundleObj bundleObj;
        public Vector3 ParentPosition = Vector3.zero;

        public Placement() : base()
        {

        }

        override public void LoadJson(JsonData jsonData)
        {
            base.LoadJson(jsonData);

            // Rotation and scale keep the Core_Placement defaults when "rot" or "scl" are absent.
            CorePlacement = new Core_Placement();

            var cp = CorePlacement;

            // "pos" is read without a ContainsKey check, so it must be present, as must "bIdx"
            // below.
            cp.LocalPosition = StringConverter.ParseVector3(jsonData["pos"].ToString());

            if (jsonData.Inst_Object.ContainsKey("rot"))
            {
                cp.LocalRotation = StringConverter.ParseQuaternion(jsonData["rot"].ToString());
            }
            if (jsonData.Inst_Object.ContainsKey("scl"))
            {
                cp.LocalScale = StringConverter.ParseVector3(jsonData["scl"].ToString());
            }

            bundleObj = BundleLibrary.Instance.GetBundleObjByLoadIndex(int.Parse(jsonData["bIdx"].ToString()));

            // Applied after the optional "rot", so every loaded placement gets the half turn.
            // Multiplying on the right applies it in the model's own frame before the loaded
            // rotation.
            cp.LocalRotation *= convertRot;

        }

        /// <summary>
        /// Half a turn (180 degrees) about the Y axis, shared by all placements.
        /// </summary>
        private static Quaternion convertRot = Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f));

        /// <summary>
        /// If LoadJson never ran, only the base properties and the model index are written,
        /// followed by a warning. The written rotation still contains the half turn added in
        /// LoadJson.
        /// </summary>
        public override void SaveJson(JsonWriter jsonWriter)
        {
            base.SaveJson(jsonWriter);
            jsonWriter.WritePropertyName("model");
            jsonWriter.Write(BundleLibrary.Instance.GetSaveModelIndex(bundleObj));

            if (CorePlacement != null)
            {
                jsonWriter.WritePropertyName("position");
                StringConverter.ToJsonArray(jsonWriter, CorePlacement.LocalPosition);

                // Quaternion.Equals compares components exactly, so a rotation that is only nearly
                // identity is still written.
                if (!CorePlacement.LocalRotation.Equals(Quaternion.identity))
                {
                    jsonWriter.WritePropertyName("rotation");
                    StringConverter.ToJsonArray(jsonWriter, CorePlacement.LocalRotation);
                }

                // Unity's Vector3 != allows a small tolerance, so a scale within about 1e-5 of one
                // is treated as one and left out.
                if (CorePlacement.LocalScale != Vector3.one)
                {
                    jsonWriter.WritePropertyName("scale");
                    StringConverter.ToJsonArray(jsonWriter, CorePlacement.LocalScale);
                }

                #region 替换材质
                // Only the first entry the dictionary enumerates is used; its matHash is taken as
                // a MatManager material index.
                if (CorePlacement.MatLoadInfo != null && CorePlacement.MatLoadInfo.Count > 0)
                {
                    string matIndex = null;
                    foreach(string key in CorePlacement.MatLoadInfo.Keys)
                    {
                        matIndex = CorePlacement.MatLoadInfo[key].matHash;
                        break;
                    }
                    // int.Parse throws when that matHash is not an integer.
                    int index = int.Parse(matIndex);
                    // An index that MatManager does not know gives a null texture ID and a white
                    // color.
                    string texID = MatManager.Instance.GetCustomTexID(index);
                    Color color = MatManager.Instance.GetCustomColor(index);
                }
                #endregion
            }
            else
            {
                Debug.LogWarning("Not find corePlacement");
            }
        }
    }
}
