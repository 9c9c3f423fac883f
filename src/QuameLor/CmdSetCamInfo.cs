/*
 * Command that gives each Placement, FloorPlan or Building found a two-vector camera info array
 * read from JSON. Other object types and null entries are skipped.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Dranonor;

namespace QuameLor
{
	public class CmdSetCamInfo : ObjectCommand
	{
		public static string CmdName = "CmdSetCamInfo";

		/// <summary>
		/// Set only when FromJson reads a two-element "camInfo" array. Execute does nothing
		/// otherwise.
		/// </summary>
		private bool valid;

		private Vector3[] camInfo = new Vector3[2];

		public CmdSetCamInfo()
		{
		}

		public override void Execute()
		{
			if (!valid)
			{
				return;
			}
			List<BaseObject> list = FindObjects();
			int i = 0;
			for (int count = list.Count; i < count; i++)
			{
				if (list[i] == null)
				{
					continue;
				}
				if (list[i] is Placement)
				{
					Placement placement = list[i] as Placement;
					// Every object receives the same array instance, not a copy.
					placement.CamInfo = camInfo;
				}
				else if (list[i] is FloorPlan)
				{
					FloorPlan floorPlan = list[i] as FloorPlan;
					floorPlan.CamInfo = camInfo;
				}
				else if (list[i] is Building)
				{
					Building building = list[i] as Building;
					building.CamInfo = camInfo;
				}
			}
		}

		public override void UnExecute()
		{
		}

		public override void FromJson(JsonData jsonData)
		{
			base.FromJson(jsonData);
			// Reset first, so a later FromJson with a bad or missing "camInfo" turns the command
			// off.
			valid = false;
			if (jsonData.ContainsKey("camInfo"))
			{
				JsonData jsonData2 = jsonData["camInfo"];
				if (jsonData2.IsArray && jsonData2.Count == 2)
				{
					camInfo[0] = StringConverter.ParseVector3(jsonData2[0].ToString());
					camInfo[1] = StringConverter.ParseVector3(jsonData2[1].ToString());
					valid = true;
				}
			}
		}
	}
}
