/*
 * Places a 3D text object on a left-button release, using the drag icon of the BundleObj passed as
 * the state parameter. Update refreshes the pick position through StateUtil every frame. Off the
 * GUI, a left release runs CmdCreateText3D at the picked position on the current FloorPlan and
 * switches to SelectState. Over the GUI, alignment and the cursor are cleared instead. Selector is
 * disabled while the state is active and re-enabled on exit.
 */
using UnityEngine;
using DragIcon = QuameLor.DragIcon;
using Dranonor;


namespace GallaTo
{
    public class DragTextState : MonoBehaviour
    {
        Vector3 mHitNormal;
        OrbitCamera orbit;


        #region Enter / Exit

        PickedInfo mPickedInfo;
        Vector3 mPickedPos; // 用于放置物体
        BaseObject mPickedObj;
        Vector3 mPickedOrgPos;

        BundleObj bundleObj;
        void Awake()
        {
            orbit = Camera.main.GetComponent<OrbitCamera>();
        }

        void OnEnable()
        {
            object enterParam = StateManager.Instance.Param;
            bundleObj = enterParam as BundleObj;

            Selector.Instance.ClearSelection();


            // Selector is disabled so the placing click does not also select objects; OnDisable
            // enables it again.
            Selector.Instance.enabled = false;


            DragIcon.Instance.AllowedIconOutside = true;
            DragIcon.Instance.ShowIcon(true, bundleObj);
            StateUtil.InitRegisterEvent();
        }


        void OnDisable()
        {
            DragIcon.Instance.ShowIcon(false);

            bundleObj = null;
            //更新鼠标在Floor平面的坐标提示
            PuttingCursor.Instance.Show(false);


            Selector.Instance.enabled = true;
            PromptPanel.Instance.HidePanel();
            StateUtil.ClearRegisterEvent();
        }
        #endregion

        void Update()
        {
            // The pick info is refreshed every frame, even over the GUI, so the fields always hold
            // the latest pick.
            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mPickedPos = mPickedInfo.PickedPos;
            mPickedOrgPos = mPickedInfo.PickedOrgPos;
            mPickedObj = mPickedInfo.PickedObj;
            mHitNormal = mPickedInfo.PickedNormal;

            bool mouseOverGUI = GUIManager.Instance.IsMouseOverAny();
            if (!mouseOverGUI)
            {
                _Update();
            }
            else
            {
                StateUtil.ClearAlign();
                PuttingCursor.Instance.Show(false);
            }

            // The return check runs every frame regardless of whether the mouse is over the GUI.
            if (StateUtil.CheckReturnSelectState()) return;

            
        }

        #region 更新逻辑
        protected void _Update()
        {
            if (Input.GetMouseButtonUp(0))
            {
                UpdateStuff();

            }

        }
        #endregion
        #region HotKey
      
        #endregion

        protected void UpdateStuff()
        {
            // Without a BundleObj parameter, a release creates nothing and the state stays active.
            if (bundleObj == null)
            {
                return;
            }

            // The text is created at the picked position as a command, then the state switches to
            // SelectState, so each activation places at most one text.
            CommandManager.Instance.Execute(new CmdCreateText3D(mPickedPos, FloorPlan.current));

            StateManager.Instance.ChangeState(typeof(SelectState).Name);

        }
    }
}
