/*
 * Handles click-by-click drawing of a polyline route. The first click opens a command group and
 * creates a route of two points, the second 0.01 along z. The route sits on the "Ignore Raycast"
 * layer while drawn, and its last point follows the cursor every frame. Each later click records
 * the last point's move and adds a new point. Right-click or Escape either discards a route that
 * never got a second click or restores the layer, drops the trailing cursor point and commits.
 */
using UnityEngine;
using Dranonor;
using System.Collections.Generic;

namespace GallaTo
{
    public class DrawRouteState : MonoBehaviour
    {

        protected bool mCreateing;
        protected Route mCreatingRoute;

        private bool mCreateOnEnter = false;    // 使用菜单激活时直接绘制第一个点
        private PickedInfo mPickedInfo;
        private Vector3 mPickedPos;
        private Vector3 mPickedOrgPos;
        private Vector3 mLastPickPos;
        /// <summary>
        /// Set from the route material bundle id. If no colour name matches, it keeps its previous
        /// value, which starts as the default Color.
        /// </summary>
        private Color mCreatingRouteColor;

        /// <summary>
        /// Picking the colour by substring checks "Red" first, so an id containing both "Red" and
        /// "Blue" is red.
        /// </summary>
        void OnEnable()
        {
            Selector.Instance.ClearSelection();
            var param = StateManager.Instance.Param;
            if (param != null)
            {
                mCreateOnEnter = bool.Parse(param.ToString());
            }
            Selector.Instance.enabled = false;
            StateUtil.InitRegisterEvent();

            if(Brush.ROUTE_MAT_BUNDLEID.IndexOf("Red")!=-1)
            {
                mCreatingRouteColor = Color.red;
            }
            else if(Brush.ROUTE_MAT_BUNDLEID.IndexOf("Blue") != -1)
            {
                mCreatingRouteColor = Color.blue;
            }
            else if(Brush.ROUTE_MAT_BUNDLEID.IndexOf("Green") != -1)
            {
                mCreatingRouteColor = Color.green;
            }
            OrbitCamera.Instance.enableLBInput = false;
        }

        /// <summary>
        /// A route still being drawn when the state ends is destroyed and its command group
        /// cancelled.
        /// </summary>
        void OnDisable()
        {
            StateUtil.ClearRegisterEvent();

            //点击了除了绘制的时候出现了问题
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


        void UpdateCursor()
        {
            PuttingCursor.Instance.Show(true, CursorType.PEN, mPickedPos);
        }
        /// <summary>
        /// With Shift held while drawing, the point is constrained through
        /// Util.GetFixedAnglePosition relative to the last clicked point. This happens only once
        /// the cursor is more than 0.001 away from that point.
        /// </summary>
        void ProcessPickedPos()
        {
            //是否垂直或者水平画笔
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
        protected void _Update()
        {
            if (!mCreateing && StateUtil.CheckReturnSelectState())
            {
                return;
            }
            ProcessPickedPos();
            // Every point, including the cursor-following last point, is lifted 0.1 in y.
            mPickedPos.y += 0.1f;
            UpdateCursor();
            if (Input.GetMouseButtonDown(0) || mCreateOnEnter)
            {
                mCreateOnEnter = false;
                if (mCreatingRoute == null)
                {
                    CommandManager.Instance.Begin("Create Route");
                    List<Vector3> points = new List<Vector3>();
                    points.Add(mPickedPos);
                    // Two points from the start let the second act as the live cursor point that
                    // MoveLastPointPos drags.
                    points.Add(mPickedPos + new Vector3(0, 0, 0.01f));
                    Route route = CmdUtil.CreateRouteByCmd(LoftSection.SectionType.PlatPlane, points,mCreatingRouteColor);
                    GameObjectUtil.SetLayerRecursively(route.gameObject, "Ignore Raycast");
                    mCreatingRoute = route;
                }
                else
                {
                    // The last point has already been moved live, so its move is only recorded
                    // with Push, while the new point goes through Execute.
                    CommandManager.Instance.Push(new CmdMoveLoftPoint(mCreatingRoute.GetLastPoint(), mPickedPos - mLastPickPos));

                    CommandManager.Instance.Execute(new CmdAddPipePoint(mCreatingRoute.ID, mPickedPos));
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
                        // Exactly two points means only the first click happened: the initial
                        // point plus the cursor point.
                        if (mCreatingRoute.PipePoints.Count == 2)
                        {
                            //如果只有两个点的话（表示只单独创建了一个点）就直接撤销
                            CommandManager.Instance.Execute(new CmdDestroyRoute(mCreatingRoute));
                            CommandManager.Instance.CancelCommit();
                            mCreatingRoute = null;
                            mCreateing = false;
                        }
                        else
                        {
                            GameObjectUtil.SetLayerRecursively(mCreatingRoute.gameObject, "Default");
                            // The trailing cursor-following point is deleted before commit, and
                            // the layer is reset so the route can be picked again.
                            CommandManager.Instance.Execute(new CmdDelLoftPoint(mCreatingRoute.ID, mCreatingRoute.GetLastPoint()));
                            mCreatingRoute = null;
                            mCreateing = false;
                            CommandManager.Instance.Commit();
                        }
                    }
                }
            }
            // Drags the last point to the cursor and rebuilds the mesh each frame while drawing.
            if (mCreateing)
            {
                mCreatingRoute.MoveLastPointPos(mPickedPos);
                mCreatingRoute.Build();
            }
        }//方法
    }//类
}//空间
