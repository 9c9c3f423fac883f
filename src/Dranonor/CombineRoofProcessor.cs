using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Takes the floor geometry, material grouping and shadow-off render hash unchanged, as the
    /// roof is the room outline raised to its height. Only the naming, the parent root and the
    /// missing Floor layer differ.
    /// </summary>
    public class CombineRoofProcessor : CombineFloorProcessor
    {
        public CombineRoofProcessor(FloorPlan plan)
            : base(plan)
        {
            type = "roof";
        }

        public override void Build()
        {
            for (int i = 0; i < combineObjList.Count; i++)
            {
                combineObjList[i].Build();
                combineObjList[i].Name = type;
                combineObjList[i].GameObj.name = "CombineRoof";
                curPlan.combineRoofList.Add(combineObjList[i].GameObj);
                combineObjList[i].GameObj.transform.parent = curPlan.combineRoofRoot;
            }
        }
    }
}
