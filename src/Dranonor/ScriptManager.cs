using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Scorpio;
using Scorpio.Exception;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Hosts the Scorpio script engine, the counterpart of JSManager for the "Scropio" script
    /// language: loads script text and files, keeps the script tables attached to game objects as
    /// components, and tracks the objects that scripts create. Script errors go to the log and to
    /// CatchInfoEvent.
    /// </summary>
    public class ScriptManager
    {
        private static ScriptManager instance;

        public static ScriptManager GetInstance()
        {
            if (instance == null)
            {
                instance = new ScriptManager();
            }
            return instance;
        }

        public event Action<string> CatchInfoEvent;
        public event Action<string> PrintInfoEvent;

        /// <summary>
        /// Script files are looked up here, by name plus ".js", unless the name is a URL.
        /// </summary>
        private const string ScriptFolder = "/Scripts/";
        private const string ScriptExtension = ".js";
        private const string DefaultFileName = "Core/default";

        private Scorpio.Script script = new Scorpio.Script();
        private Dictionary<GameObject, Dictionary<string, ScriptTable>> components =
            new Dictionary<GameObject, Dictionary<string, ScriptTable>>();
        private Dictionary<string, BaseObject> objectsBornInScript = new Dictionary<string, BaseObject>();

        public Scorpio.Script GetScript()
        {
            return script;
        }

        private void CatchError(string msg)
        {
            Debug.LogError(msg);
            if (CatchInfoEvent != null)
            {
                CatchInfoEvent(msg);
            }
        }

        private void PrintInfo(string msg)
        {
            Debug.Log(msg);
            if (PrintInfoEvent != null)
            {
                PrintInfoEvent(msg);
            }
        }

        #region Loading
        /// <summary>
        /// Runs script text. An error is reported and stops only this text.
        /// </summary>
        public void LoadString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            try
            {
                script.LoadString(text);
            }
            catch (ScriptException e)
            {
                CatchError(e.Message);
            }
        }

        /// <summary>
        /// Runs a script file of the streaming assets' Scripts folder, named without extension,
        /// for example "Core/viewdebug". A missing file is reported.
        /// </summary>
        public void LoadFile(string name)
        {
            string path = Application.streamingAssetsPath + ScriptFolder + name + ScriptExtension;
            if (!File.Exists(path))
            {
                PrintInfo("Script file not found: " + path);
                return;
            }
            string text;
            try
            {
                text = File.ReadAllText(path);
            }
            catch (Exception e)
            {
                CatchError("Script file unreadable: " + path + ": " + e.Message);
                return;
            }
            LoadString(text);
        }

        /// <summary>
        /// Runs the content of a script file already fetched, for example from a URL: UTF-8 text,
        /// a leading byte order mark skipped.
        /// </summary>
        public void LoadFile(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }
            LoadString(new System.Text.UTF8Encoding(false).GetString(data).TrimStart('\uFEFF'));
        }

        /// <summary>
        /// Runs the predefinitions every script may rely on, the file "Core/default".
        /// </summary>
        public void LoadDefaultFile()
        {
            LoadFile(DefaultFileName);
        }

        /// <summary>
        /// Coroutine that fetches and runs, in order, the script files the page asked for
        /// (UserInfo.loadScript, then UserInfo.loadScriptList). A name that is not a URL is taken
        /// from the streaming assets' Scripts folder. A file that cannot be fetched is reported and
        /// skipped.
        /// </summary>
        public IEnumerator LoadConfigScriptFilesInWeb()
        {
            List<string> files = new List<string>();
            if (!string.IsNullOrEmpty(UserInfo.loadScript))
            {
                files.Add(UserInfo.loadScript);
            }
            files.AddRange(UserInfo.loadScriptList);

            for (int i = 0; i < files.Count; i++)
            {
                string url = ScriptUrl(files[i]);
                WWW www = new WWW(url);
                yield return www;
                if (!string.IsNullOrEmpty(www.error))
                {
                    CatchError("Script file not loaded: " + url + ": " + www.error);
                    continue;
                }
                LoadString(www.text);
            }
        }

        private static string ScriptUrl(string name)
        {
            if (name.StartsWith("http://") || name.StartsWith("https://") || name.StartsWith("file:"))
            {
                return name;
            }
            string path = Application.streamingAssetsPath + ScriptFolder + name;
            if (!path.EndsWith(ScriptExtension))
            {
                path += ScriptExtension;
            }
            if (path.IndexOf("http") == -1)
            {
                path = "file:///" + path;
            }
            return path;
        }
        #endregion

        #region Components
        /// <summary>
        /// Attaches a script table to a game object under a name, replacing one of that name.
        /// </summary>
        public void AddComponent(GameObject go, ScriptTable table, string name)
        {
            if (go == null || table == null)
            {
                return;
            }
            RemoveDestroyed();
            Dictionary<string, ScriptTable> tables;
            if (!components.TryGetValue(go, out tables))
            {
                tables = new Dictionary<string, ScriptTable>();
                components[go] = tables;
            }
            tables[name ?? string.Empty] = table;
        }

        public void DelComponent(GameObject go, string name)
        {
            Dictionary<string, ScriptTable> tables;
            if (go == null || !components.TryGetValue(go, out tables))
            {
                return;
            }
            tables.Remove(name ?? string.Empty);
            if (tables.Count == 0)
            {
                components.Remove(go);
            }
        }

        /// <summary>
        /// Null when the object has no table of that name.
        /// </summary>
        public ScriptTable GetComponent(GameObject go, string name)
        {
            Dictionary<string, ScriptTable> tables;
            ScriptTable table;
            if (go != null && components.TryGetValue(go, out tables) && tables.TryGetValue(name ?? string.Empty, out table))
            {
                return table;
            }
            return null;
        }

        /// <summary>
        /// Drops the tables of game objects that have been destroyed.
        /// </summary>
        private void RemoveDestroyed()
        {
            List<GameObject> dead = null;
            foreach (GameObject go in components.Keys)
            {
                if (go == null)
                {
                    if (dead == null)
                    {
                        dead = new List<GameObject>();
                    }
                    dead.Add(go);
                }
            }
            if (dead != null)
            {
                for (int i = 0; i < dead.Count; i++)
                {
                    components.Remove(dead[i]);
                }
            }
        }
        #endregion

        #region Objects born in script
        /// <summary>
        /// Records an object a script created. The scene data counts as changed, and the floor
        /// holding the object rebuilds the container of its kind.
        /// </summary>
        public void AddObjectBornInScript(BaseObject bo)
        {
            if (bo == null)
            {
                return;
            }
            if (!objectsBornInScript.ContainsKey(bo.ID))
            {
                objectsBornInScript[bo.ID] = bo;
            }
            MarkDirty(bo);
        }

        public void RemoveObjectBornInScript(BaseObject bo)
        {
            if (bo == null)
            {
                return;
            }
            if (bo.ID != null)
            {
                objectsBornInScript.Remove(bo.ID);
            }
            MarkDirty(bo);
        }

        private static void MarkDirty(BaseObject bo)
        {
            if (ObjectManager.Instance != null)
            {
                ObjectManager.Instance.IsObjectDataDirty = true;
            }
            FloorPlan fp = bo.ParentObject as FloorPlan;
            if (fp == null)
            {
                return;
            }
            JSManager.SetContainerDirty(fp, bo.ClsID);
        }
        #endregion
    }
}
