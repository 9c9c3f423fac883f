/*
 * Places the objects that ObjectCommand resolves at an absolute position, or, when target is set,
 * at the position of the user object with that ID. Execute stores the previous position for
 * UnExecute, which moves the object found by id back to it. FromJson fills pos and target only
 * from keys that are present, and ToJson writes just the id.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Dranonor
{
	public class CmdSetPosition : ObjectCommand
	{
		Vector3 pos;
		string target;
		Vector3 oldpos;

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
			List<BaseObject> boList = this.FindObjects();
			for (int i = 0; i < boList.Count; i++)
			{
				BaseObject bo = boList[i];
				// A null entry ends Execute right there, so later objects in the list are not
				// moved.
				if (bo == null) return;

				// Overwritten for each object, so it holds the previous position of the last
				// object moved.
				oldpos = bo.transform.position;
				if (string.IsNullOrEmpty(target))
				{
					bo.transform.position = pos;
				}
				else
				{
					// If no user object has the target ID, this object keeps its current position.
					BaseObject targetObj = UserObjectManager.Instance.FindObject(target);
					if (targetObj != null)
					{
						bo.transform.position = targetObj.transform.position;
					}
				}
			}
		}

		public override void UnExecute()
		{
			BaseObject obj  =ObjectManager.Instance.FindObject(id);
			if (obj == null) return;

			obj.transform.position = oldpos;
		}

		public override string ToJson()       //序列化
		{
			JsonWriter jw = new JsonWriter();
			jw.WriteObjectStart();
			jw.WritePropertyName("id");
			jw.Write(id);
			jw.WriteObjectEnd();
			return jw.ToString();
		}

		public override void FromJson(JsonData jsonData)      //反序列化
		{
			base.FromJson(jsonData);

			if (jsonData.ContainsKey("pos"))
			{
				JsonData posData = jsonData["pos"];
				// Unlike the string-based vectors in other commands, pos is read directly from
				// JSON data using JsonConverter.
				pos = JsonConverter.ParseVector3(posData);
			}
			if (jsonData.ContainsKey("target"))
			{
				target = jsonData["target"].ToString();
			}
		}
	}
}
