/*
 * Sets the static Building.ExpandHeight from "height". Without the key, the default of 6 is used.
 * Unparsable text gives 0, because TryParse writes 0 on failure. UnExecute leaves the value as it
 * was set.
 */
using LitJson;
using UnityEngine;

namespace QuameLor {
    
    /// <summary>
    /// 设置楼层展开的层间距
    /// </summary>
    public class CmdSetFloorExpandHeight : Dranonor.BaseCommand {
        
        float ExpandHeight = 6.0f;
        
        public CmdSetFloorExpandHeight()
        {
            
        }

        public override void Execute()
        {
            Building.ExpandHeight = ExpandHeight;
        }

        public override void UnExecute()
        {
            
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("height"))
            {
                float.TryParse(jsonData["height"].ToString(), out ExpandHeight);
            }
        }
    }
}
