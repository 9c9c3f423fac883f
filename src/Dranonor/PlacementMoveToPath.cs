/*
 * Moves its game object through the waypoints one iTween MoveTo at a time. Each tween names
 * MoveToPath as its completion callback, so the method runs again, advances currentWaypoint and
 * starts the next leg. After the last waypoint the index wraps to zero. With looptype "none", the
 * next callback raises OnComplete and removes the component; any other looptype repeats the path.
 */
using UnityEngine;
using System.Collections;

namespace Dranonor
{
    public class PlacementMoveToPath : MonoBehaviour
    {
        public delegate void OnMoveToPathComplete();

        public event OnMoveToPathComplete OnComplete;

        public string id = string.Empty;

        public Transform[] waypoints;
        public string easetype = "note";
        public string looptype = string.Empty;
        public float time = 2f;
        /// <summary>
        /// Index of the waypoint that the next MoveToPath call heads for; it wraps to 0 after the
        /// last entry.
        /// </summary>
        private int currentWaypoint;
        public float delay = 0f;
        public float speed = 0f;
        public bool orienttopath = false;
        public bool start = false;
        private bool loopStop = false;

        void Update()
        {
        }

        public void DestroyMoveToPath()
        {
            iTween.Stop(gameObject);
            Destroy(gameObject.GetComponent<PlacementMoveToPath>());
        }

        public void MoveToPath()
        {

            if (loopStop)
            {
                if (OnComplete != null)
                    OnComplete();

                Destroy(this.gameObject.GetComponent<PlacementMoveToPath>());
            }
            else
            {
                float distance = Vector3.Distance(this.transform.position, waypoints[currentWaypoint].position);
                float tempTime = distance / this.time;
                Hashtable ht = null;

                // The tween itself is always one-shot ("looptype" "none"); repetition comes from
                // the oncomplete callback re-entering this method, not from iTween looping.
                ht = iTween.Hash("name", "BaseObj_" + this.id, "delay", delay, "orienttopath", orienttopath, "easetype", easetype,
                                        "oncomplete", "MoveToPath", "position", waypoints[currentWaypoint], "Looktarget", waypoints[currentWaypoint].position, "looktime", 1f
                                        , "looptype", "none"

                                        );

                // A positive speed makes iTween work out each leg's duration from distance;
                // otherwise every leg takes the fixed time.
                if (this.speed > 0)
                {
                    ht.Add("speed", this.speed);
                }
                else
                {
                    // its meaning is actual play time
                    ht.Add("time", this.time);
                }

                iTween.MoveTo(gameObject, ht);
                currentWaypoint++;

                if (currentWaypoint > waypoints.Length - 1)
                {
                    currentWaypoint = 0;

                    // Only the flag is set here, because the tween to the last waypoint is still
                    // running; its completion call takes the loopStop branch.
                    if (this.looptype == "none")     // none : Once
                    {
                        loopStop = true;
                    }
                }
            }
        }
    }
}
