/*
 * Records the building's ID and two absolute angles; Execute applies the new angle and UnExecute
 * the old one, each through a fresh lookup by ID, and ToJson and FromJson carry the same three
 * fields so the command can be rebuilt from text.
 */
using LitJson;
using Dranonor;

namespace GallaTo
{
	/// <summary>
	/// Turns a building to an absolute angle about the up axis (Building.RotateY). Undo turns it
	/// back to the angle it had.
	/// </summary>
	public class CmdBuildingRotation : BaseCommand
	{
		public static string CmdName = "BuildingRotation";

		private string mID;
		private float mOldAngle;
		private float mNewAngle;

		public CmdBuildingRotation()
		{
		}

		public CmdBuildingRotation(Dranonor.Building building, float oldAngle, float newAngle)
		{
			mID = building.ID;
			mOldAngle = oldAngle;
			mNewAngle = newAngle;
		}

		/// <summary>
		/// The building is found by ID on every call rather than held, so a building recreated
		/// under the same ID is still reached; when none is found the call does nothing.
		/// </summary>
		private void Rotate(float angle)
		{
			Dranonor.Building building = ObjectManager.Instance.FindObject<Dranonor.Building>(mID);
			if (building != null)
			{
				building.RotateY(angle);
			}
		}

		public override void Execute()
		{
			Rotate(mNewAngle);
		}

		public override void UnExecute()
		{
			Rotate(mOldAngle);
		}

		public override string ToJson()
		{
			JsonWriter json = new JsonWriter();
			json.WriteObjectStart();
			json.WritePropertyName("cmd"); json.Write(CmdName);
			json.WritePropertyName("id"); json.Write(mID);
			// Angles go out as invariant-culture strings, so 90.5 is written "90.5" whatever the
			// local decimal separator; FromJson reads them back through CommandJson.ParseFloat.
			json.WritePropertyName("oAng"); json.Write(mOldAngle.ToString(System.Globalization.CultureInfo.InvariantCulture));
			json.WritePropertyName("nAng"); json.Write(mNewAngle.ToString(System.Globalization.CultureInfo.InvariantCulture));
			json.WriteObjectEnd();
			return json.ToString();
		}

		public override void FromJson(JsonData jsonData)
		{
			base.FromJson(jsonData);
			mID = jsonData["id"].ToString();
			mOldAngle = CommandJson.ParseFloat(jsonData["oAng"]);
			mNewAngle = CommandJson.ParseFloat(jsonData["nAng"]);
		}
	}
}
