/*
 * Draws a curve line point by point: the first left click opens a "Create Route" command group and
 * creates the line with two points, and each later click fixes the trailing point and appends
 * another. The trailing point, clPoint, follows the picked position every frame, and the line is
 * rebuilt. On right-button release or Escape, when StateUtil.ShouldCancel allows, a line with no
 * fixed second point is discarded; otherwise the trailing point is removed and the group
 * committed. Disabling the state mid-line destroys the line and cancels the group.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Dranonor;


namespace GallaTo
{
    public class DrawCurveLineState : DrawByAcrossFloorPlanBaseState
    {
        #region Enter / Exit
        /// <summary>
        /// Becomes true on the first click and false when the line is finished or discarded; while
        /// true, the return-to-SelectState check is skipped.
        /// </summary>
        protected bool mCreateing = false;
        protected CurveLine mCreatingRoute;
        /// <summary>
        /// Read from the state parameter; when true, creation begins on the first update as if
        /// clicked.
        /// </summary>
        private bool mCreateOnEnter=false;
        PickedInfo mPickedInfo;
        Vector3 mPickedPos;
        Vector3 mPickedOrgPos;

        /// <summary>
        /// The previous click position, used as the old position in the recorded move and as the
        /// Shift constraint anchor.
        /// </summary>
        Vector3 mLastPickPos;

        UnityEngine.Color mCreatingRouteColor;

        /// <summary>
        /// The trailing point of the line, reassigned to the new last point after every click.
        /// </summary>
        CurveLinePoint clPoint;
        void OnEnable()
        {
            Selector.Instance.ClearSelection();
            object enterParam = StateManager.Instance.Param;
            if (enterParam != null)
            {
                // bool.Parse accepts only "True" or "False" in any case and throws FormatException
                // otherwise.
                mCreateOnEnter = bool.Parse(enterParam.ToString());
            }

            Selector.Instance.enabled = false;
            editPlan = FloorPlan.current as FloorPlan;

            StateUtil.InitRegisterEvent();
            OrbitCamera.Instance.isControlling = false;
            // Left-button camera control is off so drawing clicks do not move the camera;
            // OnDisable turns it back on.
            OrbitCamera.Instance.enableLBInput = false;
        }

        void OnDisable()
        {
            StateUtil.ClearRegisterEvent();

            RecoverOtherPlansTransparent();
            RecoverCurrentPlan();

            // A half-drawn line is destroyed and its group cancelled so nothing from it remains in
            // undo history.
            if (mCreatingRoute != null)
            {
                ObjectManager.Instance.DestroyObject(mCreatingRoute);
                CommandManager.Instance.CancelCommit();
                mCreatingRoute = null;
                mCreateing = false;
                clPoint = null;
            }

            Selector.Instance.enabled = true;
            OrbitCamera.Instance.enableLBInput = true;
            pauseCreating = false;
        }
        #endregion

        void Update()
        {

            StateUtil.UpdatePickPos(editPlan, out mPickedInfo);
            mPickedPos = mPickedInfo.PickedPos;
            mPickedOrgPos = mPickedInfo.PickedOrgPos;

            bool mouseOverGUI = GUIManager.Instance.IsMouseOverAny();
            // Drawing pauses over the GUI or while pauseCreating is set, and the pen cursor is
            // hidden then.
            if (!mouseOverGUI && !pauseCreating)
            {
                _Update();
            }
            else
            {
                PuttingCursor.Instance.Show(false);
            }

            HotKeyUpdate();
            if (pauseCreating)
            {
                // While paused, the picked game object is given to the base class's
                // SelectPlanUpdate.
                SelectPlanUpdate(mPickedInfo.PickedGameObj);
            }



        }
        private void UpdateCursor()
        {
            PuttingCursor.Instance.Show(true, CursorType.PEN, mPickedPos);
        }

        /// <summary>
        /// With Shift held during drawing, the point becomes Util.GetFixedAnglePosition of the raw
        /// pick and the last click, unless the cursor moved 0.001 or less.
        /// </summary>
        private void ProcessPickedPos()
        {

            //角度约束
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                if (mCreateing)
                {
                    if ((mLastPickPos - mPickedPos).magnitude > 0.001f)
                    {
                        mPickedPos = Util.GetFixedAnglePosition(mPickedOrgPos, mLastPickPos);
                    }
                }

            }

        }
        #region 更新逻辑
        protected void _Update()
        {
            // The return check runs only before the first click; once a line exists, cancelling
            // goes through the branch below.
            if (!mCreateing && StateUtil.CheckReturnSelectState()) return;

            ProcessPickedPos();
            // Points sit 0.1 above the picked surface.
            mPickedPos.y += 0.1f ;
            UpdateCursor();

          
            if (Input.GetMouseButtonDown(0)|| mCreateOnEnter)
            {
                mCreateOnEnter = false;
                if (mCreatingRoute == null)
                {
                    CommandManager.Instance.Begin("Create Route");

                    List<Vector3> sp = new List<Vector3>();
                    sp.Add(mPickedPos);
                    // The second point is offset 0.01 in Z so the fresh line is not zero-length;
                    // it is the trailing point.
                    sp.Add(mPickedPos + new Vector3(0.0f, 0.0f, 0.01f));
                    CurveLineDecorateParam param = new CurveLineDecorateParam();
                    CmdCreateCurveLine cmdCreateRoute = new CmdCreateCurveLine(sp, FloorPlan.current as FloorPlan, param);
                    CommandManager.Instance.Execute(cmdCreateRoute);
                    Dranonor.CurveLine route = cmdCreateRoute.GetResult();
                    clPoint = route.Points[route.Points.Count - 1];
                    // Ignore Raycast keeps the line in progress from being hit by the pick ray.
                    GameObjectUtil.SetLayerRecursively(route.gameObject, "Ignore Raycast");
                    mCreatingRoute = route;
                }
                else
                {
                    // The trailing point is already at the click from the per-frame SetPosition.
                    // Its move from mLastPickPos is passed to Push before a new trailing point is
                    // added.
                    CommandManager.Instance.Push(new CmdMoveCurveLinePoint(mCreatingRoute.Points.IndexOf(clPoint), mCreatingRoute, mLastPickPos, mPickedPos));
                    CommandManager.Instance.Execute(new CmdAddVerticeToCurveLine(mPickedPos, mCreatingRoute));
                    clPoint = mCreatingRoute.Points[mCreatingRoute.Points.Count - 1];
                }

                mLastPickPos = mPickedPos;
                mCreateing = true;
            }
            if (StateUtil.ShouldCancel())
            {
                if (Input.GetMouseButtonUp(1) || Input.GetKeyUp(KeyCode.Escape))
                {
                    if (mCreatingRoute != null)
                    {
                        // Only two vertices means nothing was fixed after the first click, so the
                        // line is destroyed and the group cancelled. Example: clicks at A and B
                        // then a right-click remove the trailing point and commit A-B.
                        if (mCreatingRoute.Vertices.Count == 2)
                        {
                           
                            CommandManager.Instance.Execute(new CmdDestoryCurveLine(mCreatingRoute));
                            CommandManager.Instance.CancelCommit();
                            mCreatingRoute = null;
                            mCreateing = false;
                        }
                        else
                        {
                            // The Default layer is restored so the committed line can be picked.
                            GameObjectUtil.SetLayerRecursively(mCreatingRoute.gameObject, "Default");
                            CommandManager.Instance.Execute(new CmdDelCurveLinePoint(mCreatingRoute, mCreatingRoute.Points.IndexOf(clPoint)));

                            mCreatingRoute = null;
                            mCreateing = false;
                            CommandManager.Instance.Commit();
                           
                        }

                    }

                }

            }

            // Each frame the trailing point tracks the cursor, and the vertices and mesh are
            // rebuilt.
            if (mCreateing && clPoint!=null)
            {
                clPoint.SetPosition(mPickedPos);
                mCreatingRoute.RefreshVeticesByPoints();
                mCreatingRoute.Build();
            }
        }
        #endregion
      
    }
}
