/*
 * Runs the wall-fill tool as a Unity component. While enabled, it does three things each frame: it
 * reads what is under the mouse, highlights the wall that would be filled, and sets the cursor and
 * prompt. On left-button release it either applies the brush bundle to that wall or switches to a
 * wall-drawing state. OnEnable resolves the brush bundle, preferring the material ID over the
 * prefab ID, and turns the Selector off; OnDisable restores it and clears the highlight, icon and
 * cursor. Update feeds fresh pick data into _Update, which calls ProcessAdsorbWall for the
 * highlight and UpdateStuff on release. Filling only happens in perspective view, inside one
 * CommandManager Begin/Commit group.
 */
using UnityEngine;
using DragIcon = QuameLor.DragIcon;
using Dranonor;

namespace GallaTo
{
    public class FillWallState : MonoBehaviour
    {
        /// <summary>
        /// Surface normal at the pick point. UpdateStuff crosses it with the wall direction to
        /// decide which face of a manual wall gets the material.
        /// </summary>
        private Vector3 mHitNormal;

        private OrbitCamera orbit;

        /// <summary>
        /// Refreshed every frame by StateUtil.UpdatePickPos; the four fields below are copied out
        /// of it in Update.
        /// </summary>
        private PickedInfo mPickedInfo;
        private Vector3 mPickedPos;
        private BaseObject mPickedObj;
        /// <summary>
        /// Every cursor call in _Update is drawn at this position, while mPickedPos drives the wall
        /// and corner snapping queries.
        /// </summary>
        private Vector3 mPickedOrgPos;
        
        /// <summary>
        /// Brush bundle resolved in OnEnable and set to null in OnDisable; UpdateStuff does nothing
        /// while it is null.
        /// </summary>
        private BundleObj bundleObj;

        /// <summary>
        /// Wall snapped to near the pick point this frame; _Update replaces it with the directly
        /// picked wall when one is hit.
        /// </summary>
        private Wall mAdsorbWall;
        private WallCorner mAdsorbWallCorner;
        /// <summary>
        /// Wall currently highlighted by ProcessAdsorbWall, kept so the highlight is not toggled
        /// again while the mouse stays on the same wall and so it can be removed later.
        /// </summary>
        private Wall mLastAdsorbWall;


        void Awake()
        {
            orbit = Camera.main.GetComponent<OrbitCamera>();      
        }

        void OnEnable()
        {
            // A material brush takes priority: the prefab bundle ID is only looked up when no
            // material ID is set.
            if (!string.IsNullOrEmpty(Brush.WALL_MAT_BUNDLEID))
            {
                bundleObj = BundleLibrary.Instance.FindBundleObj(Brush.WALL_MAT_BUNDLEID);
            }
            else
            {
                bundleObj = BundleLibrary.Instance.FindBundleObj(Brush.WALL_PREFAB_BUNDLEID);
            }
            // Stage 0 by default; a bundle whose title equals the literal below switches the
            // toolbox to stage 2, as UpdateStuff also does before entering the rectangle-drawing
            // state.
            ToolBoxPanel.Instance.CurrentStage = 0;
            if (bundleObj != null && bundleObj.title.Equals("圈地（无框）"))
            {
                ToolBoxPanel.Instance.CurrentStage = 2;
            }

            // Selection is cleared and the Selector disabled so clicks here fill walls instead of
            // selecting them; OnDisable re-enables it.
            Selector.Instance.ClearSelection();
            Selector.Instance.enabled = false;
            DragIcon.Instance.AllowedIconOutside = true;
            DragIcon.Instance.ShowIcon(true, bundleObj);
            StateUtil.InitRegisterEvent();
        }

        void OnDisable()
        {
            // The highlight is removed while the Selector is still disabled, before it is
            // re-enabled and its selection cleared below.
            ResetAdsorbWall();
            StateUtil.ClearRegisterEvent();
            DragIcon.Instance.ShowIcon(false);
            bundleObj = null;
            PuttingCursor.Instance.Show(false);
            Selector.Instance.enabled = true;
            PromptPanel.Instance.HidePanel();
            Selector.Instance.ClearSelection();
        }


