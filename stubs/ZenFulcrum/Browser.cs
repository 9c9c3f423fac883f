// Stand-in for the ZenFulcrum Embedded Browser asset's Browser component, with the members the
// project calls. No page is loaded or shown; the component keeps whether it is loading and
// whether its page and browser process are still open.
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class Browser : MonoBehaviour
    {
        private bool loading;
        private bool pageOpen = true;
        private bool running = true;

        /// <summary>Stops loading the current page.</summary>
        public void Stop()
        {
            loading = false;
        }

        /// <summary>Closes the page and lets go of the texture it was shown on.</summary>
        public void Close()
        {
            loading = false;
            pageOpen = false;
        }

        /// <summary>Ends the browser behind the page.</summary>
        public void Exit()
        {
            pageOpen = false;
            running = false;
        }
    }
}
