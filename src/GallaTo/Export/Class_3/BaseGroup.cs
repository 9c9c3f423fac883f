/*
 * Keeps an ordered list of child export nodes for group nodes such as floor plans, rooms and
 * placement groups, which fill it while parsing and walk it when exporting. Adding a child sets
 * its Parent to this group, and removing one clears it.
 */
using System;
using System.Collections.Generic;
using Dranonor;
using UnityEngine;

namespace GallaTo.Export.Class_3
{
    public class BaseGroup : BaseClass_3
    {

        protected List<BaseClass_3> mChildrenList = new List<BaseClass_3>();


        public BaseGroup() : base()
        {
        }

        public BaseGroup(BaseObject obj, BaseClass_3 pt) : base(obj, pt)
        {

        }

        public List<BaseClass_3> ChildrenList
        {
            get
            {
                return mChildrenList;
            }
        }

        public void RemoveChild(BaseClass_3 child)
        {
            // Parent is cleared even when the child was not in the list, because Remove's result
            // is not checked.
            mChildrenList.Remove(child);
            child.Parent = null;
        }

        public void AddChild(BaseClass_3 child)
        {
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                BaseClass_3 c = mChildrenList[i];
                // A child that is already present by Equals is ignored, so adding it twice neither
                // duplicates it nor changes its Parent.
                if (c.Equals(child))
                {
                    return;
                }
            }
            child.Parent = this;
            mChildrenList.Add(child);
        }


    }
}
