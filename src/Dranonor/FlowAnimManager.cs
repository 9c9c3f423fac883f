using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Singleton object the app creates under "Singleton" and destroys in Clear. Instance is set in
    /// Awake and dropped when the component goes away.
    /// </summary>
    public class FlowAnimManager : MonoBehaviour
    {
        public static FlowAnimManager Instance { get; private set; }

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
