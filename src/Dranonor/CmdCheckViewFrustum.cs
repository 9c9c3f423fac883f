/*
 * Tests whether targets fall inside the view frustums of video probe objects and saves the probes
 * that see them. FromJson reads one target kind into mode (a fixed point, points from a buffer,
 * one object by uid, or objects from a buffer). It also reads an optional box size and offset, and
 * where to find the probes. Execute resolves the probes, builds the target points or objects for
 * the mode, and passes the resulting probe list to SaveToBuffer. When a box is set, each target
 * point becomes nine points, the shifted point and the eight corners around it, so a probe counts
 * if it sees any part of the box. FromJson must run before Execute, because mode starts at -1 and
 * Execute does nothing until a target has been parsed.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

namespace Dranonor {
    public class CmdCheckViewFrustum : ObjectCommand {
        /// <summary>
        /// Set by FromJson when the box array or the probe source is malformed; Execute then skips
        /// all work.
        /// </summary>
        protected bool hasError = false;

        protected int mode = -1;//0:point,1:points[],2:object,3:objects[]
        protected Vector3 position;
        /// <summary>
        /// When true, each target point is replaced by nine points built from bundSize and
        /// bundOffset.
        /// </summary>
        protected bool useBund = false;
        /// <summary>
        /// Half sizes of the box: the corners lie at plus or minus each component from the shifted
        /// point, so (1,2,1) gives a box 2 by 4 by 2.
        /// </summary>
        protected Vector3 bundSize;
        /// <summary>
        /// Subtracted from each target point before the corners are added, so the box is centred at
        /// point minus offset.
        /// </summary>
        protected Vector3 bundOffset;

        /// <summary>
        /// Uid of a single probe; when it is set it takes precedence over frustumBuffer.
        /// </summary>
        protected string viewFrustumId = string.Empty;
        /// <summary>
        /// Key names the source, "ObjectManager" for a property path on ObjectManager.Instance or
        /// "ObjectGroup" for a group uid, and Value holds that path or uid.
        /// </summary>
        protected KeyValuePair<string, string> frustumBuffer = new KeyValuePair<string,string>(string.Empty,string.Empty);

        protected KeyValuePair<string, string> pointBuffer = new KeyValuePair<string, string>(string.Empty, string.Empty);

        protected string objUid=string.Empty;
        protected KeyValuePair<string, string> objBuffer = new KeyValuePair<string, string>(string.Empty, string.Empty);

        public CmdCheckViewFrustum() {
        }

        public override void Execute() {
            if (hasError || mode==-1) {
                return;
            }
            //find view frustum
            List<BaseObject> frustumList = new List<BaseObject>();
            // The single uid is checked first; if it is set but the lookup fails, the list stays
            // empty and the method logs and returns without writing the buffer.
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
                    // The as cast yields null when the property is missing or holds another type,
                    // and the check below treats that like finding no probes.
                    frustumList = Util.GetPropertyByPath(ObjectManager.Instance, frustumBuffer.Value) as List<BaseObject>;
                }
                else if (frustumBuffer.Key == "ObjectGroup")
                {
                    string uid = frustumBuffer.Value;
                    frustumList = ObjectManager.Instance.FindGroup(uid);
                }
                else
                {
                    // Any other key is an error in the command data and stops the command with an
                    // exception.
                    throw new System.Exception("Command " + this.GetType().Name + " parse \"frustumBuffer\", but cann't find " + frustumBuffer.Key);
                }
            }
            if (frustumList == null || frustumList.Count == 0)
            {
                Debug.Log(string.Format("CmdCheckViewFrustum : don't find  BaseObject"));
                return;
            }
            List<VideoProbe> probes = new List<VideoProbe>();
            for (int i = 0; i < frustumList.Count; ++i) {
                BaseObject bo = frustumList[i];
                // Both checks must pass: the class id marks the object as a camera, and the
                // VideoProbe component runs the test. Other objects are logged and skipped, so
                // probes may end up empty.
                if (bo.ClsID != ObjectClassID.VIDEOPROBE) {
                    Debug.Log("target isn't a VideoProbe");
                    continue;
                }
                VideoProbe vp = bo.GetComponent<VideoProbe>();
                if (vp == null) {
                    Debug.Log("VideoProbe is null");
                    continue;
                }
                probes.Add(vp);
            }
            // Stays null when a helper finds no target or no points, and that null is still passed
            // to SaveToBuffer.
            List<BaseObject> set = null;
            switch ( mode)
            {
                case 0:
                    set = CheckViewFrustum(probes, position);
                    break;
                case 1:
                    set = CheckViewFrustum(probes,pointBuffer);
                    break;
                case 2:
                   set= CheckViewFrustum(probes, objUid);
                    break;
                case 3:
                    set = CheckViewFrustumOfObjectBuffer(probes, objBuffer);
                    break;
            }
            SaveToBuffer(toBuffer, set);
        }

        #region position
        /// <summary>
        /// Mode 0: tests the single parsed point, or its nine box points. With pos (10,0,0),
        /// bundOffset (0,1,0) and bundSize (1,1,1), pos0 is (10,-1,0) and the corners run from
        /// (9,-2,-1) to (11,0,1).
        /// </summary>
        private List<BaseObject> CheckViewFrustum(List<VideoProbe> probeList, Vector3 pos) {
            List<Vector3> posList=new List<Vector3>();
            if(!useBund)
            {
                posList.Add(pos);
            }else
            {
                Vector3 pos0 = pos - bundOffset;
                posList.Add(pos0);
                posList.Add(pos0 + new Vector3(bundSize.x, bundSize.y, bundSize.z));
                posList.Add(pos0 + new Vector3(bundSize.x, bundSize.y, -bundSize.z));
                posList.Add(pos0 + new Vector3(bundSize.x, -bundSize.y, bundSize.z));
                posList.Add(pos0 + new Vector3(bundSize.x, -bundSize.y, -bundSize.z));
                posList.Add(pos0 + new Vector3(-bundSize.x, bundSize.y, bundSize.z));
                posList.Add(pos0 + new Vector3(-bundSize.x, bundSize.y, -bundSize.z));
                posList.Add(pos0 + new Vector3(-bundSize.x, -bundSize.y, bundSize.z));
                posList.Add(pos0 + new Vector3(-bundSize.x, -bundSize.y, -bundSize.z));

            }
            return  CheckViewFrustum(probeList, posList);
        }

        #endregion
        /// <summary>
        /// Mode 1: reads the points from the buffer when the command executes, not when it is
        /// parsed. An empty key, or a value that is neither a Vector3 nor a List&lt;Vector3&gt;,
        /// leaves posList empty, and the final check then returns null.
        /// </summary>
        private List<BaseObject> CheckViewFrustum(List<VideoProbe> probeList, KeyValuePair<string, string> buffer)
        {
            List<Vector3> posList = new List<Vector3>();
            if (!string.IsNullOrEmpty(buffer.Key))
            {
                if (buffer.Key == "ObjectManager")
                {
                  object bufferValue =  Util.GetPropertyByPath(ObjectManager.Instance, buffer.Value);
                  if (bufferValue is Vector3) { posList.Add((Vector3)bufferValue); }
                  else if (bufferValue is List<Vector3>)
                  {
                      // The buffer's own list is used here; it is only read, never changed.
                      posList = bufferValue as List<Vector3>;
                  }
                }
                else
                {
                    throw new System.Exception("Command " + this.GetType().Name + " parse \"pointBuffer\", but cann't find " + buffer.Key);
                }
            }
            // Each source point adds one check point, or nine with a box, so three points with a
            // box give 27 check points.
            List<Vector3> checkPoints = new List<Vector3>();
            for (int i = 0; i < posList.Count; i++)
            {
                if (!useBund)
                {
                    checkPoints.Add(posList[i]);
                }
                else
                {
                    Vector3 pos0 = posList[i] - bundOffset;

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
            return CheckViewFrustum(probeList, checkPoints);

        }
        #region objectUid
        /// <summary>
        /// Mode 2: an unknown uid logs and returns null. Without a box the object itself goes to
        /// the VideoProbe object test; with a box only the nine points around its transform
        /// position are tested.
        /// </summary>
        private List<BaseObject> CheckViewFrustum(List<VideoProbe> probeList, string objUid)
        {
            BaseObject targetObj = UserObjectManager.Instance.FindObject(objUid);
            if (targetObj == null)
            {
                Debug.Log(string.Format("don't find the object by userID: {0}", objUid));
                return null;
            }
            List<Vector3> posList;
            List<BaseObject> targetlist;
            if(!useBund)
            {
                targetlist = new List<BaseObject>();
                targetlist.Add(targetObj);
                return CheckViewFrustum(probeList, targetlist);
            }
            else
            {
                posList = new List<Vector3>();
                Vector3 pos0 = targetObj.transform.position - bundOffset;
                posList.Add(pos0);
                posList.Add(pos0 + new Vector3(bundSize.x, bundSize.y, bundSize.z));
                posList.Add(pos0 + new Vector3(bundSize.x, bundSize.y, -bundSize.z));
                posList.Add(pos0 + new Vector3(bundSize.x, -bundSize.y, bundSize.z));
                posList.Add(pos0 + new Vector3(bundSize.x, -bundSize.y, -bundSize.z));
                posList.Add(pos0 + new Vector3(-bundSize.x, bundSize.y, bundSize.z));
                posList.Add(pos0 + new Vector3(-bundSize.x, bundSize.y, -bundSize.z));
                posList.Add(pos0 + new Vector3(-bundSize.x, -bundSize.y, bundSize.z));
                posList.Add(pos0 + new Vector3(-bundSize.x, -bundSize.y, -bundSize.z));
                return CheckViewFrustum(probeList, posList);
            }

            

        }
        #endregion

        #region objects
        /// <summary>
        /// Mode 3: resolves a list of objects the same way as the probe source. Without a box, or
        /// with no list, the objects go to the object test, which returns null for a null or empty
        /// list; with a box each object adds nine points around its transform position.
        /// </summary>
        private List<BaseObject> CheckViewFrustumOfObjectBuffer(List<VideoProbe> probeList,KeyValuePair<string,string> buffer)
        {
           
            List<BaseObject> objs = null;
            if (!string.IsNullOrEmpty(buffer.Key))
            {
                if (buffer.Key == "ObjectManager")
                {
                   objs= Util.GetPropertyByPath(ObjectManager.Instance, buffer.Value) as List<BaseObject>;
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
            if(!useBund || objs == null)
            {
                return  CheckViewFrustum(probeList, objs);
            }
            List<Vector3> target = new List<Vector3>();
            for(int i=0;i<objs.Count;i++)
            {
                Vector3 pos0 = objs[i].transform.position - bundOffset;
                target.Add(pos0);
                target.Add(pos0 + new Vector3(bundSize.x, bundSize.y, bundSize.z));
                target.Add(pos0 + new Vector3(bundSize.x, bundSize.y, -bundSize.z));
                target.Add(pos0 + new Vector3(bundSize.x, -bundSize.y, bundSize.z));
                target.Add(pos0 + new Vector3(bundSize.x, -bundSize.y, -bundSize.z));
                target.Add(pos0 + new Vector3(-bundSize.x, bundSize.y, bundSize.z));
                target.Add(pos0 + new Vector3(-bundSize.x, bundSize.y, -bundSize.z));
                target.Add(pos0 + new Vector3(-bundSize.x, -bundSize.y, bundSize.z));
                target.Add(pos0 + new Vector3(-bundSize.x, -bundSize.y, -bundSize.z));
            }
            return CheckViewFrustum(probeList, target);
        }

        /// <summary>
        /// Tests each probe against the objects in order and adds the probe at its first hit, so
        /// each probe appears at most once and the result keeps probe order. Null or empty objects
        /// give null, while having no probes, or no probe seeing anything, gives an empty list.
        /// </summary>
        private List<BaseObject> CheckViewFrustum(List<VideoProbe> probeList, List<BaseObject> objs)
        {
            if (objs == null || objs.Count == 0)
            {
                return null;
            }
            List<BaseObject> result = new List<BaseObject>();
            for (int i = 0; i < probeList.Count; ++i)
            {
                for (int o = 0; o < objs.Count; o++)
                {
                    if (probeList[i].CheckViewFrustum(objs[o]))
                    {
                        result.Add(probeList[i]);
                        Debug.Log("cam: " + probeList[i].UserID);
                        break;
                    }
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Same scheme for points: a probe is added once, at the first point it sees, and the break
        /// skips its remaining points. A null or empty point list gives null. Public, so the path
        /// subclass reuses it for its sampled points.
        /// </summary>
        public List<BaseObject> CheckViewFrustum(List<VideoProbe> probeList, List<Vector3> path)
        {
            if (path == null || path.Count == 0)
            {
                return null;
            }
            List<BaseObject> result = new List<BaseObject>();
            for (int i = 0; i < probeList.Count; ++i)
            {
                for (int o = 0; o < path.Count; o++)
                {
                    if (probeList[i].CheckViewFrustum(path[o]))
                    {
                        result.Add(probeList[i]);
                        Debug.Log("cam: " + probeList[i].UserID);
                        break;
                    }
                }
            }
            return result;
        }

        public override void UnExecute() {
        }
        /// <summary>
        /// hasError and mode are reset first. Target keys are checked in a fixed order, so when
        /// several are present only the first of targetPoint, targetPointFromBuffer,
        /// targetObjectUid and targetObjectFromBuffer is used.
        /// </summary>
        public override void FromJson(JsonData jsonData) {
            base.FromJson(jsonData);

            hasError = false;
            mode = -1;
            //target
            if (jsonData.ContainsKey("targetPoint"))
            {
                this.position = Util.JsonToVector3(jsonData["targetPoint"]);
                mode = 0;
            }
            else if (jsonData.ContainsKey("targetPointFromBuffer"))
            {
                this.pointBuffer = ParseBufferFromJson(jsonData["targetPointFromBuffer"]);
                mode = 1;
            }
            else if (jsonData.ContainsKey("targetObjectUid"))
            {
                this.objUid = jsonData["targetObjectUid"].ToString();
                Debug.Log("objUid : " + objUid);
                mode = 2;
            }
            else if (jsonData.ContainsKey("targetObjectFromBuffer"))
            {
                this.objBuffer = ParseBufferFromJson(jsonData["targetObjectFromBuffer"]);
                mode = 3;
            }
            else
            {
                Debug.Log("jsondata is error!");
                mode = -1;
            }
            // Cleared here so that a box from an earlier parse does not carry over when
            // targetBunding is absent.
            this.useBund = false;
            if (jsonData.ContainsKey("targetBunding"))
            {
                var arr = jsonData["targetBunding"];
                if (!arr.IsArray)
                {
                    Debug.Log("bunding is not an array!");
                    this.hasError = true;
                    // Returning here also skips reading the probe source below, and useBund stays
                    // false.
                    return;
                }
                // Three numbers give only the size, with a zero offset; six give the size and then
                // the offset. Any other count sets hasError.
                if (arr.Count == 3)
                {
                    this.bundSize = Util.JsonToVector3(arr);
                    this.bundOffset = Vector3.zero;
                }else if (arr.Count ==6)
                {
                    this.bundSize = new Vector3(float.Parse(arr[0].ToString()), float.Parse(arr[1].ToString()), float.Parse(arr[2].ToString()));
                    this.bundOffset = new Vector3(float.Parse(arr[3].ToString()), float.Parse(arr[4].ToString()), float.Parse(arr[5].ToString()));
                }else
                {
                    Debug.Log("bunding elem count error!");
                    this.hasError = true;
                    return;
                }
                
              
                this.useBund = true;
            }

            // The probe source is required: without either key hasError is set and Execute will do
            // nothing.
            if (jsonData.ContainsKey("viewFrustumOwerUid"))
            {
                this.viewFrustumId = jsonData["viewFrustumOwerUid"].ToString();
            }
            else if (jsonData.ContainsKey("viewFrustumFromBuffer"))
            {
                this.frustumBuffer = ParseBufferFromJson(jsonData["viewFrustumFromBuffer"]);
            }
            else
            {
                Debug.Log(string.Format("json data have ower info"));
                this.hasError = true;
                return;
            }
        }
    }
}
