using System.Collections.Generic;
using UnityEngine;
using System;

namespace Dranonor
{
    /// <summary>
    /// Stateless static helpers that compare a wall's PathPoints and WallCorners with the other
    /// walls of a FloorPlan. They find crossing points and overlapping stretches, and work out
    /// which pieces of a new wall remain once collinear existing walls are subtracted.
    /// </summary>
    public class WallsAlgorithm
    {
        public WallsAlgorithm()
        {

        }

        /// <summary>
        /// Only delegates: both walls' PathPoints arrays go to GraphicAlgorithm.IsSegmentsOverlap,
        /// and its answer is returned unchanged.
        /// </summary>
        public static bool IsWallOverlap(Wall wallA, Wall wallB)
        {
            return GraphicAlgorithm.IsSegmentsOverlap(wallA.PathPoints, wallB.PathPoints);
        }

        /// <summary>
        /// Insertion sort of corners by position along the wall's direction. Each corner goes
        /// before the first already-placed corner that lies ahead of it along dir (negative dot
        /// product), or is appended if none does. Example with dir (1,0,0) and corners at x = 5, 2,
        /// 8: res = [5]; for 2, 2-5 = -3 &lt; 0 at j = 0, so [2,5]; for 8, the differences +3 and
        /// +6 are not negative, so it is appended, [2,5,8]. A corner with an equal projection (dot
        /// 0) goes after those already placed.
        /// </summary>
        public static List<WallCorner> SortWallCorner(Wall wall, List<WallCorner> corners)
        {
            // With fewer than two corners the input list itself is returned, not a new list, and
            // the wall type is not checked. The throw below therefore only happens for two or more
            // corners.
            if (corners.Count < 2)
            {
                return corners;
            }
            List<WallCorner> res = new List<WallCorner>();

            if (wall is StraightManualWall || wall is PrefabWall)
            {
                // Only the component of each difference along dir counts, so corners lying off the
                // wall's line are ordered by their projection onto it.
                Vector3 dir = wall.GetDirection();
                res.Add(corners[0]);
                for (int i = 1; i < corners.Count; i++)
                {
                    int insertIndex = -1;
                    for (int j = 0; j < res.Count; j++)
                    {
                        Vector3 diff = corners[i].Position - res[j].Position;
                        if (Vector3.Dot(diff, dir) < 0)
                        {
                            insertIndex = j;
                            break;
                        }
                    }
                    if (insertIndex != -1)
                    {
                        res.Insert(insertIndex, corners[i]);
                    }
                    else
                    {
                        res.Add(corners[i]);
                    }
                }
            }
            else
            {
                throw new Exception(wall.name + "is not wall type!");
            }
            return res;
        }

        /// <summary>
        /// Delegates to GraphicAlgorithm.CheckLineSegmentIntersect on both PathPoints arrays.
        /// CalSingleWallIntersection uses this as the gate before asking CalWallsIntersectPos for a
        /// position.
        /// </summary>
        public static bool IsWallsIntersect(Wall wallA, Wall wallB)
        {
            return GraphicAlgorithm.CheckLineSegmentIntersect(wallA.PathPoints, wallB.PathPoints);
        }

        /// <summary>
        /// Returns at most one point, and an empty list unless both walls have exactly two path
        /// points. A shared WallCorner wins over geometry: when the walls meet at a corner object,
        /// that corner's position is returned without any line calculation.
        /// </summary>
        private static List<Vector3> CalWallsIntersectPos(Wall wallA, Wall wallB)
        {
            List<Vector3> res = new List<Vector3>();


            if (wallA.PathPoints.Length == 2 && wallB.PathPoints.Length == 2)
            {
                // Checked before the parallel test, so two collinear walls that share a corner
                // still yield that corner instead of throwing.
                if (wallA.StartCorner.Equals(wallB.StartCorner) || wallA.EndCorner.Equals(wallB.StartCorner))
                {
                    res.Add(wallB.StartCorner.Position);
                }
                else if (wallA.StartCorner.Equals(wallB.EndCorner) || wallA.EndCorner.Equals(wallB.EndCorner))
                {
                    res.Add(wallB.EndCorner.Position);
                }
                else
                {
                    // The parallel test compares |dot| with 1 exactly. When the exception
                    // propagates, both walls are left coloured blue, which marks the pair in the
                    // scene.
                    if (Mathf.Abs(Vector3.Dot(wallA.GetDirection(), wallB.GetDirection())).Equals(1))
                    {
                        wallA.SetColor(Color.blue);
                        wallB.SetColor(Color.blue);
                        throw new Exception("walls can not intersect!");
                    }
                    // The position is computed from each wall's start position and direction;
                    // callers only get here after IsWallsIntersect has accepted the pair.
                    res.Add(GraphicAlgorithm.GetIntersectPos(wallA.StartCorner.Position, wallA.GetDirection(), wallB.StartCorner.Position, wallB.GetDirection()));
                }
            }
            return res;
        }

