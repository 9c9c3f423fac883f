using UnityEngine;
using System.Collections.Generic;
using Dranonor;

namespace GallaTo
{
    /// <summary>
    /// Draws a pipe line, with the section the brush holds (Brush.LOFT_SECTIONTYPE), one point at
    /// a time like DrawLeakWaterLineState: the line ends in a trailing point that follows the
    /// cursor, each left click fixes it and adds a new one, and a right click or Escape ends the
    /// line. The whole line is one undoable command group. A "true" parameter places the first
    /// point at once.
    /// </summary>
    public class DrawPipeLineState : MonoBehaviour
    {
        protected bool mCreateing = false;
        protected PipeLine mCreatingPipeLine = null;
        private bool mCreateOnEnter = false;
        private PickedInfo mPickedInfo;
        private Vector3 mPickedPos = Vector3.zero;
        private Vector3 mPickedOrgPos = Vector3.zero;
        private Vector3 mLastPickPos = Vector3.zero;

        void OnEnable()
        {
            Selector.Instance.ClearSelection();
            object param = StateManager.Instance.Param;
            mCreateOnEnter = false;
            if (param != null)
            {
                mCreateOnEnter = System.Boolean.Parse(param.ToString());
            }
            // Left clicks only place points while drawing.
            Selector.Instance.enabled = false;
            StateUtil.InitRegisterEvent();
            OrbitCamera.Instance.enableLBInput = false;
            ToolBoxPanel.Instance.RecordLastSelectButtonState();
        }

        void OnDisable()
        {
            StateUtil.ClearRegisterEvent();
            // An unfinished line is destroyed and its open command group cancelled.
            if (mCreatingPipeLine != null)
            {
                ObjectManager.Instance.DestroyObject(mCreatingPipeLine);
                CommandManager.Instance.CancelCommit();
                mCreatingPipeLine = null;
            }
            mCreateing = false;
            PuttingCursor.Instance.Show(false);
            Selector.Instance.enabled = true;
            OrbitCamera.Instance.enableLBInput = true;
        }

        void Update()
        {
            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mPickedPos = mPickedInfo.PickedPos;
            mPickedOrgPos = mPickedInfo.PickedOrgPos;
            if (!GUIManager.Instance.IsMouseOverAny())
            {
                _Update();
            }
            else
            {
                PuttingCursor.Instance.Show(false);
            }
        }

        private void ProcessPickedPos()
        {
            // Shift keeps the new segment at a fixed angle from the last fixed point.
            if ((Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) && mCreateing)
            {
                if ((mLastPickPos - mPickedPos).magnitude > 0.001f)
                {
                    mPickedPos = Util.GetFixedAnglePosition(mPickedOrgPos, mLastPickPos);
                }
            }
        }

        protected void _Update()
        {
            if (!mCreateing && StateUtil.CheckReturnSelectState())
            {
                return;
            }
            ProcessPickedPos();
            // Pipes run 0.1 above the picked surface.
            mPickedPos.y += 0.1f;
            PuttingCursor.Instance.Show(true, CursorType.PEN, mPickedPos);

            if (Input.GetMouseButtonDown(0) || mCreateOnEnter)
            {
                mCreateOnEnter = false;
                if (mCreatingPipeLine == null)
                {
                    CommandManager.Instance.Begin("Create PipeLine");
                    List<Vector3> points = new List<Vector3>();
                    points.Add(mPickedPos);
                    // The second point, 0.01 along z, is the trailing point.
                    points.Add(mPickedPos + new Vector3(0, 0, 0.01f));
                    CmdCreatePipeLine cmd = new CmdCreatePipeLine(Brush.LOFT_SECTIONTYPE, points, Color.white, FloorPlan.current);
                    CommandManager.Instance.Execute(cmd);
                    mCreatingPipeLine = cmd.GetResult();
                    if (mCreatingPipeLine == null)
                    {
                        CommandManager.Instance.CancelCommit();
                        return;
                    }
                    // Keeps picking from hitting the line being drawn until it is finished.
                    GameObjectUtil.SetLayerRecursively(mCreatingPipeLine.gameObject, "Ignore Raycast");
                }
                else
                {
                    CommandManager.Instance.Push(new CmdMoveLoftPoint(mCreatingPipeLine.GetLastPoint(), mPickedPos - mLastPickPos));
                    CommandManager.Instance.Execute(new CmdAddPipePoint(mCreatingPipeLine.ID, mPickedPos));
                }
                mLastPickPos = mPickedPos;
                mCreateing = true;
            }

            if ((Input.GetMouseButtonUp(1) || Input.GetKeyUp(KeyCode.Escape)) && StateUtil.ShouldCancel())
            {
                if (mCreatingPipeLine != null)
                {
                    if (mCreatingPipeLine.PipePoints.Count == 2)
                    {
                        // Only the first point was placed: nothing is kept.
                        CommandManager.Instance.Execute(new CmdDestroyPipeLine(mCreatingPipeLine.ID));
                        CommandManager.Instance.CancelCommit();
                    }
                    else
                    {
                        GameObjectUtil.SetLayerRecursively(mCreatingPipeLine.gameObject, "Default");
                        // The trailing point goes, and the group begun on the first click is
                        // committed.
                        CommandManager.Instance.Execute(new CmdDelLoftPoint(mCreatingPipeLine.ID, mCreatingPipeLine.GetLastPoint()));
                        CommandManager.Instance.Commit();
                    }
                    mCreatingPipeLine = null;
                    mCreateing = false;
                }
            }

            if (mCreateing && mCreatingPipeLine != null)
            {
                mCreatingPipeLine.MoveLastPointPos(mPickedPos);
                mCreatingPipeLine.Build();
            }
        }
    }
}
