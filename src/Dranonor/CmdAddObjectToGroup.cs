/*
 * Adds each object picked out by the inherited ObjectCommand selectors to a named group in the
 * ObjectManager. The group name comes from the "groupName" JSON key, and UnExecute does nothing.
 */
using System.Collections.Generic;
using Vectrosity;
using UnityEngine;

namespace Dranonor
{
    public class CmdAddObjectToGroup : ObjectCommand
    {
        /// <summary>
        /// Stays null unless FromJson finds "groupName".
        /// </summary>
        private string groupName;

        public CmdAddObjectToGroup()
            : base()
        {
        }

        public override void Execute()
        {
            List<BaseObject> list = FindObjects();
            
            for (int i = 0; i < list.Count; ++i)
            {
                BaseObject bo = list[i];
                ObjectManager.Instance.AddObjetctToGroup(groupName, bo);
            }
        }

        public override void UnExecute()
        {

        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("groupName"))
            {
                groupName = jsonData["groupName"].ToString();
            }
        }
    }
}
