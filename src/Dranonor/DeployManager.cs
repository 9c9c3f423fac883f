/*
 * Keeps a registry of placed scene objects, keyed by object ID, with parallel caches of bundle,
 * parent and local transform, and turns that registry into a JSON snapshot and back. Objects enter
 * through OnCreateObject while deploying, through SetObjectList, or through Recover and
 * DelayRecover. They leave through the ObjectManager destroy event subscribed in Awake.
 * StartDeploy also registers a drag-end handler that refreshes the caches, and StopDeploy removes
 * it. Recover compares each snapshot entry with the cached transforms and writes only values that
 * differ beyond a tolerance. Entries with unknown IDs are built as new objects. OnGUI maps Ctrl+Z
 * and Ctrl+Y to undo and redo.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Dranonor {
/// <summary>
/// Scene singleton component. Awake sets the static Instance, so only the most recently awakened
/// copy is reachable through it.
/// </summary>
public class DeployManager : MonoBehaviour {
    public bool IsDeploying {
        get { return isDeploying; }
    }

    /// <summary>
    /// Assigned in Awake and never cleared, so it is null until the component has awoken.
    /// </summary>
    public static DeployManager Instance { get; private set; }

    /// <summary>
    /// Master registry of tracked objects by ID. The other dictionaries share its keys, and
    /// Snapshot and Recover index them directly, so an ID present here must also exist in
    /// floorDict, posDict, rotDict and sclDict.
    /// </summary>
    public Dictionary<string, BaseObject> objectDict =
        new Dictionary<string, BaseObject>();
    /// <summary>
    /// Bundle ID per object. Routes get a null entry, and loft points are never entered.
    /// </summary>
    public Dictionary<string, string> bundleDict =
        new Dictionary<string, string>();
    /// <summary>
    /// Parent object ID per object. When Recover builds an object with no parent it stores the
    /// current floor plan's ID.
    /// </summary>
    public Dictionary<string, string> floorDict =
        new Dictionary<string, string>();
    /// <summary>
    /// Last recorded local position. Together with rotDict and sclDict this is the baseline Recover
    /// compares against before touching a transform.
    /// </summary>
    public Dictionary<string, Vector3> posDict =
        new Dictionary<string, Vector3>();
    public Dictionary<string, Quaternion> rotDict =
        new Dictionary<string, Quaternion>();
    public Dictionary<string, Vector3> sclDict =
        new Dictionary<string, Vector3>();
    /// <summary>
    /// Insertion-ordered copy of the tracked objects, which Snapshot walks. It is kept in step with
    /// objectDict by every add and remove path.
    /// </summary>
    public List<BaseObject> objectList =
        new List<BaseObject>();

    private bool isDeploying = false;
    /// <summary>
    /// Null until the first recover, "recovering" while one runs and "ok" once it finishes.
    /// OnCreateObject and IsRecoverOk read it.
    /// </summary>
    private string recoverState;

    // Use this for initialization
    void Awake() {
        Instance = this;
        // Requires ObjectManager.Instance to exist already, otherwise this throws; later destroys
        // of any object prune the registry through OnDestroyObject.
        ObjectManager.Instance.OnDestroyObject += OnDestroyObject;
    }

    /// <summary>
    /// Enables OnCreateObject tracking and registers a drag-end handler under the "_default_"
    /// condition at priority 50. StopDeploy must receive the same condition and path to remove it.
    /// </summary>
    public void StartDeploy() {
        isDeploying = true;
        EventManager.Instance.RegConfig(
            "_default_", "DeployObjects/拖拽结束后处理物体",
            new Dictionary<string, object>() {
                {"priority", 50},
                {"func",
                new Func<object, EventParams, bool>((obj, eventParams) => {
                // The handler casts the payload to List<BaseObject>, so whatever fires this path
                // must pass EventParams whose getParams returns that list rather than the params
                // object itself.
                object param = eventParams.getParams();
                if (param != null) {
                    List<BaseObject> list = (List<BaseObject>) param;
                    for (int i = 0; i < list.Count; i++) {
                        BaseObject bo = list[i];
                        
                        // Loft points are skipped entirely, matching OnCreateObject and
                        // SetObjectList, which never track them.
                        if (bo.ClsID == ObjectFactory.CLSID_LOFTPOINT) {
                            continue;
                        }
                        if (bo.ClsID == ObjectFactory.CLSID_ROUTE) {
                            // Only the bundle and transform caches are refreshed here; objectDict,
                            // floorDict and objectList are left as they were, so a dragged object
                            // that was never tracked gets cache entries but no registry entry.
                            bundleDict[bo.ID] = null;
                        } else if (bo is Placement) {
                            Placement pp = (Placement) bo;
                            bundleDict[bo.ID] = pp.BundleId;
                        }

                        posDict[bo.ID] = bo.transform.localPosition;
                        rotDict[bo.ID] = bo.transform.localRotation;
                        sclDict[bo.ID] = bo.transform.localScale;
                    }
                }
                // Returning true marks the event as handled, which makes a multi-handler FireEvent
                // report true.
                return true;
                })},
            });
    }

    public void StopDeploy() {
        isDeploying = false;
        // Turns off creation tracking and drops the drag-end handler; objects already tracked stay
        // in the registry.
        EventManager.Instance.UnregConfig(
            "_default_", "DeployObjects/拖拽结束后处理物体");
    }

    public void OnCreateObject(BaseObject bo) {
        // Does nothing outside deploy mode or while a recover is running; Recover writes its own
        // entries for the objects it creates.
        if (!isDeploying || recoverState == "recovering") {
            return;
        }
        if (bo.ClsID == ObjectFactory.CLSID_LOFTPOINT) {
            return;
        } else if (bo.ClsID == ObjectFactory.CLSID_ROUTE) {
            bundleDict[bo.ID] = null;
        } else if (bo is Placement) {
            Placement pp = (Placement) bo;
            bundleDict[bo.ID] = pp.BundleId;
        }

        // Each created placement with data receiving enabled adds one to the license counter when
        // a LicenseManager exists.
        if (bo is Placement) {
            Placement pp = bo as Placement;
            if (pp.ReceiveDataEnabled && LicenseManager.Instance) {
                LicenseManager.Instance.ReceiveDataCount++;
            }
        }

        objectDict[bo.ID] = bo;
        // Reads ParentObject.ID without a null check, so the created object must already have a
        // parent.
        floorDict[bo.ID] = bo.ParentObject.ID;
        posDict[bo.ID] = bo.transform.localPosition;
        rotDict[bo.ID] = bo.transform.localRotation;
        sclDict[bo.ID] = bo.transform.localScale;
        objectList.Add(bo);

        // Announces the new tracked object with no event parameters, after all caches are filled.
        EventManager.Instance.FireEvent(bo,
            EventType.CreateDeployObject, null);
    }

    /// <summary>
    /// Runs for every object ObjectManager destroys, tracked or not; removing a missing key is a
    /// no-op, so untracked objects pass through harmlessly.
    /// </summary>
    private void OnDestroyObject(BaseObject bo) {
        objectDict.Remove(bo.ID);
        bundleDict.Remove(bo.ID);
        floorDict.Remove(bo.ID);
        posDict.Remove(bo.ID);
        rotDict.Remove(bo.ID);
        sclDict.Remove(bo.ID);
        objectList.Remove(bo);
    }

    /// <summary>
    /// Replaces the whole registry with the given list. Every cache is cleared first, so entries
    /// absent from the list are forgotten but not destroyed.
    /// </summary>
    public void SetObjectList(List<BaseObject> list) {
        objectDict.Clear();
        bundleDict.Clear();
        floorDict.Clear();
        posDict.Clear();
        rotDict.Clear();
        sclDict.Clear();
        objectList.Clear();

        for (int i = 0; i < list.Count; i++) {
            BaseObject bo = list[i];
            // With duplicate IDs the first occurrence wins. For example, if the list holds two
            // objects with ID "a", only the first is registered and the second is skipped.
            if(objectDict.ContainsKey(bo.ID)) {
                continue;
            }
            if (bo.ClsID == ObjectFactory.CLSID_LOFTPOINT) {
                continue;
            } else if (bo.ClsID == ObjectFactory.CLSID_ROUTE) {
                bundleDict[bo.ID] = null;
            } else if (bo is Placement) {
                Placement pp = (Placement) bo;
                bundleDict[bo.ID] = pp.BundleId;
            }

            objectDict[bo.ID] = bo;
            floorDict[bo.ID] = bo.ParentObject.ID;
            posDict[bo.ID] = bo.transform.localPosition;
            rotDict[bo.ID] = bo.transform.localRotation;
            sclDict[bo.ID] = bo.transform.localScale;
            objectList.Add(bo);
        }
    }

    /// <summary>
    /// With true, each tracked object is destroyed and its entries are removed through the
    /// OnDestroyObject handler. With false, the objects stay in the scene and only the registry is
    /// emptied.
    /// </summary>
    public void clear(bool destroyObjects) {
        if (destroyObjects) {
            // IDs are copied before destroying, since the destroy handler removes keys from
            // objectDict and would otherwise change the collection being enumerated.
            List<string> ids = new List<string>();
            foreach (string id in objectDict.Keys) {
                ids.Add(id);
            }
            for (int i = 0; i < ids.Count; i++) {
                ObjectManager.Instance.DestroyObject(objectDict[ids[i]]);
            }
        } else {
            // Forgets everything without touching the scene objects.
            objectDict.Clear();
            bundleDict.Clear();
            floorDict.Clear();
            posDict.Clear();
            rotDict.Clear();
            sclDict.Clear();
            objectList.Clear();
        }
    }

    public void clear() {
        this.clear(true);
    }

    /// <summary>
    /// Builds a JSON object keyed by object ID in objectList order. Each entry holds bundle,
    /// parent, pos, optional rot, rot1 and scl, optional properties, and a type-specific block
    /// tagged by "cls". Recover consumes this format.
    /// </summary>
    public JsonData Snapshot() {
        // An empty registry yields null rather than an empty object, so callers must handle null.
        if (objectList.Count == 0) {
            return null;
        }
        JsonData data = new JsonData();
        for (int i = 0; i < objectList.Count; i++) {
            BaseObject bo = objectList[i];
            // Uses Unity's overloaded equality, so objects already destroyed in the scene but
            // still listed are skipped too.
            if (bo == null) {
                continue;
            }
            JsonData tmp = new JsonData();
            // The bundle cache is refreshed from the live object before writing, so a changed
            // Placement.BundleId is reflected in the snapshot.
            if (bo.ClsID == ObjectFactory.CLSID_ROUTE) {
                bundleDict[bo.ID] = null;
            } else if (bo is Placement) {
                Placement pp = (Placement) bo;
                bundleDict[bo.ID] = pp.BundleId;
            }
            // Throws if the ID has no bundleDict or floorDict entry, which holds for every object
            // added through the registry's own paths.
            tmp["bundle"] = (JsonData) bundleDict[bo.ID];
            tmp["parent"] = (JsonData) floorDict[bo.ID];
            tmp["pos"] = StringConverter.ToString(posDict[bo.ID]);
            Quaternion rot = rotDict[bo.ID];
            // Rotation is omitted when it exactly equals identity. Recover then defaults to
            // identity, so omitting it loses nothing. rot1 carries the same rotation as Euler
            // angles.
            if (!(rot.Equals(Quaternion.identity))) {
                tmp["rot"] = StringConverter.ToString(rot);
                tmp["rot1"] = StringConverter.ToString(rot.eulerAngles);
            }
            Vector3 scl = sclDict[bo.ID];
            // Unity's Vector3 inequality is approximate, so a scale within float noise of one is
            // treated as one and omitted; Recover then defaults to Vector3.one.
            if (scl != Vector3.one) {
                tmp["scl"] = StringConverter.ToString(scl);
            }
            // The properties block is written only when there is a user ID or at least one
            // property. An object with just a name therefore stores no name.
            if (!String.IsNullOrEmpty(bo.UserID) ||
                bo.PropertyDict.Count != 0) {
                JsonData properties = new JsonData();
                tmp["properties"] = properties;
                if (!String.IsNullOrEmpty(bo.UserID)) {
                    properties["userID"] = bo.UserID;
                }
                if (!String.IsNullOrEmpty(bo.name)) {
                    properties["name"] = bo.name;
                }
                if (bo.PropertyDict.Count != 0) {
                    JsonData p = new JsonData();
                    properties["PropertyDict"] = p;
                    foreach (string key in bo.PropertyDict.Keys) {
                        p[key] = bo.PropertyDict[key];
                    }
                }
            }
            // VideoProbe is recognised by type, while the other kinds are recognised by class ID.
            // Each kind serialises itself into a fresh JSON object through its SaveJson, and the
            // text is reparsed into JsonData so it nests inside the entry.
            if (bo is VideoProbe) {
                VideoProbe vp = bo as VideoProbe;
                tmp["cls"] = "VideoProbe";
                JsonWriter writer = new JsonWriter();
                writer.WriteObjectStart();
                vp.SaveJson(writer, true);
                writer.WriteObjectEnd();
                tmp["videoProbe"] = JsonMapper.ToObject(writer.ToString());
            } else if (bo.ClsID == ObjectFactory.CLSID_ROUTE) {
                Route route = bo as Route;
                tmp["cls"] = "Route";
                JsonWriter writer = new JsonWriter();
                writer.WriteObjectStart();
                route.SaveJson(writer, true);
                writer.WriteObjectEnd();
                tmp["route"] = JsonMapper.ToObject(writer.ToString());
            } else if (bo.ClsID == ObjectFactory.CLSID_ARROWLINE) {
                ArrowLine line = bo as ArrowLine;
                tmp["cls"] = "ArrowLine";
                JsonWriter writer = new JsonWriter();
                writer.WriteObjectStart();
                line.SaveJson(writer);
                writer.WriteObjectEnd();
                tmp["arrow"] = JsonMapper.ToObject(writer.ToString());
            } else if (bo.ClsID == ObjectFactory.CLSID_CURVELINE) {
                CurveLine line = bo as CurveLine;
                tmp["cls"] = "CurveLine";
                JsonWriter writer = new JsonWriter();
                writer.WriteObjectStart();
                line.SaveJson(writer);
                writer.WriteObjectEnd();
                tmp["curve"] = JsonMapper.ToObject(writer.ToString());
            }
            // An ID repeated in objectList overwrites its earlier entry here.
            data[bo.ID] = tmp;
        }
        return data;
    }

    /// <summary>
    /// Applies a Snapshot-format object to the scene. Known IDs are updated in place and unknown
    /// IDs are created; tracked objects missing from data are left alone, and RecoverClear handles
    /// those. Runs in one frame; DelayRecover spreads the same work over frames.
    /// </summary>
    public void Recover(JsonData data) {
        // Both flags are restored only after the loop completes, so IsRecoverOk stays false and
        // OnCreateObject stays muted until then.
        UserObjectManager.Instance.ValidityCheck = false;
        recoverState = "recovering";
        foreach (KeyValuePair<string, JsonData> pair in data.Inst_Object) {
            string boID = pair.Key;
            JsonData jo = pair.Value;
            // Existing object path: reload type data when the entry carries it, then reconcile the
            // transform.
            if (objectDict.ContainsKey(boID)) {
                BaseObject bo = objectDict[boID];
                // Type-specific data is reloaded only when both the object's kind and the matching
                // JSON block agree; otherwise it is left as is.
                if (bo is VideoProbe && jo.ContainsKey("videoProbe")) {
                    VideoProbe vp = bo as VideoProbe;
                    vp.LoadJson(jo["videoProbe"], true);
                } else if (bo.ClsID == ObjectFactory.CLSID_ROUTE && jo.ContainsKey("route")) {
                    Route route = bo as Route;
                    route.LoadJson(jo["route"], true);
                } else if (bo is CurveLine && jo.ContainsKey("curve")) {
                    CurveLine line = (CurveLine) bo;
                    line.LoadJson(jo["curve"]);
                } else if (bo is ArrowLine && jo.ContainsKey("arrow")) {
                    ArrowLine line = (ArrowLine) bo;
                    line.LoadJson(jo["arrow"]);
                }

                // get original transform
                Vector3 pos = posDict[boID];
                // Baseline comes from the caches, not the live transform, so edits made outside
                // the registry are not seen here.
                Quaternion rot = rotDict[boID];
                Vector3 scl = sclDict[boID];

                // get transform from input
                Vector3 inputPos = StringConverter.ParseVector3(
                    jo["pos"].ToString());
                Quaternion inputRot = Quaternion.identity;
                // "rot" (quaternion) takes precedence; "rot1" (Euler angles) is the fallback, and
                // with neither the target is identity. "pos" has no fallback and must be present.
                if (jo.ContainsKey("rot")) {
                    inputRot = StringConverter.ParseQuaternion(
                        jo["rot"].ToString());
                } else if (jo.ContainsKey("rot1")) {
                    inputRot = Quaternion.Euler(
                        StringConverter.ParseVector3(
                        jo["rot1"].ToString()));
                }
                Vector3 inputScl = Vector3.one;
                if (jo.ContainsKey("scl")) {
                    inputScl = StringConverter.ParseVector3(
                        jo["scl"].ToString());
                }

                // compare and set
                if (Vector3.Distance(pos, inputPos) > 0.01f) {
                    // Reached only when the position moved more than 0.01 units. For example, a
                    // cached (1,0,0) against an input of (1,0,0.005) gives a distance of 0.005, so
                    // the transform and cache stay as they are.
                    bo.transform.localPosition = inputPos;
                    posDict[boID] = bo.transform.localPosition;
                }
                // Quaternion.Angle is in degrees and never negative, so a rotation is applied only
                // when it differs by more than 0.1 degrees.
                if (Math.Abs(Quaternion.Angle(rot, inputRot)) > 0.1f) {
                    bo.transform.localRotation = inputRot;
                    rotDict[boID] = bo.transform.localRotation;
                }
                if (Vector3.Distance(scl, inputScl) > 0.01f) {
                    bo.transform.localScale = inputScl;
                    sclDict[boID] = bo.transform.localScale;
                }
            } else {
                // New object path: the entry's ID becomes the new object's ID.
                BaseObject parent;
                // A "floor" key overrides "parent"; Snapshot itself writes only "parent".
                if (jo.ContainsKey("floor")) {
                    parent = ObjectManager.Instance
                        .FindObject((string) jo["floor"]);
                } else {
                    parent = ObjectManager.Instance
                        .FindObject((string) jo["parent"]);
                }
                // Set just before CreateObject with the entry's ID; its meaning lives in
                // ObjectManager.
                ObjectManager.Instance.GenIdFunc = 1;
                int objType = 0;
                BaseObject bo = null;
                // "cls" picks the concrete type and the JSON block it loads from. Entries without
                // a recognised "cls" become a Placement built from "bundle". objType records which
                // build call follows: 0 Placement, 1 VideoProbe, 2 the line and route kinds.
                if (jo.ContainsKey("cls") &&
                    jo["cls"].ToString() == "Route") {
                    Route route = ObjectManager.Instance
                        .CreateObject<Route>(boID, parent);
                    route.LoadJson(jo["route"], true);
                    bo = route;
                    objType = 2;
                } else if (jo.ContainsKey("cls") &&
                    jo["cls"].ToString() == "ArrowLine") {
                    ArrowLine line = ObjectManager.Instance
                        .CreateObject<ArrowLine>(boID, parent);
                    line.LoadJson(jo["arrow"]);
                    bo = line;
                    objType = 2;
                } else if (jo.ContainsKey("cls") &&
                    jo["cls"].ToString() == "CurveLine") {
                    CurveLine line = ObjectManager.Instance
                        .CreateObject<CurveLine>(boID, parent);
                    line.LoadJson(jo["curve"]);
                    bo = line;
                    objType = 2;
                } else if (jo.ContainsKey("cls") &&
                    jo["cls"].ToString() == "VideoProbe") {
                    VideoProbe vp = ObjectManager.Instance
                        .CreateObject<VideoProbe>(boID, parent);
                    vp.LoadJson(jo["videoProbe"], true);
                    bo = vp;
                    objType = 1;
                } else {
                    bo = ObjectManager.Instance
                        .CreateObject<Placement>(boID, parent);
                }
                string genId = ObjectManager.Instance.GenObjectID();

                // Unity truthiness: a failed or already-destroyed creation skips registration
                // entirely.
                if (bo) {
                    Vector3 inputPos = StringConverter.ParseVector3(
                        (string) jo["pos"]);
                    Quaternion inputRot = Quaternion.identity;
                    // New objects read only "rot" here; an entry carrying only "rot1" is created
                    // with identity rotation.
                    if (jo.ContainsKey("rot")) {
                        inputRot = StringConverter.ParseQuaternion(
                            (string) jo["rot"]);
                    }
                    Vector3 inputScl = Vector3.one;
                    if (jo.ContainsKey("scl")) {
                        inputScl = StringConverter.ParseVector3(
                            (string) jo["scl"]);
                    }
                    // Placement and VideoProbe receive the parsed transform and bundle through
                    // BuildParam. The other kinds use Build, so their transform comes from
                    // whatever their LoadJson and defaults set.
                    if (objType == 0) {
                        (bo as Placement).BuildParam(boID, (string) jo["bundle"],
                            inputPos, inputRot, inputScl);
                        bundleDict[bo.ID] = ((Placement) bo).BundleId;
                    } else if (objType == 1) {
                        (bo as VideoProbe).BuildParam(boID, 
                            (string) jo["bundle"],
                            inputPos, inputRot, inputScl);
                        bundleDict[bo.ID] = ((VideoProbe) bo).BundleId;
                    } else {
                        bo.Build();
                    }
                    objectDict[bo.ID] = bo;
                    string parentId = string.Empty;
                    // Without a parent the current floor plan's ID is recorded, so floorDict never
                    // holds a null parent for recovered objects.
                    if (bo.ParentObject) {
                        parentId = bo.ParentObject.ID;
                    } else {
                        parentId = FloorPlan.current.ID;
                    }
                    floorDict[bo.ID] = parentId;
                    posDict[bo.ID] = bo.transform.localPosition;
                    rotDict[bo.ID] = bo.transform.localRotation;
                    sclDict[bo.ID] = bo.transform.localScale;
                    objectList.Add(bo);
                    // Recovered objects are made pickable and offered to the selector, as tracked
                    // objects are expected to be interactive.
                    SceneLoader.Instance.GetDisplaySetting().SetPickable(
                        bo.ID, true);
                    if (Selector.Instance) {
                        Selector.Instance.AddCandidate(bo);
                    }

                    // Read object's properties (if exist)
                    if (jo.ContainsKey("properties")) {
                        JsonData properties = jo["properties"];

                        // user id
                        if (properties.ContainsKey("UserID")) {
                            // Both "UserID" and "userID" are accepted, with the capitalised key
                            // winning; Snapshot writes "userID". Names likewise accept "name"
                            // before "Name".
                            bo.UserID = (string) properties["UserID"];
                        } else if (properties.ContainsKey("userID")) {
                            bo.UserID = (string) properties["userID"];
                        }
                        // name
                        if (properties.ContainsKey("name")) {
                            bo.name = (string) properties["name"];
                        } else if (properties.ContainsKey("Name")) {
                            bo.name = (string) properties["Name"];
                        }

                        // properties map
                        if (properties.ContainsKey("PropertyDict")) {
                            JsonData tmp = properties["PropertyDict"];
                            IDictionary<string, JsonData> keys =
                                tmp.Inst_Object;
                            // Properties are merged into the existing PropertyDict, not replacing
                            // it. Each value must be a JSON string, since the explicit cast throws
                            // otherwise.
                            if (keys != null) {
                                foreach (KeyValuePair<string, JsonData> k
                                    in keys) {
                                    bo.PropertyDict[k.Key] =
                                        (string) tmp[k.Key];
                                }
                            }
                        }
                    }
                }
            }
        }
        // Reached only if no entry threw, which marks the recover as finished for IsRecoverOk.
        UserObjectManager.Instance.ValidityCheck = true;
        recoverState = "ok";
    }

    /// <summary>
    /// Starts the frame-spread recover on this component, so it stops if the component is disabled
    /// or destroyed mid-run. Poll IsRecoverOk to learn when it ends.
    /// </summary>
    public void DelayRecover(JsonData data, int count) {
        StartCoroutine(_DelayRecover(data, count));
    }
    /// <summary>
    /// Same entry handling as Recover, except that existing objects read only "rot" and not "rot1".
    /// It yields one frame after every count entries.
    /// </summary>
    private System.Collections.IEnumerator _DelayRecover
        (JsonData data, int count) {
        // Entries processed since the last yield.
        int curCount = 0;
        UserObjectManager.Instance.ValidityCheck = false;
        recoverState = "recovering";
        foreach (KeyValuePair<string, JsonData> pair in data.Inst_Object) {
            string boID = pair.Key;
            JsonData jo = pair.Value;
            // Existing object path, identical in effect to Recover's apart from rotation parsing.
            if (objectDict.ContainsKey(boID)) {
                BaseObject bo = objectDict[boID];
                if (bo is VideoProbe && jo.ContainsKey("videoProbe")) {
                    VideoProbe vp = bo as VideoProbe;
                    vp.LoadJson(jo["videoProbe"], true);
                } else if (bo.ClsID == ObjectFactory.CLSID_ROUTE && jo.ContainsKey("route")) {
                    Route route = bo as Route;
                    route.LoadJson(jo["route"], true);
                } else if (bo is CurveLine && jo.ContainsKey("curve")) {
                    CurveLine line = (CurveLine) bo;
                    line.LoadJson(jo["curve"]);
                } else if (bo is ArrowLine && jo.ContainsKey("arrow")) {
                    ArrowLine line = (ArrowLine) bo;
                    line.LoadJson(jo["arrow"]);
                }

                // get original transform
                Vector3 pos = posDict[boID];
                Quaternion rot = rotDict[boID];
                Vector3 scl = sclDict[boID];

                // get transform from input
                Vector3 inputPos = StringConverter.ParseVector3(
                    (string) jo["pos"]);
                // Only "rot" is consulted here, so an entry with just "rot1" compares against
                // identity.
                Quaternion inputRot = Quaternion.identity;
                if (jo.ContainsKey("rot")) {
                    inputRot = StringConverter.ParseQuaternion(
                        (string) jo["rot"]);
                }
                Vector3 inputScl = Vector3.one;
                if (jo.ContainsKey("scl")) {
                    inputScl = StringConverter.ParseVector3(
                        (string) jo["scl"]);
                }

                // compare and set
                if (Vector3.Distance(pos, inputPos) > 0.01f) {
                    bo.transform.localPosition = inputPos;
                    posDict[boID] = bo.transform.localPosition;
                }
                if (Math.Abs(Quaternion.Angle(rot, inputRot)) > 0.1f) {
                    bo.transform.localRotation = inputRot;
                    rotDict[boID] = bo.transform.localRotation;
                }
                if (Vector3.Distance(scl, inputScl) > 0.01f) {
                    bo.transform.localScale = inputScl;
                    sclDict[boID] = bo.transform.localScale;
                }
            } else {
                BaseObject parent;
                if (jo.ContainsKey("floor")) {
                    parent = ObjectManager.Instance
                        .FindObject((string) jo["floor"]);
                } else {
                    parent = ObjectManager.Instance
                        .FindObject((string) jo["parent"]);
                }
                ObjectManager.Instance.GenIdFunc = 1;
                int objType = 0;
                BaseObject bo = null;
                if (jo.ContainsKey("cls") &&
                    jo["cls"].ToString() == "Route") {
                    Route route = ObjectManager.Instance
                        .CreateObject<Route>(boID, parent);
                    route.LoadJson(jo["route"], true);
                    bo = route;
                    objType = 2;
                } else if (jo.ContainsKey("cls") &&
                    jo["cls"].ToString() == "ArrowLine") {
                    ArrowLine line = ObjectManager.Instance
                        .CreateObject<ArrowLine>(boID, parent);
                    line.LoadJson(jo["arrow"]);
                    bo = line;
                    objType = 2;
                } else if (jo.ContainsKey("cls") &&
                    jo["cls"].ToString() == "CurveLine") {
                    CurveLine line = ObjectManager.Instance
                        .CreateObject<CurveLine>(boID, parent);
                    line.LoadJson(jo["curve"]);
                    bo = line;
                    objType = 2;
                } else if (jo.ContainsKey("cls") &&
                    jo["cls"].ToString() == "VideoProbe") {
                    VideoProbe vp = ObjectManager.Instance
                        .CreateObject<VideoProbe>(boID, parent);
                    vp.LoadJson(jo["videoProbe"], true);
                    bo = vp;
                    objType = 1;
                } else {
                    bo = ObjectManager.Instance
                        .CreateObject<Placement>(boID, parent);
                }

                if (bo) {
                    Vector3 inputPos = StringConverter.ParseVector3(
                        (string) jo["pos"]);
                    Quaternion inputRot = Quaternion.identity;
                    if (jo.ContainsKey("rot")) {
                        inputRot = StringConverter.ParseQuaternion(
                            (string) jo["rot"]);
                    }
                    Vector3 inputScl = Vector3.one;
                    if (jo.ContainsKey("scl")) {
                        inputScl = StringConverter.ParseVector3(
                            (string) jo["scl"]);
                    }
                    if (objType == 0) {
                        (bo as Placement).BuildParam(boID, (string) jo["bundle"],
                           inputPos, inputRot, inputScl);
                        bundleDict[bo.ID] = ((Placement) bo).BundleId;
                    } else if (objType == 1) {
                        (bo as VideoProbe).BuildParam(boID,
                            (string) jo["bundle"],
                            inputPos, inputRot, inputScl);
                        bundleDict[bo.ID] = ((VideoProbe) bo).BundleId;
                    } else {
                        bo.Build();
                    }
                    objectDict[bo.ID] = bo;
                    string parentId = string.Empty;
                    if (bo.ParentObject) {
                        parentId = bo.ParentObject.ID;
                    } else {
                        parentId = FloorPlan.current.ID;
                    }
                    floorDict[bo.ID] = parentId;
                    posDict[bo.ID] = bo.transform.localPosition;
                    rotDict[bo.ID] = bo.transform.localRotation;
                    sclDict[bo.ID] = bo.transform.localScale;
                    objectList.Add(bo);
                    SceneLoader.Instance.GetDisplaySetting().SetPickable(
                        bo.ID, true);
                    if (Selector.Instance) {
                        Selector.Instance.AddCandidate(bo);
                    }

                    // Read object's properties (if exist)
                    if (jo.ContainsKey("properties")) {
                        JsonData properties = jo["properties"];

                        // user id
                        if (properties.ContainsKey("UserID")) {
                            bo.UserID = (string) properties["UserID"];
                        } else if (properties.ContainsKey("userID")) {
                            bo.UserID = (string) properties["userID"];
                        }
                        // name
                        if (properties.ContainsKey("name")) {
                            bo.name = (string) properties["name"];
                        } else if (properties.ContainsKey("Name")) {
                            bo.name = (string) properties["Name"];
                        }

                        // properties map
                        if (properties.ContainsKey("PropertyDict")) {
                            JsonData tmp = properties["PropertyDict"];
                            IDictionary<string, JsonData> keys =
                                tmp.Inst_Object;
                            if (keys != null) {
                                foreach (KeyValuePair<string, JsonData> k
                                    in keys) {
                                    bo.PropertyDict[k.Key] =
                                        (string) tmp[k.Key];
                                }
                            }
                        }
                    }
                }
            }
            // With count 10 and 25 entries it yields after entries 10 and 20, and the last 5
            // finish in the third frame. A count of zero or less yields after every entry.
            curCount += 1;
            if (curCount >= count) {
                curCount = 0;
                yield return null;
            }
        }
        // Restored only if the coroutine runs to completion.
        UserObjectManager.Instance.ValidityCheck = true;
        recoverState = "ok";
    }

    /// <summary>
    /// False before any recover has run and during one; true once the last one completed.
    /// </summary>
    public bool IsRecoverOk() {
        return recoverState == "ok";
    }

    /// <summary>
    /// Destroys every tracked object whose ID is not a key of data, so after a recover the scene
    /// matches the snapshot. A null data destroys all of them. Null or destroyed entries are
    /// skipped.
    /// </summary>
    public void RecoverClear(JsonData data) {
        List<BaseObject> boList = new List<BaseObject>();
        foreach (string boID in objectDict.Keys) {
            if(data != null && data.ContainsKey(boID)) {
                continue;
            }
            if(objectDict[boID] == null) {
                continue;
            }
            boList.Add(objectDict[boID]);
        }
        // Destruction happens after the scan, since the destroy handler removes keys from
        // objectDict during each call.
        for (int i = 0; i < boList.Count; i++) {
            ObjectManager.Instance.DestroyObject(boList[i]);
        }
    }

    /// <summary>
    /// OnGUI can run several times per frame, once per GUI event, and each KeyDown is seen once.
    /// </summary>
    private void OnGUI() {
        OnUndoRedo();
    }

    private void OnUndoRedo() {
        // Shortcuts are active only while the app and its undo panel exist.
        if (BaseApp.Instance == null ||
            BaseApp.Instance.GetUndoePanel() == null) {
            return;
        }
        Event currentEvent = Event.current;
        // Ctrl+Z undoes and Ctrl+Y redoes through CommandManager; other key events are ignored.
        if (currentEvent.type == UnityEngine.EventType.KeyDown && currentEvent.control
            && currentEvent.keyCode == KeyCode.Z) {
            CommandManager.Instance.Undo();
        } else if (currentEvent.type == UnityEngine.EventType.KeyDown
            && currentEvent.control && currentEvent.keyCode == KeyCode.Y) {
            CommandManager.Instance.Redo();
        }
    }
}

} // namespace Dranonor
