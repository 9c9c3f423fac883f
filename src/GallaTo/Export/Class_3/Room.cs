/*
 * Exports a room as an entry carrying triangle lists for its floor, ceiling and roof meshes and
 * their image names. The room's contents are written as separate flat entries. The room's
 * reference point is the centre of its floor mesh bounds, moved by the room's position. Mesh
 * vertices are written relative to that centre, and the ceiling and roof are lifted by Height. The
 * owning floor plan assigns Height after construction, and it must be set before Export.
 */
using System.Collections.Generic;
using Dranonor;
using UnityEngine;
using LitJson;

namespace GallaTo.Export.Class_3
{
    public class Room : BaseGroup
    {
        private Dranonor.Room uRoom;

        private Vector3 roomPosition;

        private Vector3 offset;

        private List<Vector3> mPointsPosList = new List<Vector3>();

        public float Height;

        /// <summary>
        /// Default image names are kept when a surface has no texture bundle.
        /// </summary>
        private string floorImageName = "FloorDefault.jpg";

        private string ceilingImageName = "CeilingDefault.jpg";

        private string roofImageName = "RoofDefault.jpg";

        private Vector3 center = Vector3.zero;

        public Room(BaseObject obj, BaseClass_3 pt) : base (obj, pt)
        {
            uRoom = obj as Dranonor.Room;
            if (!string.IsNullOrEmpty(uRoom.name))
            {
                name = uRoom.name;
            }
            // Only the room transform's position is used. Rotation and scale are not applied to
            // mesh vertices here or in GetMeshExportInfo.
            roomPosition = uRoom.transform.position;
            
            string textureBundleId = uRoom.GetFloor().TextureBundleID;
            if (!string.IsNullOrEmpty(textureBundleId))
            {
                floorImageName = GetImageName(textureBundleId);
            }

            textureBundleId = uRoom.GetCeiling().TextureBundleID;
            if (!string.IsNullOrEmpty(textureBundleId))
            {
                ceilingImageName = GetImageName(textureBundleId);
            }

            textureBundleId = uRoom.GetRoof().TextureBundleID;
            if (!string.IsNullOrEmpty(textureBundleId))
            {
                roofImageName = GetImageName(textureBundleId);
            }

            Mesh mesh = uRoom.GetFloor().GetComponent<MeshFilter>().mesh;
            Vector3[] points = mesh.vertices;

            // The bounds start at the first floor vertex instead of the origin, so the box covers
            // only the mesh points.
            Bounds b = new Bounds();
            b.center = points[0];
            for (int i = 0; i < points.Length; i++)
            {
                b.Encapsulate(points[i]);
            }
            center = b.center;
            center += roomPosition;

            // Setting y to 0 keeps the room at its parent's height, since surface heights are
            // carried by the vertices instead.
            offset = center - Parent.Position;
            offset.y = 0;
            offset.z = -offset.z;
        }

        /// <summary>
        /// Position is overridden to the floor centre, so children and callers measure from the
        /// room's centre, not its transform.
        /// </summary>
        public override Vector3 Position
        {
            get
            {
                return center;
            }
        }

        private string GetImageName(string bundleId)
        {
            BundleObj obj = BundleLibrary.Instance.FindBundleObj(bundleId);
            if (obj != null)
            {
                if (string.IsNullOrEmpty(obj.ext))
                {
                    return bundleId + ".jpg";
                }
                else
                {
                    return bundleId + "." + obj.ext;
                }
            }
            return bundleId + ".jpg";
        }

        public bool Contian(BaseObject obj)
        {
            // A point test on the object's transform position, delegated to the source room.
            return uRoom.ContainPoint(obj.transform.position);
        }

        private void GetFloorExportInfo(ref JsonData data)
        {
            Mesh mesh = uRoom.GetFloor().GetComponent<MeshFilter>().mesh;
            GetMeshExportInfo(mesh, 0, false, ref data);
        }

        private void GetCeilingExportInfo(ref JsonData data)
        {
            Mesh mesh = uRoom.GetCeiling().GetComponent<MeshFilter>().mesh;
            // The ceiling and roof vertices are lifted by Height, while the floor is written at
            // height 0.
            GetMeshExportInfo(mesh, Height, true, ref data);
        }

