/*
 * Applies building-wide transparency commands by passing each one down to every floor. Each
 * Execute checks that the found object is a building, then creates a floor-plan command for each
 * entry of planList and runs it at once. The set commands pass on their transparency and ignore
 * list, and the reset commands pass only the floor ID. The floor commands are not kept, so these
 * classes define no undo of their own. FromJson must run first to fill in the transparency and the
 * ignore list.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace QuameLor {
    /// <summary>
    /// 设置建筑透明度  <b>ObjUId: 对象唯一标识符<b/><b>trans: 透明度<b/>
    /// <samp>{"cmd": "CmdSetBuildingTransparent","ObjUId":"buildingID","trans":"0.5","ignoreUIds":["ObjectIds"]}</samp>
    /// </summary>
    public class CmdSetBuildingTransparent : ObjectCommand
    {
        /// <summary>
        /// Stays 0 when "trans" is absent; float.Parse throws on non-numeric text.
        /// </summary>
        public float transparency;
        /// <summary>
        /// The same list instance is handed to every floor command.
        /// </summary>
        public List<string> ignoreObjList = new List<string>();

        public CmdSetBuildingTransparent()
        {
            
        }
        
        public override void Execute()
        {
            var obj = FindObject();
            // Any other kind of object, or no object at all, makes the command do nothing.
            if (obj != null && obj.ClsID == ObjectFactory.CLSID_BUILDING)
            {
                var building = obj as Building;
                var planList = building.planList;
                for (int i = 0; i < planList.Count; i++)
                {
                    var floorPlan = planList[i] as FloorPlan;
                    // Each floor gets its own command, which is executed immediately and then
                    // dropped.
                    var cmd = new CmdSetFloorPlanTransparent(floorPlan.ID, transparency, ignoreObjList);
                    cmd.Execute();
                }
            }
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            // Cleared first, so reading a second JSON into the same command does not keep the ids
            // from the first.
            ignoreObjList.Clear();
            if (jsonData.ContainsKey("trans"))
            {
                transparency = float.Parse(jsonData["trans"].ToString());
            }
            if (jsonData.ContainsKey("ignoreUIds"))
            {
                // Each entry of ignoreUIds is stored as a string, in order.
                for (int i = 0; i < jsonData["ignoreUIds"].Count; i++)
                {
                    ignoreObjList.Add(jsonData["ignoreUIds"][i].ToString());
                }
            }
        }
    }
    
    /// <summary>
    /// 重置建筑透明度  <b>ObjUId: 对象唯一标识符<b/>
    /// <samp>{"cmd": "CmdResetBuildingTransparent","ObjUId":"buildingID"}></samp>
    /// </summary>
    public class CmdResetBuildingTransparent : ObjectCommand
    {

        public CmdResetBuildingTransparent()
        {
            
        }
        
        public override void Execute()
        {
            var obj = FindObject();
            if (obj != null && obj.ClsID == ObjectFactory.CLSID_BUILDING)
            {
                var building = obj as Building;
                var planList = building.planList;
                for (int i = 0; i < planList.Count; i++)
                {
                    var floorPlan = planList[i] as FloorPlan;
                    // Resetting needs nothing but the floor ID, so this command reads no
                    // parameters beyond the target.
                    var cmd = new CmdResetFloorPlanTransparent(floorPlan.ID);
                    cmd.Execute();
                }
            }
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
        }
    }
    
    /// <summary>
    /// 设置建筑中墙体的透明度  <b>ObjUId: 对象唯一标识符<b/><b>trans: 透明度<b/>
    /// <samp>{"cmd": "CmdSetWallsInBuildingTransparent","ObjUId":"buildingID","trans":"0.5","ignoreUIds":["ObjectIds"]}</samp>
    /// </summary>
    public class CmdSetWallsInBuildingTransparent : ObjectCommand
    {
        /// <summary>
        /// Stays 0 when "trans" is absent.
        /// </summary>
        float transparency;
        List<string> ignoreObjList = new List<string>();
        
        public CmdSetWallsInBuildingTransparent()
        {
            
        }
        
        public override void Execute()
        {
            var obj = FindObject();
            if (obj != null && obj.ClsID == ObjectFactory.CLSID_BUILDING)
            {
                var building = obj as Building;
                var planList = building.planList;
                for (int i = 0; i < planList.Count; i++)
                {
                    var floorPlan = planList[i] as FloorPlan;
                    // Follows the same flow as the building command, but each floor runs the
                    // command that changes walls only.
                    var cmd = new CmdSetWallsInFloorPlanTransparent(floorPlan.ID, transparency, ignoreObjList);
                    cmd.Execute();
                }
            }
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            // Cleared first so ids from an earlier JSON are not kept.
            ignoreObjList.Clear();
            if (jsonData.ContainsKey("trans"))
            {
                transparency = float.Parse(jsonData["trans"].ToString());
            }
            if (jsonData.ContainsKey("ignoreUIds"))
            {
                for (int i = 0; i < jsonData["ignoreUIds"].Count; i++)
                {
                    ignoreObjList.Add(jsonData["ignoreUIds"][i].ToString());
                }
            }
        }
    }
    
    /// <summary>
    /// 重置建筑中墙体透明度  <b>ObjUId: 对象唯一标识符<b/>
    /// <samp>{"cmd": "CmdResetWallsinBuildingTransparent","ObjUId":"buildingID"}></samp>
    /// </summary>
    public class CmdResetWallsinBuildingTransparent : ObjectCommand
    {
        public CmdResetWallsinBuildingTransparent()
        {
            
        }
        
        public override void Execute()
        {
            var obj = FindObject();
            if (obj != null && obj.ClsID == ObjectFactory.CLSID_BUILDING)
            {
                var building = obj as Building;
                var planList = building.planList;
                for (int i = 0; i < planList.Count; i++)
                {
                    var floorPlan = planList[i] as FloorPlan;
                    // Each floor resets only its walls.
                    var cmd = new CmdResetWallsInFloorPlanTransparent(floorPlan.ID);
                    cmd.Execute();
                }
            }
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
        }
    }
    
    /// <summary>
    /// 设置建筑中摆件的透明度  <b>ObjUId: 对象唯一标识符<b/><b>trans: 透明度<b/>
    /// <samp>{"cmd": "CmdSetPlacementsInBuildingTransparent","ObjUId":"buildingID","trans":"0.5","ignoreUIds":["ObjectIds"]}</samp>
    /// </summary>
    public class CmdSetPlacementsInBuildingTransparent : ObjectCommand
    {
        float transparency;
        List<string> ignoreObjList = new List<string>();
        
        public CmdSetPlacementsInBuildingTransparent()
        {
            
        }
        
        public override void Execute()
        {
            var obj = FindObject();
            if (obj != null && obj.ClsID == ObjectFactory.CLSID_BUILDING)
            {
                var building = obj as Building;
                var planList = building.planList;
                for (int i = 0; i < planList.Count; i++)
                {
                    var floorPlan = planList[i] as FloorPlan;
                    // Follows the same flow, but each floor runs the command that changes
                    // placements only.
                    var cmd = new CmdSetPlacementsInFloorPlanTransparent(floorPlan.ID, transparency, ignoreObjList);
                    cmd.Execute();
                }
            }
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            // Cleared first so ids from an earlier JSON are not kept.
            ignoreObjList.Clear();
            if (jsonData.ContainsKey("trans"))
            {
                transparency = float.Parse(jsonData["trans"].ToString());
            }
            if (jsonData.ContainsKey("ignoreUIds"))
            {
                for (int i = 0; i < jsonData["ignoreUIds"].Count; i++)
                {
                    ignoreObjList.Add(jsonData["ignoreUIds"][i].ToString());
                }
            }
        }
    }
    
    /// <summary>
    /// 重置建筑中摆件透明度  <b>ObjUId: 对象唯一标识符<b/>
    /// <samp>{"cmd": "CmdResetPlacementsinBuildingTransparent","ObjUId":"buildingID"}></samp>
    /// </summary>
    public class CmdResetPlacementsinBuildingTransparent : ObjectCommand
    {
        public CmdResetPlacementsinBuildingTransparent()
        {
            
        }
        
        public override void Execute()
        {
            var obj = FindObject();
            if (obj != null && obj.ClsID == ObjectFactory.CLSID_BUILDING)
            {
                var building = obj as Building;
                var planList = building.planList;
                for (int i = 0; i < planList.Count; i++)
                {
                    var floorPlan = planList[i] as FloorPlan;
                    // Each floor resets only its placements.
                    var cmd = new CmdResetPlacementsInFloorPlanTransparent(floorPlan.ID);
                    cmd.Execute();
                }
            }
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
        }
    }
}
