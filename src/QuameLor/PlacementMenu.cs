/*
 * Drives the context menu shown for a selected Placement or GuideRobot. It offers three panels:
 * parameters, data points and key/value properties, plus the edit, batch, copy, mirror, delete and
 * billboard actions. Init binds a cn or en set of panels and wires the input callbacks. Opening
 * one panel through its toggle closes the other two. Text and toggle edits write straight onto the
 * placement. When the parameter panel closes, AcceptModify compares height, rotation and size with
 * the snapshot taken on opening and submits the differences as one command group. While a panel is
 * open the SimpleHandle is disabled, and it is enabled again when the panel closes.
 */
using System.Collections.Generic;
using UnityEngine;
using BillboardPanel = GallaTo.BillboardPanel;
using UnityEngine.UI;
using Dranonor;
using EventType = Dranonor.EventType;

namespace QuameLor
{
    /// <summary>
    /// Menu bound to one placement at a time; Show sets the placement, and OnDelete or hiding the
    /// menu clears it.
    /// </summary>
    [Beebyte.Obfuscator.Skip]
    public class PlacementMenu : BaseMenu
    {
        public GameObject panelParam_cn;            //定制菜单
        public GameObject panelDataPoint_cn;        //数据点显示
        public GameObject panelProperty_cn;         //属性键值对
        public GameObject panelParam_en;            //定制菜单
        public GameObject panelDataPoint_en;        //数据点显示
        public GameObject panelProperty_en;         //属性键值对

        /// <summary>
        /// The active panel set, picked from the cn or en fields in Init; every lookup and the
        /// CloseOthersPanel comparisons use these three.
        /// </summary>
        public GameObject panelParam;            //定制菜单
        public GameObject panelDataPoint;        //数据点显示
        public GameObject panelProperty;         //属性键值对

        public Toggle toggleParam;
        public Toggle toggleDataPoint;
        public Toggle toggleProperty;

        protected Placement placement;
        protected InputField txtL, txtW, txtH, txtAbove, txtRot;
        protected Toggle tglViewHidden;
        protected Toggle tglViewPick;
        protected Toggle tglReceiveData;
        protected Button btnSaveCaminfo;

        /// <summary>
        /// Snapshot of the placement taken each time the parameter panel opens; AcceptModify
        /// compares body size, above-floor height and Y rotation against it.
        /// </summary>
        private string oldDescrip, oldUserID, oldSceneID;
        private Vector3 oldBodySize;
        private float oldAboveHeight;
        private float oldRotYAngle;
        private bool oldViewShown;
        private bool oldViewPick;
        private bool oldReceiveData;

        //模型备注，绑定ID，自定义ID
        protected InputField txtName, txtBundleID, txtUserID;
      
        /// <summary>
        /// Toggles built for the current data point panel, one per entry of MonitorManager's
        /// setting list; they are rebuilt on every open.
        /// </summary>
        private List<Toggle> dataPointList = new List<Toggle>();
        private Transform dataPointItemTrans;
        /// <summary>
        /// Template for data point toggles, loaded once in Init from Resources.
        /// </summary>
        private GameObject togglePrefab;

        //属性键值对
        public GameObject propertyButtonPrefab;
        /// <summary>
        /// Parent of the property buttons; its child count is what the remove and rebuild loops
        /// walk.
        /// </summary>
        private Transform propertyItemTrans;


        //数据点显示设置相关按键
        protected Text dataPointGuide;
        /// <summary>
        /// Grid holding the data point toggles; its top padding changes with the guide text so the
        /// items sit below it.
        /// </summary>
        protected GridLayoutGroup dpLayoutGroup;
      
        //BillBoard
        public GameObject billboard;

