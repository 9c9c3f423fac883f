/*
 * Represents one building in a Unity scene. It owns its floor plans, its facades and its placement
 * groups, each under its own child container. It builds them in order, shows or hides them
 * together, and computes combined bounds for them. Until real walls exist, a translucent
 * placeholder box sized by Volume stands in for the building. Plans are ordered and stacked by
 * their Offset, so most floor queries compare Offset values. Selection, visibility and rotation
 * calls are passed on to every child list. Plan lists are also exposed to the Jurassic JavaScript
 * engine.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dranonor
{
    public class Building : BaseObject
    {
        /// <summary>
        /// Starting size of every new building's placeholder box, in width, height and depth;
        /// volume is initialised from it.
        /// </summary>
        public static Vector3 DefaultVolume = new Vector3(60, 30, 40);
        public static Building current = null;
        public Transform planRoot;
        public List<FloorPlan> planList = new List<FloorPlan>();

        public Transform facadeRoot;
        public List<Facade> facadeList = new List<Facade>();

        public List<PlacementGroup> groupList = new List<PlacementGroup>();

        public bool StructShow;

        public override string Cls
        {
            get
            {
                return "Building";
            }
        }
        public override int ClsID { get { return ObjectFactory.CLSID_BUILDING; } }
        public override string TagString
        {
            get
            {
                return "Building";
            }
        }
        /// <summary>
        /// True when the building has at least one facade or placement group; Build, Show, OnSelect
        /// and OnDeselect use this to choose between the facade view and the structure view.
        /// </summary>
        public bool FacadeShow
        {
            get
            {
                return facadeList.Count > 0 || groupList.Count > 0;
            }
        }

        /// <summary>
        /// Combined structure and facade box written by CalBounds; it falls back to the Volume box
        /// when both are empty.
        /// </summary>
        private Bounds validBounds = new Bounds();
        public Bounds ValidBounds
        {
            get
            {
                return validBounds;
            }
            set
            {
                validBounds = value;
            }
        }

        private Bounds facadeBounds;
        public Bounds FacadeBounds
        {
            get { return facadeBounds; }
            set { facadeBounds = value; }
        }

        /// <summary>
        /// Box around every wall corner plus the height of the last plan; CalStructBounds leaves it
        /// unchanged while IsCombined is true.
        /// </summary>
        private Bounds structBounds;
        public Bounds StructBounds
        {
            get { return structBounds; }
            set { structBounds = value; }
        }

        private bool isCombined = false;
        public bool IsCombined
        {
            get { return isCombined; }
            set { isCombined = value; }
        }

        protected Vector3 pos;
        protected Quaternion rot;

        public float rotAngle = 0.0f;
        /// <summary>
        /// Defaults to Vertical; the four horizontal values of ExpandType name the ±X and ±Z
        /// directions.
        /// </summary>
        protected Building.ExpandType currentExpendType = ExpandType.Vertical;

        /// <summary>
        /// When true, Build reads the transform's current rotation back into rotAngle.
        /// </summary>
        protected bool calRotAngle = true;

        private GameObject body = null;

        public GameObject Body { get { return body; } }

        /// <summary>
        /// Cube child of body; its local scale equals volume, which GetSize returns, so GetSize
        /// needs SetupDumpBody to have run first.
        /// </summary>
        private GameObject dumpCube = null;

        protected Vector3 volume = DefaultVolume;
        /// <summary>
        /// Setting a new volume rebuilds the whole placeholder at once, including each plan's own
        /// placeholder.
        /// </summary>
        public Vector3 Volume
        {
            get { return volume; }
            set
            {
                volume = value;
                SetupDumpBody();
            }
        }
        
       
        /// <summary>
        /// The base building never reports itself as expanded; the expand and fold methods below
        /// are empty hooks for subclasses.
        /// </summary>
        public virtual bool IsExpanded
        {
            get
            {
                return false;
            }
        }

        public bool IsLoadedChildren = false;
        public bool IsBuildedChildren = false;
        public string lastChangePlanId;

        protected Vector3[] camInfo = null;
        public Vector3[] CamInfo
        {
            get { return camInfo; }
            set { camInfo = value; }
        }

        /// <summary>
        /// Returns true only when the "loadfromfile" property exists and parses as the boolean
        /// true. A missing property, "false" or an unparsable text all give false.
        /// </summary>
        public bool IsLoadFromFile
        {
            get
            {
                bool retVal = false;
                if (hasProperty("loadfromfile"))
                {
                    string prop = getProperty("loadfromfile");
                    bool val;
                    retVal = bool.TryParse(prop, out val);
                    if (val)
                    {
                        return retVal;
                    }
                    return false;
                }
                return retVal;
            }
        }

        //JS
        public Jurassic.Library.ArrayInstance plans
        {
            get
            {
                // Rebuilt on every read so it follows the current planList.
                plansJurArray = JSManager.Instance.engine.Array.Construct();
                // Element i of the array is planList[i].jsObject; the false argument means a
                // failed set does not throw.
                for (uint i = 0; i < planList.Count; i++)
                {
                    plansJurArray.SetPropertyValue(i, planList[(int)i].jsObject, false);
                }
                return plansJurArray;
            }
        }
        public Jurassic.Library.ArrayInstance facades
        {
            get
            {
                // Rebuilt on every read, like plans.
                facadesJurArray = JSManager.Instance.engine.Array.Construct();
                // Element i is facadeList[i].jsObject, in the same order as facadeList.
                for (uint i = 0; i < facadeList.Count; i++)
                {
                    facadesJurArray.SetPropertyValue(i, facadeList[(int)i].jsObject, false);
                }
                return facadesJurArray;
            }
        }
        private Jurassic.Library.ArrayInstance plansJurArray = null;
        private Jurassic.Library.ArrayInstance facadesJurArray = null;

        /// <summary>
        /// Creates the FloorPlans and Facades containers at the building's local origin before any
        /// other setup, so later code can parent children to them.
        /// </summary>
        private void Awake()
        {
            planRoot = new GameObject("FloorPlans").transform;
            planRoot.parent = transform;
            planRoot.localPosition = Vector3.zero;

            facadeRoot = new GameObject("Facades").transform;
            facadeRoot.parent = transform;
            facadeRoot.localPosition = Vector3.zero;
        }

        public virtual void ExpandPlans()
        {
        }

        public virtual void ExpandPlansWithoutAnim()
        {

        }

        public virtual void FoldingPlans()
        {
        }

        /// <summary>
        /// Hides every facade and group, then deactivates their container and removes each one from
        /// the Selector's candidates so it can no longer be picked.
        /// </summary>
        public void HideFacade()
        {
            for (int j = 0; j < facadeList.Count; j++)
            {
                facadeList[j].Show(false);
            }
            for (int j = 0; j < groupList.Count; j++)
            {
                groupList[j].Show(false);
            }
            facadeRoot.gameObject.SetActive(false);
            List<BaseObject> tempList = new List<BaseObject>();
            for (int j = 0; j < facadeList.Count; j++)
            {
                Selector.Instance.RemoveCandidate(facadeList[j]);
            }
            for (int j = 0; j < groupList.Count; j++)
            {
                Selector.Instance.RemoveCandidate(groupList[j]);
            }
        }

        /// <summary>
        /// Reverses HideFacade: it shows the facades and groups and registers all of them with the
        /// Selector in one AddCandidateList call.
        /// </summary>
        public void ShowFacade()
        {
            for (int j = 0; j < facadeList.Count; j++)
            {
                facadeList[j].Show(true);
            }
            for (int j = 0; j < groupList.Count; j++)
            {
                groupList[j].Show(true);
            }
            facadeRoot.gameObject.SetActive(true);

            List<BaseObject> tempList = new List<BaseObject>();
            for (int j = 0; j < facadeList.Count; j++)
            {
                tempList.Add(facadeList[j]);
            }
            for (int j = 0; j < groupList.Count; j++)
            {
                tempList.Add(groupList[j]);
            }
            Selector.Instance.AddCandidateList(tempList);
        }

        public Vector3 GetSize()
        {
            return dumpCube.transform.localScale;
        }
        /// <summary>
        /// Returns float.MinValue when there are no plans.
        /// </summary>
        public float GetHeightestOffset()
        {
            float retOffset = float.MinValue;
            for (int i = 0; i < planList.Count; i++)
            {
                FloorPlan temp = planList[i];
                if (temp.Offset > retOffset)
                {
                    retOffset = temp.Offset;
                }
            }
            return retOffset;
        }
        /// <summary>
        /// Returns null when planList is empty; on equal Offsets the earlier entry in the list
        /// wins, because the comparison is strict.
        /// </summary>
        public FloorPlan GetTopPlan()
        {
            FloorPlan retPlan = null;
            float retOffset = float.MinValue;
            for (int i = 0; i < planList.Count; i++)
            {
                FloorPlan temp = planList[i];
                if (temp.Offset > retOffset)
                {
                    retOffset = temp.Offset;
                    retPlan = temp;
                }
            }
            return retPlan;
        }
        /// <summary>
        /// Mirror of GetTopPlan: the lowest Offset wins, and it returns null when there are no
        /// plans.
        /// </summary>
        public FloorPlan GetBottomPlan()
        {
            FloorPlan retPlan = null;
            float retOffset = float.MaxValue;
            for (int i = 0; i < planList.Count; i++)
            {
                FloorPlan temp = planList[i];
                if (temp.Offset < retOffset)
                {
                    retOffset = temp.Offset;
                    retPlan = temp;
                }
            }
            return retPlan;
        }

        /// <summary>
        /// Returns a new list sorted by ascending Offset; planList itself is not reordered.
        /// </summary>
        public List<FloorPlan> GetSortedPlanList()
        {
            List<FloorPlan> tempPlanList = new List<FloorPlan>();


            for (int i = 0; i < planList.Count; i++)
            {
                FloorPlan temp = planList[i];
                tempPlanList.Add(temp);
            }
            tempPlanList.Sort((FloorPlan p1, FloorPlan p2) =>
            {
                return p1.Offset.CompareTo(p2.Offset);
            });

            return tempPlanList;
        }
        /// <summary>
        /// Replaces planList with a new sorted list, so any other code holding the old list object
        /// keeps the old order.
        /// </summary>
        public void SortedPlanList()
        {
            planList = GetSortedPlanList();
        }

        /// <summary>
        /// Stacks the plans in list order, starting at the building's world Y. Example: Y = 0 and
        /// heights 3 and 4 give offsets 0 and 3.
        /// </summary>
        public void RecalculateAllPlansOffset()
        {

            float startOffset = transform.position.y;
            for (int i = 0; i < planList.Count; i++)
            {
                FloorPlan temp = planList[i];
                temp.Offset = startOffset;
                startOffset += temp.Height;
            }
        }

        /// <summary>
        /// Moves the rotation from the building's transform into its children. The transform goes
        /// back to identity, and each corner, door or window, placement and group is rotated by
        /// rotAngle degrees about the up axis through the building's position.
        /// </summary>
        public void ApplyRotate()
        {
            for (int i = 0; i < planList.Count; i++)
            {
                FloorPlan plan = planList[i];
                for (int j = 0; j < plan.cornerList.Count; j++)
                {
                    WallCorner corner = plan.cornerList[j];
                }
            }
            transform.rotation = Quaternion.identity;
            Vector3 baseCenter = transform.position;

            for (int i = 0; i < planList.Count; i++)
            {
                FloorPlan plan = planList[i];
                for (int j = 0; j < plan.cornerList.Count; j++)
                {
                    WallCorner corner = plan.cornerList[j];
                    corner.transform.RotateAround(baseCenter, Vector3.up, rotAngle);
                    corner.Position = corner.Position;
                }
                for (int j = 0; j < plan.doorOrWindowList.Count; j++)
                {
                    DoorOrWindow dorw = plan.doorOrWindowList[j];
                    dorw.transform.RotateAround(baseCenter, Vector3.up, rotAngle);
                    dorw.Position = dorw.Position;
                }
                // Walks from the end, so the loop stays valid if destroying a room removes it from
                // roomList.
                for (int j = plan.roomList.Count - 1; j > -1; j--)
                {
                    Room room = plan.roomList[j];
                    ObjectManager.Instance.DestroyObject(room);
                }
                for (int j = 0; j < plan.placementList.Count; j++)
                {
                    Placement placement = plan.placementList[j];
                    placement.transform.RotateAround(baseCenter, Vector3.up, rotAngle);
                }
                for (int j = 0; j < plan.groupList.Count; j++)
                {
                    PlacementGroup group = plan.groupList[j];
                    group.transform.RotateAround(baseCenter, Vector3.up, rotAngle);
                }

                // Re-enables and shows every wall and the room container, then lets the plan
                // recompute its bounds around the moved corners.
                List<Wall> wallList = plan.wallList;
                for (int j = 0; j < wallList.Count; j++)
                {
                    wallList[j].EnableActive = true;
                    wallList[j].Show(true);
                }

                plan.roomRoot.gameObject.SetActive(true);
                plan.CalBounds();
            }
        }

        /// <summary>
        /// Rotates only the transform and stores the angle in rotAngle, which ApplyRotate later
        /// applies to the children.
        /// </summary>
        public void RotateY(float angle)
        {
            rotAngle = angle;
            transform.rotation = Quaternion.identity;
            transform.rotation = Quaternion.AngleAxis(angle, Vector3.up);
        }

        /// <summary>
        /// Finds the plan with the highest Offset strictly below the given plan's. Returns null
        /// when none is lower.
        /// </summary>
        public FloorPlan FindPrevPlan(FloorPlan plan)
        {
            float maxOffset = float.MinValue;
            FloorPlan retPlan = null;
            for (int i = 0; i < planList.Count; i++)
            {
                FloorPlan temp = planList[i];
                if (temp == plan)
                {
                    continue;
                }
                if (temp.Offset >= plan.Offset)
                {
                    continue;
                }
                if (temp.Offset > maxOffset)
                {
                    maxOffset = temp.Offset;
                    retPlan = temp;
                }
            }
            return retPlan;
        }

        /// <summary>
        /// Returns the first plan, in planList order, whose Offset is above the given plan's. This
        /// is the next plan up only when planList is sorted.
        /// </summary>
        public FloorPlan GetUpperPlan(FloorPlan plan)
        {
            FloorPlan retPlan = null;
            for (int i = 0; i < planList.Count; i++)
            {
                FloorPlan temp = planList[i];
                if (temp == plan)
                {
                    continue;
                }
                if (temp.Offset <= plan.Offset)
                {
                    continue;
                }
                retPlan = temp;
                break;
            }
            return retPlan;
        }

        /// <summary>
        /// Collects every plan above the given one, keeping planList order; returns an empty list
        /// when it is the top plan.
        /// </summary>
        public List<FloorPlan> GetAllUpperPlans(FloorPlan plan)
        {
            List<FloorPlan> retList = new List<FloorPlan>();
            for (int i = 0; i < planList.Count; i++)
            {
                FloorPlan temp = planList[i];
                if (temp == plan)
                {
                    continue;
                }
                if (temp.Offset <= plan.Offset)
                {
                    continue;
                }
                retList.Add(temp);
            }
            return retList;
        }

        /// <summary>
        /// Sorts planList in place first, then returns the entry just before the given plan.
        /// Example: with sorted offsets [0, 3, 6], the plan at 6 yields the plan at 3. The lowest
        /// plan yields null, and a plan not in the list yields the last plan.
        /// </summary>
        public FloorPlan GetLowerPlan(FloorPlan plan)
        {
            SortedPlanList();
            FloorPlan retPlan = null;
            for (int i = 0; i < planList.Count; i++)
            {
                FloorPlan temp = planList[i];
                if (temp == plan)
                {
                    break;
                }
                retPlan = temp;
            }
            return retPlan;
        }

        /// <summary>
        /// Merges the structure and facade boxes; an empty box, one of size zero, is ignored. If
        /// both are empty, it uses the Volume box standing on the building's origin. Example: the
        /// default volume (60, 30, 40) gives a center 15 above the origin.
        /// </summary>
        public void CalBounds()
        {
            CalStructBounds();
            CalFacadeBounds();

            Bounds tempBounds = new Bounds(structBounds.center, structBounds.size);
            if (structBounds.size == Vector3.zero)
            {
                tempBounds = facadeBounds;
            }
            else if (facadeBounds.size != Vector3.zero)
            {
                tempBounds.Encapsulate(facadeBounds);
            }
            if (tempBounds.size == Vector3.zero)
            {
                tempBounds.center = transform.position + new Vector3(0.0f, Volume.y * 0.5f, 0.0f);
                tempBounds.size = Volume;
            }

            ValidBounds = tempBounds;
        }

        /// <summary>
        /// Seeds the box at the first facade's position rather than the default origin, so (0,0,0)
        /// does not stretch the result. It stays empty when there are no facades.
        /// </summary>
        public void CalFacadeBounds()
        {
            Bounds facadeBoundsTemp = new Bounds();
            bool isFirst = true;
            if (facadeList.Count != 0)
            {
                for (int i = 0; i < facadeList.Count; i++)
                {
                    if (isFirst)
                    {
                        facadeBoundsTemp.center = facadeList[i].transform.position;
                        isFirst = false;
                        facadeBoundsTemp.Encapsulate(ObjectUtil.CalculateBounds(facadeList[i].transform));
                    }
                    else
                    {
                        facadeBoundsTemp.Encapsulate(ObjectUtil.CalculateBounds(facadeList[i].transform));
                    }
                }
            }
            facadeBounds = facadeBoundsTemp;
        }

        /// <summary>
        /// Builds one box around every corner of every plan, seeded at the first corner, then adds
        /// the last plan's height on top. Example: corners at Y = 0 with height 3 give a size Y of
        /// 3 and a center raised by 1.5.
        /// </summary>
        public void CalStructBounds()
        {
            if (IsCombined)
            {
                return;
            }

            Bounds retBounds = new Bounds();
            bool isFirst = true;
            for (int i = 0; i < planList.Count; i++)
            {
                FloorPlan plan = planList[i];
                for (int j = 0; j < plan.cornerList.Count; j++)
                {
                    WallCorner corner = plan.cornerList[j];
                    if (isFirst)
                    {
                        retBounds.center = corner.Position;
                        retBounds.Encapsulate(corner.Position);
                        isFirst = false;
                    }
                    else
                    {
                        retBounds.Encapsulate(corner.Position);
                    }
                }
                if (i == planList.Count - 1)
                {
                    if (retBounds.size != Vector3.zero)
                    {
                        retBounds.size += new Vector3(0.0f, planList[i].Height, 0.0f);
                        retBounds.center = retBounds.center + new Vector3(0.0f, planList[i].Height / 2, 0.0f);
                    }
                }
            }
            structBounds = retBounds;
        }

        /// <summary>
        /// Expects the parent to be a World: the building is moved under its buildingRoot and added
        /// to its buildingList. Clear later removes it from that list.
        /// </summary>
        protected override void NotifyParentChanged()
        {
            World parent = parentObject as World;
            transform.parent = parent.buildingRoot;
            parent.buildingList.Add(this);
        }

        /// <summary>
        /// Highlights each plan's combined wall, ceiling and floor meshes and refreshes
        /// validBounds. When facades or groups exist, selection is passed on to them.
        /// </summary>
        public override void OnSelect()
        {
            selected = true;
            for (int i = 0; i < planList.Count; i++)
            {
                selEffect.Select(planList[i].combineWallRoot.gameObject, highColor);
                selEffect.Select(planList[i].combineCeilingRoot.gameObject, highColor);
                selEffect.Select(planList[i].combineFloorRoot.gameObject, highColor);
            }

            CalBounds();
            Bounds bounds = validBounds;
            if (FacadeShow)
            {
                for (int i = 0; i < facadeList.Count; i++)
                {
                    facadeList[i].OnSelect();
                }
                for (int i = 0; i < groupList.Count; i++)
                {
                    groupList[i].OnSelect();
                }
            }
            selected = true;
        }

        /// <summary>
        /// Removes the highlights that OnSelect added and passes the deselect on to facades and
        /// groups under the same FacadeShow check.
        /// </summary>
        public override void OnDeselect()
        {
            for (int i = 0; i < planList.Count; i++)
            {
                selEffect.Deselect(planList[i].combineWallRoot.gameObject);
                selEffect.Deselect(planList[i].combineCeilingRoot.gameObject);
                selEffect.Deselect(planList[i].combineFloorRoot.gameObject);
            }
            if (FacadeShow)
            {
                for (int i = 0; i < facadeList.Count; i++)
                {
                    facadeList[i].OnDeselect();
                }
                for (int i = 0; i < groupList.Count; i++)
                {
                    groupList[i].OnDeselect();
                }
            }
            selected = false;
        }

        public void BuildParam(string _name, Vector3 _volume)
        {
            BuildParam(_name, _volume, Vector3.zero, Quaternion.identity);
        }

        /// <summary>
        /// Stores the name, volume and pose for BuildSelf and builds at once. Volume is set through
        /// the field, so the placeholder is created only once, by BuildSelf.
        /// </summary>
        public void BuildParam(string _name, Vector3 _volume, Vector3 p, Quaternion r)
        {
            name = _name;
            volume = _volume;
            pos = p;
            rot = r;
            Build();
        }

        /// <summary>
        /// BuildSelf runs first, so the placeholder and pose exist before the children are built.
        /// Then each plan, facade and group is built, and the facade view is chosen. Last, the
        /// inited and IsBuildedChildren flags are set before BuildAfterCallback.
        /// </summary>
        public override void Build()
        {
            BuildSelf();
            for (int i = 0; i < planList.Count; i++)
            {
                FloorPlan plan = planList[i];
                plan.Build();
            }

            for (int i = 0; i < facadeList.Count; i++)
            {
                facadeList[i].Build();
            }

            for (int i = 0; i < groupList.Count; i++)
            {
                groupList[i].Build();
            }

            if (FacadeShow)
            {
                ShowFacade();
            }
            else
            {
                HideFacade();
            }

            if (calRotAngle)
            {
                Vector3 rotAxis;
                // ToAngleAxis gives the rotation in degrees; the axis is discarded, so rotAngle is
                // correct only for rotations about the up axis.
                transform.rotation.ToAngleAxis(out rotAngle, out rotAxis);
            }
            inited = true;
            IsBuildedChildren = true;
            BuildAfterCallback();
        }

        /// <summary>
        /// Returns at once after the first successful run because of the inited guard. It applies
        /// pos and rot, which BuildParam stored, to the transform.
        /// </summary>
        public void BuildSelf()
        {
            if (inited)
            {
                return;
            }
            SetupDumpBody();
            transform.position = pos;
            transform.rotation = rot;
            inited = true;

            for (int i = 0; i < facadeList.Count; i++)
            {
                facadeList[i].Build();
            }

            for (int i = 0; i < groupList.Count; i++)
            {
                groupList[i].Build();
            }

            if (FacadeShow)
            {
                ShowFacade();
            }
            else
            {
                HideFacade();
            }
        }
        /// <summary>
        /// Destroys any earlier placeholder before making a new one. The cube and name text are
        /// children of body, so they are removed with it.
        /// </summary>
        public void SetupDumpBody()
        {
            if (body != null)
            {
                Destroy(body);
                body = null;
            }
            Material mat_trans = new Material(Shader.Find("Transparent/Diffuse"));
            mat_trans.color = new Color(0.140625f, 0.91796875f, 0.953125f, 0.17578125f);

            body = new GameObject("Body");
            body.transform.parent = transform;
            body.transform.localPosition = Vector3.zero;

            dumpCube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            dumpCube.transform.parent = body.transform;
            // Raises the cube by half its height so its base sits on the building's origin.
            dumpCube.transform.localPosition = new Vector3(0.0f, volume.y * 0.5f, 0.0f);
            dumpCube.transform.localScale = volume;
            dumpCube.GetComponent<Renderer>().material = mat_trans;

            // text
            GameObject textPrefab = Resources.Load("Prefabs/BuildingNameText") as GameObject;
            GameObject go = Instantiate(textPrefab);
            TextMesh text = go.GetComponent<TextMesh>();
            text.text = name;
            Vector3 extends = text.GetComponent<Renderer>().bounds.size;

            go.transform.parent = body.transform;
            // Lays the name text flat, facing up, and centres it over the box at 1.25 times the
            // box height, using half its measured extents.
            go.transform.localRotation = Quaternion.AngleAxis(90.0f, Vector3.right);
            go.transform.localPosition = new Vector3(-extends.x * 0.5f, volume.y * 1.25f, -extends.z * 0.5f);

            body.SetActive(ShouldShowDumpBody());

            // refresh floorplan's dump body
            for (int i = 0; i < planList.Count; i++)
            {
                FloorPlan plan = planList[i];
                plan.SetupDumpBody();
            }
        }

        /// <summary>
        /// Hides every plan above the given plan and shows the others in the simplified form. For a
        /// plan at or below it, the next entry in planList is checked. If that plan has two or more
        /// rooms, any room of the current plan inside one of its outside rooms is deactivated, and
        /// that room's roof body is shown instead.
        /// </summary>
        public void HideAboveAndKeepBelowFloorPlan(FloorPlan plan)
        {
            for (int i = 0; i < planList.Count; i++)
            {
                FloorPlan plantemp = planList[i];
                if (plantemp.ID == plan.ID)
                {
                    continue;
                }
                if (plantemp.Offset > plan.Offset)
                {
                    plantemp.Show(false);
                }
                else
                {
                    ShowSmiplePlan(plantemp);
                    int index = i + 1;
                    if (index < planList.Count)
                    {
                        FloorPlan tempPlan = planList[index];
                        if (tempPlan.roomList.Count == 0 || tempPlan.roomList.Count == 1)
                        {
                            continue;
                        }
                        List<Room> rl1 = tempPlan.GetOutsideRooms();
                        List<Room> rl2 = plantemp.GetOutsideRooms();
                        if (rl1.Count != 0 && rl2.Count != 0)
                        {
                            for (int wi = 0; wi < rl1.Count; wi++)
                            {
                                Room r = rl1[wi];

                                for(int j = plantemp.roomList.Count,ri=0; ri < j;ri++)
                                {
                                    Room tempRoom = plantemp.roomList[ri];
                                    if (r.IsContainRoom(tempRoom))
                                    {
                                        tempRoom.gameObject.SetActive(false);
                                        tempRoom.GetRoof().ShowBody();
                                    }
                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides the whole plan first, then turns back on only the combined meshes and the parts
        /// marked as shown. Inside objects such as placements, lines, text, pipes, routes and
        /// polygons return only when AlwaysShowInsideObjs is set and their container is active.
        /// </summary>
        private void ShowSmiplePlan(FloorPlan plan)
        {
            plan.Show(false);
            plan.SelectedCube.SetActive(false);
            if (plan.wallRoot.gameObject.activeSelf)
            {
                for (int j = 0; j < plan.wallList.Count; j++)
                {
                    Wall w = plan.wallList[j];
                    if (w.IsShowStatus)
                    {
                        w.Show(true);
                    }
                    else
                    {
                        w.Show(w.IsShowStatus);

                    }
                    w.PickEnabled = true;
                }
            }
            plan.combineWallRoot.gameObject.SetActive(true);
            plan.combineFloorRoot.gameObject.SetActive(true);
            plan.combineRoofRoot.gameObject.SetActive(true);
            plan.combineCeilingRoot.gameObject.SetActive(true);
            plan.combinePlacmentRoot.gameObject.SetActive(plan.AlwaysShowInsideObjs);
            plan.combineWinOrDoorRoot.gameObject.SetActive(true);

            if (plan.AlwaysShowInsideObjs)
            {
                if (plan.placementRoot.gameObject.activeSelf)
                {
                    for (int j = 0; j < plan.placementList.Count; j++)
                    {
                        Placement p = plan.placementList[j];
                        p.Show(true);
                    }
                    for (int j = 0; j < plan.groupList.Count; j++)
                    {
                        PlacementGroup g = plan.groupList[j];
                        g.Show(true);
                    }
                }

                if (plan.curveLineRoot.gameObject.activeSelf)
                {
                    for (int j = 0; j < plan.curveLineList.Count; j++)
                    {
                        CurveLine line = plan.curveLineList[j];
                        line.Show(true);
                    }
                }
                if (plan.arrowDataLineRoot.gameObject.activeSelf)
                {
                    for (int j = 0; j < plan.arrowDataLineList.Count; j++)
                    {
                        ArrowDataLine line = plan.arrowDataLineList[j];
                        line.Show(true);
                    }
                }
                if (plan.arrowLineRoot.gameObject.activeSelf)
                {
                    for (int j = 0; j < plan.arrowLineList.Count; j++)
                    {
                        ArrowLine line = plan.arrowLineList[j];
                        line.Show(true);
                    }
                }

                if (plan.text3DRoot.gameObject.activeSelf)
                {
                    for (int j = 0; j < plan.text3DList.Count; j++)
                    {
                        Text3D line = plan.text3DList[j];
                        line.Show(true);
                    }
                }

                if (plan.pipeLineRoot.gameObject.activeSelf)
                {
                    for (int j = 0; j < plan.pipeLineList.Count; j++)
                    {
                        PipeLine line = plan.pipeLineList[j];
                        line.Show(true);
                    }
                }

                if (plan.routeRoot.gameObject.activeSelf)
                {
                    for (int j = 0; j < plan.routeList.Count; j++)
                    {
                        Route line = plan.routeList[j];
                        line.Show(true);
                    }
                }

                if (plan.polygonRoot.gameObject.activeSelf)
                {
                    for (int j = 0; j < plan.polygonList.Count; j++)
                    {
                        Polygon line = plan.polygonList[j];
                        line.Show(true);
                    }
                }
                if (plan.leakWaterLineRoot.gameObject.activeSelf)
                {
                    for (int j = 0; j < plan.leakWaterLineList.Count; j++)
                    {
                        LeakWaterLine line = plan.leakWaterLineList[j];
                        line.Show(true);

                    }
                }


            }

            // Outside editing, every door and window is shown. While editing, only those whose
            // wall is shown appear. Both cases switch to 3D unless the main camera is
            // orthographic.
            if (!BaseApp.Instance.IsEditing)
            {
                for (int j = 0; j < plan.doorOrWindowList.Count; j++)
                {
                    DoorOrWindow dow = plan.doorOrWindowList[j];
                    dow.Show(true);
                    dow.Switch3D(!Global.mainCamera.orthographic);
                }
            }
            else
            {
                for (int j = 0; j < plan.doorOrWindowList.Count; j++)
                {
                    DoorOrWindow dow = plan.doorOrWindowList[j];
                    if (dow.AttachWall.IsShowStatus)
                    {
                        dow.Show(true);
                        dow.Switch3D(!Global.mainCamera.orthographic);
                    }
                }
            }
            if (plan.roomRoot.gameObject.activeSelf)
            {
                for (int j = 0; j < plan.roomList.Count; j++)
                {
                    Room room = plan.roomList[j];
                    room.gameObject.SetActive(true);
                    room.ShowRoomItems();
                }
            }
        }

        /// <summary>
        /// The placeholder is wanted only when there are no facades and every plan reports empty
        /// walls; with no plans at all it returns true.
        /// </summary>
        public bool ShouldShowDumpBody()
        {
            if (facadeList.Count != 0)
            {
                return false;
            }
            bool retVal = true;
            for (int i = 0; i < planList.Count; i++)
            {
                FloorPlan plan = planList[i];
                if (!plan.IsEmptyWalls())
                {
                    retVal = false;
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Loads the building model prefab under this transform, inactive, and stores it in body.
        /// </summary>
        private void SetupModelBody()
        {
            GameObject buildingModelPrefab = Resources.Load("Prefabs/BuildingModel") as GameObject;
            body = Instantiate(buildingModelPrefab);
            body.transform.parent = transform;
            body.name = "建筑";
            body.SetActive(false);
        }

        /// <summary>
        /// Does nothing beyond base.Clear until the building has been built. It destroys the plans,
        /// facades and groups by ID from the last one down, after detaching each from this
        /// transform. Then it leaves the World's list and destroys the placeholder, so Build can
        /// run again.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            if (!inited)
            {
                return;
            }
            for (int i = planList.Count - 1; i >= 0; --i)
            {
                FloorPlan child = planList[i];
                child.transform.parent = null;
                manager.DestroyObject(child.ID);
            }
            planList.Clear();

            for (int i = facadeList.Count - 1; i >= 0; --i)
            {
                facadeList[i].transform.parent = null;
                manager.DestroyObject(facadeList[i].ID);
            }
            facadeList.Clear();

            for (int i = groupList.Count - 1; i >= 0; --i)
            {
                groupList[i].transform.parent = null;
                manager.DestroyObject(groupList[i].ID);
            }
            groupList.Clear();

            World parent = parentObject as World;
            parent.buildingList.Remove(this);
            transform.parent = null;
            Destroy(body);
            body = null;
            inited = false;
        }

        /// <summary>
        /// Sums the plans' areas; it is 0 when there are no plans.
        /// </summary>
        public double GetArea()
        {
            double retVal = 0;
            for (int i = 0; i < planList.Count; i++)
            {
                FloorPlan plan = planList[i];
                retVal += plan.GetArea();
            }
            return retVal;
        }
        /// <summary>
        /// False as soon as any plan holds groups, placements, rooms, corners, walls, routes, 3D
        /// text or combined walls; true when there are no plans.
        /// </summary>
        public bool IsEmpty()
        {
            for (int i = 0; i < planList.Count; i++)
            { 
                FloorPlan plan = planList[i];
                if (plan.groupList.Count > 0 || plan.placementList.Count > 0 || plan.roomList.Count > 0 || plan.cornerList.Count > 0 || plan.wallList.Count > 0 || plan.routeList.Count > 0 || plan.text3DList.Count > 0 || plan.combineWallList.Count > 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Rebuilds planList with plan moved to the 0-based position index and restacks the offsets
        /// from 0. Example: [A, B, C] with C moved to index 0 gives [C, A, B] with offsets 0, hC
        /// and hC + hA. Does nothing if plan is not in the list.
        /// </summary>
        public void AdjustPlanLevel(FloorPlan plan, int index)
        {
            if (planList.Contains(plan))
            {
                List<FloorPlan> tempList = new List<FloorPlan>();
                for (int i = 0; i < planList.Count; i++)
                {
                    if (tempList.Count == index)
                    {
                        tempList.Add(plan);
                    }
                    if (planList[i].Equals(plan))
                    {
                        continue;
                    }
                    tempList.Add(planList[i]);
                    if (tempList.Count == index)
                    {
                        tempList.Add(plan);
                    }
                }
                float offset = 0.0f;
                for (int i = 0; i < tempList.Count; i++)
                {
                    tempList[i].Offset = offset;
                    offset += tempList[i].Height;

                }
                planList = tempList;
            }
        }

        /// <summary>
        /// Showing draws every plan in the simplified form. With facades present and StructShow
        /// off, the plans are hidden again, leaving only the facades. Hiding turns off all plans
        /// and facades.
        /// </summary>
        public override void Show(bool bShow)
        {
            base.Show(bShow);

            if (body)
            {
                // The placeholder is shown only when bShow is true and it should be shown.
                body.SetActive(bShow && ShouldShowDumpBody());
            }
            FloorPlan top = GetTopPlan();
            if (bShow)
            {
                for (int i = 0; i < planList.Count; i++)
                {
                    ShowSmiplePlan(planList[i]);
                }
                if (FacadeShow)
                {
                    ShowFacade();
                    if (!StructShow)
                    {
                        for (int i = 0; i < planList.Count; i++)
                        {
                            planList[i].Show(false);
                        }
                    }
                }
                else
                {
                    HideFacade();
                }

            }
            else
            {
                for (int i = 0; i < planList.Count; i++)
                {
                    planList[i].Show(false);
                }
                HideFacade();
            }

        }

        public enum ExpandType
        {
            HorizontalByMinusZ,
            HorizontalByMinusX,
            HorizontalByX,
            HorizontalByZ,
            Vertical
        }
    }
}
