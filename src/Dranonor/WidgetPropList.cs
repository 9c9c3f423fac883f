/*
 * Fills a property list made of label/value text pairs and separator lines. Labels sit at even
 * indexes of texts and their values at the following odd index, and SetValues clears everything
 * before writing the entries pairwise.
 */
using UnityEngine;
using System.Collections.Generic;


namespace Dranonor
{
	public class WidgetPropList : MonoBehaviour
	{
		string des = string.Empty;
		private List<WidgetText> texts = new List<WidgetText> ();
		private List<WidgetImage> lines = new List<WidgetImage> ();
		
		public string ExternalDes {
			get{ return des ;}set{ des = value;}
		}
		
		public void AddText (WidgetText text)
		{
			texts.Add(text);
		}
		public void AddImage(WidgetImage image)
		{
			lines.Add (image);
		}

		public List<WidgetText> GetItems ()
		{
			return texts;
		}
		
		/// <summary>
		/// Expects an even number of texts, because each step clears index i and i+1; all separator
		/// lines are hidden.
		/// </summary>
		public void DefaultValues ()
		{
			for (int i = 0; i < texts.Count; i=i+2) {
				texts[i].SetText(string.Empty);
				texts[i+1].SetText(string.Empty);
			}
			for(int i = 0;i < lines.Count; i++){
				lines[i].enabled = false;
			}
		}
		
		public void SetValues (LitJson.JsonData infoObject)
		{
			List<string> values = new List<string> ();
			foreach (KeyValuePair<string,LitJson.JsonData> item in infoObject.Inst_Object) {
				
				string key = item.Key;
				// Nested objects are kept as JSON text so the list overload can parse them back
				// and render them with SetJsonDataText.
				string value = item.Value.IsObject ? item.Value.ToJson () : item.Value.ToString ();
				
				values.Add (key);
				values.Add (value);
				
			}
			SetValues (values);
		}
		
		public void SetValues (Dictionary<string,string> dict)
		{
			List<string> values = new List<string> ();
			foreach (KeyValuePair<string,string> item in dict) {
				
				string key = item.Key;
				string value = item.Value.ToString ();
				
				values.Add (key);
				values.Add (value);
				
			}
			SetValues (values);
		}
		
		public void SetValues (List<string> values)
		{
			DefaultValues ();
			int index = 0;
			for (int i = 0; i < values.Count; i+=2) {
				// Pairs beyond the available text slots are skipped; with 6 texts, only the first
				// 3 pairs are shown.
				if(i<texts.Count-1)
				{
					texts[i].SetText(values[i]);
					string valObj = values[i+1];
					// A value that parses as a JSON object is rendered as one; anything else,
					// including text that fails to parse, is shown as plain text.
					try {
						LitJson.JsonData valJson = LitJson.JsonMapper.ToObject (valObj);
						if(!valJson.IsObject)
						{
							texts[i+1].SetText(values[i+1]);
						}
						else{
							texts[i+1].SetJsonDataText(valJson);
						}
						
					} catch (System.Exception) {
						texts[i+1].SetText(values[i+1]);
					}
				}
				
				// index counts every pair, whether shown or skipped.
				index++;
			}
			for(int i = 0;i<lines.Count;i++){
				if(i!=(lines.Count-1)&&i<index)
				{
					lines[i].enabled = true;
				}
			}
		}
	}
}