        protected override void Init()
        {
            base.Init();

            // Tag identifying this menu to the base menu logic.
            this.menuTag = "Placement";

            togglePrefab = Resources.Load<GameObject>("uGUI/MiniMenu/Prefabs/Toggle");

            // Only the exact value "cn" selects the Chinese panels; any other language value falls
            // back to the English set.
            if (Language.language == "cn")
            {
                panelParam = this.panelParam_cn;
                panelDataPoint = this.panelDataPoint_cn;
                panelProperty = this.panelProperty_cn;

            }
            else
            {
                panelParam = this.panelParam_en;
                panelDataPoint = this.panelDataPoint_en;
                panelProperty = this.panelProperty_en;

            }

            // Every path below must exist in the chosen panel: FindChild returns null for a
            // missing child and GetComponent on it then throws, aborting Init.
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

           
            // Text fields report on onEndEdit, so a value is applied once editing finishes, not on
            // each keystroke.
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
            // The billboard is hidden only when the language is exactly "en"; other non-cn
            // languages use the English panels but keep it.
            if(Language.language == "en"&&billboard!=null)
            {
                billboard.gameObject.SetActive(false);
            }

        }

        void Start()
        {
            // All three panels start hidden; a panel is shown only via CloseOthersPanel when its
            // toggle turns on.
            panelParam.SetActive(false);
            panelDataPoint.SetActive(false);
            panelProperty.SetActive(false);
            ShowDataPointGuide(true);
        }

        public override bool CheckType(BaseObject bo)
        {
            // Accepts both placements and guide robots; Show then casts to Placement, so a guide
            // robot must be a Placement to get a non-null target.
            return bo.ClsID == E_ClassType.Placement || bo.ClsID == E_ClassType.GuideRobot;
        }


        public override bool Show(bool show, BaseObject obj)
        {
            // CloseOthersPanel(null) runs before the placement field is replaced, so the close
            // helpers (and any deploy event they fire) act on the previously shown placement.
            base.Show(show, obj);
            CloseOthersPanel(null);

            this.show = show;
            if (show)
            {
                placement = obj as Placement;
                if (placement == null)
                {
                    Debug.LogError("placement == null");
                }
            }
            else
            {
                placement = null;
            }

            return show;
        }


        protected void ShowDataPointGuide(bool show)
        {
            if(show)
            {
                // With the guide text shown the grid starts 30 units down instead of 10, leaving
                // room for the guide above the items.
                dpLayoutGroup.padding.top = 30;
                dataPointGuide.enabled = true;
            }
            else
            {
                dataPointGuide.enabled = false;
                dpLayoutGroup.padding.top = 10;
            } 
        }

        protected void CloseParamPanel()
        {
            // Turning the toggle off raises its onValueChanged; it is touched only when the panel
            // is active so a closed panel's toggle stays as it is.
            if (panelParam.activeSelf)
            {
                toggleParam.isOn = false;
            }

            //当前正在创建对象时，不应该修改状态
            if (placement && DeployManager.Instance && DeployManager.Instance.IsDeploying)
            {
                EventManager.Instance.FireEvent(null, EventType.DeployObjects, new EventParamsDeployObjects(new List<BaseObject>() { placement }));
            }
        }

        protected void CloseDataPointPanel()
        {
            if (panelDataPoint.activeSelf)
            {
                toggleDataPoint.isOn = false;
            }

            //当前正在创建对象时，不应该修改状态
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

            //当前正在创建对象时，不应该修改状态
            if (placement && DeployManager.Instance && DeployManager.Instance.IsDeploying)
            {
                EventManager.Instance.FireEvent(null, EventType.DeployObjects, new EventParamsDeployObjects(new List<BaseObject>() { placement }));
            }
        }

        protected virtual void CloseOthersPanel(GameObject showPanel)
        {
            //关闭其他panel之前，如果panel参数有修改，则提交修改

            if (this.panelParam != showPanel)
            {
                CloseParamPanel();
            }
            if (this.panelDataPoint != showPanel)
            {
                CloseDataPointPanel();
            }
            if (this.panelProperty != showPanel)
            {
                ClosePropertyPanel();
            }

            if (showPanel != null)
            {
                // The panel is positioned with the base menu's GetDialogPos before it is
                // activated, so it never appears at a stale spot.
                RectTransform rt = showPanel.transform as RectTransform;
                rt.anchoredPosition = GetDialogPos(rt);

                showPanel.SetActive(true);
            }
        }

