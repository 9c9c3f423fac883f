/*
 * Command that turns picking on or off for the objects found. It remembers the earlier state so
 * UnExecute can restore it on one object, looked up by id, or by userId when id is empty.
 */
using System.Collections.Generic;
using LitJson;
using Dranonor;
using UnityEngine;

namespace QuameLor
{
	public class CmdSetPickEnable : ObjectCommand
	{
		/// <summary>
		/// Overwritten for each object in Execute, so it holds the state of the last object
		/// changed.
		/// </summary>
		private bool oldPickEnable;

		private bool newPickEnable;

		public CmdSetPickEnable()
		{
		}

		public CmdSetPickEnable(BaseObject bo, bool s)
		{
			id = bo.ID;
			newPickEnable = s;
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
				oldPickEnable = baseObject.PickEnabled;
				baseObject.SetPickEnabled(newPickEnable);
			}
		}

		public override void UnExecute()
		{
			BaseObject baseObject = null;
			baseObject = ((!string.IsNullOrEmpty(id)) ? ObjectManager.Instance.FindObject(id) : UserObjectManager.Instance.FindObject(userId));
			if (!(baseObject == null))
			{
				baseObject.SetPickEnabled(oldPickEnable);
			}
		}

		public override string ToJson()
		{
			JsonWriter jsonWriter = new JsonWriter();
			jsonWriter.WriteObjectStart();
			jsonWriter.WriteObjectEnd();
			return jsonWriter.ToString();
		}

		public override void FromJson(JsonData jsonData)
		{
			base.FromJson(jsonData);
			// The "enable" key is required here and must parse as a bool.
			newPickEnable = bool.Parse(jsonData["enable"].ToString());
		}
	}
}
