/*
 * Base placemark that resolves widget values from "showMapping" entries. The "getMethod" key
 * chooses the source. "objectProperty" reads a property path from a data object.
 * "objectPropertyMapping" reads the same way, then maps the result through an exact-key or
 * numeric-range table. "presetValue" returns a fixed value from the config. getOriginValue returns
 * the unmapped value, while getValue returns the mapped one, and range tables are parsed once per
 * name and cached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

namespace Dranonor
{
    public class MonitorShowerBase : Placemark
    {
        public MonitorShowerBase() { }
        /// <summary>
        /// Returns false when no mapping entry has that name; otherwise it sets the key in place.
        /// Cached range tables and color bands for that name are not rebuilt.
        /// </summary>
        public bool setWidgetConfig(string name, string key, LitJson.JsonData config)
        {
            LitJson.JsonData d = jsonDataRoot["showMapping"];
            if (!d.ContainsKey(name))
            {
                return false;
            }
            d[name][key] = config;
            return true;
        }

        /// <summary>
        /// The first path segment selects a data object when it is a key in objs; otherwise the
        /// "_host_" object is used, or null if there is none. With objs {pump, _host_},
        /// "pump/speed" resolves to pump and "speed" resolves to _host_.
        /// </summary>
        private System.Object _getDataObj(Dictionary<string, System.Object> objs, string path)
        {
            path = path.Replace("\\", "/");
            string[] keys = path.Split('/');
            if (objs.ContainsKey(keys[0]))
            {
                return objs[keys[0]];
            }
            if (objs.ContainsKey("_host_"))
            {
                return objs["_host_"];
            }
            return null;
        }

        /// <summary>
        /// Drops the first segment only when it named a data object, so "pump/speed/max" becomes
        /// "speed/max". Otherwise the whole path is kept for the "_host_" fallback.
        /// </summary>
        private string _getPropertyPath(Dictionary<string, System.Object> objs, string path)
        {
            path = path.Replace("\\", "/");
            string[] keys = path.Split('/');
            if (objs.ContainsKey(keys[0]))
            {
                string newPath = string.Empty;
                for (int i = 1; i < keys.Length; i++)
                {
                    if (i != 1)
                    {
                        newPath += "/";
                    }
                    newPath += keys[i];
                }
                return newPath;
            }
            return path;
        }

        /// <summary>
        /// Both property methods read the value without mapping, and a missing or unknown getMethod
        /// gives null. JsonData results are unwrapped with GetValueByJsonData, so checkValueUpdate
        /// sees plain types.
        /// </summary>
        public System.Object getOriginValue(Dictionary<string, System.Object> objs, JsonData config)
        {
            if (!config.ContainsKey("getMethod"))
            {
                return null;
            }

            string getMethod = (string)config["getMethod"];

            System.Object obj = null;
            if (getMethod == "objectProperty")
            {
                string path = (string)config["propertyPath"];
                System.Object ob = _getDataObj(objs, path);
                string p = _getPropertyPath(objs, path);
                obj = Util.GetPropertyByPath(ob, p);
            }
            else if (getMethod == "objectPropertyMapping")
            {
                string path = (string)config["propertyPath"];
                System.Object ob = _getDataObj(objs, path);
                string p = _getPropertyPath(objs, path);
                obj = Util.GetPropertyByPath(ob, p);
            }
            else if (getMethod == "presetValue")
            {
                obj = config["presetValue"];
            }
            if (obj == null)
            {
                return null;
            }

            if (obj.GetType() == Util.GetTypeBuffer("JsonData"))
            {
                JsonData jd = (JsonData)obj;
                obj = jd.GetValueByJsonData();
            }

            return obj;
        }

        /// <summary>
        /// Name to sorted range list, or null when the table has a non-numeric key. A null entry is
        /// cached as well, so the table is parsed only once.
        /// </summary>
        private Dictionary<string, List<KeyValuePair<float, System.Object>>> _propertyMappingConfig = new Dictionary<string, List<KeyValuePair<float, System.Object>>>();
        public System.Object getValue(Dictionary<string, System.Object> objs, JsonData config)
        {
            if (!config.ContainsKey("getMethod"))
            {
                return null;
            }

            string getMethod = (string)config["getMethod"];
            string name = (string)config["name"];

            if (getMethod == "objectProperty")
            {
                string path = (string)config["propertyPath"];
                System.Object ob = _getDataObj(objs, path);
                string p = _getPropertyPath(objs, path);
                return Util.GetPropertyByPath(ob, p);
            }
            else if (getMethod == "objectPropertyMapping")
            {
                string path = (string)config["propertyPath"];
                System.Object ob = _getDataObj(objs, path);
                string p = _getPropertyPath(objs, path);
                object property = Util.GetPropertyByPath(ob, p);
                if (property == null)
                {
                    // A missing property maps to "_default_" if the table has one, otherwise to
                    // null.
                    if (config["objectPropertyMapping"].ContainsKey("_default_"))
                    {
                        return config["objectPropertyMapping"]["_default_"];
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    string v = (string)property;
                    // An exact key match wins before any range lookup.
                    if (config["objectPropertyMapping"].ContainsKey(v))
                    {
                        return config["objectPropertyMapping"][v];
                    }

                    // 范围式MAP
                    List<KeyValuePair<float, System.Object>> ps = null;
                    // A table qualifies as a range map only if every key parses as a float. A
                    // table containing "_default_" therefore never does range lookup.
                    if (!_propertyMappingConfig.ContainsKey(name))
                    {
                        ps = new List<KeyValuePair<float, System.Object>>();
                        JsonData jd = config["objectPropertyMapping"];
                        foreach (KeyValuePair<string, JsonData> pair in jd.Inst_Object)
                        {
                            float parsedKey;
                            bool isf = float.TryParse(pair.Key, out parsedKey);
                            if (isf == false)
                            {
                                ps = null;
                                break;
                            }
                            ps.Add(new KeyValuePair<float, System.Object>(parsedKey, pair.Value));
                        }
                        if (ps != null)
                        {
                            ps.Sort(
                                delegate (KeyValuePair<float, System.Object> a, KeyValuePair<float, System.Object> b)
                                {
                                    if (a.Key > b.Key)
                                    {
                                        return 1;
                                    }
                                    else
                                    {
                                        return -1;
                                    }
                                }
                            );
                        }
                        _propertyMappingConfig[name] = ps;
                    }

                    ps = _propertyMappingConfig[name];
                    
                    if (ps != null)
                    {
                        // Picks the first bound at or above val, else the last entry. With keys 10
                        // and 20, "15" maps to 20's entry and so does "25".
                        int idx = ps.Count - 1;
                        float val = float.Parse(v);
                        for (int i = 0; i < ps.Count; i++)
                        {
                            if (val <= ps[i].Key)
                            {
                                idx = i;
                                break;
                            }
                        }
                        return ps[idx].Value;
                    }

                    // When the table is not a range map and the value has no exact key,
                    // "_default_" is used if present.
                    if (config["objectPropertyMapping"].ContainsKey("_default_"))
                    {
                        return config["objectPropertyMapping"]["_default_"];
                    }
                }
            }
            else if (getMethod == "presetValue")
            {
                return config["presetValue"];
            }

            return null;
        }
    }
}
