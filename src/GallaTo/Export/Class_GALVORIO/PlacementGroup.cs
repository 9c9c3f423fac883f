using UnityEngine;
using LitJson;

namespace GallaTo.Export.Class_GALVORIO
{
    /// <summary>
    /// A group of placements. Members measure their offsets from the group's parent.
    /// </summary>
    public class PlacementGroup : BaseGroup
    {
        protected Quaternion quat;

        public PlacementGroup(Dranonor.BaseObject obj, BaseClass_3 parent) : base(obj, parent)
        {
            Dranonor.PlacementGroup pg = obj as Dranonor.PlacementGroup;
            for (int i = 0; i < pg.placementList.Count; i++)
            {
                AddChild(new Placement(pg.placementList[i], this));
            }
            clsId = LanguageE.get("组");
            quat = pg.transform.localRotation;
        }

        /// <summary>
        /// Members are written as separate entries before the group's own entry.
        /// </summary>
        public override void Export(ref JsonData data)
        {
            JsonData itemData = new JsonData();
            base.Export(ref itemData);
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                mChildrenList[i].Export(ref data);
            }
            itemData[ExportDataKeys.SHAPECLASS] = LanguageE.get("组");
            itemData["_QUAT_"] = Dranonor.StringConverter.ToString(quat);
            data[ID] = itemData;
        }
    }
}
