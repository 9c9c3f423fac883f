/*
 * Starts or stops a flashing effect on the frustum object of the first targeted video probe
 * through a TwinkleModifier component. FromJson sets the color, duration and mode. Execute either
 * adds and configures a modifier, reconfigures an existing one, or calls Exit on it. UnExecute
 * does nothing.
 */
using System.Collections.Generic;

using UnityEngine;

using LitJson;

namespace Dranonor
{
    public class CmdVideoProbeFlash : ObjectCommand
    {
        Color flashColor = Color.red;
        float flashTime = 1;
        /// <summary>
        /// 0 starts or restarts the flash and 1 stops it; the value is set from the optional
        /// "enable" key.
        /// </summary>
        int mode = 0;

        public CmdVideoProbeFlash()
        {

        }

        public override void Execute()
        {
            List<BaseObject> objList = this.FindObjects();

            if (objList.Count == 0)
            {
                Debug.Log("CmdVideoProbeFlash : don't find  BaseObject");
                return;
            }

            // Only the first found object is used; any further targets are ignored.
            BaseObject obj = objList[0];
            if (obj.ClsID != ObjectFactory.CLSID_VIDEOPROBE)
            {
                Debug.Log("target isn't a VideoProbe");
                return;
            }

            VideoProbe probe = obj as VideoProbe;
            var targetGameObject = probe.frustumObj;

            if (null == targetGameObject)
            {
                Debug.Log("frustum is null");
                return;
            }
            
            //exe
            if (0 == mode)
            {
                //add modifier
                var modifier = targetGameObject.GetComponent<TwinkleModifier>();
                // A new modifier is configured through its setters, while an existing one is
                // retargeted with ResetTarget instead of a second one being added.
                if (null == modifier)
                {
                    modifier = targetGameObject.AddComponent<TwinkleModifier>();
                    modifier.SetTargetColor(flashColor);
                    modifier.SetTweenTime(flashTime);
                }
                else
                {
                    modifier.ResetTarget(targetGameObject, flashColor, flashTime);
                }
            }
            else if (1 == mode)
            {
                var modifier = targetGameObject.GetComponent<TwinkleModifier>();
                if (null != modifier)
                {
                    modifier.Exit();
                }
            }
        }

        public override void UnExecute()
        {
            
        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);

            // Only the time resets to 1 on every parse. Color and mode keep their previous values
            // when "color" or "enable" is absent, starting from red and mode 0.
            if (jsonData.ContainsKey("color"))
            {
                flashColor = StringConverter.ParseColor(jsonData["color"].ToString());
            }

            flashTime = 1;
            if (jsonData.ContainsKey("time"))
            {
                flashTime = float.Parse(jsonData["time"].ToString());
            }

            if (jsonData.ContainsKey("enable"))
            {
                bool enable = bool.Parse(jsonData["enable"].ToString());
                if (enable)
                {
                    mode = 0;
                }
                else
                {
                    mode = 1;
                }
            }
        }
    }
}
