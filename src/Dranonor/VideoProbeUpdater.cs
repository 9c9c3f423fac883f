/*
 * Advances a shared static scan value from 0 toward 1 each frame at scanSpeed per second, and
 * wraps it back to 0 once it passes 1. With the default of 0.2, one sweep takes about five
 * seconds.
 */
using UnityEngine;

namespace Dranonor
{
    public class VideoProbeUpdater : MonoBehaviour
    {
        public static VideoProbeUpdater Instance { get; private set; }

        public static float curScan = 0;
        public float scanSpeed = 0.2f;
        
        void Awake()
        {
            Instance = this;
        }

        void Update()
        {
            curScan += Time.deltaTime * scanSpeed;
            if (curScan > 1)
            {
                curScan = 0;
            }
        }
    }
}
