/*
 * A multi-selection context menu for scene objects. When shown, it copies the current selection
 * into a list of BaseObject components, and every later action works on that list. Those actions
 * are grouping, cloning, mirroring and deleting through CommandManager, and batch edits to
 * Placement size, height above floor, rotation and display flags. It also rewrites user IDs in
 * four modes (add, sub, replace, resort), picked by tab toggles and run by the OK button. Each
 * rename mode first builds a map from new ID to object and applies it as one CmdChangeUserID, or
 * applies nothing if a new ID is held by an unselected object.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Dranonor;

namespace QuameLor
{
	/// <summary>
	/// Init must run before Start, Show or any handler, because it picks the language panels and
	/// looks up every child control by path.
	/// </summary>
	public class MuiltObjMenu : BaseMenu
	{
		public GameObject panelParam_cn;
		public GameObject panelParam_en;
		public GameObject panelProperty_cn;
		public GameObject panelProperty_en;

		/// <summary>
		/// Holds either the cn or the en parameter panel, chosen in Init by Language.language;
		/// later code uses only this field.
		/// </summary>
		public GameObject panelParam;

		/// <summary>
		/// Holds either the cn or the en property panel, chosen in Init the same way as panelParam.
		/// </summary>
		public GameObject panelProperty;

		public Toggle toggleParam;

		public Toggle toggleProperty;

		/*panelParam变量*/
		protected InputField txtL;
		protected InputField txtW;
		protected InputField txtH;
		protected InputField txtAbove;
		protected InputField txtRot;

		protected Toggle tglAdd;
		protected Toggle tglSub;
		protected Toggle tglReplace;
		protected Toggle tglResort;

		protected GameObject addPage;
		protected GameObject subPage;
		protected GameObject replacePage;
		protected GameObject resortPage;

		protected InputField txtAddPrefix;
		protected InputField txtAddSuffix;

		protected InputField txtSubPrefix;
		protected InputField txtSubSuffix;

		protected InputField txtSearch;
		protected InputField txtReplace;

		protected InputField txtUserID;
		protected InputField txtUIDIdx;

		protected Toggle tglViewHidden;
		protected Toggle tglViewPick;
		protected Toggle tglReceiveData;

		/// <summary>
		/// The PropertyPanel component on the chosen property panel; OnProperty hands it the
		/// selection list.
		/// </summary>
		private PropertyPanel callbackPanel;

		private int operatorMode = 3; //0 add, 1 sub, 2 replace, 3 resort

		/// <summary>
		/// A copy of the selection taken when Show(true) runs; it is not updated if the selection
		/// changes while the menu stays open.
		/// </summary>
		private List<BaseObject>selObjs = new List<BaseObject>();

		protected override void Init()
		{
			base.Init();
			menuTag = "MuiltItem";

			if (Language.language == "cn") {
				panelProperty = panelProperty_cn;
				panelParam = panelParam_cn;
			} else {
				panelParam = panelParam_en;
				panelProperty = panelProperty_en;
			}

			// These lookups follow the language choice above, so every FindChild path must exist
			// under both the cn and the en panels.
			callbackPanel = panelProperty.GetComponent<PropertyPanel>();

			tglAdd = panelParam.transform.FindChild ("ToggleGroup/tgl_Add").GetComponent<Toggle> ();
			tglSub = panelParam.transform.FindChild ("ToggleGroup/tgl_Sub").GetComponent<Toggle> ();
			tglReplace = panelParam.transform.FindChild ("ToggleGroup/tgl_Replace").GetComponent<Toggle> ();
			tglResort = panelParam.transform.FindChild ("ToggleGroup/tgl_Resort").GetComponent<Toggle> ();

			addPage = panelParam.transform.FindChild ("Add").gameObject;
			subPage = panelParam.transform.FindChild ("Sub").gameObject;
			replacePage = panelParam.transform.FindChild ("Replace").gameObject;
			resortPage = panelParam.transform.FindChild ("Resort").gameObject;

			tglViewHidden = panelParam.transform.FindChild ("tgl_viewVisible").GetComponent<Toggle> ();
			tglViewPick = panelParam.transform.FindChild ("tgl_viewPickup").GetComponent<Toggle> ();
			tglReceiveData = panelParam.transform.FindChild ("tgl_receiveData").GetComponent<Toggle> ();

			tglAdd.onValueChanged.AddListener(ToggleOnAdd);
			tglSub.onValueChanged.AddListener(ToggleOnSub);
			tglReplace.onValueChanged.AddListener(ToggleOnReplace);
			tglResort.onValueChanged.AddListener (ToggleOnResort);

			tglViewHidden.onValueChanged.AddListener (OnViewHidden);
			tglViewPick.onValueChanged.AddListener (OnViewSelect);

			tglReceiveData.onValueChanged.AddListener (OnReceiveData);

			txtAddPrefix = addPage.transform.FindChild ("txt_Prefix/input").GetComponent<InputField> ();
			txtAddSuffix = addPage.transform.FindChild ("txt_Suffix/input").GetComponent<InputField> ();

			txtSubPrefix = subPage.transform.FindChild ("txt_Prefix/input").GetComponent<InputField> ();
			txtSubSuffix = subPage.transform.FindChild ("txt_Suffix/input").GetComponent<InputField> ();

			txtSearch = replacePage.transform.FindChild ("txt_SearchID/input").GetComponent<InputField>();
			txtReplace = replacePage.transform.FindChild ("txt_ReplaceID/input").GetComponent<InputField> ();

			txtUserID = resortPage.transform.FindChild ("txt_userID/input").GetComponent<InputField> ();
			txtUIDIdx = resortPage.transform.FindChild ("txt_userIDStart/input").GetComponent<InputField> ();

			/*Param Property*/
			txtL = panelParam.transform.FindChild ("txt_length/input").GetComponent<InputField>();
			txtW = panelParam.transform.FindChild ("txt_width/input").GetComponent<InputField>();
			txtH = panelParam.transform.FindChild ("txt_height/input").GetComponent<InputField>();
			txtAbove = panelParam.transform.FindChild ("txt_above/input").GetComponent<InputField>();
			txtRot = panelParam.transform.FindChild ("txt_rot/input").GetComponent<InputField>();

			txtL.onEndEdit.AddListener (OnParamLengthChange);
			txtW.onEndEdit.AddListener (OnParamWidthChange);
			txtH.onEndEdit.AddListener (OnParamHeightChange);
			txtAbove.onEndEdit.AddListener (OnParamAboveChange);
			txtRot.onEndEdit.AddListener (OnParamRotationChange);
		}

		void Start()
		{
			panelParam.SetActive (false);
		}

		public override bool Show(bool show, BaseObject obj)
		{
			base.Show(show, obj);

			// Both panels are closed on every Show call, hidden or shown, so no panel from an
			// earlier selection stays open.
			CloseParamPanel ();
			ClosePropertyPanel ();

			if (show) {
				
				selObjs.Clear ();

				// Only entries that carry a BaseObject component are kept, so selObjs can be
				// shorter than SelectedList.
				var lst = Selector.Instance.SelectedList;
				for (int i = 0; i < lst.Count; i++) {
					BaseObject bo = lst [i].GetComponent<BaseObject> ();
					if (bo != null) {
						selObjs.Add (bo);
					}
				}

			} else {
				selObjs.Clear ();
			}

			return show;
		}

		/// <summary>
		/// Turns the toggle off rather than hiding the panel directly, and only when the panel is
		/// active.
		/// </summary>
		void CloseParamPanel()
		{
			if (panelParam.activeSelf) {
				toggleParam.isOn = false;
			}
		}

		void ClosePropertyPanel()
		{
			if (panelProperty.activeSelf) {
				toggleProperty.isOn = false;
			}
		}

		private void AcceptModify()
		{
			
		}

		/// <summary>
		/// Handles the parameter panel toggle. Opening closes the property panel and clears every
		/// field. Setting the three view toggles off fires their onValueChanged whenever they were
		/// on, which resets those flags on every selected object. SimpleHandle stays disabled while
		/// the panel is open.
		/// </summary>
		public void OnParam(Toggle toggle)
		{
			if (toggle.isOn) {
				
				ClosePropertyPanel ();

				RectTransform rc = panelParam.transform as RectTransform;

				rc.anchoredPosition = GetDialogPos (rc);

				panelParam.SetActive (true);

				this.txtAddPrefix.text = string.Empty;
				this.txtAddSuffix.text = string.Empty;
				this.txtSubPrefix.text = string.Empty;
				this.txtSubSuffix.text = string.Empty;
				this.txtSearch.text = string.Empty;
				this.txtReplace.text = string.Empty;
				this.txtUserID.text = string.Empty;
				// The resort start index starts at "0" rather than empty, so resorting with an
				// untouched index counts up from 0.
				this.txtUIDIdx.text = "0";
				this.txtL.text = string.Empty;
				this.txtW.text = string.Empty;
				this.txtH.text = string.Empty;
				this.txtAbove.text = string.Empty;
				this.txtRot.text = string.Empty;

				this.tglViewPick.isOn = false;
				this.tglViewHidden.isOn = false;
				this.tglReceiveData.isOn = false;

				if (SimpleHandle.Instance) {
					SimpleHandle.Instance.Enabled (false);
				}
			} else {
				AcceptModify ();
				// The panel is closed through MiniMenu's end-of-frame coroutine instead of a
				// direct SetActive(false).
				StartCoroutine (MiniMenu.Instance.CloseMenuOnEndFrame (panelParam));

				if (SimpleHandle.Instance) {
					SimpleHandle.Instance.Enabled (true);
				}
			}
		}

		public void OnProperty(Toggle toggle)
		{
			if (toggle.isOn) {
				
				CloseParamPanel ();

				// Passes the selObjs list itself to the panel, so it sees this menu's current
				// selection list.
				this.callbackPanel.SetTarget (this.selObjs);

				RectTransform rc = panelProperty.transform as RectTransform;
				rc.anchoredPosition = GetDialogPos (rc);

				panelProperty.SetActive (true);

				if (SimpleHandle.Instance) {
					SimpleHandle.Instance.Enabled (false);
				}
			} else {
				StartCoroutine (MiniMenu.Instance.CloseMenuOnEndFrame (panelProperty));

				if (SimpleHandle.Instance) {
					SimpleHandle.Instance.Enabled (true);
				}
			}
		}

		/// <summary>
		/// Only placements, facades, video probes and placement groups are collected; other
		/// selected types are ignored. No command runs if none qualify.
		/// </summary>
		public void OnGroup()
		{
			List<GameObject> groupList = new List<GameObject>();
			foreach(var obj in selObjs) {
				if (obj.ClsID == ObjectFactory.CLSID_PLACEMENT || obj.ClsID == ObjectFactory.CLSID_FACADE ||
					obj.ClsID == ObjectFactory.CLSID_VIDEOPROBE || obj.ClsID == ObjectFactory.CLSID_PLACEMENTGROUP) {
					groupList.Add(((MonoBehaviour)obj).gameObject);
				}
			}

			if (groupList.Count > 0) {
				var cmd = new CmdGroup (groupList);
				CommandManager.Instance.Execute (cmd);
			}
		}

		/// <summary>
		/// Begin and Commit wrap the clone, the selection change and the move into one command
		/// batch.
		/// </summary>
		public void OnCopy()
		{
			CommandManager.Instance.Begin ("Clone Selection(Muilt Objects)");

			var cmdCloneSelection = new CmdCloneSelection ();
			CommandManager.Instance.Execute (cmdCloneSelection);

			List<BaseObject> cloneList = cmdCloneSelection.GetResultList ();

			if (DeployManager.Instance && DeployManager.Instance.IsDeploying) {
				for (int i = 0; i < cloneList.Count; i++) {
					DeployManager.Instance.OnCreateObject (cloneList [i]);
				}

				// This block runs only while DeployManager reports deploying: each clone is
				// registered and one DeployObjects event carries the whole list.
				EventManager.Instance.FireEvent (null, Dranonor.EventType.DeployObjects, new EventParamsDeployObjects (cloneList));
			}

			// The selection switches to the clones before the bounds are measured, so the offset
			// is based on the clones' bounds.
			CommandManager.Instance.Execute (new CmdChangeSelection (Selector.Instance.SelectedList, cloneList));

			Bounds bs = Selector.Instance.CalculateSelectedBounds ();
			Vector3 offset = new Vector3 ();
			// Extents are half the bounds size, so the shift is a quarter of the size: for a
			// bounds of size 4 by 2 on x and z the offset is (1, 0, -0.5).
			offset.x = bs.extents.x * 0.5f;
			offset.z = -bs.extents.z * 0.5f;

			CommandManager.Instance.Execute (new CmdMoveObjects(cloneList, offset));

			CommandManager.Instance.Commit ();
		}

		public void OnMirror()
		{
			CommandManager.Instance.Execute (new CmdMirrorSelection());
		}

		public void OnDelete()
		{
			CommandManager.Instance.Execute (new CmdDestroySelection());
		}

		/*以下为参数修改*/
		public void OnParamLengthChange(string input)
		{
			if (string.IsNullOrEmpty (input)) {
				return;
			}

			var value = float.Parse (input);

			for (int i = 0; i < selObjs.Count; i++) {
				if (selObjs[i] is Placement) {
					Placement pl = selObjs [i] as Placement;
					pl.BodySize = new Vector3 (value, pl.BodySize.y, pl.BodySize.z);
				}
			}
		}

		/// <summary>
		/// Width is written to BodySize.z, not y.
		/// </summary>
		public void OnParamWidthChange(string input)
		{
			if (string.IsNullOrEmpty (input)) {
				return;
			}

			var value = float.Parse (input);
			for (int i = 0; i < selObjs.Count; i++) {
				if (selObjs[i] is Placement) {
					Placement pl = selObjs [i] as Placement;
					pl.BodySize = new Vector3 (pl.BodySize.x, pl.BodySize.y, value);
				}
			}
		}

		/// <summary>
		/// Height is written to BodySize.y.
		/// </summary>
		public void OnParamHeightChange(string input)
		{
			if (string.IsNullOrEmpty (input)) {
				return;
			}

			var value = float.Parse (input);
			for (int i = 0; i < selObjs.Count; i++) {
				if (selObjs[i] is Placement) {
					Placement pl = selObjs [i] as Placement;
					pl.BodySize = new Vector3 (pl.BodySize.x, value, pl.BodySize.z);
				}
			}
		}

		/// <summary>
		/// Sets AboveFloor on each selected Placement to the same parsed value.
		/// </summary>
		public void OnParamAboveChange(string input)
		{
			if (string.IsNullOrEmpty (input)) {
				return;
			}

			var value = float.Parse (input);
			for (int i = 0; i < selObjs.Count; i++) {
				if (selObjs[i] is Placement) {
					Placement pl = selObjs [i] as Placement;
					pl.AboveFloor = value;
				}
			}
		}

		/// <summary>
		/// Sets RotYAngle on each selected Placement to the same value; objects that are not
		/// Placements are skipped.
		/// </summary>
		public void OnParamRotationChange(string input)
		{
			if (string.IsNullOrEmpty (input)) {
				return;
			}

			var value = float.Parse (input);
			for (int i = 0; i < selObjs.Count; i++) {
				if (selObjs[i] is Placement) {
					Placement pl = selObjs [i] as Placement;
					pl.RotYAngle = value;
				}
			}
		}

		/// <summary>
		/// Each tab handler shows or hides its page, and sets operatorMode only when turned on;
		/// turning a tab off leaves the mode unchanged.
		/// </summary>
		private void ToggleOnAdd(bool toggle)
		{
			if(addPage.activeSelf != toggle)
				addPage.SetActive(toggle);

			if(toggle)
				this.operatorMode = 0;
		}
		private void ToggleOnSub(bool toggle)
		{
			if(subPage.activeSelf != toggle)
				subPage.SetActive(toggle);
			
			if(toggle)
				this.operatorMode = 1;
		}
		private void ToggleOnReplace(bool toggle)
		{
			if(replacePage.activeSelf != toggle)
				replacePage.SetActive(toggle);

			if(toggle)
				this.operatorMode = 2;
		}

		private void ToggleOnResort(bool toggle)
		{
			if (resortPage.activeSelf != toggle)
				resortPage.SetActive (toggle);

			if (toggle)
				this.operatorMode = 3;
		}

		/****
		 * 按键点击事件
		 */
		public void OnOKClick()
		{
			switch (this.operatorMode) {
			case 0://增加
				AddContentToUserID ();
				break;
			case 1://减少
				SubContentFromUserID ();
				break;
			case 2://替换
				ReplaceUserID ();
				break;
			case 3://重排序
				ResrotSelectedUserID ();
				break;
			}
		}


		/*****
		 * 自定义ID 追加
		 */
		private void AddContentToUserID()
		{
			var preTxt = txtAddPrefix.text.Trim ();
			var postTxt = txtAddSuffix.text.Trim ();

			if (string.IsNullOrEmpty (preTxt) && string.IsNullOrEmpty (postTxt)) {
				return ;
			}

			Boolean isOverWrite = false; //可能会覆盖没有选中的是否覆盖

			Dictionary<string, BaseObject> overDict = new Dictionary<string, BaseObject> ();
			for (int i = 0; i < this.selObjs.Count; i++) {
				if (string.IsNullOrEmpty (this.selObjs [i].UserID)) {
					InfoPushPanel.Instance.ShowInfo (Language.get ("自定义ID 不能为空！"), 3);

					var cf = this.selObjs [i].gameObject.AddComponent<ColorFlash> ();
					cf.id = this.selObjs [i].ID;

					return;
				}
				else {
					var newUserID = string.Format ("{0}{1}{2}", preTxt, this.selObjs[i].UserID, postTxt);

					var newObj = UserObjectManager.Instance.FindObject (newUserID);

					// A new ID may already belong to another selected object, since that object is
					// renamed in the same batch; a holder outside the selection aborts the whole
					// batch.
					if (newObj == null || this.selObjs.Contains (newObj)) {
						overDict.Add (newUserID, this.selObjs [i]);
					}
					else {
						InfoPushPanel.Instance.ShowInfo (Language.get("存在同名的自定义ID : ") + newUserID, 3);

						var cf = newObj.gameObject.AddComponent<ColorFlash> ();
						cf.id = newObj.ID;

						isOverWrite = true;
						break;
					}
				}
			}

			// Changes are applied only when no conflict was found, so the batch renames all mapped
			// objects or none.
			if (false == isOverWrite) {
				foreach (var o in overDict) {
					// Every object in the map is removed from UserObjectManager before
					// CmdChangeUserID runs with the new-ID map.
					UserObjectManager.Instance.RemoveObject (o.Value);
				}

				CommandManager.Instance.Execute (new CmdChangeUserID (overDict));//允许撤销


				PromptPanel.Instance.ShowInfo (Language.get ("修改成功!"), 3);
			}
		}

		/*****
		 * 自定义ID 减少
		 */
		private void SubContentFromUserID()
		{
			var preTxt = txtSubPrefix.text.Trim ();
			var postTxt = txtSubSuffix.text.Trim ();

			if (string.IsNullOrEmpty (preTxt) && string.IsNullOrEmpty (postTxt)) {
				return ;
			}

			Boolean isOverWrite = false; //可能会覆盖没有选中的是否覆盖

			Dictionary<string, BaseObject> overDict = new Dictionary<string, BaseObject> ();
			for (int i = 0; i < this.selObjs.Count; i++) {
				if (string.IsNullOrEmpty (this.selObjs [i].UserID)) {
					InfoPushPanel.Instance.ShowInfo (Language.get ("自定义ID 不能为空！"), 3);

					var cf = this.selObjs [i].gameObject.AddComponent<ColorFlash> ();
					cf.id = this.selObjs [i].ID;

					return;
				}
				else {
					
					var strOld = this.selObjs [i].UserID;
					var matched = false;

					// The ID must be strictly longer than the prefix, so an ID equal to the prefix
					// is never stripped to empty.
					if (!string.IsNullOrEmpty (preTxt) && strOld.Length > preTxt.Length && strOld.Substring (0, preTxt.Length) == preTxt) {
						strOld = strOld.Substring (preTxt.Length);
						matched = true;
					}

					// The suffix test runs on the string left after prefix removal, and again
					// needs a strictly longer string.
					if (!string.IsNullOrEmpty (postTxt) && strOld.Length > postTxt.Length && strOld.Substring (strOld.Length - postTxt.Length) == postTxt) {
						strOld = strOld.Substring (0, strOld.Length - postTxt.Length);
						matched = true;
					}

					if (!matched) {
						continue;
					}

					var newObj = UserObjectManager.Instance.FindObject (strOld);

					// Unlike add and replace, the only holder allowed here is the object itself,
					// not any other selected object.
					if (newObj == null || newObj == this.selObjs[i]) {
						overDict.Add (strOld, this.selObjs [i]);
					}
					else {
						InfoPushPanel.Instance.ShowInfo (Language.get("存在同名的自定义ID : ") + strOld, 3);

						var cf = newObj.gameObject.AddComponent<ColorFlash> ();
						cf.id = newObj.ID;

						isOverWrite = true;
						break;
					}
				}
			}

			if (false == isOverWrite) {
				foreach (var o in overDict) {
					UserObjectManager.Instance.RemoveObject (o.Value);
				}

				CommandManager.Instance.Execute (new CmdChangeUserID (overDict));//允许撤销


				PromptPanel.Instance.ShowInfo (Language.get ("修改成功!"), 3);
			}
		}

		/*****
		 * 自定义ID 替换
		 */
		private void ReplaceUserID()
		{
			var searchTxt = txtSearch.text.Trim ();
			var replaceTxt = txtReplace.text.Trim ();

			if (string.IsNullOrEmpty (searchTxt) || string.IsNullOrEmpty (replaceTxt)) {
				InfoPushPanel.Instance.ShowInfo (Language.get ("搜索ID 或 替换ID 不能为空！"), 3);
				return ;
			}

			// Identical search and replace text does nothing and shows no message.
			if (searchTxt == replaceTxt) {
				return;
			}

			Boolean isOverWrite = false; //可能会覆盖没有选中的是否覆盖

			Dictionary<string, BaseObject> overDict = new Dictionary<string, BaseObject> ();
			for (int i = 0; i < this.selObjs.Count; i++) {
				if (string.IsNullOrEmpty (this.selObjs [i].UserID)) {
					continue;
				}
				else {

					var newUserID = Regex.Replace (this.selObjs[i].UserID, searchTxt, replaceTxt);

					var newObj = UserObjectManager.Instance.FindObject (newUserID);

					//即便是重名的也继续
					if(newObj == null || this.selObjs.Contains (newObj)) {
						//替换后出现的结果相同则提示几个重名的
						if (overDict.ContainsKey (newUserID)) {
							InfoPushPanel.Instance.ShowInfo (Language.get("修改后存在同名的自定义ID，修改失败！"), 3);
							return;
						}

						overDict.Add (newUserID, this.selObjs [i]);
					}
					else {
						InfoPushPanel.Instance.ShowInfo (Language.get("存在同名的自定义ID : ") + newUserID, 3);

						var cf = newObj.gameObject.AddComponent<ColorFlash> ();
						cf.id = newObj.ID;

						isOverWrite = true;
						break;
					}
				}
			}


			if (false == isOverWrite) {

				foreach (var o in overDict) {
					UserObjectManager.Instance.RemoveObject (o.Value);
				}

				CommandManager.Instance.Execute (new CmdChangeUserID (overDict));//允许撤销
				PromptPanel.Instance.ShowInfo (Language.get ("修改成功!"), 3);
			}
		}

		/*****
		 * 自定义ID 重排序
		 */
		private void ResrotSelectedUserID()
		{
			if (string.IsNullOrEmpty (txtUserID.text)) {
				InfoPushPanel.Instance.ShowInfo (Language.get ("自定义ID 不能为空！"), 3);
				return;
			}

			if (string.IsNullOrEmpty (txtUIDIdx.text)) {
				txtUIDIdx.text = "0";
			}
			
			var userIDTxt = this.txtUserID.text.Trim();
			var startIDTxt = this.txtUIDIdx.text.Trim ();



			// preZero holds the leading zeros of the start text, or an empty string when there are
			// none.
			var preZero = Regex.Match (startIDTxt, "^00*").ToString();
			var userID = int.Parse (startIDTxt);
			var preLen = userID.ToString().Length;

			//去掉前生的0
			if (userID == 0) {
				if (preZero.Length <= 1) {
					preZero = string.Empty;
				} else {
					preZero = preZero.Substring (0, preZero.Length - 1);
				}
			}

			Boolean isOverWrite = false; //可能会覆盖没有选中的是否覆盖

			Dictionary<string, BaseObject> overDict = new Dictionary<string, BaseObject> ();
			for (int i = 0; i < this.selObjs.Count; i++) {

				var newUserID = string.Format ("{0}{1}{2}", userIDTxt, preZero, userID.ToString());

				var newObj = UserObjectManager.Instance.FindObject (newUserID);

				//即便是重名的也继续
				if(newObj == null || this.selObjs.Contains (newObj)) {
					overDict.Add (newUserID, this.selObjs [i]);
				}
				else {
					InfoPushPanel.Instance.ShowInfo (Language.get ("存在同名的自定义ID : ") + newUserID, 3);

					var cf = newObj.gameObject.AddComponent<ColorFlash> ();
					cf.id = newObj.ID;

					isOverWrite = true;
					break;
				}

				// When the number gains a digit, one padding zero is dropped so the width stays
				// fixed: start "007" yields 007, 008, 009, then 010.
				userID++;
				if (userID.ToString ().Length > preLen) {
					// Padding of one zero or none goes to empty, so "09" continues as 10 with no
					// zero.
					if (preZero.Length <= 1) {
						preZero = string.Empty;
					} else {
						preZero = preZero.Substring (0, preZero.Length - 1);
					}
					preLen = userID.ToString ().Length;
				}

			}

			if(false == isOverWrite) {

				foreach (var o in overDict) {
					UserObjectManager.Instance.RemoveObject (o.Value);
				}

				CommandManager.Instance.Execute (new CmdChangeUserID (overDict));//允许撤销

				PromptPanel.Instance.ShowInfo (Language.get ("修改成功!"), 3);
			}
		}

		/*****
		 * 修改选中物体的显示设置
		 */
		public void OnViewSelect(bool togle)
		{
			for (int i = 0; i < this.selObjs.Count; i++) {
				SceneLoader.Instance.GetDisplaySetting ().SetPickable (this.selObjs[i].ID, togle);
			}
		}

		/// <summary>
		/// Sets the hidden flag in the scene display settings for each selected object, by ID.
		/// </summary>
		public void OnViewHidden(bool togle)
		{
			for (int i = 0; i < this.selObjs.Count; i++) {
				SceneLoader.Instance.GetDisplaySetting ().SetHidden (this.selObjs[i].ID, togle);
			}
		}

		/*****
		 * 修改接收远程数据开关
		 */
		public void OnReceiveData(bool togle)
		{
			for (int i = 0; i < this.selObjs.Count; i++) {
				Placement pl = this.selObjs [i] as Placement;
				if (null != pl) {
					pl.ReceiveDataEnabled = togle;
				}
			}
		}

	}
}
