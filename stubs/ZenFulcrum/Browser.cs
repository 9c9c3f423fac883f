// Stand-in for the ZenFulcrum Embedded Browser asset's Browser component, with the members the
// project calls. No page is loaded or shown, so there is nothing to stop or close.
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class Browser : MonoBehaviour
    {
        /// <summary>Stops loading the current page.</summary>
        public void Stop() { }

        /// <summary>Closes the page and lets go of the texture it was shown on.</summary>
        public void Close() { }

        /// <summary>Ends the browser behind the page.</summary>
        public void Exit() { }
    }
}
