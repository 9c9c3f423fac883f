/*
 * Changes camera settings on the video probes a command targets and rebuilds each probe's view
 * frustum. FromJson reads a videoProbe object and sets one flag for each of aspect, field of view,
 * view length, pitch and url that is present. Execute writes only the flagged settings to each
 * target and leaves the other settings unchanged.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;


namespace Dranonor {
    public class CmdSetVideoProbeParam : ObjectCommand {

        /// <summary>
        /// Each flag marks that the matching value below was read from JSON and should be written.
        /// </summary>
        bool bAspect=false;
        bool bFieldOfView = false;
        bool bViewLength = false;
        bool bPitch = false;
        bool bURL = false;
        float aspect;
        float fieldOfView;
        float viewLength;
        float pitch;
        string url;

        public CmdSetVideoProbeParam() {
           
        }

        public override void Execute() {
            base.Execute();
            List<BaseObject> objectList = this.FindObjects();
            if (objectList == null || objectList.Count ==0)
            {
                 return;
            }
            for (int i = 0; i < objectList.Count; ++i)
            {
                // Targets that are not a VideoProbe are skipped.
                var target = objectList[i] as VideoProbe;
                if(target ==null)
                {
                    continue;
                }
                if(bAspect)
                {
                    target.aspect = aspect; 
                }
                if (bFieldOfView)
                {
                     target.fieldOfView = fieldOfView;
                }
                if (bViewLength)
                {
                     target.viewLength = viewLength;
                }
                if (bPitch)
                {
                    target.pitch = pitch;
                }
                if (bURL)
                {
                    target.url = url;
                }
                // Rebuilt for every probe, even when no setting was given.
                target.CreateViewFrustum();
                
               
               
            }
        }

        public override void FromJson(JsonData jsonData) {
            base.FromJson(jsonData);
            // Without a videoProbe key, this parse sets no flag.
            if (jsonData.ContainsKey("videoProbe")) {
                var videoProbe = jsonData["videoProbe"];
                // The "ascept" key supplies the aspect value.
                if (videoProbe.ContainsKey("ascept")) {
                    // float.Parse throws when the value is not a number, and this applies to each
                    // numeric setting.
                    aspect = float.Parse(videoProbe["ascept"].ToString());
                    bAspect = true;
                }
                if (videoProbe.ContainsKey("field")) {
                    fieldOfView = float.Parse(videoProbe["field"].ToString());
                    bFieldOfView = true;
                }
                if (videoProbe.ContainsKey("length")) {
                    viewLength = float.Parse(videoProbe["length"].ToString());
                    bViewLength = true;
                }
                if (videoProbe.ContainsKey("pitch"))
                {
                    pitch = float.Parse(videoProbe["pitch"].ToString());
                    bPitch = true;
                }
                if (videoProbe.ContainsKey("url")) {
                    url = videoProbe["url"].ToString();
                    bURL = true;
                }

            }

        }
    }
}
