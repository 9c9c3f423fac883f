/*
 * Exports a room as a group: its children first, then, when the floor, ceiling or roof is shown, a
 * record holding those surfaces' triangle vertices. The constructor picks texture image names,
 * centres the room on the floor mesh's bounding box and computes an offset from the parent with Y
 * zeroed. Position returns that centre, so vertex coordinates and anything measured against this
 * room use it. Ceiling and roof are lifted by the Height field, which must be set before export.
 */
using System.Collections.Generic;
using UnityEngine;
using Dranonor;
using LitJson;

//房间
namespace GallaTo.Export.Class_4
{
    public class Room : BaseGroup
    {
        private Dranonor.Room uRoom;
        private List<Vector3> mPointsPosList = new List<Vector3>();
        private Vector3 roomPosition;
        private Vector3 offset;

        public float Height;

        /// <summary>
        /// Defaults are kept for any surface whose texture bundle ID is empty.
        /// </summary>
        private string floorImageName = "FloorDefault.jpg";
        private string ceilingImageName = "CeilingDefault.jpg";
        private string roofImageName = "RoofDefault.jpg"; //屋顶的不是全部,先用这个备份
        private Vector3 center = Vector3.zero;

        public Room(Dranonor.BaseObject obj, BaseClass_4 pt)
            : base(obj, pt)
        {
            uRoom = obj as Dranonor.Room;
            if (!string.IsNullOrEmpty(uRoom.name))
            {
                name = uRoom.name;
            }
   
            roomPosition = uRoom.transform.position;

            //房间有几个状态位,及地板\天花板\屋顶 有用名字来分的

            var bundleId = uRoom.GetFloor().TextureBundleID;
            if (!string.IsNullOrEmpty(bundleId))
            {
                floorImageName = GetImageName(bundleId);
            }

            bundleId = uRoom.GetCeiling().TextureBundleID;
            if (!string.IsNullOrEmpty(bundleId))
            {
                ceilingImageName = GetImageName(bundleId);
            }

            bundleId = uRoom.GetRoof().TextureBundleID;
            if (!string.IsNullOrEmpty(bundleId))
            {
                roofImageName = GetImageName(bundleId);
            }
            // The bounds start at vertex 0 with zero size so that encapsulating does not pull in
            // the origin, as a default Bounds at (0,0,0) would; the floor mesh needs at least one
            // vertex.
            Mesh mesh = uRoom.GetFloor().GetComponent<MeshFilter>().mesh;

            Vector3[] vertices = mesh.vertices;
            Bounds b = new Bounds();
            b.center = vertices[0];
            for (int i = 0; i < vertices.Length; i++)
            {
                b.Encapsulate(vertices[i]);
            }
            center = b.center;
            // The mesh-local centre is shifted by the room's world position.
            center += roomPosition;

            //得到偏差坐标
            offset = center - Parent.Position;
            // e.g. centre (3,2,5) against parent (1,0,1) gives (2,2,4), then (2,0,4) with Y zeroed
            // and (2,0,-4) after the Z flip.
            offset.y = 0;
            offset.z = -offset.z;

            clsId = LanguageE.get("房间");
        }

        public override Vector3 Position
        {
            get
            {
                return center;
            }
        }

        private string GetImageName(string bundleId)
        {
            return bundleId + ".jpg";
        }


        /// <summary>
        /// True when the object's world position passes the source room's ContainPoint test.
        /// </summary>
        public bool Contian(Dranonor.BaseObject obj)
        {
            var pos = obj.transform.position;
            return uRoom.ContainPoint(pos);
        }

        //地板
        private void GetFloorExportInfo(ref JsonData data)
        {
            Mesh mesh = uRoom.GetFloor().GetComponent<MeshFilter>().mesh;
            GetMeshExportInfo(mesh, 0, false, ref data);
        }
        //天花板
        private void GetCeilingExportInfo(ref JsonData data)
        {
            Mesh mesh = uRoom.GetCeiling().GetComponent<MeshFilter>().mesh;
            GetMeshExportInfo(mesh, Height, true, ref data);
        }
        //屋顶
        private void GetRoofExportInfo(ref JsonData data)
        {
            Mesh mesh = uRoom.GetRoof().GetComponent<MeshFilter>().mesh;
            GetMeshExportInfo(mesh, Height, false, ref data);
        }

