/*
 * Application entry for the scene editor, built on BaseApp. It registers the selection and
 * drag-placement states, loads and builds the scene in SetupScene, then enables selection and
 * camera input, switches to the preview state and marks the app initialised in SetupComplete.
 * SetupCatalogPanelFromJson turns the bundle library JSON's class, family and group tree into
 * catalog entries and appends fixed function entries for routes, points, text, viewpoint and
 * custom textures. CatalogClickCallback maps a clicked bundle's type to an editor state and its
 * argument. Each frame two key chords are polled, and OnGUI forwards the tooltip once initialised.
 */
using UnityEngine;
using DragIcon = QuameLor.DragIcon;
using Dranonor;
using System.Collections;
using System.Collections.Generic;
using LitJson;

namespace GallaTo
{
    public class OblarenApp : BaseApp
    {
        private GameObject vpPanel;

        public OblarenApp() 
        {

        }

        protected override void RegisterStates()
        {
            //添加状态
            StateManager.Instance.RegisterState<SelectState>();
            StateManager.Instance.RegisterState<DragPlacementState>();
        }

        private void UpdateViewport()
        { }

        void SetupCatalogPanelFromJson()
        {
            // Without a state key the library JSON counts as malformed, and the method returns
            // before adding any entry, the fixed function entries below included.
            if (!bundleLibJsonData.Inst_Object.ContainsKey("state")) {//配置文件有错误
                Debug.Log("json didnt contain state");
                return;
            }

            // Walks three levels: content holds classes, each class's children are families, and
            // each family's children are groups; every group becomes one catalog entry filed under
            // its class and family titles with its id.
            JsonData classList = bundleLibJsonData["content"];
            for (int i = 0; i < classList.Count; i++)
            {//场景物体，infra,rooms,tools
                JsonData clsObj = classList[i];
                string clsName = clsObj["title"].ToString();
                JsonData subFamilyList = clsObj["children"];
                // init starts false and is set back to false after each entry, so every AddObject
                // call here passes false.
                bool init = false;
                for (int j = 0; j < subFamilyList.Count; j++)
                {//wall,window door floor
                    JsonData famObj = subFamilyList[j];
                    string famName = famObj["title"].ToString();
                    JsonData groupList = famObj["children"];
                    for (int k = 0; k < groupList.Count; k++)
                    {//具体的物体
                        JsonData group = groupList[k];
                        string grpName = group["title"].ToString();
                        string grpID = group["id"].ToString();
                        CatalogPanel.Instance.AddObject(clsName, famName, grpName, grpID, init);
                        init = false;
                    }
                }
            }

            //自定义路线可以视为是一种节点间的建筑
            string[] route_id = { "RedRoute", "BlueRoute", "GreenRoute" };
            // route_id and route_name are paired by index, so both arrays must keep the same
            // length and order; each id also names its icon under GUI/CatalogCustom.
            string[] route_name = { "红色线路", "蓝色线路", "绿色线路" };

            for (int i = 0; i < route_id.Length; i++) {
                BundleObj routeBundle = new BundleObj();
                routeBundle.id = route_id[i];
                routeBundle.title = route_name[i];
                routeBundle.type = BundleType.Route;
                routeBundle.icon = Resources.Load<Texture2D>("GUI/CatalogCustom/" + routeBundle.id);
                // The catalog entry is added only when AddBundleObj accepts the bundle, and the
                // same pattern guards each fixed entry below.
                if(BundleLibrary.Instance.AddBundleObj(routeBundle))
                    CatalogPanel.Instance.AddObject(Language.get("Function"),Language.get("线路"), routeBundle.title, routeBundle.id);
            }
           

            BundleObj wayPoint = new BundleObj();
            wayPoint.id = "WayPoint";
            wayPoint.title = Language.get("路点");
            wayPoint.type = BundleType.WayPoint;
            wayPoint.icon = Resources.Load<Texture2D>("GUI/CatalogCustom/WayPoint");
            if (BundleLibrary.Instance.AddBundleObj(wayPoint))
                CatalogPanel.Instance.AddObject(Language.get("Function"), Language.get("虚拟物体"), wayPoint.title, wayPoint.id);

            BundleObj wayPoint1 = new BundleObj();
            wayPoint1.id = "PositionPoint";
            wayPoint1.title = "位置点";
            wayPoint1.type = BundleType.PosPoint;
            // The position point borrows the WayPoint icon.
            wayPoint1.icon = Resources.Load<Texture2D>("GUI/CatalogCustom/WayPoint");
            if (BundleLibrary.Instance.AddBundleObj(wayPoint1))
                CatalogPanel.Instance.AddObject(Language.get("Function"), Language.get("虚拟物体"), wayPoint1.title, wayPoint1.id);


            BundleObj text3d = new BundleObj();
            text3d.id = "Text3D";
            text3d.title = "文字";
            text3d.type = BundleType.Test3D;
            text3d.icon = Resources.Load<Texture2D>("GUI/CatalogCustom/Text3D");
            if (BundleLibrary.Instance.AddBundleObj(text3d))
                CatalogPanel.Instance.AddObject(Language.get("Function"), Language.get("虚拟物体"), text3d.title, text3d.id);

            BundleObj viewpoint = new BundleObj();
            viewpoint.id = "ViewPoint";
            viewpoint.title = "视点";
            // The viewpoint uses BundleType.Count, so a click on it lands in the Count branch of
            // CatalogClickCallback; it borrows the Text3D icon.
            viewpoint.type = BundleType.Count;
            viewpoint.icon = Resources.Load<Texture2D>("GUI/CatalogCustom/Text3D");
            if (BundleLibrary.Instance.AddBundleObj(viewpoint))
                CatalogPanel.Instance.AddObject(Language.get("Function"), Language.get("虚拟物体"), viewpoint.title, viewpoint.id);

            //添加贴图
            BundleObj customTextureAdd = new BundleObj();
            customTextureAdd.id = "CustomAdd";
            customTextureAdd.title = Language.get("添加");
            customTextureAdd.icon = Resources.Load<Texture2D>("GUI/CatalogCustom/CustomAdd");
            customTextureAdd.type = BundleType.Custom;
            if (BundleLibrary.Instance.AddBundleObj(customTextureAdd))
                CatalogPanel.Instance.AddObject(Language.get("Function"), Language.get("用户自定义贴图"), customTextureAdd.title, customTextureAdd.id);
        }

