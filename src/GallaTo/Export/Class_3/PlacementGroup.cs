/*
 * Exports a placement group as one group entry and each member placement as its own flat entry in
 * the same data map. Members are created with the group as their parent, and Placement then
 * measures their offsets from the group's parent.
 */
using Dranonor;
using UnityEngine;
using LitJson;

namespace GallaTo.Export.Class_3
{
    public class PlacementGroup : BaseGroup
    {
        protected Vector3 offset;

        protected Quaternion quat;

        public PlacementGroup(BaseObject obj, BaseClass_3 parent) : base (obj, parent)
        {
            Dranonor.PlacementGroup pg = obj as Dranonor.PlacementGroup;
            for(int i = 0; i < pg.placementList.Count;i ++)
            {
                // Members are added to this node as children, so Export writes each of them once.
                AddChild(new Placement(pg.placementList[i], this));
            }
            clsId = LanguageE.get("组");
            quat = pg.transform.localRotation;
            offset = Position - parent.Position;
            offset.z = -offset.z;
        }


        public void ExportChildren(ref JsonData data)
        {
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                BaseClass_3 child = mChildrenList[i];
                child.Export(ref data);
            }
        }

        public override void Export(ref JsonData data)
        {
            JsonData map = new JsonData();
            base.Export(ref map);
            // Members are written into the shared data map, and the group's own map is stored
            // under its ID afterwards.
            ExportChildren(ref data);
            map[ExportDataKeys.SHAPECLASS] = LanguageE.get("组");
            map["_QUAT_"] = Dranonor.StringConverter.ToString(quat);
            data[ID] = map;
        }
    }
}
