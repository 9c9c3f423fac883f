/*
 * Exports a room's floor as a raw triangle mesh. The constructor chooses the floor image from the
 * floor's texture bundle, finds the mesh centre as the vertex average, and stores a flat offset
 * from the parent. Export then writes the record with every triangle corner, relative to that
 * centre, as a position, a normal and a texture coordinate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using Dranonor;

namespace GallaTo.Export.Class_GALVORIO
{
    public class RoomInPark : BaseClass_3
    {
        private Dranonor.Room uRoom;
        private Vector3 parentPos;
        string imageName;
        Vector3 center;
        Vector3 roomPosition;
        private Vector3 offset;
        public RoomInPark(Dranonor.BaseObject obj, BaseClass_3 parent) : base(obj, parent)
        {
            clsId = "ManualObject";
            uRoom = obj as Dranonor.Room;
            parentPos = parent.Position;
            roomPosition = uRoom.transform.position;
            string bundleId = uRoom.GetFloor().TextureBundleID;
            // Without a texture bundle, a fixed default image is used. GetImageName also falls
            // back to a .jpg name when the bundle or its extension is missing.
            if (!string.IsNullOrEmpty(bundleId))
                imageName = GetImageName(bundleId);
            else
                imageName = "OutsideFloor.jpg";
            name = Language.get("地板");
            Mesh mesh = uRoom.GetFloor().GetComponent<MeshFilter>().mesh;
            Vector3[] points = mesh.vertices;
            for (int i = 0; i < points.Length; i++)
            {
                // center starts as the zero vector, so this sums the local vertices. For example,
                // (0,0,0), (2,0,0), (2,0,2) and (0,0,2) average to (1,0,1), and the room position
                // is then added.
                center += points[i];
            }
            center = (center / points.Length) + roomPosition;
            offset = center - Parent.Position;
            // The offset stays on the ground plane: y is dropped and z is mirrored.
            offset.y = 0;
            offset.z = -offset.z;
        }

        private string GetImageName(string bundleId)
        {
            BundleObj bobj = BundleLibrary.Instance.FindBundleObj(bundleId);
            if (bobj != null)
            {
                if (string.IsNullOrEmpty(bobj.ext))
                {
                    return bundleId + ".jpg";
                }
                else
                {
                    return bundleId + "." + bobj.ext;
                }
            }
            else
                return bundleId + ".jpg";
        }

        public override void Export(ref LitJson.JsonData data)
        {
            JsonData itemData = new LitJson.JsonData();

            itemData[ExportDataKeys.ID] = id;
            itemData[ExportDataKeys.NAME] = name;
            itemData[ExportDataKeys.SHAPECLASS] = clsId;
            itemData[ExportDataKeys.BELONGTO] = parent.ID ;
            itemData["_OFFSET_"] = Util.ChangeVector3ToListF(offset);
            JsonData extendData = new LitJson.JsonData();
            JsonData d = new LitJson.JsonData();

            extendData["matImage"] = imageName;
            extendData["renderOperationType"] = "4";
            extendData["pickEnabled"] = pickedEnable;

            GetMeshPointList(ref d);
            extendData["points"] = d;
            itemData["_EXTEND_"] = extendData;
            data[id] = itemData;
        }

        private void GetMeshPointList(ref LitJson.JsonData data)
        {
            // Mesh arrays are read again here; the constructor keeps only the centre.
            Mesh mesh = uRoom.GetFloor().GetComponent<MeshFilter>().mesh;
            Vector3[] vertices = mesh.vertices;
            Vector3[] normals = mesh.normals;
            Vector2[] uvs = mesh.uv;
            List<Dictionary<string, System.Collections.IEnumerable>> pts = new List<Dictionary<string, System.Collections.IEnumerable>>();
            int[] indexs = mesh.triangles;
            // Walking the indices backwards reverses every triangle's winding, which offsets the
            // flip that negating z causes. Corners shared by triangles are written again for each
            // triangle.
            for (int i = indexs.Length - 1; i > -1; i--)
            {
                JsonData mdata = new JsonData();
                JsonData pt = new JsonData();
                JsonData nl = new JsonData();
                JsonData uv = new JsonData();
                int index = indexs[i];
                Vector3 p = vertices[index];
                Vector3 n = normals[index];
                Vector2 uvv = uvs[index];
                // Vertices are local to the room. Adding the room position and subtracting the
                // centre makes them relative to the point whose offset was exported, and z is
                // mirrored afterwards.
                p += roomPosition;
                p -= center;
                pt.Add(Util.GetfloatFixedTo(p.x));
                pt.Add(Util.GetfloatFixedTo(p.y));
                pt.Add(Util.GetfloatFixedTo(-p.z));

                mdata["pos"] = pt;

                nl.Add(Util.GetfloatFixedTo(n[0]));
                nl.Add(Util.GetfloatFixedTo(n[1]));
                nl.Add(Util.GetfloatFixedTo(n[2]));
                mdata["normal"] = nl;

                // UVs are flipped: u becomes u-1 and v becomes 1-v, so (0.25, 0.25) exports as
                // (-0.75, 0.75).
                uv.Add(Util.GetfloatFixedTo(-(1 - uvv[0])));
                uv.Add(Util.GetfloatFixedTo( 1 - uvv[1]));
                mdata["textureCoord"] = uv;

                data.Add(mdata);
            }
        }
    }
}
