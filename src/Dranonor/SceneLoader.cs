/*
 * Keeps the scene's bundle table, which is read from and written to saved scene JSON, and prepares
 * the bundles a scene needs before it is built. InitSceneBundleInfo fills a set of parallel lists
 * indexed by a "used index". Plan entries refer to bundles through that index (bIdx), and the
 * GetBundle…ByUsedIndex accessors resolve it. InitSceneBundleForCombine parses SceneData's JSON,
 * gathers bundle ids from the floor plans, queues downloads in BundleLibrary and then waits for
 * each bundle while reporting progress. FixObjectPostion rewrites stored positions in a building's
 * JSON into the coordinate frame of the live building. Save and load helpers move stats, camera,
 * display settings and census data through LitJson, and several virtual methods are stubs that a
 * subclass can override.
 */
namespace Dranonor
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using UnityEngine;
    using LitJson;

    /// <summary>
    /// Being a MonoBehaviour, it lives on a GameObject; the coroutines it starts run on that object
    /// and stop if the object is disabled or destroyed.
    /// </summary>
    public class SceneLoader : MonoBehaviour
    {
        public string CurVersion = "0.3.6";
        public string FileVersion;

        // Instance
        public static SceneLoader Instance { get; set; }

        public static bool FirstInside = false;
        /// <summary>
        /// Set by LoadCameraFromJson as a two-slot array: index 0 holds the saved eye position and
        /// index 1 the saved target position.
        /// </summary>
        public Vector3[] camInfo;
        public static bool LoadFromOBLAREN = false;
        public static bool EnterBuilding = false;
        public static float BuildProg = 1f;
        public static float LoadProg = 1f;
        
        public static bool IsDelayLoadFacadeBuilding = false;

        // 楼牌延时加载
        public Dictionary<string, JsonData> delayLoadBuildingJsonDic = new Dictionary<string, JsonData>();
        public static bool IsDelayBuildFacadeBuilding = true;
        public bool IsReplaceWorldByRenderedBundle = false; // 是否立体模型替换地面(只用于卡拉OK模式)

        /// <summary>
        /// Cached settings object. Awake creates it, and GetDisplaySetting recreates it if it has
        /// been set to null.
        /// </summary>
        protected DisplaySetting displaySetting;
        /// <summary>
        /// Lazy accessor. Callers get the cached instance, which is built through
        /// CreateDisplaySetting the first time it is missing.
        /// </summary>
        public DisplaySetting GetDisplaySetting()
        {
            if (displaySetting == null)
            {
                displaySetting = CreateDisplaySetting();
            }

            return displaySetting;
        }

        public GameObject SceneBundleObj;
        /// <summary>
        /// These six lists are parallel: the same index names the same bundle in each.
        /// bundleIdUsedList can be longer than the others, because bare-id or two-item entries and
        /// GetUsedIndexByBundleId add an id without metadata. For that reason, the metadata
        /// accessors below check bounds and fall back to defaults.
        /// </summary>
        protected List<string> bundleIdUsedList = new List<string>();
        protected List<string> bundleVersionList = new List<string>();
        protected List<string> bundleTitleList = new List<string>();
        protected List<BundleType> bundleTypeList = new List<BundleType>();
        protected List<Vector3> bundleSizeList = new List<Vector3>();
        protected List<string> bundleExtList = new List<string>();
        public string UserSaveString = string.Empty;

        /// <summary>
        /// Runs before any Start in the scene, so the display setting exists before other objects
        /// ask for it.
        /// </summary>
        void Awake()
        {
            displaySetting = CreateDisplaySetting();
        }


        // Use this for initialization
        void Start()
        {
        }

        /// <summary>
        /// The base class produces no scene JSON and returns null. An override supplies the actual
        /// serialization.
        /// </summary>
        public virtual string SaveJson()
        {
            return null;
        }

        /// <summary>
        /// Writes the "bIdList" entry of one bundle of the library.
        /// </summary>
        protected void SaveBundleEntry(JsonWriter writer, string bundleId)
        {
            // Writes one array in the same layout InitSceneBundleInfo reads: id, version, title,
            // size, type name, and for textures a sixth item with the extension. A texture
            // therefore yields six items and any other type yields five, so the reader stores an
            // empty extension for non-textures.
            BundleObj bundle = BundleLibrary.Instance.FindBundleObj(bundleId);

            writer.WriteArrayStart();
            writer.Write(bundle.id);
            writer.Write(bundle.version);
            writer.Write(bundle.title);
            // Textures carry no size, so an empty string is written; on read, an empty size string
            // becomes Vector3.zero.
            if (bundle.type == BundleType.Texture)
            {
                writer.Write(string.Empty);
            } else
            {
                writer.Write(StringConverter.ToString(bundle.size));
            }
            writer.Write(bundle.type.ToString());
            if (bundle.type == BundleType.Texture)
            {
                writer.Write(bundle.ext);
            }
            writer.WriteArrayEnd();
        }

        /// <summary>
        /// Returns the existing instance if one is cached and creates a new one only when none
        /// exists. The load, save and default methods assign its result back to displaySetting, so
        /// with this base version they keep working on the same object rather than resetting it.
        /// Being virtual, a subclass can return a different settings type.
        /// </summary>
        protected virtual DisplaySetting CreateDisplaySetting()
        {
            if (displaySetting == null) return new DisplaySetting();
            return displaySetting;
        }

        /// <summary>
        /// Rebuilds the bundle table from the scene's "bIdList" array. The position of each entry
        /// in that array becomes its used index, which is the number that bIdx fields in plans
        /// refer to. All six lists are cleared first, so a second call replaces the table instead
        /// of appending to it.
        /// </summary>
        public void InitSceneBundleInfo(JsonData bIdListJData)
        {
            bundleIdUsedList.Clear();
            bundleVersionList.Clear();
            bundleTitleList.Clear();
            bundleSizeList.Clear();
            bundleTypeList.Clear();
            bundleExtList.Clear();
            for (int i = 0; i < bIdListJData.Count; i++)
            {
                JsonData jValue = bIdListJData[i];
                // An array entry has the form [id, version] or [id, version, title, size, type]
                // with an optional sixth item for the extension. Only entries with more than two
                // items add to the title, size, type and extension lists.
                if (jValue.IsArray)
                {
                    bundleIdUsedList.Add(jValue[0].ToString());
                    bundleVersionList.Add(jValue[1].ToString());
                    if (jValue.Count > 2)
                    {
                        bundleTitleList.Add(jValue[2].ToString());
                        // An empty size string, as written for textures, becomes Vector3.zero;
                        // anything else is parsed by StringConverter.
                        if (string.IsNullOrEmpty(jValue[3].ToString()))
                        {
                            bundleSizeList.Add(Vector3.zero);
                        }
                        else
                        {
                            bundleSizeList.Add(StringConverter.ParseVector3(jValue[3].ToString()));
                        }
                        // Maps the type name written by SaveBundleEntry back to the enum.
                        string strType = jValue[4].ToString();
                        BundleType bundleType;
                        if (strType == "Placement")
                        {
                            bundleType = BundleType.Placement;
                        }
                        else if (strType == "Door")
                        {
                            bundleType = BundleType.Door;
                        }
                        else if (strType == "Window")
                        {
                            bundleType = BundleType.Window;
                        }
                        else if (strType == "WallPrefab")
                        {
                            bundleType = BundleType.WallPrefab;
                        }
                        else if (strType == "Texture")
                        {
                            bundleType = BundleType.Texture;
                        }
                        else if (strType == "VideoProbe")
                        {
                            bundleType = BundleType.VideoProbe;
                        }
                        else if (strType == "Building")
                        {
                            bundleType = BundleType.Building;
                        }
                        else if (strType == "Custom")
                        {
                            bundleType = BundleType.Custom;
                        }
                        else
                        {
                            // An unrecognized type name falls back to Placement, the same default
                            // that GetBundleTypeByUsedIndex returns for a missing index.
                            bundleType = BundleType.Placement;
                        }
                        bundleTypeList.Add(bundleType);
                        // Only a six-item entry carries an extension. Otherwise an empty string is
                        // added so the extension list stays the same length as the type list;
                        // InitSceneBundleForCombine later turns an empty extension into "jpg".
                        if (jValue.Count == 6)
                        {
                            bundleExtList.Add(jValue[5].ToString());
                        }
                        else
                        {
                            bundleExtList.Add(string.Empty);
                        }
                    }
                }
                else
                {
                    // A non-array entry is a bare id, and only the id list grows for it.
                    bundleIdUsedList.Add(jValue.ToString());
                }
            }
        }
        /// <summary>
        /// The base coroutine waits one physics step and ends; an override does the delayed
        /// loading.
        /// </summary>
        public virtual IEnumerator DelayLoadJson()
        {
            yield return new WaitForFixedUpdate();
        }

        /// <summary>
        /// Returns false in every case in this class.
        /// </summary>
        public bool InitLoadBuildingFromFile(Building building)
        {
            return false;
        }

        /// <summary>
        /// Rewrites, in place, the positions inside one building's saved JSON so that they match
        /// the live building. The saved building position (bdPos) and the saved offset of its first
        /// facade define the old origin. The live first facade supplies the new anchor
        /// (facadeCenPos) and rotation (bdRot), and the live building position (buildingCenPos) is
        /// subtracted for objects kept relative to the building. The plan height offsets,
        /// placements, rooms, corners, door/window entries, 3D texts and arrow lines are updated,
        /// with no return value.
        /// </summary>
        private void FixObjectPostion(JsonData bdValue, Building building)
        {
            Vector3 bdPos = StringConverter.ParseVector3(bdValue["pos"].ToString());
            Vector3 bdFacadePos = Vector3.zero;
            Vector3 facadeCenPos;
            Quaternion bdRot = Quaternion.identity;
            // The first facade is the anchor. A building without facades uses its own position and
            // keeps an identity rotation.
            if (building.facadeList.Count > 0)
            {
                facadeCenPos = building.facadeList[0].transform.position;
                bdRot = building.facadeList[0].transform.localRotation;
                // A unit quaternion with y == 1 is exactly a 180° turn about Y. Applying the extra
                // 180° from the else branch to it would give (0,0,0,-1), which is also a zero
                // rotation, so this branch yields the same rotation in its plain identity form.
                // Any other facade rotation is turned a further 180°. For example, an identity
                // local rotation becomes 180° about Y.
                if (bdRot.y == 1)
                {
                    bdRot = Quaternion.identity;
                }
                else
                {
                    bdRot = Quaternion.AngleAxis(180, Vector3.up) * bdRot;
                }
            }
            else
            {
                facadeCenPos = building.transform.position;
            }
            Vector3 buildingCenPos = building.transform.position;
            Quaternion bdFacadeRot = Quaternion.identity;

            // Only the first entry under "facades" is used, because the loop breaks after one
            // pass. Its optional "rot" becomes bdFacadeRot, with a 180° turn (y == 1) treated as
            // no rotation, and bdFacadePos becomes the facade's absolute saved position, bdPos
            // plus its own pos.
            if (bdValue.ContainsKey("facades"))
            {
                JsonData bdFacadesValue = bdValue["facades"];

                foreach (KeyValuePair<string, JsonData> kvpBdFacades in bdValue["facades"].Inst_Object)
                {
                    Vector3 faPos = StringConverter.ParseVector3(kvpBdFacades.Value["pos"].ToString());
                    if (kvpBdFacades.Value.ContainsKey("rot"))
                    {
                        bdFacadeRot = StringConverter.ParseQuaternion(kvpBdFacades.Value["rot"].ToString());
                        if (bdFacadeRot.y == 1)
                        {
                            bdFacadeRot = Quaternion.identity;
                        }
                    }
                    bdFacadePos = bdPos + faPos;
                    break;
                }
            }

            // The live facade height is kept aside and the vertical parts are zeroed, so the
            // transforms below shift objects only horizontally. The height is applied once through
            // each plan's "offset" instead. For example, a facade at y = 3 turns a plan offset of
            // 2 into 5, and a plan with no offset gets 3.
            float floorOffset = facadeCenPos.y;
            facadeCenPos.y = 0;
            bdFacadePos.y = 0;

            // Each plan (floor) of the building is processed in turn. Unlike "facades", "plans" is
            // read with no presence check, so the building JSON passed in must contain it.
            foreach (KeyValuePair<string, JsonData> kValue in bdValue["plans"].Inst_Object)
            {
                string plan_key = kValue.Key.ToString();
                JsonData plan_jValue = kValue.Value;
                float offsetHeight = 0;
                Vector3 deltaOffset = Vector3.zero;
                if (plan_jValue.Inst_Object.ContainsKey("offset"))
                {
                    offsetHeight = float.Parse(plan_jValue["offset"].ToString());
                    // The updated offset is written back into the JSON, which later loading reads
                    // as the floor's height.
                    plan_jValue["offset"] = offsetHeight + floorOffset;
                }
                else
                {
                    plan_jValue.Inst_Object.Add("offset", floorOffset);
                }
                deltaOffset.y = offsetHeight;
                if (plan_jValue.Inst_Object.ContainsKey("plcs"))
                {
                    // A placement position is made absolute in the old frame, shifted by the old
                    // facade origin, rotated, and then moved by the live facade anchor relative to
                    // the live building. Example with both rotations identity: bdPos (10,0,0),
                    // facade pos (2,0,0), live facade (5,0,5), building (0,0,0). A placement at
                    // (3,0,1) becomes (13,0,1), then (1,0,1), then (6,0,6). Any stored rotation
                    // gets the same two rotations applied in front.
                    foreach (KeyValuePair<string, JsonData> data in plan_jValue["plcs"].Inst_Object)
                    {
                        JsonData pData = data.Value;

                        Vector3 plcPos = StringConverter.ParseVector3(pData["pos"].ToString());
                        plcPos += bdPos;
                        plcPos -= bdFacadePos;

                        plcPos = bdRot * bdFacadeRot * plcPos;
                        plcPos += facadeCenPos - buildingCenPos;
                        pData["pos"] = StringConverter.ToString(plcPos);
                        if (pData.ContainsKey("rot"))
                        {
                            Quaternion plcRot = StringConverter.ParseQuaternion(pData["rot"].ToString());
                            plcRot = bdRot * bdFacadeRot * plcRot;
                            pData["rot"] = StringConverter.ToString(plcRot);
                        }
                    }
                }

                if (plan_jValue.Inst_Object.ContainsKey("rooms"))
                {
                    // A room stores a position plus outline points that are relative to it. The
                    // room position is moved to roomNewPos, and every point is recomputed in the
                    // new frame and then expressed relative to roomNewPos again.
                    foreach (KeyValuePair<string, JsonData> data in plan_jValue["rooms"].Inst_Object)
                    {
                        JsonData roomData = data.Value;
                        List<DVector3> roomPoints = new List<DVector3>();
                        JsonData roomPointsArray = roomData["points"];

                        Vector3 roomChildPos = StringConverter.ParseVector3(roomData["pos"].ToString());
                        Vector3 roomNewPos = roomChildPos + bdPos - bdFacadePos;

                        roomNewPos = bdRot * bdFacadeRot * roomChildPos;

                        roomNewPos += facadeCenPos - buildingCenPos;

                        // Each point is first made absolute in the old frame (point + room pos +
                        // bdPos − bdFacadePos), then rotated and shifted like a placement.
                        for (int arr = 0; arr < roomPointsArray.Count; arr++)
                        {
                            Vector3 pPos = StringConverter.ParseVector3(roomPointsArray[arr].ToString());

                            pPos = pPos + roomChildPos + bdPos - bdFacadePos;

                            pPos = bdRot * bdFacadeRot * pPos;

                            // 更改到成柜子、墙、楼板(客户端编辑对象)相同的坐标系，其他的(floor,ceiling等)已经是正确的了
                            pPos += facadeCenPos - buildingCenPos;

                            // Subtracting the new room position stores the point relative to the
                            // room again, matching the form in which it was read.
                            pPos -= roomNewPos;

                            roomPointsArray[arr] = StringConverter.ToString(pPos);
                        }
                        roomData["pos"] = StringConverter.ToString(roomNewPos);
                    }

                }

                // Corners, door/window entries and 3D texts use a shorter transform than
                // placements and rooms. They are shifted by bdFacadePos alone, without bdPos
                // added, and end offset by facadeCenPos without buildingCenPos subtracted.
                if (plan_jValue.Inst_Object.ContainsKey("corners"))
                {
                    foreach (KeyValuePair<string, JsonData> data in plan_jValue["corners"].Inst_Object)
                    {
                        JsonData cData = data.Value;

                        // 墙的位置要与柜子、墙、楼板(客户端编辑对象)坐标系相同
                        Vector3 cPos = StringConverter.ParseVector3(cData["pos"].ToString());
                        cPos -= bdFacadePos;
                        cPos = bdRot * bdFacadeRot * cPos;
                        cPos += facadeCenPos;
                        cData["pos"] = StringConverter.ToString(cPos);
                    }

                }

                if (plan_jValue.Inst_Object.ContainsKey("walls"))
                {
                    foreach (KeyValuePair<string, JsonData> data_wall in plan_jValue["walls"].Inst_Object)
                    {
                        JsonData wData = data_wall.Value;

                        // Door and window entries ("dws") sit under each wall. Only their
                        // positions change; the walls' own data is left untouched here.
                        if (wData.Inst_Object.ContainsKey("dws"))
                        {
                            foreach (KeyValuePair<string, JsonData> data_dw in wData["dws"].Inst_Object)
                            {
                                JsonData dwData = data_dw.Value;
                                Vector3 dwPos = StringConverter.ParseVector3(dwData["pos"].ToString());
                                dwPos -= bdFacadePos;
                                dwPos = bdRot * bdFacadeRot * dwPos;
                                dwPos += facadeCenPos;
                                dwData["pos"] = StringConverter.ToString(dwPos);
                            }
                        }
                    }
                }

                if (plan_jValue.Inst_Object.ContainsKey("text3Ds"))
                {
                    foreach (KeyValuePair<string, JsonData> data in plan_jValue["text3Ds"].Inst_Object)
                    {
                        JsonData txtData = data.Value;
                        Vector3 txtPos = StringConverter.ParseVector3(txtData["pos"].ToString());
                        txtPos -= bdFacadePos;
                        txtPos = bdRot * bdFacadeRot * txtPos;
                        txtPos += facadeCenPos;
                        txtData["pos"] = StringConverter.ToString(txtPos);
                    }
                }

                // An arrow line's position uses the short transform, and its path points are then
                // handled like room points: made absolute, rotated, shifted, and stored relative
                // to the new line position.
                if (plan_jValue.Inst_Object.ContainsKey("arrowLines"))
                {
                    foreach (KeyValuePair<string, JsonData> data in plan_jValue["arrowLines"].Inst_Object)
                    {
                        JsonData arrowLinesData = data.Value;
                        Vector3 alPos = StringConverter.ParseVector3(arrowLinesData["pos"].ToString());
                        Vector3 alNewPos = alPos - bdFacadePos;
                        alNewPos = bdRot * bdFacadeRot * alNewPos;
                        alNewPos += facadeCenPos;
                        arrowLinesData["pos"] = StringConverter.ToString(alNewPos);

                        if (arrowLinesData.ContainsKey("path"))
                        {
                            JsonData pathsData = arrowLinesData["path"];
                            for (int jlp = 0; jlp < pathsData.Count; jlp++)
                            {
                                // Path points are strings of three numbers separated by spaces,
                                // parsed with the invariant culture so a decimal point reads the
                                // same under any locale.
                                string[] point = pathsData[jlp].ToString().Split(' ');
                                Vector3 pPos = new Vector3(float.Parse(point[0], CultureInfo.InvariantCulture), float.Parse(point[1], CultureInfo.InvariantCulture), float.Parse(point[2], CultureInfo.InvariantCulture));
                                pPos = pPos + alPos + bdPos - bdFacadePos;
                                pPos = bdRot * bdFacadeRot * pPos;
                                // 更改到成柜子、墙、楼板(客户端编辑对象)相同的坐标系，其他的(floor,ceiling等)已经是正确的了
                                pPos += facadeCenPos - buildingCenPos;
                                pPos -= alNewPos;
                                // The point is written back in the same space-separated
                                // invariant-culture form it was read in.
                                pathsData[jlp] = pPos.x.ToString(CultureInfo.InvariantCulture) + " " + pPos.y.ToString(CultureInfo.InvariantCulture) + " " + pPos.z.ToString(CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Starts the plan-building coroutine on this component, so it runs over later frames
        /// instead of finishing within this call.
        /// </summary>
        public void DelayLoadAndBuildObjectFromFile(Building bd)
        {
            StartCoroutine(LoadAndBuildPlanFromFile(bd));
        }

        /// <summary>
        /// The base coroutine waits one physics step; an override loads and builds the building's
        /// plans.
        /// </summary>
        public virtual IEnumerator LoadAndBuildPlanFromFile(Building bd)
        {
            yield return new WaitForFixedUpdate();
        }
        /// <summary>
        /// Collects the bundle ids used inside a group's "clds" children. A child with clsId 3
        /// contributes its bundle through bIdx, and also its "cusTex" id if present. A child with
        /// clsId 4 is a nested group and is searched recursively. Repeats are removed only within
        /// one level, so results appended from nested groups may repeat ids. The bundle table must
        /// already be filled, since bIdx is resolved by direct list indexing.
        /// </summary>
        private List<string> GetBundlesUsedInGroup(JsonData jsonData)
        {
            List<string> bundleUsedList = new List<string>();
            foreach (KeyValuePair<string, JsonData> data in jsonData["clds"].Inst_Object)
            {
                string id = data.Key.ToString();
                JsonData value = data.Value;
                int clsID = int.Parse(value["clsId"].ToString());
                // The custom texture id is added before the bundle itself, so for a child with
                // both, the list reads [cusTex, bundle].
                if (clsID == 3)
                {
                    string bundleID = SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(value["bIdx"].ToString()));

                    // 添加自定义贴图加载
                    if (value.ContainsKey("cusTex"))
                    {
                        string customTextureBId = value["cusTex"].ToString();
                        if (!bundleUsedList.Contains(customTextureBId))
                        {
                            bundleUsedList.Add(customTextureBId);
                        }
                    }

                    if (!bundleUsedList.Contains(bundleID))
                        bundleUsedList.Add(bundleID);
                }
                else if (clsID == 4)
                {
                    bundleUsedList.AddRange(GetBundlesUsedInGroup(value));
                }
            }
            return bundleUsedList;
        }

        /// <summary>
        /// Gathers every bundle id one floor plan refers to, from its "plcs", "walls" and "rooms"
        /// sections; each section is optional. Placements follow the same clsId 3 / clsId 4 rules
        /// as GetBundlesUsedInGroup. A wall with clsId 6 may give a left and a right bundle, a wall
        /// with clsId 7 one bundle, and every wall's door/window entries each give one. Rooms give
        /// the bundles of their floor, ceiling and roof.
        /// </summary>
        public List<string> GetAllCombineUsedBundlesInFloorPlan(JsonData jsonData)
        {
            List<string> bundleUsedList = new List<string>();
            if (jsonData.Inst_Object.ContainsKey("plcs"))
            {
                foreach (KeyValuePair<string, JsonData> data in jsonData["plcs"].Inst_Object)
                {
                    string id = data.Key.ToString();
                    JsonData value = data.Value;
                    int clsID = int.Parse(value["clsId"].ToString());
                    if (clsID == 3)
                    {
                        string bundleID = SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(value["bIdx"].ToString()));

                        // 添加自定义贴图加载
                        if (value.ContainsKey("cusTex"))
                        {
                            string customTextureBId = value["cusTex"].ToString();
                            if (!bundleUsedList.Contains(customTextureBId))
                            {
                                bundleUsedList.Add(customTextureBId);
                            }
                        }

                        if (!bundleUsedList.Contains(bundleID))
                            bundleUsedList.Add(bundleID);
                    }
                    else if (clsID == 4)
                    {
                        bundleUsedList.AddRange(GetBundlesUsedInGroup(value));
                    }
                }
            }
            if (jsonData.Inst_Object.ContainsKey("walls"))
            {
                foreach (KeyValuePair<string, JsonData> data in jsonData["walls"].Inst_Object)
                {
                    JsonData wall = data.Value;
                    int clsID = int.Parse(wall["clsId"].ToString());
                    if (clsID == 6)
                    {
                        if (wall.Inst_Object.ContainsKey("lBIdx"))
                        {
                            string bundleLeftId = SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(wall["lBIdx"].ToString()));
                            if (!bundleUsedList.Contains(bundleLeftId))
                                bundleUsedList.Add(bundleLeftId);
                        }
                        if (wall.Inst_Object.ContainsKey("rBIdx"))
                        {
                            string bundleRightId = SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(wall["rBIdx"].ToString()));
                            if (!bundleUsedList.Contains(bundleRightId))
                                bundleUsedList.Add(bundleRightId);
                        }
                    }
                    else if (clsID == 7)
                    {
                        if (wall.ContainsKey("bIdx"))
                        {
                            string bundleId = SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(wall["bIdx"].ToString()));
                            if (!bundleUsedList.Contains(bundleId))
                                bundleUsedList.Add(bundleId);
                        }
                    }

                    // Door/window entries are checked for every wall, whatever its clsId, and each
                    // entry must carry a "bIdx".
                    if (wall.Inst_Object.ContainsKey("dws"))
                    {
                        foreach (KeyValuePair<string, JsonData> dw_data in wall["dws"].Inst_Object)
                        {
                            JsonData dw = dw_data.Value;
                            int bIdx = int.Parse(dw["bIdx"].ToString());
                            string bundleId = SceneLoader.Instance.GetBundleIdByUsedIndex(bIdx);
                            if (!bundleUsedList.Contains(bundleId))
                                bundleUsedList.Add(bundleId);
                        }
                    }
                }
            }
            if (jsonData.Inst_Object.ContainsKey("rooms"))
            {
                foreach (KeyValuePair<string, JsonData> data in jsonData["rooms"].Inst_Object)
                {
                    JsonData room = data.Value;
                    if (room.ContainsKey("floor"))
                    {
                        JsonData floorValue = room["floor"];
                        if (floorValue.ContainsKey("bIdx"))
                        {
                            string bundleId = SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(floorValue["bIdx"].ToString()));
                            if (!bundleUsedList.Contains(bundleId))
                                bundleUsedList.Add(bundleId);
                        }
                    }
                    if (room.ContainsKey("ceiling"))
                    {
                        JsonData floorValue = room["ceiling"];
                        if (floorValue.ContainsKey("bIdx"))
                        {
                            string bundleId = SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(floorValue["bIdx"].ToString()));
                            if (!bundleUsedList.Contains(bundleId))
                                bundleUsedList.Add(bundleId);
                        }
                    }
                    if (room.ContainsKey("roof"))
                    {
                        JsonData floorValue = room["roof"];
                        if (floorValue.ContainsKey("bIdx"))
                        {
                            string bundleId = SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(floorValue["bIdx"].ToString()));
                            if (!bundleUsedList.Contains(bundleId))
                                bundleUsedList.Add(bundleId);
                        }
                    }
                }
            }
            return bundleUsedList;
        }

        /// <summary>
        /// Coroutine that prepares a scene's bundles before building. It returns at once without
        /// JSON text, and it reuses or caches the parsed tree in SceneData.jsonData so later steps
        /// avoid a second parse. The scene root must contain "objects". Only a scene marked
        /// "simplify" rebuilds the bundle table and queues downloads; for any other scene the id
        /// list stays empty and the wait loop below finishes at once.
        /// </summary>
        public IEnumerator InitSceneBundleForCombine()
        {

            if (string.IsNullOrEmpty(SceneData.jsonString))
            {
                yield break;
            }
            JsonData jsonData;
            if (SceneData.jsonData != null)
            {
                jsonData = SceneData.jsonData;
            }
            else
            {
                jsonData = JsonMapper.ToObject(SceneData.jsonString);
                SceneData.jsonData = jsonData;
            }
            List<string> bundleUsedInCombineList = new List<string>();
            JsonData worldObjectData = jsonData.Inst_Object["objects"];
            
            if (jsonData.ContainsKey("simplify"))
            {
                // 场景去除重复加载 v1.7.4-5.17
                JsonData bIdListJData = jsonData.Inst_Object["bIdList"];
                InitSceneBundleInfo(bIdListJData);

                // Each world contributes the floor plans of all its buildings ("bds") and, from
                // its own "plan" section, only the first floor, because that loop breaks after one
                // entry.
                foreach (KeyValuePair<string, JsonData> worldJsonData in worldObjectData.Inst_Object)
                {
                    string worldId = worldJsonData.Key;
                    JsonData worldValue = worldJsonData.Value;

                    if (worldValue.Inst_Object.ContainsKey("bds"))
                    {
                        foreach (KeyValuePair<string, JsonData> bdJsonData in worldValue["bds"].Inst_Object)
                        {
                            string bdId = bdJsonData.Key.ToString();
                            JsonData bdValue = bdJsonData.Value;

                            foreach (KeyValuePair<string, JsonData> planData in bdValue["plans"].Inst_Object)
                            {
                                string floorId = planData.Key.ToString();
                                JsonData floorValue = planData.Value;

                                bundleUsedInCombineList.AddRange(GetAllCombineUsedBundlesInFloorPlan(floorValue));
                            }
                        }
                    }
                    if (worldValue.Inst_Object.ContainsKey("plan"))
                    {
                        foreach (KeyValuePair<string, JsonData> data in worldValue["plan"].Inst_Object)
                        {
                            string floorId = data.Key.ToString();
                            JsonData floorData = data.Value;
                            bundleUsedInCombineList.AddRange(GetAllCombineUsedBundlesInFloorPlan(floorData));
                            break;
                        }
                    }
                }
                // The whole table is appended as well, so every bundle listed in bIdList is
                // requested even if no plan references it. The list can now hold repeats; the
                // ready/request check below queues each bundle only once.
                bundleUsedInCombineList.AddRange(bundleIdUsedList);
                for (int i = 0; i < bundleUsedInCombineList.Count; i++)
                {
                    string bundleId = bundleUsedInCombineList[i];
                    int idx = bundleIdUsedList.IndexOf(bundleId);
                    BundleObj bundleObj = null;
                    // An id missing from the table is handled as a custom texture path. The part
                    // after the last "/" becomes the library id, with a four-character ".jpg" or
                    // ".png" suffix stripped and used as the extension; otherwise the extension
                    // defaults to "jpg". For example, "tex/abc.png" gives id "abc" and extension
                    // "png". If the library has no such entry, it is created as a Texture with
                    // version "1".
                    if (idx == -1)
                    {
                        // 添加自定义贴图加载
                        string ext = "jpg";
                        string lastStr = bundleId.Substring(bundleId.LastIndexOf("/") + 1);
                        //去掉自定义贴图后缀 v1.7.4-5.25
                        if (bundleId.EndsWith(".jpg") || bundleId.EndsWith(".png"))
                        {
                            lastStr = lastStr.Substring(0, lastStr.Length - 4);
                            ext = bundleId.Substring(bundleId.LastIndexOf(".") + 1);
                        }
                        BundleObj customTexObj = BundleLibrary.Instance.FindBundleObj(lastStr);
                        if (customTexObj == null)
                        {
                            customTexObj = BundleLibrary.Instance.FindOrCreateBundleObj(lastStr, BundleType.Texture, "1", ext);
                        }
                        bundleObj = customTexObj;
                    }
                    else
                    {
                        // An empty type list means the table held only bare ids, so only bundles
                        // the library already knows can be used, and unknown ones are skipped.
                        // Otherwise the table's type and version are used, with the extension
                        // taken from an image suffix if present and "jpg" when it is empty.
                        if (bundleTypeList.Count != 0)
                        {
                            BundleType type = bundleTypeList[idx];
                            string ver = bundleVersionList[idx];
                            string ext = bundleExtList[idx];
                            // 添加自定义贴图加载
                            string lastStr = bundleId.Substring(bundleId.LastIndexOf("/") + 1);
                            if (bundleId.EndsWith(".jpg") || bundleId.EndsWith(".png"))
                            {
                                lastStr = lastStr.Substring(0, lastStr.Length - 4);
                                ext = bundleId.Substring(bundleId.LastIndexOf(".") + 1);
                            }
                            if (string.IsNullOrEmpty(ext))
                            {
                                ext = "jpg";
                            }
                            bundleObj = BundleLibrary.Instance.FindOrCreateBundleObj(bundleUsedInCombineList[i], type, ver, ext);
                        }
                        else
                        {
                            bundleObj = BundleLibrary.Instance.FindBundleObj(bundleUsedInCombineList[i]);
                        }
                        if (bundleObj == null)
                            continue;
                    }
                    // A download is queued only when the bundle is neither ready nor already
                    // requested, so repeated ids in the list queue once.
                    if (!bundleObj.ready && !bundleObj.request)
                    {
                        BundleLibrary.Instance.AddBundleRequest(bundleObj.id);
                    }
                }
                // One physics step passes after the requests are queued and before the waiting
                // begins.
                yield return new WaitForFixedUpdate();
            }
            
            // The count is held as a float, so i / count below is a floating fraction rather than
            // an integer division.
            float count = bundleUsedInCombineList.Count;
            for (int i = 0; i < bundleUsedInCombineList.Count; i++)
            {
                BundleObj bundleObj = BundleLibrary.Instance.FindBundleObj(bundleUsedInCombineList[i]);
                if (bundleObj == null)
                    continue;
                // The coroutine stays on this bundle, checking once per fixed update, until the
                // library marks it ready.
                while (!bundleObj.ready)
                {
                    yield return new WaitForFixedUpdate();
                }
                
                BaseApp.StepInfo info = BaseApp.Instance.GetStepInfo(BaseApp.StepInfo.WAIT_SCENEBUNDLES_DOWNLOAD);
                // Progress is reported after each bundle is ready. Example: basePercent 0.2,
                // spacingPercent 0.3, 10 bundles, i = 5 gives 0.2 + 0.3 × 5 / 10 = 0.35. Because i
                // starts at 0, the last report is base + spacing × (n − 1) / n, just short of base
                // + spacing.
                float percent = info.basePercent + info.spacingPercent * i / count;
                BaseApp.Instance.ShowProgress(info.descript, percent);
            }
        }

        /// <summary>
        /// Returns the bundle's used index, appending the id when it is new. Example: with [a, b],
        /// "b" gives 1 and "c" is added and gives 2. An appended id has no metadata, so the
        /// accessors below return their defaults for it.
        /// </summary>
        public int GetUsedIndexByBundleId(string bundleId)
        {
            if (bundleIdUsedList.Contains(bundleId))
            {
                return bundleIdUsedList.IndexOf(bundleId);
            }

            bundleIdUsedList.Add(bundleId);
            return bundleIdUsedList.Count - 1;
        }

        /// <summary>
        /// The index is not range-checked, so an index outside the id list makes the List indexer
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public string GetBundleIdByUsedIndex(int index)
        {
            return bundleIdUsedList[index].ToString();
        }

        /// <summary>
        /// An index outside the version list, whether negative or past the end, returns "0" rather
        /// than throwing. This covers ids added without metadata.
        /// </summary>
        public string GetBundleVersionByUsedIndex(int index)
        {
            if (index > bundleVersionList.Count - 1 || index < 0)
            {
                return "0";
            }

            return bundleVersionList[index].ToString();
        }
        /// <summary>
        /// Out-of-range indices return Vector3.zero, the same value stored for textures with no
        /// size.
        /// </summary>
        public Vector3 GetBundleSizeByUsedIndex(int index)
        {
            if (index > bundleSizeList.Count - 1 || index < 0)
            {
                return Vector3.zero;
            }

            return bundleSizeList[index];
        }

        /// <summary>
        /// Out-of-range indices return an empty title.
        /// </summary>
        public string GetBundleTitleByUsedIndex(int index)
        {
            if (index > bundleTitleList.Count - 1 || index < 0)
            {
                return string.Empty;
            }
            return bundleTitleList[index];
        }

        /// <summary>
        /// Out-of-range indices return Placement, the same fallback InitSceneBundleInfo uses for an
        /// unknown type name.
        /// </summary>
        public BundleType GetBundleTypeByUsedIndex(int index)
        {
            if (index > bundleTypeList.Count - 1 || index < 0)
            {
                return BundleType.Placement;
            }
            return bundleTypeList[index];
        }

        /// <summary>
        /// Out-of-range indices return "jpg", the same default extension used when the combine step
        /// meets an empty extension.
        /// </summary>
        public string GetBundleExtByUsedIndex(int index)
        {
            if (index > bundleExtList.Count - 1 || index < 0)
            {
                return "jpg";
            }
            return bundleExtList[index];
        }
        /// <summary>
        /// Flattens a floor plan's child lists into one new list in a fixed order: groups,
        /// placements, doors/windows, corners, walls, routes, pipelines, leak-water lines, 3D
        /// texts, waypoints, curve lines, arrow lines, arrow data lines, and finally rooms. The
        /// plan's own lists are read, not changed.
        /// </summary>
        protected List<BaseObject> GetFloorPlanChildren(FloorPlan plan)
        {
            List<BaseObject> children = new List<BaseObject>();
            for (int j = 0; j < plan.groupList.Count; j++)
            {
                children.Add(plan.groupList[j]);
            }
            for (int j = 0; j < plan.placementList.Count; j++)
            {
                BaseObject obj = plan.placementList[j];
                children.Add(obj);
            }
            for (int j = 0; j < plan.doorOrWindowList.Count; j++)
            {
                children.Add(plan.doorOrWindowList[j]);
            }

            for (int j = 0; j < plan.cornerList.Count; j++)
            {
                WallCorner obj = plan.cornerList[j];
                children.Add(obj);
            }
            for (int j = 0; j < plan.wallList.Count; j++)
            {
                Wall obj = plan.wallList[j];
                children.Add(obj);
            }
            for (int j = 0; j < plan.routeList.Count; j++)
            {
                Route child = plan.routeList[j];
                children.Add(child);
            }
            for (int j = 0; j < plan.pipeLineList.Count; j++)
            {
                PipeLine child = plan.pipeLineList[j];
                children.Add(child);
            }
            for (int j = 0; j < plan.leakWaterLineList.Count; j++)
            {
                LeakWaterLine child = plan.leakWaterLineList[j];
                children.Add(child);
            }
            for (int j = 0; j < plan.text3DList.Count; j++)
            {
                Text3D child = plan.text3DList[j];
                children.Add(child);
            }
            for (int j = 0; j < plan.wayPointList.Count; j++)
            {
                WayPoint child = plan.wayPointList[j];
                children.Add(child);
            }
            for (int j = 0; j < plan.curveLineList.Count; j++)
            {
                CurveLine child = plan.curveLineList[j];
                children.Add(child);
            }
            for (int j = 0; j < plan.arrowLineList.Count; j++)
            {
                ArrowLine child = plan.arrowLineList[j];
                children.Add(child);
            }
            for (int j = 0; j < plan.arrowDataLineList.Count; j++)
            {
                ArrowLine child = plan.arrowDataLineList[j];
                children.Add(child);
            }

            // Rooms are included only when the plan's loadVersion02 flag is false.
            if (plan.loadVersion02 == false)
            {
                for (int j = 0; j < plan.roomList.Count; j++)
                {
                    Room room = plan.roomList[j];
                    children.Add(room);
                }
            }

            return children;
        }

        /// <summary>
        /// The base coroutine waits one physics step; an override does the delayed building.
        /// </summary>
        public virtual IEnumerator DelayBuild()
        {
            yield return new WaitForFixedUpdate();
        }

        /// <summary>
        /// Writes a "stats" object summarizing the current world. It counts buildings and sums
        /// their areas, adds the world plan's area, and counts video probes plus the probes and
        /// placements with data reception enabled. Each key is written only when its value is above
        /// zero, so an empty world writes "stats": {}. Areas are written as strings with three
        /// decimals; for example, 1234.5 becomes "1234.500".
        /// </summary>
        protected void SaveStatsInfo(JsonWriter jsonWriter)
        {
            int bdCount = World.current.buildingList.Count;
            double bdArea = 0; ;
            for (int i = 0; i < bdCount; i++)
            {
                Building building = World.current.buildingList[i];
                bdArea += building.GetArea();
            }
            double planArea = World.current.plan.GetArea();

            ObjectManager objectManager = ObjectManager.Instance;
            int listObjCount = objectManager.objectList.Count;
            int probeCount = 0;
            int recvDataCount = 0;
            for (int i = 0; i < listObjCount; i++)
            {
                BaseObject obj = objectManager.objectList[i];
                // The class id decides the type, and the object is then cast with "as" to read
                // ReceiveDataEnabled.
                if (obj.ClsID == ObjectFactory.CLSID_VIDEOPROBE)
                {
                    probeCount++;
                    VideoProbe probe = obj as VideoProbe;
                    if (probe.ReceiveDataEnabled)
                    {
                        recvDataCount++;
                    }
                }
                else if (obj.ClsID == ObjectFactory.CLSID_PLACEMENT)
                {
                    Placement placement = obj as Placement;
                    if (placement.ReceiveDataEnabled)
                    {
                        recvDataCount++;
                    }
                }
            }

            jsonWriter.WritePropertyName("stats");
            jsonWriter.WriteObjectStart();
            // buildingCount is written as a JSON number, while the probe and receiver counts below
            // are written as strings.
            if (bdCount > 0)
            {
                jsonWriter.WritePropertyName("buildingCount");
                jsonWriter.Write(bdCount);
            }
            if (bdArea > 0)
            {
                jsonWriter.WritePropertyName("totalBuildingArea");
                jsonWriter.Write(bdArea.ToString("F3"));
            }
            if (planArea > 0)
            {
                jsonWriter.WritePropertyName("campusArea");
                jsonWriter.Write(planArea.ToString("F3"));
            }
            if (probeCount > 0)
            {
                jsonWriter.WritePropertyName("videoProbeCount");
                jsonWriter.Write(probeCount.ToString());
            }
            if (recvDataCount > 0)
            {
                jsonWriter.WritePropertyName("receiveDataCount");
                jsonWriter.Write(recvDataCount.ToString());
            }
            jsonWriter.WriteObjectEnd();
        }

        /// <summary>
        /// Writes nothing while a building is current, so saved camera info records only a view
        /// taken from outside any building. Eye and target are stored as StringConverter strings
        /// that LoadCameraFromJson parses back.
        /// </summary>
        protected void SaveCameraToJson(JsonWriter jsonWriter)
        {
            if (Building.current != null) return;
            jsonWriter.WritePropertyName("camInfo");
            jsonWriter.WriteObjectStart();
            jsonWriter.WritePropertyName("eye");
            jsonWriter.Write(StringConverter.ToString(OrbitCamera.Instance.cam.transform.position));
            jsonWriter.WritePropertyName("target");
            jsonWriter.Write(StringConverter.ToString(OrbitCamera.Instance.target.transform.position));
            jsonWriter.WriteObjectEnd();
        }

        public void LoadMaterials(JsonData jsonData)
        {
            MatManager.Instance.Load(jsonData);
        }

        /// <summary>
        /// With no "camInfo" key, camInfo keeps its previous value. Otherwise it is replaced by a
        /// new two-slot array, and a missing "eye" or "target" leaves that slot at Vector3.zero.
        /// </summary>
        protected void LoadCameraFromJson(JsonData jsonData)
        {
            if (!jsonData.Inst_Object.ContainsKey("camInfo"))
            {
                return;
            }
            JsonData cameraData = jsonData.Inst_Object["camInfo"];
            camInfo = new Vector3[2];
            if (cameraData.Inst_Object.ContainsKey("eye"))
            {
                camInfo[0] = StringConverter.ParseVector3(cameraData["eye"].ToString());
            }
            if (cameraData.Inst_Object.ContainsKey("target"))
            {
                camInfo[1] = StringConverter.ParseVector3(cameraData["target"].ToString());
            }
        }
        /// <summary>
        /// Reads the "hidden", "freezen" and "pickable" id lists and sets each flag to true. Flags
        /// are only set, never cleared; with the base CreateDisplaySetting the cached instance is
        /// reused, so the loaded flags merge with ones already present. Without a "displaySetting"
        /// key, nothing changes.
        /// </summary>
        protected void LoadDisplaySetting(JsonData jsonData)
        {
            if (!jsonData.Inst_Object.ContainsKey("displaySetting"))
            {
                return;
            }

            displaySetting = CreateDisplaySetting();
            JsonData displaySettingData = jsonData["displaySetting"] as JsonData;
            if (displaySettingData.ContainsKey("hidden"))
            {
                JsonData hiddenList = displaySettingData["hidden"] as JsonData;
                for (int i = 0; i < hiddenList.Count; i++)
                {
                    string id = hiddenList[i].ToString();
                    displaySetting.SetHidden(id, true);
                }
            }
            if (displaySettingData.ContainsKey("freezen"))
            {
                JsonData freezenList = displaySettingData["freezen"] as JsonData;
                for (int i = 0; i < freezenList.Count; i++)
                {
                    string meshPath = freezenList[i].ToString();
                    displaySetting.SetFreezen(meshPath, true);
                }
            }
            if (displaySettingData.ContainsKey("pickable"))
            {
                JsonData pickableList = displaySettingData["pickable"] as JsonData;
                for (int i = 0; i < pickableList.Count; i++)
                {
                    string id = pickableList[i].ToString();
                    displaySetting.SetPickable(id, true);
                }
            }
        }
        /// <summary>
        /// Writes the three flag lists, each only when it is non-empty. Ids no longer present in
        /// ObjectManager's object dictionary are dropped, so a list whose ids are all gone is
        /// written as an empty array.
        /// </summary>
        protected void SaveDisplaySetting(JsonWriter jsonWriter)
        {
            displaySetting = CreateDisplaySetting();
            jsonWriter.WritePropertyName("displaySetting");
            jsonWriter.WriteObjectStart();
            Dictionary<string, BaseObject> objDict = ObjectManager.Instance.objectDict;
            if (displaySetting.FreezenList.Count > 0)
            {
                jsonWriter.WritePropertyName("freezen");
                jsonWriter.WriteArrayStart();
                foreach (string id in displaySetting.FreezenList)
                {
                    if (objDict.ContainsKey(id))
                    {
                        jsonWriter.Write(id);
                    }
                }
                jsonWriter.WriteArrayEnd();
            }

            if (displaySetting.HiddenList.Count > 0)
            {
                jsonWriter.WritePropertyName("hidden");
                jsonWriter.WriteArrayStart();
                foreach (string id in displaySetting.HiddenList)
                {
                    if (objDict.ContainsKey(id))
                    {
                        jsonWriter.Write(id);
                    }
                }
                jsonWriter.WriteArrayEnd();
            }
            if (displaySetting.PickableList.Count > 0)
            {
                jsonWriter.WritePropertyName("pickable");
                jsonWriter.WriteArrayStart();
                foreach (string id in displaySetting.PickableList)
                {
                    if (objDict.ContainsKey(id))
                    {
                        jsonWriter.Write(id);
                    }
                }
                jsonWriter.WriteArrayEnd();
            }
            jsonWriter.WriteObjectEnd();
        }

        /// <summary>
        /// Writes a "census" array of three strings in the order object count, triangle count,
        /// texture count. The key is omitted when no CensusManager instance exists.
        /// </summary>
        protected void SaveCensusInfo(JsonWriter jsonWriter)
        {
            if (CensusManager.Instance != null)
            {
                jsonWriter.WritePropertyName("census");
                jsonWriter.WriteArrayStart();
                jsonWriter.Write(CensusManager.Instance.objCount.ToString());
                jsonWriter.Write(CensusManager.Instance.triCount.ToString());
                jsonWriter.Write(CensusManager.Instance.texCount.ToString());
                jsonWriter.WriteArrayEnd();
            }
        }
        /// <summary>
        /// Assigns a default pick state by class id to every object the ObjectManager holds. Room
        /// and floor objects, and any class not listed, keep their current PickEnabled value.
        /// </summary>
        public void SetDefaultDisplaySetting()
        {
            displaySetting = CreateDisplaySetting();
            /**
            * 处理default隐藏物体
            * 制作GlobalTagTool类型的物体不会被选中
            * Step1 场园所有物体按类型处理
            * GlobalTagTool=14类型，不会被选中，屏蔽
            * 建筑类型 都需要出来，可以选中(需要特别处理墙壁类型，消息点击事件不是代理到自身的）
            */

            List<BaseObject> objList = ObjectManager.Instance.objectList;
            for (int i = 0; i < objList.Count; i++)
            {
                BaseObject obj = objList[i];
                int clsId = obj.ClsID;
                                
                if (clsId == ObjectFactory.CLSID_BUILDING || clsId == ObjectFactory.CLSID_FLOORPLAN) // 建筑类型
                {
                    obj.PickEnabled = true; // 可以选中
                }
                else if (clsId == ObjectFactory.CLSID_ROOM)// 格物类型不能拾取
                {
                    
                }
                else if (clsId == ObjectFactory.CLSID_ROOF || clsId == ObjectFactory.CLSID_CEILING)// 屏幕
                {
                    obj.PickEnabled = false; // 不能被选中
                }
                else if (clsId == ObjectFactory.CLSID_HUNGCEILING) // 格子物体
                {
                    obj.PickEnabled = false;
                }
                else if (clsId == ObjectFactory.CLSID_FLOOR) // //房间设置床位
                {
                    BaseObject parent = obj.ParentObject.ParentObject as FloorPlan;
                }
                else if (clsId == ObjectFactory.CLSID_PLACEMENT || // Placement类型
                    clsId == ObjectFactory.CLSID_PLACEMENTGROUP || // Placement固定类型
                    clsId == ObjectFactory.CLSID_TEXT3D || // 浄墙
                    clsId == ObjectFactory.CLSID_POLYGON || // 小楼梯
                    clsId == ObjectFactory.CLSID_PIPELINE || // 标签
                    clsId == ObjectFactory.CLSID_LEAKWATERLINE || // 大楼梯
                    clsId == ObjectFactory.CLSID_ROUTE || // 地面
                    clsId == ObjectFactory.CLSID_CURVELINE || // 路径物体
                    clsId == ObjectFactory.CLSID_ARROWLINE || // 管道物体
                    clsId == ObjectFactory.CLSID_ARROWDATALINE //泄漏管道物体
                    )
                {
                    obj.PickEnabled = false; // 不能被选中
                }
                else if (clsId == ObjectFactory.CLSID_FACADE) // 通知类型
                {
                    obj.PickEnabled = true;  // 可以被选中
                }
            }
            // This pass runs after the class-based one, so every facade and group of each building
            // ends up pickable, whatever its class id decided above.
            for (int i = 0; i < World.current.buildingList.Count; i++)
            {
                for (int j = 0; j < World.current.buildingList[i].facadeList.Count; j++)
                {
                    BaseObject floor = World.current.buildingList[i].facadeList[j];
                    floor.PickEnabled = true;
                }

                for (int j = 0; j < World.current.buildingList[i].groupList.Count; j++)
                {
                    BaseObject floor = World.current.buildingList[i].groupList[j];
                    floor.PickEnabled = true;
                }
            }
        }
    }
}
