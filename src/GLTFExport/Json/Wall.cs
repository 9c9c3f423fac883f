using System.Collections.Generic;
using UnityEngine;
using LitJson;
using Dranonor;

namespace GLTFExport.Json
{
    /// <summary>
    /// A wall between two corners, with its doors and windows as children.
    /// </summary>
    public class Wall : BaseObject
    {
        public WallCorner StartCorner;
        public WallCorner EndCorner;
        public float Height = Dranonor.Wall.DefaultHeight;
        public float Thick = Dranonor.Wall.DefaultThick;

        private List<DoorOrWindow> doorOrWins = new List<DoorOrWindow>();

        public Wall() : base()
        {
        }

        public List<DoorOrWindow> DoorOrWins
        {
            get { return doorOrWins; }
        }

        /// <summary>
        /// A wall can load only when both corner IDs ("sId", "eId") name corners already loaded.
        /// </summary>
        public static bool IsDataValid(JsonData jsonData)
        {
            if (!jsonData.Inst_Object.ContainsKey("sId") || !jsonData.Inst_Object.ContainsKey("eId"))
            {
                return false;
            }
            string sId = jsonData["sId"].ToString();
            string eId = jsonData["eId"].ToString();
            ObjectManager mgr = ObjectManager.Instance;
            return mgr.ContainObject(sId) && mgr.FindObject(sId) is WallCorner
                && mgr.ContainObject(eId) && mgr.FindObject(eId) is WallCorner;
        }

        public override void AddChild(BaseObject child)
        {
            base.AddChild(child);
            DoorOrWindow doorOrWin = child as DoorOrWindow;
            if (doorOrWin != null && !doorOrWins.Contains(doorOrWin))
            {
                doorOrWins.Add(doorOrWin);
            }
        }

        /// <summary>
        /// Reads thickness "tk" and height "ht" when present and looks up the two corners.
        /// </summary>
        public override void LoadJson(JsonData jsonData)
        {
            base.LoadJson(jsonData);
            if (jsonData.Inst_Object.ContainsKey("tk"))
            {
                Thick = float.Parse(jsonData["tk"].ToString());
            }
            if (jsonData.Inst_Object.ContainsKey("ht"))
            {
                Height = float.Parse(jsonData["ht"].ToString());
            }
            StartCorner = ObjectManager.Instance.FindObject(jsonData["sId"].ToString()) as WallCorner;
            EndCorner = ObjectManager.Instance.FindObject(jsonData["eId"].ToString()) as WallCorner;
        }

        /// <summary>
        /// The wall sits midway between its corners, which must be built first.
        /// </summary>
        public override void Build()
        {
            base.Build();
            if (StartCorner != null && EndCorner != null)
            {
                WorldPosition = (StartCorner.WorldPosition + EndCorner.WorldPosition) / 2;
            }
        }

        /// <summary>
        /// Adds both ends (floor-relative), height and thickness. The caller writes the doors and
        /// windows.
        /// </summary>
        public override void SaveJson(JsonWriter jsonWriter)
        {
            base.SaveJson(jsonWriter);
            if (StartCorner != null && EndCorner != null)
            {
                jsonWriter.WritePropertyName("start");
                StringConverter.ToJsonArray(jsonWriter, StartCorner.Position);
                jsonWriter.WritePropertyName("end");
                StringConverter.ToJsonArray(jsonWriter, EndCorner.Position);
            }
            jsonWriter.WritePropertyName("height");
            jsonWriter.Write(Height);
            jsonWriter.WritePropertyName("thick");
            jsonWriter.Write(Thick);
        }
    }
}
