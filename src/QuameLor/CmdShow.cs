/*
 * Command that shows or hides the objects found and can undo this on one object. The BaseObject
 * constructor or FromJson supplies the target and the new state, and ToJson writes the command
 * name, id and state.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Dranonor;

namespace QuameLor
{
	public class CmdShow : ObjectCommand
	{
		public static string CmdName = "Show";

		/// <summary>
		/// Recorded for each object in Execute, so only the last object's earlier state is kept for
		/// UnExecute.
		/// </summary>
		private bool oldShow;

		private bool newShow;

		public CmdShow()
		{
		}

		public CmdShow(BaseObject bo, bool s)
		{
			id = bo.ID;
			newShow = s;
		}

		public override void Execute()
		{
			List<BaseObject> list = FindObjects();
			if (list == null)
			{
				return;
			}
			for (int i = 0; i < list.Count; i++)
			{
				BaseObject baseObject = list[i];
				oldShow = baseObject.IsShown;
				baseObject.Show(newShow);
			}
		}

		public override void UnExecute()
		{
			BaseObject baseObject = null;
			baseObject = ((!string.IsNullOrEmpty(id)) ? ObjectManager.Instance.FindObject(id) : UserObjectManager.Instance.FindObject(userId));
			if (!(baseObject == null))
			{
				baseObject.Show(oldShow);
			}
		}

		public override string ToJson()
		{
			JsonWriter jsonWriter = new JsonWriter();
			jsonWriter.WriteObjectStart();
			jsonWriter.WritePropertyName("cmd");
			jsonWriter.Write(CmdName);
			jsonWriter.WritePropertyName("id");
			jsonWriter.Write(id);
			jsonWriter.WritePropertyName("shown");
			jsonWriter.Write(newShow);
			jsonWriter.WriteObjectEnd();
			return jsonWriter.ToString();
		}

		public override void FromJson(JsonData jsonData)
		{
			base.FromJson(jsonData);
			if (jsonData.ContainsKey("shown"))
			{
				newShow = bool.Parse(jsonData["shown"].ToString());
			}
			// When both keys are present, "enable" is read last and wins. For example, "shown"
			// false with "enable" true shows the object.
			if (jsonData.ContainsKey("enable"))
			{
				newShow = bool.Parse(jsonData["enable"].ToString());
			}
		}
	}
}
