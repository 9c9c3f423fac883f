/*
 * Represents one control point of a CurveLine as a placement drawn with a child sphere, which is
 * hidden on Awake and turns green while selected. Setting the parent object moves the point's
 * transform under the CurveLine and keeps a reference to it. Selecting or deselecting the point
 * sets the line's editing flag through that reference. Saving and restoring go through the
 * Placement memento base.
 */
using UnityEngine;

namespace Dranonor
{
    public class CurveLinePoint : Placement
    {
        public class CurveLinePointMemento : Placement.PlacementMemento
        {
            public CurveLinePointMemento() { }
            public CurveLinePointMemento(CurveLinePoint point)
                : base(point)
            {

            }

            public override string MementoType()
            {
                return "CurveLinePoint";
            }
        }

        protected CurveLine parentLine;

        // 实际用点表示
        private GameObject anchor;
        private string autoUserId;

        public CurveLinePoint()
        {
        }
        public override string Cls
        {
            get { return "CurveLinePoint"; }
        }
        public override int ClsID
        {
            get { return 29; }
        }
        public override string TagString
        {
            get { return "CurveLinePoint"; }
        }
        
      
        public override IMemento CreateMemento()
        {
            return new CurveLinePointMemento(this);
        }

        public override void RestoreMemento(IMemento mem)
        {
            // The cast gives null for any other memento type, so Restore then throws.
            CurveLinePointMemento memento = mem as CurveLinePointMemento;
            memento.Restore(this);
        }
     
        private void Awake() 
        {
            anchor = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            anchor.transform.parent = transform;
            anchor.transform.localPosition = Vector3.zero;
            Show(false);
        }

        /// <summary>
        /// Assumes the parent is a CurveLine; any other parent leaves p null and the next line
        /// throws.
        /// </summary>
        protected override void NotifyParentChanged()
        {
            CurveLine p = this.ParentObject as CurveLine;
            this.transform.parent = p.transform;
            this.parentLine = p;
        }

        public void SetPosition(Vector3 pos) 
        {
            transform.position = pos;
        }

        /// <summary>
        /// Builds only when bundleId is set, so a point without a bundle shows just the sphere.
        /// </summary>
        public override void Build()
        {
            if (!string.IsNullOrEmpty(bundleId))
                base.Build();
        }
   
        public override void OnSelect()
        {
            base.OnSelect();
            if (anchor != null)
                anchor.GetComponent<MeshRenderer>().material.color = Color.green;
            // parentLine is assigned only in NotifyParentChanged, so selecting a point before it
            // has a parent throws.
            parentLine.IsEditing = true;
        }

        public override void OnDeselect()
        {
            base.OnDeselect();
            if (anchor != null)
                anchor.GetComponent<MeshRenderer>().material.color = Color.white;
            parentLine.IsEditing = false;
        }

        public override void Show(bool bShow)
        {
            if (anchor != null) 
            {
                anchor.SetActive(bShow);
            }
        
        }

        public Vector3 GetPosition()
        {
            return transform.position;
        }

        public override void Clear()
        {
            // 先删除锚点
            if (anchor != null)
            {
                // Destroy takes effect at the end of the frame, so detaching first removes the
                // sphere from this transform's children right away.
                anchor.transform.parent = null;
                GameObject.Destroy(anchor);
            }

            base.Clear();
          
        }
    }
}
