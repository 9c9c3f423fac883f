/*
 * Exports a building. Parse builds export objects through ObjectManager for each floor plan,
 * facade and facade group of a Dranonor building, and attaches core data from CombineManager to
 * the facades and groups. SaveJson writes the building's own fields and then those children in
 * nested JSON. SaveJson reads baseObject, which Parse sets, so Parse must run first.
 */
using System.Collections.Generic;
using LitJson;
using GLTFExport.Split;

namespace GLTFExport
{
	namespace All
	{
		public class Building :BaseObject
		{
			/// <summary>
			/// These lists are filled only by Parse; when a list is empty, its JSON key is left
			/// out.
			/// </summary>
			List<FloorPlan> plans = new List<FloorPlan> ();

			List<Facade> facades = new List<Facade>();

            List<PlacementGroup> groups = new List<PlacementGroup>();

            public List<FloorPlan> Plans { get { return plans; } }


			public override void Parse( Dranonor.BaseObject uBaseObj )
			{
				base.Parse(uBaseObj);
				Dranonor.Building uBuilding = uBaseObj as Dranonor.Building;

				for(int i=0 ;i<uBuilding.planList.Count;i++)
				{
					FloorPlan floor = ObjectManager.Instance.CreateObject(uBuilding.planList[i]) as FloorPlan;

					// The list index becomes the floor level (0 for the first plan) and is set
					// before Parse runs.
					floor.level = i;
					floor.Parse( uBuilding.planList[i]);

					plans.Add(floor);
				}

				for(int i=0;i<uBuilding.facadeList.Count;i++)
				{
					Dranonor.Facade facade = uBuilding.facadeList[i];
					Facade exFacade = ObjectManager.Instance.CreateObject( uBuilding.facadeList[i]) as Facade;
					exFacade.Parse( uBuilding.facadeList[i] );

                    // Core placement data comes from CombineManager after the facade has been
                    // parsed.
                    TorveLin.Core_Placement corePlacement = Dranonor.CombineManager.Instance.InitCorePlacement(facade);
                    exFacade.CorePlacement = corePlacement;

					facades.Add(exFacade);
				}

                for(int i=0;i<uBuilding.groupList.Count;i++)
                {
                    Dranonor.PlacementGroup uGroup = uBuilding.groupList[i];
                    PlacementGroup exGroup = ObjectManager.Instance.CreateObject(uBuilding.groupList[i]) as PlacementGroup;

                    // The core group is built from the source group before parsing, then attached
                    // to the export group afterwards.
                    TorveLin.Core_PlacementGroup coreGroup = Dranonor.CombineManager.Instance.InitCorePlacementGroup(uGroup);
                    exGroup.Parse(uBuilding.groupList[i]);

                    exGroup.CoreGroup = coreGroup;

                    groups.Add(exGroup);
                }
			}

			public override void SaveJson(JsonWriter jsonWriter)
			{
				base.SaveJson (jsonWriter);

				jsonWriter.WritePropertyName("position");
                // Local position, relative to the building's parent, written as a JSON array.
                Dranonor.StringConverter.ToJsonArray(jsonWriter, baseObject.transform.localPosition);

				if(plans.Count > 0 )
				{
					jsonWriter.WritePropertyName ("plans");
					jsonWriter.WriteArrayStart();
					for( int i=0 ;i<plans.Count;i++)
					{
						FloorPlan plan = plans[i];
						// Children write only properties, so each one is wrapped in its own object
						// here.
						jsonWriter.WriteObjectStart();
						plan.SaveJson(jsonWriter);
						jsonWriter.WriteObjectEnd();
					}
					jsonWriter.WriteArrayEnd();
				}

				if (facades.Count > 0)
				{
					jsonWriter.WritePropertyName ("facades");
					jsonWriter.WriteArrayStart();
					for( int i=0 ;i<facades.Count;i++)
					{
						Facade facade = facades[i];
						jsonWriter.WriteObjectStart();
						facade.SaveJson(jsonWriter);
						jsonWriter.WriteObjectEnd();
					}
					jsonWriter.WriteArrayEnd();
				}

                if(groups.Count > 0 )
                {
                    // Groups are written as an object keyed by group ID rather than as an array,
                    // so each group's ID serves as a property name.
                    jsonWriter.WritePropertyName("facadegroups");
                    jsonWriter.WriteObjectStart();
                    for(int i=0 ;i<groups.Count ;i++)
                    {
                        PlacementGroup group = groups[i];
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
}
