/*
 * Applies the brush's selected bundle, either a material or a prefab wall, to whatever is under
 * the pointer. Enabling resolves bundleObj from the brush ids, turns off the Selector and shows
 * the drag icon. Disabling undoes those steps. Each Update re-picks under the cursor through
 * StateUtil, copies the pick into fields and hands the frame to one handler, chosen by the picked
 * object's tag or class id in a fixed priority. Handlers tint or highlight their target, and on
 * left-button release they build a command and run it through CommandManager. The last tinted
 * floor, the arrow line with its saved material and the selected loft stay in fields between
 * frames so the next frame can restore them.
 */
using System;
using UnityEngine;
using DragIcon = QuameLor.DragIcon;

namespace GallaTo
{
    public class FillWallAndFloorState : MonoBehaviour
    {
        /// <summary>
        /// Surface normal from this frame's pick. _WallUpdate may re-project it on inclined walls
        /// before UpdateWallStuff uses it to pick a wall side.
        /// </summary>
        private Vector3 mHitNormal;
		/// <summary>
		/// Tint that HighLightPick gives the floor-like object under the pointer;
		/// Floor.DefaultColor puts it back.
		/// </summary>
		private Color highLightColor = new Color(0.2f, 0.9f, 0.5f);
        private Dranonor.OrbitCamera orbit;
        /// <summary>
        /// Filled by StateUtil.UpdatePickPos every frame; handlers also read HitedGameObj from it
        /// to tell an arrow head from its line.
        /// </summary>
        private Dranonor.PickedInfo mPickedInfo;
        private Vector3 mPickedPos;
        private Dranonor.BaseObject mPickedObj;
        /// <summary>
        /// ProcessCursor and the placement handler place the cursor here, while the wall and floor
        /// handlers use mPickedPos.
        /// </summary>
        private Vector3 mPickedOrgPos;
        /// <summary>
        /// Resolved once per enable; every commit path does nothing while it is null.
        /// </summary>
        private Dranonor.BundleObj bundleObj;
        /// <summary>
        /// Only found in perspective view; _WallUpdate may replace it with the picked wall or that
        /// wall's parent.
        /// </summary>
        private Dranonor.Wall mAdsorbWall;
        /// <summary>
        /// Set together with lastPickedArrowMaterial and cleared together with it; the pair lets
        /// the arrow's own material be written back after the highlight.
        /// </summary>
        private Dranonor.ArrowLine lastPickedArrowLine;
        private Material lastPickedArrowMaterial;
        /// <summary>
        /// The single floor currently tinted by HighLightPick; ResetAdsorbFloor clears it.
        /// </summary>
        private Dranonor.Floor mLastPickedFloor;
        /// <summary>
        /// Loft that ProcessPickLoft has selected; it is deselected once the pointer leaves it.
        /// </summary>
        private Dranonor.Loft lastPickedLoft;


        void Awake()
        {
            orbit = Camera.main.GetComponent<Dranonor.OrbitCamera>();
        }

        void OnEnable()
        {
			// A non-empty material id wins; the prefab id is looked up only when the material id
			// is null or empty.
			if(!string.IsNullOrEmpty(Dranonor.Brush.WALL_MAT_BUNDLEID))
            {
				bundleObj = Dranonor.BundleLibrary.Instance.FindBundleObj(Dranonor.Brush.WALL_MAT_BUNDLEID);
			}else{
				bundleObj = Dranonor.BundleLibrary.Instance.FindBundleObj(Dranonor.Brush.WALL_PREFAB_BUNDLEID);
			}
			// Stage 0 is the only stage in which Update's fallback click switches to
			// DrawNormalWallState.
			Dranonor.ToolBoxPanel.Instance.CurrentStage = 0;
			Dranonor.Selector.Instance.ClearSelection();
			// With the Selector off, clicks in this state fill instead of selecting; OnDisable
			// turns it back on.
			Dranonor.Selector.Instance.enabled = false;
			DragIcon.Instance.AllowedIconOutside = true;
			DragIcon.Instance.ShowIcon(true, bundleObj);
			// Paired with StateUtil.ClearRegisterEvent in OnDisable.
			Dranonor.StateUtil.InitRegisterEvent();
        }

