/*
 * Drives the menu for one floor and the room it belongs to. Show stores the floor and snapshots
 * its name, block size, offset, height, angle and visibility. The menu has a parameter panel and a
 * property panel, and CloseOthersPanel keeps at most one of them open. The parameter field
 * handlers write into the floor or room as the user types, and closing the parameter panel commits
 * one grouped command built from the snapshots. The property panel shows room.propertyDict as
 * PropertyButton children, rebuilt from the dictionary each time the panel opens.
 */
using Dranonor;
using UnityEngine;
using UnityEngine.UI;

namespace GallaTo
{
	public class FloorMenu : BaseMenu
	{
		public GameObject panelParam_cn;
		public GameObject panelParam_en;

		public GameObject panelProperty_cn;
		public GameObject panelProperty_en;

		public GameObject panelParam;
		public GameObject panelProperty;
		public Toggle toggleParam;
		public Toggle toggleProperty;

		public Toggle hideToggle;
		public InputField txtUserID;
		public InputField txtName;
		public InputField txtTexW;
		public InputField txtTexH;
		public InputField txtOffX;
		public InputField txtOffY;
		public InputField txtAbove;
		public InputField txtRot;
		/// <summary>
		/// Found under the parameter panel in Init rather than assigned in the inspector.
		/// </summary>
		protected Toggle tglViewPick;
		protected Button btnSaveCaminfo;

		public GameObject propertyButtonPrefab;
		/// <summary>
		/// The "items" child of the property panel, which holds one PropertyButton per room
		/// property.
		/// </summary>
		Transform propertyItemTrans;

		/// <summary>
		/// Set by Show and reset to null when the menu hides.
		/// </summary>
		Floor floor;

		/// <summary>
		/// Set only when the parameter panel opens, and compared in NeedUpdate.
		/// </summary>
		string oldUserID;
		string oldName;
		Vector2 oldGridSize;
		Vector2 oldGridOffset;
		float oldAboveHeight;
		float oldRotAngle;
		bool oldShow;
		/// <summary>
		/// True while OnParam writes formatted values into the fields, so that the numeric handlers
		/// do not write those values back into the floor.
		/// </summary>
		bool fillingFields;

		public FloorMenu()
		{
		}

		/// <summary>
		/// If the chosen language panel is missing, Init returns before any field is bound or any
		/// listener is added.
		/// </summary>
		protected override void Init()
		{
			base.Init();
			menuTag = "Floor";
			if (Language.language == "cn")
			{
				panelParam = panelParam_cn;
				panelProperty = panelProperty_cn;
			}
			else
			{
				panelParam = panelParam_en;
				panelProperty = panelProperty_en;
			}

			if (panelParam == null)
				return;

			propertyItemTrans = panelProperty.transform.FindChild("items");
			//首先初始化面板参数
			txtUserID = panelParam.transform.FindChild("txt_userID/input").GetComponent<InputField>();
			txtName = panelParam.transform.Find("txt_name/input").GetComponent<InputField>();
			txtTexW = panelParam.transform.Find("txt_texW/input").GetComponent<InputField>();
			txtTexH = panelParam.transform.Find("txt_texH/input").GetComponent<InputField>();
			txtOffX = panelParam.transform.Find("txt_offX/input").GetComponent<InputField>();
			txtOffY = panelParam.transform.Find("txt_offY/input").GetComponent<InputField>();
			txtAbove = panelParam.transform.Find("txt_above/input").GetComponent<InputField>();
			txtRot = panelParam.transform.Find("txt_rot/input").GetComponent<InputField>();
			tglViewPick = panelParam.transform.FindChild("tgl_viewPickup").GetComponent<Toggle>();
			btnSaveCaminfo = panelParam.transform.FindChild("btn_SaveCam").GetComponent<Button>();
			txtUserID.onEndEdit.AddListener(OnUserIDChange);
			txtName.onValueChange.AddListener(OnChangeName);
			txtTexH.onValueChange.AddListener(OnChangeTextureHeight);
			txtTexW.onValueChange.AddListener(OnChangeTextureWidth);
			txtOffX.onValueChange.AddListener(OnChangeOffsetX);
			txtOffY.onValueChange.AddListener(OnChangeOffsetY);
			txtAbove.onValueChange.AddListener(OnChangeAbove);
			txtRot.onValueChange.AddListener(OnChangeRotation);
			tglViewPick.onValueChanged.AddListener(OnViewSelect);
			btnSaveCaminfo.onClick.AddListener(OnClickSaveCamInfo);

		}

