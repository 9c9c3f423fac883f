/*
 * Exports one door or window: LoadJson reads its transform and resolves its model through the
 * scene's used-bundle table, Build places it relative to a floor, and SaveJson writes the model's
 * save index plus any transform that differs from the default. Build needs that floor built first,
 * and SaveJson gives a model its save index the first time it is saved.
 */
using UnityEngine;
using LitJson;
using Dranonor;

namespace GLTFExport.Json
{
    /// <summary>
    /// A door or window in a wall. Its model is looked up by the "bIdx" load index.
    /// </summary>
    public class DoorOrWindow : BaseObject
    {
        public Wall AttachWall;
        public bool IsWindow;
        public Quaternion Rotation = Quaternion.identity;
        public Vector3 Scale = Vector3.one;
        private BundleObj bundleObj;

        public DoorOrWindow() : base()
        {
        }

        /// <summary>
        /// "pos" and "bIdx" are required; "rot", "scl" and "isWin" are optional.
        /// </summary>
        public override void LoadJson(JsonData jsonData)
        {
            base.LoadJson(jsonData);
            if (jsonData.Inst_Object.ContainsKey("isWin"))
            {
                IsWindow = bool.Parse(jsonData["isWin"].ToString());
            }
            if (jsonData.Inst_Object.ContainsKey("rot"))
            {
                Rotation = StringConverter.ParseQuaternion(jsonData["rot"].ToString());
            }
            if (jsonData.Inst_Object.ContainsKey("scl"))
            {
                Scale = StringConverter.ParseVector3(jsonData["scl"].ToString());
            }
            // Unlike the optional keys above, a missing or non-integer "bIdx" makes this throw;
            // the bundle object is resolved once here and kept for SaveJson.
            bundleObj = BundleLibrary.Instance.GetBundleObjByLoadIndex(int.Parse(jsonData["bIdx"].ToString()));
        }

        /// <summary>
        /// "pos" is floor-relative, so the world position comes from the wall's floor.
        /// </summary>
        public override void Build()
        {
            // The attached wall's parent wins over the door's own parent; with neither, Position
            // is used as the world position. Example: floor at (0,3,0) and Position (2,1,0) give
            // (2,4,0).
            BaseObject floor = AttachWall != null ? AttachWall.ParentObject : ParentObject;
            WorldPosition = floor != null ? floor.WorldPosition + Position : Position;
        }

        public override void SaveJson(JsonWriter jsonWriter)
        {
            base.SaveJson(jsonWriter);
            jsonWriter.WritePropertyName("model");
            // This gives the bundle a save index on its first use, so the order in which objects
            // are saved decides the numbers; a null bundle writes -1.
            jsonWriter.Write(BundleLibrary.Instance.GetSaveModelIndex(bundleObj));
            jsonWriter.WritePropertyName("position");
            StringConverter.ToJsonArray(jsonWriter, Position);
            // Rotation and scale are written only when they differ from identity and one, so
            // absent keys mean those defaults; "isWindow" is likewise written only when true.
            if (!Rotation.Equals(Quaternion.identity))
            {
                jsonWriter.WritePropertyName("rotation");
                StringConverter.ToJsonArray(jsonWriter, Rotation);
            }
            if (Scale != Vector3.one)
            {
                jsonWriter.WritePropertyName("scale");
                StringConverter.ToJsonArray(jsonWriter, Scale);
            }
            if (IsWindow)
            {
                jsonWriter.WritePropertyName("isWindow");
                jsonWriter.Write(true);
            }
        }
    }
}
