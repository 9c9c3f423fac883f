/*
 * Runs named callbacks after an interval, either once or repeatedly, through one shared, lazily
 * created instance. Four dictionaries keyed by the same name hold the callback, interval, loop
 * flag and CTimer, and they are added to and removed from together. UpdateTimerFunc must be called
 * regularly to test each timer, fire the callbacks that are due and drop finished one-shot
 * entries.
 */
using System.Collections.Generic;
using System;

using UnityEngine;
namespace Dranonor
{
    public class TimerFuncManager
    {
        private static TimerFuncManager instance = null;

        /// <summary>
        /// Holds names registered since the current update started; it is cleared at the top of
        /// UpdateTimerFunc and keeps a re-registered one-shot name from being removed in that same
        /// update.
        /// </summary>
        private Dictionary<string, bool> _delTmp = new Dictionary<string, bool>();
        private Dictionary<string, Action> _configLib = new Dictionary<string, Action>();
        private Dictionary<string, float> _timeLib = new Dictionary<string, float>();
        private Dictionary<string, CTimer> _timerLib = new Dictionary<string, CTimer>();
        private Dictionary<string, bool> _loopLib = new Dictionary<string, bool>();

        /// <summary>
        /// Holds the non-looping names that fired during an update; they are removed at the end of
        /// that update and the list is then emptied.
        /// </summary>
        private List<string> delList = new List<string>();
        public static TimerFuncManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TimerFuncManager();
                }
                return instance;
            }
        }

        public void RegTimerFunc(string name, float time, Action func, bool loop)
        {
            _configLib[name] = func;
            _timeLib[name] = time;
            _loopLib[name] = loop;

            // Re-registering a name replaces its timer with a newly started CTimer.
            _timerLib[name] = new CTimer();
            _timerLib[name].start();
            _delTmp[name] = true;
        }

        public void UnregTimerFunc(string name)
        {
            if(_configLib.ContainsKey(name))
            {
                _configLib.Remove(name);
                _timeLib.Remove(name);
                _loopLib.Remove(name);
                _timerLib.Remove(name);
            }
        }

        public bool IsRegTimerFunc(string name)
        {
            return _configLib.ContainsKey(name);
        }

        public void UpdateTimerFunc()
        {
            _delTmp.Clear();
            // Keys are copied first so callbacks may register or unregister names without breaking
            // enumeration; names added during this pass wait until the next call.
            List<string> tempName = new List<string>(_configLib.Count);
            foreach (var key in _configLib.Keys)
            {
                tempName.Add(key);
            }
            for (int i = 0; i < tempName.Count; i++)
            {
                string key = tempName[i];
                // An earlier callback in this pass may have unregistered this name.
                if (!_configLib.ContainsKey(key))
                {
                    continue;
                }
                if (_timerLib[key].jumpTime(_timeLib[key]))
                {
                    _configLib[key]();
                    // The callback may have unregistered itself, in which case there is no timer
                    // left to reset.
                    if (!_configLib.ContainsKey(key))
                    {
                        continue;
                    }
                    _timerLib[key].reset();
                    _timerLib[key].start();
                    // One-shot entries are only queued here; they are removed after the pass.
                    if (!_loopLib[key])
                    {
                        delList.Add(key);
                    }
                }
            }
            for (int i = 0; i < delList.Count; i++)
            {
                // For example, a one-shot "a" whose callback calls RegTimerFunc("a", ...) is in
                // _delTmp, so the new registration survives instead of being deleted.
                if (_delTmp.ContainsKey(delList[i]))
                {
                    continue;
                }
                this.UnregTimerFunc(delList[i]);
            }
            if (delList.Count != 0)
            {
                delList.Clear();
            }
        }

        public void UnregTimerFuncAll()
        {
            if (_configLib.Count == 0)
            {
                return;
            }
            _configLib.Clear();
            _timeLib.Clear();
            _loopLib.Clear();
            _timerLib.Clear();
            _delTmp.Clear();
        }
        // 去掉json字串开始处的UTF-8头
        public static string RemoveBOM(string data)
        {
            // Null and empty input are returned unchanged.
            if (string.IsNullOrEmpty(data))
            {
                return data;
            }

            if (data.StartsWith("\uFEFF"))
            {
                return data.Substring(1);
            }

            return data;
        }

        public void  SetupItemInfoPush()
        {

        }
    }
}
