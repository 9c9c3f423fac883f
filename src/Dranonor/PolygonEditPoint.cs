/*
 * Marks one editable point of a polygon. Awake creates a child cube at the point and hides it. The
 * point is reparented under its parent object's transform whenever the parent changes. Selection
 * turns the cube green, sets IsEditing on a Polygon or CubePolygon parent and passes the selection
 * on to the parent, and deselection undoes each step. Clear detaches and destroys the cube before
 * the base cleanup.
 */
using UnityEngine;

namespace Dranonor{
	public class PolygonEditPoint:BaseObject {
		
		protected BaseObject parentObj;
		GameObject anchor;
		
		private string autoUserId;
		
		public PolygonEditPoint():base(){			
		}
		
		public override string Cls {
			get {
				return "PolygonEditPoint";
			}
		}
		
		public override int ClsID {
			get {
				return (int)BaseTypeID.CLASS_POLYGONROOM_EDIT_POINT;
			}
		}
		
		public override string TagString{
			get{
				return "PolygonEditPoint";
			}
		}
		
		void Awake(){
			anchor = GameObject.CreatePrimitive(PrimitiveType.Cube);
			anchor.transform.parent=this.transform;
			// At local zero, the cube sits exactly on the point's position.
			anchor.transform.localPosition=Vector3.zero;
			
			
			
			Show(false);
		}

		protected override void NotifyParentChanged(){
			transform.parent = ParentObject.transform;
		}
		
		
		public void SetPosition(Vector3 pos){
			transform.position=pos;
		}
		public override void Build(){
			
		}
		
		public override void OnSelect(){
			base.OnSelect();
			if(anchor!=null){
				anchor.GetComponent<MeshRenderer>().material.color=Color.green;
			}

			// Only these two parent types get the editing flag, but any parent still receives
			// OnSelect.
			if(ParentObject is Polygon){
				Polygon parentPolygon = ParentObject as Polygon;
				parentPolygon.IsEditing = true;
			}
			else if(ParentObject is CubePolygon){
				CubePolygon parentPolygon = ParentObject as CubePolygon;
				parentPolygon.IsEditing = true;
			}
			
			ParentObject.OnSelect();
		}
		
		public override void OnDeselect(){
			base.OnDeselect();
			if(anchor!=null){
				anchor.GetComponent<MeshRenderer>().material.color=Color.white;
			}
			if(ParentObject is Polygon){
				Polygon parentPolygon = ParentObject as Polygon;
				parentPolygon.IsEditing = false;
			}
			else if(ParentObject is CubePolygon){
				CubePolygon parentPolygon = ParentObject as CubePolygon;
				parentPolygon.IsEditing = false;
			}
			ParentObject.OnDeselect();
		}
		
		public override void Show(bool bShow){
			// Only the marker cube is toggled, so Awake must have created it first.
			anchor.SetActive(bShow);
		}
		
		public Vector3 GetPosition(){
			return transform.position;
		}
		
		public override void Clear(){
			if(anchor!=null){
				// The cube is detached first because Destroy takes effect only at the end of the
				// frame.
				anchor.transform.parent=null;
				GameObject.Destroy(anchor);
			}
			base.Clear();
		}

	}
}
