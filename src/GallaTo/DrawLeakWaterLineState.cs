/*
 * A Unity state component that draws a leak-water line, built as a loft, by clicking points on the
 * current floor plan inside one command-manager transaction. OnEnable turns off selection and
 * camera left-button input and reads an optional boolean parameter; OnDisable destroys any
 * unfinished line, cancels the transaction and turns that input back on. Each frame, Update
 * refreshes the pick position. When the mouse is not over UI, _Update adds points on left click,
 * keeps the line's last point on the cursor, and finishes on right-button release or Escape.
 */
using UnityEngine;
using System.Collections.Generic;
using Dranonor;

namespace GallaTo {
    class DrawLeakWaterLineState : MonoBehaviour {
        /// <summary>
        /// True from the first click until the line is finished; while true, the last point follows
        /// the cursor every frame.
        /// </summary>
        protected bool mCreateing = false;
        /// <summary>
        /// Line under construction. While it is non-null, the "Create Route" transaction begun on
        /// the first click is still open.
        /// </summary>
        protected Loft mCreatingRoute = null;
        private bool mCreateOnEnter = false; //调用该状态，直接创建管线
        private PickedInfo mPickedInfo;
        private Vector3 mPickedPos = Vector3.zero;
        /// <summary>
        /// Raw pick position, used as the origin for Shift angle snapping.
        /// </summary>
        private Vector3 mPickedOrgPos = Vector3.zero;
        private Vector3 mLastPickPos = Vector3.zero;

        void OnEnable() {
            Selector.Instance.ClearSelection();
            object param = StateManager.Instance.Param;
            if (param != null) {
                // The parameter is read through its string form, so text such as "True" or "false"
                // starts or skips immediate creation.
                mCreateOnEnter = System.Boolean.Parse(param.ToString());
            }
            Selector.Instance.enabled = false;
            StateUtil.InitRegisterEvent();
            OrbitCamera.Instance.enableLBInput = false;
            ToolBoxPanel.Instance.RecordLastSelectButtonState();
        }

        void OnDisable() {
            StateUtil.ClearRegisterEvent();
            if (mCreatingRoute != null) {
                ObjectManager.Instance.DestroyObject(mCreatingRoute);
                CommandManager.Instance.CancelCommit();
                mCreatingRoute = null;
            }
            mCreateing = false;
            Selector.Instance.enabled = true;
            OrbitCamera.Instance.enableLBInput = true;
        }

        void Update() {
            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mPickedPos = mPickedInfo.PickedPos;
            mPickedOrgPos = mPickedInfo.PickedOrgPos;
            bool isOverUI = GUIManager.Instance.IsMouseOverAny();
            if (!isOverUI) {
                _Update();
            } else {
                PuttingCursor.Instance.Show(false);
            }
        }

        void UpdateCursor() {
            PuttingCursor.Instance.Show(true, CursorType.PEN, mPickedPos);
        }

        void ProcessPickedPos() {
            if ((Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))) {
                if (mCreateing) {
                    // While creating with Shift held, the point snaps to a fixed angle from the
                    // last placed point, unless the cursor is within 0.001 of that point.
                    if ((mLastPickPos - mPickedPos).magnitude > 0.001f) {
                        mPickedPos = Util.GetFixedAnglePosition(mPickedOrgPos, mLastPickPos);
                    }
                }
            }
        }

        protected void _Update() {
            // Before the first point is placed, CheckReturnSelectState can end this update.
            if (mCreateing == false && StateUtil.CheckReturnSelectState()) {
                return;
            }
            ProcessPickedPos();
            // Lifts the point 0.1 above the picked position.
            mPickedPos.y += 0.1f;
            UpdateCursor();
            // mCreateOnEnter counts as one synthetic click, so the line starts as soon as the
            // state is entered.
            if (Input.GetMouseButtonDown(0) || mCreateOnEnter) {
                mCreateOnEnter = false;
                // First click: opens "Create Route" and creates the line with two points 0.01
                // apart on z. The second point is the one that follows the cursor, and the Ignore
                // Raycast layer keeps picking from hitting the line itself.
                if (mCreatingRoute == null) {
                    CommandManager.Instance.Begin("Create Route");
                    List<Vector3> points = new List<Vector3>();
                    points.Add(mPickedPos);
                    points.Add(mPickedPos + new Vector3(0, 0, 0.01f));
                    var route = CmdUtil.CreateLeakWaterLineByCmd(points, Color.white, DefaultResources.LeakWaterLineTex);
                    GameObjectUtil.SetLayerRecursively(route.gameObject, "Ignore Raycast");
                    mCreatingRoute = route;
                } else {
                    // Later clicks: records the moving end's shift from mLastPickPos as a command,
                    // then adds a new point at the same spot, which becomes the new moving end.
                    CommandManager.Instance.Push(new CmdMoveLoftPoint(mCreatingRoute.GetLastPoint(), mPickedPos - mLastPickPos));
                    CommandManager.Instance.Execute(new CmdAddPipePoint(mCreatingRoute.ID, mPickedPos));
                }
                mLastPickPos = mPickedPos;
                mCreateing = true;
            }

            if (Input.GetMouseButtonUp(1) || Input.GetKeyUp(KeyCode.Escape)) {
                // With only the two starting points nothing was placed after the first click, so
                // the line is destroyed and the transaction cancelled. Otherwise the trailing
                // cursor point is removed, the layer restored and the transaction committed.
                if (mCreatingRoute)
                    if (mCreatingRoute.PipePoints.Count == 2) {
                        CommandManager.Instance.Execute(new CmdDestroyLeakWaterLine(mCreatingRoute.ID));
                        CommandManager.Instance.CancelCommit();
                        mCreatingRoute = null;
                        mCreateing = false;
                    } else {
                        GameObjectUtil.SetLayerRecursively(mCreatingRoute.gameObject, "Default");
                        CommandManager.Instance.Execute(new CmdDelLoftPoint(mCreatingRoute.ID, mCreatingRoute.GetLastPoint()));
                        mCreatingRoute = null;
                        mCreateing = false;
                        CommandManager.Instance.Commit();
                    }
            }

            if (mCreateing) {
                mCreatingRoute.MoveLastPointPos(mPickedPos);
                mCreatingRoute.Build();
            }
        }
    }
}