        /// <summary>
        /// Builds commands for the difference between the snapshot and the placement's current
        /// values. Example: height 1.0 to 1.5 moves by (0, 0.5, 0); rotation 30 to 45 rotates by
        /// Euler(0, 15, 0); size (2, 1, 4) to (3, 1, 4) scales by (1.5, 1, 1).
        /// </summary>
        protected virtual void AcceptModify()
        {
            if (placement == null)
            {
                return;
            }
            List<BaseCommand> listCmd = new List<BaseCommand>();

            if (placement.AboveFloor != oldAboveHeight)
            {
                listCmd.Add(new CmdMovePositon(placement, new Vector3(0, placement.AboveFloor - oldAboveHeight, 0)));
            }
            if (placement.RotYAngle != oldRotYAngle)
            {
                listCmd.Add(new CmdRotation(placement, Quaternion.Euler(0, placement.RotYAngle - oldRotYAngle, 0)));
            }
            if (placement.BodySize != oldBodySize)
            {
                // Scale is the per-axis ratio of new to old size, since the edit fields hold
                // absolute sizes rather than factors.
                Vector3 scale = new Vector3(placement.BodySize.x / oldBodySize.x, placement.BodySize.y / oldBodySize.y, placement.BodySize.z / oldBodySize.z);
                listCmd.Add(new CmdScale(placement, Vector3.zero, scale));
            }

            // All changes go into one "ItemParam" group between Begin and Commit, so several edits
            // form a single command entry; nothing is submitted when nothing changed.
            if (listCmd.Count > 0)
            {
                CommandManager.Instance.Begin("ItemParam");
                for (int i = 0; i < listCmd.Count; i++)
                {
                    CommandManager.Instance.Push(listCmd[i]);
                }
                CommandManager.Instance.Commit();
            }
        }