        // Called when this state is exited
        void OnDisable()
        {
			// Clears the wall highlight and the floor tint first, so nothing stays coloured after
			// leaving the state.
			Dranonor.StateUtil.ResetAdsorbWall();
			ResetAdsorbFloor();
			Dranonor.StateUtil.ClearRegisterEvent();

            DragIcon.Instance.ShowIcon(false);
            bundleObj = null;
			Dranonor.PuttingCursor.Instance.Show(false);
            Dranonor.Selector.Instance.enabled = true;
            Dranonor.PromptPanel.Instance.HidePanel();
            Dranonor.Selector.Instance.ClearSelection();
        }


        /// <summary>
        /// Picks the cursor type and prompt from the brush ids and mPickedObj, at mPickedOrgPos.
        /// The default wall material always gives PEN. Curved walls, free walls and arrows give
        /// FILLWALL. Otherwise a prefab brush gives FILLWALL on walls and PEN elsewhere, and a
        /// material brush gives FILLWALL on walls, PEN for the default wall bundle and UNFILL with
        /// a refusal prompt for anything else.
        /// </summary>
        void ProcessCursor()
        {
            // if it is a fake wall, we use pen
            if (Dranonor.Brush.WALL_MAT_BUNDLEID == Dranonor.StraightManualWall.DefaultWallBundleID)
            {
				Dranonor.PuttingCursor.Instance.Show(true, Dranonor.CursorType.PEN, mPickedOrgPos);
            }
            else if (mPickedObj != null && mPickedObj.ClsID == Dranonor.ClassID.CURVED_WALL)
            {
				Dranonor.PuttingCursor.Instance.Show(true, Dranonor.CursorType.FILLWALL, mPickedOrgPos);
            }
            else if (mPickedObj != null && mPickedObj.ClsID == Dranonor.ClassID.FREE_WALL)
            {
				Dranonor.PuttingCursor.Instance.Show(true, Dranonor.CursorType.FILLWALL, mPickedOrgPos);
            }
            else if (mPickedObj != null && (mPickedObj.ClsID == Dranonor.ClassID.ARROWLINE || mPickedObj.ClsID == Dranonor.ClassID.ARROW))
            {
				Dranonor.PuttingCursor.Instance.Show(true, Dranonor.CursorType.FILLWALL, mPickedOrgPos);
            }
            else
            {
				// Every branch below calls Show again with a cursor type, so this hide only
				// matters as a reset.
				Dranonor.PuttingCursor.Instance.Show(false);
                // A non-empty prefab id marks a prefab-wall brush: walls can take it, and anywhere
                // else the pen is offered for drawing.
                if (Dranonor.Brush.WALL_PREFAB_BUNDLEID != string.Empty)
                {
                    if (mPickedObj != null)
                    {
                        if (mPickedObj.GetComponent<Dranonor.Wall>() != null)
                        {
							Dranonor.PromptPanel.Instance.ShowInfo (Language.get (PromptPanelMesg.FillPrefabWallMesg));
							Dranonor.PuttingCursor.Instance.Show(true, Dranonor.CursorType.FILLWALL, mPickedOrgPos);
                        }
                        else
                        {
							Dranonor.PuttingCursor.Instance.Show(true, Dranonor.CursorType.PEN, mPickedOrgPos);
                        }
                    }
                    else
                    {
						Dranonor.PuttingCursor.Instance.Show(true, Dranonor.CursorType.PEN, mPickedOrgPos);
                    }
                }
                else
                {
                    if (mPickedObj != null)
                    {
                        if (mPickedObj.GetComponent<Dranonor.Wall>() != null)
                        {
							Dranonor.PromptPanel.Instance.ShowInfo (Language.get (PromptPanelMesg.FillMatWallMesg));
							Dranonor.PuttingCursor.Instance.Show(true, Dranonor.CursorType.FILLWALL, mPickedOrgPos);
                        }
                        else if (bundleObj != null && bundleObj.id.Equals(Dranonor.StraightManualWall.DefaultWallBundleID))
                        {
							Dranonor.PuttingCursor.Instance.Show(true, Dranonor.CursorType.PEN, mPickedOrgPos);
                        }
                        else
                        {
							Dranonor.PromptPanel.Instance.ShowInfo (Language.get (PromptPanelMesg.NotFillMatWallMesg));
							Dranonor.PuttingCursor.Instance.Show(true, Dranonor.CursorType.UNFILL, mPickedOrgPos);
                        }
                    }
                    else
                    {
                        // A null bundleObj counts as unfillable here and gets the UNFILL cursor.
                        if (bundleObj == null || !bundleObj.id.Equals(Dranonor.StraightManualWall.DefaultWallBundleID))
                        {
							Dranonor.PromptPanel.Instance.ShowInfo (Language.get (PromptPanelMesg.NotFillMatWallMesg));
							Dranonor.PuttingCursor.Instance.Show(true, Dranonor.CursorType.UNFILL, mPickedOrgPos);
                        }
                        else
						{
							Dranonor.PuttingCursor.Instance.Show(true, Dranonor.CursorType.PEN, mPickedOrgPos);
                        }
                    }
                }
            }
        }

