/*
 * Keeps one shared list of placements shown as billboards and the tag names that group them, and
 * turns them into JSON commands run through CommandManager. ShowBillboard creates or destroys a
 * single placemark. ShowBillboardLayer builds a layer panel with one checkbox per tag; checking a
 * box creates every placement under that tag and unchecking destroys them. Add files untagged
 * placements under the default tag, which Awake seeds only in editing mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Dranonor;

namespace Dranonor {
    public class BillboardConfiger : MonoBehaviour {
        /// <summary>
        /// Awake assigns this static field, so it points at the most recently awakened instance and
        /// is null before any Awake has run.
        /// </summary>
        public static BillboardConfiger Instance;
        public List<Placement> plcList = new List<Placement>();
        public List<string> tagList = new List<string>();

        void Awake() {
            Instance = this;
            if (BaseApp.Instance.IsEditing) {
                // set default tag
                tagList.Add(Language.get("默认"));
            }
        }

        public void AddTag(string tag) {
            if (!tagList.Contains(tag)) {
                tagList.Add(tag);
            }
        }

        public List<string> GetTags() {
            return tagList;
        }

        /// <summary>
        /// The search is linear and returns the first match; a tag that is not in the list also
        /// yields 0, the same index as the first tag.
        /// </summary>
        public int GetTagIdx(string tag) {
            for (int i = 0; i < tagList.Count; ++i) {
                if (tagList[i] == tag)
                    return i;
            }
            return 0;
        }

        /// <summary>
        /// A placement with an empty tag gets the default tag, and that tag is registered; a
        /// non-empty tag is kept as given and is not added to tagList here.
        /// </summary>
        public void Add(Placement plc) {
            if (String.IsNullOrEmpty(plc.BillboardTag)) {
                plc.BillboardTag = Language.get("默认");
                AddTag(plc.BillboardTag);
            }

            // This duplicate check runs after the tag assignment, so adding an already stored
            // placement still fills in a missing tag.
            if (plcList.Contains(plc))
                return;

            plcList.Add(plc);
        }
        public void Remove(Placement plc) {
            plcList.Remove(plc);
        }
        public bool Find(Placement plc) {
            return plcList.Contains(plc);
        }

        /// <summary>
        /// When show is true this creates the placemark from the template numbered by BillboardIdx;
        /// 3D billboards use the plane type at 0.05 scale and others use screen. When show is false
        /// it destroys the placemark. BillboardShow records the requested state after the command
        /// runs.
        /// </summary>
        public void ShowBillboard(bool show, Placement plc) {
            // create or destroy a placemark
            string type = plc.Billboard3D ? "plane" : "screen";
            // The fragment begins with a comma so it can be appended directly after the trackType
            // field inside the same JSON object.
            string scale = plc.Billboard3D ? ",\"scale\":[0.05,0.05,0.05]" : string.Empty;
            string cmd = "{\"cmd\":\"CreatePlacemark\",\"id\":\"" + plc.ID + "\",\"templateName\":\"_布告板_" + plc.BillboardIdx + "\", \"type\":\"" + type + "\",\"trackType\":\"ORIENTED_NOT\"" + scale + "}";
            if (!show)
                cmd = "{\"cmd\":\"DestroyPlacemark\",\"id\":\"" + plc.ID + "\",\"templateName\":\"_布告板_" + plc.BillboardIdx + "\"}";

            CommandManager.Instance.RunJson(cmd, true);
            plc.BillboardShow = show;
        }

        public void ShowBillboardLayer() {
            // Nothing is built unless the default layer panel flag is set and at least one
            // placement is registered.
            if (!UserInfo.initDefaultLayerPanel)
                return;

            if (plcList.Count == 0)
                return;

            // The dictionary is seeded from tagList, so every tag gets a checkbox even when no
            // placement uses it.
            Dictionary<string, List<Placement>> dic = new Dictionary<string, List<Placement>>();
            for (int i = 0; i < tagList.Count; i++) {
                string tag = tagList[i];
                if (!dic.ContainsKey(tag)) {
                    dic[tag] = new List<Placement>();
                }
            }

            for (int i = 0; i < plcList.Count; i++) {
                // Placements with BillboardIdx 0 are left out of the panel.
                if (plcList[i].BillboardIdx == 0)
                    continue;
                // Indexing the dictionary requires each placement's tag to be present in tagList.
                if (!dic[plcList[i].BillboardTag].Contains(plcList[i])) {
                    dic[plcList[i].BillboardTag].Add(plcList[i]);
                }
            }


            // The panel height grows by 26 per checkbox; for 3 tags it is 45 + 78 + 14 = 137.
            int bgHeight = 45 + 26 * dic.Count + 14;
            string cmd = "{\"cmd\":\"CreateLayerPanel\",\"name\":\"_内置图层_\",\"layerConfig\":{\"pos\": [-180,285],\"turnWhenNegative\":true,\"bgWidth\": 150,\"bgHeight\":" + bgHeight + ",\"pivotLayout\":[\"LEFT\",\"TOP\"],\"groups\":[";
            cmd += "{\"name\":\"信息牌\",\"textConfig\":{\"fontSize\": 18,\"drawSize\": [100,38],\"verticalTextAlignment\": \"CENTER\",\"fontColor\": [1,1,1,1]},\"items\":[";

            // cnt2 counts the items already written, so a comma is placed only between items and
            // never before the first.
            int cnt2 = 0;
            foreach (string key in dic.Keys) {
                List<Placement> plcs = dic[key];
                if (cnt2 != 0)
                    cmd += ",";
                // add check box items
                cmd += "{\"name\":\"" + key + "\",\"caption\":\"\",\"textConfig\":{\"fontSize\": 14,\"fontColor\": [0,0,0,1]},\"checkCmds\":[";
                // checkCmds
                int cnt1;
                for (cnt1 = 0; cnt1 < plcs.Count; ++cnt1) {
                    if (cnt1 != 0)
                        cmd += ",";
                    // create placemark
                    Placement plc = plcs[cnt1];
                    string type = plc.Billboard3D ? "Plane" : "screen";
                    string scale = plc.Billboard3D ? ",\"scale\":[0.05,0.05,0.05]" : string.Empty;
                    cmd += "{\"cmd\":\"CreatePlacemark\",\"id\":\"" + plc.ID + "\", \"templateName\":\"_布告板_" + plc.BillboardIdx + "\", \"type\":\"" + type + "\",\"trackType\":\"ORIENTED_NOT\"" + scale + "}";
                }
                // The uncheck list mirrors the check list entry for entry, destroying the same ids
                // and templates that checking creates.
                cmd += "],\"unCheckCmds\":[";
                for (cnt1 = 0; cnt1 < plcs.Count; ++cnt1) {
                    if (cnt1 != 0)
                        cmd += ",";
                    // destory placemark
                    Placement plc = plcs[cnt1];
                    cmd += "{\"cmd\":\"DestroyPlacemark\",\"id\":\"" + plc.ID + "\",\"templateName\" : \"_布告板_" + plc.BillboardIdx + "\"}";
                }
                cmd += "]}";
                cnt2++;
            }
            // These brackets close, in order, the items array, the group object, the groups array,
            // layerConfig and the outer command object.
            cmd += "]}]}}";

            CommandManager.Instance.RunJson(cmd, true);
        }
    }
}
