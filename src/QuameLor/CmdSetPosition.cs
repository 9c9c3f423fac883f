/*
 * Command that moves the objects found to a fixed position or, when a target UserID is given, onto
 * that target's position. UnExecute puts the object with the stored id back at the saved position.
 */
using LitJson;
using UnityEngine;
using Dranonor;
using System.Collections.Generic;

namespace QuameLor
{
	public class CmdSetPosition : ObjectCommand
	{
		private Vector3 pos;

		/// <summary>
		/// A UserID. When it is set, it takes precedence over pos.
		/// </summary>
		private string target;

		private Vector3 oldpos;

		public CmdSetPosition()
		{
		}

		public CmdSetPosition(BaseObject bo, Vector3 p)
		{
			id = bo.ID;
			pos = p;
		}

		public override void Execute()
		{
			List<BaseObject> list  = FindObjects();
			for (int i = 0; i < list.Count; i++)
			{
				BaseObject baseObject = list[i];
				if (baseObject == null)
				{
					// A null entry ends the pass, so the objects after it are not moved.
					return;
				}
				oldpos = baseObject.transform.position;
				if (string.IsNullOrEmpty(target))
				{
					baseObject.transform.position = pos;
				}
				else
				{
					BaseObject targetObject = UserObjectManager.Instance.FindObject(target);
					// If the target is not found, the object stays where it is, but oldpos has
					// already been recorded.
					if (targetObject != null)
					{
						baseObject.transform.position = targetObject.transform.position;
					}
				}
			}
		}

		public override void UnExecute()
		{
			BaseObject baseObject = ObjectManager.Instance.FindObject(id);
			if (baseObject == null)
			{
				return;
			}
			baseObject.transform.position = oldpos;
		}

		public override string ToJson()
		{
			JsonWriter jsonWriter = new JsonWriter();
			jsonWriter.WriteObjectStart();
			// Only the id is written; pos and target are not.
			jsonWriter.WritePropertyName("id");
			jsonWriter.Write(id);
			jsonWriter.WriteObjectEnd();
			return jsonWriter.ToString();
		}

		public override void FromJson(JsonData jsonData)
		{
			base.FromJson(jsonData);
			if (jsonData.ContainsKey("pos"))
			{
				JsonData jsonData2 = jsonData["pos"];
				pos = JsonConverter.ParseVector3(jsonData2);
			}
			if (jsonData.ContainsKey("target"))
			{
				target = jsonData["target"].ToString();
			}
		}
	}
}
