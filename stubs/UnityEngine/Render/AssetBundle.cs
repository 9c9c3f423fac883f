// Stand-in for the Unity engine: AssetBundle, a data holder over the plainest bundle form the headless player reads:
// a zip archive whose entries are the assets, each named after its file name without folder and extension:
//   .png .jpg .jpeg  a Texture2D
//   .mat             a Material: text lines key=value; "shader=<name>", "<property>=r,g,b,a" (a color),
//                    "<property>=<number>" (a float), "<property>=<entry name>" (a texture of the bundle)
//   .obj             a GameObject (a prefab, outside the scene) with a MeshFilter and a MeshRenderer, the mesh read from the Wavefront OBJ text
//                    (v, vt, vn, f; each "usemtl" starts a submesh whose material is the bundle's .mat of that name)
//   .prefab          an empty GameObject (a prefab, outside the scene)
//   anything else    a TextAsset with the entry's bytes
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> m_Entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly List<string> m_Order = new List<string>();
        readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        AssetBundle() { }

        /// <summary>
        /// When the data cannot be read, Unity logs an error and returns null. Here, input that is
        /// not a zip, or that is too short, gives null with no log.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            if (binary == null || binary.Length < 4 || binary[0] != 'P' || binary[1] != 'K') return null;
            try
            {
                AssetBundle b = new AssetBundle();
                using (ZipArchive zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry e in zip.Entries)
                    {
                        if (string.IsNullOrEmpty(e.Name)) continue;
                        MemoryStream ms = new MemoryStream();
                        using (Stream s = e.Open()) s.CopyTo(ms);
                        b.m_Entries[e.FullName] = ms.ToArray();
                        b.m_Order.Add(e.FullName);
                    }
                }
                return b;
            }
            catch (InvalidDataException)
            {
                return null;
            }
        }

        static string Stem(string entry) { return Path.GetFileNameWithoutExtension(entry); }
        static string Ext(string entry) { return Path.GetExtension(entry).ToLowerInvariant(); }

        string Find(string name)
        {
            if (name == null) return null;
            if (m_Entries.ContainsKey(name)) return name;
            foreach (string e in m_Order)
                if (string.Equals(Stem(e), name, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileName(e), name, StringComparison.OrdinalIgnoreCase))
                    return e;
            return null;
        }

        public bool Contains(string name) { return Find(name) != null; }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }

        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

        /// <summary>
        /// In this stub a null name gives null, and an empty name goes through the normal search.
        /// Unity's LoadAsset throws for a null or empty name, and for a null type.
        /// </summary>
        public Object LoadAsset(string name, Type type)
        {
            string found = null;
            if (name != null && m_Entries.ContainsKey(name) && type.IsAssignableFrom(TypeOf(name))) found = name;
            if (found == null)
                foreach (string e in m_Order)
                    if ((string.Equals(Stem(e), name, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileName(e), name, StringComparison.OrdinalIgnoreCase))
                        && type.IsAssignableFrom(TypeOf(e))) { found = e; break; }
            return found == null ? null : Load(found);
        }

        public Object[] LoadAllAssets() { return LoadAllAssets(typeof(Object)); }

        public T[] LoadAllAssets<T>() where T : Object
        {
            List<T> r = new List<T>();
            foreach (Object o in LoadAllAssets(typeof(T))) r.Add((T)o);
            return r.ToArray();
        }

        public Object[] LoadAllAssets(Type type)
        {
            List<Object> r = new List<Object>();
            foreach (string e in m_Order)
                if (type.IsAssignableFrom(TypeOf(e))) r.Add(Load(e));
            return r.ToArray();
        }

        // Frees the entries; with true the loaded assets are destroyed too, as the engine does.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object o in m_Loaded.Values) DestroyImmediate(o, true);
            m_Loaded.Clear();
            m_Entries.Clear();
            m_Order.Clear();
        }

        static Type TypeOf(string entry)
        {
            switch (Ext(entry))
            {
                case ".png": case ".jpg": case ".jpeg": return typeof(Texture2D);
                case ".mat": return typeof(Material);
                case ".obj": case ".prefab": return typeof(GameObject);
                default: return typeof(TextAsset);
            }
        }

        Object Load(string entry)
        {
            Object o;
            if (m_Loaded.TryGetValue(entry, out o)) return o;
            byte[] data = m_Entries[entry];
            string name = Stem(entry);
            switch (Ext(entry))
            {
                case ".png": case ".jpg": case ".jpeg":
                    Texture2D t = new Texture2D(2, 2);
                    t.LoadImage(data);
                    t.name = name;
                    o = t;
                    break;
                case ".mat":
                    o = ReadMaterial(Encoding.UTF8.GetString(data), name);
                    break;
                case ".obj":
                    o = ReadObj(Encoding.UTF8.GetString(data), name);
                    break;
                case ".prefab":
                    o = GameObject.CreateAsset(name);
                    break;
                default:
                    o = new TextAsset(data, name);
                    break;
            }
            m_Loaded[entry] = o;
            return o;
        }

        static float F(string s) { return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture); }

        Material ReadMaterial(string text, string name)
        {
            string shader = "Standard";
            List<KeyValuePair<string, string>> props = new List<KeyValuePair<string, string>>();
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.Length == 0 || line[0] == '#' || eq <= 0) continue;
                string k = line.Substring(0, eq).Trim(), v = line.Substring(eq + 1).Trim();
                if (k == "shader") shader = v;
                else props.Add(new KeyValuePair<string, string>(k, v));
            }
            Material m = new Material(Shader.Find(shader));
            m.name = name;
            foreach (KeyValuePair<string, string> p in props)
            {
                string[] parts = p.Value.Split(',');
                float f;
                if (parts.Length >= 3 && float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                    m.SetColor(p.Key, new Color(F(parts[0]), F(parts[1]), F(parts[2]), parts.Length > 3 ? F(parts[3]) : 1f));
                else if (float.TryParse(p.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                    m.SetFloat(p.Key, f);
                else
                {
                    string e = Find(p.Value);
                    if (e != null && TypeOf(e) == typeof(Texture2D)) m.SetTexture(p.Key, (Texture)Load(e));
                }
            }
            return m;
        }

        GameObject ReadObj(string text, string name)
        {
            List<Vector3> pos = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<Vector3> nrm = new List<Vector3>();
            List<Vector3> outV = new List<Vector3>();
            List<Vector2> outUV = new List<Vector2>();
            List<Vector3> outN = new List<Vector3>();
            Dictionary<string, int> seen = new Dictionary<string, int>();
            List<List<int>> subs = new List<List<int>> { new List<int>() };
            List<string> mats = new List<string> { null };
            foreach (string raw in text.Split('\n'))
            {
                string[] p = raw.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length == 0) continue;
                switch (p[0])
                {
                    case "v": pos.Add(new Vector3(F(p[1]), F(p[2]), F(p[3]))); break;
                    case "vt": uvs.Add(new Vector2(F(p[1]), F(p[2]))); break;
                    case "vn": nrm.Add(new Vector3(F(p[1]), F(p[2]), F(p[3]))); break;
                    case "usemtl":
                        if (subs[subs.Count - 1].Count == 0) mats[mats.Count - 1] = p.Length > 1 ? p[1] : null;
                        else { subs.Add(new List<int>()); mats.Add(p.Length > 1 ? p[1] : null); }
                        break;
                    case "f":
                        int[] idx = new int[p.Length - 1];
                        for (int i = 1; i < p.Length; i++)
                        {
                            int v;
                            if (!seen.TryGetValue(p[i], out v))
                            {
                                string[] c = p[i].Split('/');
                                int vi = int.Parse(c[0], CultureInfo.InvariantCulture);
                                outV.Add(pos[vi < 0 ? pos.Count + vi : vi - 1]);
                                int ti = c.Length > 1 && c[1].Length > 0 ? int.Parse(c[1], CultureInfo.InvariantCulture) : 0;
                                outUV.Add(ti == 0 ? Vector2.zero : uvs[ti < 0 ? uvs.Count + ti : ti - 1]);
                                int ni = c.Length > 2 && c[2].Length > 0 ? int.Parse(c[2], CultureInfo.InvariantCulture) : 0;
                                outN.Add(ni == 0 ? Vector3.zero : nrm[ni < 0 ? nrm.Count + ni : ni - 1]);
                                v = outV.Count - 1;
                                seen[p[i]] = v;
                            }
                            idx[i - 1] = v;
                        }
                        for (int i = 1; i + 1 < idx.Length; i++)
                        {
                            subs[subs.Count - 1].Add(idx[0]);
                            subs[subs.Count - 1].Add(idx[i]);
                            subs[subs.Count - 1].Add(idx[i + 1]);
                        }
                        break;
                }
            }
            Mesh mesh = new Mesh();
            mesh.name = name;
            mesh.vertices = outV.ToArray();
            mesh.uv = outUV.ToArray();
            mesh.subMeshCount = subs.Count;
            for (int i = 0; i < subs.Count; i++) mesh.SetTriangles(subs[i].ToArray(), i);
            if (nrm.Count > 0) mesh.normals = outN.ToArray(); else mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            GameObject go = GameObject.CreateAsset(name);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            Material[] materials = new Material[subs.Count];
            for (int i = 0; i < materials.Length; i++)
            {
                string e = mats[i] == null ? null : Find(mats[i]);
                materials[i] = e != null && TypeOf(e) == typeof(Material) ? (Material)Load(e) : new Material(Shader.Find("Standard"));
            }
            go.AddComponent<MeshRenderer>().sharedMaterials = materials;
            return go;
        }
    }
}
