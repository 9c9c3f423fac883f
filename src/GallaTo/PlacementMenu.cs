/*
 * A context menu for a selected placement, AOI or smart tag, with three panels: parameters, data
 * points and custom properties. Show binds the target object. Each panel's toggle handler closes
 * the other panels, places its own panel and fills it from the object. The parameter panel's edit
 * fields write straight to the object, and closing the panel turns the net change against a
 * snapshot into undoable commands. The remaining buttons run edit, batch, copy, mirror, delete and
 * billboard actions, mostly as CommandManager commands after closing every panel.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Dranonor;

using EventType = Dranonor.EventType;
namespace GallaTo
{
	[Beebyte.Obfuscator.Skip]
	public class PlacementMenu : BaseMenu
	{
		/// <summary>
		/// Language-specific panel variants; Init copies one set into panelParam, panelDataPoint
		/// and panelProperty, which all later code uses.
		/// </summary>
		public GameObject panelParam_cn;
		public GameObject panelDataPoint_cn;
		public GameObject panelProperty_cn;

		public GameObject panelParam_en;
		public GameObject panelDataPoint_en;
		public GameObject panelProperty_en;

		public GameObject panelParam;
		public GameObject panelDataPoint;
		public GameObject panelProperty;

		/// <summary>
		/// Switching these toggles off from the close methods raises their onValueChanged events.
		/// </summary>
		public Toggle toggleParam;
		public Toggle toggleDataPoint;
		public Toggle toggleProperty;

		/// <summary>
		/// The object being edited; set by Show and cleared on hide or delete.
		/// </summary>
		protected Placement placement;

		protected InputField txtL;
		protected InputField txtW;
		protected InputField txtH;
		protected InputField txtAbove;
		protected InputField txtRot;
		protected Toggle tglViewHidden;
		protected Toggle tglViewPick;
		protected Toggle tglReceiveData;
		protected Button btnSaveCaminfo;
		protected InputField txtName;
		protected InputField txtBundleID;
		protected InputField txtUserID;
		protected Text dataPointGuide;
		protected GridLayoutGroup dpLayoutGroup;

		private string oldDescrip;
		private string oldUserID;
		private string oldSceneID;
		/// <summary>
		/// Values captured when the parameter panel opens, so AcceptModify can compute deltas from
		/// them on close.
		/// </summary>
		private Vector3 oldBodySize;
		private float oldAboveHeight;
		private float oldRotYAngle;
		private bool oldViewShown;
		private bool oldViewPick;
		private bool oldReceiveData;
		private Transform dataPointItemTrans;
		/// <summary>
		/// Toggles built for the current monitor settings; rebuilt each time the data point panel
		/// opens.
		/// </summary>
		private List<Toggle> dataPointList = new List<Toggle>();
		/// <summary>
		/// Loaded from Resources in Init and instantiated once per entry in MonitorManager's
		/// settingList.
		/// </summary>
		private GameObject togglePrefab;
		public GameObject propertyButtonPrefab;
		private Transform propertyItemTrans;
		/// <summary>
		/// Hidden in Init when the language is exactly "en".
		/// </summary>
		public GameObject billboard;

		/// <summary>
		/// "cn" selects the cn panels and any other language selects the en panels. Every child
		/// lookup below depends on that choice, so the panel assignment has to come first.
		/// </summary>
		protected override void Init()
		{
			base.Init();
			menuTag = "Placement";
			togglePrefab = Resources.Load<GameObject>("uGUI/MiniMenu/Prefabs/Toggle");
			if (Language.language == "cn")
			{
				panelParam = panelParam_cn;
				panelDataPoint = panelDataPoint_cn;
				panelProperty = panelProperty_cn;
			}
			else
			{
				panelParam = panelParam_en;
				panelDataPoint = panelDataPoint_en;
				panelProperty = panelProperty_en;
			}

			dataPointItemTrans = panelDataPoint.transform.FindChild("items");
			propertyItemTrans = panelProperty.transform.FindChild("items");
			txtName = panelParam.transform.FindChild("txt_name/input").GetComponent<InputField>();
			txtBundleID = panelParam.transform.FindChild("txt_bundleID/input").GetComponent<InputField>();
			txtUserID = panelParam.transform.FindChild("txt_userID/input").GetComponent<InputField>();
			txtL = panelParam.transform.FindChild("txt_length/input").GetComponent<InputField>();
			txtW = panelParam.transform.FindChild("txt_width/input").GetComponent<InputField>();
			txtH = panelParam.transform.FindChild("txt_height/input").GetComponent<InputField>();
			txtAbove = panelParam.transform.FindChild("txt_above/input").GetComponent<InputField>();
			txtRot = panelParam.transform.FindChild("txt_rot/input").GetComponent<InputField>();
			tglViewPick = panelParam.transform.FindChild("tgl_viewPickup").GetComponent<Toggle>();
			tglViewHidden = panelParam.transform.FindChild("tgl_viewVisible").GetComponent<Toggle>();
			tglReceiveData = panelParam.transform.FindChild("tgl_receiveData").GetComponent<Toggle>();
			btnSaveCaminfo = panelParam.transform.FindChild("btn_SaveCam").GetComponent<Button>();

			dataPointGuide = panelDataPoint.transform.FindChild("guide").GetComponent<Text>();
			dpLayoutGroup = panelDataPoint.transform.FindChild("items").GetComponent<GridLayoutGroup>();

			txtUserID.onEndEdit.AddListener(OnUserIDChange);
			txtName.onEndEdit.AddListener(OnNameChange);
			txtBundleID.onEndEdit.AddListener(OnBundleIDChange);
			txtL.onEndEdit.AddListener(OnParamLengthChange);
			txtW.onEndEdit.AddListener(OnParamWidthChange);
			txtH.onEndEdit.AddListener(OnParamHeightChange);
			txtAbove.onEndEdit.AddListener(OnParamAboveChange);
			txtRot.onEndEdit.AddListener(OnParamRotationChange);
			tglViewHidden.onValueChanged.AddListener(OnViewHidden);
			tglViewPick.onValueChanged.AddListener(OnViewSelect);
			tglReceiveData.onValueChanged.AddListener(OnReceiveData);
			btnSaveCaminfo.onClick.AddListener(OnClickSaveCamInfo);

			if (Language.language == "en" && billboard != null) 
			{
				billboard.gameObject.SetActive (false);
			}
		}

		/// <summary>
		/// Every panel starts hidden and the empty-list guide starts visible; the data point panel
		/// updates the guide when it opens.
		/// </summary>
		void Start()
		{
			panelParam.SetActive(false);
			panelDataPoint.SetActive(false);
			panelProperty.SetActive(false);
			ShowDataPointGuide(true);
		}

		/// <summary>
		/// Only these three class IDs make this menu apply to an object.
		/// </summary>
		public override bool CheckType(BaseObject bo)
		{
			if (bo.ClsID == ClassID.PLACEMENT ||
			    bo.ClsID == ClassID.AOI ||
			    bo.ClsID == ClassID.SMARTTAG) 
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Closes all panels before rebinding, so deploy events and toggle resets still see the
		/// previous placement. A non-Placement object leaves placement null and only logs an error.
		/// </summary>
		public override bool Show (bool show, BaseObject obj)
		{
			base.Show(show, obj);
			CloseOthersPanel(null);
			this.show = show;
			if (show) 
			{
				placement = obj as Placement;
				if (placement == null) {
					Debug.LogError ("placement == null");
				}
				return show;
			}
			else {
				placement = null;
				return show;
			}
		}
			
		/// <summary>
		/// The guide text takes up the top of the grid, so the grid's top padding grows from 10 to
		/// 30 while the guide is visible.
		/// </summary>
		protected void ShowDataPointGuide(bool show)
		{
			if (show)
			{
				dpLayoutGroup.padding.top = 30;
				dataPointGuide.enabled = true;
			}
			else
			{
				dataPointGuide.enabled = false;
				dpLayoutGroup.padding.top = 10;
			}
		}

		/// <summary>
		/// 关闭参数菜单
		/// </summary>
		protected void CloseParamPanel()
		{
			// The toggle is reset only when the panel is open, but the deploy event below fires on
			// every call.
			if (panelParam.activeSelf)
			{
				toggleParam.isOn = false;
			}
			// The first operand uses Unity's object truth test, so a destroyed placement counts as
			// absent. During deployment, closing reports the placement through a DeployObjects
			// event.
			if (placement && DeployManager.Instance && DeployManager.Instance.IsDeploying)
			{
				EventManager.Instance.FireEvent(null, EventType.DeployObjects, new EventParamsDeployObjects(new List<BaseObject>(){placement}));
			}
		}

		protected void CloseDataPointPanel()
		{
			if (panelDataPoint.activeSelf)
			{
				toggleDataPoint.isOn = false;
			}
			if (placement && DeployManager.Instance && DeployManager.Instance.IsDeploying)
			{
                EventManager.Instance.FireEvent(null, EventType.DeployObjects, new EventParamsDeployObjects(new List<BaseObject>() { placement }));
            }
		}

		protected void ClosePropertyPanel()
		{
			if (panelProperty.activeSelf)
			{
				toggleProperty.isOn = false;
			}
			if (placement && DeployManager.Instance && DeployManager.Instance.IsDeploying)
			{
                EventManager.Instance.FireEvent(null, EventType.DeployObjects, new EventParamsDeployObjects(new List<BaseObject>() { placement }));
            }
		}

		protected virtual void CloseOthersPanel(GameObject showPanel)
		{
			// Every panel except showPanel is closed; passing null closes all three.
			if (panelParam != showPanel)
			{
				CloseParamPanel();
			}
			if (panelDataPoint != showPanel)
			{
				CloseDataPointPanel();
			}
			if (panelProperty != showPanel)
			{
				ClosePropertyPanel();
			}

			if (showPanel != null) 
			{
				// The panel is repositioned with GetDialogPos before it is made visible.
				RectTransform tan = showPanel.transform as RectTransform;
				tan.anchoredPosition = GetDialogPos (tan);
				showPanel.SetActive (true);
			}
		}

		/// <summary>
		/// Command will be executed
		/// </summary>
		protected virtual void AcceptModify()
		{
			// Builds one command per changed attribute from the difference between current values
			// and the snapshot taken in OnParam.
			if (placement == null)
			{
				return;
			}

			List<BaseCommand> commands = new List<BaseCommand>();
			if (placement.AboveFloor != oldAboveHeight)
			{
				// The move command takes a delta: AboveFloor going from 1.0 to 1.5 gives a move of
				// (0, 0.5, 0).
				commands.Add(new CmdMovePositon(placement, new Vector3(0, placement.AboveFloor - oldAboveHeight, 0)));
			}

			if (placement.RotYAngle != oldRotYAngle)
			{
				// A rotation from 30 to 90 degrees becomes Euler(0, 60, 0).
				commands.Add(new CmdRotation(placement, Quaternion.Euler(0, placement.RotYAngle - oldRotYAngle, 0)));
			}

			if (placement.BodySize != oldBodySize)
			{
				// The scale is a per-axis ratio: a size of (2,1,4) changed to (3,1,4) gives
				// (1.5,1,1).
				Vector3 scale = new Vector3
				(
					placement.BodySize.x / oldBodySize.x,
					placement.BodySize.y / oldBodySize.y,
					placement.BodySize.z / oldBodySize.z
				);

				commands.Add(new CmdScale(placement, Vector3.zero, scale));
			}

			// All commands are grouped under one "ItemParam" transaction; nothing is recorded when
			// nothing changed.
			if (commands.Count > 0)
			{
				CommandManager.Instance.Begin("ItemParam");
				for (int i = 0; i < commands.Count; i++)
				{
					CommandManager.Instance.Push(commands[i]);
				}
				CommandManager.Instance.Commit();
			}
		}

		public void OnParam(Toggle toggle)
		{
			if (toggle.isOn)
			{
				CloseOthersPanel(panelParam);
				// Length, width and height show BodySize x, z and y, in that order, each with two
				// decimals (1.5 shows as "1.50").
				txtName.text = placement.name;
				txtBundleID.text = placement.GetBundleObj().id;
				txtUserID.text = string.IsNullOrEmpty(placement.UserID) ? string.Empty : placement.UserID;

				Vector3 bsz = placement.BodySize;
				txtL.text = bsz.x.ToString("F2");
				txtW.text = bsz.z.ToString("F2");
				txtH.text = bsz.y.ToString("F2");
				txtAbove.text = placement.AboveFloor.ToString("F2");
				txtRot.text = placement.RotYAngle.ToString("F2");
				tglViewPick.isOn = SceneLoader.Instance.GetDisplaySetting().GetPickable(placement.ID);
				tglViewHidden.isOn = SceneLoader.Instance.GetDisplaySetting().GetHidden(placement.ID);
				tglReceiveData.isOn = placement.ReceiveDataEnabled;

				// The snapshot is taken after the fields are filled; AcceptModify compares against
				// it when this toggle turns off.
				oldBodySize = placement.BodySize;
				oldAboveHeight = placement.AboveFloor;
				oldRotYAngle = placement.RotYAngle;
				oldViewShown = tglViewHidden.isOn;
				oldViewPick = tglViewPick.isOn;
				oldReceiveData = placement.ReceiveDataEnabled;
				// The simple handle stays disabled while a panel is open and is enabled again when
				// the panel closes.
				if (SimpleHandle.Instance)
				{
					SimpleHandle.Instance.Enabled(false);
				}
			}
			else
			{
				// Edits have already been written to the placement by the end-edit handlers; this
				// records them as commands.
				AcceptModify();
				StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(panelParam));
				if (SimpleHandle.Instance)
				{
					SimpleHandle.Instance.Enabled(true);
				}
			}
		}

		public void OnDataPoint(Toggle toggle)
		{
			if (toggle.isOn)
			{
				CloseOthersPanel(panelDataPoint);

				// Clears the toggles and item children from the previous opening before building
				// new ones.
				for (int j = 0; j < dataPointList.Count; j++)
				{
					Destroy(dataPointList[j]);
				}
				dataPointList.Clear();
				for (int i = 0; i < dataPointItemTrans.childCount; i++)
				{
					GameObject obj = dataPointItemTrans.GetChild(i).gameObject;
					Destroy(obj);
				}
				for (int i = 0; i < MonitorManager.Instance.settingList.Count; i++)
				{
                    // Each toggle is ticked when the placement's monitor Items set holds its
                    // setting name; a null set leaves every toggle off.
                    MonitorData mdata = placement.GetOrCreateMonitorData();
					Toggle tgl = GameObject.Instantiate<GameObject>(togglePrefab).GetComponent<Toggle>();
					string item = MonitorManager.Instance.settingList[i];
					tgl.name = item;
					tgl.transform.FindChild("Label").GetComponent<Text>().text = item;
					if (mdata.Items != null)
					{
						tgl.isOn = mdata.Items.Contains(item);
					}
					else
					{
						tgl.isOn = false;
					}
					// The closure captures this toggle, and its name equals the setting string
					// that OnChangeDataPointType looks up.
					tgl.onValueChanged.AddListener((bool b) => {
						OnChangeDataPointType(tgl);
					});
					tgl.transform.SetParent(dataPointItemTrans);
					dataPointList.Add(tgl);
				}
				// The guide appears only when no monitor settings exist.
				if (MonitorManager.Instance.settingList.Count > 0)
				{
					ShowDataPointGuide(false);
				}
				else
				{
					ShowDataPointGuide(true);
				}
				if (SimpleHandle.Instance)
				{
					SimpleHandle.Instance.Enabled(false);
				}
			}
			else
			{
				StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(panelDataPoint));
				if (SimpleHandle.Instance)
				{
					SimpleHandle.Instance.Enabled(true);
				}
			}
		}

		public void OnProperty(Toggle toggle)
		{
			if (toggle.isOn)
			{
				CloseOthersPanel(panelProperty);
				ResetPropertyButtons();
				if (SimpleHandle.Instance)
				{
					SimpleHandle.Instance.Enabled(false);
				}
			}
			else
			{
				StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(panelProperty));
				if (SimpleHandle.Instance)
				{
					SimpleHandle.Instance.Enabled(true);
				}
			}
		}

		public void OnBillboard()
		{
			// Smart tags ignore this action and the edit, batch, copy and mirror actions below.
			if (placement.ClsID == ClassID.SMARTTAG)
			{
				return;
			}
			if (BillboardPanel.Instance)
			{
				BillboardPanel.Instance.SetShow(placement);
				SimpleHandle.Instance.Hide();
				MiniMenu.Instance.Show(false);
			}
		}

		public void OnEdit()
		{
			if (placement.ClsID == ClassID.SMARTTAG)
			{
				return;
			}
			CloseParamPanel();
			CloseDataPointPanel();
			ClosePropertyPanel();
			//关闭编辑的之后，需要重新隐藏掉摄像头的体
			if (placement != null) {
				if (placement.ClsID == ClassID.VIDEOPROBE) {
					(placement as VideoProbe).HideFrustumBody ();
				}
			}
			// Switches from the mini menu to the full control handle on the current selection.
			SelectState.Instance.showHandle = true;
			CtrlHandle.Instance.SetTargets(Selector.Instance.SelectedList);
			SimpleHandle.Instance.Hide();
			MiniMenu.Instance.Show(false);
		}

		/// <summary>
		/// Batch placement operation
		/// </summary>
		public void OnBatch()
		{
			if (placement.ClsID == ClassID.SMARTTAG)
			{
				return;
			}
			CloseParamPanel();
			CloseDataPointPanel();
			ClosePropertyPanel();
			// Batch mode starts only with exactly one selected object, whose ID is passed to the
			// state.
			if (Selector.Instance.IsSingleSelected())
			{
				BaseObject target = Selector.Instance.SelectedList[0];
				StateManager.Instance.ChangeState(typeof(BatchObjectState).Name, target.ID);
			}
		}

		public void OnCopy()
		{
			if (placement.ClsID == ClassID.SMARTTAG)
			{
				return;
			}
			CloseParamPanel();
			CloseDataPointPanel();
			ClosePropertyPanel();
			// Copy the selected object(s)
			CommandManager.Instance.Begin("Clone Selection");
			CmdCloneSelection cloneCmd = new CmdCloneSelection();
			CommandManager.Instance.Execute(cloneCmd);
			var resultList = cloneCmd.GetResultList();
			// During deployment each clone is registered with the DeployManager and reported in
			// one DeployObjects event.
			if (DeployManager.Instance && DeployManager.Instance.IsDeploying)
			{
				for (int i = 0; i < resultList.Count; i++)
				{
					DeployManager.Instance.OnCreateObject(resultList[i]);
				}
				EventManager.Instance.FireEvent(null, EventType.DeployObjects, new EventParamsDeployObjects(resultList));
			}
			CommandManager.Instance.Execute(new CmdChangeSelection(Selector.Instance.SelectedList, resultList));
			// Then move the new object a little bit
			Bounds boundsSelected = Selector.Instance._CalculateSelectedBounds();
			Vector3 offset = Vector3.zero;
			offset.x = boundsSelected.size.x * 0.5f;
			offset.z = boundsSelected.size.z * 0.5f;
			if (Input.GetKey(KeyCode.LeftShift))
			{
				offset = Vector3.zero;
			}
			CommandManager.Instance.Execute(new CmdMoveObjects(resultList, offset));
			CommandManager.Instance.Commit();
		}
		public void OnMirror()
		{
			if (placement.ClsID == ClassID.SMARTTAG)
			{
				return;
			}
			CloseParamPanel();
			CloseDataPointPanel();
			ClosePropertyPanel();
			CommandManager.Instance.Execute(new CmdMirrorSelection());
		}
		public void OnDelete()
		{
			// Unlike the other actions, delete also runs for smart tags.
			CloseParamPanel();
			CloseDataPointPanel();
			ClosePropertyPanel();
			CommandManager.Instance.Execute(new CmdDestroySelection());
			// The placement is gone after the command, so the reference is dropped.
			placement = null;
		}

		public void OnNameChange(string input)
		{
			if (input != placement.name)
			{
				placement.name = input;
			}
		}

		/// <summary>
		/// The bundle ID field is effectively read-only: any different text is replaced with the
		/// object's bundle ID.
		/// </summary>
		public void OnBundleIDChange(string newID){
			if(newID != placement.GetBundleObj().id){
				txtBundleID.text = placement.GetBundleObj ().id;
			}
		}

		/// <summary>
		/// when changed, execute command
		/// </summary>
		public void OnUserIDChange(string newID)
		{
			// Whitespace is trimmed first. Text that is empty after trimming clears the ID, and
			// only when it differs from the current one.
			string id = newID.Trim();
			if (string.IsNullOrEmpty(id))
			{
				if (placement.UserID != id)
				{
					CommandManager.Instance.Execute(
							new CmdChangeUserID(placement, string.Empty));
				}
				return;
			}
			// A new ID is accepted only if no object has it yet or the object that has it is this
			// placement.
			BaseObject obj = UserObjectManager.Instance.FindObject(id);
			if (obj == null)
			{
				if (placement.UserID != id)
				{
					CommandManager.Instance.Execute(
							new CmdChangeUserID(placement, id));
				}
			}
			else
			{
				if (obj != placement)
				{
					// On a clash the field reverts to the current ID, a notice is shown with the
					// argument 3, and the object owning the ID flashes.
					txtUserID.text = string.IsNullOrEmpty(placement.UserID) ?
						string.Empty : placement.UserID;
					if (InfoPushPanel.Instance != null)
					{
						InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + id,
							3);
					}
					else
					{
						Debug.Log("存在同名的UserID : " + id);
					}

					ColorFlash cf = obj.gameObject.AddComponent<ColorFlash>();
					cf.id = obj.ID;
				}
			}
		}

		public void OnParamLengthChange(string input)
		{
			// Empty input is ignored. float.Parse throws on text that isn't a number, so BodySize
			// is left unchanged then.
			if (string.IsNullOrEmpty(input))
			{
				return;
			}
			// BodySize is a Vector3 value, so the copy is changed and assigned back as a whole.
			Vector3 size = placement.BodySize;
			size.x = float.Parse(input);
			placement.BodySize = size;
		}

		public void OnParamWidthChange(string input)
		{
			if (string.IsNullOrEmpty(input))
			{
				return;
			}
			Vector3 size = placement.BodySize;
			size.z = float.Parse(input);
			placement.BodySize = size;
		}

		public void OnParamHeightChange(string input)
		{
			if (string.IsNullOrEmpty(input))
			{
				return;
			}
			Vector3 size = placement.BodySize;
			size.y = float.Parse(input);
			placement.BodySize = size;
		}

		public void OnParamAboveChange(string input)
		{
			if (string.IsNullOrEmpty(input))
			{
				return;
			}
			placement.AboveFloor = float.Parse(input);
		}

		public void OnParamRotationChange(string input)
		{
			if (string.IsNullOrEmpty(input))
			{
				return;
			}
			placement.RotYAngle = float.Parse(input);
		}

		public void OnViewSelect(bool togle)
		{
			// Pickable and hidden flags live in the scene's display settings, keyed by placement
			// ID, not on the object itself.
			SceneLoader.Instance.GetDisplaySetting().SetPickable(placement.ID, togle);
		}

		public void OnViewHidden(bool togle)
		{
			SceneLoader.Instance.GetDisplaySetting().SetHidden(placement.ID, togle);
		}

		public void OnReceiveData(bool togle)
		{
			placement.ReceiveDataEnabled = togle;
		}

		public void OnClickSaveCamInfo()
		{
			Vector3 camWorldPos = OrbitCamera.Instance.cam.transform.position;
			Vector3 camTargetWorldPos = OrbitCamera.Instance.target.transform.position;

			// Camera and orbit target are saved in the placement's local space, so the saved view
			// moves and turns with the placement; the array holds camera first, target second.
			Vector3 camLocalPos = placement.transform.InverseTransformPoint(camWorldPos);
			Vector3 targetLocalPos = placement.transform.InverseTransformPoint(camTargetWorldPos);
			placement.CamInfo = new Vector3[]{camLocalPos,targetLocalPos};
		}

		private void OnChangeDataPointType(Toggle toggle)
		{
			for (int i = 0; i < MonitorManager.Instance.settingList.Count; i++)
			{
				// The toggle is matched by name against the settings list; Items is created on
				// first use and, being a HashSet, ignores duplicate adds.
				if (MonitorManager.Instance.settingList[i] == toggle.name)
				{
                    MonitorData mdata = placement.GetOrCreateMonitorData();
					if (mdata.Items == null)
					{
						mdata.Items = new HashSet<string>();
					}
					if (toggle.isOn)
					{
						mdata.Items.Add(toggle.name);
					}
					else
					{
						mdata.Items.Remove(toggle.name);
					}
				}
			}
		}

		public void OnClickAddPorpertyButton()
		{
			// A new row starts with the localized default labels for a property and its value.
			AddPropertyButton(Language.get("属性"), Language.get("属性值"),placement);
		}

		public void OnClickSubPorpertyButton()
		{

			bool foundSelected = false;
			// Only the first selected button is removed. The list is rebuilt only if
			// RemoveProperty reports success.
			for (int i = 0; i < propertyItemTrans.childCount; i++)
			{
				PropertyButton pButton = propertyItemTrans.GetChild(i).GetComponent<PropertyButton>();
				if (pButton != null && pButton.isSelected)
				{
					bool canReset = false;
					if (pButton.RemoveProperty())
					{
						canReset = true;
					}
					Destroy (pButton.gameObject);
					foundSelected = true;
					if (canReset) {
						ResetPropertyButtons ();
					}
					break;
				}
			}
			if(!foundSelected)
			{
				Debug.Log("请先选择需要移除的属性!");
			}
			// The scene is marked dirty even when nothing was selected.
			CommandManager.Instance.DirtyScene = true;
		}

		private void AddPropertyButton(string k,string v,Placement p)
		{
			GameObject pButtongObj = GameObject.Instantiate(propertyButtonPrefab);
			pButtongObj.transform.SetParent(propertyItemTrans);
			// Uses the prefab's PropertyButton if it has one, otherwise adds one, and binds the
			// key, value and placement after resetting its index.
			PropertyButton pButton = pButtongObj.GetComponent<PropertyButton>();
			if (pButton == null)
			{
				pButton = pButtongObj.AddComponent<PropertyButton>();
			}
			pButton.ResetIndex();
			pButton.SetKeyValue(k, v,p);
			CommandManager.Instance.DirtyScene = true;
		}

		private void ResetPropertyButtons()
		{

			// Destroy runs later in the frame, so DetachChildren removes the old rows right away
			// and the rows added next are the only children.
			for (int i = 0; i < propertyItemTrans.childCount; i++)
			{
				GameObject.Destroy(propertyItemTrans.GetChild(i).gameObject);
			}
			propertyItemTrans.DetachChildren();
			foreach (KeyValuePair<string, string> item in placement.propertyDict)
			{
				AddPropertyButton(item.Key, item.Value,placement);
			}
		}
	}
}
