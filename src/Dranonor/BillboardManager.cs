/*
 * Keeps one yellow marker for each listed object as a child of this component, and each
 * PopupBillboard call first destroys the markers of the previous call. The static Instance is set
 * by the last manager to wake. A manager clears it on destroy only while it is still that
 * instance, and takes its markers down with it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Pops a camera-facing marker (Billboard) above each object of a list, such as the search
    /// results, replacing the markers of the previous list.
    /// </summary>
    public class BillboardManager : MonoBehaviour
    {
        public static BillboardManager Instance { get; private set; }

        /// <summary>
        /// Height of the marker's centre above the top of the object's bounds.
        /// </summary>
        private const float Lift = 1.5f;
        private static readonly Vector2 MarkerSize = new Vector2(1f, 1f);

        /// <summary>
        /// Holds the markers of the last PopupBillboard call, so Clear can destroy exactly those.
        /// </summary>
        private List<Billboard> billboards = new List<Billboard>();

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            Clear();
            // Checked so that a manager being destroyed does not drop a newer manager's
            // registration.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void PopupBillboard(List<BaseObject> objs)
        {
            Clear();
            if (objs == null)
            {
                return;
            }
            for (int i = 0; i < objs.Count; i++)
            {
                BaseObject obj = objs[i];
                if (obj == null)
                {
                    continue;
                }
                Bounds bounds = ObjectUtil.CalculateBounds(obj.gameObject);
                // Zero-size bounds place the marker Lift above the pivot. Otherwise it sits above
                // the top centre: with center (2,1,3) and max.y 2 the marker lands at (2,3.5,3).
                Vector3 pos = bounds.size == Vector3.zero ? obj.transform.position : bounds.center;
                pos.y = (bounds.size == Vector3.zero ? pos.y : bounds.max.y) + Lift;

                GameObject go = new GameObject("Billboard_" + obj.ID);
                go.transform.parent = transform;
                go.transform.position = pos;
                Billboard billboard = go.AddComponent<Billboard>();
                billboard.Size = MarkerSize;
                billboard.Color = Color.yellow;
                billboard.Build();
                billboards.Add(billboard);
            }
        }

        public void Clear()
        {
            for (int i = 0; i < billboards.Count; i++)
            {
                // A marker destroyed elsewhere compares equal to null and is skipped.
                if (billboards[i] != null)
                {
                    Destroy(billboards[i].gameObject);
                }
            }
            billboards.Clear();
        }
    }
}
