/*
 * Runs a drag-and-drop placement mode. While it is enabled, it shows a drag icon and keeps a
 * preview Placement that follows the cursor. When the left button is released, it creates the real
 * Placement inside an undoable command group. Each frame, Update calls Pick to set the shared
 * fields picked, pickedPos, pickNormal and pickedObj, then calls UpdatePuttingObject, which moves
 * and orients the preview from those fields. OnEnable reads the dragged BundleObj from the
 * StateManager parameter and subscribes to object creation; OnDisable reverses both and destroys
 * the preview.
 */
using System.Collections.Generic;
using UnityEngine;
using DragIcon = QuameLor.DragIcon;
using Dranonor;


namespace GallaTo
{
    public class DragPlacementState : MonoBehaviour
    {
        /// <summary>
        /// In this class the event is raised, through FireCreateEvent, only when a Placement is
        /// created while DeployManager is deploying.
        /// </summary>
        public delegate void CreateObjectDelegate(BaseObject obj);
        public event CreateObjectDelegate OnCreateObjects;

        /// <summary>
        /// Created lazily by Update on the first frame the mouse is off the GUI, shown only while
        /// picked is true, and destroyed through ObjectManager in OnDisable.
        /// </summary>
        protected GameObject puttingObject = null; // movefollow物体
        /// <summary>
        /// Both the preview and the final Placement are built from its id, and its above value
        /// lifts points picked on the floor plane.
        /// </summary>
        protected BundleObj bundleObj = null;


        protected Placement resultPlacement = null;
        /// <summary>
        /// Setting any of the three absorb flags makes Pick raycast against scene colliders first;
        /// with all three false, only the floor plane is used.
        /// </summary>
        public bool absorbPlacement = false; // 是否吸附到物体平面
        public bool absorbNormal = false; // 是否吸附到法线
        public bool absorbPivot = false; // 是否吸附到物体中心
        /// <summary>
        /// True when the last Pick found a point; it decides whether the preview is visible and
        /// whether CreateFinalObject does anything.
        /// </summary>
        protected bool picked = false;
        /// <summary>
        /// Reset to null at the start of every Pick, and set only when the ray hits something under
        /// a Placement or Wall tag.
        /// </summary>
        protected GameObject pickedObj = null;

        /// <summary>
        /// Keeps the last surface normal; it is not cleared when Pick falls back to the floor
        /// plane, but it is read only when pickedObj is non-null.
        /// </summary>
        protected Vector3 pickNormal = Vector3.zero;

        /// <summary>
        /// Screen position at the right-button press, compared with the release position in Update
        /// to tell a click from a drag.
        /// </summary>
        protected Vector3 mouseDownPos = Vector3.zero;
        
        protected Vector3 pickedPos = Vector3.zero;
        /// <summary>
        /// Assigned in Awake, so it points at whichever component woke last.
        /// </summary>
        public static DragPlacementState Instance
        {
            get;
            private set;
        }

        void Awake()
        {
            Instance = this;
        }

        #region Enter / Exit
        void OnEnable()
        {
            Selector.Instance.ClearSelection();
            object enterParam = StateManager.Instance.Param;
            // The "as" cast yields null when the parameter is not a BundleObj.
            bundleObj = enterParam as BundleObj;


            DragIcon.Instance.AllowedIconOutside = false;
            DragIcon.Instance.ShowIcon(true, bundleObj);


            // While this state is active, objects created through ObjectManager and tagged
            // Placement, Facade or VideoProbe become selection candidates.
            ObjectManager.Instance.OnCreateObject +=new ObjectManager.CreateObjectDelegate(OnCreateObjectByManager);
         
            PromptPanel.Instance.ShowInfo(Language.get("松开左键放置物体"), 2.0f);
            // Left-button camera input is switched off so the left drag and release only drive
            // placement; OnDisable switches it back on.
            OrbitCamera.Instance.enableLBInput = false;
            if (ToolBoxPanel.Instance)
            {
                ToolBoxPanel.Instance.RecordLastSelectButtonState();
            }
        }

