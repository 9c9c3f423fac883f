using System;
using System.Collections.Generic;
using System.Globalization;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Text forms of the engine's value types as the scene files and commands hold them: the
    /// components joined by commas, with no brackets or spaces, for example "1.5,0,-2" for a
    /// Vector3, "0,0,0,1" for a Quaternion (x, y, z, w) and "1,0.5,0,1" for a Color (r, g, b, a).
    /// Numbers use the invariant culture and the shortest form that reads back to the same float,
    /// so ToString followed by the matching Parse gives the value back unchanged.
    /// The parsers also accept the engine's own ToString form, "(1.0, 2.0, 3.0)", brackets, and
    /// components separated by spaces instead of commas;
    /// missing trailing components read as 0 (a Color's alpha as 1), and an empty text gives the
    /// zero value (the identity for a Quaternion).
    /// </summary>
    public static class StringConverter
    {
        private const char Separator = ',';

        #region ToString

        public static string ToString(Vector2 v)
        {
            return Join(null, v.x, v.y);
        }

        public static string ToString(Vector3 v)
        {
            return Join(null, v.x, v.y, v.z);
        }

        public static string ToString(Vector4 v)
        {
            return Join(null, v.x, v.y, v.z, v.w);
        }

        public static string ToString(Quaternion q)
        {
            return Join(null, q.x, q.y, q.z, q.w);
        }

        public static string ToString(Color c)
        {
            return Join(null, c.r, c.g, c.b, c.a);
        }

        public static string ToString(Color c, string format)
        {
            return Join(format, c.r, c.g, c.b, c.a);
        }

        public static string ToString(DVector3 v)
        {
            return v.x.ToString("R", CultureInfo.InvariantCulture) + Separator
                + v.y.ToString("R", CultureInfo.InvariantCulture) + Separator
                + v.z.ToString("R", CultureInfo.InvariantCulture);
        }

        private static string Join(string format, params float[] values)
        {
            string[] parts = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                parts[i] = string.IsNullOrEmpty(format)
                    ? values[i].ToString(CultureInfo.InvariantCulture)
                    : values[i].ToString(format, CultureInfo.InvariantCulture);
            }
            return string.Join(Separator.ToString(), parts);
        }

        #endregion

        #region Parse

        public static Vector2 ParseVector2(string s)
        {
            double[] v = ParseNumbers(s, 2, 0);
            return new Vector2((float)v[0], (float)v[1]);
        }

        public static Vector3 ParseVector3(string s)
        {
            double[] v = ParseNumbers(s, 3, 0);
            return new Vector3((float)v[0], (float)v[1], (float)v[2]);
        }

        public static Vector4 ParseVector4(string s)
        {
            double[] v = ParseNumbers(s, 4, 0);
            return new Vector4((float)v[0], (float)v[1], (float)v[2], (float)v[3]);
        }

        public static DVector3 ParseDVector3(string s)
        {
            double[] v = ParseNumbers(s, 3, 0);
            return new DVector3(v[0], v[1], v[2]);
        }

        /// <summary>
        /// Four components are x, y, z and w. An empty text gives the identity.
        /// </summary>
        public static Quaternion ParseQuaternion(string s)
        {
            if (IsBlank(s))
            {
                return Quaternion.identity;
            }
            double[] v = ParseNumbers(s, 4, 0);
            return new Quaternion((float)v[0], (float)v[1], (float)v[2], (float)v[3]);
        }

        /// <summary>
        /// Reads "r,g,b" or "r,g,b,a" with components from 0 to 1 (alpha 1 when left out), or an
        /// HTML form "#RRGGBB" / "#RRGGBBAA".
        /// </summary>
        public static Color ParseColor(string s)
        {
            if (IsBlank(s))
            {
                return new Color(0, 0, 0, 0);
            }
            string t = s.Trim();
            if (t.StartsWith("#"))
            {
                return ParseHtmlColor(t.Substring(1));
            }
            double[] v = ParseNumbers(t, 4, 1);
            return new Color((float)v[0], (float)v[1], (float)v[2], (float)v[3]);
        }

        private static Color ParseHtmlColor(string hex)
        {
            if (hex.Length != 6 && hex.Length != 8)
            {
                throw new FormatException("not a color: #" + hex);
            }
            float[] c = new float[] { 0, 0, 0, 1 };
            for (int i = 0; i < hex.Length / 2; i++)
            {
                c[i] = int.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture) / 255f;
            }
            return new Color(c[0], c[1], c[2], c[3]);
        }

        private static bool IsBlank(string s)
        {
            return s == null || s.Trim().Trim('(', ')', '[', ']', '"').Trim().Length == 0;
        }

        /// <summary>
        /// Splits on commas after dropping surrounding brackets and quotes. Components past count
        /// are ignored; missing ones take the value given for their place (fill for the last
        /// component, 0 for the others).
        /// </summary>
        private static double[] ParseNumbers(string s, int count, double lastFill)
        {
            double[] result = new double[count];
            result[count - 1] = lastFill;
            if (IsBlank(s))
            {
                return result;
            }
            string t = s.Trim().Trim('"').Trim().TrimStart('(', '[').TrimEnd(')', ']');
            // Comma-separated as written; text without commas may use spaces between components.
            string[] parts = t.IndexOf(Separator) >= 0
                ? t.Split(Separator)
                : t.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length && i < count; i++)
            {
                string p = parts[i].Trim();
                if (p.Length == 0)
                {
                    continue;
                }
                result[i] = double.Parse(p, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            return result;
        }

        #endregion

        #region Json

        /// <summary>
        /// Writes the vector as a JSON array of numbers, [x, y, z].
        /// </summary>
        public static void ToJsonArray(JsonWriter jsonWriter, Vector3 v)
        {
            jsonWriter.WriteArrayStart();
            jsonWriter.Write(ToDouble(v.x));
            jsonWriter.Write(ToDouble(v.y));
            jsonWriter.Write(ToDouble(v.z));
            jsonWriter.WriteArrayEnd();
        }

        /// <summary>
        /// Writes the rotation as a JSON array of numbers, [x, y, z, w].
        /// </summary>
        public static void ToJsonArray(JsonWriter jsonWriter, Quaternion q)
        {
            jsonWriter.WriteArrayStart();
            jsonWriter.Write(ToDouble(q.x));
            jsonWriter.Write(ToDouble(q.y));
            jsonWriter.Write(ToDouble(q.z));
            jsonWriter.Write(ToDouble(q.w));
            jsonWriter.WriteArrayEnd();
        }

        /// <summary>
        /// Writes the points as a JSON array of strings in ToString's form.
        /// </summary>
        public static void ToJsonArray(JsonWriter jsonWriter, IList<Vector3> points)
        {
            jsonWriter.WriteArrayStart();
            for (int i = 0; i < points.Count; i++)
            {
                jsonWriter.Write(ToString(points[i]));
            }
            jsonWriter.WriteArrayEnd();
        }

        /// <summary>
        /// Reads an array of points written by ToJsonArray.
        /// </summary>
        public static List<Vector3> ParseVector3List(JsonData array)
        {
            List<Vector3> points = new List<Vector3>();
            for (int i = 0; i < array.Count; i++)
            {
                points.Add(ParseVector3(array[i].ToString()));
            }
            return points;
        }

        /// <summary>
        /// The float's shortest text read as a double, so 0.1f is written as 0.1 and not as
        /// 0.100000001490116.
        /// </summary>
        private static double ToDouble(float f)
        {
            return double.Parse(f.ToString(CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
