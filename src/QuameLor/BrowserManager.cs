/*
 * Keeps a scene-wide singleton that attaches embedded Browser components to UI RawImages or plain
 * GameObjects, and tracks the browsers it creates in one list. A GameObject that carries a
 * RawImage is always routed through the RawImage overloads. On that path, adding goes through a
 * GUIBrowserUI component and removal also strips that component. Other GameObjects get a Browser
 * added directly. Removal stops, closes and exits the browser, drops it from the list, then
 * destroys the component. Instance is only set in Awake, so callers that run before Awake see
 * null.
 */
using UnityEngine;
using System.Collections.Generic;
using ZenFulcrum.EmbeddedBrowser;
using UnityEngine.UI;
using Dranonor;

namespace QuameLor
{
    public class BrowserManager : MonoBehaviour
    {
        public static BrowserManager Instance
        {
            get;
            set;
        }
        void Awake()
        {
            // Each Awake overwrites Instance, so if two managers exist the one that awakened last
            // is the one callers reach.
            Instance = this;
         
        }

        /// <summary>
        /// Holds browsers added through this manager; the code below only checks it with Contains
        /// and removes from it.
        /// </summary>
        List<Browser> browserList = new List<Browser>();

        /// <summary>
        /// 为RawImage添加Browser,并加入管理列表中
        /// </summary>
        public Browser AddBrowser(RawImage img)
        {
            if (null==img)
            {
                return null;
            }

            GUIBrowserUI gui = img.gameObject.GetComponent<GUIBrowserUI>();
            // Only a call that finds no GUIBrowserUI on the image adds GUIBrowserUI and puts the
            // Browser into the list. Later calls just return whatever Browser the object already
            // carries.
            if (null == gui)
            {
                gui = img.gameObject.AddComponent<GUIBrowserUI>();

                Browser browser = img.gameObject.GetComponent<Browser>();
                if (!browserList.Contains(browser))
                {
                    browserList.Add(browser);
                }

                return browser;
            }
            else
            {
                return img.gameObject.GetComponent<Browser>();
            }
        }

        /// <summary>
        /// 为物体添加browser,并加入管理列表中
        /// </summary>
        public Browser AddBrowser(GameObject go)
        {
            // RawImage objects are handed to the image overload so they get GUIBrowserUI instead
            // of a bare Browser.
            RawImage img = go.GetComponent<RawImage>();
            if (img != null)
            {
                return AddBrowser(img);
            }
            Browser browser = go.GetComponent<Browser>();
            // A Browser that was already on the object is returned without being added to the
            // list, so on this path only browsers created here are tracked.
            if (null == browser)
            {
                browser = go.AddComponent<Browser>();

                if (!browserList.Contains(browser))
                {
                    browserList.Add(browser);
                }

                return browser;
            }
            else
            {
                browser = go.GetComponent<Browser>();
                return browser;
            }
        }

        /// <summary>
        /// Looks the component up only; it creates nothing and ignores the list, and a null img
        /// makes the call throw.
        /// </summary>
        public Browser GetBrowser(RawImage img)
        {
            Browser browser = img.GetComponent<Browser>();

            return browser;
        }

        /// <summary>
        /// Returns null when the object has no Browser; a null go makes the call throw.
        /// </summary>
        public Browser GetBrowser(GameObject go)
        {
            Browser browser = go.GetComponent<Browser>();

            return browser;
        }

        /// <summary>
        /// 移除Browser,同时移除RawImage物体的组件
        /// </summary>
        public void RemoveBrowser(GameObject go)
        {
            // A GameObject with a RawImage got its Browser through the image path, so it is
            // removed the same way, GUIBrowserUI included.
            RawImage img = go.GetComponent<RawImage>();
            if (img != null)
            {
                RemoveBrowser(img);
                return;
            }
            Browser gui = go.GetComponent<Browser>();

            if (gui != null)
            {
                // The shutdown calls run before Destroy, while the component still exists.
                gui.Stop();
                //释放<af>TargetTexture 贴图，使其显示为白色
                gui.Close();
                gui.Exit();

                // A Browser that is on the object but was never added here is still shut down and
                // destroyed, just not found in the list.
                if (browserList.Contains(gui))
                {
                    browserList.Remove(gui);
                }

                // Destroy removes only the Browser component, after the current frame. The
                // GameObject stays.
                Destroy(gui);

                gui = null;
            }
        }

        /// <summary>
        /// 移除Browser,同时移除RawImage物体的组件
        /// </summary>
        public void RemoveBrowser(RawImage img)
        {

            // Same teardown as the GameObject overload, looked up through the image's GameObject,
            // except that the GUIBrowserUI marker is removed as well and removal is immediate.
            Browser gui = img.gameObject.GetComponent<Browser>();

            if (gui != null)
            {
                gui.Stop();
                //释放<af>TargetTexture 贴图，使其显示为白色
                gui.Close();
                gui.Exit();

                if (browserList.Contains(gui))
                {
                    browserList.Remove(gui);
                }

                // GUIBrowserUI and Browser are both destroyed immediately, so an AddBrowser on the
                // same image later in this frame finds no GUIBrowserUI and builds a fresh pair.
                GUIBrowserUI marker = img.gameObject.GetComponent<GUIBrowserUI>();
                if (marker != null)
                {
                    DestroyImmediate(marker);
                }

                DestroyImmediate(gui);

                gui = null;
            }
        }
    }
}
