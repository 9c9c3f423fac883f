using UnityEngine;
using LitJson;

namespace GLTFExport
{
	namespace All
	{
		/// <summary>
		/// Export record for the scene's world, adding nothing to BaseObject.
		/// </summary>
		public class World : BaseObject
		{

		}
	}


}