        void Update()
        {
            // Pick data is refreshed before the GUI check, so these fields stay current even while
            // the pointer is over a panel.
            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mPickedPos = mPickedInfo.PickedPos;
            mPickedOrgPos = mPickedInfo.PickedOrgPos;
            mPickedObj = mPickedInfo.PickedObj;
            mHitNormal = mPickedInfo.PickedNormal;
            mAdsorbWall = StateUtil.GetAdsorbWall(mPickedPos);
            mAdsorbWallCorner = StateUtil.GetAdsorbWallCorner(mPickedPos) as WallCorner;
            // Over any GUI element the tool only clears the alignment guides, the cursor and
            // StateUtil's own snap highlights; no fill or click handling happens.
            bool over = GUIManager.Instance.IsMouseOverAny();
            if (!over)
            {
                _Update();
            }
            else
            {
                StateUtil.ClearAlign();
                PuttingCursor.Instance.Show(false);
                StateUtil.ResetAdsorbWall();
                StateUtil.ResetAdsorbWallCorner();
            }
            if (StateUtil.CheckReturnSelectState())
            {
                return;
            }
         }

        /// <summary>
        /// Keeps at most one wall highlighted. Null clears it, the same wall as last frame is a
        /// no-op, and a new wall first has the old one unhighlighted. OnSelect is called only when
        /// the Selector does not already list the wall as selected, but the wall is remembered
        /// either way.
        /// </summary>
        private void ProcessAdsorbWall(Wall adsorbWall, FloorPlan floorPlan)
        {
            if (adsorbWall == null)
            {
                ResetAdsorbWall();
                return;
            }

            if (adsorbWall.Equals(mLastAdsorbWall))
            {
                return;
            }

            ResetAdsorbWall();
            if (!Selector.Instance.IsSelected(adsorbWall))
            {
                adsorbWall.OnSelect();
            }
            mLastAdsorbWall = adsorbWall;
        }

        /// <summary>
        /// Calls OnDeselect on the remembered wall only if the Selector still lists it as selected,
        /// and forgets the wall in both cases.
        /// </summary>
        private void ResetAdsorbWall()
        {
            if (mLastAdsorbWall != null)
            {
                if (Selector.Instance.IsSelected(mLastAdsorbWall))
                {
                    mLastAdsorbWall.OnDeselect();
                }
                mLastAdsorbWall = null;
            }
        }

