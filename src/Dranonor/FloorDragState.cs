using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Drags the first selected object over the floor, keeping its height. Releasing the button
    /// hands the offset to Release and returns to SelectState; Escape puts the object back.
    /// </summary>
    public abstract class FloorDragState : MonoBehaviour
    {
        private PickedInfo mPickedInfo;
        private BaseObject mMoving;
        private Vector3 mStartPickPos;
        private Vector3 mOldPos;

        /// <summary>
        /// The object to drag when selected is first in the selection; null when it can't be.
        /// </summary>
        protected abstract BaseObject Accept(BaseObject selected);

        protected abstract Vector3 GetPosition(BaseObject obj);

        protected abstract void MoveTo(BaseObject obj, Vector3 pos);

        /// <summary>
        /// The drag ended with obj moved by offset (zero when it did not move).
        /// </summary>
        protected abstract void Release(BaseObject obj, Vector3 offset);

        /// <summary>
        /// Marks the selection changed and, while deploying, reports obj as deployed.
        /// </summary>
        protected static void NotifyMoved(BaseObject obj)
        {
            Selector.Instance.HasDirty = true;
            if (DeployManager.Instance && DeployManager.Instance.IsDeploying)
            {
                EventManager.Instance.FireEvent(null, EventType.DeployObjects,
                    new EventParamsDeployObjects(new List<BaseObject> { obj }));
            }
        }

        void OnEnable()
        {
            mMoving = Selector.Instance.SelectedList.Count > 0 ? Accept(Selector.Instance.SelectedList[0]) : null;
            if (mMoving == null)
            {
                StateManager.Instance.ChangeState(typeof(SelectState).Name);
                return;
            }
            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mStartPickPos = mPickedInfo.PickedPos;
            mOldPos = GetPosition(mMoving);
            Selector.Instance.enabled = false;
            OrbitCamera.Instance.enableLBInput = false;
        }

        void OnDisable()
        {
            PuttingCursor.Instance.Show(false);
            Selector.Instance.enabled = true;
            OrbitCamera.Instance.enableLBInput = true;
            mMoving = null;
        }

        void Update()
        {
            if (mMoving == null)
            {
                return;
            }
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                MoveTo(mMoving, mOldPos);
                StateManager.Instance.ChangeState(typeof(SelectState).Name);
                return;
            }

            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            Vector3 offset = mPickedInfo.PickedPos - mStartPickPos;
            offset.y = 0f;
            MoveTo(mMoving, mOldPos + offset);
            PuttingCursor.Instance.Show(true, CursorType.HAND, mPickedInfo.PickedPos);

            if (Input.GetMouseButtonUp(0) || !Input.GetMouseButton(0))
            {
                Release(mMoving, offset);
                StateManager.Instance.ChangeState(typeof(SelectState).Name);
            }
        }
    }
}
