/*
 * Moves found objects with iTween to an absolute position, to a target object's position, or by an
 * offset along their own axes, and can create a placement when a found entry is null. FromJson
 * resets the movement settings, reads the base fields, then reads the movement and autoCreate
 * keys. Execute builds an iTween hash for each object and records the expected end point in
 * checkPosition. Update runs Execute once, then returns false until the object comes within 0.01
 * units of that point. CmdMovePath and CmdMovePathSmooth derive from this class and reuse its
 * fields and its FromJson.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

namespace Dranonor
{
    public class CmdMoveTo : ObjectCommand
    {
        /// <summary>
        /// When true, each object jumps to fromPos before it moves. It is set by fromPos,
        /// autoCreate.pos or autoCreate.targetUid.
        /// </summary>
        private bool useFromPos;
        /// <summary>
        /// Absolute destination, or, when islocal is true, an offset along the object's own axes.
        /// </summary>
        protected Vector3 position = Vector3.zero;
        /// <summary>
        /// UID of an object whose position becomes the destination; when set and islocal is false,
        /// it replaces position.
        /// </summary>
        protected string target;
        protected Vector3 fromPos = Vector3.zero;
        protected float time = 2;
        protected float delay = 0;
        /// <summary>
        /// A positive speed overrides time in Execute.
        /// </summary>
        protected float speed = 1;
        protected bool orienttopath;
        protected string easetype = "linear";
        protected string looptype = "none";
        protected bool islocal;
        /// <summary>
        /// The autoCreate fields are filled from the autoCreate JSON object, and Reset does not
        /// clear them.
        /// </summary>
        protected bool autoCreate;
        protected string bundleId;
        protected string autoCreateTarget;
        protected string autoCreateGroup;
        protected Vector3 rot = Vector3.zero;
        protected bool receiveData;
        /// <summary>
        /// Properties copied onto created objects. Reset does not clear this dictionary, so entries
        /// from earlier FromJson calls remain.
        /// </summary>
        protected Dictionary<string, string> propDict = new Dictionary<string, string>();
        private bool firstTime = true;
        /// <summary>
        /// Expected end point of the most recently started move; Update measures completion against
        /// it.
        /// </summary>
        private Vector3 checkPosition = Vector3.zero;
        /// <summary>
        /// Commands handed to an iTweenCallback object for when the move completes.
        /// </summary>
        protected JsonData completeCmds;
        public CmdMoveTo()
        {
            this.oneShot = false;
        }

        public CmdMoveTo(BaseObject bo)
        {
            this.id = bo.ID;
            this.oneShot = false;
        }

        /// <summary>
        /// Restores the movement defaults. target, fromPos, the autoCreate settings, propDict and
        /// completeCmds keep their earlier values.
        /// </summary>
        protected virtual void Reset()
        {
            this.id = null;
            this.position = Vector3.zero;
            this.time = 2;
            this.delay = 0;
            this.easetype = "linear";
            this.orienttopath = false;
            this.looptype = "none";
            this.speed = 1;
            this.islocal = false;
            this.useFromPos = false;
        }

        public override void Execute()
        {
            List<BaseObject> boList = FindObjects();
            for (int i = 0; i < boList.Count; i++)
            {
                var bo = boList[i];
                // An object is created only for a null entry in the found list.
                if (bo == null && autoCreate)
                {
                    string newId = ObjectManager.Instance.GenObjectID();
                    var placement = ObjectManager.Instance.CreateObject<Placement>(newId, FloorPlan.current);
                    placement.BuildParam("AutoCreatePlacement", bundleId);
                    placement.UserID = userId;
                    placement.ReceiveDataEnabled = this.receiveData;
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
                    if(!string.IsNullOrEmpty(autoCreateGroup))
                    {
                        ObjectManager.Instance.AddObjetctToGroup(autoCreateGroup,bo);
                    }

                    if (ObjectManager.Instance.enableFireEvent)
                    {
                        EventManager.Instance.FireEvent(bo, EventType.CreateObjectMoveTo, new EventParamsCreateObject(bo));
                    }
                    Quaternion quatRot = Quaternion.Euler(rot);
                    bo.transform.localRotation = quatRot;
                }
                // A null entry without autoCreate ends the whole method, so later entries are
                // skipped.
                if (bo == null) return;

                iTween.Stop(bo.gameObject);
                // Without completeCmds, the completion message goes to the CommandManager's
                // object. With completeCmds, a new iTweenCallback child of CommandManager holds
                // the commands and receives the message.
                GameObject cb = CommandManager.Instance.gameObject;
                if (completeCmds != null)
                {
                    cb = new GameObject("iTweenCallback");
                    cb.transform.SetParent(CommandManager.Instance.transform);
                    iTweenCallback cbs = cb.AddComponent<iTweenCallback>();
                    cbs.Cmds = completeCmds;

                }
                // iTween sends the message "oncomplete" to oncompletetarget when the move ends.
                // movetopath false keeps the move a straight line.
                var iparam = iTween.Hash("name", "BaseObj_" + id,
                                       "delay", delay,
                                       "orienttopath", orienttopath,
                                       "easetype", easetype,
                                       "looptype", looptype,
                                       "movetopath", false,
                                       "oncomplete", "oncomplete",
                                       "oncompletetarget", cb);
                // Example: JSON with "time": 5 and no "speed" still moves at speed 1, because
                // Reset set speed to 1; "speed": 0 makes the 5-second time apply.
                if (speed > 0)
                    iparam["speed"] = speed;
                else
                    iparam["time"] = time;
                // MoveAdd moves by amount along the object's local axes, and checkPosition
                // predicts the end by turning position into a world direction. Example: an object
                // at the origin turned 90 degrees about y, with position (1,0,0), ends near
                // (0,0,-1).
                if (islocal)
                {
                    iparam["amount"] = position;
                    // The jump to fromPos happens before checkPosition is computed, so the
                    // prediction starts from the new spot.
                    if (useFromPos)
                    {
                        bo.transform.position = fromPos;
                    }
                    checkPosition = bo.transform.position + bo.transform.TransformDirection(position);

                    iTween.MoveAdd(bo.gameObject, iparam);

                }
                else
                {
                    // Without a target, position is the destination. With a target, its current
                    // position is read once, so later movement of the target is not followed.
                    if (string.IsNullOrEmpty(target))
                    {
                        iparam["position"] = position;
                        checkPosition = position;
                    }
                    else
                    {
                        BaseObject targetOjbect = UserObjectManager.Instance.FindObject(target);
                        if (targetOjbect != null)
                        {
                            Vector3 pos = targetOjbect.transform.position;
                            iparam["position"] = pos;
                            checkPosition = pos;
                        }
                    }
                    // Applied after the destination is fixed; it changes only where the move
                    // starts.
                    if (useFromPos)
                    {
                        bo.transform.position = fromPos;
                    }
                    iTween.MoveTo(bo.gameObject, iparam);

                }
            }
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
            // Reset runs first so that keys missing from this JSON fall back to defaults instead
            // of earlier values.
            Reset();
            base.FromJson(jsonData);

            if (jsonData.ContainsKey("waitComplete"))
            {
                // waitComplete true makes oneShot false, and false makes it true.
                oneShot = !bool.Parse(jsonData["waitComplete"].ToString());
            }
            if (jsonData.ContainsKey("pos"))
            {
                var item = jsonData["pos"];
                position = JsonConverter.ParseVector3(item);

            }
            if(jsonData.ContainsKey("fromPos"))
            {
                var item = jsonData["fromPos"];
                fromPos = JsonConverter.ParseVector3(item);
                useFromPos = true;

            }

            if (jsonData.ContainsKey("targetUid"))
            {
                target = jsonData["targetUid"].ToString();
            }

            if (jsonData.ContainsKey("time"))
            {
                time = float.Parse(jsonData["time"].ToString());

            }

            if (jsonData.ContainsKey("speed"))
            {
                speed = float.Parse(jsonData["speed"].ToString());

            }

            if (jsonData.ContainsKey("delay"))
            {
                delay = float.Parse(jsonData["delay"].ToString());

            }

            if (jsonData.ContainsKey("orientToPath"))
            {
                orienttopath = bool.Parse(jsonData["orientToPath"].ToString());

            }

            if (jsonData.ContainsKey("easeType"))
            {
                easetype = jsonData["easeType"].ToString();

            }

            if (jsonData.ContainsKey("loopType"))
            {
                looptype = jsonData["loopType"].ToString();

            }
            if (jsonData.ContainsKey("isLocal"))
            {
                islocal = bool.Parse(jsonData["isLocal"].ToString());
            }
            // Read after isLocal, so "local" wins when both keys are present.
            if (jsonData.ContainsKey("local"))
            {
                islocal = bool.Parse( jsonData["local"].ToString());
            }
            if (jsonData.ContainsKey("autoCreate"))
            {
                var autoCreateJson = jsonData["autoCreate"];
                // Keys are handled in the JSON's order. Both pos and targetUid set useFromPos, and
                // a found autoCreate target overwrites fromPos later, in Execute.
                foreach (KeyValuePair<string, JsonData> entry in autoCreateJson.Inst_Object)
                {
                    var key = entry.Key.ToString();
                    switch (key)
                    {
                        case "enable":
                            autoCreate = bool.Parse(autoCreateJson["enable"].ToString());

                            break;
                        case "bundleId":
                            bundleId = autoCreateJson["bundleId"].ToString();

                            break;
                        // Parsed after the top-level fromPos key, so this value overrides it.
                        case "pos":
                            var posJson = autoCreateJson["pos"];
                            fromPos = JsonConverter.ParseVector3(posJson);
                            useFromPos = true;
                           

                            break;
                        case "targetUid":
                            autoCreateTarget = autoCreateJson["targetUid"].ToString();
                            useFromPos = true;
                            break;
                        case "props":
                            var propsJson = autoCreateJson["props"];
                            foreach (KeyValuePair<string, JsonData> prop in propsJson.Inst_Object)
                            {
                                var propKey = prop.Key;
                                var propValue = prop.Value.ToString();
                                // Dictionary.Add throws when the key is already present in
                                // propDict.
                                propDict.Add(propKey, propValue);
                            }
                            break;
                        case "groupName":
                            autoCreateGroup = autoCreateJson["groupName"].ToString();
                            break;
                        case "receiveData":
                            // TryParse leaves receiveData false when the text is not a boolean.
                            bool.TryParse(autoCreateJson["receiveData"].ToString(), out receiveData);
                            break;
                        case "rot":
                            this.rot = JsonConverter.ParseVector3(autoCreateJson["rot"]);
                            break;
                    }
                }


            }

            if(jsonData.ContainsKey("completeCmds"))
            {
                // Stored as raw JSON and passed unparsed to the iTweenCallback in Execute.
                this.completeCmds = jsonData["completeCmds"];
            }

        }

        /// <summary>
        /// Returns true when the move is done. The first call starts the move and returns false.
        /// Later calls compare the squared distance to checkPosition with 0.0001, so the move is
        /// done within 0.01 units; for example, 0.005 away gives 0.000025, which counts as arrived.
        /// Only the object FindObject returns is checked, even if Execute moved several.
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
                BaseObject bo = FindObject();
                // A missing object counts as finished.
                if (bo == null) return true;
                if (Vector3.SqrMagnitude(bo.transform.position - checkPosition) > 0.0001f) return false;
                return true;
            }
        }
    }
}
