/*
 * Places a catalog item on the ground. A catalog click triggers Callback, which stores the bundle
 * and class info, starts the drag icon and builds a preview Placement whenever the prefab name
 * changes. Each frame outside the GUI, the preview follows the pointer on the y=0 plane, and a
 * left release creates the placement through a command, then returns to the previous state.
 * Releasing over the GUI while a preview exists cancels instead. OnGUI draws the dragged icon
 * while the pointer is over the catalog panel.
 */
using UnityEngine;
using Dranonor;

namespace GallaTo
{
	public class DragBuildingState : MonoBehaviour {
        private GameObject puttingObject = null;

		private bool picked = false;
		
		private Vector3 pickedPos = Vector3.zero;
        
		private BundleObj bundleObj = null;
        private string prefabName = null;
		public bool drawIconGUIOnly = true;
        private bool dragIcon = false;
        private Texture curTexture = null;
        private ClassInfo curClrInfo;
		
		private void Callback( ClassInfo clrInfo, BundleObj obj )
		{
            this.bundleObj = obj;
            curClrInfo = clrInfo;
            dragIcon = true;
            string prefab = bundleObj.prefabName;
            curTexture = obj.texture;
			
            // The preview is rebuilt only when the prefab name differs, so clicking the same item
            // again keeps the current one. OnDisable resets the name, so the first click after
            // re-enabling always builds a preview.
            if ( this.prefabName != prefab )
			{
				this.prefabName = prefab;
                if (this.puttingObject) {
                    ObjectManager.Instance.DestroyObject(this.puttingObject.GetComponent<BaseObject>());
                }
				this.puttingObject = CreatePlacement();
			}
		}		
		
		private void OnEnable()
		{
			// The previous activation's preview was already destroyed in OnDisable.
			puttingObject = null;
			CatalogPanel.Instance.ClickSpecies += Callback;
		}

        public GameObject CreatePlacement() {
            Vector3 pos = Vector3.zero;
            Quaternion rot = Quaternion.identity;
            string objID = ObjectManager.Instance.GenObjectID();
            var placement = ObjectManager.Instance.CreateObject<Placement>(objID, FloorPlan.current);
            placement.transform.localPosition = pos;
            placement.transform.localRotation = rot;
            // The preview is built from this component's GameObject name and the chosen class id.
            placement.BuildParam(this.name, curClrInfo.id);
            return placement.gameObject;
        }

		private void OnDisable()
		{
            if (puttingObject) {
                ObjectManager.Instance.DestroyObject(puttingObject.GetComponent<BaseObject>());
                this.puttingObject = null;
            }
			CatalogPanel.Instance.ClickSpecies -= Callback;
			this.prefabName = string.Empty;
            dragIcon = false;
		}

		private void Update()
		{
			if ( GUIManager.Instance.IsMouseOverAny() )
			{
				if ( puttingObject )
				{
					puttingObject.SetActive( false );
					// drop cancel.
					if ( Input.GetMouseButtonUp( 0 ) )
					{
						StateManager.Instance.ChangePrevState();
					}
				}
			}
			else
			{
				if ( puttingObject )
				{
					puttingObject.SetActive( true );
				}
				Pick();
                UpdateCursor();
				
				if ( Input.GetMouseButtonUp( 0 ) )
				{
					PutStuff();
				}
			}
		}
		
		private void Pick()
		{
			Vector3 mpos = Input.mousePosition;
			mpos.z = 0;
			Ray ray = Camera.main.ScreenPointToRay( mpos );
			Plane plane = new Plane( Vector3.up, 0.0f );
			float distance = 0.0f;
			
			// If the ray misses the plane, for example when looking above the horizon, picked is
			// false. The preview is then hidden and PutStuff does nothing.
			if ( plane.Raycast( ray, out distance ) ) {
                this.pickedPos = ray.GetPoint(distance);
                this.picked = true;
            }
            else {
                this.picked = false;
            }
		}
		
		private void UpdateCursor()
		{
			if ( puttingObject == null )
			{
				return;
			}
			
			if ( picked )
			{
				puttingObject.SetActive( true );
			}
			else
			{
				puttingObject.SetActive( false );
			}
            Vector3 pos = this.pickedPos;
			puttingObject.transform.position = pos;
		}
		
		private void PutStuff()
		{
			if ( !picked || puttingObject == null ) return;
            
            CommandManager.Instance.Begin( "CreatePlacement" );
            // The position is stored relative to the world, or relative to the current floor plan
            // when one exists.
            Vector3 objPos = puttingObject.transform.position - World.current.transform.position;
            if (FloorPlan.current) {
                objPos = puttingObject.transform.position - FloorPlan.current.transform.position;
            }

            // The rotation is taken from the preview, and the scale is always one.
            CmdCreatePlacement cmdCreatePlacement = new CmdCreatePlacement(this.curClrInfo.id, objPos, puttingObject.transform.rotation, Vector3.one, FloorPlan.current);
            CommandManager.Instance.Execute(cmdCreatePlacement);
            
            CommandManager.Instance.Commit();
            StateManager.Instance.ChangePrevState();
        }

		private void OnGUI()
		{
			GUI.depth = 0;
			// GUI coordinates count y from the top, so the mouse y is flipped.
			Vector2 guiMousePt = new Vector2( Input.mousePosition.x, Screen.height - Input.mousePosition.y );
            if (dragIcon) {
                bool res = CatalogPanel.Instance.IsPointOver(guiMousePt);
                if (res && bundleObj != null && curTexture != null) {
                    int width = 64;
                    int height = 64;
                    // Square textures are drawn at 64x64. Non-square ones are drawn at one sixth
                    // of their size, so a 384x192 texture becomes 64x32.
                    if (curTexture.width != curTexture.height) {
                        width = curTexture.width / 6;
                        height = curTexture.height / 6;
                    }
                    Rect dragIconRect = new Rect(guiMousePt.x, guiMousePt.y, width, height);
                    GUI.DrawTexture(dragIconRect, curTexture);
                }
            }
		}
	}
}
