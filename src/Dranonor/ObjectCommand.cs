/*
 * Base class for commands that act on scene objects. FromJson reads how targets are chosen, and
 * FindObjects or FindObject turn that choice into objects. Targets come from one object ID ("id"),
 * one user ID ("uid"), JSON arrays of IDs ("ids") or user IDs ("uids"), or a buffer: a property
 * path on the ObjectManager or an object group. SaveToBuffer and GetFromBuffer write and read
 * ObjectManager property paths, so one command's result can feed another. A lookup by user ID
 * writes the found object ID back into id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    public class ObjectCommand : BaseCommand
    {
        /// <summary>
        /// Empty after FromJson unless "id" is given. An empty or null id passes the single lookup
        /// over to userId.
        /// </summary>
        public string id;
        public string userId;

        /// <summary>
        /// Kept as raw JSON arrays. A later FromJson without these keys does not clear them.
        /// </summary>
        protected LitJson.JsonData ids = null;
        protected LitJson.JsonData userIds = null;

        // Type : "ObjectManager" or "ObjectGroup", default is ObjectManager
        // Desc : BaseObject array buffer ([class_member_name] or [property_path])
        protected KeyValuePair<string, string> fromBuffer = new KeyValuePair<string, string>(string.Empty, string.Empty);
        /// <summary>
        /// Same shape as fromBuffer. This class only parses it, and SaveToBuffer and GetFromBuffer
        /// take a buffer like it as their argument.
        /// </summary>
        protected KeyValuePair<string, string> toBuffer = new KeyValuePair<string, string>(string.Empty, string.Empty);

        public ObjectCommand() { }

        protected BaseObject FindObject()
        {
            BaseObject bo = null;
            // Unlike FindObjects, an empty id goes straight to the user ID lookup, even when
            // userId is empty too.
            if (!string.IsNullOrEmpty(id))
            {
                bo = ObjectManager.Instance.FindObject(id);
            }
            else
            {
                bo = UserObjectManager.Instance.FindObject(userId);
                if (bo != null)
                    id = bo.ID;
            }
            return bo;
        }

        protected List<BaseObject> FindObjects()
        {
            List<BaseObject> list = new List<BaseObject>();

            BaseObject bo = null;
            if (!string.IsNullOrEmpty(id))
            {
                bo = ObjectManager.Instance.FindObject(id);
            }
            else if (!string.IsNullOrEmpty(userId))
            {
                bo = UserObjectManager.Instance.FindObject(userId);
                if (bo != null)
                    id = bo.ID;
            }

            // Precedence is ids, then uids, then the single id or uid, then fromBuffer. Example:
            // with "id":"A" and "ids":["B","C"], the result holds only B and C, because A is
            // looked up and then dropped.
            if (ids != null)
            {
                int count = ids.Count;
                for (int i = 0; i < count; ++i)
                {
                    bo = ObjectManager.Instance.FindObject(ids[i].ToString());
                    // An ID that matches nothing is skipped, so the list can be shorter than the
                    // array.
                    if (bo != null)
                    {
                        list.Add(bo);
                    }
                }
                return list;
            }
            
            if (userIds != null)
            {
                int count = userIds.Count;
                for (int i = 0; i < count; ++i)
                {
                    bo = UserObjectManager.Instance.FindObject(userIds[i].ToString());
                    if (bo != null)
                    {
                        list.Add(bo);
                    }
                }
                return list;
            }

            if (bo != null)
            {
                list.Add(bo);
            }
            else if (!string.IsNullOrEmpty(fromBuffer.Key))
            {
                if (fromBuffer.Key == "ObjectManager")
                {
                    // The property at this path must be a List<BaseObject>. Any other type, or
                    // null, makes the as cast give null, and null is what this method returns.
                    list = Util.GetPropertyByPath(ObjectManager.Instance, fromBuffer.Value) as List<BaseObject>;
                }
                else if (fromBuffer.Key == "ObjectGroup")
                {
                    string groupName = fromBuffer.Value;
                    list = ObjectManager.Instance.FindGroup(groupName);
                }
                else
                {
                    // Any other buffer type throws, and the message names the command class and
                    // the key.
                    throw new Exception("Command " + GetType().Name + " parse \"fromBuffer\", but cann't find " + fromBuffer.Key);
                }
            }
            return list;
        }

        /// <summary>
        /// Uses the same selection rules as FindObjects but returns plain objects, so a buffer may
        /// hold any value. A List&lt;BaseObject&gt; is copied element by element, a
        /// List&lt;object&gt; is returned as that same list, and any other value becomes a one-item
        /// list.
        /// </summary>
        protected List<object> FindObjects2()
        {
            List<object> list = new List<object>();

            object bo = null;
            if (!string.IsNullOrEmpty(id))
            {
                bo = ObjectManager.Instance.FindObject(id);
            }
            else if (!string.IsNullOrEmpty(userId))
            {
                bo = UserObjectManager.Instance.FindObject(userId);
                if (bo != null)
                    id = (bo as BaseObject).ID;
            }

            if (ids != null)
            {
                int count = ids.Count;
                for (int i = 0; i < count; ++i)
                {
                    bo = ObjectManager.Instance.FindObject(ids[i].ToString());
                    if (bo != null)
                    {
                        list.Add(bo);
                    }
                }
                return list;
            }

            if (userIds != null)
            {
                int count = userIds.Count;
                for (int i = 0; i < count; ++i)
                {
                    bo = UserObjectManager.Instance.FindObject(userIds[i].ToString());
                    if (bo != null)
                    {
                        list.Add(bo);
                    }
                }
                return list;
            }

            if (bo != null)
            {
                list.Add(bo);
            }
            else if (!string.IsNullOrEmpty(fromBuffer.Key))
            {
                if (fromBuffer.Key == "ObjectManager")
                {
                    var o = Util.GetPropertyByPath(ObjectManager.Instance, fromBuffer.Value);
                    // A null property gives an empty list rather than an exception.
                    if (o == null)
                        return list;
                    var t = o.GetType();
                    if (t == Util.GetTypeBuffer("List<BaseObject>"))
                    {
                        var l = o as List<BaseObject>;
                        for (int i = 0; i < l.Count; i++)
                        {
                            list.Add(l[i]);
                        }
                    }
                    else if (t == Util.GetTypeBuffer("List<object>"))
                    {
                        list = o as List<object>;
                    }
                    else
                    {
                        list.Add(o);
                    }
                }
                else if (fromBuffer.Key == "ObjectGroup")
                {
                    string groupName = fromBuffer.Value;
                    // Group members are copied one by one into the object list.
                    var l = ObjectManager.Instance.FindGroup(groupName);
                    for (int i = 0; i < l.Count; i++)
                    {
                        list.Add(l[i]);
                    }
                }
                else
                {
                    throw new Exception("Command " + GetType().Name + " parse \"fromBuffer\", but cann't find " + fromBuffer.Key);
                }
            }
            return list;
        }

        /// <summary>
        /// Only "ObjectManager" buffers can be written. The value is stored at the property path
        /// held in the buffer's value, and any other key throws.
        /// </summary>
        protected void SaveToBuffer(KeyValuePair<string, string> buffer, object value)
        {
            if (buffer.Key == "ObjectManager")
            {
                Util.SetPropertyByPath(ObjectManager.Instance, buffer.Value, value);
            }
            else
            {
                throw new Exception("Command " + GetType().Name + " SaveToBuffer , but cann't find " + buffer.Key);
            }
        }

        /// <summary>
        /// Read counterpart of SaveToBuffer: only "ObjectManager" keys are accepted, and any other
        /// key throws.
        /// </summary>
        protected object GetFromBuffer(KeyValuePair<string, string> buffer)
        {
            if (buffer.Key == "ObjectManager")
            {
                return Util.GetPropertyByPath(ObjectManager.Instance, buffer.Value);
            }
            else
            {
                throw new Exception("Command " + GetType().Name + " SaveToBuffer , but cann't find " + buffer.Key);
            }
        }

        public override void Execute()
        {
        }

        public override void UnExecute()
        {
        }

        /// <summary>
        /// A bare string is shorthand: "x" becomes key "ObjectManager" with path "RunBuffer/x". An
        /// object such as {"ObjectGroup":"walls"} gives that key and value. When the object has
        /// several properties the last one enumerated wins, and an empty object leaves both parts
        /// empty.
        /// </summary>
        public KeyValuePair<string, string> ParseBufferFromJson(LitJson.JsonData jsonData)
        {
            string key = string.Empty;
            string value = string.Empty;
            if (jsonData.IsString)
            {
                key = "ObjectManager";
                value = "RunBuffer/" + jsonData.ToString();
            }
            else
            {
                foreach (var item in jsonData.Inst_Object)
                {
                    key = item.Key.ToString();
                    value = item.Value.ToString();
                }
            }
            return new KeyValuePair<string, string>(key, value);
        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);
            // id and userId are reset to empty when their keys are absent, so each load starts a
            // new single-object selection.
            if (jsonData.ContainsKey("id"))
            {
                id = jsonData["id"].ToString();
            }
            else
            {
                id = string.Empty;
            }

            if (jsonData.ContainsKey("uid"))
            {
                userId = jsonData["uid"].ToString();
            }
            else
            {
                userId = string.Empty;
            }

            if (jsonData.ContainsKey("ids"))
            {
                ids = jsonData["ids"];
            }

            if (jsonData.ContainsKey("uids"))
            {
                userIds = jsonData["uids"];
            }

            if (jsonData.ContainsKey("fromBuffer"))
            {
                fromBuffer = ParseBufferFromJson(jsonData["fromBuffer"]);
            }

            if (jsonData.ContainsKey("toBuffer"))
            {
                toBuffer = ParseBufferFromJson(jsonData["toBuffer"]);
            }
        }
    }
}
