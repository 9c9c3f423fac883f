using System.Globalization;
using LitJson;

namespace Dranonor
{
    /// <summary>
    /// Reads entries of a command's JSON. With Read a missing key leaves the value as it was, and
    /// text that does not parse gives false or 0, as bool.TryParse and float.TryParse do. Numbers
    /// use the invariant culture.
    /// </summary>
    public static class CommandJson
    {
        /// <summary>
        /// The entry as text, string.Empty when the key is missing.
        /// </summary>
        public static string GetString(JsonData jsonData, string key)
        {
            return jsonData.ContainsKey(key) ? jsonData[key].ToString() : string.Empty;
        }

        public static void Read(JsonData jsonData, string key, ref bool value)
        {
            if (jsonData.ContainsKey(key))
            {
                bool.TryParse(jsonData[key].ToString(), out value);
            }
        }

        public static void Read(JsonData jsonData, string key, ref float value)
        {
            if (jsonData.ContainsKey(key))
            {
                float.TryParse(jsonData[key].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            }
        }

        /// <summary>
        /// Throws on text that is not a number.
        /// </summary>
        public static float ParseFloat(JsonData value)
        {
            return float.Parse(value.ToString(), CultureInfo.InvariantCulture);
        }
    }
}
