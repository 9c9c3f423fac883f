/*
 * Keeps an ordered list of child export nodes for groups such as rooms and placement groups, and
 * keeps each child's Parent link in step with membership: adding sets it to this group and
 * removing clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

namespace GallaTo.Export.Class_4
{
    public class BaseGroup : BaseClass_4
    {
        protected List<BaseClass_4> mChildrenList = new List<BaseClass_4>();

        public BaseGroup()
        {
        }
        public BaseGroup(Dranonor.BaseObject obj, BaseClass_4 pt)
            : base(obj,pt)
        {

        }

        public List<BaseClass_4> ChildrenList
        {
            get { return mChildrenList; }
        }

        public void RemoveChild(BaseClass_4 child)
        {
            mChildrenList.Remove(child);
            child.Parent = null;
        }

        public void AddChild(BaseClass_4 child)
        {
            // Children are compared with Equals one by one, so adding a child that is already
            // present changes neither the list nor its Parent.
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                if (mChildrenList[i].Equals(child))
                {
                    return;
                }
            }
            child.Parent = this;
            mChildrenList.Add(child);
        }
    }
}
