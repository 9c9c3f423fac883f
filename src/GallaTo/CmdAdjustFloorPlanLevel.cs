/*
 * An undoable command that moves a floor plan to another position in its parent building's plan
 * list. The constructor records the plan's current index and the target index. Execute and
 * UnExecute look the plan up again by ID through ObjectManager, then pass the new or the old index
 * to Building.AdjustPlanLevel, so undo puts the earlier order back. ToJson and FromJson carry the
 * ID and both indices, so the command can be rebuilt from JSON.
 */
using System.Collections.Generic;
using UnityEngine;
using Dranonor.Walk;
using Dranonor;
using LitJson;
using System;

namespace GallaTo
{
        class CmdAdjustFloorPlanLevel : BaseCommand
        {

                string id;
                string parentId;

                int oldIdx;
                int newIdx;

                public static string CmdName = "AdjustFloorPlanLevel";


                List<string> upperPlansID = new List<string>();
                /// <summary>
                /// Leaves every field at its default. For an instance made this way, FromJson is
                /// what fills id and the two indices.
                /// </summary>
                public CmdAdjustFloorPlanLevel()
                {

                }


                /// <summary>
                /// oldIdx is read here, so the command must be built while the plan is still at its
                /// current place. Example: a plan third in planList, moved to index 0, gives oldIdx
                /// 2 and newIdx 0.
                /// </summary>
                public CmdAdjustFloorPlanLevel(FloorPlan plan,int index)
                {
                        parentId = plan.ParentObject.ID;
                        id = plan.ID;


                        Building building = plan.ParentObject as Building;

                        oldIdx =  building.planList.IndexOf(plan);
                        newIdx = index;


                }


                public override void Execute()
                {

                        FloorPlan plan = ObjectManager.Instance.FindObject<FloorPlan>(id);
                        Building building = plan.ParentObject as Building;

                        building.AdjustPlanLevel(plan, newIdx);

                }

                /// <summary>
                /// Moves the same plan back to oldIdx. This is the exact inverse only when the list
                /// has not changed in other ways since Execute.
                /// </summary>
                public override void UnExecute()
                {
                         FloorPlan plan = ObjectManager.Instance.FindObject<FloorPlan>(id);
                         Building building = plan.ParentObject as Building;
                        
                        
                         building.AdjustPlanLevel(plan, oldIdx);
                }

                public override string ToJson()
                {
                        JsonWriter writer = new JsonWriter();

                        writer.WriteObjectStart();
                        // The floor ID and the old and new indices are written for FromJson.
                        writer.WritePropertyName("cmd");
                        writer.Write(CmdName);
                        writer.WritePropertyName("id");
                        writer.Write(id);
                        writer.WritePropertyName("oldIdx");
                        writer.Write(oldIdx);
                        writer.WritePropertyName("newIdx");
                        writer.Write(newIdx);


                        writer.WriteObjectEnd();
                        return writer.ToString();
                }

                /// <summary>
                /// The "id" key is read without a check. oldIdx and newIdx are read only when their
                /// keys are present; otherwise they keep their current values, which are 0 on a
                /// fresh instance.
                /// </summary>
                public override void FromJson(JsonData jsonData)
                {
                        base.FromJson(jsonData);

                        id = jsonData["id"].ToString();
                        System.Collections.IDictionary dict = jsonData;
                        if (dict.Contains("oldIdx"))
                                oldIdx = (int)jsonData["oldIdx"];
                        if (dict.Contains("newIdx"))
                                newIdx = (int)jsonData["newIdx"];

                }

        }


}
