/*
 * Shows the brush's route material bundle as a drag icon and shows a fill cursor over routes and a
 * pen cursor elsewhere. On left-button release over a Route, it only hides the icon. Anywhere
 * else, it switches to DrawRouteState with "true", which DrawRouteState parses into mCreateOnEnter
 * so a route starts at once. The class also has wall-adsorb helpers that highlight one wall at a
 * time with OnSelect and undo it with OnDeselect. These helpers leave alone any wall the Selector
 * itself has selected.
 */
using System;
using UnityEngine;
using Dranonor;

namespace QuameLor
{
    public class FillRouteState : MonoBehaviour
    {
        private Vector3 mHitNormal;
        private OrbitCamera orbit;
        private PickedInfo mPickedInfo;
        private Vector3 mPickedPos;
        private BaseObject mPickedObj;
        private Vector3 mPickedOrgPos;
        private BundleObj bundleObj;

        private Wall mLastAdsorbWall;
        private Color mFillingRouteColor;

        private void Awake()
        {
            orbit = Camera.main.GetComponent<OrbitCamera>();
        }
        private void OnEnable()
        {
            
            // FindBundleObj may give null; UpdateStuff checks for this, while ShowIcon gets the
            // value as is.
            bundleObj = BundleLibrary.Instance.FindBundleObj(Brush.ROUTE_MAT_BUNDLEID);
            Selector.Instance.ClearSelection();
            Selector.Instance.enabled = false;
            DragIcon.Instance.AllowedIconOutside = true;
            DragIcon.Instance.ShowIcon(true, bundleObj);
            // Same case-sensitive, first-match-wins colour choice as DrawRouteState; with no
            // match, the previous colour is kept.
            if (Brush.ROUTE_MAT_BUNDLEID.IndexOf("Red") != -1)
            {
                mFillingRouteColor = Color.red;
            }
            else if (Brush.ROUTE_MAT_BUNDLEID.IndexOf("Blue") != -1)
            {
                mFillingRouteColor = Color.blue;
            }
            else if (Brush.ROUTE_MAT_BUNDLEID.IndexOf("Green") != -1)
            {
                mFillingRouteColor = Color.green;
            }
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

            if (StateUtil.CheckReturnSelectState()) return;
        }

        /// <summary>
        /// Tracks at most one adsorbed wall. Passing the same wall again does nothing, so OnSelect
        /// is not repeated every frame. A different wall first resets the old one, and null clears
        /// the tracking.
        /// </summary>
        private void ProcessAdsorbWall(Wall adsorbWall, FloorPlan floorPlan)
        {
            if (adsorbWall == null)
            {
                ResetAdsorbWall();
            }
            else
            {
                if (!adsorbWall.Equals(mLastAdsorbWall))
                {
                    ResetAdsorbWall();
                    // A wall the Selector has really selected is not re-selected here, and
                    // ResetAdsorbWall likewise skips OnDeselect for it, so a user's selection
                    // survives the hover.
                    if (!Selector.Instance.IsSelected(adsorbWall))
                    {
                        adsorbWall.OnSelect();
                    }
                    mLastAdsorbWall = adsorbWall;
                }
            }
        }

        private void ResetAdsorbWall()
        {
            if (mLastAdsorbWall != null)
            {
                if (!Selector.Instance.IsSelected(mLastAdsorbWall))
                {
                    mLastAdsorbWall.OnDeselect();
                }
                mLastAdsorbWall = null;
            }
        }


        protected void _Update()
        {
            PromptPanel.Instance.ShowInfo(Language.@get(PromptPanelMesg.StartClickMesg));
            if (mPickedObj != null && mPickedObj.ClsID == ClsID.Route)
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
            // With no bundle found, a click does nothing: no icon change and no switch to drawing.
            if (bundleObj == null) return;
            Route route = null;
            if (mPickedObj != null)
            {
                route = mPickedObj.GetComponent<Route>();
            }

            if (route != null)
            {
                DragIcon.Instance.ShowIcon(false);
            }
            else
            {
                // Clicking on empty space or a non-route object starts drawing a new route from
                // that click.
                StateManager.Instance.ChangeState("DrawRouteState", "true");
            }
        }
    }
}
