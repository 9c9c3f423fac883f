using System;
using LitJson;
using UnityEngine;

namespace GallaTo.Export
{
    /// <summary>
    /// Number formatting shared by the export classes: coordinates are written to the export file
    /// rounded to Decimals places (millimetres for metres).
    /// </summary>
    public static class Util
    {
        public const int Decimals = 3;

        /// <summary>
        /// f rounded to Decimals places, as the JSON number that the export writes.
        /// Example: 1.23456 gives 1.235.
        /// </summary>
        public static double GetfloatFixedTo(float f)
        {
            return Math.Round((double)f, Decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// [x, y, z], each rounded by GetfloatFixedTo.
        /// </summary>
        public static JsonData ChangeVector3ToListF(Vector3 v)
        {
            JsonData list = new JsonData();
            list.SetJsonType(JsonType.Array);
            list.Add(GetfloatFixedTo(v.x));
            list.Add(GetfloatFixedTo(v.y));
            list.Add(GetfloatFixedTo(v.z));
            return list;
        }
    }
}
