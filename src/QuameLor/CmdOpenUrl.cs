/*
 * Sends a URL and a parameter to the hosting web page through Unity's Application.ExternalCall.
 * FromJson reads both values as literal text and may also read buffers for them. At execution
 * time, Execute can replace either value with one looked up by path on the ObjectManager
 * singleton. FromJson must run before Execute.
 */
using System.Collections.Generic;
using UnityEngine;

using Dranonor;

using LitJson;

namespace QuameLor
{
	//打开指定url，默认openUrl方法支持变量传参
	public class CmdOpenUrl : ObjectCommand
	{
		string url;
		string param;
		/// <summary>
		/// Key names where a late-bound value comes from and Value holds its property path. Only
		/// the key "ObjectManager" is acted on. The empty default pair keeps the literal value read
		/// from JSON.
		/// </summary>
		protected KeyValuePair<string, string> urlBuffer = new KeyValuePair<string, string>(string.Empty, string.Empty);
		protected KeyValuePair<string, string> paramBuffer = new KeyValuePair<string, string>(string.Empty, string.Empty);
		
		public CmdOpenUrl()
		{
			
		}
		
		public override void Execute()
		{
			if (this.urlBuffer.Key != string.Empty && this.urlBuffer.Key == "ObjectManager")
			{
				// The lookup runs on every Execute, so the URL reflects the ObjectManager state at
				// call time rather than at parse time. This overwrites the literal url.
				this.url = Util.GetPropertyByPath(ObjectManager.Instance, this.urlBuffer.Value).ToString();
			}

			if (this.paramBuffer.Key != string.Empty && this.paramBuffer.Key == "ObjectManager")
			{
				this.param = Util.GetPropertyByPath(ObjectManager.Instance, this.paramBuffer.Value).ToString();
			}
			
			// The first argument names the page-side function, and the remaining three are passed
			// to it in order.
			Application.ExternalCall("uModel.externalInterface","OpenUrl",url,param);
		}
		
		public override void UnExecute()
		{
		}
		
		public override void FromJson (JsonData jsonData)
		{
			base.FromJson (jsonData);
			if(jsonData.ContainsKey("url"))
			{
				url = jsonData["url"].ToString();
			}
			else
			{
				url = string.Empty;
			}

			if(jsonData.ContainsKey("param"))
			{
				param = jsonData["param"].ToString();
			}
			else
			{
				param = string.Empty;
			}

			if(jsonData.ContainsKey ("urlBuffer"))
			{
				this.urlBuffer = this.ParseBufferFromJson (jsonData["urlBuffer"]);
			}

			if(jsonData.ContainsKey ("paramBuffer"))
			{
				this.paramBuffer = this.ParseBufferFromJson (jsonData["paramBuffer"]);
			}
		}
	}
}
