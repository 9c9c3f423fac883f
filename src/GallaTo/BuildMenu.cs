/*
 * Context menu for a selected Building. Init picks the Chinese or English parameter and property
 * panels and wires their input fields to handlers. Show binds the building, and the toggles open
 * one panel at a time. Position, rotation, user ID, clone and delete go through CommandManager
 * commands. Name and size are written straight onto the building. The property panel rebuilds one
 * PropertyButton per entry of the building's propertyDict.
 */
using UnityEngine;
using Dranonor;
using UnityEngine.UI;
using System.Collections.Generic;
using Beebyte.Obfuscator;
namespace GallaTo {
	[Skip]
	public class BuildMenu : BaseMenu {

		public GameObject panelParam_cn;
		public GameObject panelParam_en;

		public GameObject panelProperty_cn;
		public GameObject panelProperty_en;

		public GameObject panelParam;
		public GameObject panelProperty;

		public Toggle toggleParam;
		public Toggle toggleProperty;

		Building building;

		public InputField txtUserID;
		public InputField txtName;
		public InputField txtL;
		public InputField txtW;
		public InputField txtS;
		public InputField txtRot;
		public Button btnFacade;

		public GameObject propertyButtonPrefab;
		private Transform propertyItemTrans;

		protected override void Init() {
			base.Init ();

			menuTag = "Building";
			// The language choice must come first, because every field below is looked up by child
			// path under the chosen panel. A missing path makes the GetComponent call throw.
			if (Language.language == "cn") {
				panelParam = panelParam_cn;
				panelProperty = panelProperty_cn;
			} else {
				panelParam = panelParam_en;
				panelProperty = panelProperty_en;
			}

			propertyItemTrans = panelProperty.transform.FindChild ("items");

			GameObject panel = panelParam;
			txtUserID = panel.transform.FindChild ("txt_userID/input").GetComponent<InputField> ();
			txtName = panel.transform.Find ("txt_name/input").GetComponent<InputField> ();
			txtL = panel.transform.Find ("txt_length/input").GetComponent<InputField> ();
			txtW = panel.transform.Find ("txt_width/input").GetComponent<InputField> ();
			txtS = panel.transform.Find ("txt_sink/input").GetComponent<InputField> ();
			txtRot = panel.transform.Find ("txt_rot/input").GetComponent<InputField> ();
			btnFacade = panel.transform.Find ("btn_facade").GetComponent<Button> ();

			// The user ID only reacts at end of edit, so the duplicate lookup runs once per edit.
			// The other fields apply on every keystroke.
			txtUserID.onEndEdit.AddListener (OnUserIDChange);
			txtName.onValueChange.AddListener (OnChangeName);
			txtL.onValueChange.AddListener (OnChangeLength);
			txtW.onValueChange.AddListener (OnChangeWidth);
			txtRot.onValueChange.AddListener (OnChangeRot);
			txtS.onValueChange.AddListener (OnChangeSnik);
			btnFacade.onClick.AddListener (OnSelectFacade);

		}
		void Start() {
			panelParam.SetActive (false);
		}

		public override bool Show(bool show, BaseObject obj) {
			base.Show (show,obj);

			// The parameter panel is closed on both show and hide, so it never stays open across a
			// change of selection.
			CloseParamPanel ();

			if (show) {
				building = obj.GetComponent<Building> ();
				if (building == null) {
					Debug.Log ("builing == null");
				}
			} else {
				building = null;
			}

			return show;
		}

		public override Vector3 GetWorldPos() {
			if (building == null) {
				return base.GetWorldPos ();
			}
			// The menu is anchored at the centre of the building's ValidBounds rather than the
			// base position.
			return building.ValidBounds.center;
		}

		/// <summary>
		/// Panels are closed by switching their toggles off rather than deactivating them. The
		/// chosen panel is placed with GetDialogPos before being shown, and passing null just
		/// closes both panels.
		/// </summary>
		protected virtual void CloseOthersPanel(GameObject showPanel) {
			if (panelParam != showPanel) {
				CloseParamPanel ();
			}
			if (panelProperty != showPanel) {
				ClosePropertyPanel ();
			}
			if (showPanel != null) {
				RectTransform rt = showPanel.transform as RectTransform;
				rt.anchoredPosition = GetDialogPos (rt);
				showPanel.SetActive (true);
			}
		}

		void CloseParamPanel() {
			if (panelParam.activeSelf) {
				toggleParam.isOn = false;
			}
		}
		protected void ClosePropertyPanel() {
			if (panelProperty.activeSelf) {
				toggleProperty.isOn = false;
			}
		}

		void AcceptModify() {
			if (building == null) {
				return;
			}
			if (NeedUpdate ()) {
			}
		}

