/*
 * Sets every wall of one building to a new height by rebuilding preview walls from the stored
 * scene JSON. With the recovery flag set, it undoes that instead. A normal Execute hides the
 * building's current combined walls, reloads its walls and corners into per-plan
 * DelegateForPreviewCombine objects, applies the height and builds them, then combines them into
 * new objects. The hidden originals and the new objects are kept in static lists. That shared
 * state lets a later instance with "recovery" true show the originals again and destroy the new
 * objects.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using TorveLin;
using Dranonor;

namespace QuameLor
{
    public class CmdSetAllWallHeightInBuilding : ObjectCommand
    {
        /// <summary>
        /// Default height, used when the JSON has no "height" key.
        /// </summary>
        public float height = 3.0f;
        private string buildingId;
        /// <summary>
        /// Set from "recovery" in the JSON; it picks which of the two branches Execute runs.
        /// </summary>
        public bool isRecovery;
        /// <summary>
        /// Plans loaded by LoadWallAndCorner during this Execute. BuildWallAndCorner and
        /// CombineWalls work only on these plans.
        /// </summary>
        private List<FloorPlan> planList = new List<FloorPlan>();

        public CmdSetAllWallHeightInBuilding()
        {
            planList.Clear();
        }

        /// <summary>
        /// 用于恢复的属性
        /// </summary>
        private static List<GameObject> orgCombineWallList = new List<GameObject>();
        /// <summary>
        /// Both lists are static, so they carry over from the command that set the heights to a
        /// separate instance run with recovery. Each recovery run clears both.
        /// </summary>
        private static List<GameObject> newCombineWallList = new List<GameObject>();

        public override void Execute()
        {
            if (isRecovery)
            {
                //恢复合并的墙体显示
                for (int i = 0; i < orgCombineWallList.Count; i++)
                {
                    GameObject go = orgCombineWallList[i];
                    go.SetActive(true);
                }
                for (int i = 0; i < newCombineWallList.Count; i++)
                {
                    GameObject go = newCombineWallList[i];
                    // Finds the owning plan through the parent chain, so the new object is taken
                    // out of plan.combineWallList before it is destroyed.
                    FloorPlan plan = GetFloorPlan(go.transform);
                    plan.combineWallList.Remove(go);
                    // Detaches the object first, because Destroy takes effect at the end of the
                    // frame and the parent would list it until then.
                    go.transform.parent = null;
                    GameObject.Destroy(go);
                }
                orgCombineWallList.Clear();
                newCombineWallList.Clear();
            }
            else
            {
                //设置墙的高度
                BaseObject baseobject = FindObject();
                // When no target object is found, nothing is hidden or rebuilt.
                if (baseobject!=null)
                {
                    // Saved so that LoadSceneJson loads only the plans of this building.
                    buildingId = baseobject.ID;
                    Building building = baseobject as Building;
                    for (int i = 0; i < building.planList.Count; i++)
                    {
                        FloorPlan plan = building.planList[i] as FloorPlan;
                        // Collects the current combined walls of every plan in the building so
                        // they can be hidden now and shown again on recovery.
                        orgCombineWallList.AddRange(plan.combineWallList);

                    }
                    //隐藏合并的墙体
                    for (int i = 0; i < orgCombineWallList.Count; i++)
                    {
                        orgCombineWallList[i].SetActive(false);
                    }
                    //重新加载墙体数据,以及Corners
                    LoadSceneJson();
                    //加载新的/墙体Corners
                    BuildWallAndCorner();
                    //合并墙体，重新计算模型是否在合并区域内
                    CombineWalls();
                }    
            }
        }

        private FloorPlan GetFloorPlan(Transform trans)
        {
            // Walks from trans up to the root and returns the FloorPlan on the first object whose
            // tag is not "Untagged". Returns null when every level is untagged or that object has
            // no FloorPlan.
            for ( Transform t = trans ; t != null ; t=t.parent)
            {
                if(!t.CompareTag("Untagged"))
                {
                    return t.gameObject.GetComponent<FloorPlan>();
                }
            }
            return null;
        }
        
        /// <summary>
        /// 合并墙体
        /// </summary>
        public void CombineWalls()
        {
            // Clears processors left by earlier combines, so BuildProcessors handles only this
            // command's plans.
            CombineManager.Instance.CombineProcessorList.Clear();
            for (int i = 0; i < planList.Count; i++)
            {
                FloorPlan plan = planList[i];
                // The straight and prefab walls of each plan's preview delegate are queued
                // separately.
                CombineManager.Instance.CombineStraightWall(plan, plan.delegateForPreviewCombine.Walls);
                CombineManager.Instance.CombinePrefabWall(plan, plan.delegateForPreviewCombine.Walls);
            }
            CombineManager.Instance.BuildProcessors();

            List<CombineObject> allCombineobjects = CombineManager.Instance.GetAllCombineObjects();
            for (int i = 0; i < allCombineobjects.Count; i++)
            {
                CombineObject combineObject = allCombineobjects[i];
                Dranonor.FloorPlan plan = combineObject.AttachPlan;
                // Only combine objects whose plan still lists original combined walls are tracked
                // and moved. For example, if the plan's first original sits at local (0,3,0), the
                // new object is placed at (0,3,0) too.
                if (plan.combineWallList.Count > 0)
                {
                    var orgPos = plan.combineWallList[0].transform.localPosition;
                    // Recorded in the static list so that a recovery run can destroy it.
                    newCombineWallList.Add(combineObject.GameObj);
                    combineObject.GameObj.transform.localPosition = orgPos;
                }
            }
        }

        /// <summary>
        /// 根据新的高度创建wall和corner
        /// </summary>
        public void BuildWallAndCorner()
        {
            // Gives every wall of each loaded plan the same height, then Build creates that plan's
            // geometry from it.
            for (int i = 0; i < planList.Count; i++)
            {
                DelegateForPreviewCombine delegateForPreviewCombine = planList[i].delegateForPreviewCombine;
                List<Core_Wall> wallList = delegateForPreviewCombine.Walls;
                List<Core_WallCorner> cornerList = delegateForPreviewCombine.Corners;
                for (int c = 0; c < wallList.Count; c++)
                {
                    Core_Wall wall = wallList[c];
                    wall.Height = height;
                }
                delegateForPreviewCombine.Build();
            }
        }
        
        /// <summary>
       /// 加载墙数据
       /// </summary>
       private void LoadWallAndCorner(JsonData jsonData,string planId)
        {
           // A fresh delegate per plan replaces any earlier plan.delegateForPreviewCombine, and
           // the plan and delegate are linked both ways.
           DelegateForPreviewCombine delegateForPreviewCombine = new DelegateForPreviewCombine();
            FloorPlan plan = Dranonor.ObjectManager.Instance.FindObject<FloorPlan>(planId);
            // Adds to the planList field, which BuildWallAndCorner and CombineWalls read next.
            planList.Add(plan);          
            plan.delegateForPreviewCombine = delegateForPreviewCombine;
            delegateForPreviewCombine.Plan = plan;
            //载入角落
            if (jsonData.Inst_Object.ContainsKey("corners"))
            {
                foreach (KeyValuePair<string, JsonData> kvp in jsonData["corners"].Inst_Object)
                {
                    string cornerId = kvp.Key.ToString();
                    JsonData cornerData = kvp.Value;
                    delegateForPreviewCombine.LoadWallCorner(cornerId, cornerData);
                }
            }

            //载入墙体
            if (jsonData.Inst_Object.ContainsKey("walls"))
            {
                foreach (KeyValuePair<string, JsonData> kvp in jsonData["walls"].Inst_Object)
                {
                    //载入墙体自身数据
                    string wallId = kvp.Key.ToString();
                    JsonData wallData = kvp.Value;
                    // Invalid wall data is logged and skipped, and the remaining walls still load.
                    if (!delegateForPreviewCombine.IsWallDataValid(wallData))
                    {
                        Debug.LogWarning("wall " + wallId + " data error,can not load");
                        continue;
                    }
                    // clsId picks the loader: the straight manual wall class id goes to
                    // LoadStraightWall, and any other id goes to LoadPrefabWall.
                    int clsId = int.Parse(wallData["clsId"].ToString());
                    Core_Wall wall = null;
                    if (clsId == ObjectFactory.CLSID_STRAIGHTMANUALWALL)
                    {
                        wall = delegateForPreviewCombine.LoadStraightWall(wallId, wallData);
                    }
                    else
                    {
                        wall = delegateForPreviewCombine.LoadPrefabWall(wallId, wallData);
                    }

                    //载入依附于墙体的对象数据
                    if (wall.IsShowStatus && wallData.Inst_Object.ContainsKey("dws"))
                    {
                        foreach (KeyValuePair<string, JsonData> data in wallData["dws"].Inst_Object)
                        {
                            string dwId = data.Key.ToString();
                            JsonData dwData = data.Value;
                            DoorOrWindow dw = Dranonor.ObjectManager.Instance.FindObject<DoorOrWindow>(dwId);
                            dw.CoreDoorOrWin.AttachWall = wall;
                            wall.AddDoorOrWin(dw.CoreDoorOrWin);
                        }
                    }
                }
            }
        }

        public void LoadSceneJson()
        {
            // Parses the whole stored scene string on every call.
            JsonData jsonData = JsonMapper.ToObject(SceneData.jsonString);

            // These locals are separate from the planList field. LoadWallAndCorner fills the
            // field, not this list.
            List<FloorPlan> planList = new List<FloorPlan>();
            List<JsonData> bldList = new List<JsonData>();

            var objects = jsonData.Inst_Object["objects"];
            // Plans are read only when the scene JSON has a "simplify" key. Otherwise no plans
            // load, and the build and combine steps get an empty list.
            if (jsonData.ContainsKey("simplify"))
            {
                JsonData buildingList = jsonData.Inst_Object["bIdList"];
                foreach (var kvp in objects.Inst_Object)
                {
                    string id = kvp.Key;
                    var obj = kvp.Value;
                    if (obj.Inst_Object.ContainsKey("bds"))
                    {
                        foreach (var data in obj["bds"].Inst_Object)
                        {
                            string chilId = data.Key.ToString();
                            // Skips every building except the one whose id Execute stored in
                            // buildingId.
                            if (!chilId.Equals(buildingId))
                                continue;

                            var chilObj = data.Value;
                            //载入楼层
                            foreach (var data2 in chilObj["plans"].Inst_Object)
                            {
                                string planId = data2.Key.ToString();
                                JsonData planData = data2.Value;
                                // Each plan under the matching building gets its own delegate,
                                // walls and corners.
                                LoadWallAndCorner(planData,planId);
                            }
                        }
                    }
                }
            }
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("height"))
            {
                // Parses the string form of the value; text that is not a number throws.
                height = float.Parse(jsonData["height"].ToString());
            }
            if (jsonData.ContainsKey("recovery"))
            {
                // bool.Parse accepts "true" or "false" in any letter case and throws on anything
                // else.
                isRecovery = bool.Parse(jsonData["recovery"].ToString());
            }
        }
    }
}
