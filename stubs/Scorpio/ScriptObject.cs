// Stand-in for the Scorpio script engine's values, with the members the project calls: each value
// keeps its data, and tables and arrays hold their entries.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Scorpio
{
    /// <summary>A value of a script.</summary>
    public abstract class ScriptObject
    {
        protected ScriptObject(Script script)
        {
            Script = script;
        }

        /// <summary>The script the value belongs to.</summary>
        public Script Script { get; private set; }

        /// <summary>The value as a .NET object.</summary>
        public abstract object ObjectValue { get; }

        public override string ToString()
        {
            object value = ObjectValue;
            return value == null ? "null" : value.ToString();
        }
    }

    public class ScriptString : ScriptObject
    {
        private readonly string value;

        public ScriptString(Script script, string value) : base(script)
        {
            this.value = value;
        }

        public override object ObjectValue
        {
            get { return value; }
        }
    }

    public class ScriptNumber : ScriptObject
    {
        private readonly double value;

        public ScriptNumber(Script script, double value) : base(script)
        {
            this.value = value;
        }

        public override object ObjectValue
        {
            get { return value; }
        }

        public override string ToString()
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class ScriptBoolean : ScriptObject
    {
        private readonly bool value;

        public ScriptBoolean(Script script, bool value) : base(script)
        {
            this.value = value;
        }

        public override object ObjectValue
        {
            get { return value; }
        }

        public override string ToString()
        {
            return value ? "true" : "false";
        }
    }

    /// <summary>A function of a script: calling it runs its body.</summary>
    public class ScriptFunction : ScriptObject
    {
        private readonly Func<object[], object> body;

        public ScriptFunction(Script script, Func<object[], object> body) : base(script)
        {
            this.body = body;
        }

        public override object ObjectValue
        {
            get { return this; }
        }

        public object Call(params object[] args)
        {
            return body(args);
        }
    }

    /// <summary>A script table: values under keys.</summary>
    public class ScriptTable : ScriptObject
    {
        private readonly Dictionary<object, ScriptObject> entries = new Dictionary<object, ScriptObject>();

        public ScriptTable(Script script) : base(script)
        {
        }

        public override object ObjectValue
        {
            get { return this; }
        }

        public override string ToString()
        {
            return "Table";
        }

        public void SetValue(object key, ScriptObject value)
        {
            if (value == null)
                entries.Remove(key);
            else
                entries[key] = value;
        }

        public Dictionary<object, ScriptObject>.Enumerator GetIterator()
        {
            return entries.GetEnumerator();
        }

        /// <summary>A new table with the same entries; nested tables are cloned too.</summary>
        public ScriptObject Clone()
        {
            ScriptTable copy = new ScriptTable(Script);
            foreach (KeyValuePair<object, ScriptObject> entry in entries)
            {
                ScriptTable inner = entry.Value as ScriptTable;
                copy.entries[entry.Key] = inner != null ? inner.Clone() : entry.Value;
            }
            return copy;
        }
    }

    /// <summary>A script array: values by index.</summary>
    public class ScriptArray : ScriptObject
    {
        private readonly List<ScriptObject> items = new List<ScriptObject>();

        public ScriptArray(Script script) : base(script)
        {
        }

        public override object ObjectValue
        {
            get { return this; }
        }

        public override string ToString()
        {
            return "Array";
        }

        /// <summary>Sets the value at an index; the array grows to it, leaving any gap empty.</summary>
        public void SetValue(int index, ScriptObject value)
        {
            if (index < 0)
                throw new ArgumentOutOfRangeException("index");
            while (items.Count <= index)
                items.Add(null);
            items[index] = value;
        }
    }
}
