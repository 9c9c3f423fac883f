/*
 * Lets the user draw a route as a polyline on the floor plan. Each frame, Update refreshes the
 * picked position and, unless the mouse is over the GUI, runs _Update. _Update places the pen
 * cursor, starts a route on the first click and adds a point on each later click. While drawing,
 * it drags the route's last point to follow the pointer. When StateUtil.ShouldCancel holds,
 * releasing the right button or Escape finishes the route and commits the command group begun at
 * the first click. Disabling the state mid-draw destroys the route and cancels that group instead.
 */
using UnityEngine;
using System.Collections.Generic;
using Dranonor;
using System;


namespace QuameLor
{
    public class DrawRouteState : MonoBehaviour
    {
        /// <summary>
        /// True from the first click until the route is finished or the state is disabled; while
        /// true, _Update moves the last point every frame and skips the return-to-select check.
        /// </summary>
        protected bool mCreateing;
        protected Route mCreatingRoute;//正在创建的管线
        /// <summary>
        /// Set from the state parameter, and reset in _Update the first time it is used; it then
        /// acts like a left click, so a route starts at once.
        /// </summary>
        private bool mCreateOnEnter;//进入状态时直接创建路口

        private PickedInfo mPickedInfo;
        private Vector3 mPickedPos;
        private Vector3 mPickedOrgPos;

        //正在创建的线
        private Vector3 mLastPickPos;
        /// <summary>
        /// Chosen in OnEnable from the route material bundle id; if no colour word matches, it
        /// keeps whatever value it already had, which is default(Color) on the first enable.
        /// </summary>
        private Color mCreatingRouteColor;
        void OnEnable()
        {
            Selector.Instance.ClearSelection();
            object param = StateManager.Instance.Param;
            if (param != null)
            {
                // bool.Parse accepts only "true" or "false" text (case-insensitive) and throws on
                // anything else.
                mCreateOnEnter = bool.Parse(param.ToString());
            }
            // The selector and the camera's left-button input are switched off so left clicks go
            // only to drawing; OnDisable turns both back on.
            Selector.Instance.enabled = false;
            StateUtil.InitRegisterEvent();

            // The first matching word wins, and the match is case-sensitive, so an id containing
            // both "Red" and "Blue" gives red.
            if (Brush.ROUTE_MAT_BUNDLEID.IndexOf("Red") != -1)
            {
                mCreatingRouteColor = Color.red;
            }
            else if (Brush.ROUTE_MAT_BUNDLEID.IndexOf("Blue") != -1)
            {
                mCreatingRouteColor = Color.blue;
            }
            else if (Brush.ROUTE_MAT_BUNDLEID.IndexOf("Green") != -1)
            {
                mCreatingRouteColor = Color.green;
            }
            OrbitCamera.Instance.enableLBInput = false;
        }

    

        void OnDisable()
        {
            StateUtil.ClearRegisterEvent();
            // An unfinished route is destroyed and its "Create Route" group is cancelled, so
            // nothing from the abandoned drawing stays in the command history.
            if (mCreatingRoute != null)
            {
                ObjectManager.Instance.DestroyObject(mCreatingRoute);
                CommandManager.Instance.CancelCommit();
                mCreatingRoute = null;
                mCreateing = false;
            }
            Selector.Instance.enabled = true;
            OrbitCamera.Instance.enableLBInput = true;
        }

        void Update()
        {
            // The pick is refreshed before anything else, so the cursor, snapping and point
            // placement all use this frame's position.
            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mPickedPos = mPickedInfo.PickedPos;
            mPickedOrgPos = mPickedInfo.PickedOrgPos;
            bool isMouseOverAny = GUIManager.Instance.IsMouseOverAny();
            if (!isMouseOverAny)
            {
                this._Update();
            }
            else
            {
                // While over the GUI, no drawing input is read and the moving end stops following
                // the pointer.
                PuttingCursor.Instance.Show(false);
            }
        }

        void UpdateCursor()
        {
            PuttingCursor.Instance.Show(true, CursorType.PEN, mPickedPos);
        }

        void ProcessPickedPos()
        {
            // Shift snapping applies only while a route is being drawn, and only once the pointer
            // is more than 0.001 away from the last clicked point.
            bool keyDown = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            if (keyDown)
            {
                if (mCreateing)
                {
                    if ((mLastPickPos - mPickedPos).magnitude > 0.001f)
                    {
                        // The snap works from the raw pick position, anchored at the last clicked
                        // point, and replaces mPickedPos for this frame.
                        mPickedPos = Util.GetFixedAnglePosition(mPickedOrgPos, mLastPickPos);// 2d fixed point
                    }
                }

            }
        }

        protected void _Update()
        {

            if (!mCreateing)
            {
                // Only an idle state may hand control back to selection; mid-draw, this check is
                // skipped.
                if (StateUtil.CheckReturnSelectState()) return;
            }

            ProcessPickedPos();
            // Raises every placed point and the cursor 0.1 above the pick, e.g. a pick at y = 0
            // gives points at y = 0.1; this happens after snapping, so snapped positions are
            // raised too.
            mPickedPos.y += 0.1f;
            UpdateCursor();

            if (Input.GetMouseButtonDown(0) || mCreateOnEnter)
            {
                mCreateOnEnter = false;
                //start
                if (mCreatingRoute == null)
                {
                    // The group stays open across frames until Commit on finish or CancelCommit in
                    // OnDisable.
                    CommandManager.Instance.Begin("Create Route");
                    List<Vector3> pointSet = new List<Vector3>();
                    pointSet.Add(mPickedPos);
                    // The second point, 0.01 further along z, becomes the moving end that follows
                    // the pointer from the next frame on.
                    pointSet.Add(mPickedPos + new Vector3(0f, 0f, 0.01f));
                    Route newRoute = CmdUtil.CreateRouteByCmd(LoftSection.SectionType.PlatPlane, pointSet,mCreatingRouteColor);
                    // Puts the new route on Unity's Ignore Raycast layer, so raycasts using the
                    // default mask pass through it while it follows the cursor.
                    GameObjectUtil.SetLayerRecursively(newRoute.gameObject, "Ignore Raycast");

                    mCreatingRoute = newRoute;

                }
                else
                {
                    // The moving end stays at the clicked point, and a new moving end is added.
                    mCreatingRoute.AddPoint(mPickedPos);
                }
                // The raised click position becomes the anchor for Shift snapping.
                mLastPickPos = mPickedPos;
                mCreateing = true;
            }

            if (StateUtil.ShouldCancel())
            {
                //cancel or finish
                if (Input.GetMouseButtonUp(1) || Input.GetKeyUp(KeyCode.Escape))
                {
                    if (mCreatingRoute != null)
                    {
                        // Two points means only the first click's start point and the moving end
                        // exist; the route is released without restoring its layer, while longer
                        // routes go back to the Default layer.
                        if (mCreatingRoute.PipePoints.Count == 2)
                        {
                            mCreatingRoute = null;


                            mCreateing = false;
                        }
                        else
                        {
                            GameObjectUtil.SetLayerRecursively(mCreatingRoute.gameObject, "Default");
                            mCreatingRoute = null;

                            mCreateing = false;
                        }
                        // The route's "Create Route" group is closed, so later commands are not
                        // recorded into it.
                        CommandManager.Instance.Commit();
                    }
                }
            }

            // Each frame while drawing, the moving end tracks the pointer and the route is
            // rebuilt.
            if (mCreateing)
            {
                mCreatingRoute.MoveLastPointPos(mPickedPos);
                mCreatingRoute.Build();
            }

        }
    }
}