        void CatalgoFimalyChange(int familyIdx, string familyName)
        {
            // Hides the drag icon whenever the catalog family changes.
            DragIcon.Instance.ShowIcon(false);
        }

        void CatalogDeleteCallback(ClassInfo clsInfo, BundleObj bundleObj) {
            Debug.Log("删除贴图....");
        }
        /// <summary>
        /// Routes a catalog click to an editor state chosen by the bundle type; several string
        /// arguments join the bundle ID and a flag or floor ID with a semicolon.
        /// </summary>
        void CatalogClickCallback(ClassInfo clsInfo, BundleObj bundleObj)
        {
            string dName = bundleObj.type.ToString();
            // FloorPlan.current is dereferenced before the switch, so a click of any type needs a
            // current floor plan.
            string floorID = FloorPlan.current.ID;
            switch (bundleObj.type)
            {
                case BundleType.DataPoint:
                    StateManager.Instance.ChangeState("DragDataPointState", bundleObj);
                    break;
                case BundleType.Placement://摆放东西，如沙发，茶几等
                    StateManager.Instance.ChangeState("DragPlacementState", bundleObj);         
                    break;
                case BundleType.Door://门窗是依附于墙存在的
                    // Door and window share one state; the suffix after the semicolon is false for
                    // a door and true for a window, so an ID d1 gives d1;false.
                    StateManager.Instance.ChangeState("CreateDoorOrWinState", bundleObj.id + ";false");
                    break;
                case BundleType.Window:
                    StateManager.Instance.ChangeState("CreateDoorOrWinState", bundleObj.id + ";true");
                    break;
                case BundleType.WallPrefab://墙上Prefab
                    // Choosing a wall prefab clears any wall material selection, leaving only the
                    // prefab set on the brush.
                    Brush.WALL_PREFAB_BUNDLEID = bundleObj.id;
                    Brush.WALL_MAT_BUNDLEID = string.Empty;

                    // Stages above 2 are reset to 0 before entering the wall fill state; stages 0
                    // to 2 are kept.
                    if (ToolBoxPanel.Instance.CurrentStage > 2) {
                        ToolBoxPanel.Instance.CurrentStage = 0;
                    }
                    StateManager.Instance.ChangeState("FillWallState");
                    break;
                case BundleType.Texture://贴图
                    //一共有地皮，墙纸，墙贴三种贴图，     
                    StateManager.Instance.ChangeState("FillFloorState", floorID + ";" + bundleObj.id);
                    break;
                case BundleType.Route://绘制路线，箭头始终指向线路终点
                    Brush.ROUTE_MAT_BUNDLEID = bundleObj.id;
                    StateManager.Instance.ChangeState("FillRouteState");
                    break;
                case BundleType.Test3D:
                    StateManager.Instance.ChangeState("DragTextState", bundleObj);
                    break;
                case BundleType.Building://建筑
                    // Building, waypoint and position-point clicks call ChangeState only when the
                    // target state is not already current, so a repeat click leaves the active
                    // state alone.
                    if (!StateManager.Instance.CompareCurState("CreateBuildingState"))
                    {
                        StateManager.Instance.ChangeState("CreateBuildingState");
                    }                 
                    break;
                case BundleType.WayPoint://路点
                    if (!StateManager.Instance.CompareCurState("EditWayPointState") )
                    {
                        StateManager.Instance.ChangeState("EditWayPointState", 0);
                    }
                    break;
                case BundleType.PosPoint://位置点
                    if (!StateManager.Instance.CompareCurState("EditPosPointState"))
                    {
                        StateManager.Instance.ChangeState("EditPosPointState", 0);
                    }
                    break;
                case BundleType.Custom:
                    // Compares the class info's id, not the bundle's, with CustomAdd to choose
                    // between the login check for uploading and applying an existing texture.
                    if (clsInfo.id == "CustomAdd")
                    {
                        Debug.Log("上传贴图....");
                         WebWork.Instance.checkLogin("CustomTexture");
                    }
                    else {
                        StateManager.Instance.ChangeState("ChangeTextureState", bundleObj);
                    }
                    break;
                case BundleType.Count://添加三维图标
                    // Without a saved scene ID a notice asking the user to save first is shown for
                    // three seconds.
                    if (string.IsNullOrEmpty(UserInfo.sceneID))
                    {
                        InfoPushPanel.Instance.ShowInfo("请先保存场景", 3f);
                    }
                    else
                    {
                        
                    }
                    break;
                default://unkonwn bundle object
                    // Unhandled types print the type name computed before the switch.
                    print(dName);
                    break;
            }
        }

