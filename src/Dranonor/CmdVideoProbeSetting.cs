/*
 * Applies optional display settings to every targeted video probe without showing or hiding its
 * frustum. FromJson resets all settings first, then records each one present in the JSON, using -1
 * for the show type and ray count and a set* flag for the others. Execute calls the probe setter
 * only for recorded values and, when "refreshScan" is true, calls ResetScan last. An empty target
 * list is logged and nothing is applied. UnExecute does nothing.
 */
using System.Collections.Generic;

using UnityEngine;

using LitJson;

namespace Dranonor
{
    public class CmdVideoProbeSetting : ObjectCommand
    {
        /// <summary>
        /// -1 means leave the show type unchanged, so a JSON value of -1 has the same effect as
        /// omitting "showType".
        /// </summary>
        int showType = -1;
        /// <summary>
        /// Read from "rayCount"; -1 leaves the probe's ray count unchanged.
        /// </summary>
        int lineCount = -1;

        /// <summary>
        /// These colors and widths reach the probe only when their set* flag is true, so the
        /// initial values alone are never applied.
        /// </summary>
        Color bodyColor = Color.red;
        Color borderColor = Color.white;
        Color planeColor = Color.green;
        Color laserColor = Color.blue;
        Color outlineColor = Color.green;

        float borderWidth = 0.5f;
        float laserWidth = 1f;
        float outlineWidth = 0.3f;

        /// <summary>
        /// 设置显隐
        /// </summary>
        bool showBody = false;
        bool showBorder = false;
        bool showPlane = false;
        bool showLaser = false;
        bool showOutline = false;

        bool setBodyColor = false;
        bool setBorderColor = false;
        bool setPlaneColor = false;
        bool setLaserColor = false;
        bool setOutlineColor = false;

        /// <summary>
        /// When a set*Show flag is false, the matching part's visibility is left as it is, whatever
        /// the show* field holds.
        /// </summary>
        bool setBodyShow = false;
        bool setBorderShow = false;
        bool setPlaneShow = false;
        bool setLaserShow = false;
        bool setOutlineShow = false;

        bool setBorderWidth = false;
        bool setLaserWidth = false;
        bool setOutlineWidth = false;

        /// <summary>
        /// Unlike the other options, this has no separate flag: the parsed boolean itself decides
        /// whether Execute calls ResetScan.
        /// </summary>
        bool refreshScan = false;

        public CmdVideoProbeSetting()
        {
            
        }

        public override void Execute()
        {
            List<BaseObject> objList = this.FindObjects();

            if (objList.Count == 0)
            {
                Debug.Log("CmdVideoProbeSetting : don't find  BaseObject");
                return;
            }

            for (int i = 0; i < objList.Count; i++)
            {
                BaseObject obj = objList[i];

                // A target needs both the video probe class ID and a VideoProbe component;
                // otherwise it is logged and skipped, and the loop continues.
                if (obj.ClsID != ObjectFactory.CLSID_VIDEOPROBE)
                {
                    Debug.Log("target isn't a VideoProbe");
                    continue;
                }

                VideoProbe probe = obj.GetComponent<VideoProbe>();
                if (probe == null)
                {
                    Debug.Log("VideoProbe is null");
                    continue;
                }

                if (showType != -1)
                {
                    probe.SetShowType(showType);
                }

                if (lineCount != -1)
                {
                    probe.SetRayCount(lineCount);
                }

                // Colors are applied first, then widths, then per-part visibility.
                if (setBodyColor)
                {
                    probe.SetBodyColor(bodyColor);
                }

                if (setPlaneColor)
                {
                    probe.SetPlaneColor(planeColor);
                }

                if (setBorderColor)
                {
                    probe.SetBorderColor(borderColor);
                }

                if (setLaserColor)
                {
                    probe.SetLaserColor(laserColor);
                }

                if (setOutlineColor)
                {
                    probe.SetOutlineColor(outlineColor);
                }

                if (setBorderWidth)
                {
                    probe.SetBorderWidth(borderWidth);
                }

                if (setLaserWidth)
                {
                    probe.SetLaserWidth(laserWidth);
                }

                if (setOutlineWidth)
                {
                    probe.SetOutlineWidth(outlineWidth);
                }

                if (setBodyShow)
                {
                    probe.ShowBody(showBody);
                }

                if (setBorderShow)
                {
                    probe.ShowBorder(showBorder);
                }

                if (setPlaneShow)
                {
                    probe.ShowPlane(showPlane);
                }

                if (setLaserShow)
                {
                    probe.ShowLaser(showLaser);
                }

                if (setOutlineShow)
                {
                    probe.ShowOutline(showOutline);
                }

                // ResetScan runs after every other setting on the same probe.
                if(refreshScan)
                {
                    probe.ResetScan();
                }
            }
        }