        private void GetRoofExportInfo(ref JsonData data)
        {
            Mesh mesh = uRoom.GetRoof().GetComponent<MeshFilter>().mesh;
            GetMeshExportInfo(mesh, Height, false, ref data);
        }

        private void GetMeshExportInfo(Mesh mesh, float height, bool reverse, ref JsonData data)
        {
            Vector3[] vertices = mesh.vertices;
            Vector3[] normals = mesh.normals;
            Vector2[] uv = mesh.uv;
            int[] triangles = mesh.triangles;
            Vector3 parentPos = Parent.Position;
            // Walking the index list backwards reverses the vertex order of every triangle, and so
            // reverses its winding.
            for (int i = triangles.Length - 1; i > -1; i--)
            {
                JsonData point = new JsonData();
                JsonData pos = new JsonData();
                JsonData normal = new JsonData();
                JsonData coord = new JsonData();
                int index = triangles[i];
                Vector3 vertex = vertices[index];
                Vector3 n = normals[index];
                Vector2 c = uv[index];
                // Puts the vertex relative to the room centre. Example: a vertex at (2,0,3) with
                // room position (10,0,10) and centre (11,0,11) gives (1,0,2), which is written as
                // (1, height, -2).
                vertex += roomPosition;
                vertex -= center;
                pos.Add(Util.GetfloatFixedTo(vertex.x));
                pos.Add(Util.GetfloatFixedTo(vertex.y + height));
                pos.Add(Util.GetfloatFixedTo(-vertex.z));
                point["pos"] = pos;
                normal.Add(Util.GetfloatFixedTo(n[0]));
                normal.Add(Util.GetfloatFixedTo(n[1]));
                normal.Add(Util.GetfloatFixedTo(n[2]));
                point["normal"] = normal;
                // UVs are remapped from (u,v) to (-(1-u), 1-v). Example: (0.25, 0.75) becomes
                // (-0.75, 0.25).
                coord.Add(Util.GetfloatFixedTo(-(1 - c[0])));
                coord.Add(Util.GetfloatFixedTo(1 - c[1]));
                point["textureCoord"] = coord;
                data.Add(point);
            }
        }

        public void ExportChildren(ref JsonData data)
        {
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                BaseClass_3 child = mChildrenList[i];
                child.Export(ref data);
            }
        }

        public override void Export(ref JsonData data)
        {
            JsonData map = new JsonData();
            base.Export(ref map);
            // The room's contents are written even when the room entry itself is skipped below.
            ExportChildren(ref data);
            map[ExportDataKeys.SHAPECLASS] = LanguageE.get("房间");
            map["_OFFSET_"] = Util.ChangeVector3ToListF(offset);
            JsonData defaultOffset = Util.ChangeVector3ToListF(offset);

            JsonData extendMap = new JsonData();
            JsonData floorList = new JsonData();
            JsonData ceilingList = new JsonData();
            JsonData roofList = new JsonData();
            //地面
            if (uRoom.GetFloor().StateShow)
            {
                GetFloorExportInfo(ref floorList);
                extendMap["_ROOMPOINTLIST_"] = floorList;
            } 
            //顶面
            if (uRoom.GetCeiling().StateShow)
            {
                GetCeilingExportInfo(ref ceilingList);
                extendMap["_ROOMCEILINGPOINTLIST_"] = ceilingList;
            }
            //屋顶
            if (uRoom.GetRoof().StateShow)
            {
                GetRoofExportInfo(ref roofList);
                extendMap["roofPointList"] = roofList;
            }
            

            
            extendMap["CUSTOMROOMFLOORIMAGE"] = floorImageName;
            // The floor image size is always written as the fixed string "600*600".
            extendMap["CUSTOMROOMFLOORIMAGESIZE"] = "600*600";

            extendMap["roofImage"] = roofImageName;

            extendMap["CUSTOMROOMCEILINGIMAGE"] = ceilingImageName;

            map["_EXTEND_"] = extendMap;

            // The room entry is stored only when at least one of its surfaces is shown. A room
            // with no visible surface exports nothing but its children.
            if(uRoom.GetFloor().StateShow || uRoom.GetCeiling().StateShow || uRoom.GetRoof().StateShow)
            {
                data[ID] = map;
            }
            
        }
    }
}
