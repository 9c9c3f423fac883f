/*
 * Shows the pipe bundle passed as the state parameter as a drag icon. It picks a pipe
 * cross-section from words in the bundle id and stores it in the static Brush.LOFT_SECTIONTYPE.
 * Each frame, Update refreshes the pick and, when the pointer is not over the GUI, shows a fill
 * cursor over pipes and a pen cursor elsewhere. On left-button release, clicking a PipeLine only
 * hides the drag icon; clicking anywhere else switches to DrawPipeLineState with the parameter
 * "true". OnDisable hides the icon, cursor and prompt, re-enables the selector and resets wall
 * adsorption.
 */
using System;
using UnityEngine;
using Dranonor;

namespace QuameLor
{
    public class FillPipeLineState : MonoBehaviour
    {
        private Vector3 mHitNormal;
        private OrbitCamera orbit;
        private PickedInfo mPickedInfo;
        private Vector3 mPickedPos;
        private BaseObject mPickedObj;
        private Vector3 mPickedOrgPos;
        private BundleObj bundleObj;
        private LoftSection.SectionType mPipeLineSection;

        private void Awake()
        {
            orbit = Camera.main.GetComponent<OrbitCamera>();
        }
        private void OnEnable()
        {
            object param = StateManager.Instance.Param;
           
            // A parameter that is not a BundleObj gives null here, and bundleObj.id is read a few
            // lines later, so this state must be entered with a BundleObj.
            bundleObj = param as BundleObj;
            Selector.Instance.ClearSelection();
            Selector.Instance.enabled = false;
            DragIcon.Instance.AllowedIconOutside = true;
            DragIcon.Instance.ShowIcon(true, bundleObj);
            // The first matching word wins; with no match, the section keeps its previous value
            // (the enum default on the first enable), and that value is still written to Brush.
            if (bundleObj.id.IndexOf("Circle") != -1)
            {
                mPipeLineSection = LoftSection.SectionType.Circle;
            }
            else if (bundleObj.id.IndexOf("Square") != -1)
            {
                mPipeLineSection = LoftSection.SectionType.Square;
            }
            else if (bundleObj.id.IndexOf("Triangle") != -1)
            {
                mPipeLineSection = LoftSection.SectionType.Triangle;
            }

            // The section is stored in the shared static Brush setting rather than passed along,
            // so it is still set after this state changes.
            Brush.LOFT_SECTIONTYPE = mPipeLineSection;
        }

        void OnDisable()
        {
            DragIcon.Instance.ShowIcon(false);
            bundleObj = null;
            PuttingCursor.Instance.Show(false);
            Selector.Instance.enabled = true;
            PromptPanel.Instance.HidePanel();
            StateUtil.ResetAdsorbWall();
        }

        void Update()
        {
            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            mPickedPos = mPickedInfo.PickedPos;
            mPickedOrgPos = mPickedInfo.PickedOrgPos;
            mPickedObj = mPickedInfo.PickedObj;
            mHitNormal = mPickedInfo.PickedNormal;
            bool isMouseOverAny = GUIManager.Instance.IsMouseOverAny();
            if (!isMouseOverAny)
            {
                this._Update();
            }
            else
            {
                PuttingCursor.Instance.Show(false);
            }

            // This check runs after this frame's cursor and click handling.
            if (StateUtil.CheckReturnSelectState()) return;
        }

        protected void _Update()
        {
            PromptPanel.Instance.ShowInfo(Language.@get(PromptPanelMesg.StartClickMesg));
            // The cursor choice tests ClsID, while UpdateStuff tests for a PipeLine component.
            if (mPickedObj != null && mPickedObj.ClsID == ClsID.Pipe)
            {
                PuttingCursor.Instance.Show(true, CursorType.FILL, mPickedOrgPos);
            }
            else
            {
                PuttingCursor.Instance.Show(true, CursorType.PEN, mPickedOrgPos);
            }
            if (Input.GetMouseButtonUp(0))
            {
                this.UpdateStuff();
            }
        }


        protected void UpdateStuff()
        {
            PipeLine pipeline = null;
            if (mPickedObj != null)
            {
                pipeline = mPickedObj.GetComponent<PipeLine>();
            }

            if (pipeline != null)
            {
                DragIcon.Instance.ShowIcon(false);
            }
            else
            {
                // The text "true" is passed on as the new state's parameter.
                StateManager.Instance.ChangeState("DrawPipeLineState", "true");
            }
        }
    }
}
