/*
 * Wraps each placement of a source group in a Placement child, and Export writes the children
 * first, then the group's own record under its ID.
 */
using UnityEngine;
using LitJson;
namespace GallaTo.Export.Class_4
{
    public class PlacementGroup:BaseGroup
    {
        /// <summary>
        /// Offset from the parent with Z negated, the same reference point the children use.
        /// </summary>
        protected Vector3 offset;//组坐标要共享 需要 加上offset再计算 

        public PlacementGroup(Dranonor.BaseObject obj, BaseClass_4 parent)
            : base(obj, parent)
        {
            Dranonor.PlacementGroup pg = obj as Dranonor.PlacementGroup;
            for (int i = 0; i < pg.placementList.Count;i++ )
            {
                // Each child is constructed with this group as parent, so its offset is taken from
                // this group's parent.
                AddChild(new Placement(pg.placementList[i], this));
            }
            clsId = LanguageE.get("组");

            offset = Position - parent.Position;
            offset.z = -offset.z;
        }

        public void ExportChildren(ref JsonData data)
        {
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                BaseClass_4 subUnit = mChildrenList[i];
                subUnit.Export(ref data);
            }
        }

        public override void Export(ref JsonData data)
        {
            ExportChildren(ref data);
            //添加自身信息
            data[ID] = GetSelfExport();
        }
    }
}
