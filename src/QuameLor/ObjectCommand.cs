/*
 * Base for commands that act on scene objects. FromJson reads the target selectors id, uid, ids
 * and uids and the fromBuffer and toBuffer pairs. FindObjects and FindObjects2 resolve them with
 * the ids list first, then the uids list, then the single id or uid object, then fromBuffer.
 * Buffers are source-and-path pairs read and written through Util property paths on ObjectManager,
 * or, as a source only, a named object group. Execute and UnExecute do nothing here.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using LitJson;
using Dranonor;
namespace QuameLor {
	public class ObjectCommand : BaseCommand {

		public string id;
		public string userId;

		protected JsonData ids;
		protected JsonData userIds;

		/// <summary>
		/// Key is "ObjectManager" or "ObjectGroup" and Value a property path or group name; an
		/// empty Key means no buffer.
		/// </summary>
		protected KeyValuePair<string, string> fromBuffer = new KeyValuePair<string, string>(string.Empty, string.Empty);
		protected KeyValuePair<string, string> toBuffer = new KeyValuePair<string, string>(string.Empty, string.Empty);

		public ObjectCommand() {
		}

		/// <summary>
		/// Looks up by id when set; otherwise it looks up by user id and caches the found ID in id,
		/// so later lookups go directly by id.
		/// </summary>
		protected BaseObject FindObject() {
			BaseObject bo = null;
			if(!string.IsNullOrEmpty(id)) {
				bo = Dranonor.ObjectManager.Instance.FindObject(id);
			}else {
				bo = Dranonor.UserObjectManager.Instance.FindObject(userId);
				if(bo != null) id = bo.ID;
			}
			return bo;
		}

		/// <summary>
		/// The single id or uid lookup runs first but is used only when neither list is given.
		/// Entries not found are dropped without error. An ObjectManager buffer must hold a
		/// List&lt;BaseObject&gt;, since its value is cast to that type, and an unknown source key
		/// throws.
		/// </summary>
		protected List<BaseObject> FindObjects() {
			var ret = new List<BaseObject>();

			BaseObject bo = null;
			if(!string.IsNullOrEmpty(id)) {
				bo = Dranonor.ObjectManager.Instance.FindObject(id);
			}else if(!string.IsNullOrEmpty(userId)) {
				bo = Dranonor.UserObjectManager.Instance.FindObject(userId);
				if(bo != null) id = bo.ID;
			}

			if(ids != null) {
				var cnt = ids.Count;
				for(int i = 0; i < cnt; ++i) {
					bo = Dranonor.ObjectManager.Instance.FindObject(ids[i].ToString());
					if(bo != null)
						ret.Add(bo);
				}
				return ret;
			}else if(userIds != null) {
				var cnt = userIds.Count;
				for(int i = 0; i < cnt; ++i) {
					bo = Dranonor.UserObjectManager.Instance.FindObject(userIds[i].ToString());
					if(bo != null)
						ret.Add(bo);
				}
				return ret;
			}else if(bo != null) {
				ret.Add(bo);
			}else if(!string.IsNullOrEmpty(fromBuffer.Key)) {
				if(fromBuffer.Key == "ObjectManager") {
					ret = (List<Dranonor.BaseObject>)Dranonor.Util.GetPropertyByPath(Dranonor.ObjectManager.Instance, fromBuffer.Value);
				}else if(fromBuffer.Key == "ObjectGroup") {
					var groupName = fromBuffer.Value;
					ret = Dranonor.ObjectManager.Instance.FindGroup(groupName);
				}else {
					throw new Exception("Command " + this.GetType().Name + " parse \"fromBuffer\", but cann't find " + fromBuffer.Key);
				}
			}
			return ret;
		}

		/// <summary>
		/// Same precedence as FindObjects, but returns plain objects. An ObjectManager buffer
		/// holding a List&lt;BaseObject&gt; is copied, a List&lt;object&gt; is returned as is, any
		/// other value is wrapped in a one-item list, and null gives an empty list.
		/// </summary>
		protected List<object> FindObjects2() {
			var ret = new List<object>();

			object bo = null;
			if(!string.IsNullOrEmpty(id)) {
				bo = Dranonor.ObjectManager.Instance.FindObject(id);
			} else if(!string.IsNullOrEmpty(userId)) {
				bo = Dranonor.UserObjectManager.Instance.FindObject(userId);
				if(bo != null) 
					id = ((BaseObject)bo).ID;
			}

			if(ids != null) {
				var cnt = ids.Count;
				for(int i = 0; i < cnt; ++i) {
					bo = Dranonor.ObjectManager.Instance.FindObject(ids[i].ToString());
					if(bo != null)
						ret.Add(bo);
				}
				return ret;
			} else if(userIds != null) {
				var cnt = userIds.Count;
				for(int i = 0; i < cnt; ++i) {
					bo = Dranonor.UserObjectManager.Instance.FindObject(userIds[i].ToString());
					if(bo != null)
						ret.Add(bo);
				}
				return ret;
			} else if(bo != null) {
				ret.Add(bo);
			} else
			if(!string.IsNullOrEmpty(fromBuffer.Key)) {
				if(fromBuffer.Key == "ObjectManager") {
					var pobj = Dranonor.Util.GetPropertyByPath(Dranonor.ObjectManager.Instance, fromBuffer.Value);
					if(pobj == null)
						return ret;
					var pt = pobj.GetType();
					if(pt == Util.GetTypeBuffer("List<BaseObject>")) {
						var boList = pobj as List<BaseObject>;
						for(int i = 0; i < boList.Count; ++i) {
							ret.Add(boList[i]);
						}
					} else if(pt == Util.GetTypeBuffer("List<object>")) {
						ret = pobj as List<object>;
					} else {
						ret.Add(pobj);
					}
				} else if(fromBuffer.Key == "ObjectGroup") {
					var groupName = fromBuffer.Value;
					var group = Dranonor.ObjectManager.Instance.FindGroup(groupName);
					for(int i = 0; i < group.Count; ++i) {
						ret.Add(group[i]);
					}
				} else {
					throw new Exception("Command " + this.GetType().Name + " parse \"fromBuffer\", but cann't find " + fromBuffer.Key);
				}
			}
			return ret;
		}


		/// <summary>
		/// Writes the value at the buffer's path on ObjectManager; any other source key throws.
		/// </summary>
		protected void SaveToBuffer(KeyValuePair<string, string> buffer, object value) {
			if(buffer.Key == "ObjectManager") {
				Dranonor.Util.SetPropertyByPath(Dranonor.ObjectManager.Instance, buffer.Value, value);
			} else {
				throw new Exception("Command " + this.GetType().Name + " SaveToBuffer , but cann't find " + buffer.Key);
			}
		}

		protected object GetFromBuffer(KeyValuePair<string, string> buffer) {
			if(buffer.Key == "ObjectManager") {
				return Dranonor.Util.GetPropertyByPath(Dranonor.ObjectManager.Instance, buffer.Value);
			} else {
				throw new Exception("Command " + this.GetType().Name + " SaveToBuffer , but cann't find " + buffer.Key);
			}
		}

		public override void Execute() {
		}

		public override void UnExecute() {
		}

		/// <summary>
		/// A string "x" becomes ("ObjectManager", "RunBuffer/x"), and an object such as
		/// {"ObjectGroup": "g"} becomes ("ObjectGroup", "g"). With several keys the last one
		/// iterated wins, and an empty object gives an empty pair, which means no buffer.
		/// </summary>
		public KeyValuePair<string, string> ParseBufferFromJson(JsonData jsonData) {
			string objType = string.Empty;
			string objPath = string.Empty;
			if(jsonData.IsString) {
				objType = "ObjectManager";
				objPath = "RunBuffer/" + jsonData.ToString();
			} else {
				foreach(KeyValuePair<string, JsonData> kv in jsonData.Inst_Object) {
					objType = kv.Key.ToString();
					objPath = kv.Value.ToString();
				}
			}
			return new KeyValuePair<string, string>(objType, objPath);
		}

		/// <summary>
		/// id and userId are reset to empty when their keys are absent, but ids, uids and the
		/// buffers keep earlier values unless their keys are present.
		/// </summary>
		public override void FromJson(JsonData jsonData) {
			base.FromJson(jsonData);
			if(jsonData.ContainsKey("id")) {
				this.id = jsonData["id"].ToString();
			} else {
				this.id = string.Empty;
			}

			if(jsonData.ContainsKey("uid")) {
				this.userId = jsonData["uid"].ToString();
			} else {
				this.userId = string.Empty;
			}

			if(jsonData.ContainsKey("ids")) {
				ids = jsonData["ids"];
			}

			if(jsonData.ContainsKey("uids")) {
				userIds = jsonData["uids"];
			}

			if(jsonData.ContainsKey("fromBuffer")) {
				fromBuffer = ParseBufferFromJson(jsonData["fromBuffer"]);
			}

			if(jsonData.ContainsKey("toBuffer")) {
				toBuffer = ParseBufferFromJson(jsonData["toBuffer"]);
			}
		}
	}
}
