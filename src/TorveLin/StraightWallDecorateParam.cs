/*
 * Holds straight-wall settings: left, right and edge bundle IDs, a top offset and two UV
 * multipliers defaulting to 1.
 */
using UnityEngine;

namespace TorveLin
{
	public class StraightWallDecorateParam:WallDecorateParam
	{
		public string LeftBundleID;
		public string RightBundleID;
		public string EdgeBundleID;
		public Vector3 TopOffSet;
		public float[] UVMultiple = new float[2 ]{1,1};

	}
}
