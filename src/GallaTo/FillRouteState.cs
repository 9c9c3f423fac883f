/*
 * Recolors routes using the current route material. Entering the state looks up the bundle named
 * by Brush.ROUTE_MAT_BUNDLEID, shows it as the drag icon and picks red, blue or green from that
 * id. Each frame refreshes the pick under the cursor and, outside the GUI, shows a fill or pen
 * cursor. A left-button release recolors the picked route inside a named command group, or
 * switches to "DrawRouteState" when no route is hit. Two helpers track one wall highlighted
 * through OnSelect and undo that highlight.
 */
using UnityEngine;
using DragIcon = QuameLor.DragIcon;
using Dranonor;

namespace GallaTo
{
    public class FillRouteState : MonoBehaviour 
    {	
        private const int ROUTE_CLASSID = ObjectFactory.CLSID_ROUTE;

        private Vector3 mHitNormal;
        private OrbitCamera orbit = null;

        private PickedInfo mPickedInfo;
        private Vector3 mPickedPos;
        private BaseObject mPickedObj;
        private Vector3 mPickedOrgPos;

        //材料对象
        BundleObj bundleObj;

        //吸附时保留住的墙
        private Wall mLastAdsorbWall;

        private Color mFillingRouteColor;


        void Awake()
        {
            orbit = Camera.main.GetComponent<OrbitCamera>();
        }

        void OnEnable()
        {

            bundleObj = BundleLibrary.Instance.FindBundleObj(Brush.ROUTE_MAT_BUNDLEID);

            Selector.Instance.ClearSelection();
            Selector.Instance.enabled = false;

            DragIcon.Instance.AllowedIconOutside = true;
            DragIcon.Instance.ShowIcon(true, bundleObj);

            // Checked in the order Red, Blue, Green; an id matching none keeps the previous
            // activation's color, or the default Color on first use.
            if (Brush.ROUTE_MAT_BUNDLEID.IndexOf("Red") != -1) {
                mFillingRouteColor = Color.red;
            }
            else if (Brush.ROUTE_MAT_BUNDLEID.IndexOf("Blue") != -1) {
                mFillingRouteColor = Color.blue;
            }
            else if (Brush.ROUTE_MAT_BUNDLEID.IndexOf("Green") != -1) {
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


            bool overGUI = GUIManager.Instance.IsMouseOverAny();

            if(!overGUI)
            {
                _Update();
            }
            else
            {
                PuttingCursor.Instance.Show(false);
            }
            if (StateUtil.CheckReturnSelectState())
                return;

        }

        private void ProcessAdsorbWall(Wall adsorbWall, FloorPlan floorPlan)
        {
            // A null wall drops the tracked highlight, a different wall replaces it, and the same
            // wall again changes nothing.
            if (adsorbWall == null)
            {
                ResetAdsorbWall();
            }
            else if (!adsorbWall.Equals(mLastAdsorbWall))
            {
                ResetAdsorbWall();

                // Walls Selector already holds get no OnSelect here, and ResetAdsorbWall likewise
                // skips OnDeselect for held walls, so a real selection survives.
                if (!Selector.Instance.IsSelected(adsorbWall))
                {
                    adsorbWall.OnSelect();
                }

                mLastAdsorbWall = adsorbWall;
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
            PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.StartClickMesg));


            if (mPickedObj != null && mPickedObj.ClsID == ROUTE_CLASSID)
            {
                PuttingCursor.Instance.Show(true, CursorType.FILL, mPickedOrgPos);
            }
            else
            {
                PuttingCursor.Instance.Show(true, CursorType.PEN, mPickedOrgPos);
            }
                

            if (Input.GetMouseButtonUp(0))
            {
                UpdateStuff();
            }

        }

        protected void UpdateStuff()
        {
            // When the lookup on enable found no bundle, a click neither recolors nor switches
            // state.
            if (bundleObj == null)
                return;

            //吸附到材质对象上
    		Route route = null;
    		if( mPickedObj != null)
    		{
                route = mPickedObj.GetComponent<Route>();
    		}

    		//如果是吸附到材质对象上
    		if( route != null)
    		{
                // Begin and Commit group the change under the name "Fill Route Mat"; the command
                // receives the route's ID rather than the object.
                CommandManager.Instance.Begin("Fill Route Mat");
                CommandManager.Instance.Execute(new CmdChangeRouteColor(route.ID, mFillingRouteColor));
                CommandManager.Instance.Commit();
                // Hides the drag icon after a fill; the state itself stays active.
                DragIcon.Instance.ShowIcon(false);
    		}
    		else
    		{
    			// Releasing anywhere but on a route starts drawing a new one, passing "true" as
    			// the state parameter.
    			StateManager.Instance.ChangeState("DrawRouteState", "true");
    		}

        }



    }
}