        void Update()
        {
            // All fields below come from one pick, so every handler in this frame sees the same
            // object and position.
            Dranonor.StateUtil.UpdatePickPos(Dranonor.FloorPlan.current, out mPickedInfo);
            mPickedPos = mPickedInfo.PickedPos;
            mPickedOrgPos = mPickedInfo.PickedOrgPos;
            mPickedObj = mPickedInfo.PickedObj;
            mHitNormal = mPickedInfo.PickedNormal;

            // Wall adsorption is skipped in orthographic view, which means _WallUpdate is never
            // chosen there.
            if(!Dranonor.Global.mainCamera.orthographic)
            {
			    mAdsorbWall = Dranonor.StateUtil.GetAdsorbWall(mPickedPos);
            }
            else
            {
                mAdsorbWall = null;
            }


            // Order matters: object-specific handlers run before the adsorbed-wall check, so a
            // free or curved wall under the pointer goes to its own handler even when an adsorbed
            // wall was found. Floors are handled only when the brush is not the default wall
            // material.
            if (!Dranonor.GUIManager.Instance.IsMouseOverAny())
            {
                if (IsPlacement(mPickedObj))
                {
                    _PlacementUpdate();
                }
                else if (mPickedObj != null && mPickedObj.ClsID == Dranonor.ClassID.FREE_WALL)
                {
                    _PipeLineUpdate();
                }
                else if (mPickedObj != null && mPickedObj.ClsID == Dranonor.ClassID.CURVED_WALL)
                {
                    _CurveLineUpdate();
                }
                else if (mPickedObj != null && (mPickedObj.ClsID == Dranonor.ClassID.ARROWLINE || mPickedObj.ClsID == Dranonor.ClassID.ARROW))
                {
                    _ArrowLineUpdate();
                }
                else if (mAdsorbWall != null)
                {
                    _WallUpdate();
                }
                else if (IsFloor(mPickedObj) && Dranonor.Brush.WALL_MAT_BUNDLEID != Dranonor.StraightManualWall.DefaultWallBundleID)
                {
                    _FloorUpdate();
                }
                else
                {
                    // No arrow handler runs in this branch, so the arrow highlight from an earlier
                    // frame is undone here.
                    if (lastPickedArrowLine != null)
                    {
                        lastPickedArrowLine.ArrowRender.material = lastPickedArrowMaterial;
                        lastPickedArrowLine = null;
                        lastPickedArrowMaterial = null;
                    }

					Dranonor.StateUtil.ResetAdsorbWall();
                    ResetAdsorbFloor();
                    ProcessCursor();
                    // A click on nothing fillable with a prefab brush, or with the default wall
                    // bundle, switches to DrawNormalWallState, passing "true".
                    if (Input.GetMouseButtonUp(0))
                    {
                        if (Dranonor.Brush.WALL_PREFAB_BUNDLEID != string.Empty || (bundleObj != null && bundleObj.id.Equals(Dranonor.StraightManualWall.DefaultWallBundleID)))
                        {
                            // Only stage 0 switches state; any other stage ignores the click.
                            int stage = Dranonor.ToolBoxPanel.Instance.CurrentStage;
                        
                            switch(stage)
                            {
                                case 0:
								{
									Dranonor.StateManager.Instance.ChangeState("DrawNormalWallState", "true");
                                }
                                break;

                                default:
                                    break;
                            }
                        }
                    }

                }
            }
            else
            {
                // Pointer over GUI: the cursor, alignment and every wall and floor highlight are
                // cleared.
                Dranonor.StateUtil.ClearAlign();
				Dranonor.PuttingCursor.Instance.Show(false);
				Dranonor.StateUtil.ResetAdsorbWall();
				Dranonor.StateUtil.ResetAdsorbWallCorner();
				ResetAdsorbFloor();
            }

            // CheckReturnSelectState is only reached when ShouldCancel reports true.
            if (!Dranonor.StateUtil.ShouldCancel())
                return;

            if (Dranonor.StateUtil.CheckReturnSelectState())
                return;
        }

