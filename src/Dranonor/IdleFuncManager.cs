/*
 * Keeps one shared, lazily created table of named callbacks and runs every registered callback
 * each time UpdateIdleFunc is called.
 */
using System;
using System.Collections.Generic;
namespace Dranonor
{
    public class IdleFuncManager
    {
        private static IdleFuncManager instance = null;
        private Dictionary<string, Action> _configLib = new Dictionary<string, Action>();
        public static IdleFuncManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new IdleFuncManager();
                }
                return instance;
            }
        }
        public void RegIdleFunc(string name, Action func)
        { 
            // Registering an existing name replaces its callback instead of adding a second one.
            _configLib[name] = func;
        }
        public void UnregIdleFunc(string name)
        {
            if (_configLib.ContainsKey(name))
            {
                _configLib.Remove(name);
            }
        }
        public bool IsRegIdleFunc(string name)
        {
            return _configLib.ContainsKey(name);
        }
        public void UpdateIdleFunc()
        {
            // Callbacks must not register or unregister names while this loop runs, because
            // changing a Dictionary during enumeration throws InvalidOperationException.
            foreach (var kv in _configLib)
            {
                kv.Value();
            }
        }
    }
}
