using UnityEngine;
using LitJson;
using Dranonor;

namespace GallaTo
{
	/// <summary>
	/// Creates one wall between two corners. The corners are given, or made from positions: with
	/// useExistCorner set, a corner already standing at a position (within 0.01) is used, otherwise
	/// a new one is made. A wall can also be made from a memento. The wall type comes from the
	/// decorate parameter (straight or prefab wall). Wall and new corner IDs are fixed at
	/// construction, so a redo rebuilds them under the same IDs. Undo destroys the wall and the
	/// corners this command made, once no other wall uses them.
	/// </summary>
	public class CmdCreateWall : BaseCommand
	{
		public static string CmdName = "CreateWall";

		string mID;
		string mParentID;
		string mStartCornerID;
		string mEndCornerID;
		Vector3 mStartPos;
		Vector3 mEndPos;
		/// <summary>
		/// A corner is looked up or made from its position when true, used by ID when false.
		/// </summary>
		bool mStartFromPos;
		bool mEndFromPos;
		bool mUseExistCorner;
		/// <summary>
		/// Set by Execute for corners it made, so undo removes only those.
		/// </summary>
		bool mStartCreated;
		bool mEndCreated;
		WallDecorateParam mParam;
		IMemento mWallMemo;

		Wall mWall;

		public CmdCreateWall()
		{
		}

		public CmdCreateWall(string id, Dranonor.WallCorner startCorner, Dranonor.WallCorner endCorner, BaseObject parent, WallDecorateParam param)
		{
			mID = id;
			mStartCornerID = startCorner.ID;
			mEndCornerID = endCorner.ID;
			mStartPos = startCorner.Position;
			mEndPos = endCorner.Position;
			mParentID = parent.ID;
			mParam = param;
		}

		/// <summary>
		/// Recreates a wall recorded in a memento; its corners must exist when Execute runs.
		/// </summary>
		public CmdCreateWall(string id, IMemento wallMemo)
		{
			mID = id;
			mWallMemo = wallMemo;
			mParentID = wallMemo.GetParentID();
		}

		public CmdCreateWall(Vector3 startPos, Vector3 endPos, BaseObject parent, WallDecorateParam param, bool useExistCorner)
		{
			mID = ObjectManager.Instance.GenObjectID();
			mStartCornerID = ObjectManager.Instance.GenObjectID();
			mEndCornerID = ObjectManager.Instance.GenObjectID();
			mStartFromPos = true;
			mEndFromPos = true;
			mStartPos = startPos;
			mEndPos = endPos;
			mParentID = parent.ID;
			mParam = param;
			mUseExistCorner = useExistCorner;
		}

		public CmdCreateWall(Dranonor.WallCorner startCorner, Vector3 endPos, BaseObject parent, WallDecorateParam param, bool useExistCorner)
		{
			mID = ObjectManager.Instance.GenObjectID();
			mStartCornerID = startCorner.ID;
			mStartPos = startCorner.Position;
			mEndCornerID = ObjectManager.Instance.GenObjectID();
			mEndFromPos = true;
			mEndPos = endPos;
			mParentID = parent.ID;
			mParam = param;
			mUseExistCorner = useExistCorner;
		}

		public Wall GetResult()
		{
			return mWall;
		}

		/// <summary>
		/// Finds or makes the corner of one end. created reports whether a new corner was made.
		/// </summary>
		WallCorner ResolveCorner(ref string cornerID, Vector3 pos, bool fromPos, BaseObject parent, out bool created)
		{
			created = false;
			WallCorner corner = null;
			if (fromPos)
			{
				if (mUseExistCorner)
				{
					FloorPlan plan = parent as FloorPlan;
					if (plan != null)
					{
						corner = plan.GetWallCornerByPos(pos);
					}
				}
				if (corner == null)
				{
					corner = ObjectManager.Instance.FindObject<WallCorner>(cornerID);
				}
				if (corner == null)
				{
					corner = WallCorner.Create(cornerID, pos, parent);
					created = true;
				}
				cornerID = corner.ID;
			}
			else
			{
				corner = ObjectManager.Instance.FindObject<WallCorner>(cornerID);
			}
			return corner;
		}

