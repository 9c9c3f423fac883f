/*
 * Applies the brush's wall material bundle, or the wall prefab bundle when no material id is set,
 * to picked objects. Each frame, Update refreshes the pick. When the pointer is not over the GUI,
 * it sends curve lines to _CurveLineUpdate and repeat frames to _ArrowLineUpdate, and uses
 * ProcessCursor for the cursor and prompt on everything else. A click on a curve line replaces its
 * texture; a click on a repeat frame replaces either its arrow texture or its line texture,
 * depending on which child was hit. Each change runs as a command through CommandManager.Execute.
 * Further helpers highlight and fill floor-like objects and select a hovered loft.
 */
using System;
using UnityEngine;
using Dranonor;

namespace QuameLor
{
    public class FillWallAndFloorState : MonoBehaviour
    {
        private Vector3 mHitNormal;
        private OrbitCamera orbit;
        private PickedInfo mPickedInfo;
        private Vector3 mPickedPos;
        private BaseObject mPickedObj;
        private Vector3 mPickedOrgPos;
        private BundleObj bundleObj;

        private Wall mAdsorbWall;
        
        /// <summary>
        /// The arrow line whose arrow currently shows the highlight material;
        /// lastPickedArrowMaterial holds its own material so it can be put back, and the two are
        /// always cleared together.
        /// </summary>
        private ArrowLine lastPickedArrowLine;
        private Material lastPickedArrowMaterial;
        private Color highLightColor = new Color(0.2f, 0.9f, 0.5f);
        /// <summary>
        /// The single floor currently tinted with highLightColor; it is set back to
        /// Floor.DefaultColor when the pointer leaves it.
        /// </summary>
        private Floor mLastPickedFloor;
        private Loft lastPickedLoft;

        private void Awake()
        {
            orbit = Camera.main.GetComponent<OrbitCamera>();
        }
        private void OnEnable()
        {
            
            // The material bundle takes priority over the prefab bundle; the lookup may give null,
            // which later click handlers check for.
            if (!string.IsNullOrEmpty(Brush.WALL_MAT_BUNDLEID))
            {
                bundleObj = BundleLibrary.Instance.FindBundleObj(Brush.WALL_MAT_BUNDLEID);
            }
            else
            {
                bundleObj = BundleLibrary.Instance.FindBundleObj(Brush.WALL_PREFAB_BUNDLEID);
            }
            Selector.Instance.ClearSelection();
            Selector.Instance.enabled = false;
            DragIcon.Instance.AllowedIconOutside = true;
            DragIcon.Instance.ShowIcon(true, bundleObj);
            // Paired with ClearRegisterEvent in OnDisable.
            StateUtil.InitRegisterEvent();
        }

        void OnDisable()
        {
            StateUtil.ClearRegisterEvent();
            DragIcon.Instance.ShowIcon(false);
            bundleObj = null;
            PuttingCursor.Instance.Show(false);
            Selector.Instance.enabled = true;
            PromptPanel.Instance.HidePanel();
            Selector.Instance.ClearSelection();
        }

