using System;
using System.Globalization;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Reads the engine's value types from JSON values of the forms that the page and the command
    /// files send: an array of numbers ([1, 2, 3]), an object with named components
    /// ({"x": 1, "y": 2, "z": 3}), or a string in StringConverter's form ("1,2,3"). Numbers may be
    /// written as JSON numbers or as numeric strings. Missing components read as 0 (w as 1 for a
    /// quaternion given as an object).
    /// </summary>
    public static class JsonConverter
    {
        public static Vector3 ParseVector3(JsonData jsonData)
        {
            if (jsonData == null)
            {
                return Vector3.zero;
            }
            if (jsonData.IsArray)
            {
                return new Vector3(Item(jsonData, 0), Item(jsonData, 1), Item(jsonData, 2));
            }
            if (jsonData.IsObject)
            {
                return new Vector3(Member(jsonData, "x", 0), Member(jsonData, "y", 0), Member(jsonData, "z", 0));
            }
            return StringConverter.ParseVector3(jsonData.ToString());
        }

        public static Vector2 ParseVector2(JsonData jsonData)
        {
            if (jsonData == null)
            {
                return Vector2.zero;
            }
            if (jsonData.IsArray)
            {
                return new Vector2(Item(jsonData, 0), Item(jsonData, 1));
            }
            if (jsonData.IsObject)
            {
                return new Vector2(Member(jsonData, "x", 0), Member(jsonData, "y", 0));
            }
            return StringConverter.ParseVector2(jsonData.ToString());
        }

        /// <summary>
        /// Components in the order x, y, z, w.
        /// </summary>
        public static Quaternion ParseQuaternion(JsonData jsonData)
        {
            if (jsonData == null)
            {
                return Quaternion.identity;
            }
            if (jsonData.IsArray)
            {
                return new Quaternion(Item(jsonData, 0), Item(jsonData, 1), Item(jsonData, 2), Item(jsonData, 3));
            }
            if (jsonData.IsObject)
            {
                return new Quaternion(Member(jsonData, "x", 0), Member(jsonData, "y", 0), Member(jsonData, "z", 0), Member(jsonData, "w", 1));
            }
            return StringConverter.ParseQuaternion(jsonData.ToString());
        }

        private static float Item(JsonData array, int index)
        {
            if (index >= array.Count)
            {
                return 0f;
            }
            return ToFloat(array[index]);
        }

        private static float Member(JsonData obj, string key, float fallback)
        {
            if (!obj.ContainsKey(key))
            {
                return fallback;
            }
            return ToFloat(obj[key]);
        }

        private static float ToFloat(JsonData value)
        {
            if (value == null)
            {
                return 0f;
            }
            return (float)double.Parse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
