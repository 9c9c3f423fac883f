/*
 * Precomputes shortest routes between every pair of scene waypoints and returns them as lists of
 * waypoints. regenNavInfo takes the manager's waypoint list, numbers each waypoint by its position
 * in that list, and runs Floyd-Warshall over the directed links named in each waypoint's outPts.
 * This fills a distance matrix and a matrix of index routes. Both getPath overloads read those
 * matrices and return lists with at least two entries, which a moving agent walks segment by
 * segment. Everything is static, so regenNavInfo must run before any lookup. Any waypoint passed
 * to getPath must be in that list, or the dictionary indexer throws.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dranonor
{
    public class WayPointNav
    {
        private static List<WayPoint> anchors = null;
        /// <summary>
        /// Reverse of anchors: maps a waypoint to its row and column in the two matrices.
        /// </summary>
        private static Dictionary<WayPoint, int> anchor_index_dic;
        /// <summary>
        /// Route from i to j as the waypoint indices after i, up to and including j; it is empty
        /// when i equals j or when j cannot be reached.
        /// </summary>
        private static List<int>[,] all_move_path;
        /// <summary>
        /// Route length summed along the links; -1 marks an unreachable pair and the diagonal is 0.
        /// </summary>
        private static float[,] all_move_length;

        private static bool isOpen;

        public static bool IsOpen
        {
            get
            {
                return isOpen;
            }
        }

        public static void Setup()
        {
            regenNavInfo();
            // IsOpen is set only here; calling regenNavInfo alone rebuilds the tables without
            // changing it.
            isOpen = true;
        }

        public static void regenNavInfo()
        {
            anchors = WayPointManager.Instance.wayPoints;
            anchor_index_dic = new Dictionary<WayPoint, int>();
            for (int i = 0; i < anchors.Count; ++i)
            {
                anchor_index_dic[anchors[i]] = i;
            }
            floydWarshall();
        }

        public static WayPoint getWayPoint(string keyName)
        {
            // The manager's default name counts as no waypoint.
            if (keyName == WayPointManager.Instance.DefWayPointName)
            {
                return null;
            }

            List<WayPoint> list = new List<WayPoint>();
            for (int i = 0; i < anchors.Count; ++i)
            {
                if (anchors[i].name == keyName)
                {
                    list.Add(anchors[i]);
                }
            }

            if (0 == list.Count)
            {
                return null;
            }
            else if (1 < list.Count)
            {
                // Duplicate names are logged, and the first match in list order is returned.
                Debug.LogError("Key WayPoint have same name!");
            }

            return list[0];
        }

        /// <summary>
        /// Reroutes an agent that is between lastWP and nextWP. Each end's cost is the straight
        /// distance from curPos plus that end's matrix distance to destWP. The cheaper reachable
        /// end becomes the start; a tie goes to nextWP, and so does the case where neither end
        /// reaches. Example: 3 + 10 = 13 via last against 7 + 20 = 27 via next, so the route starts
        /// at lastWP.
        /// </summary>
        public static List<WayPoint> getPath(Vector3 curPos, WayPoint lastWP, WayPoint nextWP, WayPoint destWP)
        {
            int lastIdx = anchor_index_dic[lastWP];
            int nextIdx = anchor_index_dic[nextWP];
            int destIdx = anchor_index_dic[destWP];

            int startIdx;
            Vector3 lastP = lastWP.transform.position;
            Vector3 nextP = nextWP.transform.position;

            List<int> idxList = new List<int>();
            float lastToDestDistance = -1;
            float nextToDestDistance = -1;
            if (0 <= all_move_length[lastIdx, destIdx])
            {
                lastToDestDistance = Vector3.Distance(curPos, lastP) + all_move_length[lastIdx, destIdx];
            }

            if (0 <= all_move_length[nextIdx, destIdx])
            {
                nextToDestDistance = Vector3.Distance(curPos, nextP) + all_move_length[nextIdx, destIdx];
            }

            if (0 <= lastToDestDistance && (nextToDestDistance < 0 || lastToDestDistance < nextToDestDistance))
            {
                startIdx = lastIdx;
                // The end that was not chosen goes first, so the first segment runs from it toward
                // the chosen end along the line the agent is already on.
                idxList.Add(nextIdx);
            }
            else
            {
                startIdx = nextIdx;
                idxList.Add(lastIdx);
            }

            idxList.Add(startIdx);
            idxList.AddRange(all_move_path[startIdx, destIdx]);
            // An empty route (start is the destination, or it is unreachable) repeats the start,
            // so the list still has two entries for a caller that reads indexes 0 and 1.
            if (0 == all_move_path[startIdx, destIdx].Count)
            {
                idxList.Add(startIdx);
            }
            
            List<WayPoint> pointList = new List<WayPoint>();
            for (int i = 0; i < idxList.Count; ++i)
            {
                pointList.Add(anchors[idxList[i]]);
            }

            return pointList;
        }

        /// <summary>
        /// Returns the start index followed by the precomputed route, with the same two-entry rule
        /// for an empty route.
        /// </summary>
        public static List<WayPoint> getPath(WayPoint startWP, WayPoint destWP)
        {
            int startIdx = anchor_index_dic[startWP];
            int destIdx = anchor_index_dic[destWP];

            List<int> idxList = new List<int>();
            idxList.Add(startIdx);
            idxList.AddRange(all_move_path[startIdx, destIdx]);
            
            if (0 == all_move_path[startIdx, destIdx].Count)
            {
                idxList.Add(startIdx);
            }

            List<WayPoint> pointList = new List<WayPoint>();
            for (int i = 0; i < idxList.Count; ++i)
            {
                pointList.Add(anchors[idxList[i]]);
            }

            return pointList;
        }

        public static int GetWayPointCount()
        {
            return anchors.Count;
        }

        public static WayPoint GetWayPointByIndex(int wpIdx)
        {
            if (0 > wpIdx || anchors.Count <= wpIdx)
            {
                return null;
            }

            return anchors[wpIdx];
        }

        /// <summary>
        /// Takes O(n³) time. First every pair is marked unreachable with an empty route and the
        /// diagonal is set to 0. Then each outPts name is resolved into a direct link weighted by
        /// straight-line distance.
        /// </summary>
        private static void floydWarshall()
        {
            int count = anchors.Count;

            all_move_path = new List<int>[count, count];
            all_move_length = new float[count, count];

            for (int i = 0; i < count; ++i)
            {
                for (int j = 0; j < count; ++j)
                {
                    all_move_path[i, j] = new List<int>();
                    all_move_length[i, j] = -1;
                    if (i == j)
                    {
                        all_move_length[i, j] = 0;
                    }
                }

                foreach (string outPt in anchors[i].outPts)
                {
                    WayPoint anchor = ObjectManager.Instance.FindObject<WayPoint>(outPt);
                    // A link name whose object is not in anchors makes this indexer throw.
                    int id = anchor_index_dic[anchor];
                    all_move_length[i, id] = Vector3.Distance(anchors[i].transform.position, anchor.transform.position);
                    all_move_path[i, id].Add(id);
                }
            }

            for (int k = 0; k < count; ++k)
            {
                for (int i = 0; i < count; ++i)
                {
                    for (int j = 0; j < count; ++j)
                    {
                        // Relaxes through k only when both halves are reachable, replacing i to j
                        // when it is unreachable or longer.
                        if (0 <= all_move_length[i, k] && 0 <= all_move_length[k, j])
                        {
                            if (all_move_length[i, j] < 0 || all_move_length[i, j] > all_move_length[i, k] + all_move_length[k, j])
                            {
                                all_move_length[i, j] = all_move_length[i, k] + all_move_length[k, j];
                                all_move_path[i, j].Clear();
                                // Routes leave out their start, so joining i→k and k→j gives a
                                // full route with k listed once. Example: A→B is [B] and B→C is
                                // [C], so A→C becomes [B, C].
                                all_move_path[i, j].AddRange(all_move_path[i, k]);
                                all_move_path[i, j].AddRange(all_move_path[k, j]);
                            }
                        }

                    }
                }
            }
        }
    }
}
