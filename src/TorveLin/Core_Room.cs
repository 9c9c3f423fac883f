/*
 * Builds a room's floor, ceiling and roof from its outline. Build moves the outline points by the
 * room's world position. If the room is flagged to build, CreateRoomMesh deduplicates corners,
 * triangulates the polygon, and hands one set of vertex, normal, UV and index arrays to all three
 * surfaces through CreateMesh. Each surface's Build then refreshes its settings. The constructor
 * creates the three surfaces once, and they are reused afterwards.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Dranonor;

namespace TorveLin
{
    public class Core_Room : Core_BaseObject
    {
        public Vector3 ParentPos;
        private Core_Floor floor;
        private Core_Ceiling ceiling;
        private Core_Roof roof;
        public Dranonor.RoomAlgoritmData Room_algorithm_data = new Dranonor.RoomAlgoritmData();
        public double Area { get; set; }
        public float PlanHeight;
        public bool ShouldBuild { get { return Room_algorithm_data.mShouldBuild; } set { Room_algorithm_data.mShouldBuild = value; } }

        public Core_Room()
        {
            floor = new Core_Floor();
            ceiling = new Core_Ceiling();
            roof = new Core_Roof();
        }
        public Core_Floor GetFloor()
        {
            return floor;
        }
        public Core_Ceiling GetCeiling()
        {
            return ceiling;
        }

        public Core_Roof GetRoof()
        {
            return roof;
        }

        public virtual void CreateMesh(Vector3[] vertices, Vector3[] normals, Vector2[] uv, int[] tri)
        {
            floor.GenerateMeshAndRenderInfo(vertices, normals, uv, tri);
            ceiling.GenerateMeshAndRenderInfo(vertices, normals, uv, tri);
            roof.GenerateMeshAndRenderInfo(vertices, normals, uv, tri);

        }
        public override void Build()
        {
            // Outline points are moved in place on every call, so each call to Build adds Position
            // to them again.
            Position = LocalPosition + ParentPos;
            for (int i = 0; i < Room_algorithm_data.mSurroundPoints.Count; i++)
            { 
                Room_algorithm_data.mSurroundPoints[i] += Position;
            }
            if (Room_algorithm_data.mShouldBuild)
            {
                CreateRoomMesh(Room_algorithm_data.mSurroundPoints);
                floor.Build();
                ceiling.Build();
                roof.Build();
            }
        }
        /// <summary>
        /// An empty list logs a message and returns without touching the surfaces.
        /// </summary>
        public void CreateRoomMesh(List<DVector3> cornerPointsList)
        {
            if (cornerPointsList.Count == 0)
            {
                Debug.Log("cornerPointsList is zero");
                return;
            }
            double area = GeometricAlgorithm.area_of_polygon(cornerPointsList);

			List<DVector3> uniqueList=new List<DVector3>();
            Dictionary<DVector3, int> dic = new Dictionary<DVector3, int>();
            List<int> trisList = new List<int>();
            // Each distinct point gets the next index in uniqueList, and trisList records the
            // index of every input point in order. For example, points A,B,C,A give uniqueList
            // A,B,C and trisList 0,1,2,0.
            foreach (DVector3 vec in cornerPointsList)
            {
                if (!dic.ContainsKey(vec))
                {
					uniqueList.Add(vec);
                    dic[vec] = uniqueList.Count - 1;
                    trisList.Add(uniqueList.Count - 1);
                    continue;
                }
                trisList.Add(dic[vec]);
            }
           
            List<List<int>>  pointQueue = new List<List<int>>();
            for (int i = 0; i < uniqueList.Count; i++)
            {
                pointQueue.Add(new List<int>());
            }
            for (int i = 1; i <= trisList.Count; i++)
            {
                pointQueue[trisList[(i - 1 + trisList.Count) % trisList.Count]].Add(trisList[i % trisList.Count]);
            }

            Vector3[] verteices = new Vector3[uniqueList.Count];
            Vector3[] normals = new Vector3[uniqueList.Count];

            Vector2[] uvs = new Vector2[uniqueList.Count];
            for (int i = 0; i < uniqueList.Count; i++)
            {
                verteices[i] = uniqueList[i].ToVector3();
            }
            // UVs are the world x and z coordinates, which the surfaces divide by tile size to
            // count tiles; every normal points up.
            for (int k = 0; k < verteices.Length; k++)
            {
                uvs[k] = new Vector2(verteices[k].x, verteices[k].z);
                normals[k] = Vector3.up;
            }

            // Sized for trisList.Count minus 2 triangles, e.g. 4 entries give 6 indices; fewer
            // than 2 entries would make the size negative and throw.
            int[] tris = new int[3 * (trisList.Count - 2)];
			GeometricAlgorithm.Triangulation_new(uniqueList, area, trisList, ref tris, 0);
            Area = area;
            Bounds rectBounds = new Bounds();
            Vector3 center = new Vector3(0, 0, 0);
            for (int i = 0; i < verteices.Length; i++)
            {
                center.x += verteices[i].x;
                center.y += verteices[i].y;
                center.z += verteices[i].z;
                rectBounds.Encapsulate(verteices[i]);
            }
            center /= verteices.Length;
            // The same arrays go to the floor, ceiling and roof, in that order.
            CreateMesh(verteices, normals, uvs, tris);
        }




    }
}
