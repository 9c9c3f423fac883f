/*
 * Points every placement selected by the command's base lookup at one bundle from the library and
 * rebuilds its prefab. FromJson supplies the bundle id, and Execute resolves it once before
 * touching any object.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

namespace Dranonor
{
    public class CmdChangePlacementBundle : ObjectCommand
    {
        private string bundleId;

        public CmdChangePlacementBundle()
        {

        }

        public override void Execute()
        {
            List<BaseObject> objList = FindObjects();
            BundleObj bundle = BundleLibrary.Instance.FindBundleObj(bundleId);
            // An unknown id is logged, and the placements keep their bundle.
            if(bundle == null)
            {
                UnityEngine.Debug.LogError("Bundle Id " + bundleId + " not found");
                return;
            }
            // Objects in the lookup result that are not placements are skipped, so a mixed
            // selection changes only its placements.
            for(int i = 0; i < objList.Count; i++)
            {
                Placement pm = objList[i] as Placement;
                if(pm == null) {
                    continue;
                }
                pm.BundleObj = bundle;
                pm.BundleId = bundleId;
                // Runs after both BundleObj and BundleId are set, so the rebuild sees the new
                // bundle.
                pm.SetupPrefabObject();
            }
        }

        public override void UnExecute()
        {

        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();

            writer.WriteObjectStart();

            writer.WriteObjectEnd();

            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if(jsonData.ContainsKey("bundleId"))
            {
                // Without this key bundleId stays null, and Execute then logs the missing bundle
                // and changes nothing.
                this.bundleId = jsonData["bundleId"].ToString();
            }
        }
    }
}