		public override void Execute()
		{
			BaseObject parent = ObjectManager.Instance.FindObject<BaseObject>(mParentID);
			Wall wall;

			if (mWallMemo != null)
			{
				wall = ObjectManager.Instance.CreateObject(mID, parent, mWallMemo.MementoType()) as Wall;
				wall.RestoreMemento(mWallMemo);
				mStartCornerID = wall.StartCorner.ID;
				mEndCornerID = wall.EndCorner.ID;
			}
			else
			{
				bool startCreated, endCreated;
				WallCorner startCorner = ResolveCorner(ref mStartCornerID, mStartPos, mStartFromPos, parent, out startCreated);
				WallCorner endCorner = ResolveCorner(ref mEndCornerID, mEndPos, mEndFromPos, parent, out endCreated);
				mStartCreated = startCreated;
				mEndCreated = endCreated;

				wall = ObjectManager.Instance.CreateObject(mID, parent, mParam.Type) as Wall;
				wall.transform.position = parent.transform.position;
				wall.StartCorner = startCorner;
				wall.EndCorner = endCorner;
				wall.SetWallDecorateParam(mParam);
			}
			mID = wall.ID;

			// The corners rebuild all their walls, the new one included, so the joints fit.
			WallCorner sc = wall.StartCorner as WallCorner;
			WallCorner ec = wall.EndCorner as WallCorner;
			if (sc != null)
			{
				sc.ReBuildAllWalls();
			}
			else
			{
				wall.Build();
			}
			if (ec != null && ec != sc)
			{
				ec.ReBuildAllWalls();
			}

			mWall = wall;
		}

		public override void UnExecute()
		{
			Wall wall = ObjectManager.Instance.FindObject<Wall>(mID);
			WallCorner startCorner = ObjectManager.Instance.FindObject<WallCorner>(mStartCornerID);
			WallCorner endCorner = ObjectManager.Instance.FindObject<WallCorner>(mEndCornerID);

			if (wall != null)
			{
				ObjectManager.Instance.DestroyObject(wall);
			}
			UndoCorner(startCorner, mStartCreated);
			if (endCorner != startCorner)
			{
				UndoCorner(endCorner, mEndCreated);
			}
			mStartCreated = false;
			mEndCreated = false;
			mWall = null;
		}

		void UndoCorner(WallCorner corner, bool created)
		{
			if (corner == null)
			{
				return;
			}
			if (created && corner.Walls.Count == 0)
			{
				ObjectManager.Instance.DestroyObject(corner);
			}
			else if (corner.Walls.Count != 0)
			{
				corner.ReBuildAllWalls();
			}
		}

		#region serialize to json
		public override string ToJson()
		{
			JsonWriter json = new JsonWriter();
			json.WriteObjectStart();
			json.WritePropertyName("cmd"); json.Write(CmdName);
			json.WritePropertyName("id"); json.Write(mID);
			json.WritePropertyName("pID"); json.Write(mParentID);
			if (mWallMemo != null)
			{
				json.WritePropertyName("wMem"); json.WriteObjectStart(); mWallMemo.SerializeToJson(json); json.WriteObjectEnd();
			}
			else
			{
				json.WritePropertyName("sID"); json.Write(mStartCornerID);
				json.WritePropertyName("eID"); json.Write(mEndCornerID);
				json.WritePropertyName("sPos"); json.Write(StringConverter.ToString(mStartPos));
				json.WritePropertyName("ePos"); json.Write(StringConverter.ToString(mEndPos));
				json.WritePropertyName("sFP"); json.Write(mStartFromPos);
				json.WritePropertyName("eFP"); json.Write(mEndFromPos);
				json.WritePropertyName("exist"); json.Write(mUseExistCorner);
				json.WritePropertyName("param"); json.WriteObjectStart(); mParam.SerializeToJson(json); json.WriteObjectEnd();
			}
			json.WriteObjectEnd();
			return json.ToString();
		}

		public override void FromJson(JsonData jsonData)
		{
			base.FromJson(jsonData);
			mID = jsonData["id"].ToString();
			mParentID = jsonData["pID"].ToString();
			mWallMemo = null;
			mStartCreated = false;
			mEndCreated = false;
			if (jsonData.ContainsKey("wMem"))
			{
				JsonData memJson = jsonData["wMem"];
				// The memento writes its wall type as "type" (6 straight, 7 prefab).
				if (memJson.ContainsKey("type"))
				{
					mWallMemo = ObjectFactory.CreateMemento(memJson["type"].ToString());
				}
				else
				{
					mWallMemo = new Dranonor.Wall.WallMemento();
				}
				mWallMemo.DeseriallizeFromJson(memJson);
				return;
			}
			mStartCornerID = jsonData["sID"].ToString();
			mEndCornerID = jsonData["eID"].ToString();
			mStartPos = StringConverter.ParseVector3(jsonData["sPos"].ToString());
			mEndPos = StringConverter.ParseVector3(jsonData["ePos"].ToString());
			mStartFromPos = bool.Parse(jsonData["sFP"].ToString());
			mEndFromPos = bool.Parse(jsonData["eFP"].ToString());
			mUseExistCorner = bool.Parse(jsonData["exist"].ToString());

			// Any "tp" other than "StraightManualWall" is read as a prefab wall parameter, as the
			// other wall commands do.
			JsonData paramJson = jsonData["param"];
			if (paramJson["tp"].ToString().Equals("StraightManualWall"))
			{
				mParam = new StraightWallDecorateParam();
			}
			else
			{
				mParam = new PrefabWallDecorateParam();
			}
			mParam.DeseriallizeFromJson(paramJson);
		}
		#endregion
	}
}
