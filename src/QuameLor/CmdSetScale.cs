/*
 * Command that sets the local scale of each object found to the vector in the "scale" key, or to
 * one on every axis when that key is absent.
 */
using System.Collections.Generic;
using LitJson;
using Dranonor;
using UnityEngine;

namespace QuameLor
{
	public class CmdSetScale : ObjectCommand
	{
		private List<string> childNameList = new List<string>();

		private Vector3 scale = Vector3.one;

		public CmdSetScale()
		{
		}

		public override void Execute()
		{
			List<BaseObject> list = FindObjects();
			ObjectManager instance = ObjectManager.Instance;
			int i = 0;
			for (int count = list.Count; i < count; i++)
			{
				BaseObject baseObject = list[i];
				// This is local scale, so the object's size in the world also depends on its
				// parent's scale.
				baseObject.transform.localScale = scale;
			}
		}

		public override void UnExecute()
		{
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
			if (jsonData.ContainsKey("scale"))
			{
				JsonData jsonData2 = jsonData["scale"];
				scale = JsonConverter.ParseVector3(jsonData2);
			}
		}
	}
}
