using System;
using System.Collections.Generic;

namespace Dranonor
{
    /// <summary>
    /// Polygon measures and triangulation on the horizontal plane (x, z) in double precision.
    /// Orientation convention: an outline has a positive area when it runs clockwise seen from
    /// above (+y), the winding the engine draws as a face pointing up. Room outlines are made that
    /// way; the outer boundary of a wall layout runs the other way and gets a negative area.
    /// </summary>
    public class GeometricAlgorithm
    {
        private const double Epsilon = 1e-9;
        private const double PointEpsilon = 1e-6;

        /// <summary>
        /// Signed area of the closed outline (the last point joins the first). For example
        /// (0,0,0), (0,0,1), (1,0,1), (1,0,0) gives 1, and the same points in reverse give -1.
        /// Fewer than three points give 0.
        /// </summary>
        public static double area_of_polygon(List<DVector3> points)
        {
            if (points == null || points.Count < 3)
            {
                return 0;
            }
            double sum = 0;
            for (int i = 0, n = points.Count; i < n; i++)
            {
                DVector3 a = points[i];
                DVector3 b = points[(i + 1) % n];
                sum += a.z * b.x - a.x * b.z;
            }
            return sum / 2.0;
        }

        /// <summary>
        /// Where the vertices of poly lie against the outline of container: 0 when all are strictly
        /// inside, 1 when all are inside or on its edges with at least one on an edge, 2 when at
        /// least one lies outside. Two outlines of the same shape give 1 both ways. An empty poly
        /// gives 2.
        /// </summary>
        public static int InsidePolygon(List<DVector3> poly, List<DVector3> container)
        {
            if (poly == null || container == null || poly.Count == 0 || container.Count < 3)
            {
                return 2;
            }
            bool onEdge = false;
            for (int i = 0; i < poly.Count; i++)
            {
                DVector3 p = poly[i];
                if (IsOnOutline(p, container))
                {
                    onEdge = true;
                    continue;
                }
                if (!GraphicAlgorithm.PtInPolygon(p, container))
                {
                    return 2;
                }
            }
            return onEdge ? 1 : 0;
        }

        private static bool IsOnOutline(DVector3 p, List<DVector3> outline)
        {
            for (int i = 0, n = outline.Count; i < n; i++)
            {
                if (DistanceToSegment(p, outline[i], outline[(i + 1) % n]) < 1e-4)
                {
                    return true;
                }
            }
            return false;
        }

        internal static double DistanceToSegment(DVector3 p, DVector3 a, DVector3 b)
        {
            double dx = b.x - a.x;
            double dz = b.z - a.z;
            double len2 = dx * dx + dz * dz;
            double t = 0;
            if (len2 > Epsilon)
            {
                t = ((p.x - a.x) * dx + (p.z - a.z) * dz) / len2;
                t = Math.Max(0, Math.Min(1, t));
            }
            double cx = a.x + t * dx - p.x;
            double cz = a.z + t * dz - p.z;
            return Math.Sqrt(cx * cx + cz * cz);
        }

