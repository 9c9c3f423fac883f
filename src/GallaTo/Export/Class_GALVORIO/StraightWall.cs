/*
 * Represents a straight wall for export. The start and end corner positions are read once in the
 * constructor and exposed as public fields. Export writes only a wall marker, the array index and
 * the pick flag, with no geometry.
 */
using LitJson;
using UnityEngine;
using Dranonor;

namespace GallaTo.Export.Class_GALVORIO
{
    public class StraightWall : BaseClass_3
    {
        private StraightManualWall uWall;
        private Mesh mesh;
        private Vector3[] vertices;
        private Vector3[] normals;
        private Vector2[] uvs;
        private Vector3 parentPos;
        public Vector3 StartPosition;
        public Vector3 EndPosition;
        public int WallArrayIndex;
        public StraightWall(Dranonor.BaseObject obj, BaseClass_3 parent) : base(obj, parent)
        {
            uWall = obj as StraightManualWall;
            MeshFilter filter = uWall.GetComponent<MeshFilter>();
            name = Language.get("墙");
            StartPosition = uWall.StartCorner.Position;
            EndPosition = uWall.EndCorner.Position;
        }

        public override void Export(ref LitJson.JsonData data)
        {
            JsonData itemData = new JsonData();
            itemData[ExportDataKeys.ID] = id;
            itemData[ExportDataKeys.NAME] = Language.get("墙");
            // Name and class are fixed here, ignoring the name field and the class ID set by the
            // base.
            itemData[ExportDataKeys.SHAPECLASS] = "ManualObject";
            itemData[ExportDataKeys.BELONGTO] = Parent.ID;
            JsonData extendData = new JsonData();
            JsonData matJson = new JsonData();
            extendData["IsWall"] = true;
            // WallArrayIndex is not set in this class, so it exports as 0 unless the owner assigns
            // it before Export.
            extendData["WALLINDEX"] = WallArrayIndex;
            extendData["pickEnabled"] = pickedEnable;
            itemData["_EXTEND_"] = extendData;
            data[id] = itemData;
        }
    }
}