        /// <summary>
        /// Per-frame work while the pointer is off the GUI: resolve and highlight the target wall,
        /// pick a prompt and cursor type from camera mode, brush kind and what is under the mouse,
        /// then apply on left release.
        /// </summary>
        protected void _Update()
        {
            // A directly picked wall overrides the snapped one. A wall whose runtime type name
            // contains "Sub" is replaced by its ParentObject, so the parent wall is the one
            // highlighted and filled.
            if (mPickedObj != null && mPickedObj is Wall)
            {
                mAdsorbWall = mPickedObj.GetComponent<Wall>();

                if ((mAdsorbWall.GetType().Name).IndexOf("Sub") != -1)
                {
                    mAdsorbWall = mAdsorbWall.ParentObject as Wall;
                }
            }

            ProcessAdsorbWall(mAdsorbWall, FloorPlan.current as FloorPlan);

            // Default prompt; the perspective branches below may overwrite it with a fill-specific
            // message in the same frame.
            PromptPanel.Instance.ShowInfo(Language.Get(PromptPanelMesg.StartClickMesg));
            // Orthographic view never fills, so the cursor only indicates drawing. With a prefab
            // brush it is MAGNET on a snapped corner, INSERT over a wall and PEN elsewhere; with a
            // material brush it is always PEN.
            if (Global.mainCamera.orthographic)
            {
                if (Brush.WALL_PREFAB_BUNDLEID != string.Empty)
                {
                    if (mAdsorbWallCorner != null)
                    {
                        PuttingCursor.Instance.Show(true, CursorType.MAGNET, mPickedOrgPos);
                    }
                    else if (mPickedObj != null)
                    {
                        if (mPickedObj.GetComponent<Wall>() != null)
                        {
                            PuttingCursor.Instance.Show(true, CursorType.INSERT, mPickedOrgPos);
                        }
                        else
                        {
                            PuttingCursor.Instance.Show(true, CursorType.PEN, mPickedOrgPos);
                        }
                    }
                    else
                    {
                        PuttingCursor.Instance.Show(true, CursorType.PEN, mPickedOrgPos);
                    }
                }
                else
                {
                    PuttingCursor.Instance.Show(true, CursorType.PEN, mPickedOrgPos);
                }
            }
            else
            {
                // Perspective view with a prefab brush: hovering a wall offers FILLWALL with its
                // prompt, anything else shows PEN.
                if (Brush.WALL_PREFAB_BUNDLEID != string.Empty)
                {
                    if (mPickedObj != null)
                    {
                        if (mPickedObj.GetComponent<Wall>() != null)
                        {
                            PromptPanel.Instance.ShowInfo(Language.Get(PromptPanelMesg.FillPrefabWallMesg));
                            PuttingCursor.Instance.Show(true, CursorType.FILLWALL, mPickedOrgPos);
                        }
                        else
                        {
                            PuttingCursor.Instance.Show(true, CursorType.PEN, mPickedOrgPos);
                        }
                    }
                    else
                    {
                        PuttingCursor.Instance.Show(true, CursorType.PEN, mPickedOrgPos);
                    }
                }
                else
                {
                    // Material brush: hovering a wall offers FILLWALL. Elsewhere only the default
                    // wall bundle can draw (PEN); any other material shows UNFILL with the refusal
                    // prompt.
                    if (mPickedObj != null)
                    {
                        if (mPickedObj.GetComponent<Wall>() != null)
                        {
                            PromptPanel.Instance.ShowInfo(Language.Get(PromptPanelMesg.FillMatWallMesg));
                            PuttingCursor.Instance.Show(true, CursorType.FILLWALL, mPickedOrgPos);
                        }
                        else
                        {
                            if (bundleObj.id.Equals(StraightManualWall.DefaultWallBundleID))
                            {
                                PuttingCursor.Instance.Show(true, CursorType.PEN, mPickedOrgPos);
                            }
                            else
                            {
                                PromptPanel.Instance.ShowInfo(Language.Get(PromptPanelMesg.NotFillMatWallMesg));
                                PuttingCursor.Instance.Show(true, CursorType.UNFILL, mPickedOrgPos);
                            }
                        }
                    }
                    else
                    {
                        if (bundleObj.id.Equals(StraightManualWall.DefaultWallBundleID))
                        {
                            PuttingCursor.Instance.Show(true, CursorType.PEN, mPickedOrgPos);
                        }
                        else
                        {
                            PromptPanel.Instance.ShowInfo(Language.Get(PromptPanelMesg.NotFillMatWallMesg));
                            PuttingCursor.Instance.Show(true, CursorType.UNFILL, mPickedOrgPos);
                        }
                    }
                }
            }

            // Applying happens on button release, after the cursor for this frame is set.
            if (Input.GetMouseButtonUp(0))
            {
                UpdateStuff();
            }

        }

