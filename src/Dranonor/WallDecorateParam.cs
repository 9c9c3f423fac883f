using System;
using System.Globalization;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// The settings a wall hands out with GetDecorateParam and takes with SetWallDecorateParam:
    /// what kind of wall it is, its height and thickness and whether it is shown. Undo records
    /// keep one and write it to JSON.
    /// </summary>
    [Serializable]
    public class WallDecorateParam
    {
        /// <summary>
        /// Class name of the wall the settings belong to, for example "StraightManualWall".
        /// </summary>
        public string Type;
        public bool ShowStatus = true;
        public float Height = Wall.DefaultHeight;
        public float Thick = Wall.DefaultThick;
        /// <summary>
        /// Whether the wall is pinned on top, as WallProp's row shows it. No wall of the program
        /// keeps such a setting, so a param a wall hands out has it false and setting it changes
        /// nothing.
        /// </summary>
        public bool IsAlwaysOnTop;

        /// <summary>
        /// Writes the settings into an object the caller has opened: "tp", "ht", "tk", "show".
        /// </summary>
        public virtual void SerializeToJson(JsonWriter jsonWriter)
        {
            jsonWriter.WritePropertyName("tp");
            jsonWriter.Write(Type ?? string.Empty);
            jsonWriter.WritePropertyName("ht");
            jsonWriter.Write(Height.ToString(CultureInfo.InvariantCulture));
            jsonWriter.WritePropertyName("tk");
            jsonWriter.Write(Thick.ToString(CultureInfo.InvariantCulture));
            jsonWriter.WritePropertyName("show");
            jsonWriter.Write(ShowStatus.ToString());
        }

        /// <summary>
        /// Reads what SerializeToJson wrote; absent keys keep the current values.
        /// </summary>
        public virtual void DeseriallizeFromJson(JsonData jsonData)
        {
            if (jsonData.ContainsKey("tp"))
            {
                Type = jsonData["tp"].ToString();
            }
            if (jsonData.ContainsKey("ht"))
            {
                Height = float.Parse(jsonData["ht"].ToString(), CultureInfo.InvariantCulture);
            }
            if (jsonData.ContainsKey("tk"))
            {
                Thick = float.Parse(jsonData["tk"].ToString(), CultureInfo.InvariantCulture);
            }
            if (jsonData.ContainsKey("show"))
            {
                ShowStatus = bool.Parse(jsonData["show"].ToString());
            }
        }
    }

    /// <summary>
    /// Settings of a straight wall: the textures of its two faces and its edge, how often they
    /// repeat along and up the wall, the shift of its top (for a slanted wall) and its shadows.
    /// </summary>
    [Serializable]
    public class StraightWallDecorateParam : WallDecorateParam
    {
        public bool UseShadow;
        public bool EnableRightShadow;
        public bool EnableLeftShadow;
        public Vector3 LocalTopOffSet;
        public string RightTexBundleID = StraightManualWall.DefaultWallBundleID;
        public string LeftTexBundleID = StraightManualWall.DefaultWallBundleID;
        public string EdgeTexBundleID = StraightManualWall.DefaultWallEdgeBundleID;
        public float[] UVMultiple = new float[] { 1f, 1f };

        public StraightWallDecorateParam()
        {
            Type = "StraightManualWall";
        }

        public override void SerializeToJson(JsonWriter jsonWriter)
        {
            base.SerializeToJson(jsonWriter);
            jsonWriter.WritePropertyName("rBID");
            jsonWriter.Write(RightTexBundleID ?? string.Empty);
            jsonWriter.WritePropertyName("lBID");
            jsonWriter.Write(LeftTexBundleID ?? string.Empty);
            jsonWriter.WritePropertyName("eBID");
            jsonWriter.Write(EdgeTexBundleID ?? string.Empty);
            jsonWriter.WritePropertyName("uvMul");
            jsonWriter.WriteArrayStart();
            for (int i = 0; i < UVMultiple.Length; i++)
            {
                jsonWriter.Write(UVMultiple[i].ToString(CultureInfo.InvariantCulture));
            }
            jsonWriter.WriteArrayEnd();
            jsonWriter.WritePropertyName("tpOS");
            jsonWriter.Write(StringConverter.ToString(LocalTopOffSet));
            jsonWriter.WritePropertyName("shadow");
            jsonWriter.Write(UseShadow.ToString());
            jsonWriter.WritePropertyName("rShadow");
            jsonWriter.Write(EnableRightShadow.ToString());
            jsonWriter.WritePropertyName("lShadow");
            jsonWriter.Write(EnableLeftShadow.ToString());
        }

        public override void DeseriallizeFromJson(JsonData jsonData)
        {
            base.DeseriallizeFromJson(jsonData);
            if (jsonData.ContainsKey("rBID"))
            {
                RightTexBundleID = jsonData["rBID"].ToString();
            }
            if (jsonData.ContainsKey("lBID"))
            {
                LeftTexBundleID = jsonData["lBID"].ToString();
            }
            if (jsonData.ContainsKey("eBID"))
            {
                EdgeTexBundleID = jsonData["eBID"].ToString();
            }
            if (jsonData.ContainsKey("uvMul"))
            {
                JsonData uv = jsonData["uvMul"];
                UVMultiple = new float[uv.Count];
                for (int i = 0; i < uv.Count; i++)
                {
                    UVMultiple[i] = float.Parse(uv[i].ToString(), CultureInfo.InvariantCulture);
                }
            }
            if (jsonData.ContainsKey("tpOS"))
            {
                LocalTopOffSet = StringConverter.ParseVector3(jsonData["tpOS"].ToString());
            }
            if (jsonData.ContainsKey("shadow"))
            {
                UseShadow = bool.Parse(jsonData["shadow"].ToString());
            }
            if (jsonData.ContainsKey("rShadow"))
            {
                EnableRightShadow = bool.Parse(jsonData["rShadow"].ToString());
            }
            if (jsonData.ContainsKey("lShadow"))
            {
                EnableLeftShadow = bool.Parse(jsonData["lShadow"].ToString());
            }
        }
    }

    /// <summary>
    /// Settings of a wall made of a repeated model: the model's bundle and the wall's height and
    /// thickness as ratios of the model's size. A Height or Thick of -1 means "use the ratio".
    /// </summary>
    [Serializable]
    public class PrefabWallDecorateParam : WallDecorateParam
    {
        public string PrefabBundleID;
        public float HeightRatio = 1f;
        public float ThickRatio = 1f;

        public PrefabWallDecorateParam()
        {
            Type = "PrefabWall";
            Height = -1;
            Thick = -1;
        }

        public override void SerializeToJson(JsonWriter jsonWriter)
        {
            base.SerializeToJson(jsonWriter);
            jsonWriter.WritePropertyName("bID");
            jsonWriter.Write(PrefabBundleID ?? string.Empty);
            jsonWriter.WritePropertyName("hR");
            jsonWriter.Write(HeightRatio.ToString(CultureInfo.InvariantCulture));
            jsonWriter.WritePropertyName("tR");
            jsonWriter.Write(ThickRatio.ToString(CultureInfo.InvariantCulture));
        }

        public override void DeseriallizeFromJson(JsonData jsonData)
        {
            base.DeseriallizeFromJson(jsonData);
            if (jsonData.ContainsKey("bID"))
            {
                PrefabBundleID = jsonData["bID"].ToString();
            }
            if (jsonData.ContainsKey("hR"))
            {
                HeightRatio = float.Parse(jsonData["hR"].ToString(), CultureInfo.InvariantCulture);
            }
            if (jsonData.ContainsKey("tR"))
            {
                ThickRatio = float.Parse(jsonData["tR"].ToString(), CultureInfo.InvariantCulture);
            }
        }
    }
}
