/*
 * Builds ceiling meshes by reusing the floor processor's merging unchanged, then names each
 * combined object "ceiling" and files it in the plan's ceiling list and under its ceiling root.
 */
using UnityEngine;

namespace Dranonor
{
    public class CombineCeilingProcessor : CombineFloorProcessor
    {
        public CombineCeilingProcessor(FloorPlan plan)
            : base(plan)
        {
            type = "ceiling";
        }

        public override void Build()
        {
            for (int i = 0; i < combineObjList.Count; i++)
            {
                // Unlike the floor Build, no Layer is assigned before building.
                combineObjList[i].Build();
                combineObjList[i].Name = type;
                combineObjList[i].GameObj.name = "CombineCeiling";
                curPlan.combineCeilingList.Add(combineObjList[i].GameObj);
                combineObjList[i].GameObj.transform.parent = curPlan.combineCeilingRoot;
            }
        }
    }
}
