using System.Collections.Generic;
using UnityEngine;
using LitJson;
using Dranonor;

namespace GLTFExport.Json
{
    /// <summary>
    /// One node of the export tree read from a saved scene. LoadJson reads the saved fields,
    /// Build derives the world position from the parent, and SaveJson writes the export fields
    /// into a JSON object the caller has already opened.
    /// </summary>
    public class BaseObject
    {
        private static string PROP_CLSID = "_TYPE_";

        public string ID;
        public int CLS_ID = -1;
        public string Name;
        public string UserID;
        public BaseObject ParentObject;

        /// <summary>
        /// Position relative to the parent, as loaded from "pos".
        /// </summary>
        public Vector3 Position = Vector3.zero;

        /// <summary>
        /// Set by Build: the parent's world position plus Position.
        /// </summary>
        public Vector3 WorldPosition = Vector3.zero;

        protected string clsid;
        protected Dictionary<string, string> properties = new Dictionary<string, string>();
        protected List<BaseObject> children = new List<BaseObject>();

        public BaseObject()
        {
        }

        public virtual void AddChild(BaseObject child)
        {
            if (!children.Contains(child))
            {
                children.Add(child);
            }
        }

        /// <summary>
        /// Needs the parent built first; a node without a parent sits at its own Position.
        /// </summary>
        public virtual void Build()
        {
            if (ParentObject != null)
            {
                WorldPosition = ParentObject.WorldPosition + Position;
            }
            else
            {
                WorldPosition = Position;
            }
        }

        /// <summary>
        /// Reads "name", "uid", "pos" and "prop" when present. The "_TYPE_" property becomes the
        /// exported type; the other properties are kept as they are.
        /// </summary>
        public virtual void LoadJson(JsonData jsonData)
        {
            if (jsonData.Inst_Object.ContainsKey("name"))
            {
                Name = jsonData["name"].ToString();
            }
            if (jsonData.Inst_Object.ContainsKey("uid"))
            {
                UserID = jsonData["uid"].ToString();
            }
            if (jsonData.Inst_Object.ContainsKey("pos"))
            {
                Position = StringConverter.ParseVector3(jsonData["pos"].ToString());
            }
            properties.Clear();
            if (jsonData.Inst_Object.ContainsKey("prop"))
            {
                foreach (KeyValuePair<string, JsonData> kv in jsonData["prop"].Inst_Object)
                {
                    if (kv.Key.Equals(PROP_CLSID))
                    {
                        clsid = kv.Value.ToString();
                    }
                    else
                    {
                        properties[kv.Key] = kv.Value.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// The id is always written; name (the user ID, else the loaded name), type and
        /// properties only when non-empty.
        /// </summary>
        public virtual void SaveJson(JsonWriter jsonWriter)
        {
            jsonWriter.WritePropertyName("id");
            jsonWriter.Write(ID);

            string name = string.IsNullOrEmpty(UserID) ? Name : UserID;
            if (!string.IsNullOrEmpty(name))
            {
                jsonWriter.WritePropertyName("name");
                jsonWriter.Write(name);
            }

            if (!string.IsNullOrEmpty(clsid))
            {
                jsonWriter.WritePropertyName("type");
                jsonWriter.Write(clsid);
            }

            if (properties.Count > 0)
            {
                jsonWriter.WritePropertyName("properties");
                jsonWriter.WriteObjectStart();
                foreach (KeyValuePair<string, string> kv in properties)
                {
                    jsonWriter.WritePropertyName(kv.Key);
                    jsonWriter.Write(kv.Value);
                }
                jsonWriter.WriteObjectEnd();
            }
        }
    }
}