        /// <summary>
        /// Ear-clipping triangulation of an outline given as a walk: indexList holds, in outline
        /// order, indices into points, and an index may appear more than once, as where a bridge
        /// joins a hole or a wall runs into the room and back. A walk of n entries gives n - 2
        /// triangles, written to tris from position start on (tris needs 3 * (n - 2) places from
        /// there). area is the signed area of the walk; every triangle is written clockwise seen
        /// from above, facing up, whichever way the walk runs. Collinear and doubled-back corners
        /// give triangles of no area, which keeps the count.
        /// </summary>
        public static void Triangulation_new(List<DVector3> points, double area, List<int> indexList, ref int[] tris, int start)
        {
            int n = indexList.Count;
            if (n < 3)
            {
                return;
            }
            // Orientation of the walk: +1 clockwise seen from above (positive area), -1 otherwise.
            double walkArea = area;
            if (Math.Abs(walkArea) < Epsilon)
            {
                List<DVector3> walk = new List<DVector3>(n);
                for (int i = 0; i < n; i++)
                {
                    walk.Add(points[indexList[i]]);
                }
                walkArea = area_of_polygon(walk);
            }
            int orient = walkArea >= 0 ? 1 : -1;

            List<int> ring = new List<int>(indexList);
            int pos = start;

            while (ring.Count > 3)
            {
                int count = ring.Count;
                int ear = -1;

                // Corners that add no area (collinear, doubled back, repeated) go first.
                for (int i = 0; i < count; i++)
                {
                    DVector3 a = points[ring[(i - 1 + count) % count]];
                    DVector3 b = points[ring[i]];
                    DVector3 c = points[ring[(i + 1) % count]];
                    if (Math.Abs(Cross(a, b, c)) <= Epsilon * Scale(a, b, c))
                    {
                        ear = i;
                        break;
                    }
                }

                if (ear < 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (IsEar(points, ring, i, orient))
                        {
                            ear = i;
                            break;
                        }
                    }
                }

                if (ear < 0)
                {
                    // No clean ear, which only happens with self-crossing or badly rounded input:
                    // take the most convex corner so the walk still shrinks and the count holds.
                    double best = double.NegativeInfinity;
                    for (int i = 0; i < count; i++)
                    {
                        DVector3 a = points[ring[(i - 1 + count) % count]];
                        DVector3 b = points[ring[i]];
                        DVector3 c = points[ring[(i + 1) % count]];
                        double cr = Cross(a, b, c) * orient;
                        if (cr > best)
                        {
                            best = cr;
                            ear = i;
                        }
                    }
                }

                int prev = ring[(ear - 1 + count) % count];
                int cur = ring[ear];
                int next = ring[(ear + 1) % count];
                WriteTriangle(points, tris, ref pos, prev, cur, next);
                ring.RemoveAt(ear);
            }

            WriteTriangle(points, tris, ref pos, ring[0], ring[1], ring[2]);
        }

        /// <summary>
        /// Writes the triangle clockwise seen from above. A triangle of no area keeps the walk's
        /// order.
        /// </summary>
        private static void WriteTriangle(List<DVector3> points, int[] tris, ref int pos, int a, int b, int c)
        {
            double cr = Cross(points[a], points[b], points[c]);
            if (cr < 0)
            {
                int t = b;
                b = c;
                c = t;
            }
            tris[pos++] = a;
            tris[pos++] = b;
            tris[pos++] = c;
        }

        /// <summary>
        /// Turn at b on the way a, b, c: positive for a clockwise turn seen from above, the turn a
        /// positive-area outline makes at a convex corner.
        /// </summary>
        private static double Cross(DVector3 a, DVector3 b, DVector3 c)
        {
            double abx = b.x - a.x;
            double abz = b.z - a.z;
            double bcx = c.x - b.x;
            double bcz = c.z - b.z;
            return abz * bcx - abx * bcz;
        }

        private static double Scale(DVector3 a, DVector3 b, DVector3 c)
        {
            double s = Math.Abs(b.x - a.x) + Math.Abs(b.z - a.z) + Math.Abs(c.x - b.x) + Math.Abs(c.z - b.z);
            return Math.Max(1.0, s * s);
        }

        private static bool IsEar(List<DVector3> points, List<int> ring, int i, int orient)
        {
            int count = ring.Count;
            DVector3 a = points[ring[(i - 1 + count) % count]];
            DVector3 b = points[ring[i]];
            DVector3 c = points[ring[(i + 1) % count]];
            if (Cross(a, b, c) * orient <= 0)
            {
                return false;
            }
            for (int k = 0; k < count; k++)
            {
                if (k == i || k == (i - 1 + count) % count || k == (i + 1) % count)
                {
                    continue;
                }
                DVector3 p = points[ring[k]];
                // Points that coincide with a corner of the ear are the other ends of bridges and
                // do not block it.
                if (Same(p, a) || Same(p, b) || Same(p, c))
                {
                    continue;
                }
                if (InTriangle(p, a, b, c, orient))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool Same(DVector3 p, DVector3 q)
        {
            return Math.Abs(p.x - q.x) < PointEpsilon && Math.Abs(p.z - q.z) < PointEpsilon;
        }

        /// <summary>
        /// True when p is inside the triangle or on its edges.
        /// </summary>
        private static bool InTriangle(DVector3 p, DVector3 a, DVector3 b, DVector3 c, int orient)
        {
            double c1 = Cross(a, b, p) * orient;
            double c2 = Cross(b, c, p) * orient;
            double c3 = Cross(c, a, p) * orient;
            return c1 >= -Epsilon && c2 >= -Epsilon && c3 >= -Epsilon;
        }
    }
}
