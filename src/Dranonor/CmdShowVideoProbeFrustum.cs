/*
 * Applies a frustum show or hide to every targeted video probe, plus any optional styling present
 * in the command's JSON. FromJson fills the fields, resetting each optional key's flag or -1
 * sentinel first so a reused instance does not reapply values from an earlier parse. Execute then
 * walks the objects from FindObjects, sets opened and the frustum body from the required "shown"
 * key, and calls the probe setter for each flagged value. UnExecute flips only the frustum body
 * back, and ToJson emits an empty object.
 */
using System.Collections.Generic;

using UnityEngine;

using LitJson;

namespace Dranonor
{
    public class CmdShowVideoProbeFrustum : ObjectCommand
    {
        /// <summary>
        /// Read from the required "shown" key; Execute copies it to probe.opened and shows or hides
        /// the frustum body, and UnExecute does the opposite.
        /// </summary>
        bool bShow = true;

        /// <summary>
        /// -1 means leave the probe's show type as it is, so a JSON value of -1 has the same effect
        /// as an absent key.
        /// </summary>
        int showType = -1;
        /// <summary>
        /// Filled from the "rayCount" key and passed to SetRayCount; -1 likewise means leave it
        /// unchanged.
        /// </summary>
        int lineCount = -1;

        /// <summary>
        /// Colors and widths are pushed to the probe only when the matching set* flag is true, so
        /// these initial values are never applied on their own.
        /// </summary>
        Color bodyColor = Color.red;
        Color borderColor = Color.white;
        Color planeColor = Color.green;
        Color laserColor = Color.blue;
        Color outlineColor = Color.green;

        float laserWidth = 1;
        float borderWidth = 0.5f;
        float outlineWidth = 0.3f;

        /// <summary>
        /// 设置显隐
        /// </summary>
        bool showBody = false;
        bool showBorder = false;
        bool showPlane = false;
        bool showLaser = false;
        bool showOutline = false;

        bool setShow = false;
        bool setBodyColor = false;
        bool setBorderColor = false;
        bool setPlaneColor = false;
        bool setLaserColor = false;
        bool setOutlineColor = false;

        /// <summary>
        /// A set*Show flag marks that its show* value came from JSON; when the flag is false,
        /// Execute leaves that part's visibility alone, so a false show* value by itself hides
        /// nothing.
        /// </summary>
        bool setBodyShow = false;
        bool setBorderShow = false;
        bool setPlaneShow = false;
        bool setLaserShow = false;
        bool setOutlineShow = false;

        bool setBorderWidth = false;
        bool setLaserWidth = false;
        bool setOutlineWidth = false;

        public CmdShowVideoProbeFrustum()
        {
            
        }

        public override void Execute()
        {
            List<BaseObject> objList = this.FindObjects();

            for (int i = 0; i < objList.Count; i++)
            {
                BaseObject obj = objList[i];
                // Each object is handled on its own: a null entry or a non-probe is logged and
                // skipped, and the loop goes on with the rest.
                if (obj == null)
                {
                    Debug.LogError("object is Not BaseObject");
                    continue;
                }
                VideoProbe probe = obj as VideoProbe;
                
                if (probe == null)
                {
                    Debug.LogError(obj.name + " is Not VideoProbe");
                    continue;
                }

                // These two steps run for every probe, whichever optional keys were given.
                probe.opened = bShow;

                if (bShow)
                {
                    probe.ShowFrustumBody();
                }
                else
                {
                    probe.HideFrustumBody();
                }

                if (showType != -1)
                {
                    probe.SetShowType(showType);
                }

                if (lineCount != -1)
                {
                    probe.SetRayCount(lineCount);
                }

                // Colors, then widths, then per-part visibility are applied, each only when its
                // flag was set in FromJson.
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
            }
        }

        /// <summary>
        /// Reverses only the frustum body visibility chosen by bShow; opened and every optional
        /// setting stay as Execute left them.
        /// </summary>
        public override void UnExecute()
        {
            List<BaseObject> objList = this.FindObjects();

            for (int i = 0; i < objList.Count; i++)
            {
                BaseObject obj = objList[i];

                // The as-cast yields null both for a null entry and for a non-probe, so either is
                // skipped here without a log, unlike in Execute.
                VideoProbe probe = obj as VideoProbe;
                if (probe == null)
                {
                    continue;
                }

                if (bShow)
                {
                    probe.HideFrustumBody();
                }
                else
                {
                    probe.ShowFrustumBody();
                }
            }
        }

        /// <summary>
        /// Writes an empty JSON object, so none of the keys read by FromJson appear in the output.
        /// </summary>
        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);

            // Unlike the other keys, "shown" is read without a ContainsKey check; bool.Parse
            // accepts true or false in any letter case.
            bShow = bool.Parse(jsonData["shown"].ToString());

            // Sentinels and flags are reset before each lookup so that values from an earlier
            // FromJson call on the same instance are not applied again.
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

            // Every optional key below follows one pattern: clear the flag, then parse the value
            // and set the flag only if the key exists. When the key is absent, the field keeps its
            // old value but Execute ignores it.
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

            // Example: {"shown":true,"showLaser":false} sets setLaserShow and leaves showLaser
            // false. Execute then shows the frustum body and calls ShowLaser(false), while body,
            // border, plane and outline visibility stay untouched.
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
        }
    }
}
