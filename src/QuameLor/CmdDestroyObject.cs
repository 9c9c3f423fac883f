/*
 * Undoable command that destroys objects and can rebuild one of them from a memento. The
 * BaseObject constructor records the id, the parent id and a memento before Execute runs, and
 * ToJson and FromJson carry those values. UnExecute uses them to recreate the object under its
 * parent, restore its state, build it and register it again by UserID.
 */
using System.Collections.Generic;
using LitJson;
using Dranonor;

namespace QuameLor
{
	public class CmdDestroyObject : ObjectCommand
	{
		public static string CmdName = "DestroyObject";

		private string parentId;

		private IMemento mem;

		public CmdDestroyObject()
		{
		}

		public CmdDestroyObject(BaseObject bo)
		{
			id = bo.ID;
			parentId = bo.ParentObject.ID;
			mem = bo.CreateMemento();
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
				ObjectManager.Instance.DestroyObject(list[i].ID);
				// After the loop, id holds the ID of the last object destroyed.
				id = list[i].ID;
			}
		}

		public override void UnExecute()
		{
			string objectType = mem.MementoType();
			BaseObject parentObject = ObjectManager.Instance.FindObject(parentId);
			// The memento's type names the kind of object to recreate, and the object gets its old
			// id back.
			BaseObject baseObject = ObjectManager.Instance.CreateObject(id, parentObject, objectType);
			baseObject.RestoreMemento(mem);
			baseObject.Build();
			// Only objects that have a UserID are added back to UserObjectManager.
			if (!string.IsNullOrEmpty(baseObject.UserID))
			{
				UserObjectManager.Instance.AddObject(baseObject);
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
			jsonWriter.WritePropertyName("pID");
			jsonWriter.Write(parentId);
			jsonWriter.WritePropertyName("mem");
			jsonWriter.WriteObjectStart();
			mem.SerializeToJson(jsonWriter);
			jsonWriter.WriteObjectEnd();
			jsonWriter.WriteObjectEnd();
			return jsonWriter.ToString();
		}

		public override void FromJson(JsonData jsonData)
		{
			base.FromJson(jsonData);
			if (jsonData.ContainsKey("pID"))
			{
				parentId = jsonData["pID"].ToString();
			}
			// The memento's "type" (its class id) picks the memento class before its data is read.
			if (jsonData.ContainsKey("mem"))
			{
				mem = GallaTo.ObjectFactory.CreateMemento(jsonData["mem"]["type"].ToString());
				mem.DeseriallizeFromJson(jsonData["mem"]);
			}
		}
	}
}
