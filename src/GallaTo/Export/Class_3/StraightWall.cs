/*
 * Holds a straight wall piece's mesh data so the floor plan can merge wall pieces into shared
 * export entries. The constructor caches the vertices, normals, UVs and parent position once.
 * GetSubMeshPointList then emits the triangle points of one sub-mesh, where 0 is the right side, 1
 * the left side and 2 the body, with positions relative to the parent.
 */
using System.Collections;
using System.Collections.Generic;
using Dranonor;
using UnityEngine;
using LitJson;

namespace GallaTo.Export.Class_3
{
    public class StraightWall : BaseClass_3
    {
        private StraightManualWall uWall;

        private Mesh mesh;

        private Vector3[] vertices;

        private Vector3[] normals;

        private Vector2[] uvs;

        private Vector3 parentPos;

        public StraightWall(BaseObject obj, BaseClass_3 parent) : base (obj, parent)
        {
            uWall = obj as StraightManualWall;
            MeshFilter mf = uWall.GetComponent<MeshFilter>();
            name = Language.get("墙");
            // Without a MeshFilter, the mesh stays null and every point-list call adds nothing.
            if (mf != null)
            {
                mesh = mf.mesh;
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

        // index: 0 -> right; 1 -> left; 2 -> body.
        public void GetSubMeshPointList(int index, ref JsonData data)
        {
            if(mesh == null)
            {
                return;
            }
            List<Dictionary<string, IEnumerable>> temp = new List<Dictionary<string, IEnumerable>>();
            // GetTriangles returns the index list of the chosen sub-mesh. Walking it backwards
            // reverses the winding of each triangle, as Room does.
            int[] rightTris = mesh.GetTriangles(index);
            for (int i = rightTris.Length - 1; i > -1; i--)
            {
                int m = rightTris[i];
                JsonData point = new JsonData();
                JsonData pos = new JsonData();
                JsonData normal = new JsonData();
                JsonData coord = new JsonData();
                // The local vertex is moved by this wall's Position minus the parent position
                // cached at construction, and z is negated. Example: vertex x 1, Position x 5 and
                // parent x 2 give 4.
                pos.Add(Util.GetfloatFixedTo(vertices[m].x - parentPos.x + Position.x));
                pos.Add(Util.GetfloatFixedTo(vertices[m].y - parentPos.y + Position.y));
                pos.Add(Util.GetfloatFixedTo(-(vertices[m].z - parentPos.z + Position.z)));
                point["pos"] = pos;
                normal.Add(Util.GetfloatFixedTo(normals[m].x));
                normal.Add(Util.GetfloatFixedTo(normals[m].y));
                normal.Add(Util.GetfloatFixedTo(normals[m].z));
                point["normal"] = normal;
                // Uses the same UV remapping as Room: (u,v) becomes (-(1-u), 1-v).
                coord.Add(Util.GetfloatFixedTo(-(1 - uvs[m].x)));
                coord.Add(Util.GetfloatFixedTo(1 - (uvs[m].y)));
                point["textureCoord"] = coord;
                data.Add(point);
            }
        }

    }
}