        public void LoadDebugScene()
        {
        }

        IEnumerator SetupDebugScene()
        {
            // Loads the JSON and then builds, each coroutine finishing before the next starts;
            // unlike SetupScene it shows no progress and skips AfterLoadScene.
            yield return StartCoroutine(SceneLoader.Instance.DelayLoadJson());
            yield return StartCoroutine(SceneLoader.Instance.DelayBuild());
        }

        protected override IEnumerator SetupScene()
        {
            // Progress is reset before loading, so the bar starts from zero.
            SceneLoader.BuildProg = 0.0f;//大变方块进度归0
            ShowProgress(GetStepInfo(StepInfo.LOAD_SCENE));//成果house.json信息把他转换成根字典
            
            yield return StartCoroutine(SceneLoader.Instance.DelayLoadJson());

            //重要--加载场景objects部分;
            ShowProgress(GetStepInfo(StepInfo.BUILD_SCENE));//以house.json为模版构建scenes为0.9正在渲染...    

            // The build coroutine starts only after the JSON load coroutine has finished.
            yield return StartCoroutine(SceneLoader.Instance.DelayBuild());

            AfterLoadScene();
        }

        private void AfterLoadScene()
        {
            // Monitor item data is built only after the scene objects exist.
            MonitorManager.Instance.BuildItemData();
        }

        protected override void UpdateFrame()
        {
            base.UpdateFrame();

            // The key chords are polled every frame after the base update.
            HelpSaveSceneToLog();//输出场景对象信息给编辑器
        }

        private void HelpSaveSceneToLog()
        {
            //当快捷键Ctrl+S+A+V+E 按下时
            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.S)
                && Input.GetKey(KeyCode.A) && Input.GetKey(KeyCode.V) && Input.GetKeyDown(KeyCode.E))
            {
                Debug.Log(SceneLoader.Instance.SaveJson());
            }

            if (Input.GetKey(KeyCode.LeftControl)
                && Input.GetKey(KeyCode.U) && Input.GetKeyDown(KeyCode.I))
            {
                // The UI counts as visible when the level panel exists and is enabled: then it is
                // hidden, otherwise it is shown.
                if (LevelPanel.Instance && LevelPanel.Instance.enabled)
                {
                    WebWork.Instance.HideUI();
                }
                else 
                {
                    WebWork.Instance.ShowUI();
                }
            }
        }
        IEnumerator DelayChangeFirstState() {
            yield return new WaitForSeconds(0.5f);
        }
        void ChangeFirstState() {
        }

        protected override IEnumerator SetupComplete()
        {
            // The last init step's description is shown at full progress, which needs initSteps to
            // be non-empty.
            StepInfo info = initSteps[initSteps.Length - 1];
            ShowProgress(info.descript, 1f);
            Selector.Instance.enabled = true;
            OrbitCamera.Instance.enabled = true;
            OrbitCamera.Instance.enableMoveInput = true;
            // Editing starts in the preview state, after selector and camera input are enabled.
            StateManager.Instance.ChangeState("PreviewState");
            // inited gates OnGUI, so tooltips are forwarded only after setup finishes.
            inited = true;
            yield return new WaitForEndOfFrame();
        }

        void OnGUI()
        {
            if (!inited) return;

            // GUI.tooltip holds the tooltip of the IMGUI control under the mouse in the current
            // GUI pass.
            TooltipPanel.Instance.ToolTip = GUI.tooltip.ToString();
        }
    }
}
