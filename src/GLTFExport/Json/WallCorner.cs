using UnityEngine;
using LitJson;
using Dranonor;

namespace GLTFExport.Json
{
    /// <summary>
    /// A wall corner. Its "pos" is relative to the floor; Build gives its world position, by which
    /// walls and the floor find it.
    /// </summary>
    public class WallCorner : BaseObject
    {
        public WallCorner() : base()
        {
        }

        /// <summary>
        /// Writes a whole object, braces included, since the floor lists corners without opening
        /// one for each.
        /// </summary>
        public override void SaveJson(JsonWriter jsonWriter)
        {
            jsonWriter.WriteObjectStart();
            base.SaveJson(jsonWriter);
            jsonWriter.WritePropertyName("position");
            StringConverter.ToJsonArray(jsonWriter, Position);
            jsonWriter.WriteObjectEnd();
        }
    }
}
