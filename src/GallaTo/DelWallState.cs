/*
 * Deletes walls or wall corners by clicking them on the current floor plan. Each frame, Update
 * finds the wall and the corner near the picked point. Wherever a corner is found, it takes
 * priority over the wall for the cursor, the highlight and the deletion. Each deletion and the
 * following regeneration of all rooms run as one command group. Escape or the shared return check
 * switches back to SelectState.
 */
using UnityEngine;
using Dranonor;

namespace GallaTo
{
	public class DelWallState : MonoBehaviour {
        private PickedInfo mPickedInfo;
        private Vector3 mPickedPos;
        private Vector3 mPickedOrgPos;
        private Wall mAdsorbWall;
        private WallCorner mAdsorbWallCorner;

        private Vector3 mMouseDownPos = Vector3.zero;

        private void OnEnable() {
            // The current selection is snapshotted before the Selector is disabled.
            Selector.Instance.Snapshot();
            Selector.Instance.enabled = false;
            MiniMenu.Instance.Show(false);

            StateUtil.InitRegisterEvent();
			PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.DelWallMesg));
        }
        
        private void OnDisable() {
            StateUtil.ClearRegisterEvent();
             
            Selector.Instance.enabled = true;
            MiniMenu.Instance.Show(true);
			PromptPanel.Instance.HidePanel();
			PuttingCursor.Instance.Show(false);
        }

        private void ProcessDel() {
            // The corner is checked first, so a click near a corner removes the corner rather than
            // the wall.
            if ( mAdsorbWallCorner != null ) {
                CommandManager.Instance.Begin( "Del Wall" );
                CommandManager.Instance.Execute( new CmdDestroyWallCorner( mAdsorbWallCorner ) );
                //ReGenerate all rooms when del wall
                CmdUtil.GenerateAllRoomsByCmd();

                CommandManager.Instance.Commit();
            }
            else if ( mAdsorbWall != null ) {
                CommandManager.Instance.Begin( "Del Wall" );
                // With more than one object selected, the whole wall selection is destroyed
                // instead of only the hovered wall.
                if (Selector.Instance.SelectedList.Count > 1) {
                    CommandManager.Instance.Execute(new CmdDestroyWallSelection());
                }
                else {
                    CommandManager.Instance.Execute(new CmdDestroyWall(mAdsorbWall));
                }
                //ReGenerate all rooms when del wall
                CmdUtil.GenerateAllRoomsByCmd();

                CommandManager.Instance.Commit();
            }
        }
		
		private void Update() {
            StateUtil.UpdatePickPos( FloorPlan.current, out mPickedInfo );
            mPickedPos = mPickedInfo.PickedPos;
            mPickedOrgPos = mPickedInfo.PickedOrgPos;

            mAdsorbWall = StateUtil.GetAdsorbWall( mPickedPos );
            // The `as` cast yields null when the returned object is not a WallCorner.
            mAdsorbWallCorner = StateUtil.GetAdsorbWallCorner( mPickedPos ) as WallCorner;

			bool isOverAny = GUIManager.Instance.IsMouseOverAny();
			if ( !isOverAny ) {
				_Update();
			}
			else {
                StateUtil.ClearAlign();
                PuttingCursor.Instance.Show(false);
                StateUtil.ResetAdsorbWall();
				StateUtil.ResetAdsorbWallCorner();
			}
            if ( Input.GetMouseButtonDown( 1 ) ) {
                this.mMouseDownPos = Input.mousePosition;
            }
            if ( Input.GetMouseButtonUp( 1 ) ) {
            }
            if ( Input.GetKeyUp( KeyCode.Escape ) ) {
                // The hovered wall is deselected before leaving, so its highlight does not
                // persist.
                if (this.mAdsorbWall != null) {
                    this.mAdsorbWall.OnDeselect();
                }
                PuttingCursor.Instance.Show(false);
                StateManager.Instance.ChangeState( typeof( SelectState ).Name );
            }
        }

        private void UpdateCursor() {
            if (this.mAdsorbWallCorner != null) {
                PuttingCursor.Instance.Show(true, CursorType.ERASERCORNER, this.mPickedPos);
            }
            else if (this.mAdsorbWall != null) {
                PuttingCursor.Instance.Show(true, CursorType.ERASERWALL, this.mPickedPos);
            }
            else {
				PuttingCursor.Instance.Show(true, CursorType.UNERASER, this.mPickedPos);
            }
        }
		protected void _Update() {
			if ( StateUtil.CheckReturnSelectState() ) {
                if (this.mAdsorbWall != null) {
                    this.mAdsorbWall.OnDeselect();
                }
				PuttingCursor.Instance.Show(false);
				return;
			}
            // While the Selector is drawing a selection rectangle, no cursor update or deletion
            // happens.
            if ( Selector.Instance.drawRectangle ) {
                return;
            }
            UpdateCursor();
			// The wall is only processed when no corner is hovered, matching the priority used in
			// ProcessDel.
			StateUtil.ProcessAdsorbWallCorner( mAdsorbWallCorner, FloorPlan.current );
			if ( mAdsorbWallCorner == null ) {
				StateUtil.ProcessAdsorbWall( mAdsorbWall, FloorPlan.current );
			}
			if ( Input.GetMouseButtonUp( 0 ) ) {
				ProcessDel();
			}
		}
	}
}
