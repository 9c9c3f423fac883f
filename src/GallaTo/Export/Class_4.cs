using UnityEngine;
using LitJson;
using Dranonor;

namespace GallaTo.Export.Class_4
{
    /// <summary>
    /// Base of the version 4 export tree. A node builds its own entry in GetSelfExport, and Export
    /// writes that entry into the shared data keyed by ID.
    /// </summary>
    public class BaseClass_4 : ExportNode<BaseClass_4>
    {
        public BaseClass_4()
        {
        }

        /// <summary>
        /// Objects directly under the World are not pickable.
        /// </summary>
        public BaseClass_4(Dranonor.BaseObject obj, BaseClass_4 pt) : base(obj, pt)
        {
            if (pt is World)
            {
                pickedEnable = false;
            }
        }

        /// <summary>
        /// The node's own entry: id, name, class and, unless NoExportParent, the parent's ID.
        /// </summary>
        public virtual JsonData GetSelfExport()
        {
            JsonData selfData = new JsonData();
            WriteEntry(selfData, !NoExportParent);
            return selfData;
        }

        public override void Export(ref JsonData data)
        {
            data[ID] = GetSelfExport();
        }
    }

    /// <summary>
    /// The site: its buildings and the contents of the outdoor floor plan.
    /// </summary>
    public class World : FloorPlan
    {
        private Dranonor.World uWorld;

        public World(Dranonor.BaseObject obj)
        {
            InitSite(obj);
            uWorld = obj as Dranonor.World;
            for (int i = 0; i < uWorld.buildingList.Count; i++)
            {
                AddChild(new Building(uWorld.buildingList[i], this));
            }
            pickedEnable = false;
            ParseChildren(uWorld.plan, this);
        }

        /// <summary>
        /// The site entry has no parent link and no offset.
        /// </summary>
        public override JsonData GetSelfExport()
        {
            JsonData selfData = new JsonData();
            WriteEntry(selfData, false);
            return selfData;
        }

        public override void ExportOnlyBuildings(ref JsonData data)
        {
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                BaseClass_4 child = mChildrenList[i];
                if (child is Building)
                {
                    child.NoExportParent = true;
                    child.Export(ref data);
                }
            }
        }

        /// <summary>
        /// The site's placements, then those of each floor plan directly under a building.
        /// </summary>
        public override void ExportLayout(ref JsonData data)
        {
            ExportPlacments(ref data);
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                Building building = mChildrenList[i] as Building;
                if (building == null)
                {
                    continue;
                }
                for (int j = 0; j < building.ChildrenList.Count; j++)
                {
                    FloorPlan floorPlan = building.ChildrenList[j] as FloorPlan;
                    if (floorPlan != null)
                    {
                        floorPlan.ExportPlacments(ref data);
                    }
                }
            }
        }
    }

    public class Building : BaseGroup
    {
        private Dranonor.Building uBuilding;
        private Vector3 offset;

        public Building(Dranonor.BaseObject obj, BaseClass_4 pt)
            : base(obj, pt)
        {
            uBuilding = obj as Dranonor.Building;
            for (int i = 0; i < uBuilding.planList.Count; i++)
            {
                AddChild(new FloorPlan(uBuilding.planList[i], this));
            }
            offset = OffsetFromParent();
            pickedEnable = true;
        }

        public override JsonData GetSelfExport()
        {
            JsonData selfData = base.GetSelfExport();
            WriteGroupEntry(selfData, LanguageE.get("建筑"), offset, !NoExportParent);
            return selfData;
        }

        /// <summary>
        /// Floors are written flat into data next to the building's own entry.
        /// </summary>
        public override void Export(ref JsonData data)
        {
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                mChildrenList[i].Export(ref data);
            }
            data[ID] = GetSelfExport();
        }
    }
}