		void Start()
		{
			if (panelParam)
			{
				panelParam.SetActive(false);
			}
			panelProperty.SetActive(false);
		}
		public override bool Show(bool show, BaseObject obj)
		{
			base.Show(show, obj);
			// Passing null closes both panels before the menu switches to another floor.
			CloseOthersPanel(null);
			if (show)
			{
				floor = obj as Floor;
				if (floor == null)
				{
					Debug.Log("floor == null");
				}
				// These snapshots are the "old" values that AcceptModify hands to the commands.
				// The parameter fields are snapshotted again in OnParam.
				oldName = floor.GetRoom().name;
				oldGridSize = floor.BlockSize;
				oldGridOffset = floor.BlockOffset;
				oldAboveHeight = floor.Height;
				oldRotAngle = floor.BlockAngle;
				oldShow = floor.StateShow;
				hideToggle.isOn = oldShow;

			}
			else
			{
				floor = null;
			}

			return show;
		}

		//得到世界坐标
		public override Vector3 GetWorldPos()
		{
			// Builds a horizontal plane through the room centre, raised by the floor height, and
			// intersects the mouse ray with it. For example, a centre of (2,0,3) and a height of
			// 0.1 give the plane y = 0.1. If the ray misses the plane, the raised centre is
			// returned instead.
			if (floor == null)
				return base.GetWorldPos();
			Vector3 pos = floor.GetRoom().Center;
			pos.y += floor.Height;
			Plane plane = new Plane(Vector3.up, pos);

			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

			float enter;
			Vector3 uiPos = pos;
			if (plane.Raycast(ray, out enter))
			{
				uiPos = ray.GetPoint(enter);
			}
			return uiPos;
		}

		//关闭前面的参数面板
		protected void CloseParamPanel()
		{
			if (panelParam.activeSelf)
				toggleParam.isOn = false;
		}

		protected void ClosePropertyPanel()
		{
			if (panelProperty.activeSelf)
				toggleProperty.isOn = false;
		}

		protected virtual void CloseOthersPanel(GameObject showPanel)
		{
			// Panels close through their toggles rather than SetActive, so the toggles stay in
			// step with what is visible.
			if (panelParam != showPanel)
				CloseParamPanel();

			if (panelProperty != showPanel)
				ClosePropertyPanel();


			// With a panel given, the other panel is closed and this one is placed at the dialog
			// position and shown.
			if (showPanel != null)
			{
				RectTransform rtf = showPanel.transform as RectTransform;
				rtf.anchoredPosition = GetDialogPos(rtf);
				showPanel.SetActive(true);
			}
		}

		void AcceptModify()
		{
			if (floor == null)
			{
				return;
			}
			if (NeedUpdate())
			{
				// Groups the room name change and the floor parameter change into one entry named
				// "floorParam". They are pushed with their old values because the new values were
				// already applied as the user typed.
				CommandManager.Instance.Begin("floorParam");
				CommandManager.Instance.Push(new CmdRoomParam(floor.GetRoom(), oldName));
				CommandManager.Instance.Push(new CmdFloorParam(floor, oldGridSize, oldGridOffset, oldAboveHeight, oldRotAngle, oldShow));
				CommandManager.Instance.Commit();
			}
		}
		bool NeedUpdate()
		{
			// Compares the user ID, name, block size, block offset, height and block angle against
			// the snapshots.
			return !(oldUserID == floor.GetRoom().UserID &&
				   oldName == floor.GetRoom().name &&
				   oldGridSize == floor.BlockSize &&
				   oldGridOffset == floor.BlockOffset &&
				   oldAboveHeight == floor.Height &&
				   oldRotAngle == floor.BlockAngle);
		}
		//编辑上部面板相关
		public void OnParam(Toggle toggle)
		{

			if (toggle.isOn)
			{
				// Refreshing the snapshots here means the commit on close compares against the
				// values at panel open, not at Show.
				CloseOthersPanel(panelParam);
				Room room = floor.GetRoom();
				oldName = room.name;
				oldUserID = room.UserID;
				txtName.text = string.IsNullOrEmpty(oldName) ? string.Empty : room.name;
				txtUserID.text = string.IsNullOrEmpty(oldUserID) ? string.Empty : room.UserID;

				fillingFields = true;
				oldGridSize = floor.BlockSize;
				// The handlers ignore these settings, so 1.234 is shown as 1.23 but kept as is.
				txtTexW.text = oldGridSize.x.ToString("F2");
				txtTexH.text = oldGridSize.y.ToString("F2");

				oldGridOffset = floor.BlockOffset;
				txtOffX.text = oldGridOffset.x.ToString("F2");
				txtOffY.text = oldGridOffset.y.ToString("F2");

				oldAboveHeight = floor.Height;
				txtAbove.text = oldAboveHeight.ToString("F2");
				oldRotAngle = floor.BlockAngle;
				txtRot.text = oldRotAngle.ToString("F2");
				fillingFields = false;
				// Set after fillingFields is cleared, so a changed value raises OnViewSelect,
				// which writes the same setting back.
				tglViewPick.isOn = SceneLoader.Instance.GetDisplaySetting().GetPickable(floor.ID);
			}
			else
			{
				AcceptModify();
				StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(panelParam));
			}
		}

