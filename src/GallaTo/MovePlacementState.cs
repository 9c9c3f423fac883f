/*
 * Moves the selected objects as one rigid set while the left button stays down. OnEnable snapshots
 * each non-null selected object and its start position into two parallel lists. Each Update
 * recomputes one horizontal offset from the drag start and places every object at its start
 * position plus that offset, so no drift builds up over frames. Because the move is applied live,
 * release only pushes the command onto the undo stack. Selection and left-button orbiting stay off
 * until OnDisable.
 */
using System.Collections.Generic;
using UnityEngine;
using Dranonor;

namespace GallaTo
{
    /// <summary>
    /// Drags the selected objects with the mouse. The state parameter is the point where the drag
    /// began on the object; the objects slide over the horizontal plane through it, keeping their
    /// height. Releasing records the move as one undoable command; Escape puts them back. Either
    /// way the state the drag came from comes back.
    /// </summary>
    public class MovePlacementState : MonoBehaviour
    {
        private Vector3 mStartPos;
        private Vector3 mOffset;
        private List<BaseObject> mMoving = new List<BaseObject>();
        /// <summary>
        /// Indexed like mMoving: entry i is where object i stood when the drag began.
        /// </summary>
        private List<Vector3> mOldPositions = new List<Vector3>();

        void OnEnable()
        {
            mMoving.Clear();
            mOldPositions.Clear();
            mOffset = Vector3.zero;

            object param = StateManager.Instance.Param;
            // Without a Vector3 parameter, the drag starts from the centre of the selection.
            mStartPos = param is Vector3 ? (Vector3)param : Selector.Instance.CalculateSelectedCenter();

            for (int i = 0; i < Selector.Instance.SelectedList.Count; i++)
            {
                BaseObject bo = Selector.Instance.SelectedList[i];
                if (bo != null)
                {
                    mMoving.Add(bo);
                    mOldPositions.Add(bo.transform.position);
                }
            }

            Selector.Instance.enabled = false;
            OrbitCamera.Instance.enableLBInput = false;
        }

        void OnDisable()
        {
            PuttingCursor.Instance.Show(false);
            Selector.Instance.enabled = true;
            OrbitCamera.Instance.enableLBInput = true;
            mMoving.Clear();
            mOldPositions.Clear();
        }

        void Update()
        {
            // Nothing usable was selected, so the state ends on its first frame.
            if (mMoving.Count == 0)
            {
                Leave();
                return;
            }

            if (Input.GetKeyUp(KeyCode.Escape))
            {
                // A zero offset returns every object to its start position, and no command is
                // recorded.
                Apply(Vector3.zero);
                Leave();
                return;
            }

            Vector3 hit;
            if (PickOnPlane(out hit))
            {
                // Example: a start of (1, 0, 1) and a hit at (3, 0, 4) give (2, 0, 3), so an
                // object that began at (5, 2, 0) moves to (7, 2, 3).
                mOffset = hit - mStartPos;
                mOffset.y = 0f;
                Apply(mOffset);
                PuttingCursor.Instance.Show(true, CursorType.HAND, hit);
            }

            // The drag also ends when the button is found not held, so a state entered without the
            // button down ends after one frame.
            if (Input.GetMouseButtonUp(0) || !Input.GetMouseButton(0))
            {
                if (mOffset != Vector3.zero)
                {
                    // Pushed rather than executed, because the objects already stand at their new
                    // positions.
                    CommandManager.Instance.Push(new CmdMovePositon(mMoving, mOffset));
                    Selector.Instance.HasDirty = true;
                    if (DeployManager.Instance && DeployManager.Instance.IsDeploying)
                    {
                        EventManager.Instance.FireEvent(null, Dranonor.EventType.DeployObjects, new EventParamsDeployObjects(mMoving));
                    }
                }
                Leave();
            }
        }

        private bool PickOnPlane(out Vector3 hit)
        {
            hit = Vector3.zero;
            Camera cam = Camera.main;
            if (cam == null)
            {
                return false;
            }
            Ray ray = cam.ScreenPointToRay(Input.mousePosition);
            Plane plane = new Plane(Vector3.up, mStartPos);
            float enter;
            // With no main camera, or a ray that does not meet the plane in front, no hit is
            // reported and the objects keep the last applied offset.
            if (!plane.Raycast(ray, out enter))
            {
                return false;
            }
            hit = ray.GetPoint(enter);
            return true;
        }

        private void Apply(Vector3 offset)
        {
            for (int i = 0; i < mMoving.Count; i++)
            {
                // Objects destroyed during the drag are skipped.
                if (mMoving[i] != null)
                {
                    mMoving[i].transform.position = mOldPositions[i] + offset;
                }
            }
        }

        private void Leave()
        {
            StateManager sm = StateManager.Instance;
            string prev = sm.LastStateName;
            // Returns to the state the drag came from only when that state is named, is not this
            // state and is still registered; otherwise SelectState is used.
            if (!string.IsNullOrEmpty(prev) && prev != typeof(MovePlacementState).Name && sm.GetState(prev) != null)
            {
                sm.ChangePrevState();
            }
            else
            {
                sm.ChangeState(typeof(SelectState).Name);
            }
        }
    }
}
