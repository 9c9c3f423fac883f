/*
 * Test harness that loads bundle models on a button press. For each bundle of Placement type in
 * the bundle library, it creates a Placement on the current floor plan at a random spot. A batched
 * variant works through the same list in windows of 100 per call, keeping its place in startIdx,
 * and logs whether the end was reached.
 */
using UnityEngine;

//公司内测试框架, 加载所有模型和预设, 随机生成起来
namespace Dranonor
{
    public class CheckBundle : MonoBehaviour
    {
        public string hostUrl = string.Empty;
        public string jsonUrl = string.Empty;

        void Start()
        {
        }

        private void OnDestroy()
        {
        }

        void OnGUI()
        {
            if (GUI.Button(new Rect(100, 100, 200, 40), "加载测试所有的模型格式"))
            {
                CheckAllBundles();
            }
        }

        /// <summary>
        /// Each placement gets a fresh id from ObjectManager and an identity rotation. Only x and z
        /// are drawn from [-100, 100], so every object sits at y = 0.
        /// </summary>
        void CheckAllBundles()
        {
            for (int i = 0; i < BundleLibrary.Instance.BundleList.Count; ++i)
            {
                var b = BundleLibrary.Instance.BundleList[i];
                if (b.type == BundleType.Placement)
                {
                    string id = ObjectManager.Instance.GenObjectID();
                    var placement = ObjectManager.Instance.CreateObject<Placement>(id, FloorPlan.current);
                    Vector3 role_pos = Vector3.zero;
                    role_pos.x = Random.Range(-100f, 100f);
                    role_pos.z = Random.Range(-100f, 100f);
                    Quaternion role_quat = Quaternion.identity;
                    placement.BuildParam("placement", b.id, role_pos, role_quat);
                }
            }
        }
        /// <summary>
        /// First index of the next batch. It is advanced before the loop runs, so each call covers
        /// indices startIdx to startIdx + 99.
        /// </summary>
        int startIdx = 0;
        void CheckAllBundles2()
        {
            int i = startIdx;
            startIdx += 100;
            for (; i < BundleLibrary.Instance.BundleList.Count && i < startIdx; ++i)
            {
                var b = BundleLibrary.Instance.BundleList[i];
                if (b.type == BundleType.Placement)
                {
                    string id = ObjectManager.Instance.GenObjectID();
                    var placement = ObjectManager.Instance.CreateObject<Placement>(id, FloorPlan.current);
                    Vector3 role_pos = Vector3.zero;
                    role_pos.x = Random.Range(-100f, 100f);
                    role_pos.z = Random.Range(-100f, 100f);
                    Quaternion role_quat = Quaternion.identity;
                    placement.BuildParam("placement", b.id, role_pos, role_quat);
                }
            }
            // With 250 bundles, the first two calls log steps 100 and 200. The third call starts
            // at 200, stops at 250 and logs LoadAll.
            if (i >= BundleLibrary.Instance.BundleList.Count)
            {
                Debug.Log("LoadAll !");
            }
            else
            {
                Debug.Log(" Load Step "+ i);
            }
        }

        
    }
}
