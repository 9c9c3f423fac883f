/*
 * Provides the popup menu for several selected walls at once, with a parameter panel that edits
 * height, thickness and material tiling for all of them together. Show gathers the Wall components
 * from the selection, and the first wall's type decides which input fields the panel shows.
 * Opening the panel fills paramDict with each wall's decorate parameters. Each input handler then
 * writes the parsed value into every entry and starts SetWallsParamByCoroutine, which applies the
 * entries wall by wall while input, selection and camera are paused.
 */
using UnityEngine;
using UnityEngine.UI;
using Dranonor;
using System.Collections.Generic;

namespace QuameLor {
    /// <summary>
    /// Keeps the walls currently being edited, plus one decorate-parameter object per wall in
    /// paramDict and oldParamDict, all cleared when the menu hides.
    /// </summary>
    public class MuiltWallMenu : BaseMenu {

        /// <summary>
        //墙面参数
        /// </summary>

        public GameObject panelParam_cn;
        public GameObject panelParam_en;

        /// <summary>
        /// Set in Init to the Chinese or English panel, so every lookup and visibility switch below
        /// works on whichever language panel is active.
        /// </summary>
        public GameObject panelParam;

        //Toggle组件
        public Toggle toggleParam;

        public Toggle hideToggle;

        //墙面输入框
        public InputField txtWallT;

        public InputField txtWallH;

        public InputField txtMatW;

        public InputField txtMatH;

        GameObject objMatW;

        GameObject objMatH;

        GameObject objWallT;

        /// <summary>
        /// Only selected objects that carry a Wall component; other selected objects are dropped in
        /// Show.
        /// </summary>
        List<Wall> walls = new List<Wall>();

        /// <summary>
        /// Filled by DoParamDict when the panel opens; the input handlers change these objects in
        /// place and then reapply the whole dictionary.
        /// </summary>
        Dictionary<Wall, WallDecorateParam> paramDict = new Dictionary<Wall, WallDecorateParam>();
        /// <summary>
        /// Holds a second GetDecorateParam result per wall, taken at the same moment as paramDict.
        /// </summary>
        Dictionary<Wall, WallDecorateParam> oldParamDict = new Dictionary<Wall, WallDecorateParam>();

        /// <summary>
        /// Chosen from the first selected wall only, so a mixed selection is treated as all prefab
        /// or all non-prefab walls.
        /// </summary>
        bool prefabWall = true;
        bool isDelaySetParaming = false;

        // Use this for initialization
        protected override void Init() {
            base.Init();

            menuTag = "MuiltWall";
            if (Language.language == "cn") {
                panelParam = panelParam_cn;
            }
            else {
                panelParam = panelParam_en;
            }

            // The thickness field lives under the child named txt_wallW; the same child is hidden
            // through objWallT for prefab walls.
            txtWallT = panelParam.transform.FindChild("txt_wallW/input").GetComponent<InputField>();
            txtWallH = panelParam.transform.FindChild("txt_wallH/input").GetComponent<InputField>();
            txtMatW = panelParam.transform.FindChild("txt_matW/input").GetComponent<InputField>();
            txtMatH = panelParam.transform.FindChild("txt_matH/input").GetComponent<InputField>();

            // onValueChange fires on every edit of the text, so each keystroke that yields a
            // number reapplies the parameters to all walls.
            txtWallH.onValueChange.AddListener(OnWallHeightChange);
            txtWallT.onValueChange.AddListener(OnWallThickChange);
            txtMatH.onValueChange.AddListener(OnMaterialHeightChange);
            txtMatW.onValueChange.AddListener(OnMaterialWidthChange);

            objMatW = panelParam.transform.FindChild("txt_matW").gameObject;
            objMatH = panelParam.transform.FindChild("txt_matH").gameObject;
            objWallT = panelParam.transform.FindChild("txt_wallW").gameObject;
        }

        void Start() {
            panelParam.SetActive(false);
        }

