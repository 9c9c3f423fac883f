/*
 * Moves one object along a path by passing the points straight to iTween.MoveTo, first creating
 * the object when none is found and autoCreate is on. FromJson reads literal points or object UIDs
 * on top of the fields CmdMoveTo.FromJson reads. Execute stops running tweens, builds the iTween
 * hash, places the object on the first point and starts the tween. Update drives the command: its
 * first call runs Execute, and later calls report completion once the object, its iTween component
 * or the running tween is gone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

namespace Dranonor
{
    public class CmdMovePathSmooth : CmdMoveTo
    {
        /// <summary>
        /// Literal world points; these take precedence over objUIDPath.
        /// </summary>
        protected Vector3[] pointPath;

        /// <summary>
        /// UIDs of the objects whose transforms form the path.
        /// </summary>
        protected string[] objUIDPath;

        /// <summary>
        /// Ensures Update calls Execute only on its first call.
        /// </summary>
        private bool firstTime = true;
        private Vector3 checkPosition = Vector3.zero;
        public CmdMovePathSmooth() : base()
        {
            // Set to false as in CmdMoveTo; the base FromJson can change it through the
            // waitComplete key.
            this.oneShot = false;
        }

        public CmdMovePathSmooth(BaseObject bo)
        {
            this.id = bo.ID;
            this.oneShot = false;
        }

        public override void Execute()
        {
            var boList = FindObjects();
            BaseObject bo = null;
            // Only the first found object moves.
            if (boList.Count > 0)
            {
                bo = boList[0];
            }
            if (bo == null && autoCreate)
            {
                // Local ID for the new object; the tween name below uses the command's id field
                // instead.
                string id = ObjectManager.Instance.GenObjectID();
                var placement = ObjectManager.Instance.CreateObject<Placement>(id, FloorPlan.current);
                placement.BuildParam("AutoCreatePlacement", bundleId);
                placement.UserID = userId;
                bo = placement;
                foreach (var kv in propDict)
                {
                    bo.PropertyDict.Add(kv.Key, kv.Value);
                }

                if (!string.IsNullOrEmpty(autoCreateTarget))
                {
                    BaseObject targetObj = UserObjectManager.Instance.FindObject(autoCreateTarget);
                    if (targetObj)
                    {
                        fromPos = targetObj.transform.position;
                    }
                }
                if (!string.IsNullOrEmpty(autoCreateGroup))
                {
                    ObjectManager.Instance.AddObjetctToGroup(autoCreateGroup, bo);
                }

                if (ObjectManager.Instance.enableFireEvent)
                {
                    EventManager.Instance.FireEvent(bo, EventType.CreateObjectMoveTo, new EventParamsCreateObject(bo));
                }
            }
            if (bo == null) return;

            // Stops every tween on the object so that an earlier movement does not run alongside
            // this one.
            iTween.Stop(bo.gameObject);
            Hashtable iparam = iTween.Hash("name", "BaseObj_" + id,
                                                          "delay", delay,
                                                          "orienttopath", orienttopath,
                                                          "easetype", easetype,
                                                          "looptype", looptype);
            // Speed takes precedence, and time applies only when speed is 0 or less. Because
            // CmdMoveTo.Reset sets speed to 1, JSON that gives only a time still moves at speed 1.
            if (speed > 0)
                iparam["speed"] = speed;
            else
                iparam["time"] = time;

            Vector3 startPosition = Vector3.zero;
            // pointPath wins over objUIDPath. With neither set, the hash has no path entry and the
            // object is placed at the origin.
            if (pointPath != null)
            {
                if (pointPath.Length > 0)
                {
                    startPosition = pointPath[0];
                }
                // iTween accepts the Vector3 array directly as the path.
                iparam["path"] = pointPath;
            }
            else if (objUIDPath != null)
            {
                // setup the waypoints array.

                List<Transform> tempWaypoints = new List<Transform>();
                // UIDs that are not found are dropped, so the path holds only existing transforms.
                for (int i = 0; i < objUIDPath.Length; i++)
                {
                    string uid = objUIDPath[i];
                    BaseObject waypointObj = UserObjectManager.Instance.FindObject(uid);
                    if (waypointObj)
                    {
                        tempWaypoints.Add(waypointObj.transform);
                    }
                }
                if (tempWaypoints.Count > 0)
                {
                    startPosition = tempWaypoints[0].position;
                }
                // A single found waypoint means there is no path: the object is placed there and
                // no tween starts.
                if (tempWaypoints.Count == 1)
                {
                    bo.transform.position = startPosition;
                    return;
                }
                iparam["path"] = tempWaypoints.ToArray();

            }
            // The object jumps to the first point so the tween begins there.
            bo.transform.position = startPosition;
            iTween.MoveTo(bo.gameObject, iparam);
        }

        public override void UnExecute()
        {
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {

            base.FromJson(jsonData);

            if (jsonData.ContainsKey("pointPath"))
            {
                var itemArray = jsonData["pointPath"];
                this.pointPath = new Vector3[itemArray.Count];
                for (int i = 0; i < itemArray.Count; i++)
                {
                    var item = itemArray[i];
                    Vector3 pos = new Vector3();
                    pos.x = float.Parse(item[0].ToString());
                    pos.y = float.Parse(item[1].ToString());
                    pos.z = float.Parse(item[2].ToString());

                    this.pointPath[i] = pos;


                }
            }
            if (jsonData.ContainsKey("objectPath"))
            {
                var itemArray = jsonData["objectPath"];
                this.objUIDPath = new string[itemArray.Count];
                for (int i = 0; i < itemArray.Count; i++)
                {
                    var item = itemArray[i].ToString();
                    this.objUIDPath[i] = item;
                }
            }


            if (jsonData.ContainsKey("time"))
            {
                this.time = float.Parse(jsonData["time"].ToString());

            }

            if (jsonData.ContainsKey("speed"))
            {
                this.speed = float.Parse(jsonData["speed"].ToString());

            }

            if (jsonData.ContainsKey("delay"))
            {
                this.delay = float.Parse(jsonData["delay"].ToString());

            }

            if (jsonData.ContainsKey("orientToPath"))
            {
                this.orienttopath = bool.Parse(jsonData["orientToPath"].ToString());

            }

            if (jsonData.ContainsKey("easeType"))
            {
                this.easetype = jsonData["easeType"].ToString();

            }

            if (jsonData.ContainsKey("loopType"))
            {
                this.looptype = jsonData["loopType"].ToString();

            }

        }

        /// <summary>
        /// Returns true when the move is done. The first call starts the move and returns false.
        /// After that, the move counts as done when the object cannot be found, has no iTween
        /// component, or its tween is no longer running. Only the first iTween component on the
        /// object is checked.
        /// </summary>
        public override bool Update()
        {
            if (firstTime)
            {
                Execute();
                firstTime = false;
                return false;
            }
            else
            {
                // The object is looked up again on each call, so removing it ends the command.
                BaseObject bo = FindObject();
                if (bo == null) return true;
                iTween tween = bo.gameObject.GetComponent<iTween>();
                if (tween == null) return true;
                if (!tween.isRunning) return true;
                return false;
            }
        }
    }
}
