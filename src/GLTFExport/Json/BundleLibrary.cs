using System.Collections.Generic;
using Dranonor;

namespace GLTFExport.Json
{
    /// <summary>
    /// Lazily created singleton that maps the saved scene's bundle indices to bundle objects and
    /// numbers the models the export writes. A model's save index is its position in the order of
    /// first use and never changes once given.
    /// </summary>
    public class BundleLibrary
    {
        private static BundleLibrary _instance;

        private List<string> saveModelIdList = new List<string>();

        public static BundleLibrary Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BundleLibrary();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The index is a slot in the scene's used-bundle table, as "bIdx" stores it.
        /// </summary>
        public BundleObj GetBundleObjByLoadIndex(int loadIndex)
        {
            string bundleId = SceneLoader.Instance.GetBundleIdByUsedIndex(loadIndex);
            string version = SceneLoader.Instance.GetBundleVersionByUsedIndex(loadIndex);
            return Dranonor.BundleLibrary.Instance.FindOrCreateBundleObj(bundleId, BundleType.Placement, version);
        }

        /// <summary>
        /// A bundle seen before keeps its index; a new one is appended, so the third new bundle
        /// gets 2. A missing bundle gives -1.
        /// </summary>
        public int GetSaveModelIndex(BundleObj bundleObj)
        {
            if (bundleObj == null)
            {
                return -1;
            }
            int index = saveModelIdList.IndexOf(bundleObj.id);
            if (index < 0)
            {
                saveModelIdList.Add(bundleObj.id);
                index = saveModelIdList.Count - 1;
            }
            return index;
        }
    }
}
