/*
 * Changes the hidden and pickable flags that the scene loader's display setting keeps per object
 * ID, for each object resolved by the ObjectCommand selectors. FromJson turns on each part only
 * when its key is present. One command can therefore change hiding, picking or both, and leaves
 * the other flag alone.
 */
using System.Collections.Generic;
using Vectrosity;
using UnityEngine;

namespace Dranonor
{
    public class CmdViewDisplaySetting : ObjectCommand
    {
        private bool setHide;
        private bool isHide;

        private bool setPick;
        private bool isPick;

        public CmdViewDisplaySetting()
            : base()
        {
        }

        public override void Execute()
        {
            List<BaseObject> list = FindObjects();
            for (int i = 0; i < list.Count; ++i)
            {
                var obj = list[i];

                if (setHide)
                {
                    SceneLoader.Instance.GetDisplaySetting().SetHidden(obj.ID, isHide);
                }

                if (setPick)
                {
                    SceneLoader.Instance.GetDisplaySetting().SetPickable(obj.ID, isPick);
                }
            }
        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);

            // Reset before reading, so a reused command does not keep a flag from earlier JSON.
            setHide = false; isHide = false;

            if (jsonData.ContainsKey("hide"))
            {
                setHide = true;
                isHide = bool.Parse(jsonData["hide"].ToString());
            }

            setPick = false; isPick = false;
            if (jsonData.ContainsKey("pick"))
            {
                setPick = true;
                isPick = bool.Parse(jsonData["pick"].ToString());
            }
        }
    }
}
