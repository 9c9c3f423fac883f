/*
 * Handles doors and windows as ordinary placements, after first moving each object's position into
 * the plan's local space.
 */
using UnityEngine;

namespace Dranonor
{
    public class CombineDoorOrWinsProcessor : CombinePlacementProcessor
    {
        public CombineDoorOrWinsProcessor(FloorPlan plan)
            : base(plan)
        {
            this.curPlan = plan;
            type = "doororwin";
        }

        public override void AddObject(TorveLin.Core_BaseObject obj)
        {
            TorveLin.Core_DoorOrWindow doOrWin = obj as TorveLin.Core_DoorOrWindow;
            Vector3 tmpLocalPosition = obj.Position - curPlan.transform.position;
            // The local y is replaced by Suspend rather than taken from the world position.
            tmpLocalPosition.y = doOrWin.Suspend;
            obj.LocalPosition = tmpLocalPosition;
            base.AddObject(obj);
        }
    }
}
