// Stand-in for the iTween animation library, with the calls the project makes: MoveTo, MoveFrom,
// MoveAdd, RotateTo, ScaleTo, ValueTo, Stop, StopByName and Hash. It does the real work: each call
// adds an iTween component to the object, which after its delay eases the object's position (along
// a path if given), rotation, scale or a value over time on the engine's clock, loops or ping-pongs,
// and sends the onstart, onupdate and oncomplete messages to their targets.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each call copies its arguments into an iTween component added to the object, and that component
/// carries the tween through its life. Start or Update waits out the delay and then calls Begin,
/// which reads the start values and settles any clash with a running tween. Every frame, Update
/// passes the eased share of the time to Apply. At the end, Complete loops the tween, reverses it
/// or removes the component.
/// </summary>
public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        easeInQuad, easeOutQuad, easeInOutQuad,
        easeInCubic, easeOutCubic, easeInOutCubic,
        easeInQuart, easeOutQuart, easeInOutQuart,
        easeInQuint, easeOutQuint, easeInOutQuint,
        easeInSine, easeOutSine, easeInOutSine,
        easeInExpo, easeOutExpo, easeInOutExpo,
        easeInCirc, easeOutCirc, easeInOutCirc,
        linear, spring,
        easeInBounce, easeOutBounce, easeInOutBounce,
        easeInBack, easeOutBack, easeInOutBack,
        easeInElastic, easeOutElastic, easeInOutElastic,
        punch,
    }

    public enum LoopType
    {
        none,
        loop,
        pingPong,
    }

    private const float DefaultTime = 1f;
    private const EaseType DefaultEase = EaseType.easeOutExpo;
    /// <summary>
    /// The look-ahead share is fixed here. iTween also takes a "lookahead" argument for
    /// orienttopath, and this stub ignores that argument.
    /// </summary>
    private const float LookAhead = 0.05f;

    /// <summary>True from the end of the delay until the tween is done or stopped.</summary>
    public bool isRunning;

    private Hashtable args;
    private string type;    // "move", "rotate", "scale" or "value"
    private string method;  // "to", "from", "add"
    private string tweenName;
    private float time;
    private float delay;
    private EaseType easeType;
    private LoopType loopType;
    private bool isLocal;
    private Space space;

    private bool started;
    private bool disposed;
    private bool reverse;
    private float delayLeft;
    private float runningTime;

    private Vector3 from3, to3, lastAdd;
    private Vector3[] path;
    private Quaternion startRotation;
    private object fromValue, toValue;

    // ---- the calls ----

    /// <summary>Pairs of name and value into a table of arguments.</summary>
    public static Hashtable Hash(params object[] args)
    {
        if (args.Length % 2 != 0)
        {
            Debug.LogError("Tween Error: Hash requires an even number of arguments!");
            return null;
        }
        Hashtable table = new Hashtable(args.Length / 2);
        for (int i = 0; i < args.Length; i += 2)
            table.Add(args[i], args[i + 1]);
        return table;
    }

    /// <summary>Moves to "position" (or along "path") over time.</summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, args, "move", "to");
    }

    /// <summary>Puts the object at "position" at once and moves it back to where it was.</summary>
    public static void MoveFrom(GameObject target, Hashtable args)
    {
        args = CleanArgs(args);
        bool local = args.Contains("islocal") && (bool)args["islocal"];
        Transform t = target.transform;
        Vector3 original = local ? t.localPosition : t.position;
        Vector3 start = TargetVector(args, "position", original, local);
        if (local) t.localPosition = start; else t.position = start;
        args["position"] = original;
        Launch(target, args, "move", "to");
    }

    /// <summary>Moves by "amount" over time, in the object's own axes unless "space" says otherwise.</summary>
    public static void MoveAdd(GameObject target, Hashtable args)
    {
        Launch(target, args, "move", "add");
    }

    /// <summary>Rotates to the Euler angles "rotation" over time.</summary>
    public static void RotateTo(GameObject target, Hashtable args)
    {
        Launch(target, args, "rotate", "to");
    }

    /// <summary>Scales to "scale" (or "x", "y", "z") over time.</summary>
    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, args, "scale", "to");
    }

    public static void ScaleTo(GameObject target, Vector3 scale, float time)
    {
        ScaleTo(target, Hash("scale", scale, "time", time));
    }

    /// <summary>Eases a value from "from" to "to", sending it with each onupdate.</summary>
    public static void ValueTo(GameObject target, Hashtable args)
    {
        args = CleanArgs(args);
        if (!args.Contains("onupdate") || !args.Contains("from") || !args.Contains("to"))
        {
            Debug.LogError("iTween Error: ValueTo() requires an 'onupdate' callback function and a 'from' and 'to' property.");
            return;
        }
        Launch(target, args, "value", "to");
    }

    /// <summary>Stops every tween on the object.</summary>
    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
            tween.Dispose();
    }

    public static void Stop(GameObject target, bool includeChildren)
    {
        Stop(target);
        if (!includeChildren) return;
        foreach (Transform child in target.transform)
            Stop(child.gameObject, true);
    }

    /// <summary>Stops the tweens on the object that were given this "name".</summary>
    public static void StopByName(GameObject target, string name)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
            if (tween.tweenName == name)
                tween.Dispose();
    }

    // ---- setting up ----

    private static void Launch(GameObject target, Hashtable args, string type, string method)
    {
        if (target == null || args == null) return;
        iTween tween = target.AddComponent<iTween>();
        tween.Init(CleanArgs(args), type, method);
    }

    /// <summary>A copy with lower-case names, and whole and double numbers as floats.</summary>
    private static Hashtable CleanArgs(Hashtable args)
    {
        Hashtable clean = new Hashtable(args.Count);
        foreach (DictionaryEntry entry in args)
        {
            object value = entry.Value;
            if (value is int) value = (float)(int)value;
            else if (value is double) value = (float)(double)value;
            clean[entry.Key.ToString().ToLowerInvariant()] = value;
        }
        return clean;
    }

    /// <summary>
    /// Only these settings are read. iTween's "ignoretimescale" and "axis" arguments are ignored in
    /// this stub, so every tween runs on Time.deltaTime (scaled time) and looktarget or
    /// orienttopath turns the object on all axes.
    /// </summary>
    private void Init(Hashtable args, string type, string method)
    {
        this.args = args;
        this.type = type;
        this.method = method;
        tweenName = args.Contains("name") ? (string)args["name"] : null;
        time = args.Contains("time") ? (float)args["time"] : DefaultTime;
        delay = args.Contains("delay") ? (float)args["delay"] : 0f;
        easeType = args.Contains("easetype") ? ParseEnum(args["easetype"], DefaultEase) : DefaultEase;
        loopType = args.Contains("looptype") ? ParseEnum(args["looptype"], LoopType.none) : LoopType.none;
        isLocal = args.Contains("islocal") && (bool)args["islocal"];
        space = args.Contains("space") ? (Space)args["space"] : Space.Self;
        delayLeft = delay;
    }

    private static T ParseEnum<T>(object value, T fallback) where T : struct
    {
        if (value is T) return (T)value;
        T parsed;
        if (value != null && Enum.TryParse(value.ToString(), true, out parsed)) return parsed;
        return fallback;
    }

    /// <summary>A Vector3 or Transform argument, with "x", "y", "z" taking the place of single axes.</summary>
    private static Vector3 TargetVector(Hashtable args, string key, Vector3 current, bool local)
    {
        Vector3 v = current;
        object value = args[key];
        if (value is Vector3) v = (Vector3)value;
        else if (value is Transform)
        {
            Transform t = (Transform)value;
            if (key == "rotation") v = local ? t.localEulerAngles : t.eulerAngles;
            else if (key == "scale") v = t.localScale;
            else v = local ? t.localPosition : t.position;
        }
        if (value == null)
        {
            if (args.Contains("x")) v.x = (float)args["x"];
            if (args.Contains("y")) v.y = (float)args["y"];
            if (args.Contains("z")) v.z = (float)args["z"];
        }
        return v;
    }

    /// <summary>Takes the start values once the delay is over; the earlier tween of the same kind gives way.</summary>
    private void Begin()
    {
        started = true;
        if (!ConflictCheck()) return;
        isRunning = true;
        Transform t = transform;
        startRotation = isLocal ? t.localRotation : t.rotation;
        float distance = 0f;
        switch (type)
        {
            case "move":
                from3 = isLocal ? t.localPosition : t.position;
                if (method == "add")
                {
                    to3 = TargetVector(args, "amount", Vector3.zero, false);
                    from3 = Vector3.zero;
                    lastAdd = Vector3.zero;
                    distance = to3.magnitude;
                }
                else if (args.Contains("path"))
                {
                    path = MakePath(args["path"], from3);
                    distance = PathLength(path);
                }
                else
                {
                    to3 = TargetVector(args, "position", from3, isLocal);
                    distance = Vector3.Distance(from3, to3);
                }
                break;
            case "rotate":
                from3 = isLocal ? t.localEulerAngles : t.eulerAngles;
                Vector3 target = TargetVector(args, "rotation", from3, isLocal);
                to3 = new Vector3(NearAngle(from3.x, target.x), NearAngle(from3.y, target.y), NearAngle(from3.z, target.z));
                distance = Vector3.Distance(from3, to3);
                break;
            case "scale":
                from3 = t.localScale;
                to3 = TargetVector(args, "scale", from3, false);
                distance = Vector3.Distance(from3, to3);
                break;
            case "value":
                fromValue = args["from"];
                toValue = args["to"];
                break;
        }
        if (args.Contains("speed"))
        {
            float speed = (float)args["speed"];
            time = speed > 0f ? distance / speed : 0f;
        }
        CallBack("onstart", null);
    }

    /// <summary>
    /// Runs when this tween starts. A running tween of the same kind and method gives way to it;
    /// if both have the very same arguments, this one gives way instead. Value tweens run side by side.
    /// </summary>
    private bool ConflictCheck()
    {
        if (type == "value") return true;
        foreach (iTween other in GetComponents<iTween>())
        {
            if (other == this || other.disposed || !other.started || other.type != type || other.method != method)
                continue;
            if (SameArgs(other.args, args))
            {
                Dispose();
                return false;
            }
            other.Dispose();
        }
        return true;
    }

    private static bool SameArgs(Hashtable a, Hashtable b)
    {
        if (a.Count != b.Count) return false;
        foreach (DictionaryEntry entry in b)
            if (!a.Contains(entry.Key) || !Equals(a[entry.Key], entry.Value))
                return false;
        return true;
    }

    private static float NearAngle(float from, float to)
    {
        float delta = Mathf.Repeat(to - from + 180f, 360f) - 180f;
        return from + delta;
    }

    // ---- running ----

    private void Start()
    {
        // Without a delay the tween starts before the first frame's updates.
        if (!started && !disposed && delay <= 0f)
            Begin();
    }

    private void Update()
    {
        if (disposed) return;
        if (!started)
        {
            delayLeft -= Time.deltaTime;
            if (delayLeft > 0f) return;
            Begin();
            if (disposed) return;
        }
        runningTime += Time.deltaTime;
        float percentage = time > 0f ? runningTime / time : 1f;
        if (percentage < 1f)
        {
            object value = Apply(reverse ? 1f - percentage : percentage);
            CallBack("onupdate", value);
            return;
        }
        Complete();
    }

    private void Complete()
    {
        object value = Apply(reverse ? 0f : 1f);
        if (type == "value")
            CallBack("onupdate", value);
        // iTween waits out the delay again and sends onstart anew before each cycle of a loop or
        // ping-pong. Here the next cycle goes on from the next frame, with no new delay and no new
        // onstart message.
        switch (loopType)
        {
            case LoopType.none:
                Dispose();
                break;
            case LoopType.loop:
                runningTime = 0f;
                Apply(0f);
                if (method == "add") lastAdd = Vector3.zero;
                break;
            case LoopType.pingPong:
                runningTime = 0f;
                reverse = !reverse;
                break;
        }
        CallBack("oncomplete", null);
    }

    /// <summary>Sets the object (or the value) to where it is at this share of the tween; gives the value.</summary>
    private object Apply(float percentage)
    {
        float e = Ease(easeType, percentage);
        Transform t = transform;
        switch (type)
        {
            case "move":
                if (method == "add")
                {
                    Vector3 now = to3 * e;
                    t.Translate(now - lastAdd, space);
                    lastAdd = now;
                    return null;
                }
                Vector3 pos = path != null ? PathPoint(path, e) : Vector3.LerpUnclamped(from3, to3, e);
                if (isLocal) t.localPosition = pos; else t.position = pos;
                Look(percentage, e);
                return null;
            case "rotate":
                Vector3 euler = Vector3.LerpUnclamped(from3, to3, e);
                if (isLocal) t.localRotation = Quaternion.Euler(euler); else t.rotation = Quaternion.Euler(euler);
                return null;
            case "scale":
                t.localScale = Vector3.LerpUnclamped(from3, to3, e);
                return null;
            default:
                return LerpValue(fromValue, toValue, e);
        }
    }

    /// <summary>Turns a moving object to "looktarget", or along its way with "orienttopath".</summary>
    private void Look(float percentage, float eased)
    {
        Transform t = transform;
        Vector3 here = isLocal ? t.localPosition : t.position;
        Vector3 lookAt;
        if (args.Contains("looktarget"))
        {
            object target = args["looktarget"];
            lookAt = target is Transform ? ((Transform)target).position : (Vector3)target;
            if (isLocal && t.parent != null) here = t.position;
            Vector3 dir = lookAt - here;
            if (dir.sqrMagnitude < 1e-12f) return;
            Quaternion look = Quaternion.LookRotation(dir);
            float lookTime = args.Contains("looktime") ? (float)args["looktime"] : 0f;
            float share = lookTime > 0f ? Mathf.Clamp01(runningTime / lookTime) : 1f;
            t.rotation = Quaternion.Slerp(startRotation, look, share);
            return;
        }
        if (!args.Contains("orienttopath") || !(bool)args["orienttopath"]) return;
        float ahead = Mathf.Clamp01(eased + (reverse ? -LookAhead : LookAhead));
        lookAt = path != null ? PathPoint(path, ahead) : Vector3.LerpUnclamped(from3, to3, ahead);
        Vector3 way = lookAt - here;
        if (way.sqrMagnitude < 1e-12f) return;
        if (isLocal) t.localRotation = Quaternion.LookRotation(way); else t.rotation = Quaternion.LookRotation(way);
    }

    private static object LerpValue(object from, object to, float e)
    {
        if (from is float) return Mathf.LerpUnclamped((float)from, (float)to, e);
        if (from is Vector2) return Vector2.LerpUnclamped((Vector2)from, (Vector2)to, e);
        if (from is Vector3) return Vector3.LerpUnclamped((Vector3)from, (Vector3)to, e);
        if (from is Color) return Color.LerpUnclamped((Color)from, (Color)to, e);
        if (from is Rect)
        {
            Rect a = (Rect)from, b = (Rect)to;
            return new Rect(Mathf.LerpUnclamped(a.x, b.x, e), Mathf.LerpUnclamped(a.y, b.y, e),
                Mathf.LerpUnclamped(a.width, b.width, e), Mathf.LerpUnclamped(a.height, b.height, e));
        }
        return e >= 1f ? to : from;
    }

    /// <summary>Sends the message named by the argument to its target (the tweened object unless given).</summary>
    private void CallBack(string callback, object value)
    {
        if (!args.Contains(callback)) return;
        GameObject target = args[callback + "target"] as GameObject;
        if (target == null) target = gameObject;
        object param = value ?? args[callback + "params"];
        object handler = args[callback];
        string name = handler as string;
        if (name != null)
            target.SendMessage(name, param, SendMessageOptions.DontRequireReceiver);
        else if (handler is Action<object>)
            ((Action<object>)handler)(param);
    }

    private void Dispose()
    {
        disposed = true;
        isRunning = false;
        Destroy(this);
    }

    // ---- paths: a Catmull-Rom spline through the points ----

    private Vector3[] MakePath(object given, Vector3 current)
    {
        List<Vector3> points = new List<Vector3>();
        if (given is Vector3[])
            points.AddRange((Vector3[])given);
        else if (given is Transform[])
            foreach (Transform p in (Transform[])given)
                points.Add(isLocal ? p.localPosition : p.position);
        bool moveToPath = !args.Contains("movetopath") || (bool)args["movetopath"];
        if (points.Count == 0 || (moveToPath && points[0] != current))
            points.Insert(0, current);
        if (points.Count == 1)
            points.Add(points[0]);
        Vector3[] pts = new Vector3[points.Count + 2];
        points.CopyTo(pts, 1);
        int last = pts.Length - 1;
        pts[0] = pts[1] + (pts[1] - pts[2]);
        pts[last] = pts[last - 1] + (pts[last - 1] - pts[last - 2]);
        if (pts[1] == pts[last - 1])
        {
            // A closed path: the ends bend into each other.
            pts[0] = pts[last - 2];
            pts[last] = pts[2];
        }
        return pts;
    }

    private static Vector3 PathPoint(Vector3[] pts, float t)
    {
        int sections = pts.Length - 3;
        int current = Mathf.Min(Mathf.FloorToInt(t * sections), sections - 1);
        if (current < 0) current = 0;
        float u = t * sections - current;
        Vector3 a = pts[current], b = pts[current + 1], c = pts[current + 2], d = pts[current + 3];
        return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u)
            + (2f * a - 5f * b + 4f * c - d) * (u * u)
            + (-a + c) * u
            + 2f * b);
    }

    private static float PathLength(Vector3[] pts)
    {
        float length = 0f;
        Vector3 prev = PathPoint(pts, 0f);
        int steps = pts.Length * 20;
        for (int i = 1; i <= steps; i++)
        {
            Vector3 p = PathPoint(pts, (float)i / steps);
            length += Vector3.Distance(prev, p);
            prev = p;
        }
        return length;
    }

    // ---- easing: share of the way (0 to 1) for a share of the time ----

    private static float Ease(EaseType ease, float t)
    {
        switch (ease)
        {
            case EaseType.linear: return t;
            case EaseType.easeInQuad: return t * t;
            case EaseType.easeOutQuad: return -t * (t - 2f);
            case EaseType.easeInOutQuad: return InOut(t, x => x * x);
            case EaseType.easeInCubic: return t * t * t;
            case EaseType.easeOutCubic: return Out(t, x => x * x * x);
            case EaseType.easeInOutCubic: return InOut(t, x => x * x * x);
            case EaseType.easeInQuart: return t * t * t * t;
            case EaseType.easeOutQuart: return Out(t, x => x * x * x * x);
            case EaseType.easeInOutQuart: return InOut(t, x => x * x * x * x);
            case EaseType.easeInQuint: return t * t * t * t * t;
            case EaseType.easeOutQuint: return Out(t, x => x * x * x * x * x);
            case EaseType.easeInOutQuint: return InOut(t, x => x * x * x * x * x);
            case EaseType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case EaseType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
            case EaseType.easeInOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
            case EaseType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
            case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            case EaseType.easeInOutExpo: return InOut(t, x => x <= 0f ? 0f : Mathf.Pow(2f, 10f * (x - 1f)));
            case EaseType.easeInCirc: return 1f - Mathf.Sqrt(1f - t * t);
            case EaseType.easeOutCirc: return Out(t, x => 1f - Mathf.Sqrt(1f - x * x));
            case EaseType.easeInOutCirc: return InOut(t, x => 1f - Mathf.Sqrt(1f - x * x));
            case EaseType.easeInBounce: return 1f - Bounce(1f - t);
            case EaseType.easeOutBounce: return Bounce(t);
            case EaseType.easeInOutBounce: return t < 0.5f ? (1f - Bounce(1f - 2f * t)) / 2f : (1f + Bounce(2f * t - 1f)) / 2f;
            case EaseType.easeInBack: return Back(t);
            case EaseType.easeOutBack: return Out(t, Back);
            case EaseType.easeInOutBack: return InOut(t, x => x * x * ((1.70158f * 1.525f + 1f) * x - 1.70158f * 1.525f));
            case EaseType.easeInElastic: return Elastic(t);
            case EaseType.easeOutElastic: return Out(t, Elastic);
            case EaseType.easeInOutElastic: return InOut(t, Elastic);
            case EaseType.spring:
                float s = Mathf.Clamp01(t);
                return (Mathf.Sin(s * Mathf.PI * (0.2f + 2.5f * s * s * s)) * Mathf.Pow(1f - s, 2.2f) + s) * (1f + 1.2f * (1f - s));
            case EaseType.punch:
                // A push out and back: the object ends where it started.
                if (t <= 0f || t >= 1f) return 0f;
                return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - 0.075f) * (2f * Mathf.PI) / 0.3f);
            default: return t;
        }
    }

    private static float Out(float t, Func<float, float> easeIn)
    {
        return 1f - easeIn(1f - t);
    }

    private static float InOut(float t, Func<float, float> easeIn)
    {
        return t < 0.5f ? easeIn(2f * t) / 2f : 1f - easeIn(2f - 2f * t) / 2f;
    }

    private static float Bounce(float t)
    {
        if (t < 1f / 2.75f) return 7.5625f * t * t;
        if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
        if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
        t -= 2.625f / 2.75f;
        return 7.5625f * t * t + 0.984375f;
    }

    private static float Back(float t)
    {
        const float s = 1.70158f;
        return t * t * ((s + 1f) * t - s);
    }

    private static float Elastic(float t)
    {
        if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
        return -Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1.075f) * (2f * Mathf.PI) / 0.3f);
    }
}
