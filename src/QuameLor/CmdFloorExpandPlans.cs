/*
 * Expands or folds a building's floor plans, using the found object as the building or
 * Building.current when none is found. fShow stays false unless "expand" parses as true, so an
 * absent or unreadable value folds the plans; UnExecute does nothing.
 */
using LitJson;
using UnityEngine;

namespace QuameLor {
    /// <summary>
    /// 展开/关闭 楼层平面图
    /// </summary>
    public class CmdFloorExpandPlans : ObjectCommand
    {
        bool fShow;

        public CmdFloorExpandPlans()
        {
        }

        public override void Execute()
        {
            var obj = FindObject();
            var building = obj == null ? Dranonor.Building.current as Building : obj as Building;
            if (fShow)
            {
                building.ExpandPlans();
            }
            else
            {
                building.FoldingPlans();
            }
        }

        public override void UnExecute()
        {
            
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("expand"))
            {
                bool.TryParse(jsonData["expand"].ToString(), out fShow);
            }
        }
    }
}
