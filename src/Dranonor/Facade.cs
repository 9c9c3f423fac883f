using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// A part of a building's outer skin: a model placed like any placement, but held by the
    /// building (under its "Facades" root and in its facadeList) rather than by a floor plan, so
    /// the building can show and hide its skin as a whole. Inside a placement group it behaves like
    /// the group's other members. It saves, loads and records undo as a placement does.
    /// </summary>
    public class Facade : Placement
    {
        public Facade() : base()
        {
        }

        public override string Cls
        {
            get { return "Facade"; }
        }

        public override int ClsID
        {
            get { return (int)BaseTypeID.CLASS_FACADE; }
        }

        public override string TagString
        {
            get { return "Facade"; }
        }

        protected override void BeforeParentChanged()
        {
            if (parentObject != null && parentObject.ClsID == (int)BaseTypeID.CLASS_BUILDING)
            {
                Building building = parentObject as Building;
                building.facadeList.Remove(this);
                return;
            }
            base.BeforeParentChanged();
        }

        protected override void NotifyParentChanged()
        {
            if (parentObject != null && parentObject.ClsID == (int)BaseTypeID.CLASS_BUILDING)
            {
                Building building = parentObject as Building;
                transform.parent = building.facadeRoot;
                if (!building.facadeList.Contains(this))
                {
                    building.facadeList.Add(this);
                }
                highColor = Color.blue;
                return;
            }
            if (parentObject != null)
            {
                base.NotifyParentChanged();
            }
        }

        public override void Clear()
        {
            // Placement.Clear leaves the parent's list alone when the model never loaded.
            if (parentObject != null && parentObject.ClsID == (int)BaseTypeID.CLASS_BUILDING)
            {
                Building building = parentObject as Building;
                building.facadeList.Remove(this);
            }
            base.Clear();
        }

        public override Placement CloneCreatePlacement(string cloneId, BaseObject cloneParent)
        {
            return manager.CreateObject<Facade>(cloneId, cloneParent);
        }
    }
}
