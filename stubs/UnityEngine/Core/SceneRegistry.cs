// Stand-in for the Unity engine: the live scene (all game objects) and the life cycle of scripts
// (Awake, OnEnable, Start, OnDisable, OnDestroy).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class SceneRegistry
    {
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        static bool s_BehavioursDirty;

        internal static void Register(GameObject go) { s_Objects.Add(go); }

        internal static void Unregister(GameObject go) { s_Objects.Remove(go); }

        internal static List<GameObject> AllObjects() { return new List<GameObject>(s_Objects); }

        internal static int RootIndex(Transform t)
        {
            int i = 0;
            foreach (GameObject go in s_Objects)
            {
                if (go.transform.m_Parent != null) continue;
                if (ReferenceEquals(go.transform, t)) return i;
                i++;
            }
            return -1;
        }

        internal static List<GameObject> RootObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in s_Objects)
                if (!go.m_Destroyed && go.transform.m_Parent == null) roots.Add(go);
            return roots;
        }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive, bool includeAssets = false)
        {
            if (type == typeof(GameObject))
            {
                foreach (GameObject go in AllObjects())
                    if (!go.m_Destroyed && (includeInactive || go.activeInHierarchy)) yield return go;
                yield break;
            }
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object))
            {
                foreach (GameObject go in AllObjects())
                {
                    if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                    foreach (Component c in go.m_Components.ToArray())
                        if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
                }
            }
            if (!includeAssets) yield break;
            foreach (Object o in AssetRegistry.Loaded())
                if (!o.m_Destroyed && !(o is Component) && !(o is GameObject) && type.IsInstanceOfType(o)) yield return o;
        }

        internal static List<MonoBehaviour> Behaviours()
        {
            if (s_BehavioursDirty)
            {
                s_Behaviours.RemoveAll(b => b.m_Destroyed);
                s_BehavioursDirty = false;
            }
            return new List<MonoBehaviour>(s_Behaviours);
        }

        // ---- Life cycle ----

        // Called when a component joins an active object, or its object becomes active.
        internal static void AwakeAndEnable(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || mb.m_Destroyed) return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                s_Behaviours.Add(mb);
                Messenger.Call(mb, "Awake");
                if (mb.m_Destroyed || !mb.gameObject.activeInHierarchy) return;
            }
            if (mb.m_Enabled && !mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = true;
                Messenger.Call(mb, "OnEnable");
            }
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_OnEnableCalled) return;
            mb.m_OnEnableCalled = false;
            Messenger.Call(mb, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || mb.m_Destroyed || mb.gameObject == null || !mb.gameObject.activeInHierarchy) return;
            if (mb.m_Enabled) AwakeAndEnable(mb);
            else Disable(mb);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool isActive)
        {
            if (go.m_Destroyed) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed) continue;
                if (isActive) AwakeAndEnable(mb);
                else
                {
                    Disable(mb);
                    CoroutineRunner.StopAll(mb);
                }
            }
            foreach (Transform child in go.transform.ChildrenCopy())
                if (child.gameObject.m_ActiveSelf) HierarchyActiveChanged(child.gameObject, isActive);
        }

        internal static void DestroyComponent(Component c, bool wasActive)
        {
            if (c.m_Destroyed) return;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                Disable(mb);
                if (mb.m_Awoken) Messenger.Call(mb, "OnDestroy");
                CoroutineRunner.StopAll(mb);
                InvokeRunner.Cancel(mb, null);
                s_BehavioursDirty = true;
            }
            if (c.gameObject != null) c.gameObject.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        // Runs Start on every enabled script of an active object that has not started yet.
        internal static void RunPendingStarts()
        {
            for (int pass = 0; pass < 16; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in Behaviours())
                {
                    if (mb.m_Started || mb.m_Destroyed || !mb.m_OnEnableCalled) continue;
                    mb.m_Started = true;
                    any = true;
                    object r = Messenger.Call(mb, "Start");
                    System.Collections.IEnumerator routine = r as System.Collections.IEnumerator;
                    if (routine != null && !mb.m_Destroyed && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
                }
                if (!any) break;
            }
        }

        internal static void CallOnActive(string method)
        {
            foreach (MonoBehaviour mb in Behaviours())
                if (!mb.m_Destroyed && mb.m_Started && mb.m_OnEnableCalled) Messenger.Call(mb, method);
        }

        internal static void CallOnAll(string method, object arg, bool withArg)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.m_Destroyed || !mb.m_OnEnableCalled) continue;
                if (withArg) Messenger.CallWithArg(mb, method, arg);
                else Messenger.Call(mb, method);
            }
        }

        // ---- Deferred destruction ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, delay)));
        }

        internal static void ProcessPendingDestroys(float now)
        {
            if (s_PendingDestroy.Count == 0) return;
            List<KeyValuePair<Object, float>> due = new List<KeyValuePair<Object, float>>();
            for (int i = s_PendingDestroy.Count - 1; i >= 0; i--)
            {
                if (s_PendingDestroy[i].Value <= now)
                {
                    due.Insert(0, s_PendingDestroy[i]);
                    s_PendingDestroy.RemoveAt(i);
                }
            }
            foreach (KeyValuePair<Object, float> kv in due)
                if (!kv.Key.m_Destroyed) kv.Key.DestroyNow();
        }

        // As the engine unloads a scene: all of the objects are disabled (OnDisable) before any is
        // destroyed (OnDestroy).
        internal static void TearDown(List<GameObject> roots)
        {
            foreach (GameObject go in roots) HierarchyActiveChanged(go, false);
            foreach (GameObject go in roots) go.DestroyNow();
        }

        // Destroys every object of the scene except those kept by DontDestroyOnLoad.
        internal static void Clear()
        {
            TearDown(RootObjects().FindAll(go => !go.m_DontDestroyOnLoad));
            s_PendingDestroy.RemoveAll(kv => kv.Key.m_Destroyed);
        }
    }
}
