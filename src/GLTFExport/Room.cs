using UnityEngine;
using LitJson;

namespace GLTFExport
{
	namespace All
	{
		/// <summary>
		/// Export record for a room, adding nothing to BaseObject; its floor, ceiling and roof go out as merged meshes.
		/// </summary>
		public class Room : BaseObject
		{

		}
	}


}