        public override void UnExecute()
        {

        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);

            // Each value is reset before its key is looked up, so a reused instance does not
            // reapply settings from an earlier FromJson call.
            showType = -1;
            if (jsonData.ContainsKey("showType"))
            {
                showType = int.Parse(jsonData["showType"].ToString());
            }

            lineCount = -1;
            if (jsonData.ContainsKey("rayCount"))
            {
                lineCount = int.Parse(jsonData["rayCount"].ToString());
            }

            // The optional keys follow one pattern: clear the flag, and only if the key is present
            // parse the value and set the flag. An absent key leaves the old value in the field,
            // but it is not used.
            setBodyColor = false;
            if (jsonData.ContainsKey("bodyColor"))
            {
                bodyColor = Util.JsonToColor(jsonData["bodyColor"]);
                setBodyColor = true;
            }

            setPlaneColor = false;
            if (jsonData.ContainsKey("planeColor"))
            {
                planeColor = Util.JsonToColor(jsonData["planeColor"]);
                setPlaneColor = true;
            }

            setBorderColor = false;
            if (jsonData.ContainsKey("borderColor"))
            {
                borderColor = Util.JsonToColor(jsonData["borderColor"]);
                setBorderColor = true;
            }

            setLaserColor = false;
            if (jsonData.ContainsKey("laserColor"))
            {
                laserColor = Util.JsonToColor(jsonData["laserColor"]);
                setLaserColor = true;
            }

            setOutlineColor = false;
            if (jsonData.ContainsKey("outlineColor"))
            {
                outlineColor = Util.JsonToColor(jsonData["outlineColor"]);
                setOutlineColor = true;
            }

            setBorderWidth = false;
            if (jsonData.ContainsKey("borderWidth"))
            {
                borderWidth = float.Parse(jsonData["borderWidth"].ToString());
                setBorderWidth = true;
            }

            setLaserWidth = false;
            if (jsonData.ContainsKey("laserWidth"))
            {
                laserWidth = float.Parse(jsonData["laserWidth"].ToString());
                setLaserWidth = true;
            }

            setOutlineWidth = false;
            if (jsonData.ContainsKey("outlineWidth"))
            {
                outlineWidth = float.Parse(jsonData["outlineWidth"].ToString());
                setOutlineWidth = true;
            }

            setBodyShow = false;
            if (jsonData.ContainsKey("showBody"))
            {
                showBody = bool.Parse(jsonData["showBody"].ToString());
                setBodyShow = true;
            }

            setBorderShow = false;
            if (jsonData.ContainsKey("showBorder"))
            {
                showBorder = bool.Parse(jsonData["showBorder"].ToString());
                setBorderShow = true;
            }

            // Example: {"showType":2,"showPlane":true} sets showType to 2 and sets setPlaneShow,
            // so Execute calls SetShowType(2) and ShowPlane(true) and nothing else.
            setPlaneShow = false;
            if (jsonData.ContainsKey("showPlane"))
            {
                showPlane = bool.Parse(jsonData["showPlane"].ToString());
                setPlaneShow = true;
            }

            setLaserShow = false;
            if (jsonData.ContainsKey("showLaser"))
            {
                showLaser = bool.Parse(jsonData["showLaser"].ToString());
                setLaserShow = true;
            }

            setOutlineShow = false;
            if (jsonData.ContainsKey("showOutline"))
            {
                showOutline = bool.Parse(jsonData["showOutline"].ToString());
                setOutlineShow = true;
            }

            // A "refreshScan" value of false behaves the same as an absent key.
            refreshScan = false;
            if (jsonData.ContainsKey("refreshScan"))
            {
                refreshScan = bool.Parse(jsonData["refreshScan"].ToString());
            }
        }
    }
}
