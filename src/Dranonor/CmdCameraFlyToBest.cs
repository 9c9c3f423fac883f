using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Flies the orbit camera to the best view of the targeted objects ("id", "uid", "ids",
    /// "uids" or "fromBuffer"). With no target it frames the object of the current level. "dir"
    /// is the view direction the camera looks from, relative to the framed bounds.
    /// </summary>
    public class CmdCameraFlyToBest : ObjectCommand
    {
        public static string CmdName = "CameraFlyToBest";

        // Same default direction as the 3D view's "fit" button.
        protected Vector3 dir = new Vector3(-0.6f, 1.2f, -0.8f);

        public CmdCameraFlyToBest()
        {
            dirtyScene = false;
        }

        public override void Execute()
        {
            List<BaseObject> boList = FindObjects();
            if (boList.Count == 0 && LevelManager.Instance != null && LevelManager.Instance.CurBaseObj != null)
            {
                boList.Add(LevelManager.Instance.CurBaseObj);
            }

            bool hasBounds = false;
            Bounds bounds = new Bounds();
            for (int i = 0; i < boList.Count; i++)
            {
                BaseObject bo = boList[i];
                if (bo == null)
                {
                    continue;
                }
                Bounds b = ObjectUtil.CalculateColliderBounds(bo.transform);
                if (!hasBounds)
                {
                    bounds = b;
                    hasBounds = true;
                }
                else
                {
                    bounds.Encapsulate(b);
                }
            }

            if (!hasBounds)
            {
                Debug.Log("CameraFlyToBest: nothing to frame");
                return;
            }

            OrbitCamera.Instance.FitBestView(bounds, dir);
        }

        public override void UnExecute()
        {
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("dir"))
            {
                dir = JsonConverter.ParseVector3(jsonData["dir"]);
            }
        }
    }
}