        /// <summary>
        /// Builds the list of points on wallA where the other walls meet it, leaving out wallA's
        /// own endpoints, so the result is where wallA is to be split. Example: wallA runs (0,0,0)
        /// to (10,0,0), wallB runs (5,0,-5) to (5,0,5), and wallC starts at wallA's end corner.
        /// wallB gives (5,0,0); wallC gives its start corner position (10,0,0), which equals
        /// wallA's end and is dropped. No de-duplication is done, so two walls meeting wallA at one
        /// spot add that point twice.
        /// </summary>
        public static List<Vector3> CalSingleWallIntersection(Wall wallA, List<Wall> allWalls)
        {
            FloorPlan floorPlan = wallA.ParentObject.GetComponent<FloorPlan>();

            List<Vector3> pointList = new List<Vector3>();
            foreach (Wall wallB in allWalls)
            {
                // CalIntersectedInfo passes the same list it iterates, so wallA is normally in
                // allWalls and is skipped here rather than intersected with itself.
                if (wallA.Equals(wallB))
                {
                    continue;
                }
                if (IsWallsIntersect(wallA, wallB))
                {
                    // This is an approximate form of the parallel test that throws in
                    // CalWallsIntersectPos, so parallel pairs are skipped here and never reach that throw.
                    if (!Mathf.Approximately(Mathf.Abs(Vector3.Dot(wallA.GetDirection(), wallB.GetDirection())), 1f))
                    {
                        List<Vector3> interectPoints = CalWallsIntersectPos(wallA, wallB);
                        for (int i = 0; i < interectPoints.Count; i++)
                        {
                            Vector3 interectPoint = interectPoints[i];
                            // Approximate comparison, so an intersection within tolerance of
                            // either end of wallA is not reported; only interior points are kept.
                            if (Util.IsVector3ApproximatelyEqual(wallA.StartCorner.Position, interectPoint) || Util.IsVector3ApproximatelyEqual(wallA.EndCorner.Position, interectPoint))
                            {
                                continue;
                            }
                            pointList.Add(interectPoint);
                        }
                    }
                }
            }
            return pointList;

        }

        /// <summary>
        /// Gathers the given walls plus every wall the floor plan reports as intersecting any of
        /// them. Each of those walls is then mapped to its interior intersection points against the
        /// whole group; walls with none get no entry. An empty input gives an empty dictionary, and
        /// no floor plan is looked up.
        /// </summary>
        public static Dictionary<Wall, List<Vector3>> CalIntersectedInfo(List<Wall> walls)
        {
            FloorPlan floorPlan = null;
            List<Wall> relatedWalls = walls;

            for (int i = 0; i < walls.Count; i++)
            {
                Wall wall = walls[i];
                // Looked up once, from the first wall only, so every wall in the list is treated
                // as belonging to that wall's floor plan.
                if (floorPlan == null)
                {
                    floorPlan = Util.GetFloorPlan(wall.ParentObject);
                }
                List<Wall> intersectWalls;
                floorPlan.GetIntersectWalls(wall, out intersectWalls);
                relatedWalls = Util.MergeList(relatedWalls, intersectWalls);
            }

            Dictionary<Wall, List<Vector3>> infoMap = new Dictionary<Wall, List<Vector3>>();

            foreach (Wall wall in relatedWalls)
            {
                List<Vector3> posList = CalSingleWallIntersection(wall, relatedWalls);
                if (posList.Count > 0)
                {
                    // Dictionary.Add throws on a repeated key, so relatedWalls must hold each wall
                    // only once.
                    infoMap.Add(wall, posList);
                }
            }
            return infoMap;
        }

