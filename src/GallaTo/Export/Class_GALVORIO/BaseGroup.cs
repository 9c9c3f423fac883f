/*
 * A group node in the version 3 tree that keeps its children in insertion order. It exposes the
 * live list through ChildrenList.
 */
using System.Collections.Generic;

namespace GallaTo.Export.Class_GALVORIO
{
    public class BaseGroup : BaseClass_3
    {
        protected List<BaseClass_3> mChildrenList = new List<BaseClass_3>();

        public BaseGroup()
        {
        }

        public BaseGroup(Dranonor.BaseObject obj, BaseClass_3 pt) : base(obj, pt)
        {
        }

        public List<BaseClass_3> ChildrenList
        {
            get { return mChildrenList; }
        }

        /// <summary>
        /// A child already in the list is ignored; otherwise its Parent becomes this group.
        /// </summary>
        public void AddChild(BaseClass_3 child)
        {
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                // This is a linear Equals check, so each add costs one pass over the list.
                if (mChildrenList[i].Equals(child))
                {
                    return;
                }
            }
            // The parent is set only for a newly added child.
            child.Parent = this;
            mChildrenList.Add(child);
        }
    }
}
