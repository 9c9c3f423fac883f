/*
 * Loads the waypoint and preview prefabs from Resources in Awake and keeps a list of waypoints
 * that can be shown or hidden together and checked for name clashes. The default name "WayPoint"
 * is exempt from the clash check.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dranonor
{
    public class WayPointManager : MonoBehaviour
    {
        public static WayPointManager Instance { get; private set; }

        public GameObject wayPointPrefab;
        public GameObject wayPointPreviewPrefab;

        public List<WayPoint> wayPoints = new List<WayPoint>();

        private string defName = "WayPoint";
        public string DefWayPointName
        {
            get{ return defName; }
        }

        void Awake()
        {
            Instance = this;
            wayPointPrefab = Resources.Load<GameObject>("Prefabs/WayPoint");
            wayPointPreviewPrefab = Resources.Load<GameObject>("Prefabs/WayPoint_Preview");
            if (wayPointPrefab == null)
                Debug.LogError("WayPointPrefab is null. ");
            if (wayPointPreviewPrefab == null)
                Debug.LogError("WayPointPreviewPrefab is null. ");
        }

        /// <summary>
        /// Hiding only deactivates the waypoints; the edge-render reset and the layer assignment
        /// run each time they are shown.
        /// </summary>
        public void ShowWayPoint(bool show)
        {
            for (int i = 0; i < wayPoints.Count; i++)
			{
                wayPoints[i].gameObject.SetActive(show);
                if (show)
                {
                    wayPoints[i].ResetEdgeRender(1);
                    ObjectUtil.SetLayerRecursively(wayPoints[i].gameObject, "WayPoint");
                }        
			}
        }

        /// <summary>
        /// Returns true when a listed waypoint already uses newName. The default name never counts
        /// as a clash, whether it is the name passed in or an existing waypoint's name. The list
        /// can include the waypoint being renamed, so passing its current name returns true.
        /// </summary>
        public bool CheckSameName(string newName)
        {
            if (newName == defName)
                return false;

            for (int i = 0; i < wayPoints.Count; i++)
            {
                if (wayPoints[i].name != defName && wayPoints[i].name == newName)
                    return true;
            }
            return false;
        }
    }
}