        /// <summary>
        /// 传入的墙的交点 - 包含自己
        /// </summary>
        /// <param name="wall"></param>
        /// <returns></returns>
        public static Dictionary<Wall, List<Vector3>> CalIntersectedInfo(Wall wall)
        {
            FloorPlan floorPlan = null;
            List<Wall> relatedWalls = new List<Wall>();

            relatedWalls.Add(wall);

            if (floorPlan == null)
            {
                floorPlan = Util.GetFloorPlan(wall.ParentObject);
            }
            List<Wall> intersectWalls;
            floorPlan.GetIntersectWalls(wall, out intersectWalls);
            relatedWalls = Util.MergeList(relatedWalls, intersectWalls);

            Dictionary<Wall, List<Vector3>> infoMap = new Dictionary<Wall, List<Vector3>>();

            foreach (Wall wallInfo in relatedWalls)
            {
                List<Vector3> posList = CalSingleWallIntersection(wallInfo, relatedWalls);
                if (posList.Count > 0)
                {
                    infoMap.Add(wallInfo, posList);
                }
            }
            return infoMap;
        }
        /// <summary>
        /// 生成切割线段
        /// </summary>
        /// <param name="wall"></param>
        /// <param name="floorPlan"></param>
        /// <param name="splitMap">切割墙-切割点集合</param>
        /// <param name="newSegs">新墙的线段集合</param>
        /// <returns></returns>
        public static bool GenerateSplitSegements(Wall wall, FloorPlan floorPlan, out Dictionary<Wall, List<Vector3>> splitMap, out List<Vector3[]> newSegs)
        {
            newSegs = new List<Vector3[]>();
            splitMap = new Dictionary<Wall, List<Vector3>>();

            Vector3[] wallPos = wall.PathPoints;

             List<Wall> wallList = floorPlan.wallList;
            bool isOverlap = false;

            // The wall itself is in wallList, and CalOverlapInfo skips it through Equals. splitMap
            // is filled inside that call through its ref parameter, and the returned pieces are
            // merged into the just-created newSegs.
            Util.MergeList(CalOverlapInfo(wall, wallList, ref isOverlap, ref splitMap), ref newSegs);

            return isOverlap;
        }

        /// <summary>
        /// Runs each segment in newSegs against every wall of the floor plan with the segment
        /// overload of CalOverlapInfo, then calls itself on the collected segments. When no overlap
        /// was seen or nothing was collected, newSegs is returned as given.
        /// </summary>
        private static List<Vector3[]> CalNewNewSegsByNewSegs(List<Vector3[]> newSegs, FloorPlan floorPlan)
        {
            List<Wall> wallList = floorPlan.wallList;
            List<Vector3[]> newlySegments = new List<Vector3[]>();

            Dictionary<Wall, List<Vector3>> spliteMap = new Dictionary<Wall, List<Vector3>> ();
            // Shared by every CalOverlapInfo call in this pass. That overload only ever sets it to
            // true, so one overlapping pair anywhere makes the whole pass count as overlapping.
            bool isOverlap = false;

            for (int i = 0; i < wallList.Count; i++)
            {
                Wall wall = wallList[i];

                for (int j = newSegs.Count - 1; j > -1; j--)
                {
                    Vector3[] tmpNewSegment = newSegs[j];
                    List<Vector3[]> aOverlapInfo =  CalOverlapInfo(tmpNewSegment, wall, ref isOverlap, ref spliteMap);
                    for (int k = aOverlapInfo.Count - 1; k > -1; k--)
                    {
                        // List.Contains on Vector3[] compares array references. Only an array
                        // CalOverlapInfo hands back unchanged (segA itself, from its fallback at
                        // the end) is collected; newly built pieces never are.
                        if (newSegs.Contains(aOverlapInfo[k]))
                        {
                            newlySegments.Add(aOverlapInfo[k]);
                        }
                    }
                }
            }

            if (!isOverlap)
            {
                return newSegs;
            }
            if (newlySegments.Count == 0)
            {
                return newSegs;
            }
            return CalNewNewSegsByNewSegs(newlySegments, floorPlan);
        }

        /// <summary>
        /// Returns the first wall in wallList whose corners are exactly these two, in either order,
        /// or null. CalOverlapInfo uses it to tell whether an end piece is already covered by an
        /// existing wall.
        /// </summary>
        private static Wall GetWallByCorners(WallCorner startCorner, WallCorner endCorner, List<Wall> wallList)
        {
            for (int i = 0; i < wallList.Count; i++)
            {
                Wall wall = wallList[i];
                if (wall.StartCorner.Equals(startCorner)&& wall.EndCorner.Equals(endCorner))
                {
                    return wall;
                }
                if (wall.StartCorner.Equals(endCorner) && wall.EndCorner.Equals(startCorner))
                {
                    return wall;
                }
            }
            return null;
        }

