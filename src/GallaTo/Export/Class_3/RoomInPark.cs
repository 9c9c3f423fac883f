/*
 * Exports a room's floor mesh as a flat list of per-vertex triangle entries, each with a position,
 * normal and texture coordinate. The constructor derives everything once: it picks the floor image
 * name, averages the mesh vertices into a world-space centre, and turns that centre into a
 * parent-relative offset. GetMeshPointList then writes each vertex relative to that same centre,
 * so the offset plus the vertex positions rebuild the floor. Export wraps the list with the id,
 * name, class and parent link, building the entry by hand instead of calling a base Export.
 */
using Dranonor;
using UnityEngine;
using LitJson;

namespace GallaTo.Export.Class_3
{
    /// <summary>
    /// A room on the site plan, exported as the raw triangles of its floor, centred on the
    /// vertex average. The offset places that centre relative to the parent.
    /// </summary>
    public class RoomInPark : BaseClass_3
    {
        private Dranonor.Room uRoom;

        private string imageName;

        private Vector3 center = Vector3.zero;

        private Vector3 roomPosition;

        private Vector3 offset;

        public RoomInPark(BaseObject obj, BaseClass_3 parent) : base (obj, parent)
        {
            // The shape class is the literal "ManualObject", the same one the wall batches in
            // FloorPlan use, and it is not passed through LanguageE.
            clsId = "ManualObject";
            uRoom = obj as Dranonor.Room;
            roomPosition = uRoom.transform.position;
            string bundleId = uRoom.GetFloor().TextureBundleID;
            if (!string.IsNullOrEmpty(bundleId))
            {
                imageName = GetImageName(bundleId);
            }
            else
            {
                imageName = "OutsideFloor.jpg";
            }
            name = Language.get("地板");
            // These vertices are in the floor mesh's local space, and only the room's position is
            // added later; no rotation or scale is applied.
            Vector3[] vertices = uRoom.GetFloor().GetComponent<MeshFilter>().mesh.vertices;
            for (int i = 0; i < vertices.Length; i++)
            {
                center += vertices[i];
            }
            // Example: vertices (0,0,0), (2,0,0), (2,0,4) and (0,0,4) average to (1,0,2); with the
            // room at (10,0,5) the centre is (11,0,7). With no vertices the division is 0/0, and
            // the centre becomes NaN.
            center = center / vertices.Length + roomPosition;
            // Example: with the centre at (11,0,7) and the parent at (1,3,2), the difference is
            // (10,-3,5). Dropping y gives (10,0,5), and negating z gives the written offset
            // (10,0,-5).
            offset = center - Parent.Position;
            offset.y = 0;
            offset.z = -offset.z;
        }

        /// <summary>
        /// Falls back to ".jpg" when the bundle is unknown or has no extension.
        /// </summary>
        private string GetImageName(string bundleId)
        {
            BundleObj obj = BundleLibrary.Instance.FindBundleObj(bundleId);
            if (obj != null && !string.IsNullOrEmpty(obj.ext))
            {
                // A bundle "abc" whose extension is "png" gives "abc.png".
                return bundleId + "." + obj.ext;
            }
            return bundleId + ".jpg";
        }

        /// <summary>
        /// Indices are walked backwards, reversing each triangle to match the negated z.
        /// </summary>
        private void GetMeshPointList(ref JsonData data)
        {
            Mesh mesh = uRoom.GetFloor().GetComponent<MeshFilter>().mesh;
            Vector3[] vertices = mesh.vertices;
            Vector3[] normals = mesh.normals;
            Vector2[] uvs = mesh.uv;
            int[] triangles = mesh.triangles;
            // Each triangle's indices a, b, c come out as c, b, a, and the triangles themselves
            // come out last to first. There is one entry per index, so three per triangle.
            for (int i = triangles.Length - 1; i > -1; i--)
            {
                JsonData subData = new JsonData();
                JsonData pos = new JsonData();
                JsonData normal = new JsonData();
                JsonData textureCoord = new JsonData();
                int index = triangles[i];
                // This is the same centre that the offset is built from. The vertex (2,0,4) from
                // the example becomes (2+10-11, 0, 4+5-7) = (1,0,2), and it is written as
                // (1,0,-2).
                Vector3 vertex = vertices[index] + roomPosition - center;
                pos.Add(Util.GetfloatFixedTo(vertex.x));
                pos.Add(Util.GetfloatFixedTo(vertex.y));
                pos.Add(Util.GetfloatFixedTo(-vertex.z));
                subData["pos"] = pos;
                // The normals are written as they are, without the z negation applied to
                // positions.
                normal.Add(Util.GetfloatFixedTo(normals[index].x));
                normal.Add(Util.GetfloatFixedTo(normals[index].y));
                normal.Add(Util.GetfloatFixedTo(normals[index].z));
                subData["normal"] = normal;
                // u is written as u-1 and v as 1-v. For example, uv (0.25, 0.75) becomes (-0.75,
                // 0.25).
                textureCoord.Add(Util.GetfloatFixedTo(-(1 - uvs[index].x)));
                textureCoord.Add(Util.GetfloatFixedTo(1 - uvs[index].y));
                subData["textureCoord"] = textureCoord;
                data.Add(subData);
            }
        }

        public override void Export(ref JsonData data)
        {
            JsonData map = new JsonData();
            JsonData extendMap = new JsonData();
            JsonData pointList = new JsonData();
            map[ExportDataKeys.ID] = id;
            map[ExportDataKeys.NAME] = name;
            map[ExportDataKeys.SHAPECLASS] = clsId;
            map[ExportDataKeys.BELONGTO] = parent.ID;
            map["_OFFSET_"] = Util.ChangeVector3ToListF(offset);
            extendMap["matImage"] = imageName;
            extendMap["renderOperationType"] = "4";
            // This takes the node's pickedEnable, which the base class sets.
            extendMap["pickEnabled"] = pickedEnable;
            GetMeshPointList(ref pointList);
            extendMap["points"] = pointList;
            map["_EXTEND_"] = extendMap;
            data[id] = map;
        }
    }
}
