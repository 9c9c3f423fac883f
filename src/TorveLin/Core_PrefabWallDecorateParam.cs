/*
 * Carries a prefab wall's bundle, prefab and height and thickness ratios; Height starts at -1,
 * meaning unset.
 */
using UnityEngine;

namespace TorveLin
{
	public class Core_PrefabWallDecorateParam:WallDecorateParam
	{
		public GameObject BundlePrefab;
		public float HeightRatio;
		public float ThickRatio;
		public Vector3 BundleSize;
		public string BundleID;
		public Core_PrefabWallDecorateParam(){
			Height = -1;
		}

	}
}
