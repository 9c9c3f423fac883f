using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Small helpers shared by the commands, states and scene objects: tolerant comparisons of
    /// floats and vectors, list merging, JSON conversions, and reading or writing a value along a
    /// property path ("RunBuffer/tmp": a member, then a dictionary key or a list index).
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Tolerance of the "approximately equal" tests used for positions, lengths and angles.
        /// </summary>
        public const float ApproximateTolerance = 1e-3f;

        /// <summary>
        /// Step of GetFixedAnglePosition, in degrees.
        /// </summary>
        public const float FixedAngleStep = 45f;

        /// <summary>
        /// Folder put in front of a texture bundle's file name by GetCustomTexBundleId. Any id with a
        /// path separator is loaded as a custom texture, which keeps only the file name.
        /// </summary>
        public const string CustomTexFolder = "custom/";

        #region Compare

        public static bool FloatEqual(float a, float b, float tolerance = 1e-5f)
        {
            return Mathf.Abs(a - b) <= tolerance;
        }

        public static bool Vector2Equal(Vector2 a, Vector2 b, float tolerance = 1e-5f)
        {
            return FloatEqual(a.x, b.x, tolerance) && FloatEqual(a.y, b.y, tolerance);
        }

        public static bool Vector3Equal(Vector3 a, Vector3 b, float tolerance = 1e-5f)
        {
            return FloatEqual(a.x, b.x, tolerance) && FloatEqual(a.y, b.y, tolerance) && FloatEqual(a.z, b.z, tolerance);
        }

        /// <summary>
        /// Equal to three decimals, e.g. for lengths in metres or angles in degrees.
        /// </summary>
        public static bool IsFloat3ApproximatelyEqual(float a, float b)
        {
            return FloatEqual(a, b, ApproximateTolerance);
        }

        /// <summary>
        /// Each component equal to three decimals.
        /// </summary>
        public static bool IsVector3ApproximatelyEqual(this Vector3 a, Vector3 b)
        {
            return Vector3Equal(a, b, ApproximateTolerance);
        }

        /// <summary>
        /// Same count and the same items in the same order.
        /// </summary>
        public static bool IsSameList<T>(List<T> a, List<T> b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }
            if (a.Count != b.Count)
            {
                return false;
            }
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < a.Count; i++)
            {
                if (!comparer.Equals(a[i], b[i]))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region List

        /// <summary>
        /// A new list with the items of a, then the items of b that a does not hold yet.
        /// </summary>
        public static List<T> MergeList<T>(List<T> a, List<T> b)
        {
            List<T> result = a == null ? new List<T>() : new List<T>(a);
            MergeList(b, ref result);
            return result;
        }

        /// <summary>
        /// Adds to target the items of source that it does not hold yet.
        /// </summary>
        public static void MergeList<T>(List<T> source, ref List<T> target)
        {
            if (target == null)
            {
                target = new List<T>();
            }
            if (source == null)
            {
                return;
            }
            for (int i = 0; i < source.Count; i++)
            {
                if (!target.Contains(source[i]))
                {
                    target.Add(source[i]);
                }
            }
        }

        /// <summary>
        /// The items of a that b does not hold, in a's order.
        /// </summary>
        public static List<T> SubtractList<T>(List<T> a, List<T> b)
        {
            List<T> result = new List<T>();
            if (a == null)
            {
                return result;
            }
            for (int i = 0; i < a.Count; i++)
            {
                if (b == null || !b.Contains(a[i]))
                {
                    result.Add(a[i]);
                }
            }
            return result;
        }

        #endregion

        #region Vector

        public static void SetVector3Value(ref Vector3 source, ref Vector3 target)
        {
            target.x = source.x;
            target.y = source.y;
            target.z = source.z;
        }

        /// <summary>
        /// Puts the object back on its parent's plane: local y becomes 0.
        /// </summary>
        public static void KeepLocalYAxisIsZero(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }
            Vector3 pos = obj.transform.localPosition;
            pos.y = 0;
            obj.transform.localPosition = pos;
        }

        /// <summary>
        /// Locks pos to a direction from origin in the ground plane at a multiple of
        /// FixedAngleStep: the result is the foot of pos on that direction, at pos's height.
        /// Example: origin (0,0,0), pos (2,0,0.1) gives (2,0,0).
        /// </summary>
        public static Vector3 GetFixedAnglePosition(Vector3 pos, Vector3 origin)
        {
            Vector3 d = pos - origin;
            d.y = 0;
            if (d.sqrMagnitude < 1e-12f)
            {
                return pos;
            }
            float step = FixedAngleStep * Mathf.Deg2Rad;
            float angle = Mathf.Atan2(d.z, d.x);
            float fixedAngle = Mathf.Round(angle / step) * step;
            Vector3 dir = new Vector3(Mathf.Cos(fixedAngle), 0, Mathf.Sin(fixedAngle));
            Vector3 result = origin + dir * Vector3.Dot(d, dir);
            result.y = pos.y;
            return result;
        }

        #endregion

        #region Scene

        /// <summary>
        /// The nearest component of type T on obj or on one of its parents; null if none has one.
        /// </summary>
        public static T FindInParents<T>(GameObject obj) where T : Component
        {
            if (obj == null)
            {
                return null;
            }
            Transform t = obj.transform;
            while (t != null)
            {
                T comp = t.GetComponent<T>();
                if (comp != null)
                {
                    return comp;
                }
                t = t.parent;
            }
            return null;
        }

        /// <summary>
        /// obj itself when it is a floor plan, otherwise null.
        /// </summary>
        public static FloorPlan GetFloorPlan(BaseObject obj)
        {
            return obj as FloorPlan;
        }

        /// <summary>
        /// The floor plan that holds obj: obj itself, or the first floor plan up its parent chain.
        /// </summary>
        public static FloorPlan GetFloorPlanFromParent(BaseObject obj)
        {
            for (BaseObject p = obj; p != null; p = p.ParentObject)
            {
                FloorPlan plan = p as FloorPlan;
                if (plan != null)
                {
                    return plan;
                }
            }
            return null;
        }

        /// <summary>
        /// Makes the objects of a floor plan selectable. Objects inside a group are picked through
        /// the group, so they are left out.
        /// </summary>
        public static void AddFloorPlanCandidate(FloorPlan plan)
        {
            if (plan == null)
            {
                return;
            }
            AddCandidates(plan, plan.groupList);
            AddCandidates(plan, plan.placementList);
            AddCandidates(plan, plan.cornerList);
            AddCandidates(plan, plan.wallList);
            AddCandidates(plan, plan.roomList);
            AddCandidates(plan, plan.routeList);
            AddCandidates(plan, plan.text3DList);
            AddCandidates(plan, plan.wayPointList);
            AddCandidates(plan, plan.heatmapObjList);
            AddCandidates(plan, plan.doorOrWindowList);
            AddCandidates(plan, plan.pipeLineList);
            AddCandidates(plan, plan.leakWaterLineList);
            AddCandidates(plan, plan.lineList);
            AddCandidates(plan, plan.curveLineList);
            AddCandidates(plan, plan.arrowLineList);
            AddCandidates(plan, plan.arrowDataLineList);
            AddCandidates(plan, plan.polygonList);
            AddCandidates(plan, plan.cubePolygonList);
            AddCandidates(plan, plan.longCurvelineList);
            AddCandidates(plan, plan.longlineList);
        }

        private static void AddCandidates<T>(FloorPlan plan, List<T> list) where T : BaseObject
        {
            if (list == null)
            {
                return;
            }
            for (int i = 0; i < list.Count; i++)
            {
                T obj = list[i];
                if (obj == null || obj.ParentObject is PlacementGroup)
                {
                    continue;
                }
                Selector.Instance.AddCandidate(obj);
            }
        }

        private static Canvas wallTextCanvas;

        /// <summary>
        /// The one screen canvas that holds the walls' length labels, made on first use.
        /// </summary>
        public static Canvas GetWallTextCanvas()
        {
            if (wallTextCanvas == null)
            {
                GameObject obj = new GameObject("WallTextCanvas");
                wallTextCanvas = obj.AddComponent<Canvas>();
                wallTextCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
                if (obj.GetComponent<RectTransform>() == null)
                {
                    obj.AddComponent<RectTransform>();
                }
            }
            return wallTextCanvas;
        }

        /// <summary>
        /// The id by which a texture bundle is used as a custom texture: its file name (id and
        /// extension) under CustomTexFolder, e.g. "custom/oak.jpg" for bundle "oak".
        /// </summary>
        public static string GetCustomTexBundleId(string bundleId)
        {
            if (string.IsNullOrEmpty(bundleId))
            {
                return string.Empty;
            }
            string ext = "jpg";
            BundleObj obj = BundleLibrary.Instance.FindBundleObj(bundleId);
            if (obj != null && !string.IsNullOrEmpty(obj.ext))
            {
                ext = obj.ext;
            }
            return CustomTexFolder + bundleId + "." + ext;
        }

        #endregion

        #region Json

        public static Vector3 JsonToVector3(JsonData jsonData)
        {
            return JsonConverter.ParseVector3(jsonData);
        }

        /// <summary>
        /// [r, g, b] or [r, g, b, a] with components from 0 to 1, an object {"r", "g", "b", "a"},
        /// or a string in StringConverter.ParseColor's form. Alpha is 1 when left out.
        /// </summary>
        public static Color JsonToColor(JsonData jsonData)
        {
            if (jsonData == null)
            {
                return Color.white;
            }
            if (jsonData.IsArray)
            {
                return new Color(ToFloat(jsonData[0]), ToFloat(jsonData[1]), ToFloat(jsonData[2]),
                    jsonData.Count > 3 ? ToFloat(jsonData[3]) : 1f);
            }
            if (jsonData.IsObject)
            {
                return new Color(Member(jsonData, "r", 0), Member(jsonData, "g", 0), Member(jsonData, "b", 0),
                    Member(jsonData, "a", 1));
            }
            return StringConverter.ParseColor(jsonData.ToString());
        }

        public static JsonData CreateJsonDataFromVector3(Vector3 v)
        {
            JsonData arr = new JsonData();
            arr.SetJsonType(JsonType.Array);
            arr.Add((double)v.x);
            arr.Add((double)v.y);
            arr.Add((double)v.z);
            return arr;
        }

        /// <summary>
        /// The plain value of a JSON value: bool, int, long, float (for any other number) or
        /// string. Arrays and objects stay JsonData; SetPropertyByPath converts them to the
        /// member's type.
        /// </summary>
        public static object GetValueByJsonData(this JsonData jsonData)
        {
            if (jsonData == null)
            {
                return null;
            }
            if (jsonData.IsBoolean)
            {
                return (bool)jsonData;
            }
            if (jsonData.IsInt)
            {
                return (int)jsonData;
            }
            if (jsonData.IsLong)
            {
                return (long)jsonData;
            }
            if (jsonData.IsDouble)
            {
                return (float)(double)jsonData;
            }
            if (jsonData.IsString)
            {
                return (string)jsonData;
            }
            return jsonData;
        }

        private static float ToFloat(JsonData v)
        {
            if (v.IsDouble)
            {
                return (float)(double)v;
            }
            if (v.IsInt)
            {
                return (int)v;
            }
            if (v.IsLong)
            {
                return (long)v;
            }
            return float.Parse(v.ToString(), CultureInfo.InvariantCulture);
        }

        private static float Member(JsonData obj, string key, float defaultValue)
        {
            return obj.ContainsKey(key) ? ToFloat(obj[key]) : defaultValue;
        }

        #endregion

        #region Types

        private static readonly Dictionary<string, Type> typeBuffer = new Dictionary<string, Type>()
        {
            { "object", typeof(object) },
            { "string", typeof(string) },
            { "bool", typeof(bool) },
            { "int", typeof(int) },
            { "long", typeof(long) },
            { "float", typeof(float) },
            { "double", typeof(double) },
            { "JsonData", typeof(JsonData) },
            { "Vector2", typeof(Vector2) },
            { "Vector3", typeof(Vector3) },
            { "Color", typeof(Color) },
            { "BaseObject", typeof(BaseObject) },
        };

        private static readonly string[] typeNamespaces = new string[] { "Dranonor", "UnityEngine", "LitJson", "System", "System.Collections.Generic" };

        /// <summary>
        /// The type that a name written as in C# source stands for: "string", "Vector3",
        /// "JsonData", "List&lt;BaseObject&gt;", "Dictionary&lt;string,string&gt;". Names are
        /// looked up in the project's and the engine's namespaces and kept once found. Null
        /// when nothing has that name.
        /// </summary>
        public static Type GetTypeBuffer(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            string key = name.Replace(" ", string.Empty);
            Type type;
            lock (typeBuffer)
            {
                if (typeBuffer.TryGetValue(key, out type))
                {
                    return type;
                }
            }
            type = ParseTypeName(key);
            if (type != null)
            {
                lock (typeBuffer)
                {
                    typeBuffer[key] = type;
                }
            }
            return type;
        }

        private static Type ParseTypeName(string name)
        {
            int open = name.IndexOf('<');
            if (open < 0)
            {
                return FindType(name, 0);
            }
            if (!name.EndsWith(">"))
            {
                return null;
            }
            List<string> argNames = SplitTypeArguments(name.Substring(open + 1, name.Length - open - 2));
            Type[] args = new Type[argNames.Count];
            for (int i = 0; i < args.Length; i++)
            {
                args[i] = GetTypeBuffer(argNames[i]);
                if (args[i] == null)
                {
                    return null;
                }
            }
            Type definition = FindType(name.Substring(0, open), args.Length);
            return definition == null ? null : definition.MakeGenericType(args);
        }

        private static List<string> SplitTypeArguments(string s)
        {
            List<string> parts = new List<string>();
            int depth = 0;
            int start = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '<')
                {
                    depth++;
                }
                else if (s[i] == '>')
                {
                    depth--;
                }
                else if (s[i] == ',' && depth == 0)
                {
                    parts.Add(s.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(s.Substring(start));
            return parts;
        }

        private static Type FindType(string name, int arity)
        {
            string metadataName = arity > 0 ? name + "`" + arity : name;
            List<string> candidates = new List<string>();
            if (name.IndexOf('.') >= 0)
            {
                candidates.Add(metadataName);
            }
            for (int i = 0; i < typeNamespaces.Length; i++)
            {
                candidates.Add(typeNamespaces[i] + "." + metadataName);
            }
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int c = 0; c < candidates.Count; c++)
            {
                for (int a = 0; a < assemblies.Length; a++)
                {
                    Type t = assemblies[a].GetType(candidates[c], false);
                    if (t != null)
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        #endregion

        #region Property path

        private const BindingFlags MemberFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;

        /// <summary>
        /// Follows path from target, one '/'-separated step at a time: a key of a dictionary or a
        /// JSON object, an index of a list or a JSON array, or else a property or field of the
        /// object. A key that is not there gives null; a member that is not there throws.
        /// </summary>
        public static object GetPropertyByPath(object target, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return target;
            }
            string[] steps = path.Split('/');
            object current = target;
            for (int i = 0; i < steps.Length; i++)
            {
                if (current == null)
                {
                    throw new NullReferenceException("Util.GetPropertyByPath: \"" + path + "\" meets null before \"" + steps[i] + "\"");
                }
                current = GetStep(current, steps[i]);
            }
            return current;
        }

        /// <summary>
        /// Sets the last step of path, reached as in GetPropertyByPath, to value. A dictionary gets
        /// the key added or replaced. The value is converted to the type of a property or field
        /// (number to number, text to number or vector, JSON to vector, color, list or object).
        /// </summary>
        public static void SetPropertyByPath(object target, string path, object value)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Util.SetPropertyByPath: empty path");
            }
            int last = path.LastIndexOf('/');
            object owner = last < 0 ? target : GetPropertyByPath(target, path.Substring(0, last));
            string step = path.Substring(last + 1);
            if (owner == null)
            {
                throw new NullReferenceException("Util.SetPropertyByPath: \"" + path + "\" meets null before \"" + step + "\"");
            }
            SetStep(owner, step, value);
        }

        private static object GetStep(object owner, string step)
        {
            JsonData json = owner as JsonData;
            if (json != null)
            {
                int index;
                if (json.IsArray && int.TryParse(step, out index))
                {
                    return json[index];
                }
                if (json.IsObject)
                {
                    return json.ContainsKey(step) ? json[step] : null;
                }
            }
            IDictionary dict = owner as IDictionary;
            if (dict != null)
            {
                object key = ConvertValue(step, DictionaryTypes(dict)[0]);
                return dict.Contains(key) ? dict[key] : null;
            }
            IList list = owner as IList;
            if (list != null)
            {
                int index;
                if (int.TryParse(step, out index))
                {
                    return list[index];
                }
            }
            Type type = owner.GetType();
            PropertyInfo prop = FindProperty(type, step);
            if (prop != null)
            {
                if (!prop.CanRead)
                {
                    throw new MemberAccessException("Util.GetPropertyByPath: " + type.Name + "." + step + " can only be written");
                }
                return prop.GetValue(owner, null);
            }
            FieldInfo field = type.GetField(step, MemberFlags);
            if (field != null)
            {
                return field.GetValue(owner);
            }
            throw new MissingMemberException(type.Name, step);
        }

        private static void SetStep(object owner, string step, object value)
        {
            JsonData json = owner as JsonData;
            if (json != null)
            {
                JsonData item = ToJsonData(value);
                int index;
                if (json.IsArray && int.TryParse(step, out index))
                {
                    json[index] = item;
                }
                else
                {
                    json[step] = item;
                }
                return;
            }
            IDictionary dict = owner as IDictionary;
            if (dict != null)
            {
                Type[] kv = DictionaryTypes(dict);
                dict[ConvertValue(step, kv[0])] = ConvertValue(value, kv[1]);
                return;
            }
            IList list = owner as IList;
            if (list != null)
            {
                int index;
                if (int.TryParse(step, out index))
                {
                    list[index] = ConvertValue(value, ListItemType(list));
                    return;
                }
            }
            Type type = owner.GetType();
            PropertyInfo prop = FindProperty(type, step);
            if (prop != null)
            {
                if (!prop.CanWrite)
                {
                    throw new MemberAccessException("Util.SetPropertyByPath: " + type.Name + "." + step + " can only be read");
                }
                prop.SetValue(owner, ConvertValue(value, prop.PropertyType), null);
                return;
            }
            FieldInfo field = type.GetField(step, MemberFlags);
            if (field != null)
            {
                field.SetValue(owner, ConvertValue(value, field.FieldType));
                return;
            }
            throw new MissingMemberException(type.Name, step);
        }

        /// <summary>
        /// The most derived property of that name (a class may hide its base's property with new).
        /// Indexers are skipped.
        /// </summary>
        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo[] props = t.GetProperties(MemberFlags | BindingFlags.DeclaredOnly);
                for (int i = 0; i < props.Length; i++)
                {
                    if (props[i].Name == name && props[i].GetIndexParameters().Length == 0)
                    {
                        return props[i];
                    }
                }
            }
            return null;
        }

        private static Type[] DictionaryTypes(IDictionary dict)
        {
            for (Type t = dict.GetType(); t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericArguments().Length == 2)
                {
                    return t.GetGenericArguments();
                }
            }
            return new Type[] { typeof(object), typeof(object) };
        }

        private static Type ListItemType(IList list)
        {
            Type type = list.GetType();
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericArguments().Length == 1)
                {
                    return t.GetGenericArguments()[0];
                }
            }
            return typeof(object);
        }

        private static JsonData ToJsonData(object value)
        {
            if (value == null)
            {
                return null;
            }
            JsonData json = value as JsonData;
            if (json != null)
            {
                return json;
            }
            if (value is float)
            {
                return new JsonData((double)(float)value);
            }
            if (value is bool || value is int || value is long || value is double || value is string)
            {
                return new JsonData(value);
            }
            if (value is Vector3)
            {
                return CreateJsonDataFromVector3((Vector3)value);
            }
            if (value is Vector2 || value is Color)
            {
                Vector4 v = value is Color ? (Vector4)(Color)value : (Vector4)(Vector2)value;
                int count = value is Color ? 4 : 2;
                JsonData arr = new JsonData();
                arr.SetJsonType(JsonType.Array);
                for (int i = 0; i < count; i++)
                {
                    arr.Add((double)v[i]);
                }
                return arr;
            }
            return JsonMapper.ToObject(JsonMapper.ToJson(value));
        }

        /// <summary>
        /// value as an instance of type, converted where the two differ.
        /// </summary>
        private static object ConvertValue(object value, Type type)
        {
            if (type == null || type == typeof(object))
            {
                return value;
            }
            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                return ConvertValue(value, underlying);
            }

            JsonData json = value as JsonData;
            if (json != null)
            {
                if (type == typeof(Vector3))
                {
                    return JsonToVector3(json);
                }
                if (type == typeof(Vector2))
                {
                    return JsonConverter.ParseVector2(json);
                }
                if (type == typeof(Quaternion))
                {
                    return JsonConverter.ParseQuaternion(json);
                }
                if (type == typeof(Color))
                {
                    return JsonToColor(json);
                }
                if (json.IsArray && (type.IsArray || IsGenericList(type)))
                {
                    return ConvertJsonArray(json, type);
                }
                if (json.IsArray || json.IsObject)
                {
                    return JsonMapper.ToObject(json.ToJson(), type);
                }
                return ConvertValue(json.GetValueByJsonData(), type);
            }

            if (type == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            string text = value as string;
            if (text != null)
            {
                if (type == typeof(Vector3))
                {
                    return StringConverter.ParseVector3(text);
                }
                if (type == typeof(Vector2))
                {
                    return StringConverter.ParseVector2(text);
                }
                if (type == typeof(Color))
                {
                    return StringConverter.ParseColor(text);
                }
                if (type == typeof(Quaternion))
                {
                    return StringConverter.ParseQuaternion(text);
                }
                if (type.IsEnum)
                {
                    return Enum.Parse(type, text, true);
                }
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture));
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
            {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            return value;
        }

        private static bool IsGenericList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        private static object ConvertJsonArray(JsonData json, Type type)
        {
            Type itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
            IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
            for (int i = 0; i < json.Count; i++)
            {
                items.Add(ConvertValue(json[i], itemType));
            }
            if (!type.IsArray)
            {
                return items;
            }
            Array array = Array.CreateInstance(itemType, items.Count);
            items.CopyTo(array, 0);
            return array;
        }

        #endregion
    }
}
