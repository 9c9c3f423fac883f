/*
 * Lazily created singleton that other code fills with lookup delegates. Through them it gives
 * bundle materials, sizes and prefabs by bundle ID, and converts between bundle IDs and used
 * indices. Each delegate field stays null until assigned, so calling it earlier throws
 * NullReferenceException.
 */
using UnityEngine;

namespace TorveLin
{
    public class BundleLibrary
    {
        private static BundleLibrary instance = null; 

        public static BundleLibrary Instance
        {
            get
            {
                if (instance == null) {
                    instance = new BundleLibrary();
                }
                return instance;
            }
        }

        public delegate string GetBundleIdByUsedIndexDelegate(int idx);
        public GetBundleWallMatDelegate GetBundleWallMat;
        public delegate Material GetBundleWallMatDelegate(string bundleID);

        public GetBundleMatDelegate GetBundleMat;
        public delegate Material GetBundleMatDelegate(string bundleID);


        public GetBundleSizeDelegate GetBundleSize;
        public delegate Vector3 GetBundleSizeDelegate(string bundleID);

        public GetBundlePrefabDelegate GetBundlePrefab;
        public delegate GameObject GetBundlePrefabDelegate(string bundleID);

        public GetBundleIdByUsedIndexDelegate GetBundleIdByUsedIndex;

        public  GetUsedIndexByBundleIdDelegate GetUsedIndexByBundleId;
        public delegate int GetUsedIndexByBundleIdDelegate(string  bundleID);
    }
}
