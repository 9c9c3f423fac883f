/*
 * Moves a group so that its average position lands on a given X and Z, keeping its height and the
 * objects' layout relative to one another. The constructor computes the old center and the new
 * center. Execute and UnExecute move each object by the difference between the two. For example,
 * objects at (0,1,0) and (2,1,2) have center (1,1,1); with x=5 and z=5, (0,1,0) goes to (4,1,4).
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Dranonor
{
	public class CmdSetObjectsPositionXZ : BaseCommand
	{
		Vector3 oldCenter = Vector3.zero;
		Vector3 newCenter;

        List<string> nameList = new List<string>();

		public CmdSetObjectsPositionXZ(List<BaseObject> pmList, float x, float z)
		{
			foreach (var pm in pmList)
			{
			 	nameList.Add(pm.ID);
			 	oldCenter += pm.transform.position;
			}
			oldCenter = oldCenter/pmList.Count;
			// The new center keeps the old average Y, so the group's height is unchanged.
			newCenter = new Vector3(x, oldCenter.y, z);
		}

        public override void Execute()
        {
			foreach(var objname in this.nameList)
			{
				BaseObject obj = ObjectManager.Instance.FindObject<BaseObject>(objname);
				if (!obj)
				{
					continue;
				}

				Vector3 offset = obj.transform.position - this.oldCenter;
				// Each object keeps its offset from the group center, so the spacing between
				// objects is preserved.
				obj.transform.position = this.newCenter + offset;
			}
        }
        public override void UnExecute()
        {
            foreach(var objname in this.nameList)
			{
				BaseObject obj = ObjectManager.Instance.FindObject<BaseObject>(objname);
				if (!obj)
				{
					continue;
				}

				Vector3 offset = obj.transform.position - this.newCenter;
				obj.transform.position = this.oldCenter + offset;
			}
        }
	}
}
