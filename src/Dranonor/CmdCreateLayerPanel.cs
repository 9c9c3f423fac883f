/*
 * Command that adds a LayerPanel component to the GUI root and registers it in PlacemarkManager's
 * panel dictionary under a name. FromJson must run before Execute. It reads the name and the panel
 * config, copies the preset position fields into that config, and can replace presetPos with a
 * Vector3 read from the buffer. Execute does not add a second panel with the same name; it logs an
 * error instead.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using System;

namespace Dranonor
{
    /// <summary>
    /// 命令类：创建图层面板
    /// </summary>
    public class CmdCreateLayerPanel : ObjectCommand
    {
        // 图层配置
        protected JsonData json;
        // 面板名
        protected string name = "defaultLayer";
        // 状态，是否立即加载
        protected bool state = true;
        // 从buffer中获取位置的键值对
        protected KeyValuePair<string, string> posFromBuffer = new KeyValuePair<string, string>(string.Empty, string.Empty);
        public CmdCreateLayerPanel()
        {

        }

        public override void Execute()
        {
            // The name is the dictionary key, so a duplicate is reported here rather than passed
            // to Dictionary.Add, which would throw.
            if (!PlacemarkManager.Instance.LayerPanelDict.ContainsKey(name))
            {
                GameObject ui = GUIManager.Instance.UIRoot;
                // Every panel is attached as a component of the shared UIRoot object, so several
                // panels can live on one GameObject.
                LayerPanel newLayer = ui.AddComponent(typeof(LayerPanel)) as LayerPanel;
                // Build receives the config after FromJson has merged presetPos and
                // turnWhenNegative into it.
                newLayer.Build(json);
                PlacemarkManager.Instance.LayerPanelDict.Add(name, newLayer);
            }
            else
            {
                Debug.LogError("The LayerPanel [" + name + "] already exists!");
            }
        }

        public override void UnExecute()
        {

        }
        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);

            // 解析面板名
            if (jsonData.ContainsKey("name"))
            {
                name = jsonData["name"].ToString();
            }

            if (jsonData.ContainsKey("layerConfig"))
            {
                json = jsonData["layerConfig"];
            }

            // When both keys are present, "config" wins because it is read last.
            if (jsonData.ContainsKey("config"))
            {
                json = jsonData["config"];
            }

            // The extra fields are written into the config object itself, so they only take effect
            // when a config was given.
            if (json != null)
            {
                if (jsonData.ContainsKey("presetPos"))
                {
                    json["presetPos"] = jsonData["presetPos"];
                }
                if (jsonData.ContainsKey("turnWhenNegative"))
                {
                    json["turnWhenNegative"] = jsonData["turnWhenNegative"];
                }

                if (jsonData.ContainsKey("posFromBuffer"))
                {
                    string key = string.Empty;
                    string path = string.Empty;
                    // Only the last enumerated entry is kept, e.g. {"A":"p1","B":"p2"} leaves key
                    // B and path p2.
                    foreach (KeyValuePair<string, JsonData> item in jsonData["posFromBuffer"].Inst_Object)
                    {
                        key = item.Key.ToString();
                        path = item.Value.ToString();
                    }
                    posFromBuffer = new KeyValuePair<string, string>(key, path);

                    // An empty posFromBuffer object leaves the key empty, so the buffer read is
                    // skipped and any presetPos copied above stays.
                    if (posFromBuffer.Key != string.Empty)
                    {
                        // The buffered value must be a boxed Vector3 or the cast fails; it
                        // overrides the presetPos copied from the command JSON.
                        Vector3 posFromBufferValue = (Vector3)GetFromBuffer(posFromBuffer);
                        JsonData presetPosJson = new JsonData();
                        presetPosJson.SetJsonType(JsonType.Array);
                        // The position is stored as a three-element array of doubles, e.g. (1,2,3)
                        // becomes [1.0,2.0,3.0].
                        presetPosJson.Add((double)posFromBufferValue.x);
                        presetPosJson.Add((double)posFromBufferValue.y);
                        presetPosJson.Add((double)posFromBufferValue.z);

                        json["presetPos"] = presetPosJson;
                    }
                }
            }
        }
    }
}
