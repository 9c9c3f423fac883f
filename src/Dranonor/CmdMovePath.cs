/*
 * Moves one object along a path of waypoints by means of a PlacementMoveToPath component, first
 * creating the object when none is found and autoCreate is on. FromJson reads the path, as literal
 * points or as object UIDs, together with timing and easing, on top of what CmdMoveTo.FromJson
 * reads. Execute turns the path into an array of Transforms, places the object on the first point
 * and hands everything to the component. Update is inherited from CmdMoveTo, and its first call
 * runs this Execute.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

namespace Dranonor
{
    public class CmdMovePath : CmdMoveTo
    {
        /// <summary>
        /// Literal world points; when set, they take precedence over objUIDPath.
        /// </summary>
        protected Vector3[] pointPath;

        /// <summary>
        /// UIDs of objects whose transforms serve as the waypoints.
        /// </summary>
        protected string[] objUIDPath;

        /// <summary>
        /// Array handed to PlacementMoveToPath. It holds newly created GameObjects for pointPath,
        /// or the found objects' transforms for objUIDPath.
        /// </summary>
        protected Transform[] waypoints;

        /// <summary>
        /// Kept as a field, so a later Execute that finds no object reuses the object from the
        /// previous run.
        /// </summary>
        BaseObject bo;

        private Vector3 checkPosition = Vector3.zero;

        public CmdMovePath() : base()
        {

        }

        /// <summary>
        /// Sets only id; every other setting comes from FromJson.
        /// </summary>
        public CmdMovePath(BaseObject b)
        {
            this.id = b.ID;
        }

        public override void Execute()
        {
            var boList = FindObjects();
            // Only the first found object is moved.
            if (boList.Count > 0)
            {
                bo = boList[0];
            }
            if (bo == null && autoCreate)
            {
                // This local ID names the new object; the component later receives the command's
                // own id field instead.
                string id = ObjectManager.Instance.GenObjectID();
                var placement = ObjectManager.Instance.CreateObject<Placement>(id, FloorPlan.current);
                placement.BuildParam("AutoCreatePlacement", bundleId);
                placement.UserID = userId;
                bo = placement;

                // Copies the properties parsed from autoCreate.props onto the new object.
                foreach (var kv in propDict)
                {
                    bo.PropertyDict.Add(kv.Key, kv.Value);
                }
                // fromPos is updated only when the autoCreate target is actually found.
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
                Quaternion quatRot = Quaternion.Euler(rot);
                bo.transform.localRotation = quatRot;
            }
            if (bo == null) return;

            // Any earlier path component is told to tear itself down before a new one is added.
            PlacementMoveToPath mtp = bo.gameObject.GetComponent<PlacementMoveToPath>();
            if (mtp != null) mtp.DestroyMoveToPath();

            // Remains at the origin when no path is given or when no waypoint object is found.
            Vector3 startPosition = Vector3.zero;
            if (pointPath != null)
            {
                if (pointPath.Length > 0)
                {
                    startPosition = pointPath[0];
                }
                waypoints = new Transform[pointPath.Length];
                for (int i = 0; i < pointPath.Length; i++)
                {
                    // Creates one new GameObject per point, each named MovePathPoint, so the
                    // points can be passed on as transforms.
                    waypoints[i] = new GameObject("MovePathPoint").transform;
                    waypoints[i].position = pointPath[i];
                }
            }
            else if (objUIDPath != null)
            {
                // setup the waypoints array.


                List<Transform> tempWaypoints = new List<Transform>();
                // Sized to all UIDs, so slots for UIDs that are not found stay null. tempWaypoints
                // holds only the found transforms and decides both the start point and the count.
                waypoints = new Transform[objUIDPath.Length];
                for (int i = 0; i < objUIDPath.Length; i++)
                {
                    string uid = objUIDPath[i];
                    BaseObject waypointObj = UserObjectManager.Instance.FindObject(uid);
                    if (waypointObj)
                    {
                        tempWaypoints.Add(waypointObj.transform);
                        waypoints[i] = waypointObj.transform;
                    }
                }

                if (tempWaypoints.Count > 0)
                {
                    startPosition = tempWaypoints[0].position;
                }
                // A single found waypoint leaves nothing to move along, so the object is placed
                // there and no component is added. Example: with UIDs A and B where only B is
                // found, the object jumps to B.
                if (tempWaypoints.Count == 1)
                {
                    bo.transform.position = startPosition;
                    return;

                }
            }
            // The object jumps to the first point before the movement starts.
            bo.transform.position = startPosition;
            PlacementMoveToPath movePathItween = bo.gameObject.AddComponent<PlacementMoveToPath>();
            movePathItween.id = id;
            movePathItween.delay = delay;
            movePathItween.orienttopath = orienttopath;
            movePathItween.easetype = easetype;
            movePathItween.looptype = looptype;
            movePathItween.time = time;
            movePathItween.speed = speed;
            movePathItween.waypoints = waypoints;

            // Called last, after every setting above has been assigned to the component.
            movePathItween.MoveToPath();
        }

        public override void UnExecute()
        {
        }

        /// <summary>
        /// Writes nothing, so the returned JSON carries no fields.
        /// </summary>
        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {

            base.FromJson(jsonData);

            // Each entry must be an array of at least three numbers, read in x, y, z order.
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
            // When both pointPath and objectPath appear, both are stored, but Execute uses
            // pointPath.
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


            // CmdMoveTo.FromJson has already read these keys; reading them again here stores the
            // same values.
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
    }
}
