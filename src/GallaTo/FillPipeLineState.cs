/*
 * Applies a pipeline cross-section taken from a dragged material bundle. Entering the state reads
 * the bundle from the state parameter, derives the section shape from its id and stores it in
 * Brush.LOFT_SECTIONTYPE. Each frame picks under the cursor and shows a fill cursor over pipelines
 * and a pen elsewhere. A left-button release either changes the picked pipeline's section through
 * a command or switches to "DrawPipeLineState".
 */
using UnityEngine;
using DragIcon = QuameLor.DragIcon;
using Dranonor;

namespace GallaTo
{
    public class FillPipeLineState : MonoBehaviour 
    {	
        private const int PIPELINE_CLASSID = ObjectFactory.CLSID_PIPELINE;

        private Vector3 mHitNormal;
        private OrbitCamera orbit = null;

        private PickedInfo mPickedInfo;
        private Vector3 mPickedPos;
        private BaseObject mPickedObj;
        private Vector3 mPickedOrgPos;

        //材料对象
        BundleObj bundleObj;
        LoftSection.SectionType mPipeLineSection;



        void Awake()
        {
            orbit = Camera.main.GetComponent<OrbitCamera>();
        }

        void OnEnable()
        {

            object param  = StateManager.Instance.Param;
            // Param must be a BundleObj; null or another type leaves bundleObj null and the id
            // checks below throw.
            bundleObj  = param as BundleObj;

            Selector.Instance.ClearSelection();
            Selector.Instance.enabled = false;

            DragIcon.Instance.AllowedIconOutside = true;
            DragIcon.Instance.ShowIcon(true, bundleObj);

            // Tested in the order Circle, Square, Triangle, so an id containing "Circle" and
            // "Square" gives Circle; an id with none keeps the previous activation's section, or
            // the enum's zero value on first use.
            if (bundleObj.id.IndexOf("Circle") != -1) {
                mPipeLineSection = LoftSection.SectionType.Circle;
            }
            else if (bundleObj.id.IndexOf("Square") != -1) {
                mPipeLineSection = LoftSection.SectionType.Square;
            }
            else if (bundleObj.id.IndexOf("Triangle") != -1) {
                mPipeLineSection = LoftSection.SectionType.Triangle;
            }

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

            // Refreshes the pick result every frame, even over the GUI, before deciding whether to
            // act.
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
            // The return-to-select check runs after input handling, every frame.
            if (StateUtil.CheckReturnSelectState())
                return;

        }

        protected void _Update()
        {
            PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.StartClickMesg));

            // The cursor test goes by class id, while UpdateStuff goes by whether a PipeLine
            // component is present.
            if (mPickedObj != null && mPickedObj.ClsID == PIPELINE_CLASSID)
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
            //吸附到材质对象上
    		PipeLine pipeLine = null;
    		if( mPickedObj != null)
    		{
                pipeLine = mPickedObj.GetComponent<PipeLine>();
    		}

    		//如果是吸附到材质对象上
    		if( pipeLine != null)
    		{
    			// Uses the static Brush value, so the shape set on enable applies to every fill
    			// until another activation changes it.
    			CommandManager.Instance.Execute(new CmdChangePipeLineSection(pipeLine, Brush.LOFT_SECTIONTYPE));
                DragIcon.Instance.ShowIcon(false);
    		}
    		else
    		{
    			// Releasing anywhere but on a pipeline starts drawing a new one, passing "true" as
    			// the state parameter.
    			StateManager.Instance.ChangeState("DrawPipeLineState", "true");
    		}

        }

    }

}
