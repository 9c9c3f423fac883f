/*
 * Applies the inherited hidden list by hiding each listed object and pruning IDs that no longer
 * resolve to an object.
 */
using System.Collections.Generic;
using Dranonor;
using UnityEngine;

namespace QuameLor
{
    public class ViewDisplaySetting : Dranonor.DisplaySetting
    {
        public ViewDisplaySetting()
            : base()
        {
           
        }

        public override void ApplyHidden()
        {
            // Stale IDs are gathered here and removed after the loop, so hiddenList is not changed
            // while the foreach enumerates it.
            List<string> removeList = new List<string>();
            foreach (string oid in hiddenList)
            {
                Dranonor.BaseObject bObj = Dranonor.ObjectManager.Instance.FindObject(oid);//跨节点查找FindObject
                // An ID that FindObject cannot resolve is treated as stale and dropped from the
                // list, not just skipped.
                if (bObj == null)
                {
                    removeList.Add(oid);
                    continue;
                }
                (bObj as Dranonor.BaseObject).Show(false);
            }

            for (int i = 0; i < removeList.Count; i++)
            {
                hiddenList.Remove(removeList[i]);
            }
        }
    }
}
