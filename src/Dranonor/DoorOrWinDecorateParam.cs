/*
 * Holds a door or window decoration's settings and round-trips them through LitJson.
 * SerializeToJson always writes the bundle ID and suspend percent, and writes the other flags,
 * index and size only when they differ from their defaults. DeseriallizeFromJson reads them back.
 * Non-string values are stored as their ToString text and parsed back with the matching Parse
 * call.
 */
using UnityEngine;
using LitJson;

namespace Dranonor
{
	public class DoorOrWinDecorateParam
	{
		public bool IsClosed = true;
		public int OpenDirIndex = 0;
		public string BundleID;
		public float SuspendPercent;
		public bool IsWindow = false;
		public Vector3 Size = Vector3.one;

		public DoorOrWinDecorateParam ()
		{
		}
	
		public virtual void SerializeToJson(JsonWriter jsonWriter)
		{
			//通用
			jsonWriter.WritePropertyName("type");
			// The type tag is not read back by DeseriallizeFromJson.
			jsonWriter.Write(ObjectFactory.CLSID_DOORORWINDOW);
			jsonWriter.WritePropertyName("bID");	
			jsonWriter.Write(BundleID);
			// Since the default is true, this key only ever holds "False", which bool.Parse reads
			// back.
			if (!IsClosed) {
				jsonWriter.WritePropertyName ("closed");	
				jsonWriter.Write (IsClosed.ToString ());
			}
			if (IsWindow) {
				jsonWriter.WritePropertyName ("isWin");	
				jsonWriter.Write (IsWindow.ToString ());
			}

			// Size is written only when it is not (1,1,1).
			if(Size != Vector3.one){
				jsonWriter.WritePropertyName("sz");	
				jsonWriter.Write(StringConverter.ToString(Size));
			}

			jsonWriter.WritePropertyName("susPer");	
			jsonWriter.Write(SuspendPercent.ToString());

			if (OpenDirIndex != 0) {
				jsonWriter.WritePropertyName ("dirIdx");	
				jsonWriter.Write (OpenDirIndex.ToString ());
			}

		}

		public virtual void DeseriallizeFromJson(JsonData json)
		{
			// The writer omits closed, isWin, dirIdx and sz when they hold their defaults, so those
			// fields are reset here first, and a missing key reads back as the default.
			IsClosed = true;
			OpenDirIndex = 0;
			IsWindow = false;
			Size = Vector3.one;

			BundleID = json["bID"].ToString();
		
			SuspendPercent = float.Parse(json["susPer"].ToString());

			//通用

			if (json.ContainsKey ("closed")) {
				IsClosed = bool.Parse(json["closed"].ToString());
			}

			if (json.ContainsKey ("isWin")) {
				IsWindow = bool.Parse(json["isWin"].ToString());
			}

			if (json.ContainsKey ("dirIdx")) {
				OpenDirIndex = int.Parse(json["dirIdx"].ToString());
			}

			if(json.ContainsKey("sz")){
				// The text must be in the form StringConverter.ToString produces for a Vector3
				// when writing.
				Size = StringConverter.ParseVector3(json["sz"].ToString());
			}
		}
	}
}
