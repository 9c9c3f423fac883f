/*
 * Keeps two snapshots of the same five surface settings and switches between them. Apply looks up
 * the floor by id, writes one snapshot through ApplyTiles and then rebuilds the room if there is
 * one. The constructor must run after the surface already holds the edited values, because those
 * are taken as the new snapshot. ToJson writes every value under keys prefixed "o" or "n". Vectors
 * become strings through StringConverter, and floats are written with the invariant culture.
 * FromJson reads all of them back.
 */
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Records an edit of a floor-like surface (floor, ceiling, hung ceiling or roof): tile size,
    /// tile offset, height, tile angle and shown state. The menus change the surface while the
    /// user types and push this command afterwards with the values from before, so the
    /// constructor reads the current values as the new ones. Execute applies the new values, undo
    /// the old ones; the room is rebuilt either way.
    /// </summary>
    public class CmdFloorParam : BaseCommand
    {
        public static string CmdName = "FloorParam";

        /// <summary>
        /// The floor is kept as an id and resolved again on every Execute and UnExecute.
        /// </summary>
        private string floorId;

        private Vector2 oldGridSize;
        private Vector2 oldGridOffset;
        private float oldHeight;
        private float oldRotAngle;
        private bool oldShow;

        private Vector2 newGridSize;
        private Vector2 newGridOffset;
        private float newHeight;
        private float newRotAngle;
        private bool newShow;

        public CmdFloorParam()
        {
        }

        /// <summary>
        /// For example, if the user changes the tile size from (1,1) to (0.5,0.5), the menu has
        /// already set BlockSize to (0.5,0.5) and passes (1,1) here. The constructor stores
        /// (0.5,0.5) as the new size, undo writes (1,1) back and redo writes (0.5,0.5) again. The
        /// oldAboveHeight argument is paired with floor.Height.
        /// </summary>
        public CmdFloorParam(Floor floor, Vector2 oldGridSize, Vector2 oldGridOffset, float oldAboveHeight, float oldRotAngle, bool oldShow)
        {
            floorId = floor.ID;

            this.oldGridSize = oldGridSize;
            this.oldGridOffset = oldGridOffset;
            this.oldHeight = oldAboveHeight;
            this.oldRotAngle = oldRotAngle;
            this.oldShow = oldShow;

            newGridSize = floor.BlockSize;
            newGridOffset = floor.BlockOffset;
            newHeight = floor.Height;
            newRotAngle = floor.BlockAngle;
            newShow = floor.StateShow;
        }

        /// <summary>
        /// Sets the tile settings and shown state of a surface; its room is not rebuilt.
        /// </summary>
        internal static void ApplyTiles(Floor floor, Vector2 gridSize, Vector2 gridOffset, float height, float rotAngle, bool show)
        {
            floor.BlockSize = gridSize;
            floor.BlockOffset = gridOffset;
            floor.Height = height;
            floor.BlockAngle = rotAngle;
            // StateShow is assigned only when it differs, so its setter runs only on a real change
            // of the shown state.
            if (floor.StateShow != show)
            {
                floor.StateShow = show;
            }
        }

        private void Apply(Vector2 gridSize, Vector2 gridOffset, float height, float rotAngle, bool show)
        {
            Floor floor = ObjectManager.Instance.FindObject<Floor>(floorId);
            if (floor == null)
            {
                return;
            }
            // Without a room nothing is rebuilt here; only the property setters on the surface
            // run.
            ApplyTiles(floor, gridSize, gridOffset, height, rotAngle, show);
            Room room = floor.GetRoom();
            if (room != null)
            {
                room.Build();
            }
        }

        public override void Execute()
        {
            Apply(newGridSize, newGridOffset, newHeight, newRotAngle, newShow);
        }

        public override void UnExecute()
        {
            Apply(oldGridSize, oldGridOffset, oldHeight, oldRotAngle, oldShow);
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("cmd");
            writer.Write(CmdName);
            writer.WritePropertyName("id");
            writer.Write(floorId);
            writer.WritePropertyName("oSize");
            writer.Write(StringConverter.ToString(oldGridSize));
            writer.WritePropertyName("oOffset");
            writer.Write(StringConverter.ToString(oldGridOffset));
            writer.WritePropertyName("oHeight");
            // The invariant culture keeps a dot as the decimal separator whatever the machine's
            // locale, so 2.5 is written as "2.5" and not "2,5".
            writer.Write(oldHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WritePropertyName("oAngle");
            writer.Write(oldRotAngle.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WritePropertyName("oShow");
            // The shown state is written as a JSON boolean. FromJson reads its text with
            // bool.Parse, which accepts either letter case.
            writer.Write(oldShow);
            writer.WritePropertyName("nSize");
            writer.Write(StringConverter.ToString(newGridSize));
            writer.WritePropertyName("nOffset");
            writer.Write(StringConverter.ToString(newGridOffset));
            writer.WritePropertyName("nHeight");
            writer.Write(newHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WritePropertyName("nAngle");
            writer.Write(newRotAngle.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WritePropertyName("nShow");
            writer.Write(newShow);
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            // No key is checked with ContainsKey, so the record needs "id" and all ten value keys
            // that ToJson writes.
            floorId = jsonData["id"].ToString();
            // Vectors travel as text, produced by StringConverter.ToString and read back by
            // StringConverter.ParseVector2.
            oldGridSize = StringConverter.ParseVector2(jsonData["oSize"].ToString());
            oldGridOffset = StringConverter.ParseVector2(jsonData["oOffset"].ToString());
            oldHeight = CommandJson.ParseFloat(jsonData["oHeight"]);
            oldRotAngle = CommandJson.ParseFloat(jsonData["oAngle"]);
            oldShow = bool.Parse(jsonData["oShow"].ToString());
            newGridSize = StringConverter.ParseVector2(jsonData["nSize"].ToString());
            newGridOffset = StringConverter.ParseVector2(jsonData["nOffset"].ToString());
            newHeight = CommandJson.ParseFloat(jsonData["nHeight"]);
            newRotAngle = CommandJson.ParseFloat(jsonData["nAngle"]);
            newShow = bool.Parse(jsonData["nShow"].ToString());
        }
    }
}
