/*
 * Places a door or window onto a wall of the current floor plan. OnEnable parses the parameter as
 * "bundleId;isWindow". Each frame, Update picks a point and finds a nearby shown wall, adjusting
 * the point for inclined manual walls. _Update lazily creates a non-pickable DoorOrWindow preview
 * and keeps it projected onto the wall. On a left release that followed a press and was not a
 * camera orbit, UpdateStuff swaps the preview for a real object created and selected through a
 * command, and the state switches to SelectState.
 */
using UnityEngine;
using DragIcon = QuameLor.DragIcon;
using Dranonor;

namespace GallaTo
{
	public class CreateDoorOrWinState : MonoBehaviour {

        private string mBundleID;
        private bool mIsWindow;
        private bool pressed;
        private PickedInfo mPickedInfo;
        private Vector3 mPickedPos;
        private Vector3 mPickedOrgPos;
        private Wall mAdsorbWall;
        private Vector3 mHitNormal;
        private OrbitCamera orbit;

        private DoorOrWindow mDragDoorOrWin;

        private void Awake() {
            orbit = Camera.main.GetComponent<OrbitCamera>();
        }
        
        private void OnEnable() {
            var param = StateManager.Instance.Param;
            Selector.Instance.enabled = false;
            // For example, "abc;true" gives bundle "abc" and a window. Without a semicolon,
            // values[1] throws IndexOutOfRangeException. A second part other than true or false
            // makes bool.Parse throw FormatException.
            string[] values = param.ToString().Split(new char[] { ';' });
            mBundleID = values[0];
            mIsWindow = bool.Parse(values[1]);
            BundleObj obj = BundleLibrary.Instance.FindBundleObj(this.mBundleID);
            DragIcon.Instance.AllowedIconOutside = true;
            DragIcon.Instance.ShowIcon( true, obj );
            // The event registration here is undone by ClearRegisterEvent in OnDisable.
            StateUtil.InitRegisterEvent();
        }

        private void OnDisable() {
            StateUtil.ClearRegisterEvent();
            Selector.Instance.enabled = true;
			DragIcon.Instance.ShowIcon( false );
            ClearDragDoorOrWin();
            StateUtil.ResetAdsorbWall();
		}

        private void ClearDragDoorOrWin() {
            if (mDragDoorOrWin != null) {
                // The preview is detached from its parent before being destroyed through the
                // ObjectManager.
                mDragDoorOrWin.transform.parent = null;
                ObjectManager.Instance.DestroyObject(mDragDoorOrWin);
                mDragDoorOrWin = null;
                Selector.Instance.ClearSelection();
            }
        }

        private void Update() {
            //step1.refresh the picking pos
            StateUtil.UpdatePickPos( FloorPlan.current, out mPickedInfo );
            mPickedPos = mPickedInfo.PickedPos;
            mPickedOrgPos = mPickedInfo.PickedOrgPos;
            mHitNormal = mPickedInfo.PickedNormal;

            //find the adsorb point
            mAdsorbWall = StateUtil.GetAdsorbWall( mPickedPos );
            // Hidden walls are not valid targets.
            if ( mAdsorbWall != null && !mAdsorbWall.IsShown ) {
                mAdsorbWall = null;
            }

            //过滤倾斜墙体的情况 没有使用 定义子墙体 为内部类包含 该种情况
            if ( mAdsorbWall != null && mAdsorbWall.ClsID == ObjectFactory.CLSID_STRAIGHTMANUALWALL ) {
                StraightManualWall wall = mAdsorbWall as StraightManualWall;
                // A non-zero TopOffSet marks the wall as inclined. Crossing the incline direction
                // with the hit normal and crossing the result back with the incline gives a normal
                // perpendicular to the incline. The picked point is then pushed along the
                // camera-to-point direction onto that sloped plane, but only when the plane lies
                // ahead of the point (enter > 0).
                if ( wall.TopOffSet != Vector3.zero) {
                    Vector3 verticalLine = wall.InclineOffSet;
                    Vector3 plate = Vector3.Cross( verticalLine, mHitNormal );
                    mHitNormal = Vector3.Cross( plate, verticalLine );
                    mHitNormal.Normalize();
                    Plane inclinePlane = new Plane( mHitNormal, wall.Position );
                    float enter = 0f;
                    Vector3 dir = mPickedPos - Global.mainCamera.transform.position;
                    dir.Normalize();
                    Ray r = new Ray( mPickedPos, dir );
                    inclinePlane.Raycast( r, out enter );
                    if (enter > 0f) {
                        mPickedPos = r.GetPoint( enter );
                    }
                }
            }
            bool isOverAny = GUIManager.Instance.IsMouseOverAny();
			if ( !isOverAny ) {
				_Update();
			}
			else {
                StateUtil.ClearAlign();
                PuttingCursor.Instance.Show(false);
				StateUtil.ResetAdsorbWall();
			}
		}

