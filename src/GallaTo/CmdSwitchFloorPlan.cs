/*
 * Swaps the height offsets of two floor plans and re-sorts the owning building's plan list. Both
 * original offsets are taken at construction, so Execute assigns each plan the other's offset and
 * UnExecute restores them.
 */
using LitJson;
using UnityEngine;
using Dranonor;

namespace GallaTo
{
    class CmdSwitchFloorPlan : BaseCommand
    {
        public CmdSwitchFloorPlan()
        {

        }

        public CmdSwitchFloorPlan(FloorPlan plan1, FloorPlan plan2)
        {
            planId1 = plan1.ID;
            planId2 = plan2.ID;
            offset1 = plan1.Offset;
            offset2 = plan2.Offset;
        }
        
        string planId1;
        string planId2;
        float offset1;
        float offset2;

        public override void Execute()
        {
            FloorPlan plan1 = ObjectManager.Instance.FindObject<FloorPlan>(planId1);
            FloorPlan plan2 = ObjectManager.Instance.FindObject<FloorPlan>(planId2);

            // For example, with offsets 0 and 3.5, Execute leaves plan1 at 3.5 and plan2 at 0.
            plan1.Offset = offset2;
            plan2.Offset = offset1;

            Building building = plan1.ParentObject as Building;
            // Only plan1's parent is re-sorted, so plan1 must have a Building as its parent.
            building.SortedPlanList();

        }

        public override void UnExecute()
        {
            FloorPlan plan1 = ObjectManager.Instance.FindObject<FloorPlan>(planId1);
            FloorPlan plan2 = ObjectManager.Instance.FindObject<FloorPlan>(planId2);

            plan1.Offset = offset1;
            plan2.Offset = offset2;

            Building building = plan1.ParentObject as Building;
            building.SortedPlanList();
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();

            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {

        }
    }
}