        /// <summary>
        /// Subtracts collinear existing walls from wall: it collects the overlapping walls, orders
        /// all involved corners along the wall, and returns the end pieces that start at one of the
        /// wall's own corners and aren't already an existing wall. When both end pieces exist they
        /// are returned at once; otherwise the wall's endpoints lying on an overlapping wall go
        /// into splitMap. With no overlap the whole wall comes back as one segment.
        /// </summary>
        private static List<Vector3[]> CalOverlapInfo(Wall wall, List<Wall> wallList, ref bool isOverlap, ref Dictionary<Wall, List<Vector3>> splitMap)
        {
            Vector3[] wallPos = wall.PathPoints;
            List<Wall> overlapWalls = new List<Wall>();
            for (int i = 0; i < wallList.Count; i++)
            {
                Wall tmpWall = wallList[i];
                Vector3[] tmpPos = tmpWall.PathPoints;

                if (tmpWall.Equals(wall))
                {
                    continue;
                }

                if (GraphicAlgorithm.IsSegmentsOverlap(wallPos, tmpPos))
                {
                    overlapWalls.Add(tmpWall);
                }
            }

            // Overwrites the caller's flag in both branches, unlike the segment overload, which
            // only sets it to true.
            if (overlapWalls.Count > 0)
            {
                isOverlap = true;
            }
            else
            {
                isOverlap = false;
            }

            // A single overlapping wall with the very same two corners means the wall duplicates
            // it: nothing new is produced and splitMap is left untouched.
            if (overlapWalls.Count == 1)
            {
                Wall target = overlapWalls[0];
                if (target.StartCorner.Equals(wall.StartCorner) && target.EndCorner.Equals(wall.EndCorner))
                {
                    return new List<Vector3[]>();
                }
                else if (target.StartCorner.Equals(wall.EndCorner) && target.EndCorner.Equals(wall.StartCorner))
                {
                    return new List<Vector3[]>();
                }
            }
            

            // Corner objects are de-duplicated by Contains, so corners shared with overlapping
            // walls appear once. The wall's own two corners are always added first, start before
            // end.
            List<WallCorner> wallCornerList = new List<WallCorner>();
            wallCornerList.Add(wall.StartCorner);
            wallCornerList.Add(wall.EndCorner);
            for (int i = 0; i < overlapWalls.Count; i++)
            {
                Wall halfWall = overlapWalls[i];
                if (!wallCornerList.Contains(halfWall.StartCorner))
                {
                    wallCornerList.Add(halfWall.StartCorner);
                }
                if (!wallCornerList.Contains(halfWall.EndCorner))
                {
                    wallCornerList.Add(halfWall.EndCorner);
                }
            }
            
            // Direction from the first path point to the second, used only through the angle test
            // below.
            Vector3 dir = (wallPos[1] - wallPos[0]);
            dir.Normalize();

            List<WallCorner> newCornerList = new List<WallCorner>();
            List<float> pointDistance = new List<float>();

            for (int i = 0; i < wallCornerList.Count; i++)
            {
                WallCorner tmpCorner = wallCornerList[i];
                if (i == 0)
                {
                    pointDistance.Add(0);
                    newCornerList.Add(wallCornerList[i]);
                    continue;
                }
                // Each corner gets a signed distance from newCornerList[0]: its full distance,
                // negated when it lies more than 90° from dir. Example: wall A at 0 to B at 10,
                // one overlapping wall C at 4 to D at 15. A gives 0; B at 10 gives [A,B]; C at 4
                // is inserted before B, giving [A,C,B]; D at 15 is appended, giving [A,C,B,D] with
                // distances [0,4,10,15].
                Vector3 tDir = (tmpCorner.Position - newCornerList[0].Position);
                float proChange = 0;

                if (Vector3.Angle((tDir), dir) > 90 )
                {
                    proChange = -tDir.magnitude;
                }
                else
                {
                    proChange = tDir.magnitude;
                }

                int index = -1;
                // Insertion keeps pointDistance and newCornerList index-aligned and ascending; a
                // distance equal to an existing one goes after it.
                for (int j = 0; j < pointDistance.Count; j++)
                {
                    if (proChange < pointDistance[j])
                    {
                        index = j;
                        break;
                    }
                }
                if (index == -1)
                {
                    pointDistance.Add(proChange);
                    newCornerList.Add(tmpCorner);
                }
                else
                {
                    pointDistance.Insert(index, proChange);
                    newCornerList.Insert(index, tmpCorner);
                }
            }

            List<Vector3[]> wallSettings = new List<Vector3[]>();

            // The first end piece exists only if the first sorted corner is one of the wall's own
            // corners, so the wall reaches at least as far as every overlapping wall on that side.
            // The span to the next corner must also not be an existing wall. In the A,C,B,D
            // example this gives A to C, since the overlapping wall is C to D.
            if (newCornerList[0].Equals(wall.StartCorner)|| newCornerList[0].Equals(wall.EndCorner))
            {
                Wall tmpWall = GetWallByCorners(newCornerList[0], newCornerList[1], overlapWalls);
                if (tmpWall == null)
                {
                    wallSettings.Add(new Vector3[]
                    {
                    newCornerList[0].Position,
                    newCornerList[1].Position
                    });
                }
            }

            // lastIndex > 1 needs three or more corners, so a wall with no overlap yields only the
            // single piece from the first check. In the example D is not one of the wall's
            // corners, so no second piece is made.
            int lastIndex = newCornerList.Count-1;
            if (lastIndex > 1 && (newCornerList[lastIndex].Equals(wall.StartCorner) || newCornerList[lastIndex].Equals(wall.EndCorner)))
            {
                Wall tmpWall = GetWallByCorners(newCornerList[lastIndex], newCornerList[lastIndex - 1], overlapWalls);
                if (tmpWall == null)
                {
                    wallSettings.Add(new Vector3[]
                    {
                    newCornerList[lastIndex].Position,
                    newCornerList[lastIndex - 1].Position
                    });
                }
            }
            // Two pieces mean both ends of the sorted list are the wall's own corners, as when an
            // existing wall lies inside it. For example, A at 0 to B at 10 around an existing wall
            // from 3 to 6 gives 0–3 and 10–6. This path records no split points.
            if (wallSettings.Count == 2)
            {
                return wallSettings;
            }

            // Otherwise each wall endpoint that IsPointOnWall places on an overlapping wall is
            // stored as a point at which that existing wall is to be split. In the A,C,B,D
            // example, B at 10 is recorded for the wall C to D.
            for (int i = 0; i < overlapWalls.Count; i++)
            {
                Wall tmpWall = overlapWalls[i];
                if (tmpWall.IsPointOnWall(wallPos[0]))
                {
                    AddSplitPoint(tmpWall,wallPos[0], ref splitMap);
                }
                if (tmpWall.IsPointOnWall(wallPos[1]))
                {
                    AddSplitPoint(tmpWall, wallPos[1], ref splitMap);
                }
            }
            return wallSettings;
        }

