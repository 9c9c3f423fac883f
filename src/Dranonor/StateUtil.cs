using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Shared work of the editing states: picking on the floor under the mouse, snapping to walls,
    /// corners and corner alignments with their highlights and guides, the wall length labels, the
    /// distance readout from a point on a wall to its two ends, and the cancel gesture (Escape, or a
    /// right click that did not drag the camera) that leads back to SelectState. A state calls
    /// InitRegisterEvent when it starts and ClearRegisterEvent when it stops.
    /// </summary>
    public static class StateUtil
    {
        /// <summary>
        /// A corner aligns the picked point when the point's x (or z) is this close to the
        /// corner's.
        /// </summary>
        public const float AlignDistance = 0.2f;

        private static Wall adsorbWall;
        private static WallCorner adsorbWallCorner;

        private static int registerCount = 0;
        private static ObjectManager registeredManager;

        private static Vector3 lastPickedPos = Vector3.zero;

        private static GameObject distanceRoot;
        private static TextMesh[] distanceTexts;
        private static LineRenderer[] distanceLines;

        #region Events
        /// <summary>
        /// Hooks the object manager so that a wall or corner highlighted here and then destroyed
        /// is forgotten. Calls nest; the last ClearRegisterEvent unhooks.
        /// </summary>
        public static void InitRegisterEvent()
        {
            registerCount++;
            ObjectManager om = ObjectManager.Instance;
            if (om != null && registeredManager != om)
            {
                if (registeredManager != null)
                {
                    registeredManager.OnDestroyObject -= OnDestroyObject;
                }
                om.OnDestroyObject += OnDestroyObject;
                registeredManager = om;
            }
        }

        public static void ClearRegisterEvent()
        {
            if (registerCount > 0)
            {
                registerCount--;
            }
            if (registerCount == 0 && registeredManager != null)
            {
                registeredManager.OnDestroyObject -= OnDestroyObject;
                registeredManager = null;
            }
        }

        private static void OnDestroyObject(BaseObject obj)
        {
            if (obj == null)
            {
                return;
            }
            if (adsorbWall == obj)
            {
                adsorbWall = null;
            }
            if (adsorbWallCorner == obj)
            {
                adsorbWallCorner = null;
            }
        }

        /// <summary>
        /// Handler for Switch3DPanel.OnChanged of the wall drawing states: the length labels follow
        /// the wall label setting and are placed again for the new view.
        /// </summary>
        public static void Change3DDelegateAboutWall(bool is3D)
        {
            ShowWallLengthText(Wall.EnableAllLengthText);
            UpdateWallsTextPos();
        }
        #endregion

        #region Pick
        /// <summary>
        /// Picks under the mouse. PickedOrgPos is where the mouse ray meets the horizontal plane of
        /// plan (height 0 without a plan) and PickedPos starts as that point; a ray that misses the
        /// plane keeps the last point. The scene object the ray hits, if any, gives PickedObj (as
        /// the current level would pick it), the hit object and the surface normal; otherwise the
        /// normal is up.
        /// </summary>
        public static void UpdatePickPos(FloorPlan plan, out PickedInfo info)
        {
            info = new PickedInfo();
            info.PickedNormal = Vector3.up;

            Camera camera = Camera.main;
            if (camera == null)
            {
                info.PickedPos = lastPickedPos;
                info.PickedOrgPos = lastPickedPos;
                return;
            }

            Ray ray = camera.ScreenPointToRay(Input.mousePosition);
            float height = plan != null ? plan.transform.position.y : 0f;
            Plane plane = new Plane(Vector3.up, new Vector3(0f, height, 0f));
            float enter;
            if (plane.Raycast(ray, out enter))
            {
                lastPickedPos = ray.GetPoint(enter);
            }
            info.PickedOrgPos = lastPickedPos;
            info.PickedPos = lastPickedPos;

            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, Mathf.Infinity))
            {
                info.HitedGameObj = hit.collider != null ? hit.collider.gameObject : null;
                info.PickedNormal = hit.normal;
                BaseObject picked = QueryPickObj(hit.transform);
                info.PickedObj = picked;
                info.PickedGameObj = picked != null ? picked.gameObject : info.HitedGameObj;
            }
        }

        /// <summary>
        /// The object the current level makes of a hit, or the first pickable object above it.
        /// </summary>
        private static BaseObject QueryPickObj(Transform trans)
        {
            if (trans == null)
            {
                return null;
            }
            if (LevelManager.Instance != null && LevelManager.Instance.CurObjLevel != null)
            {
                return LevelManager.Instance.CurObjLevel.QueryPickObj(trans);
            }
            while (trans != null)
            {
                BaseObject obj = trans.GetComponent<BaseObject>();
                if (obj != null && obj.PickEnabled)
                {
                    return obj;
                }
                trans = trans.parent;
            }
            return null;
        }
        #endregion

        #region Adsorb
        public static Wall GetAdsorbWall(Vector3 pos)
        {
            return AdsorbManager_Ex.GetAdsorbObj<Wall>(pos, adsorbWall);
        }

        public static WallCorner GetAdsorbWallCorner(Vector3 pos)
        {
            return AdsorbManager_Ex.GetAdsorbObj<WallCorner>(pos, adsorbWallCorner);
        }

        /// <summary>
        /// Highlights the wall the point snaps to and drops the highlight of the one before. A
        /// wall the selector holds keeps its selection.
        /// </summary>
        public static void ProcessAdsorbWall(Wall wall, FloorPlan plan)
        {
            if (wall == null)
            {
                ResetAdsorbWall();
                return;
            }
            if (wall == adsorbWall)
            {
                return;
            }
            ResetAdsorbWall();
            if (Selector.Instance == null || !Selector.Instance.IsSelected(wall))
            {
                wall.OnSelect();
            }
            adsorbWall = wall;
        }

        public static void ResetAdsorbWall()
        {
            if (adsorbWall != null)
            {
                if (Selector.Instance == null || !Selector.Instance.IsSelected(adsorbWall))
                {
                    adsorbWall.OnDeselect();
                }
            }
            adsorbWall = null;
        }

        public static void ProcessAdsorbWallCorner(WallCorner corner, FloorPlan plan)
        {
            if (corner == null)
            {
                ResetAdsorbWallCorner();
                return;
            }
            if (corner == adsorbWallCorner)
            {
                return;
            }
            ResetAdsorbWallCorner();
            if (Selector.Instance == null || !Selector.Instance.IsSelected(corner))
            {
                corner.OnSelect();
            }
            adsorbWallCorner = corner;
        }

        public static void ResetAdsorbWallCorner()
        {
            if (adsorbWallCorner != null)
            {
                if (Selector.Instance == null || !Selector.Instance.IsSelected(adsorbWallCorner))
                {
                    adsorbWallCorner.OnDeselect();
                }
            }
            adsorbWallCorner = null;
        }
        #endregion

        #region Align
        /// <summary>
        /// Moves pos onto the x and onto the z of the nearest corners of the current floor that are
        /// within AlignDistance on that axis, and shows a guide from each such corner to the
        /// result. Guides of an axis that does not align are hidden.
        /// </summary>
        public static void UpdateAlign(ref Vector3 pos)
        {
            FloorPlan plan = FloorPlan.current;
            WallCorner cornerX = null;
            WallCorner cornerZ = null;
            if (plan != null)
            {
                float bestX = AlignDistance;
                float bestZ = AlignDistance;
                for (int i = 0; i < plan.cornerList.Count; i++)
                {
                    WallCorner c = plan.cornerList[i];
                    if (c == null || !c.PickEnabled || !c.IsShown)
                    {
                        continue;
                    }
                    Vector3 cp = c.Position;
                    float dx = Mathf.Abs(cp.x - pos.x);
                    float dz = Mathf.Abs(cp.z - pos.z);
                    if (dx <= bestX)
                    {
                        bestX = dx;
                        cornerX = c;
                    }
                    if (dz <= bestZ)
                    {
                        bestZ = dz;
                        cornerZ = c;
                    }
                }
            }

            if (cornerX != null)
            {
                pos.x = cornerX.Position.x;
            }
            if (cornerZ != null)
            {
                pos.z = cornerZ.Position.z;
            }

            AlignLine guide = AlignLine.Instance;
            if (guide == null)
            {
                return;
            }
            if (cornerX != null)
            {
                guide.ShowX(cornerX.Position, new Vector3(pos.x, cornerX.Position.y, pos.z));
            }
            else
            {
                guide.HideX();
            }
            if (cornerZ != null)
            {
                guide.ShowZ(cornerZ.Position, new Vector3(pos.x, cornerZ.Position.y, pos.z));
            }
            else
            {
                guide.HideZ();
            }
        }

        public static void ClearAlign()
        {
            if (AlignLine.Instance != null)
            {
                AlignLine.Instance.HideX();
                AlignLine.Instance.HideZ();
            }
        }
        #endregion

        #region Wall length text
        public static void ShowWallLengthText(bool show)
        {
            FloorPlan plan = FloorPlan.current;
            if (plan == null)
            {
                return;
            }
            for (int i = 0; i < plan.wallList.Count; i++)
            {
                if (plan.wallList[i] != null)
                {
                    plan.wallList[i].ShowWallLengthTxt(show);
                }
            }
        }

        public static void UpdateWallsTextPos()
        {
            FloorPlan plan = FloorPlan.current;
            if (plan == null)
            {
                return;
            }
            for (int i = 0; i < plan.wallList.Count; i++)
            {
                if (plan.wallList[i] != null)
                {
                    plan.wallList[i].UpdateLenTextPos();
                }
            }
        }
        #endregion

        #region Distance to corner
        /// <summary>
        /// Makes the two readouts (a line and a label each) hidden until ShowDistanceToCorner.
        /// </summary>
        public static void InitDistanceToCorner()
        {
            ClearDistanceToCorner();
            distanceRoot = new GameObject("DistanceToCorner");
            distanceTexts = new TextMesh[2];
            distanceLines = new LineRenderer[2];
            for (int i = 0; i < 2; i++)
            {
                GameObject lineObj = new GameObject("Line" + i);
                lineObj.transform.parent = distanceRoot.transform;
                LineRenderer line = lineObj.AddComponent<LineRenderer>();
                line.useWorldSpace = true;
                line.positionCount = 2;
                line.startWidth = 0.02f;
                line.endWidth = 0.02f;
                distanceLines[i] = line;

                GameObject textObj = new GameObject("Text" + i);
                textObj.transform.parent = distanceRoot.transform;
                TextMesh text = textObj.AddComponent<TextMesh>();
                text.text = string.Empty;
                text.anchor = TextAnchor.MiddleCenter;
                text.characterSize = 0.1f;
                distanceTexts[i] = text;
            }
            distanceRoot.SetActive(false);
        }

        public static void ShowDistanceToCorner(bool show)
        {
            if (distanceRoot != null && distanceRoot.activeSelf != show)
            {
                distanceRoot.SetActive(show);
            }
        }

        /// <summary>
        /// Measures from the point's projection on the wall to each end of the wall, for example
        /// 1.25m and 2.75m on a 4 m wall, each drawn along the wall with its length at the middle.
        /// </summary>
        public static void UpdateDistanceToCorner(Vector3 pos, Wall wall)
        {
            if (distanceRoot == null || wall == null || wall.StartCorner == null || wall.EndCorner == null)
            {
                return;
            }
            Vector3 onWall = wall.Project(pos);
            Vector3[] ends = new Vector3[] { wall.StartCorner.Position, wall.EndCorner.Position };
            for (int i = 0; i < 2; i++)
            {
                Vector3 end = ends[i];
                end.y = onWall.y;
                distanceLines[i].SetPosition(0, onWall);
                distanceLines[i].SetPosition(1, end);
                float d = Vector3.Distance(onWall, end);
                distanceTexts[i].text = d.ToString("F2") + "m";
                distanceTexts[i].transform.position = (onWall + end) * 0.5f + Vector3.up * 0.1f;
                if (Camera.main != null)
                {
                    distanceTexts[i].transform.rotation = Camera.main.transform.rotation;
                }
            }
        }

        public static void ClearDistanceToCorner()
        {
            if (distanceRoot != null)
            {
                Object.Destroy(distanceRoot);
            }
            distanceRoot = null;
            distanceTexts = null;
            distanceLines = null;
        }
        #endregion

        #region Cancel
        /// <summary>
        /// True in the frame Escape is released, or the right button is released without having
        /// dragged the camera.
        /// </summary>
        public static bool ShouldCancel()
        {
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                return true;
            }
            if (Input.GetMouseButtonUp(1))
            {
                return OrbitCamera.Instance == null || !OrbitCamera.Instance.isControlling;
            }
            return false;
        }

        /// <summary>
        /// On the cancel gesture, drops the snapping feedback and changes to SelectState (to
        /// PreviewState where there is no SelectState), and returns true.
        /// </summary>
        public static bool CheckReturnSelectState()
        {
            if (!ShouldCancel())
            {
                return false;
            }
            ClearAlign();
            ResetAdsorbWall();
            ResetAdsorbWallCorner();

            StateManager sm = StateManager.Instance;
            if (sm != null)
            {
                string stateName = sm.GetState(typeof(SelectState).Name) != null ? typeof(SelectState).Name : "PreviewState";
                sm.ChangeState(stateName);
            }
            return true;
        }
        #endregion
    }
}
