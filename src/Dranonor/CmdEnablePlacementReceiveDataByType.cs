/*
 * Sets data receiving for every placement in the scene whose class ID equals clsId. It ignores the
 * inherited id, uid and buffer selectors. The "enable" and "clsId" keys are both optional in JSON;
 * a missing key keeps the earlier value, which starts as true and 0.
 */
using System.Collections.Generic;
using Vectrosity;
using UnityEngine;

namespace Dranonor
{
    public class CmdEnablePlacementReceiveDataByType : ObjectCommand
    {
        private int clsId = 0;
        private bool enable = true;
        public CmdEnablePlacementReceiveDataByType()
            : base()
        {
        }

        public override void Execute()
        {
            List<Placement> placements = ObjectManager.Instance.FindAllObjectByType<Placement>();

            for (int i = 0; i < placements.Count; ++i )
            {
                Placement placement = placements[i];
                // Example: with clsId 3 and enable false, a placement whose ClsID is 3 stops
                // receiving data, while one whose ClsID is 4 is left untouched.
                if (placement.ClsID == clsId)
                {
                    placement.ReceiveDataEnabled = enable;
                }
            }
        }

        public override void UnExecute()
        {

        }

        public override string ToJson()
        {
            LitJson.JsonWriter write = new LitJson.JsonWriter();
            return write.ToString();
        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("enable"))
            {
                enable = bool.Parse(jsonData["enable"].ToString());
            }
            if (jsonData.ContainsKey("clsId"))
            {
                clsId = int.Parse(jsonData["clsId"].ToString());
            }
        }
    }
}