        private void UpdateDoorOrWinPos() {
            if ( mDragDoorOrWin != null ) {
                Vector3 doorPos;
                if ( mAdsorbWall != null ) {
                    // In orthographic view the object is centred on the wall axis. In perspective
                    // it is moved half the wall thickness along the hit normal, so it sits on the
                    // visible face.
                    if (Global.mainCamera.orthographic) {
                        doorPos = mAdsorbWall.Project( mPickedPos );
                    } else {
                        doorPos = mAdsorbWall.Project(mPickedPos) + mHitNormal*mAdsorbWall.Thick/2;
                    }
				}
				else if ( mDragDoorOrWin.AttachWall != null ) {
                    Wall wall = mDragDoorOrWin.AttachWall;
                    doorPos = wall.Project( mPickedPos );
				}
				else {
					doorPos = mPickedPos;
				}
				mDragDoorOrWin.Position = doorPos;
			}
		}
		
		protected void _Update() {
			if ( StateUtil.CheckReturnSelectState() ) {
				return;
			}
			
			// This tests the held button, not the press edge, so pressed becomes true on any frame
			// the button is down over the scene.
			if ( Input.GetMouseButton( 0 ) ) {
				pressed = true;
			}

			if ( mAdsorbWall != null ) {
                // The preview is only created once a wall is found. Showing it hides the drag
                // icon.
                if ( mDragDoorOrWin == null ) {
                    mDragDoorOrWin = ObjectManager.Instance.CreateObject<DoorOrWindow>( ObjectManager.Instance.GenObjectID(), FloorPlan.current );
                    mDragDoorOrWin.AttachWall = mAdsorbWall;
                    mDragDoorOrWin.Position = mAdsorbWall.Project( mPickedPos );
                    mDragDoorOrWin.BundleID = this.mBundleID;
                    mDragDoorOrWin.IsWindow = this.mIsWindow;
                    mDragDoorOrWin.Build();
                    mDragDoorOrWin.PickEnabled = false;

                    DragIcon.Instance.ShowIcon( false );
                }
                else if ( !mDragDoorOrWin.ParentObject.ID.Equals( mAdsorbWall.ID ) ) {
                    mDragDoorOrWin.AttachWall = mAdsorbWall;
                }
            }
			UpdateDoorOrWinPos();
			
			if ( orbit.isControlling ) {
				pressed = false;
			}
			
			// The state switches to SelectState even when UpdateStuff rejects a wall as too short.
			if ( Input.GetMouseButtonUp( 0 ) && pressed ) {
				UpdateStuff();
				StateManager.Instance.ChangeState( typeof( SelectState ).Name );
			}
		}
		
		protected void UpdateStuff() {
			if ( mDragDoorOrWin != null && mDragDoorOrWin.ParentObject != null ) {
				Wall selectedWall = mDragDoorOrWin.AttachWall;
				// A wall shorter than the object's width is rejected with a 5-second prompt, and
				// nothing is created.
				if (selectedWall.Length < mDragDoorOrWin.Size.x)
				{
					PromptPanel.Instance.ShowInfo(Language.get("墙的长度太短,不适合放此门窗"), 5f);
					return;
				}

				CommandManager.Instance.Begin("Create DoorOrWin");
				var cmdCreateDoorOrWin = new CmdCreateDoorOrWin( "doorOrWin", mBundleID, selectedWall.Project(mPickedPos), mIsWindow, selectedWall );
				// The preview is removed before the command runs, so only the real object remains
				// and gets selected.
				ClearDragDoorOrWin();
                CommandManager.Instance.Execute(cmdCreateDoorOrWin);
                var createdDoorOrWindow = cmdCreateDoorOrWin.GetResult();
                CommandManager.Instance.Execute(new CmdChangeSelection(Selector.Instance.SelectedList, createdDoorOrWindow));
                CommandManager.Instance.Commit();
            }
        }
	}
}
