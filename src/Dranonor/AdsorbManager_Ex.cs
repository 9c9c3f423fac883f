using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Snapping of a point on the current floor to the nearest wall or wall corner. Only objects
    /// that are pickable and shown take part, so a tool can keep the objects it is moving out of it
    /// by turning their picking off. Distances are measured in the x/z plane.
    /// </summary>
    public static class AdsorbManager_Ex
    {
        /// <summary>
        /// A wall snaps within this distance of its centre line, plus half its thickness.
        /// </summary>
        public const float WallAdsorbDistance = 0.3f;
        /// <summary>
        /// A corner snaps within this distance.
        /// </summary>
        public const float CornerAdsorbDistance = 0.4f;
        /// <summary>
        /// The object snapped to keeps its hold until the point is this many times the snap
        /// distance away, so the snap does not flicker between two close objects.
        /// </summary>
        public const float KeepFactor = 1.5f;

        public static T GetAdsorbObj<T>(Vector3 pos) where T : BaseObject
        {
            return GetAdsorbObj<T>(pos, null);
        }

        /// <summary>
        /// Nearest wall (for a wall type) or corner (for a corner type) of FloorPlan.current within
        /// its snap distance of pos, or null. current, the object snapped to so far, is kept while
        /// pos stays within the wider keep distance of it.
        /// </summary>
        public static T GetAdsorbObj<T>(Vector3 pos, T current) where T : BaseObject
        {
            FloorPlan plan = FloorPlan.current;
            if (plan == null)
            {
                return null;
            }

            if (typeof(WallCorner).IsAssignableFrom(typeof(T)))
            {
                WallCorner keep = current as WallCorner;
                if (IsAdsorbable(keep) && keep.ParentObject == plan
                    && CornerDistance(keep, pos) <= CornerAdsorbDistance * KeepFactor)
                {
                    return current;
                }
                return FindCorner(plan.cornerList, pos, CornerAdsorbDistance) as T;
            }

            if (typeof(Wall).IsAssignableFrom(typeof(T)))
            {
                Wall keep = current as Wall;
                if (IsAdsorbable(keep) && keep.ParentObject == plan && HasEnds(keep)
                    && WallDistance(keep, pos) <= WallReach(keep) * KeepFactor)
                {
                    return current;
                }
                return FindWall(plan.wallList, pos) as T;
            }

            return null;
        }

        private static bool IsAdsorbable(BaseObject obj)
        {
            return obj != null && obj.PickEnabled && obj.IsShown && obj.gameObject.activeInHierarchy;
        }

        private static bool HasEnds(Wall wall)
        {
            return wall.StartCorner != null && wall.EndCorner != null;
        }

        private static Vector2 XZ(Vector3 v)
        {
            return new Vector2(v.x, v.z);
        }

        private static float CornerDistance(WallCorner corner, Vector3 pos)
        {
            return Vector2.Distance(XZ(corner.Position), XZ(pos));
        }

        /// <summary>
        /// Distance from pos to the wall's centre segment.
        /// </summary>
        private static float WallDistance(Wall wall, Vector3 pos)
        {
            Vector2 a = XZ(wall.StartCorner.Position);
            Vector2 b = XZ(wall.EndCorner.Position);
            Vector2 p = XZ(pos);
            Vector2 ab = b - a;
            float len2 = ab.sqrMagnitude;
            if (len2 < 0.000001f)
            {
                return Vector2.Distance(a, p);
            }
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / len2);
            return Vector2.Distance(a + ab * t, p);
        }

        private static float WallReach(Wall wall)
        {
            return WallAdsorbDistance + Mathf.Max(wall.Thick, 0f) * 0.5f;
        }

        private static WallCorner FindCorner(List<WallCorner> corners, Vector3 pos, float maxDistance)
        {
            WallCorner best = null;
            float bestDistance = maxDistance;
            for (int i = 0; i < corners.Count; i++)
            {
                WallCorner corner = corners[i];
                if (!IsAdsorbable(corner))
                {
                    continue;
                }
                float d = CornerDistance(corner, pos);
                if (d <= bestDistance)
                {
                    best = corner;
                    bestDistance = d;
                }
            }
            return best;
        }

        private static Wall FindWall(List<Wall> walls, Vector3 pos)
        {
            Wall best = null;
            float bestDistance = float.MaxValue;
            for (int i = 0; i < walls.Count; i++)
            {
                Wall wall = walls[i];
                if (!IsAdsorbable(wall) || !HasEnds(wall))
                {
                    continue;
                }
                float d = WallDistance(wall, pos);
                if (d <= WallReach(wall) && d < bestDistance)
                {
                    best = wall;
                    bestDistance = d;
                }
            }
            return best;
        }
    }
}
