/*
 * Flattens a placement group tree into combined meshes. It walks the tree depth first and hands
 * each contained placement to the inherited placement merge, along with the chain of transforms
 * above it. Each level appends its local rotation, scale and position to the chain, so a
 * placement's vertices pass through every enclosing group. Build files the results with the plan's
 * placement objects.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dranonor
{
    public class CombinePlacementGroupProcessor : CombinePlacementProcessor
    {
        private BundleObj bundleObj;

        public CombinePlacementGroupProcessor(FloorPlan plan)
            : base(plan)
        {
            type = "group";
        }

        private void FillGroupMeshInfo(TorveLin.Core_PlacementGroup group, ref List<Quaternion> rotList,
            ref List<Vector3> scaleList, ref List<Vector3> posList)
        {
            rotList.Add(group.LocalRotation);
            scaleList.Add(group.LocalScale);
            posList.Add(group.LocalPosition);
            List<TorveLin.Core_Placement> plcList = group.PlacementList;
            for (int i = 0; i < plcList.Count; i++)
            {
                TorveLin.Core_Placement plc = plcList[i];
                // FillPlacementMeshInfo reads material overrides from curAddPlacement, and the
                // init call below sets the child mesh list it iterates, so both must happen before
                // it.
                curAddPlacement = plc;
                List<Quaternion> newRotList = new List<Quaternion>();
                List<Vector3> newScaleList = new List<Vector3>();
                List<Vector3> newPosList = new List<Vector3>();
                // A bundle that fails to load skips only this placement.
                bool initSuccess = InitCurPrefabBundleObj(BundleLibrary.Instance.FindBundleObj(plc.BundleId));
                if(!initSuccess)
                {
                    continue;
                }

                // Each placement gets a fresh copy of the chain because FillPlacementMeshInfo
                // appends its own transform to the lists it is given. Sharing them would leak one
                // sibling's transform into the next.
                newRotList.AddRange(rotList);
                newScaleList.AddRange(scaleList);
                newPosList.AddRange(posList);

                FillPlacementMeshInfo(plc, ref newRotList, ref newScaleList, ref newPosList);
            }

            List<TorveLin.Core_PlacementGroup> groupList = group.GroupList;

            for (int i = 0; i < groupList.Count; i++)
            {
                List<Quaternion> newRotList = new List<Quaternion>();
                List<Vector3> newScaleList = new List<Vector3>();
                List<Vector3> newPosList = new List<Vector3>();

                // Subgroups likewise start from a copy, so the recursion never changes this
                // group's chain.
                newRotList.AddRange(rotList);
                newScaleList.AddRange(scaleList);
                newPosList.AddRange(posList);
                FillGroupMeshInfo(groupList[i], ref newRotList, ref newScaleList, ref newPosList);
            }
        }

        public override void AddObject(TorveLin.Core_BaseObject obj)
        {
            TorveLin.Core_PlacementGroup group = obj as TorveLin.Core_PlacementGroup;
            List<Quaternion> rotList = new List<Quaternion>();
            List<Vector3> scaleList = new List<Vector3>();
            List<Vector3> posList = new List<Vector3>();
            FillGroupMeshInfo(group, ref rotList, ref scaleList, ref posList);
        }

        public override void Build()
        {
            for (int i = 0; i < combineObjList.Count; i++)
            {
                combineObjList[i].Build();
                combineObjList[i].GameObj.name = "CombinePlacement";

                curPlan.combinePlacementList.Add(combineObjList[i].GameObj);
                combineObjList[i].GameObj.transform.parent = curPlan.combinePlacmentRoot;
            }
        }
    }
}