        /// <summary>
        /// Triangle indices are read last to first, which reverses the winding order and keeps
        /// faces oriented after Z is negated. Each index adds one entry with position, normal and
        /// UV, so the output has three unindexed entries per triangle.
        /// </summary>
        private void GetMeshExportInfo(Mesh mesh, float height, bool reverse, ref JsonData data)
        {
            Vector3[] vertices = mesh.vertices;
            Vector3[] normals = mesh.normals;
            Vector2[] uvs = mesh.uv;
            int[] triangles = mesh.triangles;
            Vector3 parentPos = Parent.Position;

            for (int i = triangles.Length - 1; i > -1; i-- )
            {
                JsonData subData = new JsonData();
                JsonData pos = new JsonData();
                JsonData normal = new JsonData();
                JsonData textureCoord = new JsonData();
                int index = triangles[i];

                Vector3 vertex = vertices[index];
                Vector3 normalValue = normals[index];
                Vector2 uv = uvs[index];



                //反算回本地坐标
                vertex = vertex + roomPosition ;
                // The vertex becomes relative to the centre; e.g. local (2,0,1), room position
                // (10,0,10) and centre (11,0,11) give (1,0,0).
                vertex = vertex- center;

                pos.Add(Util.GetfloatFixedTo(vertex.x));
                pos.Add(Util.GetfloatFixedTo(vertex.y + height));  //屋顶要比墙高
                pos.Add(Util.GetfloatFixedTo(-vertex.z)); //这里房间的点要乘以-1,由于还没解决是否需要在放进房间组之前就颠倒z轴,因此暂时改为在输出时颠倒

                subData["pos"] = pos;

                normal.Add(Util.GetfloatFixedTo(normalValue[0]));
                normal.Add(Util.GetfloatFixedTo(normalValue[1]));
                normal.Add(Util.GetfloatFixedTo(normalValue[2]));

                subData["normal"] = normal;

                // UVs are flipped; e.g. (0.25, 0.75) becomes (-0.75, 0.25).
                textureCoord.Add(Util.GetfloatFixedTo(-(1-uv[0])));
                textureCoord.Add(Util.GetfloatFixedTo(1 - uv[1]));
                subData["textureCoord"] = textureCoord;
                data.Add(subData);
            }
        }

        public void ExportChildren(ref JsonData data)
        {
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                BaseClass_4 subUnit = mChildrenList[i];

                subUnit.Export(ref data);
            }
        }

        public override JsonData GetSelfExport()
        {
            JsonData selfData = base.GetSelfExport();
            selfData["_OFFSET_"] = Util.ChangeVector3ToListF(offset);
            JsonData extendData = new JsonData();
            JsonData floorPointList = new JsonData();
            JsonData ceilingPointList = new JsonData();
            JsonData roofPointList = new JsonData();
            // Each surface list is written only when that surface is shown, while the image names
            // below are written regardless.
            if (uRoom.GetFloor().StateShow)
            {
                GetFloorExportInfo(ref floorPointList);
                extendData["_ROOMPOINTLIST_"] = floorPointList;
            }
            if (uRoom.GetCeiling().StateShow)
            {
                GetCeilingExportInfo(ref ceilingPointList);
                extendData["_ROOMCEILINGPOINTLIST_"] = ceilingPointList;
            }
            if (uRoom.GetRoof().StateShow)
            {
                GetRoofExportInfo(ref roofPointList);
                extendData["roofPointList"] = roofPointList;
            }
            extendData["CUSTOMROOMFLOORIMAGE"] = floorImageName;
            extendData["CUSTOMROOMFLOORIMAGESIZE"] = "600*600";
            extendData["roofImage"] = roofImageName;

            extendData["CUSTOMROOMCEILINGIMAGE"] = ceilingImageName;
            selfData["_EXTEND_"] = extendData;


            return selfData;
        }

        public override void Export(ref JsonData data)
        {
            //房间也有自己导出方式
            ExportChildren(ref data);
            // A room with no shown surface still exports its children but no record of its own.
            if (uRoom.GetFloor().StateShow || uRoom.GetCeiling().StateShow || uRoom.GetRoof().StateShow)
            {
                data[ID] = GetSelfExport();
            }
        }
    }
}