        public override bool Show(bool show, BaseObject obj) {
            // While isDelaySetParaming is set, the call is refused and returns false without
            // touching the base menu state.
            if(isDelaySetParaming) {
                return false;
            }
            base.Show(show, obj);

            // Any open parameter panel is closed on both show and hide, so it never carries over
            // to a new selection.
            CloseParamPanel();

            if(show) {
                walls.Clear();
                for(int i = 0; i < Selector.Instance.SelectedList.Count; i++) {
                    Wall w = Selector.Instance.SelectedList[i].GetComponent<Wall>();
                    if(w != null) {
                        walls.Add(w);
                    }
                }

                if(walls.Count > 0) {
                    Wall w0 = walls[0];
                    // Sub-walls of a prefab or manual straight wall are replaced by their parent
                    // before the type test; if the parent is not a Wall, w0 becomes null, the
                    // is-test fails and prefabWall ends up false.
                    if(w0.ClsID == ObjectFactory.CLSID_SUBPREFABWALL || w0.ClsID == ObjectFactory.CLSID_SUBSTRAIGHTMANUALWALL) {
                        w0 = w0.ParentObject as Wall;
                    }
                    if(w0 is PrefabWall) {
                        prefabWall = true;
                    }
                    else {
                        prefabWall = false;
                    }
                }
            }
            else {
                walls.Clear();
                paramDict.Clear();
                oldParamDict.Clear();
            }

            return show;
        }

        /// <summary>
        /// Places the menu at the clicked position for the first wall's centre, or falls back to
        /// the base position when no wall is selected.
        /// </summary>
        public override Vector3 GetWorldPos() {
            if(walls.Count == 0) {
                return base.GetWorldPos();
            }
            return GetClickPos(walls[0].GetCenter());
        }

        /// <summary>
        /// Only the toggle is switched off, so the toggle's own change listeners handle the
        /// closing; when the panel is already inactive nothing changes.
        /// </summary>
        void CloseParamPanel() {
            if(panelParam.activeSelf) {
                toggleParam.isOn = false;
            }
        }

        void AcceptModify() {
            if(walls.Count == 0) {
                return;
            }
        }

        /// <summary>
        /// Returns true when any compared field differs; the floats are compared exactly, so 2.0
        /// against 2.0001 counts as a change.
        /// </summary>
        bool NeedUpdate(PrefabWallDecorateParam w1, PrefabWallDecorateParam w2) {
            return !(w1.ShowStatus == w2.ShowStatus && w1.Height == w2.Height && w1.Thick == w2.Thick && w1.Type == w2.Type && w1.PrefabBundleID == w2.PrefabBundleID);
        }

        /// <summary>
        /// Reads UVMultiple[0] and UVMultiple[1], so both parameters need UV arrays of at least two
        /// entries.
        /// </summary>
        bool NeedUpdate(StraightWallDecorateParam w1, StraightWallDecorateParam w2) {
            return !(w1.ShowStatus == w2.ShowStatus &&
                w1.Height == w2.Height &&
                w1.Thick == w2.Thick &&
                w1.Type == w2.Type &&
                w1.UseShadow == w2.UseShadow &&
                w1.EnableLeftShadow == w2.EnableLeftShadow &&
                w1.EnableRightShadow == w2.EnableRightShadow &&
                w1.RightTexBundleID == w2.RightTexBundleID &&
                w1.LeftTexBundleID == w2.LeftTexBundleID &&
                w1.UVMultiple[0] == w2.UVMultiple[0] &&
                w1.UVMultiple[1] == w2.UVMultiple[1]);
        }

        //参数菜单打开
        public void OnParam(Toggle toggle) {
            if(toggle.isOn) {

                // Moves the panel to the dialog position computed by the base menu before it is
                // shown.
                RectTransform t = panelParam.transform as RectTransform;
                t.anchoredPosition = GetDialogPos(t);

                panelParam.SetActive(true);
                // Prefab walls only expose height, so the thickness and material tiling fields are
                // hidden; both branches rebuild paramDict before the user can type.
                if(prefabWall) {
                    objMatW.SetActive(false);
                    objMatH.SetActive(false);
                    objWallT.SetActive(false);
                    DoParamDict();
                }
                else {
                    DoParamDict();
                    objMatW.SetActive(true);
                    objMatH.SetActive(true);
                    objWallT.SetActive(true);
                }
            }
            else {
                AcceptModify();
                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(panelParam));
            }
        }

        /// <summary>
        /// Rebuilding from scratch keeps the dictionaries matched to the current walls; Add throws
        /// if walls held the same Wall twice.
        /// </summary>
        void DoParamDict() {
            paramDict.Clear();
            oldParamDict.Clear();
            for(int i = 0; i < walls.Count; i++) {
                WallDecorateParam w = walls[i].GetDecorateParam();
                paramDict.Add(walls[i], w);
                oldParamDict.Add(walls[i], walls[i].GetDecorateParam());
            }
        }

        public void OnHide() {
            CloseParamPanel();
        }

        public void OnDelete() {
            CloseParamPanel();
        }

