/*
 * Asks the page hosting the Unity player to open a window showing a link. FromJson stores the
 * literal url, title, width and height, each empty when absent, plus optional buffer references
 * for url and title. Execute resolves the url reference only through an ObjectManager property
 * path and the title reference through GetFromBuffer. It then passes the four strings to the
 * page's uModel.externalInterface function as the UrlWindow action.
 */
using System.Collections.Generic;
using UnityEngine;
using Dranonor;
using LitJson;

namespace GallaTo
{
    /// <summary>
    /// 打开一个超链接
    /// </summary>
    public class CmdUrlWindow : ObjectCommand
    {
        /// <summary>
        /// 超链接
        /// </summary>
        string url;
        protected KeyValuePair<string, string> urlBuffer = new KeyValuePair<string, string>(string.Empty, string.Empty);

        string title;
        protected KeyValuePair<string, string> titleBuffer = new KeyValuePair<string, string>(string.Empty, string.Empty);

        string width;
        string height;

        /// <summary>
        /// 构造函数
        /// </summary>
        public CmdUrlWindow()
        {
        }

        public override void Execute()
        {
            // A reference with any key other than ObjectManager is ignored; with that key, a null
            // property value becomes an empty url, and the result is logged.
            if((urlBuffer.Key != string.Empty) && (urlBuffer.Key == "ObjectManager"))
            {
                url = (Util.GetPropertyByPath(ObjectManager.Instance, urlBuffer.Value) ?? string.Empty).ToString();
                Debug.Log("urlBuffer:" + url);
            }
            if( !string.IsNullOrEmpty( titleBuffer.Key ) )
            {
                // Unlike the url, the title reference may use any non-empty key, since
                // GetFromBuffer resolves it; a null result clears the title.
                object obj = GetFromBuffer( titleBuffer );
                if ( obj == null )
                {
                    obj = string.Empty;
                }
                title = obj.ToString();
            }

            Application.ExternalCall("uModel.externalInterface", "UrlWindow", url, title, width, height);
        }

        public override void UnExecute()
        {
        }
    

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);

            if (jsonData.ContainsKey("url"))
            {
                url = jsonData["url"].ToString();
            }
            else
            {
                url = string.Empty;
            }
            // An absent urlBuffer keeps its earlier value rather than being reset.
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

            if ( jsonData.ContainsKey( "width" ) )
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
