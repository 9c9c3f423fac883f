/*
 * After init runs, caches the main camera, the Ignore Raycast and Default layer indices, and the
 * Light on the object named Directional light in static fields. That object must exist before init
 * is called.
 */
using UnityEngine;

namespace Dranonor
{
    public class Global
    {
        public static float DEVIATION = 0.01f;
        public static Camera mainCamera;


        public static int LayerMaskIgnoreRaycast;
        public static int LayerMaskDefault;

        public static Light DirectionalLight;

        public static void init()
        {
            mainCamera = Camera.main;

            LayerMaskIgnoreRaycast = LayerMask.NameToLayer("Ignore Raycast");
            LayerMaskDefault = LayerMask.NameToLayer("Default");

            DirectionalLight = GameObject.Find("Directional light").GetComponent<Light>();
        }
    }
}
