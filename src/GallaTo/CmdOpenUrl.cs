/*
 * Asks the page hosting the Unity player to open a link. FromJson stores the literal url and
 * param, each empty when absent, and optional buffer references for each. When a reference names
 * ObjectManager, Execute replaces that literal with a property read from ObjectManager.Instance.
 * It then passes url and param to the page's uModel.externalInterface function as the OpenUrl
 * action.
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
    public class CmdOpenUrl : ObjectCommand
    {
        /// <summary>
        /// 超链接
        /// </summary>
        string url;

        /// <summary>
        /// 请求参数
        /// </summary>
        string param;

        protected KeyValuePair<string, string> urlBuffer = new KeyValuePair<string, string>(string.Empty, string.Empty);
        protected KeyValuePair<string, string> paramBuffer = new KeyValuePair<string, string>(string.Empty, string.Empty);

        /// <summary>
        /// 构造函数
        /// </summary>
        public CmdOpenUrl()
        {

        }

        public override void Execute()
        {
            // Only the key ObjectManager is honoured: Value is a property path looked up on
            // ObjectManager.Instance, and its text replaces url; any other key leaves the literal
            // url in place.
            if( (urlBuffer.Key != string.Empty) && (urlBuffer.Key == "ObjectManager") )
            {
                url = Util.GetPropertyByPath(ObjectManager.Instance, urlBuffer.Value).ToString();
            }
            if ((paramBuffer.Key != string.Empty) && (paramBuffer.Key == "ObjectManager"))
            {
                param = Util.GetPropertyByPath(ObjectManager.Instance, paramBuffer.Value).ToString();
            }
            Application.ExternalCall("uModel.externalInterface", "OpenUrl", url, param);
        }

        public override void UnExecute()
        {
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson( jsonData );

            if (jsonData.ContainsKey("url"))
            {
                url = jsonData["url"].ToString();
            }
            else
            {
                url = string.Empty;
            }

            if (jsonData.ContainsKey("param"))
            {
                param = jsonData["param"].ToString();
            }
            else
            {
                param = string.Empty;
            }
            // Buffer references keep their earlier values when their key is missing from the JSON.
            if (jsonData.ContainsKey("urlBuffer"))
            {
                urlBuffer = ParseBufferFromJson(jsonData["urlBuffer"]);
            }
            if (jsonData.ContainsKey("paramBuffer"))
            {
                paramBuffer = ParseBufferFromJson(jsonData["paramBuffer"]);
            }
        }
    }
}
