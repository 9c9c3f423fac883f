/*
 * A placemark that renders monitoring data into its own UI widgets, following the "showMapping"
 * section of its JSON configuration. On the first _Update, each mapping entry is tagged with its
 * own key as "name" and collected into showMapping, and the data objects are fetched once. Every
 * call then sends each entry, by its "type", to a text, image or progress updater. Each updater
 * first asks checkValueUpdate whether the raw source value changed since the last call, and writes
 * to its widget only when it did. Values come from the base class's getOriginValue and getValue,
 * and progress color bands are parsed once per widget and cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

namespace Dranonor
{
    public class MonitorShower : MonitorShowerBase
    {
        public Placement moniterObj;
        /// <summary>
        /// Data objects keyed by name. They are filled once from GetDataObjects on the first
        /// _Update and passed to every updater.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, System.Object> moniterObjs = new System.Collections.Generic.Dictionary<string, object>();

        public LitJson.JsonData monitorConfig;

        /// <summary>
        /// Null until the first _Update. It holds the same JsonData entries as the config, not
        /// copies.
        /// </summary>
        public List<LitJson.JsonData> showMapping;
        /// <summary>
        /// Widget name to the last raw value string seen by checkValueUpdate.
        /// </summary>
        private Dictionary<string, string> _checkBuffer = new Dictionary<string, string>();

        /// <summary>
        /// Reduces the raw value to a string. Null becomes empty; a string is used as is; bool,
        /// int, float and List&lt;float&gt; use ToString. Any other type also stays empty. Returns
        /// whether the result differs from the stored one, then stores it. On the first call the
        /// stored value is null, so even an empty value counts as changed. The check uses the
        /// unmapped value, so editing a mapping has no visible effect until the source value
        /// changes.
        /// </summary>
        public bool checkValueUpdate(Dictionary<string, System.Object> objs, JsonData config)
        {
            object oroValue = getOriginValue(objs, config);
            string value = string.Empty;
            Type type = null;

            if (oroValue != null)
            {
                type = oroValue.GetType();
            }

            if (oroValue == null)
            {
                value = string.Empty;
            }
            else if (type == Util.GetTypeBuffer("string"))
            {
                value = (string)oroValue;
            }
            else if (type == Util.GetTypeBuffer("bool"))
            {
                value = oroValue.ToString();
            }
            else if (type == Util.GetTypeBuffer("int"))
            {
                value = oroValue.ToString();
            }
            else if (type == Util.GetTypeBuffer("float"))
            {
                value = oroValue.ToString();
            }
            else if (type == Util.GetTypeBuffer("List<float>"))
            {
                value = oroValue.ToString();
            }


            string srcValue;
            // "name" is present because _Update copies each mapping key into its entry.
            _checkBuffer.TryGetValue((string)config["name"], out srcValue);
            bool b = (srcValue != value);
            _checkBuffer[(string)config["name"]] = value;

            return b;
        }
        /// <summary>
        /// The text comes from the mapped value. It can be a plain string or a JsonData string. It
        /// can also be a JsonData object, whose "text" is used, or the raw origin value when "text"
        /// is absent. Other types leave the text empty.
        /// </summary>
        public void updateText(Dictionary<string, System.Object> objs, JsonData config)
        {
            if (!checkValueUpdate(objs, config))
            {
                return;
            }

             string name = (string)config["name"];
            System.Object valueobj = getValue(objs, config);
            string text = string.Empty;
            Color color = Color.white;
            bool changeColor = false;

            if (valueobj == null)
            {
                text = string.Empty;
            }
            else if (valueobj.GetType() == Util.GetTypeBuffer("string"))
            {
                text = (string)valueobj;
            }
            else if (valueobj.GetType() == Util.GetTypeBuffer("JsonData"))
            {
                JsonData jd = (JsonData)valueobj;
                if (jd.IsString)
                {
                    text = (string)jd;
                }
                else if (jd.IsObject)
                {
                    if (jd.ContainsKey("text"))
                    {
                        text = (string)jd["text"];
                    }
                    else
                    {
                        System.Object originobj = getOriginValue(objs, config);
                        text = (string)originobj;
                    }
                    // "fontColor" is [r,g,b] or [r,g,b,a] in the 0-1 range. Alpha stays 1 from
                    // Color.white when omitted, so [1,0,0] gives opaque red.
                    if (jd.ContainsKey("fontColor"))
                    {
                        JsonData colorData = jd["fontColor"];
                        color.r = float.Parse(colorData[0].ToString());
                        color.g = float.Parse(colorData[1].ToString());
                        color.b = float.Parse(colorData[2].ToString());
                        if (colorData.Count > 3)
                            color.a = float.Parse(colorData[3].ToString());
                        changeColor = true;
                    }
                }
            }

            // A missing widget is only logged. The check buffer has already stored the value, so
            // the widget is not tried again until the value changes.
            WidgetText t = GetText(name);
            if (t != null)
            {
                (t as WidgetText).text = text;
                if (changeColor)
                {
                    (t as WidgetText).color = color;
                }
            }
            else
            {
                Debug.Log("没有找到Text控件[" + name + "]");
            }
        }
        /// <summary>
        /// Works like updateText, but reads the keys "image" and "color" to produce an image URL
        /// and tint.
        /// </summary>
        public void updateImage(Dictionary<string, System.Object> objs, JsonData config)
        {
            if (!checkValueUpdate(objs, config))
            {
                return;
            }

            string name = (string)config["name"];
            System.Object valueobj = getValue(objs, config);
            string imageUrl = string.Empty;
            Color color = Color.white;
            bool changeColor = false;

            if (valueobj == null)
            {
                imageUrl = string.Empty;
            }
            else if (valueobj.GetType() == Util.GetTypeBuffer("string"))
            {
                imageUrl = (string)valueobj;
            }
            else if (valueobj.GetType() == Util.GetTypeBuffer("JsonData"))
            {
                JsonData jd = (JsonData)valueobj;
                if (jd.IsString)
                {
                    imageUrl = (string)jd;
                }
                else if (jd.IsObject)
                {
                    if (jd.ContainsKey("image"))
                    {
                        imageUrl = (string)jd["image"];
                    }
                    else
                    {
                        System.Object originobj = getOriginValue(objs, config);
                        imageUrl = (string)originobj;
                    }
                    if (jd.ContainsKey("color"))
                    {
                        JsonData colorData = jd["color"];
                        color.r = float.Parse(colorData[0].ToString());
                        color.g = float.Parse(colorData[1].ToString());
                        color.b = float.Parse(colorData[2].ToString());
                        if (colorData.Count > 3)
                            color.a = float.Parse(colorData[3].ToString());
                        changeColor = true;
                    }
                }
            }

            WidgetImage t = GetImage(name);
            if (t != null)
            {
                // The URL is assigned only when it differs, so an unchanged URL is not set again.
                if ((t as WidgetImage).ExternalImage != imageUrl)
                {
                    (t as WidgetImage).ExternalImage = imageUrl;
                }
                if (changeColor)
                {
                    (t as WidgetImage).color = color;
                }
            }
            else
            {
                Debug.Log("没有找到Image控件[" + name + "]");
            }
        }
        /// <summary>
        /// Per widget name, a (fraction threshold, color) list built from "styleConfig" and sorted
        /// ascending. It is built once, so later edits to an already-seen widget's styleConfig are
        /// not picked up.
        /// </summary>
        private Dictionary<string, List<KeyValuePair<float, Color>>> _progressBarColorConfig = new Dictionary<string, List<KeyValuePair<float, Color>>>();
        /// <summary>
        /// Normalizes the value as (val-min)/(max-min) and clamps it to the range 0.0001 to 1. It
        /// then sets the widget to the rounded percentage. For example, min 0, max 200 and value 50
        /// give 0.25, shown as 25. A value at or below min gives 0.0001, which rounds to 0. A null
        /// value is treated as "0".
        /// </summary>
        public void updateProgressBar(Dictionary<string, System.Object> objs, JsonData config)
        {
            if (!checkValueUpdate(objs, config))
            {
                return;
            }

            string name = (string)config["name"];
            string valueStr = "";

            valueStr = (string)getValue(objs, config);
            if (valueStr == null)
            {
                valueStr = "0";
            }
            float val = float.Parse(valueStr.ToString());
            float min = float.Parse(config["min"].ToString());
            float max = float.Parse(config["max"].ToString());

            float val_c = (val - min) / (max - min);
            if (val_c <= 0)
            {
                val_c = 0.0001f;
            }
            if (val_c > 1)
            {
                val_c = 1;
            }

            WidgetProgress t = GetProgress(name);
            (t as WidgetProgress).SetValue((int)Math.Round(val_c * 100));

            // styleConfig keys are compared against the normalized fraction, not the raw value.
            // With {"0.5":green,"1":red}, a fraction of 0.25 picks green and 0.8 picks red.
            if (config.ContainsKey("styleConfig"))
            {
                List<KeyValuePair<float, Color>> ps;
                if (!_progressBarColorConfig.ContainsKey(name))
                {
                    ps = new List<KeyValuePair<float, UnityEngine.Color>>();
                    JsonData jd = config["styleConfig"];
                    foreach (KeyValuePair<string, JsonData> pair in jd.Inst_Object)
                    {
                        Color c = Color.white;
                        c.r = float.Parse(pair.Value[0].ToString());
                        c.g = float.Parse(pair.Value[1].ToString());
                        c.b = float.Parse(pair.Value[2].ToString());
                        if (pair.Value.Count > 3)
                            c.a = float.Parse(pair.Value[3].ToString());

                        ps.Add(new KeyValuePair<float, UnityEngine.Color>(float.Parse(pair.Key), c));
                    }
                    ps.Sort(
                        delegate (KeyValuePair<float, UnityEngine.Color> a, KeyValuePair<float, UnityEngine.Color> b)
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
                    _progressBarColorConfig[name] = ps;
                }

                ps = _progressBarColorConfig[name];
                // Falls back to the highest band when the fraction exceeds every key.
                int idx = ps.Count - 1;
                for (int i = 0; i < ps.Count; i++)
                {
                    if (val_c <= ps[i].Key)
                    {
                        idx = i;
                        break;
                    }
                }
                Color c_ = ps[idx].Value;
                (t as WidgetProgress).SetColor(c_);
            }
        }

        public override void _Update()
        {
            if (showMapping == null)
            {
                // Writes the names into the config entries themselves. This means setWidgetConfig
                // edits reach the same objects that showMapping holds.
                JsonData d = jsonDataRoot["showMapping"];
                showMapping = new List<JsonData>();
                System.Collections.Generic.IDictionary<string, JsonData> a = d.Inst_Object;
                foreach (KeyValuePair<string, JsonData> pair in a)
                {
                    d[pair.Key]["name"] = pair.Key;
                    showMapping.Add(d[pair.Key]);
                }
                moniterObjs = GetDataObjects();
            }

            for (int i = 0; i < showMapping.Count; i++)
            {
                JsonData jd = showMapping[i];
                string t = (string)jd["type"];

                // The three progress types all share updateProgressBar, and unknown types are
                // skipped. The base update runs after every widget is refreshed.
                if (t == "text")
                {
                    updateText(moniterObjs, jd);
                }
                else if (t == "image")
                {
                    updateImage(moniterObjs, jd);
                }
                else if (t == "progressBar")
                {
                    updateProgressBar(moniterObjs, jd);
                }
                else if (t == "progressPie")
                {
                    updateProgressBar(moniterObjs, jd);
                }
                else if (t == "progressRing")
                {
                    updateProgressBar(moniterObjs, jd);
                }
            }

            base._Update();
        }
    }
}
