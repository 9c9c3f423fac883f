/*
 * Places a new building by clicking on the ground. A translucent green cube preview, 20 by 20
 * units wide and FloorPlan.DefaultHeight tall, follows the mouse on the y=0 plane and hides while
 * the pointer is over GUI. A left release outside the GUI creates the building, selects it and
 * adds its first floor, all as one command group, then leaves the state. A short right click or
 * Escape also leaves. While the state is enabled, each created Building is added to the Selector's
 * candidates through the OnCreateObject subscription.
 */
using UnityEngine;
using Dranonor;

namespace GallaTo
{
	public class CreateBuildingState : MonoBehaviour {
        /// <summary>
        /// Set in Awake, so the most recently awakened instance is the one exposed.
        /// </summary>
        public static CreateBuildingState Instance { get; private set; }

        private GameObject puttingBuilding;
        public GameObject PuttingBuilding
        {
            get { return this.puttingBuilding; }
        }
        private Vector3 putPos = Vector3.zero;
        /// <summary>
        /// This single size drives both the preview cube's scale and the size passed to
        /// CmdCreateBuilding.
        /// </summary>
        private Vector3 buildingSize = new Vector3(20f, FloorPlan.DefaultHeight, 20f);
        private Vector3 mouseDownPos = Vector3.zero;

        private void Awake() {
            Instance = this;
            puttingBuilding = GameObject.CreatePrimitive( PrimitiveType.Cube );
            puttingBuilding.name = "Putting Building";
            // The preview sits on the Ignore Raycast layer, so physics raycasts pass through it.
            puttingBuilding.layer = LayerMask.NameToLayer( "Ignore Raycast" );
            Material mat = new Material( Shader.Find( "Transparent/Diffuse" ) );
            Color color = Color.green;
            color.a = 0.65f;
            mat.color = color;
            puttingBuilding.GetComponent<Renderer>().material = mat;
            // The preview starts hidden and is shown by OnEnable. Parenting it to this state keeps
            // it owned by this object.
            puttingBuilding.SetActive( false );
            puttingBuilding.transform.localScale = buildingSize;
            puttingBuilding.transform.parent = transform;
        }

        private void OnEnable() {
            Selector.Instance.enabled = false;
            puttingBuilding.SetActive(true);

            ObjectManager.Instance.OnCreateObject += OnCreateObject;
            // Left-button camera input is off while placing, so a left click places instead of
            // orbiting. OnDisable restores it.
            OrbitCamera.Instance.enableLBInput = false;

            ToolBoxPanel.Instance.RecordLastSelectButtonState();
        }

        private void OnCreateObject(BaseObject bo) {
            if (bo.CompareTag(typeof(Building).Name)) {
                Selector.Instance.AddCandidate(bo);
            }
        }


        private void OnDisable() {
            Selector.Instance.enabled = true;
			puttingBuilding.SetActive( false );
            OrbitCamera.Instance.enableLBInput = true;
            ObjectManager.Instance.OnCreateObject -= OnCreateObject;
        }

        private void Update() {
            bool isOverAny = GUIManager.Instance.IsMouseOverAny();
            //step1.check the enalbe state
            if (isOverAny && puttingBuilding.activeSelf) {
                puttingBuilding.SetActive(false);
            }
            else if (!isOverAny && !puttingBuilding.activeSelf) {
            	puttingBuilding.SetActive(true);
            }
            
            //step2.refresh the picking pos
			Pick();
            
            //step3.put the floor,or do other operation
            if (!isOverAny && Input.GetMouseButtonUp( 0 )) {
				// A non-null Building.current means the view is inside a building. In that case a
				// prompt is shown for 2 seconds and the state exits without creating anything.
				if (Building.current != null) {
					PromptPanel.Instance.ShowInfo(Language.get("请在室外创建建筑"), string.Empty, 2f);
					BackToPrevState();
				}
				else {
					CreateBuilding();
				}
			}
            //comeback to  previous state
            if (Input.GetMouseButtonDown(1))
            {
                this.mouseDownPos = Input.mousePosition;
            }

            // A right click cancels only if the pointer moved less than 100 pixels between press
            // and release. For example, pressing at (500,300) and releasing at (560,300) is 60
            // pixels and cancels, while a 150-pixel right drag does not.
            if (Input.GetMouseButtonUp( 1 ) && Vector3.Distance(this.mouseDownPos, Input.mousePosition) < 100f ) {
                BackToPrevState();
            }
            if (Input.GetKeyUp(KeyCode.Escape)) {
                BackToPrevState();
            }

            if (StateUtil.ShouldCancel() && Input.GetMouseButtonUp(1) && Vector3.Distance(this.mouseDownPos, Input.mousePosition) < 100f) {
                BackToPrevState();
            }
        }

        private void BackToPrevState() {
            // If the previous state was anything other than SelectState, the state manager returns
            // to it. Otherwise the toolbox restores its earlier button state instead.
            if (StateManager.Instance.LastStateName != typeof(SelectState).Name) {
                StateManager.Instance.ChangePrevState();
            }
            else {
                ToolBoxPanel.Instance.ChangePreSelectButtonState();
            }
        }

        //because we can't use the collider of the floor to raycast the ground point
        //so we create a plane with a normal (0,1,0) to do the pick.
		private void Pick() {
			Vector3 mpos = Input.mousePosition;
			mpos.z = 0;
			Ray ray = Camera.main.ScreenPointToRay( mpos );
			// The plane passes through the origin with an upward normal, so picks land at world
			// height 0.
			Plane plane = new Plane( Vector3.up, 0.0f );
			float distance = 0f;
			// If the ray is parallel to the plane or points away from it, putPos and the preview
			// keep their last position.
			if ( plane.Raycast( ray, out distance ) ) {
				putPos = ray.GetPoint( distance );
				// The cube's pivot is at its centre, so it is raised by half the default height to
				// rest its bottom on the ground.
				puttingBuilding.transform.position = putPos + new Vector3( 0, FloorPlan.DefaultHeight*0.5f, 0 );
			}
			else {
            }
		}

        private void CreateBuilding() {
            string buildingName = Language.get("建筑");
            // Begin and Commit wrap creation, selection and the first floor into a single undo
            // step.
            CommandManager.Instance.Begin("Create Building And First Floor");

            var cmdCreateBuilding = new CmdCreateBuilding(buildingName, putPos, Quaternion.identity, this.buildingSize);
            CommandManager.Instance.Execute(cmdCreateBuilding);
            // GetResult is only read after Execute has run the command.
            var createdBuilding = cmdCreateBuilding.GetResult();
            CommandManager.Instance.Execute(new CmdChangeSelection(Selector.Instance.SelectedList, createdBuilding));
            
            // The first floor is created at elevation 0 under the new building.
            var cmdCreateFloorPlan = new CmdCreateFloorPlan(Language.get("新楼层"), 0f, createdBuilding);
            CommandManager.Instance.Execute(cmdCreateFloorPlan);
            CommandManager.Instance.Commit();
            BackToPrevState();
        }
	}
}
