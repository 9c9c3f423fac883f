/*
 * Wraps a placement group and its nested placements and groups for export. The tree is built
 * either by ParseCoreGroup from an already attached core group, or by Parse from a scene group.
 * SaveJson writes the group's transform from CoreGroup, then writes its children as JSON objects
 * keyed by child ID, recursing through nested groups.
 */
using Dranonor;
using LitJson;
using System.Collections.Generic;
using UnityEngine;

namespace GLTFExport.Split
{
	using GLTFExport.All;
	public class PlacementGroup : BaseObject
	{
		public TorveLin.Core_PlacementGroup CoreGroup;
		
		/// <summary>
        /// 此处对组内物体记录父级组的坐标，用于保存，计算得到组内物体的绝对坐标
        /// </summary>
		public Vector3 ParentPosition = Vector3.zero;

        /// <summary>
        /// Children live here rather than in the floor plan's lists, so they are written only
        /// inside this group's JSON.
        /// </summary>
        private List<Placement> placements =  new List<Placement>();
        private List<PlacementGroup> groups = new List<PlacementGroup>();

		public PlacementGroup ()
		{
		}

		/// <summary>
		/// CoreGroup must be set first, and ParentPosition too for a nested group. Each child's
		/// ParentPosition is this group's ParentPosition plus its LocalPosition: a group at (1,0,0)
		/// under a parent at (2,0,0) gives its children (3,0,0). Child groups receive their offset
		/// before their own ParseCoreGroup runs, so the offset accumulates down every level.
		/// </summary>
		public void ParseCoreGroup()
		{
			ID = CoreGroup.ID;
            
			for (int i = 0; i < CoreGroup.PlacementList.Count; i++)
			{
                TorveLin.Core_Placement placement = CoreGroup.PlacementList[i];
                Placement cPlacement = ObjectManager.Instance.CreateObject(placement.ID, Dranonor.ObjectFactory.CLSID_PLACEMENT) as Placement;
                cPlacement.CorePlacement = placement;
                cPlacement.ParentPosition = ParentPosition + CoreGroup.LocalPosition;
                placements.Add(cPlacement);
			}
			for (int i = 0; i < CoreGroup.GroupList.Count; i++)
			{
                TorveLin.Core_PlacementGroup group = CoreGroup.GroupList[i];
                PlacementGroup cGroup = ObjectManager.Instance.CreateObject(group.ID, Dranonor.ObjectFactory.CLSID_PLACEMENTGROUP) as PlacementGroup;
                cGroup.CoreGroup = group;
                cGroup.ParentPosition = ParentPosition + CoreGroup.LocalPosition;
                cGroup.ParseCoreGroup();
                groups.Add(cGroup);
			}
		}

		/// <summary>
		/// Copies ID, UserID and properties directly instead of calling base.Parse, then builds
		/// children from the scene group. Child ParentPosition stays zero on this path.
		/// </summary>
		public override void Parse (Dranonor.BaseObject uBaseObj)
		{
			ID = uBaseObj.ID;
			UserID = uBaseObj.UserID;

			Dranonor.PlacementGroup placementGroup = uBaseObj as Dranonor.PlacementGroup;
            foreach (string key in uBaseObj.PropertyDict.Keys)
            {
                Properteis.Add(key, uBaseObj.PropertyDict[key]);
            }
			for (int i = 0; i < placementGroup.placementList.Count; i++) 
            {
                Placement placement = ObjectManager.Instance.CreateObject(placementGroup.placementList[i]) as Placement;
                if (placement == null) {
                    Debug.LogError("ObjectManager.Instance.CreateObject Failed!");
                    continue;
                }
                placement.Parse(placementGroup.placementList[i]);

                // The placement is created and registered in ObjectManager before the core lookup.
                // A placement with no core therefore stays registered but is left out of this
                // group's list.
                TorveLin.Core_Placement pcore = CombineManager.Instance.InitCorePlacement(placementGroup.placementList[i]);
                if (pcore == null) continue;
                placement.CorePlacement = pcore;
                placements.Add(placement);

            }
			for (int i = 0; i < placementGroup.groupList.Count; i++) 
            {
                // Nested groups recurse through Parse. No CoreGroup is set on them here, so their
                // SaveJson writes no position, rotation or scale.
                PlacementGroup groupPlacement = ObjectManager.Instance.CreateObject(placementGroup.groupList[i]) as PlacementGroup;
                groupPlacement.Parse(placementGroup.groupList[i]);
                groups.Add(groupPlacement);
			}
		}

		public override void SaveJson (JsonWriter jsonWriter)
		{
            base.SaveJson(jsonWriter);
			if (CoreGroup != null) 
			{
				jsonWriter.WritePropertyName ("position");
                StringConverter.ToJsonArray(jsonWriter, CoreGroup.LocalPosition);
				if (!CoreGroup.LocalRotation.Equals (Quaternion.identity)) {
					jsonWriter.WritePropertyName ("rotation");
                    StringConverter.ToJsonArray(jsonWriter, CoreGroup.LocalRotation);
				}

                if (CoreGroup.LocalScale != Vector3.one)
				{
					jsonWriter.WritePropertyName ("scale");
                    StringConverter.ToJsonArray(jsonWriter, CoreGroup.LocalScale);
				}
			}

            // Children are written into an object keyed by ID rather than an array as in
            // FloorPlan. Each ID can appear only once, which ObjectManager already enforces.
            if (placements.Count > 0)
            {
                jsonWriter.WritePropertyName("placements");
                jsonWriter.WriteObjectStart();
                for (int i = 0; i < placements.Count; i++)
                {
                    Placement placement = placements[i];

                    jsonWriter.WritePropertyName(placement.ID);
                    jsonWriter.WriteObjectStart();
                    placement.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteObjectEnd();
            }

            if (groups.Count > 0)
            {
                jsonWriter.WritePropertyName("groups");
                jsonWriter.WriteObjectStart();
                for (int i = 0; i < groups.Count; i++)
                {
                    BaseObject group = groups[i];
                    jsonWriter.WritePropertyName(group.ID);
                    jsonWriter.WriteObjectStart();
                    group.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteObjectEnd();
            }
            
		}

	}

}
