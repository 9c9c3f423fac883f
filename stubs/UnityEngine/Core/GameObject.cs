// Stand-in for the Unity engine: GameObject, holder of components in the scene.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        Transform m_Transform;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            SetName(name);
            SceneRegistry.Register(this);
            m_Transform = (Transform)AddComponentInternal(typeof(Transform), false);
            if (components != null)
                foreach (Type t in components) AddComponent(t);
        }

        // For RectTransform objects: the transform type is chosen before any other component.
        internal GameObject(string name, Type transformType, bool marker)
        {
            SetName(name);
            SceneRegistry.Register(this);
            m_Transform = (Transform)AddComponentInternal(transformType, false);
        }

        GameObject(string name, bool asset)
        {
            SetName(name);
            m_IsAsset = asset;
            if (!asset) SceneRegistry.Register(this);
            m_Transform = (Transform)AddComponentInternal(typeof(Transform), false);
        }

        // An object that is not in the scene (a loaded prefab): never active, found by no search; Instantiate
        // puts copies of it in the scene.
        internal static GameObject CreateAsset(string name) { return new GameObject(name, true); }

        internal bool m_IsAsset;

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// Any int is stored here, unlike Unity, which accepts only layers 0 to 31 and logs an
        /// error for any other value.
        /// </summary>
        public int layer { get; set; }

        [Obsolete("GameObject.active is obsolete. Use GameObject.SetActive(), GameObject.activeSelf or GameObject.activeInHierarchy.")]
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public bool isStatic { get; set; }

        public string tag
        {
            get { return m_Tag; }
            // Any string is stored, and null or empty becomes "Untagged". Unity instead throws a
            // UnityException when the tag is not defined in the tag manager.
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        /// <summary>
        /// This is a plain string comparison, so an undefined tag just gives false. Unity also logs
        /// an error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string tag) { return m_Tag == tag; }

        /// <summary>
        /// This always gives the active scene, unlike Unity, which gives the scene this object
        /// belongs to.
        /// </summary>
        public Scene scene { get { return SceneManager.GetActiveScene(); } }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed) return false;
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.gameObject.m_ActiveSelf || t.gameObject.m_IsAsset) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            bool wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            bool isActive = activeInHierarchy;
            if (wasActive != isActive) SceneRegistry.HierarchyActiveChanged(this, isActive);
        }

        [Obsolete("gameObject.SetActiveRecursively() is obsolete. Use GameObject.SetActive(), which is now inherited by children.")]
        public void SetActiveRecursively(bool state)
        {
            foreach (Transform child in m_Transform.ChildrenCopy()) child.gameObject.SetActiveRecursively(state);
            SetActive(state);
        }

        // ---- Components ----

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null) throw new ArgumentNullException("componentType");
            if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType.Name);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                // A game object has exactly one transform; asking for a RectTransform turns it into one.
                if (componentType.IsInstanceOfType(m_Transform)) return m_Transform;
                return ReplaceTransform(componentType);
            }
            if (Attribute.IsDefined(componentType, typeof(DisallowMultipleComponent), true))
            {
                Component existing = GetComponent(componentType);
                // This stub returns the component already present. Unity instead logs that such a
                // component is already added and returns null.
                if (existing != null) return existing;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type rt in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            }
            return AddComponentInternal(componentType, true);
        }

        [Obsolete("GameObject.AddComponent with string argument has been deprecated. Use GameObject.AddComponent<T>() instead.")]
        public Component AddComponent(string className)
        {
            Type t = Cloner.FindType(className);
            return t == null ? null : AddComponent(t);
        }

        internal Component AddComponentInternal(Type componentType, bool awake)
        {
            Component c = Cloner.NewComponent(componentType, this);
            m_Components.Add(c);
            if (awake && activeInHierarchy) SceneRegistry.AwakeAndEnable(c);
            return c;
        }

        internal void AttachClonedComponent(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is Transform) m_Transform = (Transform)c;
        }

        // Replaces the transform with one of another type (a RectTransform), keeping its place in the hierarchy.
        internal Transform ReplaceTransform(Type transformType)
        {
            Transform old = m_Transform;
            if (old.GetType() == transformType) return old;
            Transform nt = (Transform)Activator.CreateInstance(transformType, true);
            nt.m_GameObject = this;
            nt.CopyTransformFrom(old);
            int idx = m_Components.IndexOf(old);
            m_Components[idx] = nt;
            m_Transform = nt;
            old.m_Destroyed = true;
            return nt;
        }

        /// <summary>
        /// A type that is neither a component nor an interface just gives null here. Unity throws
        /// an ArgumentException for it.
        /// </summary>
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            if (type == null) return null;
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && c is T) results.Add((T)(object)c);
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            GetComponents(type, list);
            return list.ToArray();
        }

        public void GetComponents(Type type, List<Component> results)
        {
            results.Clear();
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) results.Add(c);
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            Component c = GetComponent(type);
            if (c != null) return c;
            foreach (Transform child in m_Transform.m_Children)
            {
                if (child.m_Destroyed) continue;
                c = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(typeof(T), includeInactive, delegate (Component c) { results.Add((T)(object)c); });
        }

        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> list = new List<Component>();
            CollectInChildren(type, includeInactive, list.Add);
            return list.ToArray();
        }

        internal void CollectInChildren(Type type, bool includeInactive, Action<Component> add)
        {
            if (m_Destroyed || (!includeInactive && !m_ActiveSelf)) return;
            if (!includeInactive && !activeInHierarchy) return;
            CollectInChildrenRec(type, includeInactive, add);
        }

        void CollectInChildrenRec(Type type, bool includeInactive, Action<Component> add)
        {
            if (m_Destroyed || (!includeInactive && !m_ActiveSelf)) return;
            foreach (Component c in m_Components.ToArray())
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) add(c);
            foreach (Transform child in m_Transform.ChildrenCopy())
                child.gameObject.CollectInChildrenRec(type, includeInactive, add);
        }

        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T), false); }

        public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)GetComponentInParent(typeof(T), includeInactive); }

        public Component GetComponentInParent(Type type) { return GetComponentInParent(type, false); }

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                GameObject go = t.gameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                Component c = go.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            GetComponentsInParent(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                GameObject go = t.gameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components)
                    if (!c.m_Destroyed && c is T) results.Add((T)(object)c);
            }
        }

        public Component[] GetComponentsInParent(Type type) { return GetComponentsInParent(type, false); }

        public Component[] GetComponentsInParent(Type type, bool includeInactive)
        {
            List<Component> list = new List<Component>();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                GameObject go = t.gameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
            }
            return list.ToArray();
        }

        // ---- Messages ----

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = Messenger.Send(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }

        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                if (Messenger.Send(t.gameObject, methodName, value)) received = true;
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = Broadcast(methodName, parameter);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        bool Broadcast(string methodName, object parameter)
        {
            if (m_Destroyed || !activeInHierarchy) return false;
            bool received = Messenger.Send(this, methodName, parameter);
            foreach (Transform child in m_Transform.ChildrenCopy())
                if (child.gameObject.Broadcast(methodName, parameter)) received = true;
            return received;
        }

        // ---- Find ----

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.IndexOf('/') >= 0)
            {
                bool rooted = name.StartsWith("/");
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                string rest = slash < 0 ? null : path.Substring(slash + 1);
                foreach (GameObject go in SceneRegistry.AllObjects())
                {
                    if (!go.activeInHierarchy || go.name != first) continue;
                    if (rooted && go.transform.parent != null) continue;
                    if (rest == null) return go;
                    Transform found = go.transform.Find(rest);
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            foreach (GameObject go in SceneRegistry.AllObjects())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            Primitives.Build(go, type);
            return go;
        }

        // ---- Destruction ----

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            bool wasActive = activeInHierarchy;
            foreach (Transform child in m_Transform.ChildrenCopy()) child.gameObject.DestroyNow();
            foreach (Component c in m_Components.ToArray())
                if (!(c is Transform)) SceneRegistry.DestroyComponent(c, wasActive);
            if (m_Transform.m_Parent != null) m_Transform.m_Parent.RemoveChild(m_Transform);
            m_Transform.m_Destroyed = true;
            m_Destroyed = true;
            SceneRegistry.Unregister(this);
        }
    }
}
