using System.Collections.Generic;
using UnityEngine;
using LitJson;
using Dranonor;

namespace GallaTo
{
	/// <summary>
	/// Moves one corner by an offset and rebuilds the corner, its walls and the corners at their
	/// other ends. Undo moves it back by the same offset. Callers that have already moved the
	/// corner while dragging push this command instead of executing it. Doors and windows that no
	/// longer fit are left to the caller.
	/// </summary>
	public class CmdMoveWallCorner : BaseCommand
	{
		public static string CmdName = "MoveWallCorner";

		private string mCornerID;
		private Vector3 mOffset;

		public CmdMoveWallCorner()
		{
		}

		public CmdMoveWallCorner(Dranonor.WallCorner corner, Vector3 offset)
		{
			mCornerID = corner.ID;
			mOffset = offset;
		}

		private void Move(Vector3 offset)
		{
			WallCorner corner = ObjectManager.Instance.FindObject<WallCorner>(mCornerID);
			if (corner == null)
			{
				return;
			}
			corner.Position = corner.Position + offset;

			// The corner and its walls first, then each neighbour corner with its own walls, so
			// every joint touching a moved wall is rebuilt.
			corner.ReBuildAllWalls();
			List<Dranonor.WallCorner> neighbours = new List<Dranonor.WallCorner>();
			List<Wall> walls = new List<Wall>(corner.Walls);
			for (int i = 0; i < walls.Count; i++)
			{
				Dranonor.WallCorner other = walls[i].GetAnothorCorner(corner);
				if (other != null && other != corner && !neighbours.Contains(other))
				{
					neighbours.Add(other);
					other.ReBuildAllWalls();
				}
			}
		}

		public override void Execute()
		{
			Move(mOffset);
		}

		public override void UnExecute()
		{
			Move(-mOffset);
		}

		public override string ToJson()
		{
			JsonWriter json = new JsonWriter();
			json.WriteObjectStart();
			json.WritePropertyName("cmd"); json.Write(CmdName);
			json.WritePropertyName("id"); json.Write(mCornerID);
			json.WritePropertyName("offset"); json.Write(StringConverter.ToString(mOffset));
			json.WriteObjectEnd();
			return json.ToString();
		}

		public override void FromJson(JsonData jsonData)
		{
			base.FromJson(jsonData);
			mCornerID = jsonData["id"].ToString();
			mOffset = StringConverter.ParseVector3(jsonData["offset"].ToString());
		}
	}
}
