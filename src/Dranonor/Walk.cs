// Namespace imported by the floor-plan commands (CmdAdjustFloorPlanLevel, CmdDestroyFloorPlan,
// CmdMergeFloorPlan). They use none of its members, so it is declared empty.
namespace Dranonor.Walk
{
}