        /// <summary>
        /// Decides the cursor and prompt in priority order: the default wall material always gives
        /// a pen; curve lines and repeat frames get the fill-wall cursor. Otherwise the cursor
        /// depends on whether a prefab bundle id is set and on whether the pick is a wall.
        /// </summary>
        private void ProcessCursor()
        {
            // This compares the brush id itself, not bundleObj.id, so it applies even when the
            // bundle lookup failed.
            if (Brush.WALL_MAT_BUNDLEID == StraightManualWall.DefaultWallBundleID)
            {
                PuttingCursor.Instance.Show(true, CursorType.PEN, mPickedOrgPos);
            }
            else if (mPickedObj != null && mPickedObj.ClsID == ClsID.CurveLine)
            {
                PuttingCursor.Instance.Show(true, CursorType.FILLWALL, mPickedOrgPos);
            }
            else if (mPickedObj != null && (mPickedObj.ClsID == ClsID.RepeatSquareFrame || mPickedObj.ClsID == ClsID.RepeatCircleFrame))
            {
                PuttingCursor.Instance.Show(true, CursorType.FILLWALL, mPickedOrgPos);
            }
            else
            {
                PuttingCursor.Instance.Show(false);
                // With a prefab bundle, only walls can be filled; anything else shows a pen, with
                // no refusal prompt.
                if (Brush.WALL_PREFAB_BUNDLEID != string.Empty)
                {
                    if (mPickedObj != null)
                    {
                        if (mPickedObj.GetComponent<Wall>() != null)
                        {
                            PromptPanel.Instance.ShowInfo(Language.@get(PromptPanelMesg.FillPrefabWallMesg));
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
                    // With a material bundle, walls get the fill prompt, and the default wall
                    // bundle keeps a pen over other objects. Any other bundle over a non-wall
                    // shows the UNFILL cursor with the "cannot fill" prompt.
                    if (mPickedObj != null)
                    {
                        if (mPickedObj.GetComponent<Wall>() != null)
                        {
                            PromptPanel.Instance.ShowInfo(Language.@get(PromptPanelMesg.FillMatWallMesg));
                            PuttingCursor.Instance.Show(true, CursorType.FILLWALL, mPickedOrgPos);

                        }
                        else if (bundleObj != null && bundleObj.id.Equals(StraightManualWall.DefaultWallBundleID))
                        {
                            PuttingCursor.Instance.Show(true, CursorType.PEN, mPickedOrgPos);
                        }
                        else
                        {
                            PromptPanel.Instance.ShowInfo(Language.@get(PromptPanelMesg.NotFillMatWallMesg));
                            PuttingCursor.Instance.Show(true, CursorType.UNFILL, mPickedOrgPos);
                        }
                    }
                    else if (bundleObj == null || !bundleObj.id.Equals(StraightManualWall.DefaultWallBundleID))
                    {
                        PromptPanel.Instance.ShowInfo(Language.@get(PromptPanelMesg.NotFillMatWallMesg));
                        PuttingCursor.Instance.Show(true, CursorType.UNFILL, mPickedOrgPos);
                    }
                    else
                    {
                        PuttingCursor.Instance.Show(true, CursorType.PEN, mPickedOrgPos);
                    }
                }
            }
        }

        void Update()
        {
            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mPickedPos = mPickedInfo.PickedPos;
            mPickedOrgPos = mPickedInfo.PickedOrgPos;
            mPickedObj = mPickedInfo.PickedObj;
            mHitNormal = mPickedInfo.PickedNormal;
            // The adsorbed wall is looked up only when the main camera is in perspective; in
            // orthographic view it is null.
            if (!Global.mainCamera.orthographic)
            {
                mAdsorbWall = StateUtil.GetAdsorbWall(mPickedPos);
            }
            else
            {
                mAdsorbWall = null;
            }

            bool isMouseOverAny = GUIManager.Instance.IsMouseOverAny();
            if (!isMouseOverAny)
            {
                // A curve line is not a repeat frame, so it also falls into the else branch below;
                // ProcessCursor then runs a second time that frame.
                if (mPickedObj != null && mPickedObj.ClsID == ClsID.CurveLine)
                {
                    _CurveLineUpdate();
                }

                if (mPickedObj != null && (mPickedObj.ClsID == ClsID.RepeatSquareFrame || mPickedObj.ClsID == ClsID.RepeatCircleFrame))
                {
                    _ArrowLineUpdate();
                }
                else
                {
                    // The pointer left any arrow line, so the saved material is put back before
                    // the cursor is updated.
                    if (lastPickedArrowLine != null)
                    {
                        lastPickedArrowLine.ArrowRender.material = lastPickedArrowMaterial;
                        lastPickedArrowLine = null;
                        lastPickedArrowMaterial = null;
                    }

                    this.ProcessCursor();
                }
             
            }
            else
            {
                PuttingCursor.Instance.Show(false);
            }

            // The return-to-select check runs only when StateUtil.ShouldCancel holds.
            if (!StateUtil.ShouldCancel())  return;
            if (StateUtil.CheckReturnSelectState()) return;
        }

        private void ResetAdsorbFloor()
        {
            if (mLastPickedFloor != null)
            {
                mLastPickedFloor.SetColor(Floor.DefaultColor);
                mLastPickedFloor = null;
            }
        }

        /// <summary>
        /// Floor-like objects are recognised by tag: the class names Floor, Ceiling, HungCeiling
        /// and Roof; all four are filled the same way.
        /// </summary>
        private bool IsFloor(BaseObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj.CompareTag(typeof(Floor).Name) || obj.CompareTag(typeof(Ceiling).Name)
                || obj.CompareTag(typeof(HungCeiling).Name) || obj.CompareTag(typeof(Roof).Name))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps at most one floor tinted: moving to another floor resets the previous one, and
        /// leaving floors or picking nothing resets it too; the current floor is re-tinted every
        /// frame.
        /// </summary>
        private void HighLightPick()
        {
            if (mPickedObj)
            {
                if (IsFloor(mPickedObj))
                {
                    Floor floor = mPickedObj.GetComponent<Floor>();
                    if (floor != mLastPickedFloor && mLastPickedFloor != null)
                    {
                        mLastPickedFloor.SetColor(Floor.DefaultColor);
                    }
                    mLastPickedFloor = floor;
                    floor.SetColor(highLightColor);
                }
                else if (mLastPickedFloor != null)
                {
                    mLastPickedFloor.SetColor(Floor.DefaultColor);
                    mLastPickedFloor = null;
                }

            }
            else if (mLastPickedFloor != null)
            {
                mLastPickedFloor.SetColor(Floor.DefaultColor);
                mLastPickedFloor = null;
            }
        }

        protected void UpdateFloorStuff()
        {
            if (bundleObj == null) return;
            if (mPickedObj != null)
            {
                BaseObject bo = mPickedObj;
                if (IsFloor(bo))
                {
                    Floor floor = bo.GetComponent<Floor>();
                    // The fill runs as a command through CommandManager, like the curve and arrow
                    // line changes.
                    CmdFloorFillMaterial cmdFloorFillMaterialByID = new CmdFloorFillMaterial(floor, bundleObj.id);
                    CommandManager.Instance.Execute(cmdFloorFillMaterialByID);
                }
                DragIcon.Instance.ShowIcon(false);
            }
        }
        private void _ArrowLineUpdate()
        {
            ProcessCursor();
            if (bundleObj != null)
            {
                // The caller has already matched a repeat-frame ClsID, and this cast treats that
                // object as an ArrowLine.
                ArrowLine arrowLine = mPickedObj as ArrowLine;
                // Moving from one arrow line to another restores the first one's material before
                // anything else.
                if (lastPickedArrowLine != null && lastPickedArrowLine != arrowLine)
                {
                    lastPickedArrowLine.ArrowRender.material = lastPickedArrowMaterial;
                    lastPickedArrowLine = null;
                    lastPickedArrowMaterial = null;
                }

                // The hit child named "Arrow" marks the arrow part; only an arrow whose material
                // has a main texture is highlighted.
                if (mPickedInfo.HitedGameObj.name.Equals("Arrow"))
                {
                    // Comparing against the tracked line stops the highlight material from being
                    // saved as the "original" on later frames.
                    if (lastPickedArrowLine != arrowLine && arrowLine.ArrowRender.material.mainTexture != null)
                    {
                        lastPickedArrowLine = arrowLine;
                        lastPickedArrowMaterial = arrowLine.ArrowRender.material;
                        arrowLine.ArrowRender.material = DefaultResources.SeletedMatieral;
                    }
                }

                if (Input.GetMouseButtonUp(0))
                {
                    // The current decorate parameters are changed in place and handed to the
                    // command, so settings other than the texture id are kept.
                    ArrowLineDecorateParam param = arrowLine.GetDecorateParam() as ArrowLineDecorateParam;
                    if (mPickedInfo.HitedGameObj.name.Equals("Arrow"))
                    {
                        // On an arrow click, the saved material is dropped rather than restored.
                        param.ArrowTexBundleID = bundleObj.id;
                        lastPickedArrowLine = null;
                        lastPickedArrowMaterial = null;
                    }
                    else
                    {
                        param.TexBundleID = bundleObj.id;
                    }
                    
                    CommandManager.Instance.Execute(new Deploy.CmdChangeArrowLineDecorateParam(arrowLine, param));
                    // A click on the line body clears the tracking only after the command has run.
                    if (!mPickedInfo.HitedGameObj.name.Equals("Arrow"))
                    {
                        lastPickedArrowLine = null;
                        lastPickedArrowMaterial = null;
                    }
                }
            }
        }

        /// <summary>
        /// On left-button release, only the curve line's TexBundleID is replaced, and only when a
        /// bundle exists.
        /// </summary>
        private void _CurveLineUpdate()
        {
            ProcessCursor();
            if (bundleObj != null)
            {
                if (Input.GetMouseButtonUp(0))
                {
                    CurveLine curveLine = mPickedObj as CurveLine;
                    CurveLineDecorateParam param = curveLine.GetDecorateParam();
                    param.TexBundleID = bundleObj.id;
                    CommandManager.Instance.Execute(new Deploy.CmdChangeCurveLineDecorateParam(curveLine, param));
                }
            }
        }

        /// <summary>
        /// Clears wall adsorption and updates the floor highlight. It shows a FILL cursor with a
        /// prompt matched to the ClsID when a bundle exists and a floor-like object is picked, and
        /// UNFILL otherwise. A release then fills.
        /// </summary>
        protected void _FloorUpdate()
        {
            StateUtil.ResetAdsorbWall();
            this.HighLightPick();
            if (bundleObj != null && IsFloor(mPickedObj))
            {
                PuttingCursor.Instance.Show(true, CursorType.FILL, mPickedPos);
                if (mPickedObj.ClsID == ClsID.Floor)
                {
                    PromptPanel.Instance.ShowInfo(Language.@get(PromptPanelMesg.FillFloorMatMesg));
                }
                else if (mPickedObj.ClsID == ClsID.Ceiling)
                {
                    PromptPanel.Instance.ShowInfo(Language.@get(PromptPanelMesg.FillCeilingMatMesg));
                }
                else if (mPickedObj.ClsID == ClsID.HungCeiling)
                {
                    PromptPanel.Instance.ShowInfo(Language.@get(PromptPanelMesg.FillHungCeilingMatMesg));
                }
                else if (mPickedObj.ClsID == ClsID.Roof)
                {
                    PromptPanel.Instance.ShowInfo(Language.@get(PromptPanelMesg.FillRoofMatMesg));
                }
            }
            else
            {
                PuttingCursor.Instance.Show(true, CursorType.UNFILL, mPickedPos);
            }

            if (Input.GetMouseButtonUp(0))
            {
                this.UpdateFloorStuff();
            }
        }

        protected bool IsPlacement(BaseObject obj)
        {
            if (obj == null) return false;
            if (obj.CompareTag(typeof(Placement).Name))
            {
                return true;
            }
            return false;
        }

        protected void _PlacementUpdate()
        {
            this.ProcessPickLoft();
            // mPickedObj is read without a null check, so callers must ensure something is picked.
            if (mPickedObj.ClsID == ClsID.Wall)
            {
                PromptPanel.Instance.ShowInfo(Language.@get(PromptPanelMesg.FillPlacementWallMesg));
                PuttingCursor.Instance.Show(true, CursorType.FILLWALL, mPickedOrgPos);
            }


            if (Input.GetMouseButtonUp(0))
            {
                this.UpdateStuff();
            }

            if (StateUtil.CheckReturnSelectState()) return;
        }

        /// <summary>
        /// Each frame, deselects the previous loft and selects the one under the pointer, even when
        /// it is the same loft, then hides its loft points; leaving lofts deselects and forgets it.
        /// </summary>
        private void ProcessPickLoft()
        {
            if (mPickedObj != null && mPickedObj.CompareTag(typeof(Loft).Name))
            {
                if (lastPickedLoft != null)
                {
                    lastPickedLoft.OnDeselect();
                }
                lastPickedLoft = mPickedObj.GetComponent<Loft>();
                lastPickedLoft.OnSelect();
                lastPickedLoft.ShowLoftPoints(false);
            }
            else if (lastPickedLoft != null)
            {
                lastPickedLoft.OnDeselect();
                lastPickedLoft = null;
            }
        }

        /// <summary>
        /// Apart from the bundle check, a click here only hides the drag icon; no material is
        /// applied.
        /// </summary>
        protected void UpdateStuff()
        {
            if (bundleObj == null) return;
            if (mPickedObj != null)
            {
                DragIcon.Instance.ShowIcon(false);
            }
        }

    }
}