        /// <summary>
        /// Acts on release. In perspective view with a target wall, it records one undoable group
        /// that changes the wall. Otherwise, for a prefab brush or the default wall bundle, it
        /// switches to a wall-drawing state instead.
        /// </summary>
        protected void UpdateStuff()
        {
            if (bundleObj == null)
            {
                return;
            }

            // Local copy, because the conversion commands below return a new wall object that
            // replaces the target for the following commands.
            Wall adsorbWall = mAdsorbWall;

            if ((adsorbWall != null) && !Global.mainCamera.orthographic)
            {
                CommandManager.Instance.Begin("Fill Wall Mat");

                // Material brush. A prefab wall is first converted to a manual wall and both faces
                // get the material. A manual wall gets only the face that was hit.
                if (!string.IsNullOrEmpty(Brush.WALL_MAT_BUNDLEID))
                {
                    StraightWallDecorateParam curDecroateParam;
                    if (adsorbWall is PrefabWall)
                    {
                        CmdChangeToManualWall cmdChangeToManualWall = new CmdChangeToManualWall(adsorbWall);
                        CommandManager.Instance.Execute(cmdChangeToManualWall);
                        adsorbWall = cmdChangeToManualWall.GetResult();
                        curDecroateParam = (adsorbWall as StraightManualWall).GetDecorateParam() as StraightWallDecorateParam;
                        curDecroateParam.RightTexBundleID = bundleObj.id;
                        curDecroateParam.LeftTexBundleID = bundleObj.id;
                    }
                    else
                    {
                        curDecroateParam = (adsorbWall as StraightManualWall).GetDecorateParam() as StraightWallDecorateParam;

                        // The face comes from cross(wall direction, hit normal). With direction
                        // (1,0,0), normal (0,0,-1) gives (0,1,0), up, so the right face; normal
                        // (0,0,1) gives (0,-1,0), down, so the left face. A normal with a vertical
                        // part matches neither and leaves both texture IDs unchanged.
                        Vector3 cross = Vector3.Cross(adsorbWall.GetDirection(), mHitNormal);
                        if (Util.IsVector3ApproximatelyEqual(cross, Vector3.up))
                        {
                            curDecroateParam.RightTexBundleID = bundleObj.id;
                        }
                        else if (Util.IsVector3ApproximatelyEqual(cross, Vector3.down))
                        {
                            curDecroateParam.LeftTexBundleID = bundleObj.id;
                        }
                    }
                    // The decorate command runs even when neither side was set, in the same group
                    // as any conversion.
                    CmdChangeWallDecorate cmdChangeWallDecorate = new CmdChangeWallDecorate(adsorbWall, curDecroateParam);
                    CommandManager.Instance.Execute(cmdChangeWallDecorate);

                }
                else if (!string.IsNullOrEmpty(Brush.WALL_PREFAB_BUNDLEID))
                {
                    if (!(adsorbWall is PrefabWall))
                    {
                        StraightManualWall curStraightallWall = adsorbWall as StraightManualWall;
                        CmdChangeToPrefabWall cmdChangeToPrefabWall = new CmdChangeToPrefabWall(curStraightallWall, bundleObj.id);
                        CommandManager.Instance.Execute(cmdChangeToPrefabWall);
                        adsorbWall = cmdChangeToPrefabWall.GetResult();
                    }
                    CmdChangePrefabWallType cmdChangePrefabWallType = new CmdChangePrefabWallType(adsorbWall as PrefabWall, bundleObj.id);
                    CommandManager.Instance.Execute(cmdChangePrefabWallType);
                }
                // Commit closes the group, so the conversion and the change undo together.
                CommandManager.Instance.Commit();

                DragIcon.Instance.ShowIcon(false);
            }
            else if (Brush.WALL_PREFAB_BUNDLEID != string.Empty || bundleObj.id.Equals(StraightManualWall.DefaultWallBundleID))
            {
                // The bundle with this title always draws rectangles, forcing stage 2 before
                // switching.
                if (bundleObj.title.Equals("圈地（无框）"))
                {
                    ToolBoxPanel.Instance.CurrentStage = 2;
                    StateManager.Instance.ChangeState("DrawRectWallState", "true");
                    return;
                }
                // Stage 0 draws single walls and stage 1 draws rectangles; any other stage leaves
                // this state active.
                switch (ToolBoxPanel.Instance.CurrentStage)
                {
                    case 0:
                        StateManager.Instance.ChangeState("DrawNormalWallState", "true");
                        break;
                    case 1:
                        StateManager.Instance.ChangeState("DrawRectWallState", "true");
                        break;
                }
            }
        }
    }
}
