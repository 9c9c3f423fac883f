/*
 * Applies a two-vector camera info array to the objects that ObjectCommand resolves, and this
 * command is only configured through JSON. FromJson sets valid only when camInfo is an array of
 * exactly two entries, and Execute does nothing until then. Only Placement, FloorPlan and Building
 * targets receive the array, and UnExecute changes nothing.
 */
using LitJson;
using UnityEngine;
using System.Collections.Generic;


namespace Dranonor
{
	public class CmdSetCamInfo : ObjectCommand
	{
        public static string CmdName = "CmdSetCamInfo"; //类名

        // input data
		bool	valid = false;
		/// <summary>
		/// The one array is handed to every target in Execute, and FromJson writes its two elements
		/// in place.
		/// </summary>
		Vector3[] camInfo = new Vector3[2];

		public CmdSetCamInfo()
		{
		}


        public override void Execute()
        {
			if (!this.valid)
			{
				return;
			}

			List<BaseObject> boList = this.FindObjects();
			for (int i = 0; i < boList.Count; i++)
			{
				// Null entries and objects of other types are passed over. The type checks run in
				// order and the first match wins.
				if (boList[i] != null)
					{	if (boList[i] is Placement)
						{
							Placement bo = boList[i] as Placement;
							bo.CamInfo = camInfo;
						}
						else if (boList[i] is FloorPlan)
						{
							FloorPlan bo = boList[i] as FloorPlan;
							bo.CamInfo = camInfo;
						}
						else if (boList[i] is Building)
						{
							Building bo = boList[i] as Building;
							bo.CamInfo = camInfo;
						}
					}
			}		
        }

        public override void UnExecute()
        {
        }

        public override void FromJson(JsonData jsonData)      //反序列化
        {
            base.FromJson(jsonData);

			this.valid = false;
			if (jsonData.ContainsKey("camInfo"))
			{
				JsonData ja = jsonData["camInfo"];
				if (ja.IsArray && ja.Count == 2)
				{
					camInfo[0] = StringConverter.ParseVector3(ja[0].ToString());
					camInfo[1] = StringConverter.ParseVector3(ja[1].ToString());
					this.valid = true;
				}
			}
		}
	}
}
