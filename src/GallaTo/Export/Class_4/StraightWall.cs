/*
 * Captures a straight wall's mesh data and its parent's position at construction and exposes one
 * point list per submesh: 0 is the right face, 1 the left and 2 the body. Each list holds triangle
 * vertices with positions made relative to the parent and Z negated, plus normals and flipped UVs.
 * If the source has no MeshFilter, mesh stays null and every list is left empty.
 */
using LitJson;
using System.Collections.Generic;
using UnityEngine;

namespace GallaTo.Export.Class_4
{
    public class StraightWall : BaseClass_4
    {
        private StraightManualWall uWall;

        private Mesh mesh;
        private Vector3[] vertices;
        private Vector3[] normals;
        private Vector2[] uvs;
        /// <summary>
        /// The parent's position as it was at construction.
        /// </summary>
        private Vector3 parentPos;

        public StraightWall(Dranonor.BaseObject obj, BaseClass_4 parent)
            : base(obj, parent)
        {
            uWall = obj as StraightManualWall;
            MeshFilter meshFilter = uWall.GetComponent<MeshFilter>();
            name = Language.get("墙");

            if (meshFilter != null)
            {
                mesh = meshFilter.mesh;
                vertices = mesh.vertices;
                normals = mesh.normals;
                uvs = mesh.uv;
                parentPos = parent.Position;
            }
        }

        public void GetLeftPointList(ref JsonData data)
        {
            GetSubMeshPointList(1, ref data);
        }

        public void GetRightPointList(ref JsonData data)
        {
            GetSubMeshPointList(0, ref data);

        }

        public void GetBodyPointList(ref JsonData data)
        {
            GetSubMeshPointList(2, ref data);
        }

        public void GetSubMeshPointList(int index, ref JsonData data)
        {
            if (mesh == null)
            {
                return;
            }


            List<Dictionary<string, System.Collections.IEnumerable>> childList = new List<Dictionary<string, System.Collections.IEnumerable>>();
            int[] triangles = mesh.GetTriangles(index);
            // Reversed as in Room, so the winding stays correct after the Z flip.
            for (int i = triangles.Length - 1; i > -1; i --)
            {
                int index2 = triangles[i];
                JsonData subData = new JsonData();
                JsonData pos = new JsonData();
                JsonData normal = new JsonData();
                JsonData textureCoord = new JsonData();

                // The vertex is shifted by the wall's Position and made relative to the parent;
                // e.g. vertex (1,2,0), Position (5,0,5) and parent (2,0,2) give (4,2,-3).
                pos.Add(Util.GetfloatFixedTo(vertices[index2].x-parentPos.x+Position.x));
                pos.Add(Util.GetfloatFixedTo(vertices[index2].y-parentPos.y+Position.y));
                pos.Add(Util.GetfloatFixedTo(-(vertices[index2].z-parentPos.z+Position.z))); //墙面的点要乘以-1,由于还没解决是否需要在放进房间组之前就颠倒z轴,因此暂时改为在输出时颠倒
                subData["pos"] = pos;

                normal.Add(Util.GetfloatFixedTo(normals[index2].x));
                normal.Add(Util.GetfloatFixedTo(normals[index2].y));
                normal.Add(Util.GetfloatFixedTo(normals[index2].z));
                subData["normal"] = normal;

                textureCoord.Add(Util.GetfloatFixedTo(-(1 - uvs[index2].x)));
                textureCoord.Add(Util.GetfloatFixedTo(1 - uvs[index2].y));
                subData["textureCoord"] = textureCoord;

                data.Add(subData);
            }
        }

    }
}
