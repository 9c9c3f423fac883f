/*
 * Clears a floor plan as one undoable command by holding one destroy command per element of the
 * plan. The constructor takes the plan's contents at that moment and builds the child list in this
 * order: placements, groups, walls, rooms, 3D texts, pipelines, routes and leak-water lines.
 * Execute and UnExecute look the plan up by ID, run every child and then rebuild the plan once.
 * ToJson nests each child's JSON under "cmds", and FromJson rebuilds the children from that array
 * by their "cmd" name.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Dranonor;

namespace GallaTo
{
    class CmdClearFloorPlan : BaseCommand
    {
        public static string CmdName = "ClearFloorPlan";

        public CmdClearFloorPlan()
        {

        }

        /// <summary>
        /// Records the current contents of the plan. Elements added to the plan after this point
        /// are not part of the command and survive Execute.
        /// </summary>
        public CmdClearFloorPlan(FloorPlan plan)
        {
            planId = plan.ID;
            int cnt = plan.placementList.Count;

            for (int i = 0; i < cnt; i++)
            {
                Placement placement = plan.placementList[i];
                cmdList.Add(new CmdDestroyObject(placement));
            }

            cnt = plan.groupList.Count;
            for (int i = 0; i < cnt; i++)
            {
                PlacementGroup group = plan.groupList[i];
                cmdList.Add(new CmdDestroyObject(group));
            }

            cnt = plan.wallList.Count;
            for (int i = 0; i < cnt; i++)
            {
                Wall wall = plan.wallList[i];
                cmdList.Add(new CmdDestroyWall(wall));
            }

            cnt = plan.roomList.Count;
            for (int i = 0; i < cnt; i++)
            {
                Room room = plan.roomList[i];
                cmdList.Add(new CmdDestroyRoom(room));
            }

            cnt = plan.text3DList.Count;
            for (int i = 0; i < cnt; i++)
            {
                // Text3D and leak-water line commands are built from the element's ID, not from
                // the element object.
                cmdList.Add(new CmdDestoryText3D(plan.text3DList[i].ID));
            }
            cnt = plan.pipeLineList.Count;
            for (int i = 0; i < cnt; i++)
            {
                cmdList.Add(new CmdDestroyPipeLine(plan.pipeLineList[i]));
            }
            cnt = plan.routeList.Count;
            for (int i = 0; i < cnt; i++)
            {
                cmdList.Add(new CmdDestroyRoute(plan.routeList[i]));
            }
            cnt = plan.leakWaterLineList.Count;
            for (int i = 0; i < cnt; i++)
            {
                cmdList.Add(new CmdDestroyLeakWaterLine(plan.leakWaterLineList[i].ID));
            }
        }


        /// <summary>
        /// The plan is stored by ID and fetched again on each Execute or UnExecute, so the command
        /// holds no direct reference to the object.
        /// </summary>
        string planId;
        bool savedCube;
        /// <summary>
        /// ToJson writes the child commands under "cmds" and FromJson reads them back; for JSON
        /// without "cmds" FromJson builds the list from the plan's contents when it is read.
        /// </summary>
        List<BaseCommand> cmdList = new List<BaseCommand>();


        public override void Execute()
        {
            FloorPlan plan = ObjectManager.Instance.FindObject<FloorPlan>(planId);
       
            // The children run first and the plan is rebuilt once afterwards, rather than once per
            // removed element.
            for (int i = 0; i < cmdList.Count; i++)
                cmdList[i].Execute();
            plan.Build();
      
    
        }

        public override void UnExecute()
        {
            FloorPlan plan = ObjectManager.Instance.FindObject<FloorPlan>(planId);

            // Children are undone in the same forward order that Execute used.
            for (int i = 0; i < cmdList.Count; i++)
                cmdList[i].UnExecute();
            plan.Build();
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();

            writer.WritePropertyName("cmd");
            writer.Write(CmdName);

            writer.WritePropertyName("id");
            writer.Write(planId);

            writer.WritePropertyName("cmds");
            writer.WriteArrayStart();
            for (int i = 0; i < cmdList.Count; i++)
                LitJson.JsonMapper.ToObject(cmdList[i].ToJson()).ToJson(writer);
            writer.WriteArrayEnd();

            writer.WriteObjectEnd();


            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            planId = jsonData["id"].ToString();
            // If "cmds" is missing, the child list is rebuilt from whatever the plan holds when
            // this JSON is read, by running the plan constructor on the live object.
            if (!jsonData.ContainsKey("cmds"))
            {
                cmdList = new CmdClearFloorPlan(ObjectManager.Instance.FindObject<FloorPlan>(planId)).cmdList;
                return;
            }
            cmdList = new List<BaseCommand>();
            JsonData jsonCmds = jsonData["cmds"];
            for (int i = 0; i < jsonCmds.Count; i++)
            {
                BaseCommand cmd = null;
                string cmdName = jsonCmds[i]["cmd"].ToString();
                // The "cmd" name picks an empty instance of the matching destroy command, and that
                // instance's own FromJson fills in its fields.
                if (cmdName == CmdDestroyObject.CmdName) cmd = new CmdDestroyObject();
                else if (cmdName == CmdDestroyWall.CmdName) cmd = new CmdDestroyWall();
                else if (cmdName == CmdDestroyRoom.CmdName) cmd = new CmdDestroyRoom();
                else if (cmdName == CmdDestoryText3D.CmdName) cmd = new CmdDestoryText3D();
                else if (cmdName == CmdDestroyPipeLine.CmdName) cmd = new CmdDestroyPipeLine();
                else if (cmdName == CmdDestroyRoute.CmdName) cmd = new CmdDestroyRoute();
                else if (cmdName == CmdDestroyLeakWaterLine.CmdName) cmd = new CmdDestroyLeakWaterLine();

                cmd.FromJson(jsonCmds[i]);
                cmdList.Add(cmd);
            }
        }
    }
}
