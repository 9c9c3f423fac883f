using System;
using System.Collections.Generic;

namespace Dranonor
{
    /// <summary>
    /// A registry of values addressed by a path ("Event/handler") and a condition. The condition is
    /// the object a value belongs to; values registered under "_default_" (or a null condition)
    /// apply to every object. With UseNamePath the path segments form a tree, so reading a path
    /// that has children gives a dictionary of child name to value; without it the whole path is
    /// one key. CoverExisted decides whether registering an existing path replaces its value.
    /// </summary>
    public class ConfigManager
    {
        public const string DefaultCondition = "_default_";

        /// <summary>
        /// One level of the tree. A node can hold a value and children at the same time.
        /// </summary>
        private class Node
        {
            public object value;
            public bool hasValue;
            public Dictionary<string, Node> children = new Dictionary<string, Node>();
        }

        private string name;
        private Dictionary<object, Node> roots = new Dictionary<object, Node>();

        public bool CoverExisted = false;
        public bool UseNamePath = false;

        public ConfigManager(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Splits on '/' and '\', dropping empty segments, so "A//b/" gives ["A", "b"].
        /// </summary>
        public static string[] ParsePath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return new string[0];
            }
            return path.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static object ConditionKey(object condition)
        {
            return condition == null ? DefaultCondition : condition;
        }

        private string[] Segments(string path)
        {
            if (UseNamePath)
            {
                return ParsePath(path);
            }
            return new string[] { path == null ? string.Empty : path };
        }

        private Node FindNode(object condition, string path, bool create)
        {
            object key = ConditionKey(condition);
            Node node;
            if (!roots.TryGetValue(key, out node))
            {
                if (!create)
                {
                    return null;
                }
                node = new Node();
                roots[key] = node;
            }

            string[] segments = Segments(path);
            for (int i = 0; i < segments.Length; i++)
            {
                Node child;
                if (!node.children.TryGetValue(segments[i], out child))
                {
                    if (!create)
                    {
                        return null;
                    }
                    child = new Node();
                    node.children[segments[i]] = child;
                }
                node = child;
            }
            return node;
        }

        /// <summary>
        /// Stores value at path for the condition and returns the value the path now holds, which
        /// is the old one when CoverExisted is off and the path was already set.
        /// </summary>
        public object RegConfig(object condition, string path, object value)
        {
            Node node = FindNode(condition, path, true);
            if (node.hasValue && !CoverExisted)
            {
                return node.value;
            }
            node.value = value;
            node.hasValue = true;
            return value;
        }

        /// <summary>
        /// Removes the value and everything below path for the condition. Empty branches are
        /// pruned so later lookups of the parent no longer list them.
        /// </summary>
        public void UnregConfig(object condition, string path)
        {
            object key = ConditionKey(condition);
            Node root;
            if (!roots.TryGetValue(key, out root))
            {
                return;
            }
            string[] segments = Segments(path);
            if (segments.Length == 0)
            {
                roots.Remove(key);
                return;
            }

            List<Node> trail = new List<Node>();
            Node node = root;
            trail.Add(node);
            for (int i = 0; i < segments.Length; i++)
            {
                if (!node.children.TryGetValue(segments[i], out node))
                {
                    return;
                }
                trail.Add(node);
            }

            trail[trail.Count - 2].children.Remove(segments[segments.Length - 1]);
            for (int i = trail.Count - 2; i > 0; i--)
            {
                Node n = trail[i];
                if (n.hasValue || n.children.Count > 0)
                {
                    break;
                }
                trail[i - 1].children.Remove(segments[i - 1]);
            }
            if (root.children.Count == 0 && !root.hasValue)
            {
                roots.Remove(key);
            }
        }

        public object GetConfig(object condition, string path)
        {
            return GetConfig(condition, path, false);
        }

        /// <summary>
        /// Looks the path up for the condition itself and, unless ignoreDefault, for "_default_".
        /// A leaf gives its value, the object's own entry first. A branch gives a new dictionary of
        /// child name to child value that merges both, the object's own entries winning. Null when
        /// nothing is found.
        /// </summary>
        public object GetConfig(object condition, string path, bool ignoreDefault)
        {
            object key = ConditionKey(condition);
            Node own = FindNode(key, path, false);
            Node def = null;
            if (!ignoreDefault && !DefaultCondition.Equals(key))
            {
                def = FindNode(DefaultCondition, path, false);
            }

            if (own == null && def == null)
            {
                return null;
            }

            bool ownBranch = own != null && own.children.Count > 0;
            bool defBranch = def != null && def.children.Count > 0;
            if (!ownBranch && !defBranch)
            {
                if (own != null && own.hasValue)
                {
                    return own.value;
                }
                if (def != null && def.hasValue)
                {
                    return def.value;
                }
                return null;
            }

            Dictionary<string, object> result = new Dictionary<string, object>();
            if (def != null)
            {
                CollectChildren(def, result);
            }
            if (own != null)
            {
                CollectChildren(own, result);
            }
            return result;
        }

        private static void CollectChildren(Node node, Dictionary<string, object> result)
        {
            foreach (KeyValuePair<string, Node> pair in node.children)
            {
                object value = NodeValue(pair.Value);
                if (value != null)
                {
                    result[pair.Key] = value;
                }
            }
        }

        private static object NodeValue(Node node)
        {
            if (node.children.Count == 0)
            {
                return node.hasValue ? node.value : null;
            }
            Dictionary<string, object> dict = new Dictionary<string, object>();
            CollectChildren(node, dict);
            return dict;
        }
    }
}
