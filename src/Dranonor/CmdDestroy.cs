/*
 * Destroys, one at a time through the ObjectManager, each object resolved by the inherited
 * ObjectCommand selectors. UnExecute does nothing.
 */
using System.Collections.Generic;
using Vectrosity;
using UnityEngine;

namespace Dranonor
{
    public class CmdDestroy : ObjectCommand
    {
        public CmdDestroy()
            : base()
        {
            
        }

        public override void Execute()
        {
            List<BaseObject> list = FindObjects();
            
            for (int i = 0; i < list.Count; ++i)
            {
                BaseObject bo = list[i];
                ObjectManager.Instance.DestroyObject(bo);////remove 
            }
        }

        public override void UnExecute()
        {
            
        }
    }
}
