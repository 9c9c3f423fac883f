/*
 * Turns data receiving on or off for those placements among the objects resolved by the
 * ObjectCommand selectors. The "enable" key defaults to true when the JSON omits it, and UnExecute
 * does nothing.
 */
using System.Collections.Generic;
using Vectrosity;
using UnityEngine;

namespace Dranonor
{
    public class CmdEnablePlacementReceiveData : ObjectCommand
    {
        private bool enable = true;

        public CmdEnablePlacementReceiveData()
            : base()
        {
        }

        public override void Execute()
        {
            List<BaseObject> objs = FindObjects();
            if (objs.Count == 0)
                return;
            for (int i = 0; i < objs.Count; ++i)
            {
                // The as cast yields null for an object that is not a placement, and the check
                // below skips it.
                Placement plc = objs[i] as Placement;
                if (plc != null)
                {
                    plc.ReceiveDataEnabled = enable;
                }
            }
        }

        public override void UnExecute()
        {

        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("enable"))
            {
                enable = bool.Parse(jsonData["enable"].ToString());
            }
        }
    }
}
