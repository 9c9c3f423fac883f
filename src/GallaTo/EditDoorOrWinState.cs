/*
 * Handles moving an existing door or window to a new spot on a wall. On enable it takes the first
 * selected object, records its position, wall and decoration parameters, then detaches it and
 * rebuilds the old wall. Each frame the preview follows the hovered wall, with the pick point
 * corrected onto sloped walls in perspective view. Right-click restores the object, or destroys it
 * when nothing has been committed. Left-click either restores it, or pushes a move command and
 * commits, and both paths return to SelectState.
 */
using UnityEngine;
using System;
using Dranonor;

namespace GallaTo
{
	public class EditDoorOrWinState : MonoBehaviour
	{

		private Vector3 mSeledOldPos;
		private Wall mOldWall;
		private DoorOrWinDecorateParam mOldDoorOrWinParam;
		protected DoorOrWindow mCurAdsorbDoorOrWin;
		protected Wall mSelectedWall;
		protected DoorOrWindow mSelectedDoorOrWin;

		private PickedInfo mPickedInfo;
		private Vector3 mPickedPos;
		private Vector3 mPickedOrgPos;
		private Wall mAdsorbWall;
		private Vector3 mHitNormal;

		void OnEnable()
		{
			Selector.Instance.enabled = false;
			// Requires a non-empty selection whose first object has a DoorOrWindow. Any other
			// object throws.
			DoorOrWindow doorOrWin = Selector.Instance.SelectedList [0].GetComponent<DoorOrWindow> ();
			if(doorOrWin!=null)
			{
				mSelectedDoorOrWin = doorOrWin;
			}
			else
			{
				throw new Exception("current select obj is not doorOrWin!");
			}
			mSeledOldPos = mSelectedDoorOrWin.transform.position;
			mOldWall = mSelectedDoorOrWin.AttachWall.GetComponent<Wall> ();
			mSelectedDoorOrWin.PickEnabled = false;
			mOldDoorOrWinParam = doorOrWin.GetDecorateParam ();

			// Detaching and rebuilding the old wall removes the opening from it while the object
			// is moved.
			mSelectedDoorOrWin.AttachWall = null;

			OrbitCamera.Instance.enableLBInput = false;

			mOldWall.BuildAboutDoorOrWinsInfo ();
			mOldWall.Build();
			mOldWall.Switch3D (!Global.mainCamera.orthographic);

			StateUtil.InitRegisterEvent();
			ToolBoxPanel.Instance.RecordLastSelectButtonState ();
		}

		void OnDisable()
		{
			Selector.Instance.enabled = true;
			PuttingCursor.Instance.Show (false);
			StateUtil.ClearRegisterEvent ();
			StateUtil.ResetAdsorbWall ();
			OrbitCamera.Instance.enableLBInput = true;
		}

		void Update()
		{
			StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
			mPickedPos = mPickedInfo.PickedPos;
			mPickedOrgPos = mPickedInfo.PickedOrgPos;
			mHitNormal = mPickedInfo.PickedNormal;
			mAdsorbWall = StateUtil.GetAdsorbWall(mPickedPos);
			// Hidden walls are ignored as targets.
			if (mAdsorbWall != null && !mAdsorbWall.IsShown)
			{
				mAdsorbWall = null;
			}
			// For a sloped straight manual wall in perspective view, the pick is recast onto the
			// sloped face. Crossing the hit normal with the incline direction twice leaves only
			// the part of the normal perpendicular to the incline. The plane uses that normal
			// through the wall position, and the ray from the pick point away from the camera is
			// used only on a positive hit.
			if (mAdsorbWall!=null&& mAdsorbWall.ClsID == AssemblyType.StraightManualWall)
			{
				StraightManualWall wall = mAdsorbWall as StraightManualWall;
				//如果有坡度的话，就计算真正的Position
				if (wall.TopOffSet != Vector3.zero && !Global.mainCamera.orthographic)
				{
					Vector3 wallDir = wall.InclineOffSet;
					Vector3 xDir = Vector3.Cross (wallDir, mHitNormal);
					mHitNormal = Vector3.Cross (xDir, wallDir);
					mHitNormal.Normalize ();
					Plane plane = new Plane (mHitNormal, wall.Position);
					float dist = 0;
					Vector3 dir = mPickedPos - Global.mainCamera.transform.position;
					dir.Normalize ();
					Ray ray = new Ray(mPickedPos,dir);
					plane.Raycast (ray,out dist);
					if (dist > 0)
					{
						mPickedPos = ray.GetPoint(dist);
					}
				}
			}
			if (!GUIManager.Instance.IsMouseOverAny())
			{
				_Update();
			}
			else
			{
				StateUtil.ClearAlign();
				PuttingCursor.Instance.Show(false);
				StateUtil.ResetAdsorbWall();
			}
		}


