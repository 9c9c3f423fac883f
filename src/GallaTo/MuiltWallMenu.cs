/*
 * Drives the context menu for a selection of walls. Show gathers the Wall components from the
 * current selection and decides from the first wall (or its parent, for unit walls) whether the
 * panel works in prefab or straight-wall mode. Opening the parameter toggle takes each wall's
 * decorate parameters into a working dictionary and a baseline dictionary. The input-field
 * listeners write typed values into every working entry and start a coroutine that reapplies them
 * to the walls. Closing the toggle compares each baseline with the wall's current parameters and
 * records only the differing walls in one grouped command. Hide and delete act at once through
 * executed commands.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Jurassic;
using Dranonor;

namespace GallaTo
{
    /// <summary>
    /// Works on many walls at once; its state lives only between a Show(true) and the next
    /// Show(false).
    /// </summary>
    public class MuiltWallMenu : BaseMenu
    {
        // Attribute
        public GameObject panelParam_cn, panelParam_en;
        /// <summary>
        /// The active language panel; every child lookup and show/hide goes through this reference.
        /// </summary>
        public GameObject panelParam;
        /// <summary>
        /// CloseParamPanel closes the panel by switching toggleParam off rather than deactivating
        /// the panel directly.
        /// </summary>
        public Toggle toggleParam, hideToggle;
        /// <summary>
        /// These public fields are overwritten in Init by lookups under the chosen panel, so
        /// inspector assignments are replaced.
        /// </summary>
        public InputField txtWallT, txtWallH, txtWallL, txtMatW, txtMatH;

        /// <summary>
        /// Wall components found among the selected objects; selected objects without a Wall are
        /// left out.
        /// </summary>
        List<Wall> walls = new List<Wall>();
        /// <summary>
        /// Working parameters, one per wall, that the input listeners edit and
        /// SetWallsParamByCoroutine applies.
        /// </summary>
        Dictionary<Wall, WallDecorateParam> paramDict = new Dictionary<Wall, WallDecorateParam>();
        /// <summary>
        /// Baseline parameters taken when the panel opens; AcceptModify iterates this dictionary,
        /// not paramDict.
        /// </summary>
        Dictionary<Wall, WallDecorateParam> oldParamDict = new Dictionary<Wall, WallDecorateParam>();

        /// <summary>
        /// Rows for material width, material height and wall thickness, which are hidden in prefab
        /// mode.
        /// </summary>
        GameObject objMatW, objMatH, objWallT;

        /// <summary>
        /// While true, Show returns false at once and leaves the menu and the wall list unchanged.
        /// </summary>
        bool isDelaySetParaming;
        /// <summary>
        /// Set by Show from the first wall only, so a mixed selection follows the mode of its first
        /// wall.
        /// </summary>
        bool prefabWall = true;

        public MuiltWallMenu()
        {
        }

        /// <summary>
        /// Picks the language panel, then looks up the input fields by child path under it. The
        /// thickness field lives under "txt_wallW".
        /// </summary>
        protected override void Init()
        {
            base.Init();
            this.menuTag = "MuiltWall";

            if (Language.language == "cn")
                this.panelParam = this.panelParam_cn;
            else
                this.panelParam = this.panelParam_en;

            this.txtWallT = this.panelParam.transform.FindChild("txt_wallW/input").GetComponent<InputField>();
            this.txtWallH = this.panelParam.transform.FindChild("txt_wallH/input").GetComponent<InputField>();
            this.txtWallL = this.panelParam.transform.FindChild("txt_wallL/input").GetComponent<InputField>();
            this.txtMatW = this.panelParam.transform.FindChild("txt_matW/input").GetComponent<InputField>();
            this.txtMatH = this.panelParam.transform.FindChild("txt_matH/input").GetComponent<InputField>();

            // onValueChange fires on every edit, so each keystroke that parses as a number starts
            // a rebuild pass.
            this.txtWallH.onValueChange.AddListener(OnWallHeightChange);
            this.txtWallT.onValueChange.AddListener(OnWallThickChange);
            this.txtWallL.onValueChange.AddListener(OnWallLengthChange);
            this.txtMatH.onValueChange.AddListener(this.OnMaterialHeightChange);
            this.txtMatW.onValueChange.AddListener(this.OnMaterialWidthChange);
            this.objMatW = this.panelParam.transform.FindChild("txt_matW").gameObject;
            this.objMatH = this.panelParam.transform.FindChild("txt_matH").gameObject;
            this.objWallT = this.panelParam.transform.FindChild("txt_wallW").gameObject;        
        }

        private void Start()
        {
            // The parameter panel starts hidden and opens only through OnParam.
            this.panelParam.SetActive(false);
        }

        /// <summary>
        /// Returns whether the menu is shown. It returns false without calling base.Show while
        /// isDelaySetParaming is set.
        /// </summary>
        public override bool Show(bool show, BaseObject obj)
        {
            if (this.isDelaySetParaming)
                return false;

            base.Show(show, obj);
            // Runs for both show and hide, so any open parameter panel is closed before the wall
            // list is rebuilt or cleared.
            CloseParamPanel();

            if (show)
            {
                this.walls.Clear();
                for (int i = 0; i < Selector.Instance.SelectedList.Count; i++)
                {
                    Wall w = Selector.Instance.SelectedList[i].GetComponent<Wall>();
                    if (w != null)
                        this.walls.Add(w);
                }

                if (this.walls.Count > 0)
                {
                    Wall w = this.walls[0];
                    // For perpendicular or seamless unit walls the parent decides the mode. If the
                    // parent is not a Wall, the cast gives null, the PrefabWall test fails and
                    // prefabWall becomes false.
                    if (w.ClsID == ModelID.wall_unitPerpendicular || w.ClsID == ModelID.wall_unitSeamless)
                    {
                        w = w.ParentObject as Wall;
                    }

                    if (w is PrefabWall)
                        this.prefabWall = true;
                    else
                        this.prefabWall = false;
                }
            }
            else
            {
                // Clearing here drops the baselines once the menu hides.
                this.walls.Clear();
                this.paramDict.Clear();
                this.oldParamDict.Clear();
            }
            return show;
        }

        /// <summary>
        /// Places the menu at the screen point of the first wall's centre, or at the base position
        /// when no walls are held.
        /// </summary>
        public override Vector3 GetWorldPos()
        {
            if (this.walls.Count == 0)
                return base.GetWorldPos();
            else
                return GetClickPos(this.walls[0].GetCenter());
        }

        private void CloseParamPanel()
        {
            if (this.panelParam.activeSelf)
            {
                this.toggleParam.isOn = false;
            }
        }

        /// <summary>
        /// Records edits for undo after they are already on screen. It does nothing when no walls
        /// are held, and commits a group only when paramDict has entries, that is when the panel
        /// was opened since the last clear.
        /// </summary>
        private void AcceptModify()
        {
            if (walls.Count == 0)
                return;

            //将修改记录保存在CommandManager中
            if (this.prefabWall)
            {
                if (paramDict.Count > 0)
                {
                    CommandManager.Instance.Begin("ChangeWalls");
                    foreach (var item in this.oldParamDict)
                    {
                        var w = item.Key;
                        WallDecorateParam oldParam = item.Value;
                        // The new value is read back from the wall, so it reflects what the
                        // coroutine applied rather than the paramDict entry itself.
                        WallDecorateParam newParam = w.GetDecorateParam();
                        //若两个参数值不完全相同
                        if (NeedUpdate(oldParam, newParam))
                            CommandManager.Instance.Push(new CmdChangeWallDecorate(w, oldParam, newParam));
                    }
                    CommandManager.Instance.Commit();
                }
            }
            else
            {
                if (paramDict.Count > 0)
                {
                    CommandManager.Instance.Begin("ChangeWalls");
                    foreach (var item in this.oldParamDict)
                    {
                        var w = item.Key;
                        WallDecorateParam oldParam = item.Value;
                        WallDecorateParam newParam = w.GetDecorateParam();
                        //若两个参数值不完全相同
                        if (NeedUpdate(oldParam, newParam))
                            CommandManager.Instance.Push(new CmdChangeWallDecorate(w, oldParam, newParam));
                    }
                    CommandManager.Instance.Commit();
                }
            }
        }

        private bool NeedUpdate(PrefabWallDecorateParam w1, PrefabWallDecorateParam w2)
        {
            // A prefab wall differs if any of show status, height, thickness, type or prefab
            // bundle id differs.
            return !(w1.ShowStatus == w2.ShowStatus && w1.Height == w2.Height && w1.Thick == w2.Thick && w1.Type == w2.Type && w1.PrefabBundleID == w2.PrefabBundleID);
        }

        /// <summary>
        /// Dispatches on the runtime types of both parameters. A pair that is neither both prefab
        /// nor both straight counts as unchanged and gets no command.
        /// </summary>
        private bool NeedUpdate(WallDecorateParam w1, WallDecorateParam w2)
        {
            if (w1 is PrefabWallDecorateParam && w2 is PrefabWallDecorateParam)
                return NeedUpdate((PrefabWallDecorateParam)w1, (PrefabWallDecorateParam)w2);
            if (w1 is StraightWallDecorateParam && w2 is StraightWallDecorateParam)
                return NeedUpdate((StraightWallDecorateParam)w1, (StraightWallDecorateParam)w2);
            return false;
        }

        private bool NeedUpdate(StraightWallDecorateParam w1, StraightWallDecorateParam w2)
        {
            // A straight wall differs if any of eleven values differ, including both UV
            // multipliers and the left and right texture and shadow settings.
            return !(
                w1.ShowStatus == w2.ShowStatus &&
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

        /// <summary>
        /// Switching on places the panel, shows it and takes fresh snapshots. Prefab mode hides the
        /// material and thickness rows. Switching off records the changes, then closes the panel at
        /// the end of the frame.
        /// </summary>
        public void OnParam(Toggle toggle)
        {
            if (toggle.isOn)
            {
                RectTransform rectRaw = this.panelParam.transform as RectTransform;
                rectRaw.anchoredPosition = GetDialogPos(rectRaw);
                this.panelParam.SetActive(true);
                if (this.prefabWall)
                {
                    this.objMatW.SetActive(false);
                    this.objMatH.SetActive(false);
                    this.objWallT.SetActive(false);
                    DoParamDict();
                }
                else
                {
                    DoParamDict();
                    this.objMatW.SetActive(true);
                    this.objMatH.SetActive(true);
                    this.objWallT.SetActive(true);
                }
            }
            else
            {
                AcceptModify();
                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(this.panelParam));
            }
        }

        /// <summary>
        /// Add throws on a duplicate key, so both dictionaries are cleared here before the
        /// baselines are taken.
        /// </summary>
        private void DoParamDict()
        {
            this.paramDict.Clear();
            this.oldParamDict.Clear();
            for (int i = 0; i < this.walls.Count; i++)
            {
                // The working entry and the baseline come from two separate GetDecorateParam
                // calls, one for each dictionary.
                var p = this.walls[i].GetDecorateParam();
                this.paramDict.Add(this.walls[i], p);
                this.oldParamDict.Add(this.walls[i], this.walls[i].GetDecorateParam());
            }
        }

        /// <summary>
        /// Flips each wall against its own current visibility, so in a mixed selection the shown
        /// walls hide and the hidden ones show. The commands are executed at once and grouped as
        /// HideWalls for one undo step.
        /// </summary>
        public void OnHide()
        {
            CloseParamPanel();
            if (walls.Count > 0)
            {
                CommandManager.Instance.Begin("HideWalls");
                for (int i = 0; i < walls.Count; i++)
                {
                    WallDecorateParam p = walls[i].GetDecorateParam();
                    p.ShowStatus = !walls[i].IsShowStatus;
                    CommandManager.Instance.Execute(new CmdChangeWallDecorate(walls[i], p));
                }
                CommandManager.Instance.Commit();
            }
        }

        public void OnDelete()
        {
            CloseParamPanel();
            if (walls.Count > 0)
            {
                // IDs are gathered before any wall is destroyed, and the destroy commands then
                // address the walls by ID.
                List<string> ids = new List<string>();
                for (int i = 0; i < walls.Count; i++)
                {
                    ids.Add(walls[i].ID);
                }

                CommandManager.Instance.Begin("DelWalls");
                for (int i = 0; i < ids.Count; i++)
                {
                    CommandManager.Instance.Execute(new CmdDestroyWall(ids[i]));
                }
                // Rooms are regenerated after all the walls are removed, inside the same DelWalls
                // group.
                CommandManager.Instance.Execute(new CmdGenerateAllRooms(FloorPlan.current));
                CommandManager.Instance.Commit();
            }
        }

        /// <summary>
        /// Empty input and text that does not parse, such as "-", are ignored. A valid thickness is
        /// written to every working entry, then one coroutine applies them all.
        /// </summary>
        private void OnWallThickChange(string input)
        {
            if (string.IsNullOrEmpty(input)) return;

            float value;

            if (paramDict.Count > 0 && float.TryParse(input, out value))
            {
                if (paramDict.Count > 0)
                {
                    foreach (var item in paramDict)
                    {
                        WallDecorateParam param = item.Value;
                        if (param.Thick != value)
                            param.Thick = value;
                    }
                    StartCoroutine(SetWallsParamByCoroutine(paramDict));
                }
            }
        }

        /// <summary>
        /// Typing "25" fires twice, for "2" and then "25", so the walls are rebuilt at height 2
        /// before height 25.
        /// </summary>
        private void OnWallHeightChange(string input)
        {
            if (string.IsNullOrEmpty(input)) return;

            float value;
            if (float.TryParse(input, out value))
            {
                if (paramDict.Count > 0)
                {
                    foreach (var item in paramDict)
                    {
                        WallDecorateParam param = item.Value;
                        if (param.Height != value)
                            param.Height = value;
                    }
                    StartCoroutine(SetWallsParamByCoroutine(paramDict));
                }
            }
        }

        private void OnWallLengthChange(string input)
        {
            if (string.IsNullOrEmpty(input)) return;

            float value;
            if (float.TryParse(input, out value))
            {
                Debug.Log("Wall L");
            }
        }


        #region Material

        /// <summary>
        /// Sets the horizontal UV multiplier (index 0). Entries that are not
        /// StraightWallDecorateParam give null from the cast and are skipped, but every wall is
        /// still reapplied.
        /// </summary>
        private void OnMaterialWidthChange(string input)
        {
            if (string.IsNullOrEmpty(input)) return;

            float value;
            if (float.TryParse(input, out value))
            {
                if (paramDict.Count > 0)
                {
                    foreach (var item in paramDict)
                    {
                        StraightWallDecorateParam param = item.Value as StraightWallDecorateParam;
                        if (param != null && param.UVMultiple[0] != value)
                            param.UVMultiple[0] = value;
                    }
                    StartCoroutine(SetWallsParamByCoroutine(paramDict));
                }
            }
        }

        /// <summary>
        /// Same as the width handler, but sets UVMultiple[1], the vertical multiplier.
        /// </summary>
        private void OnMaterialHeightChange(string input)
        {
            if (string.IsNullOrEmpty(input)) return;

            float value;
            if (float.TryParse(input, out value))
            {
                if (paramDict.Count > 0)
                {
                    foreach (var item in paramDict)
                    {
                        StraightWallDecorateParam param = item.Value as StraightWallDecorateParam;
                        if (param != null && param.UVMultiple[1] != value)
                            param.UVMultiple[1] = value;
                    }
                    StartCoroutine(SetWallsParamByCoroutine(paramDict));
                }
            }
        }

        /// <summary>
        /// The order matters: the parameters are set first, then the door and window data is
        /// rebuilt, then all walls at both corners are rebuilt so that joined walls adjust to the
        /// new shape.
        /// </summary>
        private void SetWallParam(Wall wall, WallDecorateParam param)
        {
            wall.SetWallDecorateParam(param);
            wall.BuildAboutDoorOrWinsInfo();
            wall.StartCorner.ReBuildAllWalls();
            wall.EndCorner.ReBuildAllWalls();
        }

        /// <summary>
        /// Applies every entry while selection, select state and the orbit camera are paused,
        /// restoring them at the end. It yields a frame only when the accumulated time passes 0.5.
        /// </summary>
        private IEnumerator SetWallsParamByCoroutine(Dictionary<Wall, WallDecorateParam> paramDict)
        {
            MiniMenu.IsStartCoroutine = true;
            ProgressBar.Instance.gameObject.SetActive(true);
            ProgressBar.Instance.Progress.value = 0;

            float elapseTime = 0;
            float loadProg = 0;

            int i = 0;

            Selector.Instance.Pause = true;
            OrbitCamera.Instance.enabled = false;
            SelectState.Instance.Pause = true;
            foreach (var item in paramDict)
            {
                SetWallParam(item.Key, item.Value);

                //计时器  
                if (elapseTime > 0.5f)
                {
                    elapseTime = 0;
                    // loadProg still holds the count from before this wall. On the 26th of 52
                    // walls it is 25/52, shown as about 48.
                    float percent = loadProg;
                    ProgressBar.Instance.SetProgressBar(percent * 100, Language.get("载入中"));

                    yield return null;
                }
                elapseTime += Time.fixedDeltaTime;

                i++;
                loadProg = i * 1.0f / paramDict.Count;
            }

            // Everything paused at the start is restored here, and MiniMenu.IsStartCoroutine is
            // cleared last.
            ProgressBar.Instance.Hide();
            Selector.Instance.Pause = false;
            SelectState.Instance.Pause = false;
            OrbitCamera.Instance.enabled = true;

            MiniMenu.IsStartCoroutine = false;
            yield return null;
        }

        #endregion


    }
}
