/*
 * Moves its GameObject along waypoint routes from WayPointNav by a fixed distance each frame and
 * raises events on arrival. The three set methods teleport or reroute the agent, rebuild move_path
 * and reset to its first segment. changeDirection then turns the object to face along that
 * segment. Update advances the object only while Run is in effect and the route is unfinished.
 * last_index marks the current segment's start in move_path, and finish_move records that the last
 * entry has been reached.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dranonor
{
    public class WayPointNavAgent : MonoBehaviour
    {
        public WayPoint start_anchor = null;
        public WayPoint dest_anchor = null;

        /// <summary>
        /// Distance per frame, not per second; a value of 0 is replaced in Start.
        /// </summary>
        public float speed = 0;
        public delegate void ArriveWayPointEevntHandler(WayPointNavAgent agent, WayPoint wayPoint);
        /// <summary>
        /// ArriveWayPoint fires for each intermediate entry reached; ArriveDest fires once at the
        /// last entry.
        /// </summary>
        public event ArriveWayPointEevntHandler ArriveDest;
        public event ArriveWayPointEevntHandler ArriveWayPoint;

        private int last_index = 0;
        private List<WayPoint> move_path = null;
        private Vector3 last_pos;
        private Vector3 next_pos;
        private Vector3 move_vector;
        /// <summary>
        /// Starts true so that nothing moves before a route is set.
        /// </summary>
        private bool finish_move = true;
        private bool running = false;

        public void setStartEndWayPoint(WayPoint start, WayPoint end)
        {
            start_anchor = start;
            dest_anchor = end;
            // Snaps the object onto the start. When start and end are the same, the route is [A,
            // A] and the agent arrives on its first running frame.
            transform.position = start_anchor.transform.position;
            move_path = WayPointNav.getPath(start_anchor, dest_anchor);
            last_index = 0;
            finish_move = false;
            changeDirection();
        }

        public void setStartWayPoint(WayPoint anchor)
        {
            // With no destination yet, the given waypoint becomes both ends.
            if (null == dest_anchor)
            {
                setStartEndWayPoint(anchor, anchor);
                return;
            }

            start_anchor = anchor;
            transform.position = start_anchor.transform.position;
            if (null != dest_anchor)
            {
                move_path = WayPointNav.getPath(start_anchor, dest_anchor);
            }
            else 
            {
                move_path.Clear();
                move_path.Add(start_anchor);
                move_path.Add(start_anchor);
            }
            last_index = 0;
            finish_move = false;
            changeDirection();
        }

        public void setDestWayPoint(WayPoint anchor)
        {
            // With no start yet, the given waypoint becomes both ends.
            if (null == start_anchor)
            {
                setStartEndWayPoint(anchor, anchor);
                return;
            }
            //如果到达,起始点就是原终点,不到达,起始点需要重新计算
            dest_anchor = anchor;
            if (finish_move)
            {
                // After arrival, move_path[last_index] is the last entry, which is where the agent
                // stands.
                move_path = WayPointNav.getPath(move_path[last_index], dest_anchor);
            }
            else 
            {
                // Mid-segment, the current segment's two ends let the navigator pick the cheaper
                // way out, and movement continues from the current position.
                move_path = WayPointNav.getPath(transform.position, move_path[last_index], move_path[last_index + 1], dest_anchor);
            }
            
            last_index = 0;
            finish_move = false;
            changeDirection();
        }

        public void Run()
        {
            running = true;
        }

        public void Stop()
        {
            running = false;
        }

        public bool IsRunning()
        {
            return running;
        }

        private void changeDirection()
        {
            last_pos = move_path[last_index].transform.position;
            next_pos = move_path[last_index + 1].transform.position;

            move_vector = next_pos - last_pos;
            move_vector.Normalize();

            if (0 == move_vector.x && 0 == move_vector.y)
            {
                transform.rotation = Quaternion.FromToRotation(new Vector3(0, 0, 1), move_vector);
            }

            // Heading is a yaw about +Y measured from +Z. Vector2.Angle only returns 0–180, so a
            // negative x is mirrored. Example: direction (−1, 0, 0) gives 90, which becomes 270.
            float angle = Vector2.Angle(new Vector2(0, 1), new Vector2(move_vector.x, move_vector.z));
            if (0 > move_vector.x)
            {
                angle = 360 - angle;
            }

            transform.rotation = Quaternion.AngleAxis(angle, new Vector3(0, 1, 0));
        }

        void Awake()
        {
            // Ensures move_path exists before any set method runs.
            move_path = new List<WayPoint>();
            last_index = 0;
        }

        // Use this for initialization
        void Start()
        {
            if (0 == speed)
            {
                // Random.Range with ints excludes the upper bound, so the speed is 10–49 scaled to
                // 0.010–0.049 per frame.
                speed = Random.Range(10, 50);
                speed *= 0.001f;
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (!finish_move && IsRunning())
            {
                Vector3 move_pos = transform.position + (move_vector * speed);

                // The dot product of the vectors from both segment ends to the candidate position
                // is negative only strictly between the ends; zero or positive means next_pos was
                // reached or passed. Example: ends at x 0 and 1, candidate 1.02 gives 1.02 × 0.02
                // > 0. A zero-length segment gives 0 and completes at once.
                if (0 <= Vector3.Dot(move_pos - last_pos, move_pos - next_pos))
                {
                    ++last_index;
                    // Snaps onto the waypoint so that overshoot does not carry into the next
                    // segment.
                    transform.position = next_pos;

                    if (last_index == move_path.Count - 1)
                    {
                        finish_move = true;
                        Stop();
                        if (null != ArriveDest)
                        {
                            ArriveDest(this, dest_anchor);
                        }
                    }
                    else
                    {
                        if (null != ArriveWayPoint)
                        {
                            ArriveWayPoint(this, move_path[last_index]);
                        }
                        changeDirection();
                    }
                }
                else
                {
                    transform.position = move_pos;
                }
            }
        }
    }
}
