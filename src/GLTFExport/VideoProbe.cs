using UnityEngine;
using LitJson;
using GLTFExport.Split;

namespace GLTFExport
{
	namespace All
	{
		/// <summary>
		/// Export record for a video probe. It saves like Placement, and the floor plan lists it under "videoprobes".
		/// </summary>
		public class VideoProbe : Placement
		{

		}
	}


}
