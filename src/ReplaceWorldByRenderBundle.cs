/*
 * Maps a pre-rendered scene bundle onto the loaded world. ParseSceneJson walks the scene JSON's
 * objects, buildings and plans to record which IDs are rooms and which are walls with their class
 * IDs. ParseRenderedBundle must run after it: it walks the bundle's transform tree, grouping wall,
 * ceiling and roof children by their parent's ID and storing room transforms in PlanRoomsDic.
 * FloorPlan.Build then calls ReplaceRoomInfo for each room found there, which copies the baked
 * floor mesh onto the room's floor.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using Dranonor;

public class ReplaceWorldByRenderBundle : MonoBehaviour
{  
    /// <summary>
    /// Maps object IDs to class IDs and is filled by ParseFloorPlanJson. Dictionary.Add throws if
    /// the same ID is parsed twice.
    /// </summary>
    Dictionary<string, int> idToClsIdDic = new Dictionary<string, int>();

    public Dictionary<string, List<Transform>> PlanWallsDic = new Dictionary<string, List<Transform>>();

    public Dictionary<string, List<Transform>> PlanCeilingsDic = new Dictionary<string, List<Transform>>();

    public Dictionary<string, List<Transform>> PlanRoofsDic = new Dictionary<string, List<Transform>>();

     /// <summary>
     /// Maps each room ID to its transform in the rendered bundle. FloorPlan.Build reads it.
     /// </summary>
     public Dictionary<string, Transform> PlanRoomsDic = new Dictionary<string, Transform>();



    /// <summary>
    /// Set in Awake, so it is only valid once this component has woken.
    /// </summary>
    public static ReplaceWorldByRenderBundle Instance { get; private set; }
    
	// Use this for initialization
	void Start () {
		
	}

    void Awake()
    {
        Instance = this;
    }

    // Update is called once per frame
    void Update () {
		
	}

    /// <summary>
    /// For each child of the baked room transform, copies the first grandchild's mesh and materials
    /// onto the room's floor object. It adds a MeshFilter or MeshRenderer when absent, plus a
    /// MeshCollider. A child is skipped when the floor's texture bundle has a scriptKey, or when
    /// the grandchild lacks a MeshFilter or has no "fl" in its name.
    /// </summary>
    public void ReplaceRoomInfo(Room room, Transform trans)
    {
        
        int count = trans.childCount;
        for (int i = 0; i < count; i ++)
        {
            Transform ft = trans.GetChild(i);
            Floor floor = room.GetFloor();
            BundleObj fbundle = BundleLibrary.Instance.FindBundleObj(floor.TextureBundleID);
            if (!string.IsNullOrEmpty(fbundle.scriptKey))
            {
                continue;
            }
            Transform child = ft.GetChild(0);
            MeshFilter childFilter = child.GetComponent<MeshFilter>();

            if (child.name.IndexOf("fl") == -1 || childFilter == null)
            {
                continue;
            }

            MeshFilter meshFilter = floor.gameObject.GetComponent<MeshFilter>();
            if (meshFilter == null)
            {
                meshFilter = floor.gameObject.AddComponent<MeshFilter>();
            }
            MeshRenderer meshRenderer = floor.gameObject.GetComponent<MeshRenderer>();
            if (meshRenderer == null)
            {
                meshRenderer = floor.gameObject.AddComponent<MeshRenderer>();
            }
            meshRenderer.useLightProbes = false;
            meshRenderer.reflectionProbeUsage =  UnityEngine.Rendering.ReflectionProbeUsage.Off;
            MeshFilter meshFilter1 = floor.gameObject.GetComponent<MeshFilter>();
            meshFilter.mesh = childFilter.mesh;
            meshRenderer.materials = child.GetComponent<MeshRenderer>().materials;
            floor.gameObject.AddComponent<MeshCollider>();

            floor.CacheRenderer = meshRenderer;

        }

    }

    /// <summary>
    /// Expects a top-level objects key. Plans found directly on an object and plans inside its
    /// buildings all end up in ParseFloorPlanJson.
    /// </summary>
    public void ParseSceneJson(JsonData jsonData)
    {
        //Parse Buildgings
        JsonData jsonObj = jsonData.Inst_Object["objects"];
        foreach (KeyValuePair<string, JsonData> pair in jsonObj.Inst_Object)
        {
            string key = pair.Key;
            JsonData jsonObject = pair.Value;

            if (jsonObject.Inst_Object.ContainsKey("bds"))
            {
                foreach (KeyValuePair<string, JsonData> pchild in jsonObject["bds"].Inst_Object)
                {
                    string ckey = pchild.Key.ToString();

                    JsonData jsonBuilding = pchild.Value;
                    ParseBuildingJson(jsonBuilding);                    
                }
            }
            if (jsonObject.Inst_Object.ContainsKey("plan"))
            {
                foreach (KeyValuePair<string, JsonData> pchild in jsonObject["plan"].Inst_Object)
                {
                    string ckey = pchild.Key.ToString();

                    JsonData jsonObj1 = pchild.Value;
                    ParseFloorPlanJson(jsonObj1);
                }
            }

        }
    }

    

    /// <summary>
    /// Every building must have a plans object. Each of its plans is parsed the same way as a
    /// world-level plan.
    /// </summary>
    private void ParseBuildingJson(JsonData jsonData)
    {
        {
            foreach (KeyValuePair<string, JsonData> pchild in jsonData["plans"].Inst_Object)
            {
                string ckey = pchild.Key.ToString();

                JsonData jsonObj = pchild.Value;
                ParseFloorPlanJson(jsonObj);
            }
        }
    }

    /// <summary>
    /// Parse the json data for scene.json file
    /// </summary>
    /// <param name="jsonData"></param>
    private void ParseFloorPlanJson(JsonData jsonData)
    {
       // Room IDs are recorded as ClassID.Room, while walls keep the clsId from their own JSON.
       if(jsonData.Inst_Object.ContainsKey("rooms"))
        {
            foreach (KeyValuePair<string, JsonData> pchild in jsonData["rooms"].Inst_Object)
            {
                string ckey = pchild.Key.ToString();
                idToClsIdDic.Add(ckey, ClassID.Room);
            }
        }
        if (jsonData.Inst_Object.ContainsKey("walls"))
        {
            foreach (KeyValuePair<string, JsonData> pair in jsonData["walls"].Inst_Object)
            {
                string key = pair.Key.ToString();

                JsonData childJsonData = pair.Value;

                idToClsIdDic.Add(key, int.Parse(childJsonData["clsId"].ToString()));

                
            }
        }
    }

    /// <summary>
    /// Returns the second '_'-separated part of any name containing "ID": for example, "ID_r7_x"
    /// gives "r7". Names without "ID" give null.
    /// </summary>
    private string GetID(string name)
    {
        if(name.IndexOf("ID") != -1)
        {
            string[] infos = name.Split('_');
            return infos[1];
        }
        return null;
    }
    /// <summary>
    /// ParseRenderedBundle
    /// </summary>
    /// <param name="trans"></param>
    public void ParseRenderedBundle(Transform trans)
    {
        // Recursive walk over the bundle's transform tree. A child whose name contains Wall,
        // Ceiling or Roof, checked in that order, is filed under the ID taken from the parent's
        // name. Any other child is checked for a room ID known from the scene JSON: a room is
        // stored and not descended into, and everything else is searched recursively.
        int count = trans.childCount;
        for(int i = 0; i < count; i ++)
        {
            Transform child = trans.GetChild(i);
            if (child.name.IndexOf("Wall") != -1)
            {
                 string id = GetID(trans.name);
                 if (!PlanWallsDic.ContainsKey(id))
                 {
                        PlanWallsDic.Add(id, new List<Transform>());
                 }
                 List<Transform> transforms = PlanWallsDic[id];
                 transforms.Add(child);
            }
            else if (child.name.IndexOf("Ceiling") != -1)
            {
                string id = GetID(trans.name);
                if (!PlanCeilingsDic.ContainsKey(id))
                {
                    PlanCeilingsDic.Add(id, new List<Transform>());
                }
                List<Transform> transforms = PlanCeilingsDic[id];
                transforms.Add(child);
            }
            else if (child.name.IndexOf("Roof") != -1)
            {
                string id = GetID(trans.name);
                if (!PlanRoofsDic.ContainsKey(id))
                {
                    PlanRoofsDic.Add(id, new List<Transform>());
                }
                List<Transform> transforms = PlanRoofsDic[id];
                transforms.Add(child);
            }
           else
            {
                string id = GetID(child.name);
                if (id != null)
                {
                    if (idToClsIdDic.ContainsKey(id))
                    {
                        int clsId = idToClsIdDic[id];
                        if (clsId == ClassID.Room)
                        {                           
                            PlanRoomsDic.Add(id, child);
                            continue;
                        }
                    }
                }
                ParseRenderedBundle(child);
            }
        }

    }
   
    
}
