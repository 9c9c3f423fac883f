using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Drags the selected edit point of a polygon over the floor, keeping its height, and reshapes
    /// the polygon as it goes. Releasing or Escape (which puts the point back) returns to
    /// SelectState.
    /// </summary>
    public class EditPointState : MonoBehaviour
    {
        private PickedInfo mPickedInfo;
        private PolygonEditPoint mPoint;
        private Vector3 mStartPickPos;
        private Vector3 mOldPos;

        void OnEnable()
        {
            mPoint = Selector.Instance.SelectedList.Count > 0 ? Selector.Instance.SelectedList[0] as PolygonEditPoint : null;
            if (mPoint == null)
            {
                StateManager.Instance.ChangeState(typeof(SelectState).Name);
                return;
            }
            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mStartPickPos = mPickedInfo.PickedPos;
            mOldPos = mPoint.GetPosition();
            Selector.Instance.enabled = false;
            OrbitCamera.Instance.enableLBInput = false;
        }

        void OnDisable()
        {
            PuttingCursor.Instance.Show(false);
            Selector.Instance.enabled = true;
            OrbitCamera.Instance.enableLBInput = true;
            mPoint = null;
        }

        private void MoveTo(Vector3 pos)
        {
            mPoint.SetPosition(pos);
            Polygon polygon = mPoint.ParentObject as Polygon;
            if (polygon != null)
            {
                polygon.RefreshVeticesByPoints();
                polygon.Build();
            }
        }

        void Update()
        {
            if (mPoint == null)
            {
                return;
            }
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                MoveTo(mOldPos);
                StateManager.Instance.ChangeState(typeof(SelectState).Name);
                return;
            }

            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            Vector3 offset = mPickedInfo.PickedPos - mStartPickPos;
            offset.y = 0f;
            MoveTo(mOldPos + offset);
            PuttingCursor.Instance.Show(true, CursorType.HAND, mPickedInfo.PickedPos);

            if (Input.GetMouseButtonUp(0) || !Input.GetMouseButton(0))
            {
                Selector.Instance.HasDirty = true;
                StateManager.Instance.ChangeState(typeof(SelectState).Name);
            }
        }
    }
}