		bool NeedUpdate() {
			return false;
		}


		/// <summary>
		/// A building that is empty or has a single plan enters its first plan, otherwise the
		/// building itself. While editing this goes through a command; otherwise LevelManager is
		/// called directly.
		/// </summary>
		public void OnEntry( ) {
			CloseParamPanel ();
			ClosePropertyPanel ();

			bool editing = BaseApp.Instance.IsEditing;
			if (editing) {
				if (building.IsEmpty () || building.planList.Count == 1) {
					CommandManager.Instance.Execute (new CmdChangeObjectLevel (building.planList [0]));
				} else {
					CommandManager.Instance.Execute (new CmdChangeObjectLevel (building));
				}
			} else {
				
				if (building.IsEmpty () || building.planList.Count == 1) {
					LevelManager.Instance.ChangeObjLevel (building.planList [0]);
				} else {
					LevelManager.Instance.ChangeObjLevel (building);
				}
			}
		}

		public void OnParam(Toggle toggle) {
			if (toggle.isOn) {
				CloseOthersPanel (panelParam);
				txtName.text = building.name;
				txtUserID.text = string.IsNullOrEmpty( building.UserID ) ? string.Empty : building.UserID;
				Vector3 v = building.Volume;
				txtL.text = v.x.ToString ();
				txtW.text = v.z.ToString ();
				// The sink field shows depth below ground. A y of -2.5 shows 2.5, and any y at or
				// above 0 shows 0.
				float y = building.transform.position.y;
				if (y >= 0) {
					y = 0;
				} else {
					y = Mathf.Abs (y);
				}
				// The listener is detached while the field is filled, so showing the current depth
				// does not issue a CmdSetPositon.
				txtS.onValueChange.RemoveListener (OnChangeSnik);
				txtS.text = y.ToString ();
				txtS.onValueChange.AddListener (OnChangeSnik);
			} else {
				AcceptModify ();
				// Hiding the panel is deferred to the end of the frame by the MiniMenu coroutine.
				StartCoroutine( MiniMenu.Instance.CloseMenuOnEndFrame (panelParam) );
			}
		}

		public void OnProperty(Toggle toggle) {
			
			if (toggle.isOn) {
				
				CloseOthersPanel (panelProperty);
				ResetPropertyButtons ();

				// Scene handles are disabled while the property panel is open and re-enabled when
				// it closes.
				if (SimpleHandle.Instance) {
					SimpleHandle.Instance.Enabled (false);
				}

			} else {
				StartCoroutine( MiniMenu.Instance.CloseMenuOnEndFrame (panelProperty) );

				if (SimpleHandle.Instance) {
					SimpleHandle.Instance.Enabled (true);
				}
			}
		}

		public void OnCopy( ) {
			CloseParamPanel ();
			if (building != null) {
				//copy
				CommandManager.Instance.Begin ("Clone Selection(Building Objects)");

				CmdCloneSelection clone = new CmdCloneSelection ();
				CommandManager.Instance.Execute (clone);

				List<BaseObject> list = clone.GetResultList ();

				CommandManager.Instance.Execute (new CmdChangeSelection (Selector.Instance.SelectedList, list));

				// Bounds are taken after the selection switches to the clones. Bounds of size 4 ×
				// 6 on x/z shift the clones by (2, 0, 3).
				Bounds totalBounds = Selector.Instance._CalculateSelectedBounds ();
				Vector3 offset = Vector3.zero;
				offset.x = totalBounds.size.x * 0.5f;
				offset.z = totalBounds.size.z * 0.5f;
				CommandManager.Instance.Execute (new CmdMoveObjects (list, offset));

				CommandManager.Instance.Commit ();
			}
		}

		public void OnDelete( ) {
			CloseParamPanel ();
			// Destroys the whole current selection, not only the bound building.
			CommandManager.Instance.Execute (new CmdDestroySelection ());
		}



		#region parameter

		public void OnUserIDChange(string newID) {
			// The ID is trimmed first. An empty ID clears the building's ID, and a free ID is
			// assigned. A command is only issued when the value actually differs. If the ID
			// belongs to another object, the field is reset to the building's current ID, a
			// message is shown, and the other object gets a ColorFlash. If the ID is the
			// building's own, nothing happens.
			newID = newID.Trim ();

			if (string.IsNullOrEmpty (newID)) {
				if (building.UserID != newID) {
					CommandManager.Instance.Execute (new CmdChangeUserID (building, string.Empty));
				}
				return;
			}

			BaseObject exist = UserObjectManager.Instance.FindObject (newID);
			if (exist == null) {
				if (building.UserID != newID) {
					CommandManager.Instance.Execute (new CmdChangeUserID (building, newID));
				}

			} else if (exist != building) {
				txtUserID.text = string.IsNullOrEmpty (building.UserID) ? string.Empty : building.UserID;
				InfoPushPanel.Instance.ShowInfo (Language.get ("存在同名的自定义ID : ") + newID, 3);
				// flash
				ColorFlash cf = exist.gameObject.AddComponent<ColorFlash> ();
				cf.id = exist.ID;
			}
		}


