using System.Globalization;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// The settings of a loft (route, pipe, leak line) that its menus change together: colour,
    /// texture bundle and section radius.
    /// </summary>
    public class LoftDecorateParam
    {
        public Color Color = Color.white;
        public string TexBundleID;
        public float SectionRadius = 0.5f;

        /// <summary>
        /// Writes into an object the caller has opened: "col", "texID" (left out without a
        /// texture) and "r".
        /// </summary>
        public void SerializeToJson(JsonWriter jsonWriter)
        {
            jsonWriter.WritePropertyName("col");
            jsonWriter.Write(StringConverter.ToString(Color));
            if (!string.IsNullOrEmpty(TexBundleID))
            {
                jsonWriter.WritePropertyName("texID");
                jsonWriter.Write(TexBundleID);
            }
            jsonWriter.WritePropertyName("r");
            jsonWriter.Write(SectionRadius.ToString(CultureInfo.InvariantCulture));
        }

        public void DeseriallizeFromJson(JsonData jsonData)
        {
            if (jsonData.ContainsKey("col"))
            {
                Color = StringConverter.ParseColor(jsonData["col"].ToString());
            }
            TexBundleID = jsonData.ContainsKey("texID") ? jsonData["texID"].ToString() : null;
            if (jsonData.ContainsKey("r"))
            {
                SectionRadius = float.Parse(jsonData["r"].ToString(), CultureInfo.InvariantCulture);
            }
        }
    }
}