        /// <summary>
        /// Segment version for one wall. If segA overlaps wallB, segA's endpoints lying on wallB
        /// are recorded as split points for wallB and the parts of segA outside wallB are returned.
        /// Otherwise, or when no part is built, a list holding segA itself is returned.
        /// </summary>
        private static List<Vector3[]> CalOverlapInfo(Vector3[] segA, Wall wallB, ref bool isOverlap, ref Dictionary<Wall,List<Vector3>> splitMap)
        {
            List<Vector3[]> wallSettings = new List<Vector3[]>();
            Vector3[] wallPos = wallB.PathPoints;
            if (GraphicAlgorithm.IsSegmentsOverlap(segA, wallPos))
            {
                isOverlap = true;
                // These flags record which of segA's endpoints lie on wallB and pick one of three
                // cases below: both (segA inside wallB), one (partial overlap), or neither (wallB
                // inside segA).
                bool containsStartPoint = false;
                bool containsEndPoint = false;
                if (GraphicAlgorithm.IsPointOnSegment(segA[0], wallPos))
                {
                    AddSplitPoint(wallB, segA[0], ref splitMap);
                    containsStartPoint = true;
                }
                if (GraphicAlgorithm.IsPointOnSegment(segA[1], wallPos))
                {
                    AddSplitPoint(wallB, segA[1], ref splitMap);
                    containsEndPoint = true;
                }

                // segA lies within wallB, so no piece is kept here; the fallback at the end then
                // still returns segA.
                if (containsEndPoint && containsStartPoint)
                {
                    wallSettings.Clear();
                }
                else if (containsStartPoint || containsEndPoint)
                {
                    // With one endpoint of segA on wallB, the remaining piece runs from segA's
                    // other endpoint to whichever end of wallB lies inside segA. Example: segA
                    // from 0 to 10, wallB from -5 to 4. segA[0] is on wallB, wallPos[0] is not on
                    // segA but wallPos[1] is, so the next branch gives [10, 4].
                    if (GraphicAlgorithm.IsPointOnSegment(wallPos[0], segA))
                    {
                        Vector3[] wallSegment = null;
                        if (containsStartPoint)
                        {
                            // When that end of wallB coincides with segA's endpoint, wallB runs
                            // along segA from there, and the piece ends at wallB's other end
                            // instead.
                            if (Util.IsVector3ApproximatelyEqual(wallPos[0], segA[0]))
                            {
                                wallSegment = new Vector3[]
                                {
                               segA[1],
                                wallPos[1]
                                };
                            }
                            else
                            {
                                wallSegment = new Vector3[]
                                {
                                segA[1],
                                wallPos[0]
                                };
                            }
                        }
                        else if (containsEndPoint)
                        {
                            if (Util.IsVector3ApproximatelyEqual(wallPos[0], segA[1]))
                            {
                                wallSegment = new Vector3[]
                                {
                                segA[0],
                                wallPos[1]
                                };
                            }
                            else
                            {
                                wallSegment = new Vector3[]
                                {
                                segA[0],
                                wallPos[0]
                                };
                            }
                        }
                        else
                        {
                            Debug.LogWarning("can not be happen");
                        }
                        wallSettings.Add(wallSegment);
                    }
                    else if (GraphicAlgorithm.IsPointOnSegment(wallPos[1], segA))
                    {
                        Vector3[] wallSegment = null;
                        if (containsStartPoint)
                        {
                            if (Util.IsVector3ApproximatelyEqual(wallPos[1], segA[0]))
                            {
                                wallSegment = new Vector3[]
                                {
                                segA[1],
                                wallPos[0]
                                };
                            }
                            else
                            {
                                wallSegment = new Vector3[]
                                {
                                segA[1],
                                wallPos[1]
                                };
                            }
                        }
                        else if (containsEndPoint)
                        {
                            if (Util.IsVector3ApproximatelyEqual(wallPos[1], segA[1]))
                            {
                                wallSegment = new Vector3[]
                                {
                                segA[0],
                                wallPos[0]
                                };
                            }
                            else
                            {
                                wallSegment = new Vector3[]
                                {
                                segA[0],
                                wallPos[1]
                                };
                            }
                        }
                        else
                        {
                            Debug.LogWarning("can not be happen");
                        }
                        wallSettings.Add(wallSegment);
                    }

                }
                else
                {
                    // Neither endpoint of segA is on wallB, so wallB lies inside segA and a piece
                    // is cut off at each end. For segA 0→10 and wallB 3→6 this gives [0,3] and
                    // [6,10]; a reversed wallB 6→3 gives the same pieces through the other
                    // pairing.
                    Vector3 dirA = segA[1] - segA[0];
                    Vector3 dirB = wallPos[1] - wallPos[0];

                    // Exact comparison: any nonzero angle, including float error on parallel
                    // directions, takes the reversed pairing.
                    if (Vector3.Angle(dirA, dirB) == 0)
                    {
                        wallSettings.Add(new Vector3[]
                        {
                    segA[0],
                           wallPos[0]
                        });
                        wallSettings.Add(new Vector3[]
                        {
                    wallPos[1],
                    segA[1]
                        });
                    }
                    else
                    {
                        wallSettings.Add(new Vector3[]
                        {
                    segA[0],
                           wallPos[1]
                        });
                        wallSettings.Add(new Vector3[]
                        {
                    wallPos[0],
                    segA[1]
                        });
                    }
                }
            }
        
            // Reached with no overlap, when segA lies inside wallB, or when no piece was built.
            // segA itself is returned, not a copy, which is what the reference match in
            // CalNewNewSegsByNewSegs can find.
            if (wallSettings.Count == 0)
            {
                wallSettings.Add(segA);
            }
            return wallSettings;
        }

        /// <summary>
        /// Keeps the split points per wall, creating the list on first use. Contains uses
        /// Vector3.Equals, which compares components exactly, so points that differ only by float
        /// error are both stored; an exact repeat is only logged.
        /// </summary>
        private static void AddSplitPoint(Wall wall, Vector3 pos, ref Dictionary<Wall, List<Vector3>> splitMap)
        {
            if (!splitMap.ContainsKey(wall))
            {
                splitMap.Add(wall, new List<Vector3>());
            }
            List<Vector3> positions = splitMap[wall];
            if (!positions.Contains(pos))
            {
                positions.Add(pos);
            }
            else
            {
                Debug.Log("already exist point!");
            }
		}
    }
}