		// 记录名字修改
		private void OnChangeName(string input) {
			building.name = input;
			building.SetupDumpBody ();
		}

		/// <summary>
		/// Empty or unparsable input is ignored. Length maps to Volume.x and width to Volume.z, and
		/// both are written directly without a command.
		/// </summary>
		private void OnChangeLength(string input) {
			if (string.IsNullOrEmpty (input)) {
				return;
			}

			float length;
			if (float.TryParse (input, out length)) {
				Vector3 v = building.Volume;
				v.x = length;
				building.Volume = v;
			}
		}

		private void OnChangeWidth(string input) {
			if (string.IsNullOrEmpty (input)) {
				return;
			}
			float width;
			if (float.TryParse (input, out width)) {
				Vector3 v = building.Volume;
				v.z = width;
				building.Volume = v;
			}
		}
		private void OnChangeSnik(string input) {
			if (string.IsNullOrEmpty (input)) {
				return;
			}
			float snik;
			if (float.TryParse (input, out snik)) {
				// Sink is clamped to 0–50 and applied as negative y. For example, "80" gives y =
				// -50 and "-3" gives y = 0.
				snik = Mathf.Clamp (snik, 0, 50);
				Vector3 v = building.transform.position;
				v.y = -snik;
				CommandManager.Instance.Execute (new CmdSetPositon (building, v));
			}
		}
		private void OnChangeRot(string input) {
			if (string.IsNullOrEmpty (input)) {
				return;
			}
			float rot;
			if (float.TryParse (input, out rot)) {
				// The command carries the current rotAngle as the old value and the typed angle as
				// the new one.
				CommandManager.Instance.Execute (new CmdBuildingRotation (building, building.rotAngle, rot));
			}
		}

		private void OnSelectFacade() {
			AcceptModify ();
			StartCoroutine (MiniMenu.Instance.CloseMenuOnEndFrame (panelParam));

			// The panel is closed before the building is handed to SelectFacadeState.
			StateManager.Instance.ChangeState ("SelectFacadeState", building);
		}

		#endregion

		#region property
		public void OnClickAddPorpertyButton()
		{
			AddPropertyButton(Language.get("属性"), Language.get("属性值"), building);
		}

		/// <summary>
		/// Removes only the first selected button found, and rebuilds the list only when
		/// RemoveProperty reports a change. The scene is marked dirty even when nothing was
		/// selected.
		/// </summary>
		public void OnClickSubPorpertyButton()
		{
			bool isFindButton = false;
			for (int i = 0; i < propertyItemTrans.childCount; i++) {
				PropertyButton pButton = propertyItemTrans.GetChild (i).GetComponent<PropertyButton> ();
				if (pButton != null && pButton.isSelected) {
					bool needRefresh = false;
					if (pButton.RemoveProperty()) {
						needRefresh = true;
					}
					GameObject.Destroy (pButton.gameObject);
					isFindButton = true;
					if (needRefresh) {
						ResetPropertyButtons ();
					}
					break;
				}
			}
			if (!isFindButton) {
				Debug.Log ("请先选择需要移除的属性!");
			}
			CommandManager.Instance.DirtyScene = true;
		}

		void AddPropertyButton(string k, string v, Building p) {
			GameObject go = GameObject.Instantiate (propertyButtonPrefab) as GameObject;
			go.transform.SetParent (propertyItemTrans);
			PropertyButton pButton = go.GetComponent<PropertyButton> ();
			// The prefab may lack a PropertyButton, so one is added. ResetIndex runs before the
			// key, value and building are assigned.
			if (pButton == null) {
				pButton = go.AddComponent<PropertyButton> ();
			}
			pButton.ResetIndex ();
			pButton.SetKeyValue (k, v, p);
			CommandManager.Instance.DirtyScene = true;
		}

		void ResetPropertyButtons() {
			// destroy
			for (int i = 0; i < propertyItemTrans.childCount; ++i) {
				GameObject.Destroy (propertyItemTrans.GetChild (i).gameObject);
			}
			// Destroy only takes effect at the end of the frame, so DetachChildren empties the
			// container now. Otherwise the new buttons would sit beside the dying ones and be
			// counted by later child loops.
			propertyItemTrans.DetachChildren ();
			foreach (KeyValuePair<string, string> pair in building.propertyDict) {
				AddPropertyButton (pair.Key, pair.Value, building);
			}

		}
		#endregion

	}
}
