/*
 * Facade export object whose Parse adds nothing and defers entirely to Placement's parsing.
 */
using UnityEngine;
using LitJson;
using GLTFExport.Split;

namespace GLTFExport
{
	namespace All
	{
		public class Facade : Placement
		{
			private Dranonor.Facade uFacade;

            public override void Parse(Dranonor.BaseObject uBaseObj)
			{
				base.Parse (uBaseObj);
			}
		}
	}


}
