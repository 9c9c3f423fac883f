/*
 * Three commands. CmdUrlWindow and CmdHtmlWindow open a window on the host page through
 * Application.ExternalCall on "uModel.externalInterface", passing a kind, the content, a title, a
 * width and a height as strings. CmdReloadScene reloads the scene from SceneData.jsonString. The
 * window commands read fixed values in FromJson, and Execute may then replace the content or title
 * from a buffer named by an optional "Buffer" entry.
 */
using LitJson;
using Jurassic;
using System.Collections.Generic;

namespace QuameLor
{
    public class CmdUrlWindow : ObjectCommand
    {
        private string url;
        private string title;
        private string width;
        private string height;

        /// <summary>
        /// An empty Key keeps the url from the JSON. A Key of "ObjectManager" makes Execute read
        /// the url from ObjectManager.Instance, following the property path held in Value.
        /// </summary>
        protected KeyValuePair<string, string> urlBuffer =
            new KeyValuePair<string, string>(string.Empty, string.Empty);
        protected KeyValuePair<string, string> titleBuffer =
            new KeyValuePair<string, string>(string.Empty, string.Empty);

        public CmdUrlWindow()
        { }

        public override void Execute()
        {
            // Any buffer key other than "ObjectManager" leaves the JSON url in place.
            if (urlBuffer.Key != string.Empty && urlBuffer.Key == "ObjectManager")
            {
                url = Dranonor.Util.GetPropertyByPath(Dranonor.ObjectManager.Instance, urlBuffer.Value).ToString();
                UnityEngine.Debug.Log("urlBuffer:" + url);
            }
            if (!string.IsNullOrEmpty(titleBuffer.Key))
            {
                // A null buffer value becomes an empty title rather than failing in ToString.
                object obj = GetFromBuffer(titleBuffer);
                if (obj == null)
                    obj = string.Empty;
                title = obj.ToString();
            }

            // Sends the call to the page hosting the player. The width and height go as raw
            // strings, empty when not given.
            UnityEngine.Application.ExternalCall("uModel.externalInterface",
                    "UrlWindow", url, title, width, height);
        }

        public override void UnExecute()
        { }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            // Each missing key resets its field to empty. Buffer entries are replaced only when
            // their key is present, so otherwise they keep their previous value.
            if (jsonData.ContainsKey("url"))
            {
                url = jsonData["url"].ToString();
            }
            else
            {
                url = string.Empty;
            }

            if (jsonData.ContainsKey("urlBuffer"))
            {
                urlBuffer = ParseBufferFromJson(jsonData["urlBuffer"]);
            }

            if (jsonData.ContainsKey("title"))
            {
                title = jsonData["title"].ToString();
            }
            else
            {
                title = string.Empty;
            }

            if (jsonData.ContainsKey("titleBuffer"))
            {
                titleBuffer = ParseBufferFromJson(jsonData["titleBuffer"]);
            }

            if (jsonData.ContainsKey("width"))
            {
                width = jsonData["width"].ToString();
            }
            else
            {
                width = string.Empty;
            }

            if (jsonData.ContainsKey("height"))
            {
                height = jsonData["height"].ToString();
            }
            else
            {
                height = string.Empty;
            }
        }
    } 

    /// <summary>
    /// Follows the same flow as CmdUrlWindow, except that any non-empty htmlBuffer key reads the
    /// html from the command buffer.
    /// </summary>
    public class CmdHtmlWindow : ObjectCommand
    {
        private string html;
        private string title;
        private string width;
        private string height;

        protected KeyValuePair<string, string> htmlBuffer =
            new KeyValuePair<string, string>(string.Empty, string.Empty);
        protected KeyValuePair<string, string> titleBuffer =
            new KeyValuePair<string, string>(string.Empty, string.Empty);

        public CmdHtmlWindow()
        { }

        public override void Execute()
        {
            // The buffered html overrides the "html" value from the JSON.
            if (!string.IsNullOrEmpty(htmlBuffer.Key))
            {
                html = GetFromBuffer(htmlBuffer).ToString();
            }
            if (!string.IsNullOrEmpty(titleBuffer.Key))
            {
                object obj = GetFromBuffer(titleBuffer);
                if (obj == null)
                    obj = string.Empty;
                title = obj.ToString();
            }

            // "HtmlWindow" tells the page to show the html itself rather than load a url.
            UnityEngine.Application.ExternalCall("uModel.externalInterface",
                    "HtmlWindow", html, title, width, height);
        }

        public override void UnExecute()
        { }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("html"))
            {
                html = jsonData["html"].ToString();
            }
            else
            {
                html = string.Empty;
            }

            if (jsonData.ContainsKey("htmlBuffer"))
            {
                htmlBuffer = ParseBufferFromJson(jsonData["htmlBuffer"]);
            }

            if (jsonData.ContainsKey("title"))
            {
                title = jsonData["title"].ToString();
            }
            else
            {
                title = string.Empty;
            }

            if (jsonData.ContainsKey("titleBuffer"))
            {
                titleBuffer = ParseBufferFromJson(jsonData["titleBuffer"]);
            }

            if (jsonData.ContainsKey("width"))
            {
                width = jsonData["width"].ToString();
            }
            else
            {
                width = string.Empty;
            }

            if (jsonData.ContainsKey("height"))
            {
                height = jsonData["height"].ToString();
            }
            else
            {
                height = string.Empty;
            }
        }
    }

    /// <summary>
    /// Reloads the current scene by passing the stored scene JSON back to BaseApp.ChangeSceneJson.
    /// </summary>
    public class CmdReloadScene : ObjectCommand
    {
        public CmdReloadScene()
        { }

        public override void Execute()
        {
            // base.Execute runs before the scene change.
            base.Execute();
            Dranonor.BaseApp.Instance.ChangeSceneJson(Dranonor.SceneData.jsonString);
        }

        /// <summary>
        /// Reads nothing from the JSON and does not call base.FromJson.
        /// </summary>
        public override void FromJson(JsonData jsonData)
        {
        }
    }
}
