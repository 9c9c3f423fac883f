/*
 * Command that points every Placement among the objects found by FindObjects at the bundle whose
 * id was read from JSON, then rebuilds each one's prefab object. Objects that aren't Placements
 * are skipped.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Dranonor;

namespace QuameLor
{
	public class CmdChangePlacementBundle : ObjectCommand
	{
		/// <summary>
		/// Set only by FromJson from the "bundleId" key, and stays null if that key is absent.
		/// </summary>
		private string bundleId;

		public CmdChangePlacementBundle()
		{
		}

		public override void Execute()
		{
			List<BaseObject> list = FindObjects();
			BundleObj bundleObj = BundleLibrary.Instance.FindBundleObj(bundleId);
			// An unknown id is logged, and the placements keep their bundle.
			if (bundleObj == null)
			{
				Debug.LogError("Bundle Id " + bundleId + " not found");
				return;
			}
			for (int i = 0; i < list.Count; i++)
			{
				Placement placement = list[i] as Placement;
				if (!(placement == null))
				{
					placement.BundleObj = bundleObj;
					// Runs after the new bundle is assigned, so the prefab is rebuilt from that
					// bundle.
					placement.SetupPrefabObject();
				}
			}
		}

		public override void UnExecute()
		{
		}

		public override string ToJson()
		{
			JsonWriter jsonWriter = new JsonWriter();
			jsonWriter.WriteObjectStart();
			jsonWriter.WriteObjectEnd();
			return jsonWriter.ToString();
		}

		public override void FromJson(JsonData jsonData)
		{
			base.FromJson(jsonData);
			if (jsonData.ContainsKey("bundleId"))
			{
				bundleId = jsonData["bundleId"].ToString();
			}
		}
	}
}
