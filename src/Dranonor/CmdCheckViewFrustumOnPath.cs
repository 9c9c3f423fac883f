/*
 * Checks which video probes see a target moving along a path of points, sampling each segment at a
 * fixed step and testing every sample. The base class parses the target, box and probe source, and
 * this class adds the path and step. Execute resolves the probes the same way as the base and
 * picks a path helper by mode. For an object target without a box, the box is taken from the
 * object's collider bounds, so the object's shape is carried along the path. The result is written
 * only when at least one probe is found.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

namespace Dranonor {
    public class CmdCheckViewFrustumOnPath : CmdCheckViewFrustum {
        /// <summary>
        /// Distance between samples along each segment; reset to 0.5 on every parse unless pathStep
        /// is given.
        /// </summary>
        private float step = 0.5f;
        /// <summary>
        /// Filled by FromJson, either from pathData or from a buffer read at parse time.
        /// </summary>
        private List<Vector3> path = new List<Vector3>();
        protected KeyValuePair<string, string> pathBuffer = new KeyValuePair<string, string>(string.Empty, string.Empty);
        public CmdCheckViewFrustumOnPath() {
        }

        public override void Execute() {
            // mode is -1 here only if FromJson never ran, because this class's FromJson turns -1
            // into 0.
            if (mode == -1)
            {
                return;
            }
            //find view frustum
            List<BaseObject> frustumList = new List<BaseObject>();
            if (!string.IsNullOrEmpty(viewFrustumId))
            {
                var viewFrustum = UserObjectManager.Instance.FindObject(viewFrustumId);
                if (viewFrustum != null)
                {
                    frustumList.Add(viewFrustum);
                }

            }
            else if (!string.IsNullOrEmpty(frustumBuffer.Key))
            {
                if (frustumBuffer.Key == "ObjectManager")
                {
                    frustumList = Util.GetPropertyByPath(ObjectManager.Instance, frustumBuffer.Value) as List<BaseObject>;
                }
                else if (frustumBuffer.Key == "ObjectGroup")
                {
                    string uid = frustumBuffer.Value;
                    frustumList = ObjectManager.Instance.FindGroup(uid);
                }
                else
                {
                    throw new System.Exception("Command " + this.GetType().Name + " parse \"frustumBuffer\", but cann't find " + frustumBuffer.Key);
                }
            }
            if (frustumList == null || frustumList.Count == 0)
            {
                Debug.Log(string.Format("CmdCheckViewFrustum : don't find  BaseObject"));
                return;
            }
            List<VideoProbe> probes = new List<VideoProbe>();
            for (int i = 0; i < frustumList.Count; ++i)
            {
                BaseObject bo = frustumList[i];
                if (bo.ClsID != ObjectClassID.VIDEOPROBE)
                {
                    Debug.Log("target isn't a VideoProbe");
                    continue;
                }
                VideoProbe vp = bo.GetComponent<VideoProbe>();
                if (vp == null)
                {
                    Debug.Log("VideoProbe is null");
                    continue;
                }
                probes.Add(vp);
            }
            List<BaseObject> set = null;
            switch (mode)
            {
                // Modes 0 and 1 both test only the path; the point or point buffer parsed by the
                // base class is not used.
                case 0:
                    set = CheckViewFrustumOnPath(probes);
                    break;
                case 1:
                    set = CheckViewFrustumOnPath(probes);
                    break;
                case 2:
                    set = CheckViewFrustumOnPath(probes, objUid);
                    break;
                case 3:
                    set = CheckViewFrustumOnPath(probes, objBuffer);
                    break;
            }
            // Unlike the base class, a null or empty result leaves the buffer untouched.
            if (set != null && set.Count > 0) {
                SaveToBuffer(toBuffer, set);
            }
          
        }

        /// <summary>
        /// A single path point is tested alone or as its nine box points. For longer paths, each
        /// segment adds floor(distance / step) evenly spaced samples starting at its start, and
        /// then adds its end. With start (0,0,0), end (1.2,0,0) and step 0.5, count is 2, which
        /// gives samples at 0 and 0.5 and then the end at 1.2.
        /// </summary>
        private List<BaseObject> CheckViewFrustumOnPath(List<VideoProbe> probeList) {
            if (path == null || path.Count == 0) {
                return null;
            }
            List<Vector3> checkPoints = new List<Vector3>();
            if ( path.Count == 1 )
            {
                if(!useBund)
                {
                    checkPoints.Add(path[0]);
                }else
                {
                    Vector3 pos0 = path[0] - bundOffset;
                    checkPoints.Add(pos0);
                    checkPoints.Add(pos0 + new Vector3(bundSize.x, bundSize.y, bundSize.z));
                    checkPoints.Add(pos0 + new Vector3(bundSize.x, bundSize.y, -bundSize.z));
                    checkPoints.Add(pos0 + new Vector3(bundSize.x, -bundSize.y, bundSize.z));
                    checkPoints.Add(pos0 + new Vector3(bundSize.x, -bundSize.y, -bundSize.z));
                    checkPoints.Add(pos0 + new Vector3(-bundSize.x, bundSize.y, bundSize.z));
                    checkPoints.Add(pos0 + new Vector3(-bundSize.x, bundSize.y, -bundSize.z));
                    checkPoints.Add(pos0 + new Vector3(-bundSize.x, -bundSize.y, bundSize.z));
                    checkPoints.Add(pos0 + new Vector3(-bundSize.x, -bundSize.y, -bundSize.z));
                }
            } else {
                for (int i = 0; i < path.Count - 1; ++i) {
                    Vector3 start = path[i];
                    Vector3 end = path[i + 1];
                    Vector3 offset = end - start;
                    float distance = offset.magnitude;
                    // A zero-length segment gives count 0, so the division below never runs and
                    // only the end is added.
                    int count = Mathf.FloorToInt(distance / step);
                    for (int o = 0; o < count; o++) {
                        // Moves o * step along the unit direction offset / distance.
                        Vector3 item = start + o * step / distance * offset;
                        if (!useBund)
                        {
                            checkPoints.Add(item);
                        }
                        else
                        {
                            Vector3 pos0 = item - bundOffset;
                            checkPoints.Add(pos0);
                            checkPoints.Add(pos0 + new Vector3(bundSize.x, bundSize.y, bundSize.z));
                            checkPoints.Add(pos0 + new Vector3(bundSize.x, bundSize.y, -bundSize.z));
                            checkPoints.Add(pos0 + new Vector3(bundSize.x, -bundSize.y, bundSize.z));
                            checkPoints.Add(pos0 + new Vector3(bundSize.x, -bundSize.y, -bundSize.z));
                            checkPoints.Add(pos0 + new Vector3(-bundSize.x, bundSize.y, bundSize.z));
                            checkPoints.Add(pos0 + new Vector3(-bundSize.x, bundSize.y, -bundSize.z));
                            checkPoints.Add(pos0 + new Vector3(-bundSize.x, -bundSize.y, bundSize.z));
                            checkPoints.Add(pos0 + new Vector3(-bundSize.x, -bundSize.y, -bundSize.z));
                        }
                    }
                    // The end of each segment is always added, and it is also the first sample of
                    // the next segment, so inner path points are tested twice; each probe still
                    // stops at its first hit.
                    if (!useBund)
                    {
                        checkPoints.Add(end);
                    }
                    else
                    {
                        Vector3 pos0 = end - bundOffset;
                        checkPoints.Add(pos0);
                        checkPoints.Add(pos0 + new Vector3(bundSize.x, bundSize.y, bundSize.z));
                        checkPoints.Add(pos0 + new Vector3(bundSize.x, bundSize.y, -bundSize.z));
                        checkPoints.Add(pos0 + new Vector3(bundSize.x, -bundSize.y, bundSize.z));
                        checkPoints.Add(pos0 + new Vector3(bundSize.x, -bundSize.y, -bundSize.z));
                        checkPoints.Add(pos0 + new Vector3(-bundSize.x, bundSize.y, bundSize.z));
                        checkPoints.Add(pos0 + new Vector3(-bundSize.x, bundSize.y, -bundSize.z));
                        checkPoints.Add(pos0 + new Vector3(-bundSize.x, -bundSize.y, bundSize.z));
                        checkPoints.Add(pos0 + new Vector3(-bundSize.x, -bundSize.y, -bundSize.z));
                    }
                }
            }
            return CheckViewFrustum(probeList, checkPoints);
        }

        /// <summary>
        /// Mode 2: the object only supplies the box, and its own position is not a check point.
        /// </summary>
        private List<BaseObject> CheckViewFrustumOnPath(List<VideoProbe> probeList, string objUid)
        {
            BaseObject targetObj = UserObjectManager.Instance.FindObject(objUid);
            if (targetObj == null)
            {
                Debug.Log(string.Format("don't find the object by userID: {0}", objUid));
                return null;
            }
            if(!useBund)
            {
                // The collider bounds become the box. The extents are the half sizes, and
                // bundOffset is chosen so that a path point minus the offset equals the point plus
                // the bounds centre's shift from the transform position. These fields and useBund
                // are written on the command itself, so later runs reuse this box. When
                // targetBunding already set a box, the object only has to exist.
                Bounds b = ObjectUtil.CalculateColliderBounds(targetObj.gameObject);
                bundOffset = targetObj.transform.position - b.center;
                bundSize = b.extents;
                this.useBund = true;
            }
            return CheckViewFrustumOnPath(probeList);
           
        }

        /// <summary>
        /// Only the first object in the list shapes the box. A missing or empty list gives null.
        /// </summary>
        private List<BaseObject> CheckViewFrustumOnPath(List<VideoProbe> probeList, KeyValuePair<string, string> buffer)
        {
           
            List<BaseObject> objs = null;
            if (!string.IsNullOrEmpty(buffer.Key))
            {
                if (buffer.Key == "ObjectManager")
                {
                    objs = Util.GetPropertyByPath(ObjectManager.Instance, buffer.Value) as List<BaseObject>;
                }
                else if (buffer.Key == "ObjectGroup")
                {
                    string uid = buffer.Value;
                    objs = ObjectManager.Instance.FindGroup(uid);
                }
                else
                {
                    throw new System.Exception("Command " + this.GetType().Name + " parse \"fromBuffer\", but cann't find " + fromBuffer.Key);
                }
            }
            if (objs == null || objs.Count == 0)
            {
                return null;
            }
            var targetObj = objs[0];
            // Same collider box as in mode 2, also kept on the command for later runs.
            if(!useBund)
            {
                Bounds b = ObjectUtil.CalculateColliderBounds(targetObj.gameObject);
                bundOffset = targetObj.transform.position - b.center;
                bundSize = b.extents;
                this.useBund = true;
            }
           return CheckViewFrustumOnPath(probeList);
        }

        public override void UnExecute() {
        }


        /// <summary>
        /// The base parse runs first; a missing target key leaves mode at -1 there, and it becomes
        /// 0 here so a path alone is enough.
        /// </summary>
        public override void FromJson(JsonData jsonData) {
            base.FromJson(jsonData);

            if (mode == -1)
            {
                mode = 0;
            }
     
            if (jsonData.ContainsKey("pathUid")) {
            }
            else if (jsonData.ContainsKey("pathData"))
            {
                JsonData jd = jsonData["pathData"];
                if (jd.IsArray)
                {
                    for (int i = 0; i < jd.Count; ++i)
                    {
                        // Points are appended to path, which is not cleared first.
                        this.path.Add(Util.JsonToVector3(jd[i]));
                    }
                }
            }else if(jsonData.ContainsKey("pathFromBuffer"))
            {
                this.pathBuffer = ParseBufferFromJson(jsonData["pathFromBuffer"]);
                if(!string.IsNullOrEmpty(this.pathBuffer.Key))
                {
                    if (pathBuffer.Key == "ObjectManager")
                    {
                        // The buffer is read now, at parse time. A missing property or a value of
                        // another type makes path null, which the path helper treats as no path.
                        this.path = Util.GetPropertyByPath(ObjectManager.Instance, pathBuffer.Value) as List<Vector3>;
                    }
                    else
                    {
                        // Any key other than ObjectManager stops parsing with an exception.
                        throw new System.Exception("Command " + this.GetType().Name + " parse \"frustumBuffer\", but cann't find " + pathBuffer.Key);
                    }
                }
            }
            this.step = 0.5f;
            if (jsonData.ContainsKey("pathStep"))
            {
                // float.Parse throws on a value that is not a number.
                this.step = float.Parse(jsonData["pathStep"].ToString());
            }
        }
    }
}