        /// <summary>
        /// Tags are compared with the type names, so only objects tagged exactly "Placement",
        /// "Facade" or "VideoProbe" are added; anything else is ignored.
        /// </summary>
        void OnCreateObjectByManager(BaseObject bo)
        {
            //拖动的是可放置物也需要选中
            if (bo.CompareTag(typeof(Placement).Name)
                || bo.CompareTag(typeof(Facade).Name)
                || bo.CompareTag(typeof(VideoProbe).Name))
            {
                Selector.Instance.AddCandidate(bo);
            }
        }
      
        void OnDisable()
        {
            DragIcon.Instance.ShowIcon(false);
            // Removing a newly built delegate works because delegate equality compares the target
            // and the method.
            ObjectManager.Instance.OnCreateObject -= new ObjectManager.CreateObjectDelegate(OnCreateObjectByManager);
            //层次结构中多出的空物体是在PlacementState中物体跟随移动的，此原因没有添加OnCommit
            if (puttingObject)
            {
                ObjectManager.Instance.DestroyObject(puttingObject.GetComponent<BaseObject>());
                puttingObject = null;
            }

            if(MiniMenu.Instance!=null)
            {
                MiniMenu.Instance.UpdateWorldPos();
            }

            OrbitCamera.Instance.enableLBInput = true;

        }
        #endregion

        #region puttingObject
        /// <summary>
        /// Builds the preview as an ordinary Placement on the current FloorPlan, tagged
        /// "PuttingPlacement" and built from the dragged bundle's id.
        /// </summary>
        protected void CreatePuttingObject()
        {
            bool oldEnableFireEvent = ObjectManager.Instance.enableFireEvent;
            // Event firing is turned off only for this creation, and the previous value is
            // restored right after CreateObject.
            ObjectManager.Instance.enableFireEvent = false;
            ObjectManager objMgr = ObjectManager.Instance;
            int oldGenObjID = objMgr.GenIdFunc;
            // GenIdFunc is switched only to generate this one ID and is restored at once, so later
            // IDs use the previous scheme.
            objMgr.GenIdFunc = 2;
            string objID = ObjectManager.Instance.GenObjectID();
            objMgr.GenIdFunc = oldGenObjID;
            
            Placement bo = ObjectManager.Instance.CreateObject<Placement>(objID, FloorPlan.current);
            ObjectManager.Instance.enableFireEvent = oldEnableFireEvent;
            Vector3 pos = Vector3.zero;
            // The preview starts at the origin, turned 180 degrees about Y. UpdatePuttingObject
            // later sets its position, and replaces the rotation only when absorbNormal is set.
            Quaternion q = Quaternion.AngleAxis(180, Vector3.up);
            bo.BuildParam("PuttingPlacement", bundleObj.id, pos, q);
            bo.SetPickEnabled(false);
            puttingObject = bo.gameObject;
        }

        /// <summary>
        /// Reads the fields Pick set this frame, so it must run after Pick. Example with
        /// absorbPivot set: the pivot snaps to the hit object's position, and absorbPlacement then
        /// slides it along the normal onto the hit surface.
        /// </summary>
        protected void UpdatePuttingObject()
        {
            if (puttingObject == null)
            {
                return;
            }

            if (picked == false)
            {
                puttingObject.SetActive(false);
            }
            else
            {
                puttingObject.SetActive(true);
            }
            
            if (picked == false)
            {             
                return;
            }


            Vector3 p = pickedPos;
            puttingObject.transform.position = p;

            
            if (absorbPivot && pickedObj != null)
            {
                Vector3 tempP = pickedObj.transform.position;
                puttingObject.transform.position = tempP;
                if (absorbPlacement == true)
                {
                    // Worked example: the normal is up, the hit point has y = 1 and the pivot has
                    // y = 0.4. The signed distance is -0.6, so the Translate moves the pivot up by
                    // 0.6 onto y = 1.
                    Plane plane = new Plane(pickNormal, pickedPos); // 法线与点所组成的平面，pickNormal为物体区法线
                    float d = plane.GetDistanceToPoint(tempP); // tempP到pickedPos法线组成的平面的距离
                    puttingObject.transform.Translate(pickNormal * -d, Space.World);
                }
            }

            if (absorbNormal && pickedObj != null)
            {
                // LookAt points the forward axis along the normal. Turning 90 degrees about local
                // X then maps the local up axis onto that former forward axis, so the object's up
                // ends up along the surface normal.
                puttingObject.transform.LookAt(puttingObject.transform.position + pickNormal, Vector3.up);
                puttingObject.transform.Rotate(Vector3.right, 90, Space.Self);
            }
        }
        #endregion


