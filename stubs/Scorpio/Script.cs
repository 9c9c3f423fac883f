// Stand-in for the Scorpio script engine (Scorpio.Script), with the members the project calls.
// It makes and holds script values (ScriptTable, ScriptArray, ScriptString, ...), which do their
// real work. It has no interpreter: a script given to LoadString is kept, not run.
using System.Collections.Generic;
using System.Reflection;

namespace Scorpio
{
    public class Script
    {
        private readonly List<Assembly> assemblies = new List<Assembly>();
        private readonly List<string> sources = new List<string>();

        /// <summary>Makes the types of an assembly known to scripts.</summary>
        public void PushAssembly(Assembly assembly)
        {
            if (assembly != null && !assemblies.Contains(assembly))
                assemblies.Add(assembly);
        }

        /// <summary>Takes a script's text. It is kept; this stand-in runs no script, and gives null.</summary>
        public ScriptObject LoadString(string buffer)
        {
            sources.Add(buffer);
            return null;
        }

        public ScriptTable CreateTable()
        {
            return new ScriptTable(this);
        }

        public ScriptArray CreateArray()
        {
            return new ScriptArray(this);
        }

        public ScriptString CreateString(string value)
        {
            return new ScriptString(this, value);
        }

        public ScriptNumber CreateDouble(double value)
        {
            return new ScriptNumber(this, value);
        }

        public ScriptBoolean CreateBool(bool value)
        {
            return new ScriptBoolean(this, value);
        }
    }
}