		protected void _Update()
		{
			EditDoorUpdate ();
		}

		//更新门的吸附属性
		private void UpdateDoorOrWinPos()
		{
			// Once a wall has been hovered, the object stays attached to it after the cursor
			// leaves. tempWall falls back to that last attached wall.
			if(mAdsorbWall!=null)
			{
				mSelectedDoorOrWin.AttachWall = mAdsorbWall;
			}
            Wall tempWall;
            if (mAdsorbWall == null)
            {
                tempWall = mSelectedDoorOrWin.AttachWall;
            }
            else
            {
                tempWall = mAdsorbWall;
            }
			if(tempWall!=null)
			{
				Vector3 targetPos;
				if (Camera.main.orthographic)
				{
					targetPos = tempWall.Project (mPickedPos);
				}
				else
				{
					// In perspective view the preview sits half the wall thickness out along the
					// hit normal, on the wall face. Orthographic view uses the plain projection.
					targetPos = tempWall.Project (mPickedPos) + mHitNormal * tempWall.Thick / 2;
				}
				PuttingCursor.Instance.Show (true, CursorType.HAND, targetPos);
				mSelectedDoorOrWin.Position = targetPos;
			}
		}

		private void EditDoorUpdate()
		{
			UpdateDoorOrWinPos ();

			// Right-button release ends editing either way and returns to SelectState.
			if(Input.GetMouseButtonUp(1))
			{
				//如果门和窗没有提交过的话
				if (!CommandManager.Instance.IsCommitted ())
				{
					ObjectManager.Instance.DestroyObject (mSelectedDoorOrWin);
					CommandManager.Instance.CancelCommit ();
				}
				else
				{
					mSelectedDoorOrWin.SetDecorateParam (mOldDoorOrWinParam);
					mSelectedDoorOrWin.AttachWall = mOldWall;
					mSelectedDoorOrWin.Position = mSeledOldPos;
					mOldWall.BuildAboutDoorOrWinsInfo();
					mOldWall.Build();
					mSelectedDoorOrWin.PickEnabled = true;
				}
				StateManager.Instance.ChangeState ("SelectState");
			}
			else if(Input.GetMouseButtonUp(0))
			{
				if(mSelectedDoorOrWin!=null)
				{
                    Wall tempWall;
					if(mAdsorbWall==null)
					{
						tempWall = mSelectedDoorOrWin.AttachWall;
					}
					else
					{
						tempWall  = mAdsorbWall;
					}
					if(tempWall == null)
					{
						mSelectedDoorOrWin.SetDecorateParam (mOldDoorOrWinParam);
						mSelectedDoorOrWin.AttachWall = mOldWall;
						mSelectedDoorOrWin.Position = mSeledOldPos;
						mOldWall.BuildAboutDoorOrWinsInfo();
						mOldWall.Build();
					}
					else if (tempWall.Length<mSelectedDoorOrWin.Size.x)
					{
						mSelectedDoorOrWin.SetDecorateParam (mOldDoorOrWinParam);
						mSelectedDoorOrWin.AttachWall = mOldWall;
						mSelectedDoorOrWin.Position = mSeledOldPos;
						mOldWall.BuildAboutDoorOrWinsInfo();
						mOldWall.Build();
						PromptPanel.Instance.ShowInfo (Language.get ("墙的长度太短,不适合放此门窗"), 5.0f);
					}
					else
					{
						// The final position is the plain projection, without the half-thickness
						// offset used for the perspective preview.
						mSelectedDoorOrWin.Position = tempWall.Project (mPickedPos);
						// The command is built from the delta to the old position and both walls.
						// It is pushed after the new attachment is applied, and a commit happens
						// only if none has happened yet.
						CmdMoveDoorOrWin cmd = new CmdMoveDoorOrWin (mSelectedDoorOrWin, mSelectedDoorOrWin.Position - mSeledOldPos, mOldWall, tempWall);
						mSelectedDoorOrWin.AttachWall = tempWall;
						tempWall.BuildAboutDoorOrWinsInfo();
						tempWall.Build();
						CommandManager.Instance.Push (cmd);
						if (!CommandManager.Instance.IsCommitted ())
						{
							CommandManager.Instance.Commit ();
						}

						//恢复顶点属性
						mSelectedDoorOrWin.PickEnabled = true;
					}

					mSelectedDoorOrWin.PickEnabled = true;
				}
				// Cleared before the state change, and the selection state is looked up by its
				// type name.
				mSelectedDoorOrWin = null;

				StateManager.Instance.ChangeState (typeof(SelectState).Name);
			}
		}
	}
}