        /// <summary>
        /// Nothing is created unless a point is currently picked and a preview exists. The
        /// Placement is created by a command between Begin and Commit, so one undo removes the
        /// Placement and its selection change together.
        /// </summary>
        virtual protected void  CreateFinalObject()
        {
           
            if (picked == false
                || puttingObject == null)
            {
                return;
            }

            

            CommandManager.Instance.Begin("CreatePlacement");
            Selector.Instance.Snapshot();

            // The position is stored relative to the current FloorPlan, or relative to World when
            // there is no FloorPlan. Example: a preview at (5,3,2) on a plan at (0,3,0) gives
            // (5,0,2).
            Vector3 posRelativeWorld = puttingObject.transform.position - World.current.transform.position;
            if (FloorPlan.current)
            {
                posRelativeWorld = puttingObject.transform.position - FloorPlan.current.transform.position;
            }



            CmdCreatePlacement cmdCP = new CmdCreatePlacement(
                     bundleObj.id,
                     posRelativeWorld,
                     puttingObject.transform.rotation,
                     Vector3.one,
                     FloorPlan.current);

            CommandManager.Instance.Execute(cmdCP);
            Placement pm = cmdCP.GetResult();


            // The selection change runs as a command so that undo restores the selection captured
            // by the Snapshot above.
            CommandManager.Instance.Execute(new CmdChangeSelection(Selector.Instance.SelectedList, pm));
            resultPlacement = pm;

            //布放时创建X形物体
            if (DeployManager.Instance && DeployManager.Instance.IsDeploying)
            {                    
                // Only while deploying: the clone user ID is derived from the bundle title, and
                // listeners get a DeployObjects event and OnCreateObjects.
                pm.UserID = pm.CloneUserID(pm.BundleObj.title);
                List<BaseObject> deployObjs = new List<BaseObject>();
                deployObjs.Add(pm);
                EventManager.Instance.FireEvent(null, Dranonor.EventType.DeployObjects, new EventParamsDeployObjects(deployObjs));
                //创建X型显示确定按钮
                FireCreateEvent(pm);
            }
            CommandManager.Instance.Commit();


        }

        protected void FireCreateEvent(Placement pm)
        {
            if (OnCreateObjects != null)
            {
                OnCreateObjects(pm);
            }
        }


