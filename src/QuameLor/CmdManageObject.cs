/*
 * Small commands configured from JSON and run through Execute. They add objects to a group, wait,
 * change user ids, set ObjectManager's id generator, toggle validity checks and placement options,
 * fill empty placement user ids, and recolour placements by bundle id. CmdAddObjectToGroup and
 * CmdEnablePlacementReceiveData pick targets through ObjectCommand's id, uid, ids, uids or
 * fromBuffer rules; the others act on singletons or scan every placement. Only CmdChangeUserID
 * restores earlier state in UnExecute; in the rest it is empty.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using LitJson;
using Dranonor;

namespace QuameLor {
	/// <summary>
	/// Adds each resolved target to the group named by "groupName"; if that key is absent the name
	/// stays null.
	/// </summary>
	public class CmdAddObjectToGroup : ObjectCommand {
		private string groupName;

		public CmdAddObjectToGroup() { }
		public override void Execute() {
			var objs = FindObjects();
			for(int i = 0; i < objs.Count; ++i) { 
				var bo = objs[i];
				Dranonor.ObjectManager.Instance.AddObjetctToGroup(groupName, bo);
			}
		}

		public override void UnExecute() {
		}

		public override void FromJson(JsonData jsonData) {
			base.FromJson(jsonData);
			if(jsonData.ContainsKey("groupName")) {
				this.groupName = jsonData["groupName"].ToString();
			}
		}
	}

	/// <summary>
	/// oneShot is false, so Update is called repeatedly until it returns true. It accumulates
	/// Time.deltaTime until the JSON "time" in seconds is reached, e.g. 0.5 at 60 fps takes about
	/// 30 frames. A missing "time" leaves timeMax at 0, so the first Update finishes.
	/// </summary>
	public class CmdSleep : BaseCommand {
		private float timeMax;
		private float time;

		public CmdSleep() {
			oneShot = false;
		}

		public override void Execute() {
		}

		public override void UnExecute() {
		}

		public override string ToJson() {
			var writer = new JsonWriter();
			return writer.ToString();
		}

		public override void FromJson(JsonData jsonData) {
			// Unlike most commands here, base.FromJson is not called.
			if(jsonData.ContainsKey("time")) {
				timeMax = float.Parse(jsonData["time"].ToString());
			}
		}

		public override bool Update() {
			if(time >= timeMax) {
				return true;
			} else {
				time += Time.deltaTime;
			}
			return false;
		}
	}

	/// <summary>
	/// The current user ids are captured when the command is built, so Execute applies the new ids
	/// and UnExecute puts the old ones back, both matched by the objects' ID.
	/// </summary>
	public class CmdChangeUserID : BaseCommand {
		List<string> ids = new List<string>();
		List<string> oldUIDs = new List<string>();
		List<string> newUIDs = new List<string>();

		public CmdChangeUserID(BaseObject bo, string newUID) {
			if(bo == null) return;

			ids.Add(bo.ID);
			newUIDs.Add(newUID);
			oldUIDs.Add(bo.UserID);
		}

		/// <summary>
		/// Lists of different lengths produce an empty command; null objects are skipped along with
		/// their new id.
		/// </summary>
		public CmdChangeUserID(List<BaseObject> bos, List<string> newUids) {
			if(bos.Count != newUids.Count) return;

			for(int i = 0; i < bos.Count; ++i) {
				if(bos[i] == null) continue;

				ids.Add(bos[i].ID);
				newUIDs.Add(newUids[i]);
				oldUIDs.Add(bos[i].UserID);
			}
		}

		/// <summary>
		/// Each key is the new user id and each value the object that receives it.
		/// </summary>
		public CmdChangeUserID(Dictionary<string, BaseObject> objDict) {
			foreach(var kv in objDict) {
				ids.Add(kv.Value.ID);
				newUIDs.Add(kv.Key);
				oldUIDs.Add(kv.Value.UserID);
			}
		}

		public override void Execute() {
			for(int i = 0; i < ids.Count; ++i) {
				var bo = ObjectManager.Instance.FindObject(ids[i]);
				bo.UserID = newUIDs[i];
			}
		}

		public override void UnExecute() {
			for(int i = 0; i < ids.Count; ++i) {
				var bo = ObjectManager.Instance.FindObject(ids[i]);
				bo.UserID = oldUIDs[i];
			}
		}
	}

	public class CmdSetGenObjectIDFunc : BaseCommand {
		int func;

		public CmdSetGenObjectIDFunc() {}
		public override void Execute() {
			// The integer from "func" is passed through to ObjectManager unchanged.
			ObjectManager.Instance.GenIdFunc = func;
		}

		public override void UnExecute() {
		}

		public override string ToJson() {
			var writer = new JsonWriter();
			return writer.ToString();
		}

		public override void FromJson(JsonData jsonData) {
			if(jsonData.ContainsKey("func")) {
				this.func = int.Parse(jsonData["func"].ToString());
			}
		}
	}

	public class CmdCheckUserObjectValidity : BaseCommand {
		bool check;

		public CmdCheckUserObjectValidity() { }
		public override void Execute() {
			UserObjectManager.Instance.ValidityCheck = check;
		}

		public override void UnExecute() {
		}

		public override string ToJson() {
			var writer = new JsonWriter();
			return writer.ToString();
		}

		public override void FromJson(JsonData jsonData) {
			base.FromJson(jsonData);
			if(jsonData.ContainsKey("check")) {
				this.check = bool.Parse(jsonData["check"].ToString());
			}
		}
	}

	public class CmdUsePlacementDumpCube : BaseCommand {
		/// <summary>
		/// Defaults to enabling the dump cube when "enable" is absent.
		/// </summary>
		bool check = true;

		public CmdUsePlacementDumpCube() { }
		public override void Execute() {
			Placement.UseDumpCube = check;
		}

		public override void UnExecute() {
		}

		public override string ToJson() {
			var writer = new JsonWriter();
			return writer.ToString();
		}

		public override void FromJson(JsonData jsonData) {
			if(jsonData.ContainsKey("enable")) {
				this.check = bool.Parse(jsonData["enable"].ToString());
			}
		}
	}

	/// <summary>
	/// Sets ReceiveDataEnabled on each resolved target that is a Placement; other targets are
	/// skipped.
	/// </summary>
	public class CmdEnablePlacementReceiveData : ObjectCommand {
		bool enable = true;

		public CmdEnablePlacementReceiveData() { }
		public override void Execute() {
			var bos = FindObjects();
			if(bos.Count == 0) return;

			for(int i = 0; i < bos.Count; ++i) {
				var pm = bos[i] as Placement;
				if(pm != null) {
					pm.ReceiveDataEnabled = enable;
				}
			}
		}

		public override void UnExecute() {
		}

		public override void FromJson(JsonData jsonData) {
			base.FromJson(jsonData);
			if(jsonData.ContainsKey("enable")) {
				this.enable = bool.Parse(jsonData["enable"].ToString());
			}
		}
	}

	/// <summary>
	/// Scans every Placement, not the JSON targets, and gives each one with an empty user id its ID
	/// as the user id.
	/// </summary>
	public class CmdGenUserIdForAllPlacements : ObjectCommand {
		public CmdGenUserIdForAllPlacements() { }
		public override void Execute() {
			List<Placement> ps = ObjectManager.Instance.FindAllObjectByType<Placement>();
			for(int i = 0; i < ps.Count; ++i) {
				var p = ps[i];
				if(String.IsNullOrEmpty(p.UserID)) {
					p.UserID = p.ID;
				}
			}
		}

		public override void UnExecute() {
		}

		public override string ToJson() {
			var writer = new JsonWriter();
			return writer.ToString();
		}

		public override void FromJson(JsonData jsonData) {
			base.FromJson(jsonData);
		}
	}

	/// <summary>
	/// Scans every Placement and sets ReceiveDataEnabled on those whose ClsID equals "clsId", which
	/// defaults to 0.
	/// </summary>
	public class CmdEnablePlacementReceiveDataByType : ObjectCommand {
		bool enable = true;
		int clsId;

		public CmdEnablePlacementReceiveDataByType() { }
		public override void Execute() {
			List<Placement> ps = ObjectManager.Instance.FindAllObjectByType<Placement>();
			for(int i = 0; i < ps.Count; ++i) {
				var p = ps[i];
				if(p.ClsID == clsId) {
					p.ReceiveDataEnabled = enable;
				}
			}
		}

		public override void UnExecute() {
		}

		public override string ToJson() {
			var writer = new JsonWriter();
			return writer.ToString();
		}

		public override void FromJson(JsonData jsonData) {
			base.FromJson(jsonData);
			if(jsonData.ContainsKey("enable")) {
				this.enable = bool.Parse(jsonData["enable"].ToString());
			}
			if(jsonData.ContainsKey("clsId")) {
				this.clsId = int.Parse(jsonData["clsId"].ToString());
			}
		}
	}

	/// <summary>
	/// Recolours every Placement whose BundleId equals "bid"; the material and colour are applied
	/// only when their keys are present.
	/// </summary>
	public class CmdChangeBundleColor :BaseCommand {
		string bid = string.Empty;
		bool changeMat = false;
		bool changeClr = false;
		string mat = "标准";
		Color color = Color.white;

		public CmdChangeBundleColor() { }
		public override void Execute() {
			for(int i = 0; i < ObjectManager.Instance.objectList.Count; ++i) {
				var bo = ObjectManager.Instance.objectList[i];
				if(bo is Placement) {
					var pm = bo as Placement;
					if(pm.BundleId == bid) {
						Dranonor.CmdChangeBundleColor.Recolour(pm, changeMat, mat, changeClr, color);
					}
				}
			}
		}

		public override void UnExecute() {
		}

		public override void FromJson(JsonData jsonData) {
			base.FromJson(jsonData);
			if(jsonData.ContainsKey("bid")) {
				this.bid = jsonData["bid"].ToString();
			}

			// The flags and the default material name are reset on each parse, so a reused command
			// keeps nothing from earlier JSON.
			changeMat = false;
			mat = "标准";
			if(jsonData.ContainsKey("mat")) {
				this.mat = jsonData["mat"].ToString();
				changeMat = true;
			}

			changeClr = false;
			if(jsonData.ContainsKey("color")) {
				this.color = StringConverter.ParseColor(jsonData["color"].ToString());
				changeClr = true;
			}
		}
	}
}
