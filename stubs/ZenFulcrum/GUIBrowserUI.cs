// Stand-in for the ZenFulcrum Embedded Browser asset's GUIBrowserUI component: it shows a Browser
// on the RawImage of its object, so it brings a Browser with it. Nothing is shown here.
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    [RequireComponent(typeof(Browser))]
    public class GUIBrowserUI : MonoBehaviour
    {
        private void Awake()
        {
            // The engine adds required components; this covers an engine that does not.
            if (GetComponent<Browser>() == null)
                gameObject.AddComponent<Browser>();
        }
    }
}
