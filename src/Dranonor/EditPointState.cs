using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Drags the selected edit point of a polygon over the floor, keeping its height, and reshapes
    /// the polygon as it goes. Releasing or Escape (which puts the point back) returns to
    /// SelectState.
    /// </summary>
    public class EditPointState : FloorDragState
    {
        protected override BaseObject Accept(BaseObject selected)
        {
            return selected as PolygonEditPoint;
        }

        protected override Vector3 GetPosition(BaseObject obj)
        {
            return ((PolygonEditPoint)obj).GetPosition();
        }

        protected override void MoveTo(BaseObject obj, Vector3 pos)
        {
            ((PolygonEditPoint)obj).SetPosition(pos);
            Polygon polygon = obj.ParentObject as Polygon;
            if (polygon != null)
            {
                polygon.RefreshVeticesByPoints();
                polygon.Build();
            }
        }

        protected override void Release(BaseObject obj, Vector3 offset)
        {
            Selector.Instance.HasDirty = true;
        }
    }
}