        public void OnParam(Toggle toggle)
        {
            if (toggle.isOn)
            {
                CloseOthersPanel(panelParam);
                // Length shows x, width shows z and height shows y, each formatted with two
                // decimals, for example 1.5 as "1.50"; the length, width and height handlers write
                // back to the same axes.
                txtName.text = placement.name;

                txtBundleID.text = placement.GetBundleObj().id;
                txtUserID.text = (string.IsNullOrEmpty(placement.UserID) ? string.Empty : placement.UserID);


                Vector3 size = placement.BodySize;
                txtL.text = size.x.ToString("F2");
                txtW.text = size.z.ToString("F2");
                txtH.text = size.y.ToString("F2");
                txtAbove.text = placement.AboveFloor.ToString("F2");
                txtRot.text = placement.RotYAngle.ToString("F2");
                // Setting these toggles raises their onValueChanged listeners, which write the
                // same values back into the display setting and placement.
                tglViewPick.isOn = SceneLoader.Instance.GetDisplaySetting().GetPickable(placement.ID);
                tglViewHidden.isOn = SceneLoader.Instance.GetDisplaySetting().GetHidden(placement.ID);
                tglReceiveData.isOn = placement.ReceiveDataEnabled;


                // The snapshot is taken after the fields are filled and before any edit, so
                // AcceptModify measures only changes made while this panel is open.
                oldBodySize = placement.BodySize;
                oldAboveHeight = placement.AboveFloor;
                oldRotYAngle = placement.RotYAngle;
                oldViewShown = tglViewHidden.isOn;
                oldViewPick = tglViewPick.isOn;
                oldReceiveData = placement.ReceiveDataEnabled;

                if (SimpleHandle.Instance)
                {
                    SimpleHandle.Instance.Enabled(false);
                }
            }
            else
            {
                // Changes are committed before the panel closes, at the end of the frame, through
                // MiniMenu's coroutine.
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

                //不确定setting list是否发生变化
                for (int i = 0; i < dataPointList.Count; i++)
                {
                    Destroy(dataPointList[i]);
                }
                dataPointList.Clear();
                // Old toggle objects are destroyed as children of the items container; Destroy
                // takes effect at the end of the frame.
                for (int i = 0; i < dataPointItemTrans.childCount; i++)
                {
                    Destroy(dataPointItemTrans.GetChild(i).gameObject);
                }

                for (int i = 0; i < MonitorManager.Instance.settingList.Count; i++)
                {
                    // If the monitor data has no item set, every toggle starts off; otherwise a
                    // toggle is on when its type name is in the set.
                    MonitorData md = placement.GetOrCreateMonitorData();

                    Toggle tgl = Instantiate(togglePrefab).GetComponent<Toggle>();
                    string typeName= MonitorManager.Instance.settingList[i];
                    tgl.name = typeName;
                    tgl.transform.FindChild("Label").GetComponent<Text>().text = typeName;
                    if (md.Items != null)
                    {                      
                        tgl.isOn = md.Items.Contains(typeName);
                    }
                    else
                    {
                        tgl.isOn = false;
                    }
                   
                    // The lambda captures this iteration's tgl, so each toggle reports itself; its
                    // name is the type name OnChangeDataPointType matches on.
                    tgl.onValueChanged.AddListener((a) => { OnChangeDataPointType(tgl); });
                    tgl.transform.SetParent(dataPointItemTrans);
                    dataPointList.Add(tgl);
                }
                // The guide text stays visible only when there are no data point types to list.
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


        //进入布告栏编辑状态
        public void OnBillboard()
        {
            // Does nothing when no billboard panel exists; otherwise hands the placement to it and
            // hides the handle and mini menu.
            if (BillboardPanel.Instance)
            {
                BillboardPanel.Instance.SetShow(placement);
                SimpleHandle.Instance.Hide();
                MiniMenu.Instance.Show(false);
            }

        }

        //进入编辑状态
        public void OnEdit()
        {
            CloseParamPanel();
            CloseDataPointPanel();
            ClosePropertyPanel();

            if (placement != null)
            {
                // The frustum is hidden only for video probes; the cast result is used only under
                // that class check.
                VideoProbe probe = placement as VideoProbe;
                if (placement.ClsID == E_ClassType.Video_Probe)
                    probe.HideFrustumBody();
            }

            // Switches to handle editing: the control handle takes the whole current selection,
            // not just this placement.
            SelectState.Instance.showHandle = true;
            CtrlHandle.Instance.SetTargets(Selector.Instance.SelectedList);
            SimpleHandle.Instance.Hide();
            MiniMenu.Instance.Show(false);
        }

        //进入批量编辑状态
        public void OnBatch()
        {
            CloseParamPanel();
            CloseDataPointPanel();
            ClosePropertyPanel();
            
            // Batch editing is entered only for a single selection, passing that object's ID to
            // the batch state.
            if(Selector.Instance.IsSingleSelected())
            {
                BaseObject bo = Selector.Instance.SelectedList[0];
                StateManager.Instance.ChangeState(typeof(BatchObjectState).Name, bo.ID);
            }
        }

        public void OnCopy()
        {
            CloseParamPanel();
            CloseDataPointPanel();
            ClosePropertyPanel();

            // Cloning, deploy registration, selection change and offset move all sit in one "Clone
            // Selection" group.
            CommandManager.Instance.Begin("Clone Selection");

            CmdCloneSelection cmd = new CmdCloneSelection();
            CommandManager.Instance.Execute(cmd);
            List<BaseObject> listNewObjs = cmd.GetResultList();

            // While deploying, each clone is registered with the deploy manager and then all
            // clones are announced in one DeployObjects event.
            if (DeployManager.Instance && DeployManager.Instance.IsDeploying)
            {
                for (int i = 0; i < listNewObjs.Count; i++)
                {
                    DeployManager.Instance.OnCreateObject(listNewObjs[i]);
                }             
                EventManager.Instance.FireEvent(null, EventType.DeployObjects, new EventParamsDeployObjects(listNewObjs));
            }

            CommandManager.Instance.Execute(new CmdChangeSelection(Selector.Instance.SelectedList, listNewObjs));

            // Bounds are taken after the selection switches to the clones, so they cover the new
            // objects. Example: extents (2, 1, 4) give an offset of (1, 0, -2), moving the copies
            // half an extent along +x and -z.
            Bounds bounds = Selector.Instance.CalculateSelectedBounds();
            Vector3 offset = Vector3.zero;
            offset.x = bounds.extents.x * 0.5f;
            offset.z = -bounds.extents.z * 0.5f;
            CommandManager.Instance.Execute(new CmdMoveObjects(listNewObjs, offset));

            CommandManager.Instance.Commit();
        }

     

        public void OnMirror()
        {
            CloseParamPanel();
            CloseDataPointPanel();
            ClosePropertyPanel();
            CommandManager.Instance.Execute(new CmdMirrorSelection());
        }

        public void OnDelete()
        {
            CloseParamPanel();
            CloseDataPointPanel();
            ClosePropertyPanel();
            CommandManager.Instance.Execute(new CmdDestroySelection());
            // The reference is dropped because the selection, including this placement, has just
            // been destroyed.
            placement = null;
        }

        public void OnNameChange(string input)
        {
            // The name is written straight to the object, outside the command system and
            // AcceptModify.
            if (input != placement.name)
            {
                placement.name = input;
            }
        }

        public void OnBundleIDChange(string newID)
        {
            // Any edit is reverted to the bundle object's id, so the field only displays the bound
            // ID.
            if (newID != placement.GetBundleObj().id)
            {
                txtBundleID.text = placement.GetBundleObj().id;
            }
        }

        public void OnUserIDChange(string newID)
        {            
            // Input is trimmed first, so " A1 " is stored and checked as "A1".
            string input = newID.Trim();
            if (string.IsNullOrEmpty(input))
            {
                //清空自定义ID
                if (placement.UserID != input)
                {
                    CommandManager.Instance.Execute(new CmdChangeUserID(placement, string.Empty));
                }
                return;
            }
            // The lookup decides the case: no owner lets the change through; the placement itself
            // as owner changes nothing; another owner rejects the edit.
            BaseObject sameUserIDObj = UserObjectManager.Instance.FindObject(input);
            if (sameUserIDObj == null)
            {
                //找不到相同的UserID，可以正常修改                
                if (placement.UserID != input)
                {
                    CommandManager.Instance.Execute(new CmdChangeUserID(placement, input));
                }
            }
            else
            {
                //存在相同的UseID时
                if (sameUserIDObj != placement)
                {
                    // On a clash the field is reset to the current ID, a message is shown (or
                    // logged when no info panel exists), and the other object is made to flash.
                    txtUserID.text = (string.IsNullOrEmpty(placement.UserID) ? string.Empty : placement.UserID);
                    if (InfoPushPanel.Instance != null)
                    {
                        InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + input, 3);
                    }
                    else
                    {
                        Debug.Log("存在同名的UserID : " + input);
                    }

                    //让重复项闪烁
                    ColorFlash cf = sameUserIDObj.gameObject.AddComponent<ColorFlash>();
                    cf.id = sameUserIDObj.ID;
                }
            }
        }

        public void OnParamLengthChange(string input)
        {
            // Empty input is ignored and the current value stays; AcceptModify later turns the new
            // size into a command when the parameter panel closes.
            if (string.IsNullOrEmpty(input))
            {
                return;
            }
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
            // Height above the floor is set directly; AcceptModify later turns the change into a
            // move command.
            placement.AboveFloor = float.Parse(input);
        }

        public void OnParamRotationChange(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }
            // Y rotation in degrees is set directly; AcceptModify later turns the change into a
            // rotation command.
            placement.RotYAngle = float.Parse(input);
        }

