/*
 * Undoable command that swaps a Text3D's parameter set between an old map and a new map and then
 * rebuilds the text. Execute applies the new map and UnExecute applies the old one, each looking
 * the text up by id in ObjectManager. ToJson and FromJson round-trip the command as an object with
 * cmd, id, oParam and nParam. Each parameter map is stored under short keys for four known
 * parameters: font size, color, text content and suspend.
 */
using System;
using System.Collections.Generic;
using Dranonor;
using UnityEngine;
using LitJson;

namespace GallaTo
{
    class CmdChangeTextParam : Dranonor.BaseCommand
    {
        /// <summary>
        /// Creates empty maps because FromJson calls Clear and Add on them, so they must exist
        /// before it runs.
        /// </summary>
        public CmdChangeTextParam()
        {
            mOldParamMap = new Dictionary<string, object>();
            mNewParamMap = new Dictionary<string, object>();
        }

        /// <summary>
        /// Keeps references to the given maps without copying them, and only after a Text3D with
        /// this id is found. Otherwise it logs an error naming the id and sets no fields.
        /// </summary>
        public CmdChangeTextParam(string textID, Dictionary<string, object> oldMap,
                                  Dictionary<string, object> newMap)
        {
            var text = ObjectManager.Instance.FindObject<Text3D>(textID);
            if (text != null)
            {
                this.mOldParamMap = oldMap;
                id = textID;
                this.mNewParamMap = newMap;
            }
            else
                Debug.LogError("找不到" + textID + "的3DText,无法修改!");
        }

        public static string CmdName = "ChangeTextParam";

        /// <summary>
        /// Looks the text up by id on each call instead of holding a reference, so it acts on
        /// whichever Text3D holds that id now. Build runs after SetParamInfo, once the map is
        /// applied.
        /// </summary>
        public override void Execute()
        {
            var text = ObjectManager.Instance.FindObject<Text3D>(id);
            text.SetParamInfo(mNewParamMap);
            text.Build();
        }

        /// <summary>
        /// Mirrors Execute with the old map, which comes either from oldMap or from oParam.
        /// </summary>
        public override void UnExecute()
        {
            var text = ObjectManager.Instance.FindObject<Text3D>(id);
            text.SetParamInfo(mOldParamMap);
            text.Build();
        }

        public override string ToJson()
        {
            LitJson.JsonWriter writer = new LitJson.JsonWriter();
            {
                writer.WriteObjectStart();
                
                writer.WritePropertyName("cmd");
                writer.Write(CmdName);

                writer.WritePropertyName("id");
                writer.Write(id);

                // Only the four known keys are written, so any other key in the map is lost on a
                // round trip. Font size, text and suspend go out through ToString, so a font size
                // of 24 is written as the string "24".
                writer.WritePropertyName("oParam");
                {
                    writer.WriteObjectStart();
                    foreach (string key in mOldParamMap.Keys)
                    {
                        if(key.Equals(Text3D.FONTSIZE))
                        {
                            writer.WritePropertyName("fontsize");
                            writer.Write(mOldParamMap[key].ToString());
                        }else if (key.Equals(Text3D.COLOR))
                        {
                            writer.WritePropertyName("col");
                            // The cast unboxes, so the COLOR entry must hold a boxed
                            // UnityEngine.Color or it throws InvalidCastException.
                            writer.Write(StringConverter.ToString((UnityEngine.Color)mOldParamMap[key]));
                        }else if (key.Equals(Text3D.TEXT))
                        {
                            writer.WritePropertyName("cont");
                            writer.Write(mOldParamMap[key].ToString());
                        }else if (key.Equals(Text3D.SUSPEND))
                        {
                            writer.WritePropertyName("susp");
                            writer.Write(mOldParamMap[key].ToString());
                        }
                    }
                    writer.WriteObjectEnd();
                }

                writer.WritePropertyName("nParam");
                {
                    writer.WriteObjectStart();
                    foreach (string key in mNewParamMap.Keys)
                    {
                        if (key.Equals(Text3D.FONTSIZE))
                        {
                            writer.WritePropertyName("fontsize");
                            writer.Write(mNewParamMap[key].ToString());
                        }else if (key.Equals(Text3D.COLOR))
                        {
                            writer.WritePropertyName("col");
                            writer.Write(StringConverter.ToString((UnityEngine.Color)mNewParamMap[key]));
                        }
                        else if (key.Equals(Text3D.TEXT))
                        {
                            writer.WritePropertyName("cont");
                            writer.Write(mNewParamMap[key].ToString());
                        }
                        else if (key.Equals(Text3D.SUSPEND))
                        {
                            writer.WritePropertyName("susp");
                            writer.Write(mNewParamMap[key].ToString());
                        }
                    }
                    writer.WriteObjectEnd();
                }
                
                writer.WriteObjectEnd();
            }
            
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            // Clearing first lets an instance be filled again, since Dictionary.Add throws on a
            // key that is already present.
            mOldParamMap.Clear();
            mNewParamMap.Clear();
            // id, oParam and nParam are read without checks. Each parameter inside oParam and
            // nParam is optional and is left out of the map when absent.
            id = jsonData["id"].ToString();
            var oParam = jsonData["oParam"];
            if (oParam.ContainsKey("fontsize"))
            {
                // Font size comes back as an int, so "24" becomes 24. The value must be integer
                // text, or int.Parse throws FormatException.
                mOldParamMap.Add(Text3D.FONTSIZE, int.Parse(oParam["fontsize"].ToString()));
            }
            if (oParam.ContainsKey("col"))
            {
                mOldParamMap.Add(Text3D.COLOR, StringConverter.ParseColor(oParam["col"].ToString()));
            }
            if (oParam.ContainsKey("cont"))
            {
                mOldParamMap.Add(Text3D.TEXT, oParam["cont"].ToString());
            }
            if (oParam.ContainsKey("susp"))
            {
                // Suspend comes back as a string, whatever type it had before ToJson called
                // ToString on it.
                mOldParamMap.Add(Text3D.SUSPEND, oParam["susp"].ToString());
            }
            var nParam = jsonData["nParam"];
            if (nParam.ContainsKey("fontsize"))
            {
                mNewParamMap.Add(Text3D.FONTSIZE, int.Parse(nParam["fontsize"].ToString()));
            }
            if (nParam.ContainsKey("col"))
            {
                mNewParamMap.Add(Text3D.COLOR, StringConverter.ParseColor(nParam["col"].ToString()));
            }
            if (nParam.ContainsKey("cont"))
            {
                mNewParamMap.Add(Text3D.TEXT, nParam["cont"].ToString());
            }
            if (nParam.ContainsKey("susp"))
            {
                mNewParamMap.Add(Text3D.SUSPEND, nParam["susp"].ToString());
            }
        }


        private Dictionary<string, object> mOldParamMap;//旧的参数map
        private Dictionary<string, object> mNewParamMap;//新的参数map

        private string id;//目标text的ID
    }
}
