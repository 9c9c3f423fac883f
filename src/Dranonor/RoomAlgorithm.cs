using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Finds rooms from the walls of a floor plan and builds their floor meshes. The walls and
    /// their corners form a plane graph; every region the walls close off is a room, whose outline
    /// runs clockwise seen from above. A group of walls standing free inside a room becomes an
    /// island of that room, joined into its outline by a bridge, and the outer boundary of each
    /// separate group of walls that no room holds is returned as an outside room that does not
    /// build. Points are relative to the floor plan, at height 0.
    /// </summary>
    public class RoomAlgorithm
    {
        private const float MergeDistance = 0.001f;
        private const double AreaEpsilon = 1e-6;

        private class Vertex
        {
            public WallCorner corner;
            public DVector3 pos;
            public int component = -1;
            // Outgoing neighbours sorted by angle, counter-clockwise in the (x, z) plane.
            public List<int> outs = new List<int>();
        }

        private class Face
        {
            public List<int> walk = new List<int>();
            public double area;
            public int component;
            public List<Face> holes = new List<Face>();
        }

        /// <summary>
        /// One RoomAlgoritmData per room found, rooms first (in the order their outlines are met),
        /// then the outside boundaries with mShouldBuild false. Walls without both corners, or with
        /// both ends on one point, are left out.
        /// </summary>
        public static void AutoDetectRoomCorners(List<Wall> walls, List<WallCorner> corners, out List<RoomAlgoritmData> roomDatas)
        {
            roomDatas = new List<RoomAlgoritmData>();
            if (walls == null || corners == null)
            {
                return;
            }

            List<Vertex> vertices = new List<Vertex>();
            Dictionary<WallCorner, int> cornerIndex = new Dictionary<WallCorner, int>();
            for (int i = 0; i < corners.Count; i++)
            {
                WallCorner corner = corners[i];
                if (corner == null || cornerIndex.ContainsKey(corner))
                {
                    continue;
                }
                DVector3 p = LocalPoint(corner);
                int found = -1;
                for (int k = 0; k < vertices.Count; k++)
                {
                    if (Math.Abs(vertices[k].pos.x - p.x) < MergeDistance && Math.Abs(vertices[k].pos.z - p.z) < MergeDistance)
                    {
                        found = k;
                        break;
                    }
                }
                if (found < 0)
                {
                    Vertex v = new Vertex();
                    v.corner = corner;
                    v.pos = p;
                    vertices.Add(v);
                    found = vertices.Count - 1;
                }
                cornerIndex[corner] = found;
            }

            // Undirected edges, each once.
            HashSet<long> edgeSet = new HashSet<long>();
            List<int[]> edges = new List<int[]>();
            for (int i = 0; i < walls.Count; i++)
            {
                Wall wall = walls[i];
                if (wall == null || wall.StartCorner == null || wall.EndCorner == null)
                {
                    continue;
                }
                int a, b;
                if (!cornerIndex.TryGetValue(wall.StartCorner, out a) || !cornerIndex.TryGetValue(wall.EndCorner, out b) || a == b)
                {
                    continue;
                }
                long key = a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
                if (!edgeSet.Add(key))
                {
                    continue;
                }
                edges.Add(new int[] { a, b });
                vertices[a].outs.Add(b);
                vertices[b].outs.Add(a);
            }

            for (int i = 0; i < vertices.Count; i++)
            {
                Vertex v = vertices[i];
                v.outs.Sort((m, n) => Angle(v, vertices[m]).CompareTo(Angle(v, vertices[n])));
            }

            LabelComponents(vertices);

            // Trace every face: the face to the right of each directed edge.
            HashSet<long> visited = new HashSet<long>();
            List<Face> rooms = new List<Face>();
            List<Face> outers = new List<Face>();
            for (int u = 0; u < vertices.Count; u++)
            {
                for (int k = 0; k < vertices[u].outs.Count; k++)
                {
                    int v = vertices[u].outs[k];
                    if (visited.Contains(Key(u, v)))
                    {
                        continue;
                    }
                    Face face = new Face();
                    face.component = vertices[u].component;
                    int cu = u, cv = v;
                    int guard = 0;
                    while (visited.Add(Key(cu, cv)) && guard++ <= edges.Count * 2 + 1)
                    {
                        face.walk.Add(cu);
                        List<int> outs = vertices[cv].outs;
                        int back = outs.IndexOf(cu);
                        int next = outs[(back + 1) % outs.Count];
                        cu = cv;
                        cv = next;
                    }
                    face.area = GeometricAlgorithm.area_of_polygon(Points(vertices, face.walk));
                    if (face.area > AreaEpsilon)
                    {
                        rooms.Add(face);
                    }
                    else if (face.area < -AreaEpsilon)
                    {
                        outers.Add(face);
                    }
                }
            }

            // An outer boundary that lies inside a room of another group is an island of the
            // smallest such room; the others are outside rooms.
            List<Face> outsides = new List<Face>();
            for (int i = 0; i < outers.Count; i++)
            {
                Face outer = outers[i];
                DVector3 probe = vertices[outer.walk[0]].pos;
                Face holder = null;
                for (int r = 0; r < rooms.Count; r++)
                {
                    Face room = rooms[r];
                    if (room.component == outer.component)
                    {
                        continue;
                    }
                    if (GraphicAlgorithm.PtInPolygon(probe, Points(vertices, room.walk)) && (holder == null || room.area < holder.area))
                    {
                        holder = room;
                    }
                }
                if (holder != null)
                {
                    holder.holes.Add(outer);
                }
                else
                {
                    outsides.Add(outer);
                }
            }

            for (int r = 0; r < rooms.Count; r++)
            {
                roomDatas.Add(MakeData(vertices, edges, rooms[r], true));
            }
            for (int i = 0; i < outsides.Count; i++)
            {
                roomDatas.Add(MakeData(vertices, edges, outsides[i], false));
            }
        }

        /// <summary>
        /// The corners' positions relative to their floor plan, at height 0, turned clockwise seen
        /// from above if they were given the other way round.
        /// </summary>
        public static List<DVector3> WallCorners2DVector3List(List<WallCorner> corners)
        {
            List<DVector3> points = new List<DVector3>();
            if (corners == null)
            {
                return points;
            }
            for (int i = 0; i < corners.Count; i++)
            {
                if (corners[i] != null)
                {
                    points.Add(LocalPoint(corners[i]));
                }
            }
            if (GeometricAlgorithm.area_of_polygon(points) < 0)
            {
                points.Reverse();
            }
            return points;
        }

        /// <summary>
        /// Triangulates the outline and hands the mesh to the room's floor, ceilings and roof. The
        /// vertices are the distinct outline points, the UVs their x and z in metres and the normals
        /// point up. The room's Area is set to the outline's area. Fewer than three outline points
        /// build nothing.
        /// </summary>
        public static void CreateRoomMesh(Room room, List<DVector3> points)
        {
            if (room == null || points == null || points.Count < 3)
            {
                Debug.Log("room outline has fewer than three points");
                return;
            }
            double area = GeometricAlgorithm.area_of_polygon(points);

            List<DVector3> unique = new List<DVector3>();
            Dictionary<DVector3, int> map = new Dictionary<DVector3, int>();
            List<int> walk = new List<int>();
            for (int i = 0; i < points.Count; i++)
            {
                DVector3 p = points[i];
                int index;
                if (!map.TryGetValue(p, out index))
                {
                    unique.Add(p);
                    index = unique.Count - 1;
                    map[p] = index;
                }
                walk.Add(index);
            }

            Vector3[] vertices = new Vector3[unique.Count];
            Vector3[] normals = new Vector3[unique.Count];
            Vector2[] uvs = new Vector2[unique.Count];
            for (int i = 0; i < unique.Count; i++)
            {
                vertices[i] = unique[i].ToVector3();
                uvs[i] = new Vector2(vertices[i].x, vertices[i].z);
                normals[i] = Vector3.up;
            }

            int[] tris = new int[3 * (walk.Count - 2)];
            GeometricAlgorithm.Triangulation_new(unique, area, walk, ref tris, 0);
            room.Area = area;
            room.CreateMesh(vertices, normals, uvs, tris);
        }

        private static RoomAlgoritmData MakeData(List<Vertex> vertices, List<int[]> edges, Face face, bool build)
        {
            List<int> walk = new List<int>(face.walk);
            List<int> outsideIndex = null;
            List<List<int>> insideIndex = null;
            List<int> origin = null;

            if (face.holes.Count > 0)
            {
                // Tracks, for each walk entry, which loop it came from: -1 the outline, h the
                // hole h.
                origin = new List<int>();
                for (int i = 0; i < walk.Count; i++)
                {
                    origin.Add(-1);
                }
                List<int[]> bridges = new List<int[]>();
                for (int h = 0; h < face.holes.Count; h++)
                {
                    Bridge(vertices, edges, bridges, walk, origin, face.holes[h].walk, h);
                }
                outsideIndex = new List<int>();
                insideIndex = new List<List<int>>();
                for (int h = 0; h < face.holes.Count; h++)
                {
                    insideIndex.Add(new List<int>());
                }
                for (int i = 0; i < origin.Count; i++)
                {
                    if (origin[i] < 0)
                    {
                        outsideIndex.Add(i);
                    }
                    else
                    {
                        insideIndex[origin[i]].Add(i);
                    }
                }
            }

            RoomAlgoritmData data = new RoomAlgoritmData();
            data.mShouldBuild = build;
            for (int i = 0; i < walk.Count; i++)
            {
                Vertex v = vertices[walk[i]];
                data.mSurroundPoints.Add(v.pos);
                data.mSurroundCorners.Add(v.corner.ID);
            }
            data.outside_poly_index = outsideIndex;
            data.inside_poly_list_index = insideIndex;
            data.BuildSimplyPolyData();
            return data;
        }

        /// <summary>
        /// Joins the hole's walk into the outline walk through the nearest pair of points whose
        /// joining segment crosses no wall and no earlier bridge: out along the bridge, once round
        /// the hole, and back.
        /// </summary>
        private static void Bridge(List<Vertex> vertices, List<int[]> edges, List<int[]> bridges, List<int> walk, List<int> origin, List<int> hole, int holeNo)
        {
            int bestI = -1, bestJ = -1;
            double bestD = double.MaxValue;
            int fallbackI = 0, fallbackJ = 0;
            double fallbackD = double.MaxValue;
            for (int i = 0; i < walk.Count; i++)
            {
                DVector3 a = vertices[walk[i]].pos;
                for (int j = 0; j < hole.Count; j++)
                {
                    DVector3 b = vertices[hole[j]].pos;
                    double d = DVector3.Distance(a, b);
                    if (d < fallbackD)
                    {
                        fallbackD = d;
                        fallbackI = i;
                        fallbackJ = j;
                    }
                    if (d >= bestD || !Visible(vertices, edges, bridges, walk[i], hole[j]))
                    {
                        continue;
                    }
                    bestD = d;
                    bestI = i;
                    bestJ = j;
                }
            }
            if (bestI < 0)
            {
                bestI = fallbackI;
                bestJ = fallbackJ;
            }
            bridges.Add(new int[] { walk[bestI], hole[bestJ] });

            List<int> insert = new List<int>();
            List<int> insertOrigin = new List<int>();
            for (int k = 0; k <= hole.Count; k++)
            {
                insert.Add(hole[(bestJ + k) % hole.Count]);
                insertOrigin.Add(holeNo);
            }
            insert.Add(walk[bestI]);
            insertOrigin.Add(origin[bestI]);
            walk.InsertRange(bestI + 1, insert);
            origin.InsertRange(bestI + 1, insertOrigin);
        }

        private static bool Visible(List<Vertex> vertices, List<int[]> edges, List<int[]> bridges, int a, int b)
        {
            Vector3 pa = vertices[a].pos.ToVector3();
            Vector3 pb = vertices[b].pos.ToVector3();
            Vector3[] seg = new Vector3[] { pa, pb };
            for (int pass = 0; pass < 2; pass++)
            {
                List<int[]> list = pass == 0 ? edges : bridges;
                for (int i = 0; i < list.Count; i++)
                {
                    int e0 = list[i][0];
                    int e1 = list[i][1];
                    if (e0 == a || e0 == b || e1 == a || e1 == b)
                    {
                        continue;
                    }
                    Vector3[] other = new Vector3[] { vertices[e0].pos.ToVector3(), vertices[e1].pos.ToVector3() };
                    if (GraphicAlgorithm.CheckLineSegmentIntersect(seg, other))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private static void LabelComponents(List<Vertex> vertices)
        {
            int label = 0;
            for (int i = 0; i < vertices.Count; i++)
            {
                if (vertices[i].component >= 0)
                {
                    continue;
                }
                Stack<int> stack = new Stack<int>();
                stack.Push(i);
                vertices[i].component = label;
                while (stack.Count > 0)
                {
                    int v = stack.Pop();
                    for (int k = 0; k < vertices[v].outs.Count; k++)
                    {
                        int w = vertices[v].outs[k];
                        if (vertices[w].component < 0)
                        {
                            vertices[w].component = label;
                            stack.Push(w);
                        }
                    }
                }
                label++;
            }
        }

        private static List<DVector3> Points(List<Vertex> vertices, List<int> walk)
        {
            List<DVector3> pts = new List<DVector3>(walk.Count);
            for (int i = 0; i < walk.Count; i++)
            {
                pts.Add(vertices[walk[i]].pos);
            }
            return pts;
        }

        private static double Angle(Vertex from, Vertex to)
        {
            return Math.Atan2(to.pos.z - from.pos.z, to.pos.x - from.pos.x);
        }

        private static long Key(int a, int b)
        {
            return ((long)a << 32) | (uint)b;
        }

        /// <summary>
        /// The corner's position relative to its floor plan, at height 0.
        /// </summary>
        private static DVector3 LocalPoint(WallCorner corner)
        {
            Vector3 p = corner.Position;
            BaseObject plan = corner.ParentObject;
            while (plan != null && !(plan is FloorPlan))
            {
                plan = plan.ParentObject;
            }
            if (plan != null)
            {
                p -= plan.transform.position;
            }
            return new DVector3(p.x, 0, p.z);
        }
    }
}