		//编辑属性列表
		public void OnProperty(Toggle toggle)
		{
			if (toggle.isOn)
			{
				// Rebuilds the list from the dictionary on each opening, so buttons that were
				// removed or added earlier are replaced.
				CloseOthersPanel(panelProperty);
				ResetPropertyButtons();
			}
			else
			{
				StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(panelProperty));
			}
		}

		//隐藏
		public void OnHide(Toggle toggle)
		{
			CloseParamPanel();
			ClosePropertyPanel();
			// Visibility is written directly and no command is recorded for it.
			if (toggle.isOn != floor.StateShow)
			{
				floor.StateShow = toggle.isOn;
			}
		}

		//进入
		public void OnEntry()
		{
			CommandManager.Instance.Execute(new CmdChangeObjectLevel(floor.GetRoom()));
		}

		#region  param

		//改变ID
		public void OnUserIDChange(string newID)
		{
			// Surrounding spaces are dropped, so " A1 " is stored as "A1". Empty input clears an
			// existing ID. A free ID is applied with a command. An ID held by another object
			// reverts the field, shows a message for 3 seconds, and adds a ColorFlash to that
			// object. An ID already held by this room changes nothing.
			string trimID = newID.Trim();
			if (string.IsNullOrEmpty(trimID))
			{
				if (floor.GetRoom().UserID != trimID)
				{
					CommandManager.Instance.Execute(new CmdChangeUserID(floor.GetRoom(), string.Empty));
				}
				return;
			}
			BaseObject bo = UserObjectManager.Instance.FindObject(trimID);
			if (bo == null)
			{
				if (floor.GetRoom().UserID != trimID)
				{
					CommandManager.Instance.Execute(new CmdChangeUserID(floor.GetRoom(), trimID));
				}
			}
			else if (bo != floor.GetRoom())
			{
				txtUserID.text = string.IsNullOrEmpty(floor.GetRoom().UserID) ? string.Empty : floor.GetRoom().UserID;
				InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + trimID, 3.0f);

				ColorFlash cf = bo.gameObject.AddComponent<ColorFlash>();
				cf.id = bo.ID;
			}
		}
		void OnChangeTextureWidth(string input)
		{
			if (fillingFields || string.IsNullOrEmpty(input))
			{
				return;
			}
			float texW;
			if (float.TryParse(input, out texW))
			{
				// Replaces only x of the block size and then rebuilds the room. The offset and
				// rotation handlers set their property without a rebuild.
				Vector2 texScale = floor.BlockSize;
				texScale.x = texW;
				floor.BlockSize = texScale;
				floor.GetRoom().Build();
			}

		}
		void OnChangeTextureHeight(string input)
		{
			if (fillingFields || string.IsNullOrEmpty(input))
			{
				return;
			}
			float texH;
			if (float.TryParse(input, out texH))
			{
				Vector2 texScale = floor.BlockSize;
				texScale.y = texH;
				floor.BlockSize = texScale;
				floor.GetRoom().Build();
			}
		}
		void OnChangeOffsetX(string input)
		{
			if (fillingFields || string.IsNullOrEmpty(input))
			{
				return;
			}
			float offX;
			if (float.TryParse(input, out offX))
			{
				Vector2 offset = floor.BlockOffset;
				offset.x = offX;
				floor.BlockOffset = offset;
			}
		}
		void OnChangeOffsetY(string input)
		{
			if (fillingFields || string.IsNullOrEmpty(input))
			{
				return;
			}
			float offY;
			if (float.TryParse(input, out offY))
			{
				Vector2 offset = floor.BlockOffset;
				offset.y = offY;
				floor.BlockOffset = offset;
			}
		}
		void OnChangeAbove(string input)
		{
			if (fillingFields || string.IsNullOrEmpty(input))
			{
				return;
			}
			float top;
			if (float.TryParse(input, out top))
			{
				floor.Height = top;
				floor.GetRoom().Build();
			}
		}
		void OnChangeRotation(string input)
		{
			if (fillingFields || string.IsNullOrEmpty(input))
			{
				return;
			}
			float rotAngle;
			if (float.TryParse(input, out rotAngle))
			{
				floor.BlockAngle = rotAngle;
			}
		}
		void OnChangeName(string input)
		{
			// Has no fillingFields check, so it runs on every keystroke and also when OnParam
			// fills the name field with the current name.
			floor.GetRoom().name = input;
		}

		public void OnViewSelect(bool togle)
		{
			SceneLoader.Instance.GetDisplaySetting().SetPickable(floor.ID, togle);

		}

		public void OnClickSaveCamInfo()
		{
			// Stores the camera position and its orbit target in the room's local space as a
			// two-element array, [position, target], so the pair stays relative to the room's
			// transform.
			Vector3 pos = OrbitCamera.Instance.cam.transform.position;
			Vector3 target = OrbitCamera.Instance.target.transform.position;
			Vector3 exPorts3 = floor.GetRoom().transform.InverseTransformPoint(pos);
			Vector3 exPorts = floor.GetRoom().transform.InverseTransformPoint(target);
			floor.GetRoom().CamInfo = new[] { exPorts3, exPorts };
		}
		#endregion

		//属性编辑
		public void OnClickAddPorpertyButton()
		{
			AddPropertyButton(Language.get("属性"), Language.get("属性值"), floor.GetRoom());
		}
		public void OnClickSubPorpertyButton()
		{
			// Removes only the first selected button. If RemoveProperty returns true, the whole
			// list is rebuilt from the dictionary. The scene is marked dirty even when nothing was
			// selected.
			bool tip = false;
			for (int i = 0; i < propertyItemTrans.childCount; i++)
			{
				PropertyButton proItem = propertyItemTrans.GetChild(i).GetComponent<PropertyButton>();
				if (proItem != null && proItem.isSelected)
				{
					bool resetAll = false;
					if (proItem.RemoveProperty())
					{
						resetAll = true;
					}
					Destroy(proItem.gameObject);
					tip = true;
					if (resetAll)
					{
						ResetPropertyButtons();
					}
					break;
				}
			}
			if (!tip)
			{
				Debug.Log("请先选择需要移除的属性!");
			}
			CommandManager.Instance.DirtyScene = true;
		}
		void AddPropertyButton(string k, string v, Room room)
		{
			// A PropertyButton is added when the prefab has none. Each call marks the scene dirty,
			// so rebuilding the list also does so.
			GameObject buttonGbj = Instantiate(propertyButtonPrefab);
			buttonGbj.transform.SetParent(propertyItemTrans);

			PropertyButton pbutton = buttonGbj.GetComponent<PropertyButton>();
			if (pbutton == null)
			{
				pbutton = buttonGbj.AddComponent<PropertyButton>();
			}

			pbutton.ResetIndex();
			pbutton.SetKeyValue(k, v, room);
			CommandManager.Instance.DirtyScene = true;
		}
		void ResetPropertyButtons()
		{
			// Destroy takes effect only at the end of the frame, so DetachChildren removes the old
			// buttons from the container at once. Without it, childCount would still count them
			// while the new buttons are added.
			for (int i = 0; i < propertyItemTrans.childCount; i++)
			{
				Destroy(propertyItemTrans.GetChild(i).gameObject);
			}
			propertyItemTrans.DetachChildren();

			Room room = floor.GetRoom();
			foreach (var item in room.propertyDict)
			{
				AddPropertyButton(item.Key, item.Value, room);
			}
		}

		public void OnDelete()
		{
			// Deletes through the floor's parent object ID rather than through the floor itself.
			CommandManager.Instance.Execute(new CmdDestroyRoom(floor.ParentObject.ID));
		}
	}
}
