/*
 * Builds 2D cross-section outlines that a loft sweeps along a path: a circle, an equilateral
 * triangle, a square and a thin flat plate. GetSection picks the generator from a SectionType and
 * a size. Every generator returns a new list of points in counterclockwise order around the
 * origin.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dranonor
{
    public class LoftSection
    {

        public enum SectionType
        {
            Circle,
            Triangle,
            Square,
            PlatPlane,
        }

        /// <summary>
        /// Places seg points on a circle of radius r, starting at (r, 0) and stepping
        /// counterclockwise by 6.283/seg radians. With seg 36 the step is about 0.1745. The first
        /// point is not repeated at the end. With seg 0 or less the loop never runs and the list is
        /// empty.
        /// </summary>
        public static List<Vector2> GenerateCircle(float r, int seg)
        {
            List<Vector2> list = new List<Vector2>();
            float angleDelt = 6.283f / seg;
            for (int i = 0; i < seg; i++)
            {
                Vector2 pt = new Vector2(r * Mathf.Cos(i * angleDelt), r * Mathf.Sin(i * angleDelt));
                list.Add(pt);
            }
            return list;
        }
        /// <summary>
        /// Equilateral triangle whose corners lie mul from the origin, top corner first. For mul 1
        /// the points are (0, 1), (-0.866, -0.5) and (0.866, -0.5).
        /// </summary>
        public static List<Vector2> GenerateTriangle(float mul)
        {
            Vector2 point1 = new Vector2(0, mul);
            Vector2 point2 = new Vector2(-mul * Mathf.Cos(Mathf.PI / 6), -mul * Mathf.Sin(Mathf.PI / 6));
            Vector2 point3 = new Vector2(mul * Mathf.Cos(Mathf.PI / 6), -mul * Mathf.Sin(Mathf.PI / 6));
            List<Vector2> sectionPoints = new List<Vector2>();
            sectionPoints.Add(point1);
            sectionPoints.Add(point2);
            sectionPoints.Add(point3);

            return sectionPoints;
        }
        /// <summary>
        /// Square with half-side mul, with corners ordered from top-right counterclockwise. The two
        /// top corners sit 0.001 further left than the bottom ones.
        /// </summary>
        public static List<Vector2> GenreateSquare(float mul)
        {
            float r = mul;
            Vector2 point1 = new Vector2(r - 0.001f, r);
            Vector2 point2 = new Vector2(-r - 0.001f, r);
            Vector2 point3 = new Vector2(-r, -r);
            Vector2 point4 = new Vector2(r, -r);
            List<Vector2> sectionPoints = new List<Vector2>();
            sectionPoints.Add(point1);
            sectionPoints.Add(point2);
            sectionPoints.Add(point3);
            sectionPoints.Add(point4);
            return sectionPoints;
        }

        /// <summary>
        /// Flat plate 0.2 wide and 0.02 thick, centred on the origin, with the same corner order
        /// and the same 0.001 top offset as the square.
        /// </summary>
        public static List<Vector2> GenreatePlane()
        {
            float r = 0.1f;
            Vector2 point1 = new Vector2(r - 0.001f, 0.01f);
            Vector2 point2 = new Vector2(-r - 0.001f, 0.01f);
            Vector2 point3 = new Vector2(-r, -0.01f);
            Vector2 point4 = new Vector2(r, -0.01f);
            List<Vector2> sectionPoints = new List<Vector2>();
            sectionPoints.Add(point1);
            sectionPoints.Add(point2);
            sectionPoints.Add(point3);
            sectionPoints.Add(point4);
            return sectionPoints;
        }

        /// <summary>
        /// Same plate with half-width mul instead of 0.1; the thickness stays 0.02 whatever mul is.
        /// </summary>
        public static List<Vector2> GenreatePlane(float mul)
        {
            float r = mul;
            Vector2 point1 = new Vector2(r - 0.001f, 0.01f);
            Vector2 point2 = new Vector2(-r - 0.001f, 0.01f);
            Vector2 point3 = new Vector2(-r, -0.01f);
            Vector2 point4 = new Vector2(r, -0.01f);
            List<Vector2> sectionPoints = new List<Vector2>();
            sectionPoints.Add(point1);
            sectionPoints.Add(point2);
            sectionPoints.Add(point3);
            sectionPoints.Add(point4);
            return sectionPoints;
        }

        // 静态方法，给外部调用
        public static List<Vector2> GetSection(float radius, SectionType type)
        {
            // Circle uses 36 segments, and any value outside the four named types also falls back
            // to a 36-segment circle.
            switch (type)
            {
                case SectionType.Circle:
                    return GenerateCircle(radius, 36);
                case SectionType.Square:
                    return GenreateSquare(radius);
                case SectionType.Triangle:
                    return GenerateTriangle(radius);
                case SectionType.PlatPlane:
                    return GenreatePlane(radius);
                default:
                    return GenerateCircle(radius, 36);
            }
        }
    }
}