        public void OnViewSelect(bool togle)
        {
            // Pickability and visibility are stored in the scene display setting keyed by the
            // placement ID, not on the placement itself.
            SceneLoader.Instance.GetDisplaySetting().SetPickable(placement.ID, togle);
        }

        public void OnViewHidden(bool togle)
        {
            SceneLoader.Instance.GetDisplaySetting().SetHidden(placement.ID, togle);
        }

        public void OnReceiveData(bool togle)
        {
            // Stored directly on the placement; OnParam reads it back when filling this toggle.
            placement.ReceiveDataEnabled = togle;
        }

        //保存当前摄像机位置到点位对象上
        public void OnClickSaveCamInfo()
        {

            Vector3 pcamPos = OrbitCamera.Instance.cam.transform.position;

            Vector3 pcamTarget = OrbitCamera.Instance.target.transform.position;

            // Camera position and orbit target are stored in the placement's local space, so they
            // follow the placement when it is later moved, rotated or scaled.
            Vector3 locPos = placement.transform.InverseTransformPoint(pcamPos);
            Vector3 locTarget = placement.transform.InverseTransformPoint(pcamTarget);

            // The array holds the position first and the target second.
            placement.CamInfo = new Vector3[] { locPos, locTarget };
        }

        /// <summary>
        /// Maps a data point toggle back to its type by name and adds or removes that name in the
        /// monitor data, creating the item set on first use; a HashSet makes repeated adds
        /// harmless.
        /// </summary>
        private void OnChangeDataPointType(Toggle toggle)
        {
            for (int i = 0; i < MonitorManager.Instance.settingList.Count; i++)
            {
                if (MonitorManager.Instance.settingList[i] == toggle.name)
                {                
                    MonitorData md = placement.GetOrCreateMonitorData();
                    if (md.Items == null)
                    {
                        md.Items = new HashSet<string>();
                    }
                    if (toggle.isOn)
                    {
                        md.Items.Add(toggle.name);
                    }
                    else
                    {
                        md.Items.Remove(toggle.name);
                    }
                }
            }
           
        }
    