        /// <summary>
        /// Empty text, such as a field just cleared while typing, is ignored instead of being
        /// parsed.
        /// </summary>
        void OnWallThickChange(string input) {
            if(string.IsNullOrEmpty(input)) {
                return;
            }

            float wallT;
            // float.TryParse uses the current culture; on failure nothing changes. Every wall gets
            // the same thickness, for example 0.24 for all of them.
            if(paramDict.Count > 0 && float.TryParse(input, out wallT) && paramDict.Count > 0) {
                foreach(var item in paramDict) {
                    WallDecorateParam par = item.Value;
                    if(par.Thick != wallT) {
                        par.Thick = wallT;
                    }
                }
                StartCoroutine(SetWallsParamByCoroutine(paramDict));
            }
        }

        void OnWallHeightChange(string input) {
            if(string.IsNullOrEmpty(input)) {
                return;
            }

            float wallH;
            if(float.TryParse(input, out wallH) && paramDict.Count > 0) {
                foreach(var item in paramDict) {
                    WallDecorateParam par = item.Value;
                    if(par.Height != wallH) {
                        par.Height = wallH;
                    }
                }
                StartCoroutine(SetWallsParamByCoroutine(paramDict));
            }
        }

        void OnMaterialWidthChange(string input) {
            if(string.IsNullOrEmpty(input)) {
                return;
            }

            float matW;

            // Material width goes into UVMultiple[0] and height into UVMultiple[1]; entries that
            // are not StraightWallDecorateParam, as with prefab walls, are skipped.
            if(float.TryParse(input, out matW) && paramDict.Count > 0) {
                foreach(var item in paramDict) {
                    var par = item.Value as StraightWallDecorateParam;
                    if(par == null) {
                        continue;
                    }
                    if(par.UVMultiple[0] != matW) {
                        par.UVMultiple[0] = matW;
                    }
                }
                StartCoroutine(SetWallsParamByCoroutine(paramDict));
            }
        }

        void OnMaterialHeightChange(string input) {
            if(string.IsNullOrEmpty(input)) {
                return;
            }

            float matH;
            if(float.TryParse(input, out matH) && paramDict.Count > 0) {
                foreach(var item in paramDict) {
                    var par = item.Value as StraightWallDecorateParam;
                    if(par == null) {
                        continue;
                    }
                    if(par.UVMultiple[1] != matH) {
                        par.UVMultiple[1] = matH;
                    }
                }

                StartCoroutine(SetWallsParamByCoroutine(paramDict));
            }
        }

        /// <summary>
        /// After the parameters are applied, door and window data is rebuilt and both end corners
        /// rebuild every wall they join, so neighbouring walls meet the new height or thickness.
        /// </summary>
        void SetWallParam(Wall wall, WallDecorateParam param) {
            wall.SetWallDecorateParam(param);
            wall.BuildAboutDoorOrWinsInfo();
            wall.StartCorner.ReBuildAllWalls();
            wall.EndCorner.ReBuildAllWalls();
        }

        /// <summary>
        /// Takes the dictionary as an argument and walks it once, applying each entry; selection,
        /// select state and orbit camera stay paused until the loop ends.
        /// </summary>
        System.Collections.IEnumerator SetWallsParamByCoroutine(Dictionary<Wall, WallDecorateParam> paramDict) {
            MiniMenu.IsStartCoroutine = true;
            ProgressBar.Instance.gameObject.SetActive(true);
            ProgressBar.Instance.Progress.value = 0;
            float elapseTime = 0;
            float loadProg = 0;
            int i = 0;
            Selector.Instance.Pause = true;
            OrbitCamera.Instance.enabled = false;
            SelectState.Instance.Pause = true;
            foreach(var item in paramDict) {
                SetWallParam(item.Key, item.Value);
                // elapseTime grows by fixedDeltaTime per wall rather than by real time; with a
                // 0.02 step the first yield comes at wall 27, where the bar for 100 walls shows
                // loadProg 26/100, that is 26 percent.
                if(elapseTime > 0.5f) {
                    elapseTime = 0;
                    float percent = loadProg;
                    ProgressBar.Instance.SetProgressBar(percent * 100, Language.get("载入中"));
                    yield return null;
                }
                elapseTime += Time.fixedDeltaTime;

                i++;
                // Computed after the wall is applied, so the next progress report shows the share
                // of walls already done.
                loadProg = (float)i / (float)paramDict.Count;
            }
            // Everything paused at the start is restored in the reverse order, and
            // MiniMenu.IsStartCoroutine is cleared last.
            ProgressBar.Instance.Hide();
            Selector.Instance.Pause = false;
            SelectState.Instance.Pause = false;
            OrbitCamera.Instance.enabled = true;
            MiniMenu.IsStartCoroutine = false;
            yield return null;
        }
    }
}
