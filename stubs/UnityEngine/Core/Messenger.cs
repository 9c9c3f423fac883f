// Stand-in for the Unity engine: calls script methods by name (messages), as the engine does by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messenger
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> s_Cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();

        // All methods of that name on the type and its bases, most derived first (overrides only once).
        static MethodInfo[] Find(Type type, string name)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
            MethodInfo[] found;
            if (s_Cache.TryGetValue(key, out found)) return found;
            List<MethodInfo> list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    MethodInfo baseDef = m.GetBaseDefinition();
                    bool dup = false;
                    foreach (MethodInfo prev in list)
                        if (prev.GetBaseDefinition() == baseDef && SameParams(prev, m)) { dup = true; break; }
                    if (!dup) list.Add(m);
                }
            }
            found = list.ToArray();
            s_Cache[key] = found;
            return found;
        }

        static bool SameParams(MethodInfo a, MethodInfo b)
        {
            ParameterInfo[] pa = a.GetParameters(), pb = b.GetParameters();
            if (pa.Length != pb.Length) return false;
            for (int i = 0; i < pa.Length; i++) if (pa[i].ParameterType != pb[i].ParameterType) return false;
            return true;
        }

        static MethodInfo Pick(MethodInfo[] methods, object value, bool hasValue)
        {
            MethodInfo none = null;
            foreach (MethodInfo m in methods)
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 1 && hasValue)
                {
                    Type pt = ps[0].ParameterType;
                    if (value == null ? !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null : pt.IsInstanceOfType(value)) return m;
                }
                else if (ps.Length == 0 && none == null) none = m;
            }
            if (none != null) return none;
            if (!hasValue)
            {
                foreach (MethodInfo m in methods)
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && !ps[0].ParameterType.IsValueType) return m;
                }
            }
            return null;
        }

        static object Invoke(MethodInfo m, object target, object value)
        {
            object[] args = m.GetParameters().Length == 0 ? null : new object[] { value };
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
                return null;
            }
        }

        internal static bool Has(Object target, string name)
        {
            return Find(target.GetType(), name).Length > 0;
        }

        // A life-cycle message without arguments: returns what the method returns (an IEnumerator for a coroutine Start).
        internal static object Call(MonoBehaviour target, string name)
        {
            foreach (MethodInfo m in Find(target.GetType(), name))
                if (m.GetParameters().Length == 0) return Invoke(m, target, null);
            return null;
        }

        internal static object CallWithArg(MonoBehaviour target, string name, object arg)
        {
            MethodInfo m = Pick(Find(target.GetType(), name), arg, true);
            return m == null ? null : Invoke(m, target, arg);
        }

        // For StartCoroutine(string) and Invoke: calls the method on one script.
        internal static object InvokeOn(MonoBehaviour target, string name, object value, bool hasValue)
        {
            MethodInfo m = Pick(Find(target.GetType(), name), value, hasValue && value != null);
            if (m == null) return null;
            return Invoke(m, target, value);
        }

        internal static bool HasMethod(MonoBehaviour target, string name)
        {
            return Find(target.GetType(), name).Length > 0;
        }

        // SendMessage: every script on the object with a method of that name gets it.
        internal static bool Send(GameObject go, string name, object value)
        {
            bool received = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed) continue;
                MethodInfo m = Pick(Find(mb.GetType(), name), value, value != null);
                if (m == null) continue;
                received = true;
                object r = Invoke(m, mb, value);
                IEnumerator routine = r as IEnumerator;
                if (routine != null && !mb.m_Destroyed && go.activeInHierarchy) mb.StartCoroutine(routine);
            }
            return received;
        }
    }
}