        public void OnClickAddPorpertyButton()
        {
            // Adds a button with the localized default key and value labels for the current
            // placement.
            AddPropertyButton(Language.get("属性"), Language.get("属性值"), placement);
        }

        /// <summary>
        /// Removes only the first selected button, then stops; when RemoveProperty reports true,
        /// the list is rebuilt from the placement's dictionary.
        /// </summary>
        public void OnClickSubPorpertyButton()
        {
            bool bHadSelected = false;
            for (int i = 0; i < propertyItemTrans.childCount; i++)
            {
                PropertyButton pb = propertyItemTrans.GetChild(i).GetComponent<PropertyButton>();
                if (pb != null && pb.isSelected)
                {
                    bool bNeedClearPanels = false;
                    if (pb.RemoveProperty())
                    {
                        bNeedClearPanels = true;
                    }
                    // Destroy takes effect at the end of the frame, so the button still counts as
                    // a child during this call.
                    Destroy(pb.gameObject);         
                    bHadSelected = true;

                    if(bNeedClearPanels)
                    {
                        ResetPropertyButtons();
                    }
                    break;
                }
            }

            if (!bHadSelected)
            {
                Debug.Log("请先选择需要移除的属性!");
            }
        }

        private void AddPropertyButton(string k,string v ,Placement p)
        {
            // Parented under the items container; the component is added if the prefab lacks it.
            GameObject go = Instantiate(propertyButtonPrefab);
            go.transform.SetParent(propertyItemTrans);

            PropertyButton pb = go.GetComponent<PropertyButton>();
            if (pb == null)
            {
                pb = go.AddComponent<PropertyButton>();
            }

            //将当前Button的Index设为最后一个
            pb.ResetIndex();
            pb.SetKeyValue(k,v,p);
        }

        /// <summary>
        /// Rebuilds the buttons from propertyDict in its enumeration order.
        /// </summary>
        private void ResetPropertyButtons()
        {
            for (int i = 0; i < propertyItemTrans.childCount; i++)
            {
                Destroy(propertyItemTrans.GetChild(i).gameObject);
            }
            // Detaching right away takes the destroyed buttons, which stay alive until the end of
            // the frame, out of the container, so only the rebuilt buttons remain as children.
            propertyItemTrans.DetachChildren();
            foreach(var v in placement.propertyDict)
            {
                AddPropertyButton(v.Key,v.Value,placement);
            }
        }
    }


}