		/// <summary>
		/// Puts the default colour back on the tinted floor and forgets it; does nothing when no
		/// floor is tinted.
		/// </summary>
		private void ResetAdsorbFloor()
		{
			if (mLastPickedFloor != null)
			{
				mLastPickedFloor.SetColor (Dranonor.Floor.DefaultColor);
				mLastPickedFloor = null;
			}
		}

		/// <summary>
		/// Matching is by Unity tag equal to the class names Floor, Ceiling, HungCeiling and Roof,
		/// so any object with one of these tags is treated as floor-like.
		/// </summary>
		private bool IsFloor(Dranonor.BaseObject obj)
		{
			if (obj == null)
				return false;
			if (obj.CompareTag (typeof(Dranonor.Floor).Name) ||
				obj.CompareTag (typeof(Dranonor.Ceiling).Name) ||
				obj.CompareTag (typeof(Dranonor.HungCeiling).Name) ||
				obj.CompareTag (typeof(Dranonor.Roof).Name)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Keeps at most one floor tinted. Moving from floor A to floor B restores A and tints B;
		/// moving from B onto a wall or onto nothing restores B and clears the field.
		/// </summary>
		private void HighLightPick()
		{
			if(mPickedObj)
			{
				if (IsFloor (mPickedObj)) {
					// GetComponent<Floor> is used for every floor-like tag, including ceilings and
					// roofs.
					Dranonor.Floor floor = mPickedObj.GetComponent<Dranonor.Floor>();
					if (floor != mLastPickedFloor && mLastPickedFloor != null) {
						mLastPickedFloor.SetColor (Dranonor.Floor.DefaultColor);
					}
					mLastPickedFloor = floor;
					floor.SetColor (highLightColor);
				} else if (mLastPickedFloor != null) {
					mLastPickedFloor.SetColor (Dranonor.Floor.DefaultColor);
					mLastPickedFloor = null;
				}
			}
			else if (mLastPickedFloor != null) {
				mLastPickedFloor.SetColor (Dranonor.Floor.DefaultColor);
				mLastPickedFloor = null;
			}
		}

        /// <summary>
        /// Runs on click: fills a floor-like object with the bundle through CmdFloorFillMaterial.
        /// The drag icon is hidden after any click on a picked object, even one that is not
        /// floor-like.
        /// </summary>
        protected void UpdateFloorStuff()
        {
            if (bundleObj == null)
                return;

            if (mPickedObj != null)
            {
                Dranonor.BaseObject obj = mPickedObj;
                if (IsFloor (obj))
                {
                    Dranonor.Floor floor = obj.GetComponent<Dranonor.Floor>();
                    Dranonor.CmdFloorFillMaterial cmd = new Dranonor.CmdFloorFillMaterial(floor, bundleObj.id);
                    Dranonor.CommandManager.Instance.Execute(cmd);
                }

                DragIcon.Instance.ShowIcon(false);
            }
        }

        /// <summary>
        /// The arrow head is recognised by the hit child being named "Arrow". While hovered, the
        /// head's material is swapped for SeletedMatieral and the original is saved; a click writes
        /// the bundle into the arrow-head or the line texture.
        /// </summary>
        void _ArrowLineUpdate()
        {
            ProcessCursor();
            if (bundleObj != null)
            {
                Dranonor.ArrowLine arrowLine = mPickedObj as Dranonor.ArrowLine;
                // The pointer moved to another arrow line, so the previous one gets its saved
                // material back.
                if (lastPickedArrowLine != null && lastPickedArrowLine != arrowLine)
                {
                    lastPickedArrowLine.ArrowRender.material = lastPickedArrowMaterial;
                    lastPickedArrowLine = null;
                    lastPickedArrowMaterial = null;
                }

                // Highlights only a head not already highlighted and only when its current
                // material has a main texture.
                if (mPickedInfo.HitedGameObj.name.Equals("Arrow") && lastPickedArrowLine != arrowLine && arrowLine.ArrowRender.material.mainTexture != null)
                {
                    lastPickedArrowLine = arrowLine;
                    lastPickedArrowMaterial = arrowLine.ArrowRender.material;
                    arrowLine.ArrowRender.material = Dranonor.DefaultResources.SeletedMatieral;
                }

                if (Input.GetMouseButtonUp(0))
                {
                    // The existing decorate param is edited in place and handed to the command.
                    Dranonor.ArrowLineDecorateParam decorateParam = arrowLine.GetDecorateParam() as Dranonor.ArrowLineDecorateParam;
                    if (mPickedInfo.HitedGameObj.name.Equals("Arrow"))
                    {
                        decorateParam.ArrowTexBundleID = bundleObj.id;
                        // The saved fields are cleared after a click in both branches, so later
                        // frames will not write the pre-fill material back over the new
                        // decoration.
                        lastPickedArrowLine = null;
                        lastPickedArrowMaterial = null;
                    }
                    else
                    {
                        decorateParam.TexBundleID = bundleObj.id;
                    }

                    CmdChangeArrowLineDecorateParam cmd = new CmdChangeArrowLineDecorateParam(arrowLine, decorateParam);
                    Dranonor.CommandManager.Instance.Execute(cmd);

                    if (!mPickedInfo.HitedGameObj.name.Equals("Arrow"))
                    {
                        lastPickedArrowLine = null;
                        lastPickedArrowMaterial = null;
                    }
                }
            }
        }

        /// <summary>
        /// On click, sets the picked curve line's texture bundle through
        /// CmdChangeCurveLineDecorateParam.
        /// </summary>
        void _CurveLineUpdate()
        {
            ProcessCursor();
            if (bundleObj != null)
            {
                if (Input.GetMouseButtonUp(0))
                {
                    Dranonor.CurveLine curveLine = mPickedObj as Dranonor.CurveLine;

                    Dranonor.CurveLineDecorateParam decorateParam = curveLine.GetDecorateParam();
                    decorateParam.TexBundleID = bundleObj.id;

                    CmdChangeCurveLineDecorateParam cmd = new CmdChangeCurveLineDecorateParam(curveLine, decorateParam);
                    Dranonor.CommandManager.Instance.Execute(cmd);
                }
            }
        }

        /// <summary>
        /// Update reaches this only for floor-like picks, so the UNFILL branch is taken only when
        /// bundleObj is null. The prompt text follows the class id.
        /// </summary>
        protected void _FloorUpdate()
        {
            Dranonor.StateUtil.ResetAdsorbWall();
            HighLightPick();
            
            if (bundleObj != null && IsFloor(mPickedObj))
            {
				Dranonor.PuttingCursor.Instance.Show(true, Dranonor.CursorType.FILL, mPickedPos);
                if (mPickedObj.ClsID == Dranonor.ClassID.FLOOR)
                {
					Dranonor.PromptPanel.Instance.ShowInfo (Language.get (PromptPanelMesg.FillFloorMatMesg));
                }
                else if (mPickedObj.ClsID == Dranonor.ClassID.CEILING)
                {
					Dranonor.PromptPanel.Instance.ShowInfo (Language.get (PromptPanelMesg.FillCeilingMatMesg));
                }
                else if (mPickedObj.ClsID == Dranonor.ClassID.HUNGCEILING)
                {
					Dranonor.PromptPanel.Instance.ShowInfo (Language.get (PromptPanelMesg.FillHungCeilingMatMesg));
                }
                else if (mPickedObj.ClsID == Dranonor.ClassID.ROOF)
                {
					Dranonor.PromptPanel.Instance.ShowInfo (Language.get (PromptPanelMesg.FillRoofMatMesg));
                }
            }
            else
            {
				Dranonor.PuttingCursor.Instance.Show(true, Dranonor.CursorType.UNFILL, mPickedPos);
            }

			if (Input.GetMouseButtonUp (0)) {
				UpdateFloorStuff ();
			}
        }

        /// <summary>
        /// Placement objects are recognised by a tag equal to the Placement class name.
        /// </summary>
        protected bool IsPlacement(Dranonor.BaseObject obj)
        {
            if (obj == null)
                return false;
            if (obj.CompareTag(typeof(Dranonor.Placement).Name))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The prompt and FILLWALL cursor are set only for the PLACEMENT class id; other tagged
        /// placements, such as lofts, keep whatever cursor an earlier frame set.
        /// </summary>
        protected void _PlacementUpdate()
        {
            ProcessPickLoft();
            
            if (mPickedObj.ClsID == Dranonor.ClassID.PLACEMENT)
            {
				Dranonor.PromptPanel.Instance.ShowInfo (Language.get (PromptPanelMesg.FillPlacementWallMesg));
				Dranonor.PuttingCursor.Instance.Show(true, Dranonor.CursorType.FILLWALL, mPickedOrgPos);
            }
            if (Input.GetMouseButtonUp(0))
            {
                UpdateStuff();
            }

            // Update also calls CheckReturnSelectState later in the same frame when ShouldCancel
            // is true.
            if (Dranonor.StateUtil.CheckReturnSelectState())
                return;
        }

        /// <summary>
        /// Runs every frame. When the pointer is on a Loft-tagged object, the previous loft is
        /// deselected and the current one reselected, even when they are the same loft. Its points
        /// are then hidden.
        /// </summary>
        private void ProcessPickLoft()
        {
            if (mPickedObj != null && mPickedObj.CompareTag("Loft"))
            {
                if (lastPickedLoft != null)
                {
                    lastPickedLoft.OnDeselect();
                }
                lastPickedLoft = mPickedObj.GetComponent<Dranonor.Loft>();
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
        /// On click, a loft gets a fresh decorate param: white colour, texture id from
        /// Util.GetCustomTexBundleId and its existing SectionRadius. Any other placement gets
        /// CmdCustomTexture with the raw bundle id.
        /// </summary>
        protected void UpdateStuff()
        {
            if (bundleObj == null)
                return;

            if (mPickedObj != null)
            {
                if (mPickedObj.CompareTag("Loft"))
                {
                    Dranonor.Loft loft = mPickedObj.GetComponent<Dranonor.Loft>();
                    string id = Dranonor.Util.GetCustomTexBundleId(bundleObj.id);
                    Dranonor.LoftDecorateParam loftDecorateParam = new Dranonor.LoftDecorateParam();
                    loftDecorateParam.Color = Color.white;
                    loftDecorateParam.TexBundleID = id;
                    loftDecorateParam.SectionRadius = loft.SectionRadius;
                    Dranonor.CommandManager.Instance.Execute(new CmdChangeLoftDeceroteParam(loft.ID, loftDecorateParam));
                }
                else
                {
                    Dranonor.Placement placement = mPickedObj.GetComponent<Dranonor.Placement>();
                    Dranonor.CommandManager.Instance.Execute(new Dranonor.CmdCustomTexture(placement.ID, bundleObj.id));
                }

                DragIcon.Instance.ShowIcon(false);
            }
        }

        protected void _PipeLineUpdate()
        {
            ProcessCursor();
            if (bundleObj != null)
            {
                if (Input.GetMouseButtonUp(0))
                {
                    // Objects with the FREE_WALL class id are handled as PipeLine here, and the
                    // click sets only the texture bundle in their loft decorate param.
                    Dranonor.PipeLine pipeLine = mPickedObj as Dranonor.PipeLine;

                    Dranonor.LoftDecorateParam loftDecorateParam = pipeLine.GetDecorateParam();
                    loftDecorateParam.TexBundleID = bundleObj.id;

                    Dranonor.CommandManager.Instance.Execute(new CmdChangeLoftDeceroteParam(pipeLine.ID, loftDecorateParam));
                }
            }
        }

        protected void _WallUpdate() 
        {
            //Determine if this is a FreeWall OR CircularWall connection case, it is neccessary because the Normal Control
            // does not work well when we pick the wall surface
            // we only accept pick the sub-wall directly in this situation (FreeWall OR CircularWall)
            if (mPickedObj != null && mPickedObj is Dranonor.Wall)
            {
                // A picked wall whose type name contains "Sub" is replaced by its parent wall, so
                // the fill goes to the whole wall.
                mAdsorbWall = mPickedObj.GetComponent<Dranonor.Wall>();
                if (mAdsorbWall.GetType().Name.IndexOf("Sub") != -1)
                {
                    mAdsorbWall = mAdsorbWall.ParentObject as Dranonor.Wall;
                }
            }
            
            //If the wall type is StraightManualWall - a cuboid (in other word, the wall type is neither FreeWall nor CircularWall)
            if (mAdsorbWall != null && mAdsorbWall.ClsID == Dranonor.ClassID.STRAIGHT_WALL)
            {
                StraightManualWall wall = mAdsorbWall as StraightManualWall;
                //if this wall is Inclined
                if (wall.TopOffSet != Vector3.zero)
                {
                    // Removes the part of the hit normal that lies along the incline. With incline
                    // (0,1,0) and normal (1,1,0): right = (0,0,-1), and the new normal = (1,0,0).
                    Vector3 inclineDir = wall.InclineOffSet;
                    Vector3 adjustRightVec = Vector3.Cross(inclineDir, mHitNormal);
                    mHitNormal = Vector3.Cross(adjustRightVec, inclineDir);
                    mHitNormal.Normalize();
                }
            }

            ResetAdsorbFloor();
			// Called even when mAdsorbWall is null, which clears the wall highlight.
			Dranonor.StateUtil.ProcessAdsorbWall(mAdsorbWall, Dranonor.FloorPlan.current);

            if (mAdsorbWall != null)
            {
				Dranonor.PuttingCursor.Instance.Show(true, Dranonor.CursorType.FILL, mPickedPos);
				Dranonor.PromptPanel.Instance.ShowInfo (Language.get (PromptPanelMesg.FillMatWallMesg));
            }
            else
            {
				Dranonor.PuttingCursor.Instance.Show(true, Dranonor.CursorType.UNFILL, mPickedPos);
            }
            
            if (Input.GetMouseButtonUp(0))
            {
                UpdateWallStuff();
            }
        }

        /// <summary>
        /// Both steps run inside one CommandManager group named "Fill Wall Mat". When the material
        /// id is empty, Begin and Commit run with no command between them.
        /// </summary>
        protected void UpdateWallStuff()
        {
            if (bundleObj == null)
                return;

            Dranonor.Wall pickedWall = mAdsorbWall;
            if (pickedWall != null && !Dranonor.Global.mainCamera.orthographic)
            {
				Dranonor.CommandManager.Instance.Begin ("Fill Wall Mat");
				if (!string.IsNullOrEmpty(Dranonor.Brush.WALL_MAT_BUNDLEID)) {
					StraightWallDecorateParam param;
					if (pickedWall is PrefabWall) {
						// A prefab wall is first converted to a manual wall, and then both of its
						// sides get the material.
						CmdChangeToManualWall toManualCmd = new CmdChangeToManualWall (pickedWall);
						Dranonor.CommandManager.Instance.Execute (toManualCmd);
						pickedWall = toManualCmd.GetResult () as Dranonor.Wall;
						param = (pickedWall as StraightManualWall).GetDecorateParam () as StraightWallDecorateParam;
						param.RightTexBundleID = bundleObj.id;
						param.LeftTexBundleID = bundleObj.id;
					} else {
						StraightManualWall M_pickedWall = pickedWall as StraightManualWall;
						param = M_pickedWall.GetDecorateParam () as StraightWallDecorateParam;

						// normal×up is compared with the wall direction to choose a side. For
						// direction (1,0,0), hit normal (0,0,-1) gives (1,0,0), an angle of 0, so
						// the right side; hit normal (0,0,1) gives (-1,0,0), an angle of 180, so
						// the left side.
						Vector3 normal = Vector3.Cross (mHitNormal, Vector3.up);
						normal.Normalize ();
						if (Vector3.Angle (normal, pickedWall.GetDirection ()) < 10) {
							param.RightTexBundleID = bundleObj.id;
						} else {
							param.LeftTexBundleID = bundleObj.id;
						}
					}

					CmdChangeWallDecorate cmd = new CmdChangeWallDecorate(pickedWall, param);
					Dranonor.CommandManager.Instance.Execute(cmd);

				}

				Dranonor.CommandManager.Instance.Commit ();
                DragIcon.Instance.ShowIcon(false);
            }
        }
    }
}
