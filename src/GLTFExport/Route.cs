using UnityEngine;
using LitJson;

namespace GLTFExport
{
	namespace All
	{
		/// <summary>
		/// Export record for a route, adding nothing to BaseObject.
		/// </summary>
		public class Route : BaseObject
		{

		}
	}


}
