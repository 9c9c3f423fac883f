/*
 * The constructor fixes everything the facade needs: a newly generated ID, the bundle, the
 * parent's ID and a local position, rotation and scale. Execute finds the parent, creates the
 * facade through ObjectManager, applies those values and fires PLACEMENT_CREATED. UnExecute fires
 * PLACEMENT_DELETE and then destroys the facade. ToJson and FromJson carry the same fields, so a
 * command rebuilt from text makes the same facade.
 */
using UnityEngine;
using LitJson;
using Dranonor;

namespace GallaTo
{
	/// <summary>
	/// Creates a facade from a bundle on a building (or on the world when there is no building),
	/// at a position relative to it. The id is fixed at construction, so a redo makes the facade
	/// again under the same id. Undo destroys it.
	/// </summary>
	public class CmdCreateFacade : BaseCommand
	{
		public static string CmdName = "CreateFacade";

		private string mID;
		private string mBundleID;
		private string mParentID;
		private Vector3 mPos;
		private Quaternion mRot;
		private Vector3 mScl;

		private Dranonor.Facade mResult;

		public CmdCreateFacade()
		{
		}

		public CmdCreateFacade(string bundleId, Vector3 pos, Quaternion rot, Vector3 scl, BaseObject parent)
		{
			mID = ObjectManager.Instance.GenObjectID();
			mBundleID = bundleId;
			mPos = pos;
			mRot = rot;
			mScl = scl;
			// A null parent falls back to World.current. Only its ID is kept, so Execute finds the
			// parent again by lookup.
			if (parent == null)
			{
				parent = World.current;
			}
			mParentID = parent.ID;
		}

		public Dranonor.Facade GetResult()
		{
			return mResult;
		}

		public override void Execute()
		{
			BaseObject parent = ObjectManager.Instance.FindObject<BaseObject>(mParentID);
			Dranonor.Facade facade = ObjectManager.Instance.CreateObject<Dranonor.Facade>(mID, parent);
			// Takes back the ID the created facade actually has, so UnExecute and ToJson refer to
			// that object.
			mID = facade.ID;
			facade.BuildParam(Placement.DefaultName, mBundleID, mPos, mRot, mScl);
			mResult = facade;
			// The event fires after BuildParam, so listeners receive a facade whose bundle and
			// transform are already set.
			CommandEventManager.Instance.FireEvent(CommandEventType.PLACEMENT_CREATED, facade);
		}

		public override void UnExecute()
		{
			Dranonor.Facade facade = ObjectManager.Instance.FindObject<Dranonor.Facade>(mID);
			if (facade != null)
			{
				// Deletion is announced before DestroyObject, so listeners still get the object.
				CommandEventManager.Instance.FireEvent(CommandEventType.PLACEMENT_DELETE, facade);
				ObjectManager.Instance.DestroyObject(facade);
			}
			// Cleared even when no facade was found, so GetResult returns null after any undo.
			mResult = null;
		}

		public override string ToJson()
		{
			JsonWriter json = new JsonWriter();
			json.WriteObjectStart();
			json.WritePropertyName("cmd"); json.Write(CmdName);
			json.WritePropertyName("id"); json.Write(mID);
			json.WritePropertyName("bID"); json.Write(mBundleID);
			json.WritePropertyName("pID"); json.Write(mParentID);
			// Position, rotation and scale are stored as StringConverter strings; FromJson parses
			// them back with ParseVector3 and ParseQuaternion.
			json.WritePropertyName("pos"); json.Write(StringConverter.ToString(mPos));
			json.WritePropertyName("rot"); json.Write(StringConverter.ToString(mRot));
			json.WritePropertyName("scl"); json.Write(StringConverter.ToString(mScl));
			json.WriteObjectEnd();
			return json.ToString();
		}

		public override void FromJson(JsonData jsonData)
		{
			base.FromJson(jsonData);
			mID = jsonData["id"].ToString();
			mBundleID = jsonData["bID"].ToString();
			mParentID = jsonData["pID"].ToString();
			mPos = StringConverter.ParseVector3(jsonData["pos"].ToString());
			mRot = StringConverter.ParseQuaternion(jsonData["rot"].ToString());
			mScl = StringConverter.ParseVector3(jsonData["scl"].ToString());
		}
	}
}
