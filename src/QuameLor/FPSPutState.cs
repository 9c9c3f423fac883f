using Dranonor;
using UnityEngine;

namespace QuameLor
{
    /// <summary>
    /// First step of the walk-through: the user clicks where to stand. The point under the cursor
    /// on the current floor (or the ground outdoors) is marked with the pen cursor; a left click
    /// there starts FPSCtrlState at that point, and Escape or a right click goes back to
    /// PreviewState.
    /// </summary>
    public class FPSPutState : MonoBehaviour
    {
        public static FPSPutState Instance { get; private set; }

        private PickedInfo pickedInfo;

        /// <summary>
        /// Run once at registration, while the state's object is still inactive.
        /// </summary>
        public void Init()
        {
            Instance = this;
        }

        void OnEnable()
        {
            Instance = this;
            Selector.Instance.enabled = false;
            OrbitCamera.Instance.enableLBInput = false;
        }

        void OnDisable()
        {
            PuttingCursor.Instance.Show(false);
            if (Selector.Instance != null)
            {
                Selector.Instance.enabled = true;
            }
            if (OrbitCamera.Instance != null)
            {
                OrbitCamera.Instance.enableLBInput = true;
            }
        }

        void Update()
        {
            StateUtil.UpdatePickPos(FloorPlan.current, out pickedInfo);

            if (StateUtil.ShouldCancel())
            {
                StateManager.Instance.ChangeState("PreviewState");
                return;
            }

            if (GUIManager.Instance.IsMouseOverAny())
            {
                PuttingCursor.Instance.Show(false);
                return;
            }

            PuttingCursor.Instance.Show(true, CursorType.PEN, pickedInfo.PickedPos);
            if (Input.GetMouseButtonUp(0) && !OrbitCamera.Instance.isControlling)
            {
                StateManager.Instance.ChangeState("FPSCtrlState", pickedInfo.PickedPos);
            }
        }
    }
}
