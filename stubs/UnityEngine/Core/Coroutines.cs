// Stand-in for the Unity engine: coroutines and the things a coroutine can wait on, stepped by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public virtual void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone;
        internal float m_Progress;
        Action<AsyncOperation> m_Completed;

        public bool isDone { get { return m_IsDone; } }
        public float progress { get { return m_IsDone ? 1f : m_Progress; } }
        /// <summary>
        /// Priority is only stored in this stub and has no effect, whereas Unity uses it to decide
        /// the order in which queued async operations run.
        /// </summary>
        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_IsDone) value(this);
                else m_Completed += value;
            }
            remove { m_Completed -= value; }
        }

        // Marks the operation finished and tells the listeners.
        protected internal void SetDone()
        {
            if (m_IsDone) return;
            m_IsDone = true;
            m_Progress = 1f;
            Action<AsyncOperation> c = m_Completed;
            m_Completed = null;
            if (c != null) c(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { None, NextFrame, Seconds, EndOfFrame, FixedUpdate, Other, Poll }

        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal Wait m_Wait;
        internal float m_Until;
        internal int m_SetFrame;
        internal object m_WaitOn;
        internal PropertyInfo m_PollProperty;
        internal bool m_PollNegate;

        internal Coroutine() { }
    }

    internal static class CoroutineRunner
    {
        static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (owner.m_Destroyed || owner.gameObject == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine();
            c.m_Owner = owner;
            c.m_Root = routine;
            c.m_MethodName = methodName;
            c.m_Stack.Push(routine);
            s_Running.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in s_Running.ToArray())
                if (ReferenceEquals(c.m_Owner, owner) && ReferenceEquals(c.m_Root, routine)) Finish(c);
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && s_Running.Contains(routine)) Finish(routine);
        }

        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine c in s_Running.ToArray())
                if (ReferenceEquals(c.m_Owner, owner) && c.m_MethodName == methodName) Finish(c);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Running.ToArray())
                if (ReferenceEquals(c.m_Owner, owner)) Finish(c);
        }

        internal static void StopEverything()
        {
            foreach (Coroutine c in s_Running.ToArray()) Finish(c);
        }

        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            c.m_Stack.Clear();
            s_Running.Remove(c);
        }

        // Runs the coroutine until it yields something to wait on, or ends.
        static void Step(Coroutine c)
        {
            c.m_Wait = Coroutine.Wait.None;
            c.m_WaitOn = null;
            while (!c.m_Done)
            {
                if (c.m_Owner.m_Destroyed) { Finish(c); return; }
                IEnumerator top = c.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    Finish(c);
                    return;
                }
                if (c.m_Done) return;
                if (!moved)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object cur = top.Current;
                c.m_SetFrame = Time.frameCount;
                if (cur == null) { c.m_Wait = Coroutine.Wait.NextFrame; return; }
                if (cur is WaitForSeconds)
                {
                    c.m_Wait = Coroutine.Wait.Seconds;
                    c.m_Until = Time.time + ((WaitForSeconds)cur).m_Seconds;
                    return;
                }
                if (cur is WaitForEndOfFrame) { c.m_Wait = Coroutine.Wait.EndOfFrame; return; }
                if (cur is WaitForFixedUpdate) { c.m_Wait = Coroutine.Wait.FixedUpdate; return; }
                Coroutine other = cur as Coroutine;
                if (other != null)
                {
                    if (other.m_Done) continue;
                    c.m_Wait = Coroutine.Wait.Other;
                    c.m_WaitOn = other;
                    return;
                }
                AsyncOperation op = cur as AsyncOperation;
                if (op != null)
                {
                    if (op.isDone) continue;
                    c.m_Wait = Coroutine.Wait.Other;
                    c.m_WaitOn = op;
                    return;
                }
                IEnumerator nested = cur as IEnumerator;
                if (nested != null)
                {
                    c.m_Stack.Push(nested);
                    continue;
                }
                // Something else that says when it is done (an isDone or keepWaiting property).
                PropertyInfo p = cur.GetType().GetProperty("keepWaiting", typeof(bool));
                bool negate = false;
                if (p == null)
                {
                    p = cur.GetType().GetProperty("isDone", typeof(bool));
                    negate = true;
                }
                if (p != null)
                {
                    c.m_Wait = Coroutine.Wait.Poll;
                    c.m_WaitOn = cur;
                    c.m_PollProperty = p;
                    c.m_PollNegate = negate;
                    if (!StillWaiting(c)) continue;
                    return;
                }
                c.m_Wait = Coroutine.Wait.NextFrame;
                return;
            }
        }

        static bool StillWaiting(Coroutine c)
        {
            switch (c.m_Wait)
            {
                case Coroutine.Wait.Other:
                    Coroutine other = c.m_WaitOn as Coroutine;
                    if (other != null) return !other.m_Done;
                    AsyncOperation op = c.m_WaitOn as AsyncOperation;
                    return op != null && !op.isDone;
                case Coroutine.Wait.Poll:
                    bool v;
                    try { v = (bool)c.m_PollProperty.GetValue(c.m_WaitOn, null); }
                    catch (Exception e) { Debug.LogException(e.InnerException ?? e); return false; }
                    return c.m_PollNegate ? !v : v;
                default:
                    return false;
            }
        }

        // Resumes the coroutines whose wait is over: kind says which phase of the frame this is.
        internal static void Resume(Coroutine.Wait phase)
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (c.m_Done) continue;
                if (c.m_Owner.m_Destroyed) { Finish(c); continue; }
                bool go;
                switch (phase)
                {
                    case Coroutine.Wait.EndOfFrame:
                        go = c.m_Wait == Coroutine.Wait.EndOfFrame;
                        break;
                    case Coroutine.Wait.FixedUpdate:
                        go = c.m_Wait == Coroutine.Wait.FixedUpdate;
                        break;
                    default:
                        if (c.m_SetFrame >= Time.frameCount) go = false;
                        else if (c.m_Wait == Coroutine.Wait.NextFrame || c.m_Wait == Coroutine.Wait.None) go = true;
                        else if (c.m_Wait == Coroutine.Wait.Seconds) go = Time.time >= c.m_Until;
                        else if (c.m_Wait == Coroutine.Wait.Other || c.m_Wait == Coroutine.Wait.Poll) go = !StillWaiting(c);
                        else go = false;
                        break;
                }
                if (go) Step(c);
            }
        }

        internal static int Count { get { return s_Running.Count; } }
    }

    internal static class InvokeRunner
    {
        sealed class Entry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Rate;
        }

        static readonly List<Entry> s_Entries = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string method, float time, float rate)
        {
            if (!Messenger.HasMethod(owner, method))
            {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + method + " couldn't be called.");
                return;
            }
            s_Entries.Add(new Entry { Owner = owner, Method = method, Time = UnityEngine.Time.time + Math.Max(0f, time), Rate = rate });
        }

        internal static void Cancel(MonoBehaviour owner, string method)
        {
            s_Entries.RemoveAll(e => ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            foreach (Entry e in s_Entries)
                if (ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method)) return true;
            return false;
        }

        internal static void CancelEverything() { s_Entries.Clear(); }

        internal static void Run()
        {
            float now = UnityEngine.Time.time;
            foreach (Entry e in s_Entries.ToArray())
            {
                if (!s_Entries.Contains(e)) continue;
                if (e.Owner.m_Destroyed) { s_Entries.Remove(e); continue; }
                if (e.Time > now) continue;
                if (e.Rate > 0f) e.Time += e.Rate;
                else s_Entries.Remove(e);
                if (e.Owner.gameObject.activeInHierarchy || e.Rate <= 0f)
                    Messenger.InvokeOn(e.Owner, e.Method, null, false);
            }
        }
    }
}
