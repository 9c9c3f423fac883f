/*
 * Asks the page hosting the Unity player to open an HTML window. FromJson stores the literal html,
 * title, width and height, each empty when absent, plus optional buffer references for html and
 * title. Execute first resolves any buffer reference that is set through GetFromBuffer, which
 * overwrites the literal text. It then hands all four strings to the page's
 * uModel.externalInterface function under the action name HtmlWindow.
 */
using System.Collections.Generic;
using UnityEngine;
using Dranonor;
using LitJson;

namespace GallaTo
{
    /// <summary>
    /// 打开一个html窗口
    /// </summary>
    public class CmdHtmlWindow : ObjectCommand
    {
        /// <summary>
        /// html内容
        /// </summary>
        private string html;
        /// <summary>
        /// Key and Value of a buffer reference; an empty Key means none is set, so Execute keeps
        /// the literal html.
        /// </summary>
        protected KeyValuePair<string, string> htmlBuffer = new KeyValuePair<string, string>(string.Empty, string.Empty);

        string title;
        protected KeyValuePair<string, string> titleBuffer = new KeyValuePair<string, string>(string.Empty, string.Empty);

        string width;
        string height;

        /// <summary>
        /// 构造函数
        /// </summary>
        public CmdHtmlWindow()
        {

        }

        public override void Execute()
        {
            if (!string.IsNullOrEmpty(htmlBuffer.Key))
            {
                // A null buffer result becomes an empty string, so a reference that is set always
                // replaces the literal html, even when it yields nothing.
                html = (GetFromBuffer(htmlBuffer) ?? string.Empty).ToString();

            }
            if (!string.IsNullOrEmpty(titleBuffer.Key))
            {
                object obj = GetFromBuffer(titleBuffer);
                if (obj == null)
                {
                    obj = string.Empty;
                }
                title = obj.ToString();
            }
            // Width and height go out as the raw JSON text, or as empty strings when not given.
            Application.ExternalCall("uModel.externalInterface", "HtmlWindow", html, title, width, height);
        }
        public override void UnExecute()
        {
        }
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
            // When absent from the JSON, htmlBuffer keeps its earlier value instead of being reset
            // like the literal fields.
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
}
