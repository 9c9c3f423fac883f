/*
 * Handles a drag state for a bundle taken from the state parameter. It shows the drag icon,
 * disables the selector and registers StateUtil events, all undone in OnDisable. Each frame it
 * refreshes pick info from the current floor plan. A left release off the GUI returns to
 * SelectState when a bundle is set.
 */
using UnityEngine;
using Dranonor;
namespace QuameLor
{
	public class DragTextState : MonoBehaviour
	{

        private Vector3 mHitNormal;
        private OrbitCamera orbit;
        private PickedInfo mPickedInfo;
        private Vector3 mPickedPos;
        private BaseObject mPickedObj;
        private Vector3 mPickedOrgPos;
        private BundleObj bundleObj;

		private void Awake()
		{
			orbit = Camera.main.GetComponent<OrbitCamera>();
		}

		private void OnEnable()
		{
			object param = StateManager.Instance.Param;

			this.bundleObj = (param as BundleObj);

			Dranonor.Selector.Instance.ClearSelection();

			Dranonor.Selector.Instance.enabled = false;
			DragIcon.Instance.AllowedIconOutside = true;
			DragIcon.Instance.ShowIcon(true, bundleObj);
			StateUtil.InitRegisterEvent();
		}

		private void OnDisable()
		{
			DragIcon.Instance.ShowIcon(false);
			this.bundleObj = null;
			PuttingCursor.Instance.Show(false);
            Dranonor.Selector.Instance.enabled = true;
			PromptPanel.Instance.HidePanel();
			StateUtil.ClearRegisterEvent();
		}

		private void Update()
		{
			// Pick info is refreshed every frame, even while the pointer is over the GUI.
			StateUtil.UpdatePickPos(FloorPlan.current, out this.mPickedInfo);
			this.mPickedPos = this.mPickedInfo.PickedPos;
			this.mPickedOrgPos = this.mPickedInfo.PickedOrgPos;
			this.mPickedObj = this.mPickedInfo.PickedObj;
			this.mHitNormal = this.mPickedInfo.PickedNormal;
			bool overUI = GUIManager.Instance.IsMouseOverAny();
			if (!overUI)
			{
				this._Update();
			}
			else
			{
				// Over the GUI, alignment guides are cleared and the putting cursor is hidden.
				StateUtil.ClearAlign();
				PuttingCursor.Instance.Show(false);
			}
			if (StateUtil.CheckReturnSelectState())
			{
				return;
			}
		}

		protected void _Update()
		{
			if (Input.GetMouseButtonUp(0))
			{
				this.UpdateStuff();
			}
		}

		protected void UpdateStuff()
		{
			if (this.bundleObj == null)
			{
				return;
			}
			StateManager.Instance.ChangeState(typeof(SelectState).Name);
		}
	}
}
