/*
 * Dispatches named events to handlers stored in a ConfigManager. Each handler is a dictionary
 * carrying "func", "priority" and "eventName". A one-segment path is stored under "/_single_".
 * Firing a one-segment name runs every handler found under it in ascending priority and reports
 * whether any returned true. A longer name invokes its one handler directly. A second
 * ConfigManager holds ignore registrations that suppress handlers during multi-handler firing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dranonor {
/// <summary>
/// Base for event payloads passed to handlers.
/// </summary>
public abstract class EventParams {
    protected EventParams() {}
    /// <summary>
    /// By default the payload is the params object itself; subclasses override this to hand
    /// handlers a different object.
    /// </summary>
    public virtual object getParams() {
        return this;
    }
}
public class EventManager : ConfigManager {
    public EventManager(string name) : base(name) {
        CoverExisted = true;
        UseNamePath = true;
        ignoreEventLib = new ConfigManager(
            "ObjectEventManager.ignoreEventLib");
        ignoreEventLib.CoverExisted = true;
        ignoreEventLib.UseNamePath = true;
    }

    /// <summary>
    /// Separate registry of ignore entries, using the same "/_single_" convention as handlers.
    /// </summary>
    private ConfigManager ignoreEventLib;

    private static EventManager instance;
    /// <summary>
    /// Created lazily on first access, so every caller shares the one "EventManager" instance.
    /// </summary>
    public static EventManager Instance {
        get {
            if (instance == null) {
                instance = new EventManager("EventManager");
            }
            return instance;
        }
    }

    /// <summary>
    /// A one-segment path is suffixed so that it matches the key IsIgnoreEnvent checks.
    /// </summary>
    public object RegIgnoreConfig(object condition, string path) {
        string[] tmp = ParsePath(path);
        if (tmp.Length == 1) {
            path += "/_single_";
        }
        return ignoreEventLib.RegConfig(condition, path, true);
    }
    public void UnregIgnoreConfig(object condition, string path) {
        ignoreEventLib.UnregConfig(condition, path);
    }
    /// <summary>
    /// Non-null ignore config for the condition and path means the event is suppressed.
    /// </summary>
    public bool IsIgnoreEnvent(object condition, string path) {
        string[] tmp = ParsePath(path);
        if (tmp.Length == 1) {
            path += "/_single_";
        }
        object value = ignoreEventLib.GetConfig(condition, path);
        return (value != null);
    }

    /// <summary>
    /// Mutates the caller's dictionary: it adds a default priority of 50 when absent and stamps the
    /// final path into "eventName".
    /// </summary>
    public object RegConfig(object condition,
        string path, Dictionary<string, object> param) {
        string[] tmp = ParsePath(path);
        if (tmp.Length == 1) {
            path += "/_single_";
        }
        // "priority" must be a boxed int, since FireEvent unboxes it as int when sorting.
        if (!param.ContainsKey("priority")) {
            param["priority"] = 50;
        }
        param["eventName"] = path;
        return base.RegConfig(condition, path, param);
    }
    private bool _fireEvent(object obj,
        Dictionary<string, object> eventDic, EventParams eventParam) {
        Func<object, EventParams, bool> func =
            (Func<object, EventParams, bool>) eventDic["func"];
        return func(obj, eventParam);
    }
    /// <summary>
    /// The default is a multi-handler fire; a name with more than one segment addresses a single
    /// handler.
    /// </summary>
    public bool FireEvent(object obj,
        string eventName, EventParams eventParam, bool ignoreDefault) {
        bool isMulti = true;
        string[] p = ParsePath(eventName);
        if (p.Length > 1) {
            isMulti = false;
        }
        object value = GetConfig(obj, eventName, ignoreDefault);
        if (value != null) {
            if (isMulti) {
                bool anyHandled = false;
                Dictionary<string, object> tmp =
                    (Dictionary<string, object>) value;
                List<Dictionary<string, object>> tmpArray =
                    new List<Dictionary<string, object>>();
                foreach (KeyValuePair<string, object> pair in tmp) {
                    tmpArray.Add((Dictionary<string, object>) pair.Value);
                }
                // Lower priority values run first. List.Sort is unstable, so handlers with equal
                // priority have no guaranteed order.
                tmpArray.Sort((a, b) => {
                    return ((int) a["priority"]).CompareTo((int) b["priority"]);
                });
                for (int i = 0; i < tmpArray.Count; i++) {
                    Dictionary<string, object> dic = tmpArray[i];
                    string tmpEventName = (string) dic["eventName"];
                    // A handler is skipped when its own path is ignored, or when the whole fired
                    // name is ignored for this object.
                    if (IsIgnoreEnvent(obj, tmpEventName)) {
                        continue;
                    }
                    if (IsIgnoreEnvent(obj, p[0])) {
                        continue;
                    }
                    if (_fireEvent(obj, dic, eventParam)) {
                        anyHandled = true;
                    }
                }
                return anyHandled;
            } else {
                // A single handler runs without the ignore checks, and its return value is passed
                // straight back.
                return _fireEvent(obj,
                    (Dictionary<string, object>) value, eventParam);
            }
        }
        // With no registration found, the event counts as unhandled.
        return false;
    }
    public bool FireEvent(object obj,
        string eventName, EventParams eventParam) {
        return FireEvent(obj, eventName, eventParam, false);
    }
    public bool FireEvent(object obj, string eventName) {
        return FireEvent(obj, eventName, null, false);
    }
}
} // namespace Dranonor