        void Update()
        {
            // The GUI check decides the branch below: over the GUI the preview is only hidden,
            // with no picking and no placement.
            bool mouseOverGUI = GUIManager.Instance.IsMouseOverAny();


            // The press position is recorded every frame, even over the GUI, so the release test
            // below always compares against the latest press.
            if (Input.GetMouseButtonDown(1))
            {
                mouseDownPos = Input.mousePosition;
            }

            if (mouseOverGUI == true)
            {
                if (puttingObject && puttingObject.activeSelf)
                {
                    puttingObject.SetActive(false);
                }
            }
            else
            {
                if (puttingObject == null)
                {
                    // The first frame off the GUI creates the preview, and later frames re-show it
                    // after it was hidden over the GUI.
                    CreatePuttingObject();
                }
                else
                {
                    if (!puttingObject.activeSelf)
                    {
                        puttingObject.SetActive(true);
                    }
                }

                Pick();
                UpdatePuttingObject();
                if (Input.GetMouseButtonUp(0))
                {
                    // A release with nothing picked creates nothing, but the state still leaves or
                    // hands back to the toolbox.
                    CreateFinalObject();

                    // Coming from any state other than SelectState goes to SelectState. Coming
                    // from SelectState lets ToolBoxPanel restore its previous button, or falls
                    // back to SelectState if there is no panel.
                    if(StateManager.Instance.LastStateName != typeof(SelectState).Name)
                    {
                        StateManager.Instance.ChangeState(typeof(SelectState).Name);
                    }
                    else if (ToolBoxPanel.Instance)
                    {
                        ToolBoxPanel.Instance.ChangePreSelectButtonState();
                    }
                    else
                    {
                        StateManager.Instance.ChangeState(typeof(SelectState).Name);
                    }
                }
            }

            if (Input.GetMouseButtonUp(1))
            {
                // A release within 100 pixels of the press counts as a click and exits. Example:
                // press at (400,300) and release at (450,330) is about 58 pixels, so the state
                // exits; a longer drag does not.
                if (Vector3.Distance(mouseDownPos, Input.mousePosition) < 100)
                {
                    StateManager.Instance.ChangeState(typeof(SelectState).Name);
                }
            }

            if (Input.GetKeyUp(KeyCode.Escape))
            {
                StateManager.Instance.ChangeState(typeof(SelectState).Name);
            }
        }


        /// <summary>
        /// Returns and stores picked. When an absorb flag is set and the ray hits a Placement or
        /// Wall, that surface is used. Otherwise the ray is intersected with a horizontal plane at
        /// floor height.
        /// </summary>
        bool Pick()
        {

            Vector3 mousePos = Input.mousePosition;
            mousePos.z = 0; // 设为near平面
            Ray r = Camera.main.ScreenPointToRay(mousePos);
            
            bool foundPlane = true;
            pickedObj = null;
            if (absorbPlacement == true
                || absorbNormal == true
                ||absorbPivot == true)
            {
                RaycastHit hit;
                
                if(Physics.Raycast(r, out hit))
                {
                    // The hit collider may belong to a child, so the loop climbs the parent chain
                    // until some ancestor carries the tag. Reaching this tag ends the search and
                    // marks a surface hit.
                    for (Transform parent = hit.transform; parent != null; parent = parent.parent)
                    {
                        // Check the transform target and all of its parents..
                        if (parent.CompareTag("Placement")
                            || parent.CompareTag("Wall"))
                        {
                            foundPlane = false;
                            break;
                        }
                    }
                    
                    // foundPlane false here means the surface hit is used and the floor-plane
                    // branch below is skipped.
                    if(!foundPlane)
                    {
                        pickedObj = hit.transform.gameObject;
                        pickNormal = hit.normal;
                        pickedPos = hit.point;
                        picked = true;
                    }
                }
            }
            
            if(foundPlane)
            {
                // For a plane with normal up and distance v, points satisfy y + v = 0, so the
                // plane lies at y = floorY + Floor.DefaultHeight. It lies at y = 0 when there is
                // no current FloorPlan.
                float v = FloorPlan.current == null ? 0 : -(FloorPlan.current.transform.position.y + Floor.DefaultHeight);
                Plane floor = new Plane(Vector3.up, v);
                float enter = 0.0f;
                if (floor.Raycast(r, out enter))
                {
                    pickedPos = r.GetPoint(enter);

                    // Floor points are raised by the bundle's above offset; surface hits are not.
                    pickedPos.y += bundleObj.above;

                    picked = true;
                }
                else
                {
                    // When the ray never meets the plane, for example when it points away from it,
                    // picked becomes false and the preview is hidden.
                    picked = false;
                }
            }
            
            return picked;
        }
    }
}
