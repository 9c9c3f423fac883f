// Stand-in for the Unity engine: Resources. Assets are files under a resources folder that ships with the code
// (Resources.Folder, by default <AppContext.BaseDirectory>/Resources), found by their path without extension and
// with no regard to case:
// images load as Texture2D (or Sprite), text and data files as TextAsset. An asset the folder lacks is a blank
// placeholder: a prefab an empty GameObject named after it, a texture an empty Texture2D, a skin one of blank
// styles, and so on.
// A prefab that the code takes apart (its children, their components) ships as a ".prefab" text file, one
// object a line: its depth by two-space indent, its name (and after '@' its layer, if not "Default"), then after
// ':' the names of its components. A renderer's name may end in "[n]": it then has n material slots, each a
// blank material.
// A line starting with '.' (at any indent) sets what the engine's inspector set on the object of the line above:
//   .Type.member = value          a component's field or property: a reference to an object (below) when its
//                                 type is GameObject or a component (that component of the object), else a
//                                 number, a bool, an enum's name or the rest of the line as a string;
//   .Type.member += value         adds the value to an array member;
//   .Type.event += path Method    wires a Button's onClick, a Toggle's onValueChanged, ... to a public method of
//                                 the object at path or of its components: with no argument, or the event's own
//   .Type.event += path Method(a) argument (a method of one parameter), or the argument a, a reference or a
//                                 number, bool or string as the method's parameter type takes it.
// Type is a component's class name, with or without its namespace, or GameObject for the object itself
// (".GameObject.active = false": the object is saved inactive). A reference is a path from the prefab's root
// as Transform.Find takes it ("." the root itself), or '/' and the resources path of another shipped prefab.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    internal static class AssetRegistry
    {
        static readonly List<Object> s_Loaded = new List<Object>();

        internal static void Add(Object o) { if (!s_Loaded.Contains(o)) s_Loaded.Add(o); }

        internal static void Remove(Object o) { s_Loaded.Remove(o); }

        internal static IEnumerable<Object> Loaded() { return s_Loaded.ToArray(); }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;

        public Object asset { get { return m_Asset; } }
    }

    public sealed class Resources
    {
        static string s_Folder;
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".bmp", ".gif", ".psd", ".tif", ".tiff", ".exr", ".hdr" };
        static readonly string[] TextExtensions = { ".txt", ".json", ".xml", ".bytes", ".csv", ".html", ".htm", ".yaml", ".yml", ".fnt", ".js", ".lua", ".md" };

        // The folder the assets are read from.
        public static string Folder
        {
            get { return s_Folder ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
            set
            {
                s_Folder = value;
                s_Cache.Clear();
            }
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) throw new ArgumentNullException("path");
            if (systemTypeInstance == null) systemTypeInstance = typeof(Object);
            path = Normalize(path);
            string key = systemTypeInstance.FullName + "|" + path;
            Object cached;
            if (s_Cache.TryGetValue(key, out cached) && cached != null) return cached;
            string file = FindFile(path, systemTypeInstance);
            Object asset = file != null ? LoadFile(file, path, systemTypeInstance) : null;
            if (asset == null) asset = Placeholder(path, systemTypeInstance);
            if (asset != null)
            {
                s_Cache[key] = asset;
                AssetRegistry.Add(asset);
            }
            return asset;
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest r = new ResourceRequest();
            r.m_Asset = Load(path, type);
            r.SetDone();
            return r;
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> list = new List<T>();
            foreach (Object o in LoadAll(path, typeof(T))) list.Add((T)o);
            return list.ToArray();
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance == null) systemTypeInstance = typeof(Object);
            path = Normalize(path);
            List<Object> result = new List<Object>();
            string dir = FindFolder(path);
            if (dir != null)
            {
                SortedSet<string> assets = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                {
                    if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                    string rel = Path.GetRelativePath(Folder, f).Replace('\\', '/');
                    string ext = Path.GetExtension(rel);
                    assets.Add(rel.Substring(0, rel.Length - ext.Length));
                }
                foreach (string a in assets)
                {
                    string file = FindFile(a, systemTypeInstance);
                    if (file == null) continue;
                    Object o = Load(a, systemTypeInstance);
                    if (o != null && systemTypeInstance.IsInstanceOfType(o) && !IsPlaceholder(o)) result.Add(o);
                }
            }
            else if (FindFile(path, systemTypeInstance) != null)
            {
                Object o = Load(path, systemTypeInstance);
                if (o != null && systemTypeInstance.IsInstanceOfType(o)) result.Add(o);
            }
            return result.ToArray();
        }

        public static T GetBuiltinResource<T>(string path) where T : Object { return (T)GetBuiltinResource(typeof(T), path); }

        public static Object GetBuiltinResource(Type type, string path)
        {
            Object o = Placeholder(Normalize(path), type);
            if (o != null) o.name = Path.GetFileNameWithoutExtension(path);
            return o;
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return new List<Object>(SceneRegistry.FindAll(type, true, true)).ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<T> list = new List<T>();
            foreach (Object o in SceneRegistry.FindAll(typeof(T), true, true)) list.Add((T)o);
            return list.ToArray();
        }

        // Nothing is held that a run could miss: the operation is done at once.
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.SetDone();
            return op;
        }

        // ---- Files ----

        static string Normalize(string path)
        {
            path = path.Replace('\\', '/').Trim();
            while (path.StartsWith("/")) path = path.Substring(1);
            return path.TrimEnd('/');
        }

        static bool Has(string[] list, string ext)
        {
            foreach (string e in list) if (string.Equals(e, ext, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        static bool IsImageType(Type t) { return typeof(Texture).IsAssignableFrom(t) || t == typeof(Sprite); }

        // The file for the asset path (its name with any extension), preferring one that fits the type.
        static string FindFile(string path, Type type)
        {
            if (path.Length == 0) return null;
            string full = Path.Combine(Folder, path);
            string dir = FindFolder(Path.GetDirectoryName(path));
            string name = Path.GetFileName(full);
            if (dir == null) return null;
            string any = null;
            foreach (string f in Directory.GetFiles(dir))
            {
                string ext = Path.GetExtension(f);
                if (string.Equals(ext, ".meta", StringComparison.OrdinalIgnoreCase)) continue;
                string stem = Path.GetFileNameWithoutExtension(f);
                if (!string.Equals(stem, name, StringComparison.OrdinalIgnoreCase) && !string.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase)) continue;
                bool image = Has(ImageExtensions, ext), text = Has(TextExtensions, ext);
                if (IsImageType(type) && image) return f;
                if (type == typeof(TextAsset) && (text || !image)) return f;
                if (type == typeof(GameObject) && string.Equals(ext, ".prefab", StringComparison.OrdinalIgnoreCase)) return f;
                if (any == null) any = f;
            }
            if (any != null && (type == typeof(Object) || (IsImageType(type) && Has(ImageExtensions, Path.GetExtension(any)))))
                return any;
            return type == typeof(Object) || type == typeof(TextAsset) ? any : null;
        }

        // The folder under Folder that the path names, its names matched with no regard to case, as the
        // engine's asset paths are.
        static string FindFolder(string path)
        {
            string dir = Folder;
            foreach (string part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!Directory.Exists(dir)) return null;
                string next = Path.Combine(dir, part);
                if (!Directory.Exists(next))
                    next = Array.Find(Directory.GetDirectories(dir), d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                if (next == null) return null;
                dir = next;
            }
            return Directory.Exists(dir) ? dir : null;
        }

        static string AssetName(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash < 0 ? path : path.Substring(slash + 1);
        }

        static Object LoadFile(string file, string path, Type type)
        {
            string ext = Path.GetExtension(file);
            string name = AssetName(path);
            byte[] bytes;
            try { bytes = File.ReadAllBytes(file); }
            catch (IOException e) { Debug.LogWarning("Resources: can't read " + file + ": " + e.Message); return null; }
            catch (UnauthorizedAccessException e) { Debug.LogWarning("Resources: can't read " + file + ": " + e.Message); return null; }
            if (Has(ImageExtensions, ext))
            {
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(bytes);
                tex.name = name;
                if (type == typeof(Sprite))
                {
                    Sprite sp = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    sp.name = name;
                    return sp;
                }
                return type.IsInstanceOfType(tex) ? tex : null;
            }
            if (string.Equals(ext, ".prefab", StringComparison.OrdinalIgnoreCase) && (type == typeof(GameObject) || type == typeof(Object)))
                return ReadPrefab(System.Text.Encoding.UTF8.GetString(bytes), name, file);
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                return new TextAsset(bytes, name);
            }
            return null;
        }

        // The hierarchy a ".prefab" file lists: the first line is the root (named after the asset), each
        // deeper-indented line a child of the nearest line above it with less indent. Lines starting with '#'
        // are comments.
        static GameObject ReadPrefab(string text, string name, string file)
        {
            GameObject root = null;
            List<KeyValuePair<int, GameObject>> stack = new List<KeyValuePair<int, GameObject>>();
            List<KeyValuePair<GameObject, string>> settings = new List<KeyValuePair<GameObject, string>>();
            GameObject last = null;
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.TrimEnd('\r', ' ', '\t');
                string body = line.TrimStart(' ');
                if (body.Length == 0 || body[0] == '#') continue;
                if (body[0] == '.')
                {
                    if (last != null) settings.Add(new KeyValuePair<GameObject, string>(last, body.Substring(1)));
                    continue;
                }
                int depth = (line.Length - body.Length) / 2;
                int colon = body.IndexOf(':');
                string objName = (colon < 0 ? body : body.Substring(0, colon)).Trim();
                string[] nameAndLayer = objName.Split('@');
                GameObject go = GameObject.CreateAsset(root == null ? name : nameAndLayer[0].Trim());
                if (nameAndLayer.Length > 1) go.layer = LayerMask.NameToLayer(nameAndLayer[1].Trim());
                if (colon >= 0)
                {
                    foreach (string token in body.Substring(colon + 1).Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        int bracket = token.IndexOf('[');
                        string c = bracket > 0 && token.EndsWith("]") ? token.Substring(0, bracket) : token;
                        Type t = Cloner.FindType("UnityEngine." + c) ?? Cloner.FindType("UnityEngine.UI." + c) ?? Cloner.FindType(c);
                        if (t == null || !typeof(Component).IsAssignableFrom(t)) Debug.LogWarning("Resources: " + file + ": no component " + c);
                        else
                        {
                            Renderer r = go.AddComponent(t) as Renderer;
                            if (r != null && c != token) r.sharedMaterials = BlankMaterials(int.Parse(token.Substring(bracket + 1, token.Length - bracket - 2)));
                        }
                    }
                }
                while (stack.Count > 0 && stack[stack.Count - 1].Key >= depth) stack.RemoveAt(stack.Count - 1);
                if (root == null) root = go;
                else go.transform.SetParent((stack.Count > 0 ? stack[stack.Count - 1].Value : root).transform, false);
                stack.Add(new KeyValuePair<int, GameObject>(depth, go));
                last = go;
            }
            foreach (KeyValuePair<GameObject, string> setting in settings)
            {
                try { ApplySetting(root, setting.Key, setting.Value); }
                catch (Exception e) { Debug.LogWarning("Resources: " + file + ": ." + setting.Value + ": " + e.Message); }
            }
            return root;
        }

        // One inspector line of a prefab (ReadPrefab): "Type.member = value", "Type.member += value" or
        // "Type.event += path Method(argument)".
        static void ApplySetting(GameObject root, GameObject go, string setting)
        {
            bool add = setting.Contains("+=");
            string[] sides = setting.Split(new[] { add ? "+=" : "=" }, 2, StringSplitOptions.None);
            if (sides.Length < 2) throw new FormatException("no '='");
            string left = sides[0].Trim(), value = sides[1].Trim();
            int dot = left.LastIndexOf('.');
            string typeName = left.Substring(0, dot), memberName = left.Substring(dot + 1);
            Object c = typeName == "GameObject" ? go : (Object)go.m_Components.Find(x => x.GetType().FullName == typeName || x.GetType().Name == typeName);
            if (c == null) throw new ArgumentException("no component " + typeName);
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            FieldInfo field = null;
            PropertyInfo prop = null;
            for (Type t = c.GetType(); t != null && field == null && prop == null; t = t.BaseType)
            {
                field = t.GetField(memberName, flags | BindingFlags.DeclaredOnly);
                if (field == null) prop = t.GetProperty(memberName, flags | BindingFlags.DeclaredOnly);
            }
            if (field == null && prop == null) throw new ArgumentException("no member " + memberName);
            Type memberType = field != null ? field.FieldType : prop.PropertyType;
            object current = field != null ? field.GetValue(c) : prop.GetValue(c);
            Events.UnityEventBase unityEvent = current as Events.UnityEventBase;
            if (add && unityEvent != null)
            {
                int space = value.IndexOf(' ');
                string call = value.Substring(space + 1).Trim();
                int paren = call.IndexOf('(');
                string methodName = paren < 0 ? call : call.Substring(0, paren).Trim();
                GameObject target = (GameObject)Reference(root, value.Substring(0, space), typeof(GameObject));
                List<Object> candidates = new List<Object> { target };
                candidates.AddRange(target.m_Components);
                foreach (Object tc in candidates)
                {
                    foreach (MethodInfo m in tc.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
                    {
                        ParameterInfo[] ps = m.GetParameters();
                        if (m.Name != methodName || ps.Length > 1 || (paren >= 0 && ps.Length == 0)) continue;
                        object argument = paren < 0 || ps.Length == 0 ? null : Value(root, call.Substring(paren + 1, call.LastIndexOf(')') - paren - 1).Trim(), ps[0].ParameterType);
                        unityEvent.AddPersistentListener(tc, m, argument, paren < 0 && ps.Length == 1);
                        return;
                    }
                }
                throw new ArgumentException("no method " + methodName + " at " + value.Substring(0, space));
            }
            if (add)
            {
                Array old = (Array)current ?? Array.CreateInstance(memberType.GetElementType(), 0);
                Array grown = Array.CreateInstance(memberType.GetElementType(), old.Length + 1);
                Array.Copy(old, grown, old.Length);
                grown.SetValue(Value(root, value, memberType.GetElementType()), old.Length);
                current = grown;
            }
            else current = Value(root, value, memberType);
            if (field != null) field.SetValue(c, current);
            else prop.SetValue(c, current);
        }

        // A prefab line's value as the type takes it: an object or component by its path, else a plain value.
        static object Value(GameObject root, string value, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type)) return Reference(root, value, type);
            if (type == typeof(string)) return value;
            if (type.IsEnum) return Enum.Parse(type, value, true);
            return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        static Object Reference(GameObject root, string path, Type type)
        {
            GameObject go;
            if (path.StartsWith("/")) go = Load<GameObject>(path.Substring(1));
            else
            {
                Transform t = path == "." ? root.transform : root.transform.Find(path);
                if (t == null) throw new ArgumentException("no object " + path);
                go = t.gameObject;
            }
            if (type == typeof(GameObject) || type == typeof(Object)) return go;
            Component c = go.GetComponent(type);
            if (c == null) throw new ArgumentException("no " + type.Name + " on " + path);
            return c;
        }

        static Material[] BlankMaterials(int count)
        {
            Material[] materials = new Material[count];
            for (int i = 0; i < count; i++) materials[i] = new Material(Shader.Find("Standard"));
            return materials;
        }

        static readonly HashSet<Object> s_Placeholders = new HashSet<Object>();

        static bool IsPlaceholder(Object o) { return s_Placeholders.Contains(o); }

        // The kind of asset a path names when the caller gives no type, judged by its folders and name.
        static Type Guess(string path)
        {
            string p = path.ToLowerInvariant();
            if (p.Contains("prefab")) return typeof(GameObject);
            if (p.Contains("skin")) return typeof(GUISkin);
            if (p.StartsWith("materials/") || p.Contains("/materials/") || p.StartsWith("material/")) return typeof(Material);
            if (p.StartsWith("shaders/") || p.Contains("/shaders/")) return typeof(Shader);
            if (p.StartsWith("fonts/") || p.Contains("/fonts/")) return typeof(Font);
            return typeof(Texture2D);
        }

        // Skins are read by the index of their custom styles (a panel's own boxes, buttons, ...), so a skin the
        // folder lacks holds blank custom styles, more than any skin of the project has.
        const int BlankSkinCustomStyles = 64;

        static GUISkin BlankSkin()
        {
            GUISkin skin = new GUISkin();
            GUIStyle[] styles = new GUIStyle[BlankSkinCustomStyles];
            for (int i = 0; i < styles.Length; i++) styles[i] = new GUIStyle { name = "custom" + i };
            skin.customStyles = styles;
            return skin;
        }

        static Object Placeholder(string path, Type type)
        {
            if (type == typeof(Object)) type = Guess(path);
            string name = AssetName(path);
            Object o;
            if (type == typeof(GameObject)) o = GameObject.CreateAsset(name);
            else if (type == typeof(Texture2D) || type == typeof(Texture)) o = new Texture2D(1, 1);
            else if (type == typeof(Sprite))
            {
                Texture2D tex = new Texture2D(1, 1);
                tex.name = name;
                o = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
            else if (type == typeof(TextAsset)) return null;
            else if (type == typeof(Material)) o = new Material(Shader.Find("Standard"));
            else if (type == typeof(Shader)) o = Shader.Find(path);
            else if (type == typeof(Cubemap)) o = new Cubemap(1, TextureFormat.RGBA32, false);
            else if (type == typeof(GUISkin)) o = BlankSkin();
            else if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = GameObject.CreateAsset(name);
                o = go.AddComponent(type);
                if (o == null) return null;
                s_Placeholders.Add(o);
                return o;
            }
            else if (type.IsAbstract) return null;
            else
            {
                try { o = (Object)Activator.CreateInstance(type, true); }
                catch (MissingMethodException) { return null; }
            }
            if (type != typeof(Shader)) o.name = name;
            s_Placeholders.Add(o);
            return o;
        }
    }
}
