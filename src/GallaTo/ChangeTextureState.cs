/*
 * Applies the texture bundle passed in as the state parameter to the Placement or Loft under the
 * mouse when the left button is released. Each frame, Update runs Pick to find the hovered object
 * and ProcessPickLoft to move the loft highlight. It then shows a fill cursor, or an unfill cursor
 * when there is no bundle. A click that did not turn into a camera orbit calls UpdateStuff, which
 * applies the texture through an undoable command. OnEnable and OnDisable pair up showing and
 * hiding the drag icon and disabling and re-enabling the Selector.
 */
using UnityEngine;
using DragIcon = QuameLor.DragIcon;
using Dranonor;

namespace GallaTo
{
	public class ChangeTextureState : MonoBehaviour {

        protected GameObject pickedObj = null;
        protected GameObject pickedParentObj = null;
        protected Vector3 pickedPos = Vector3.zero;
		protected int pickedTriangleIdx = -1;
        private bool pressed = false;
        private OrbitCamera orbit;
        private BundleObj bundleObj;
        private Loft lastPickedLoft;

        private void Awake() {
            orbit = Camera.main.GetComponent<OrbitCamera>();
        }

        private void OnEnable() {
            var param = StateManager.Instance.Param;
            // The `as` cast leaves bundleObj null when the parameter is not a BundleObj. Update
            // then shows the UNFILL cursor, and UpdateStuff returns at once.
            this.bundleObj = param as BundleObj;
            DragIcon.Instance.AllowedIconOutside = true;
            DragIcon.Instance.ShowIcon(true, this.bundleObj);
            // The Selector is disabled so that clicks in this state do not change the selection.
            // OnDisable turns it back on.
            Selector.Instance.enabled = false;
        }

        private void OnDisable() {
            DragIcon.Instance.ShowIcon(false);
            PuttingCursor.Instance.Show(false);
            Selector.Instance.enabled = true;
        }

        private void UpdateCursor() {
            PuttingCursor.Instance.Show(false);
        }
        
        private void Update() {
            Pick();
            ProcessPickLoft();

            if (Input.GetMouseButtonDown( 0 )) {
                pressed = true;
            }
            // A press that turns into a camera orbit is dropped, so releasing after rotating the
            // view applies nothing.
            if (orbit.isControlling) {
                pressed = false;
            }
            if (this.bundleObj != null) {
                PuttingCursor.Instance.Show(true, CursorType.FILL, this.pickedPos);
            } else {
                PuttingCursor.Instance.Show(true, CursorType.UNFILL, this.pickedPos);
            }

            // Both the press and the release must happen while this state is active. A release
            // without an earlier press in this state is ignored.
            if (this.pressed) {
                if (Input.GetMouseButtonUp(0)) {
                    this.pressed = false;
                    this.UpdateStuff();
                }
            }
            if (StateUtil.CheckReturnSelectState()) {
                return;
            }
        }

        private void ProcessPickLoft() {
            if (this.pickedObj != null && this.pickedObj.CompareTag("Loft")) {
                // The previous loft is deselected before the new one is selected. This also
                // happens every frame while the same loft stays hovered.
                if (this.lastPickedLoft != null) {
                    this.lastPickedLoft.OnDeselect();
                }
                this.lastPickedLoft = this.pickedObj.GetComponent<Loft>();
                this.lastPickedLoft.OnSelect();
                
                this.lastPickedLoft.ShowLoftPoints(false);
            } else {
                if (this.lastPickedLoft != null) {
                    this.lastPickedLoft.OnDeselect();
                    this.lastPickedLoft = null;
                }
            }
        }
        private void Pick() {
            Vector3 mpos = Input.mousePosition;
			mpos.z = 0;
			Ray ray = Camera.main.ScreenPointToRay( mpos );
			RaycastHit hitInfo;
			// From the hit transform the loop climbs the parent chain and stops at the nearest
			// ancestor tagged Placement or Loft.
			if ( Physics.Raycast( ray, out hitInfo, float.PositiveInfinity ) ) {
                Transform t = hitInfo.transform;
                while (t) {
                    if (t.CompareTag("Placement")) {
						Placement placement = t.GetComponent<Placement>();
						BundleObj bundleObj = BundleLibrary.Instance.FindBundleObj (placement.BundleId);
						// A Placement is a target only when its bundle type is Placement. Any
						// other type clears pickedObj and ends the walk, even if a higher ancestor
						// is a Loft.
						if (bundleObj.type == BundleType.Placement)
						{
							pickedObj = t.gameObject;
							this.pickedPos = hitInfo.point;
						}
						else 
						{
							pickedObj = null;
						}
                        return;
                    }
                    else if (t.CompareTag("Loft")) {
                        Loft loft = t.GetComponent<Loft>();
                        // For a Loft, pickedPos is not refreshed, so the cursor keeps the last
                        // placement hit point.
                        pickedObj = t.gameObject;
                        return;
                    }
                    t = t.parent;
                }
            }
            // Reached when the ray hits nothing, or when no ancestor carries either tag.
            pickedObj = null;
        }
        protected void UpdateStuff() {
            if (this.bundleObj == null) return;

			if ( pickedObj != null ) {
                if (pickedObj.CompareTag("Loft")) {
                    Loft loft = pickedObj.GetComponent<Loft>();
                    // A fresh decorate param is built with a white color, a texture id derived
                    // from the bundle id, and the loft's current section radius, so the radius
                    // stays unchanged.
                    string texBundleId = Util.GetCustomTexBundleId(this.bundleObj.id);
                    LoftDecorateParam decorateParam = new LoftDecorateParam();
                    decorateParam.Color = Color.white;
                    decorateParam.TexBundleID = texBundleId;
                    decorateParam.SectionRadius = loft.SectionRadius;
                    CommandManager.Instance.Execute(new CmdChangeLoftDeceroteParam(loft.ID, decorateParam));
                } else {
                    Placement placement = pickedObj.GetComponent<Placement>();
                    CommandManager.Instance.Execute(new CmdCustomTexture(placement.ID, this.bundleObj.id));
                }
                // The icon is hidden after an apply, but the state stays active, so further clicks
                // keep applying the same bundle.
                DragIcon.Instance.ShowIcon(false);
            }
        }
    }
}
