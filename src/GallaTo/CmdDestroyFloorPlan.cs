/*
 * An undoable deletion of a floor plan. If the constructor did not already do so, Execute saves
 * the plan in a memento. When the plan's parent is a Building, Execute also lowers each plan above
 * it by the deleted plan's Height and records their IDs before destroying the plan. UnExecute
 * recreates the plan under its saved parent with the same ID and class, restores and rebuilds it,
 * then raises the recorded plans by the restored height. The recorded IDs live only on this
 * instance, so undo relies on Execute having run on the same object.
 */
using System.Collections.Generic;
using UnityEngine;
using Dranonor.Walk;
using Dranonor;
using LitJson;

namespace GallaTo
{
        class CmdDestroyFloorPlan:BaseCommand
        {

                string id;
                string parentId;
                /// <summary>
                /// A snapshot of the plan's state, taken in the constructor or on the first
                /// Execute. UnExecute needs it to recreate the plan and to learn its class name.
                /// </summary>
                IMemento mem;

                public static string CmdName = "DestroyFloorPlan";


                /// <summary>
                /// IDs of the plans shifted down by the last Execute. UnExecute raises exactly
                /// these plans again.
                /// </summary>
                List<string> upperPlansID = new List<string>();
                public CmdDestroyFloorPlan()
                {

                }


                public CmdDestroyFloorPlan(FloorPlan plan)
                {

                        mem = plan.CreateMemento();
                        parentId = plan.ParentObject.ID;
                        id = plan.ID;
                }


                public override void Execute()
                {
                        // Cleared on each Execute, so running it again after an undo does not
                        // record the same plans twice.
                        upperPlansID.Clear();

                        
                        FloorPlan plan = ObjectManager.Instance.FindObject<FloorPlan>(id);
                        // An instance built without a plan, for example one filled by FromJson,
                        // has no memento yet. So the memento is taken here, while the plan still
                        // exists.
                        if (mem == null)
                        {
                                mem = plan.CreateMemento();
                                parentId = plan.ParentObject.ID;
                        }
                        if (plan.ParentObject.ClsID == ObjectFactory.CLSID_BUILDING)
                        {
                                Building building = plan.ParentObject as Building;
                                List<Dranonor.FloorPlan> upperPlans = building.GetAllUpperPlans(plan);
                                // Example: deleting a plan of height 3 moves an upper plan at
                                // Offset 6 down to Offset 3, which closes the gap.
                                float planh = plan.Height;
                                
                                for(int i=0;i<upperPlans.Count;i++)
                                {
                                        upperPlansID.Add(upperPlans[i].ID);
                                        float planOffset = upperPlans[i].Offset;
                                        planOffset -= planh;
                                        upperPlans[i].Offset = planOffset;
                                }


                        }
                        // Destruction comes last, so the plan's Height and its parent are still
                        // readable in the steps above.
                        ObjectManager.Instance.DestroyObject(plan);

                }

                public override void UnExecute()
                {
                        string clsname = mem.MementoType();
                        BaseObject parent = ObjectManager.Instance.FindObject(parentId);
                        // The plan is recreated with its old ID, so the stored upper-plan IDs and
                        // other commands that refer to this ID still find it.
                        BaseObject obj = ObjectManager.Instance.CreateObject(id, parent, clsname);
                        obj.RestoreMemento(mem);
                        obj.Build();


                        FloorPlan plan = obj as FloorPlan;
                        
                        for (int i = 0; i < upperPlansID.Count; i++)
                        {
                                FloorPlan tmpPlan= ObjectManager.Instance.FindObject< FloorPlan>(upperPlansID[i]);
                                float planOffset = tmpPlan.Offset;
                                // Uses the Height of the restored plan, which comes from the
                                // memento. A plan of height 3 moves each recorded plan back up by
                                // 3.
                                planOffset += plan.Height;
                                tmpPlan.Offset = planOffset;
                        }
                }

                public override string ToJson()
                {
                        JsonWriter writer = new JsonWriter();

                        writer.WriteObjectStart();
                        writer.WritePropertyName("cmd");
                        writer.Write(CmdName);
                        writer.WritePropertyName("id");
                        writer.Write(id);


                        writer.WriteObjectEnd();
                        return writer.ToString();
                }

                public override void FromJson(JsonData jsonData)
                {
                        base.FromJson(jsonData);

                        id = jsonData["id"].ToString();

                }

        }


}
