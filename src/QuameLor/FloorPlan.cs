/*
 * Scene node for one floor plan. Awake builds a set of empty root transforms under the plan, one
 * for each kind of child object. LoadJson reads the plan's own fields and creates its routes,
 * text3Ds, way points, lines and pipes through the object manager. Build then turns the loaded
 * data into geometry, so LoadJson must run first: Build calls the preview-combine delegate that
 * LoadJson creates. When the world is being replaced by a rendered bundle, Build hands rooms
 * listed in ReplaceWorldByRenderBundle.PlanRoomsDic to that component instead of building them.
 */
using Dranonor;
using UnityEngine;
using LitJson;
using System.Collections.Generic;
using System.Globalization;
using Vectrosity;

namespace QuameLor
{
    public class FloorPlan : Dranonor.FloorPlan
    {
        /// <summary>
        /// Set by the first Build call. Later Build calls skip base.Build and only rebuild
        /// doors/windows, the preview combine and the rooms.
        /// </summary>
        public bool IsBuildedChildren;
        /// <summary>
        /// Created lazily by LoadJson with Plan pointing back to this plan. Build calls it, so it
        /// is null until LoadJson has run.
        /// </summary>
        public DelegateForPreviewCombine delegateForPreviewCombine;
        /// <summary>
        /// Creates one empty root per child-object category and parents each one under the plan.
        /// </summary>
        void Awake()
        {
            placementRoot = new GameObject("Placements").transform;
            wallRoot = new GameObject("Walls").transform;
            cornerRoot = new GameObject("Corners").transform;
            roomRoot = new GameObject("Rooms").transform;
            routeRoot = new GameObject("Routes").transform;
            text3DRoot = new GameObject("Text3Ds").transform;
            wayPointRoot = new GameObject("WayPoints").transform;
            heatmapObjRoot = new GameObject("HeatmapObjs").transform;
            posPointRoot = new GameObject("PosPoints").transform;
            pipeLineRoot = new GameObject("PipeLines").transform;
            leakWaterLineRoot = new GameObject("LeakWaterLines").transform;
            lineRoot = new GameObject("lines").transform;
            curveLineRoot = new GameObject("curveLines").transform;
            arrowLineRoot = new GameObject("arrowLines").transform;

            Transform selfTrans = transform;
            placementRoot.parent = selfTrans;
            wallRoot.parent = selfTrans;
            cornerRoot.parent = selfTrans;
            roomRoot.parent = selfTrans;
            routeRoot.parent = selfTrans;
            text3DRoot.parent = selfTrans;
            wayPointRoot.parent = selfTrans;
            heatmapObjRoot.parent = selfTrans;
            posPointRoot.parent = selfTrans;
            pipeLineRoot.parent = selfTrans;
            leakWaterLineRoot.parent = selfTrans;
            arrowLineRoot.parent = selfTrans;
            lineRoot.parent = selfTrans;
            curveLineRoot.parent = selfTrans;

            // Assigning Transform.parent keeps the world position, so zeroing localPosition puts
            // these roots at the plan's own origin.
            placementRoot.localPosition = Vector3.zero;
            wallRoot.localPosition = Vector3.zero;
            cornerRoot.localPosition = Vector3.zero;
            roomRoot.localPosition = Vector3.zero;
            routeRoot.localPosition = Vector3.zero;
            text3DRoot.localPosition = Vector3.zero;
            wayPointRoot.localPosition = Vector3.zero;
            heatmapObjRoot.localPosition = Vector3.zero;
            pipeLineRoot.localPosition = Vector3.zero;
            leakWaterLineRoot.localPosition = Vector3.zero;
            lineRoot.localPosition = Vector3.zero;
            // Needs the OrbitCamera singleton to exist when this component wakes, because it
            // subscribes Switch3D_CallBack to its OnChange3D event.
            OrbitCamera.Instance.OnChange3D += Switch3D_CallBack;

            //combine by wall 
            combineWallRoot = new GameObject("CombineWall").transform;
            combineWallRoot.parent = selfTrans;
            //combine by floor
            combineFloorRoot = new GameObject("CombineFloor").transform;
            combineFloorRoot.parent = selfTrans;
            //combine by ceiling
            combineCeilingRoot = new GameObject("CombineCeiling").transform;
            combineCeilingRoot.parent = selfTrans;
            //combine by roof
            combineRoofRoot = new GameObject("CombineRoof").transform;
            combineRoofRoot.parent = selfTrans;
            //combine by winOrDoor
            combineWinOrDoorRoot = new GameObject("CombineDoorOrWin").transform;
            combineWinOrDoorRoot.parent = selfTrans;
            combineWinOrDoorRoot.localPosition = Vector3.zero;
            //combine by placement
            combinePlacmentRoot = new GameObject("CombinePlacement").transform;
            combinePlacmentRoot.parent = selfTrans;
            combinePlacmentRoot.localPosition = Vector3.zero;

            doorOrWindowRoot = new GameObject("DoorOrWins").transform;
            doorOrWindowRoot.parent = selfTrans;
            doorOrWindowRoot.localPosition = Vector3.zero;

            arrowDataLineRoot = new GameObject("arrowDataLines").transform;
            arrowDataLineRoot.parent = selfTrans;
            arrowDataLineRoot.localPosition = Vector3.zero;

            polygonRoot = new GameObject("Polygon").transform;
            polygonRoot.parent = selfTrans;
            polygonRoot.localPosition = Vector3.zero;

            cubePolygonRoot = new GameObject("CubePolygon").transform;
            cubePolygonRoot.parent = selfTrans;
            cubePolygonRoot.localPosition = Vector3.zero;

            longCurvelineRoot = new GameObject("longCurveline").transform;
            longCurvelineRoot.parent = selfTrans;
            longCurvelineRoot.localPosition = Vector3.zero;


            longlineRoot = new GameObject("longline").transform;
            longlineRoot.parent = selfTrans;
            longlineRoot.localPosition = Vector3.zero;

            // The collider cube is created only once, with its renderer disabled. Its 30%-alpha
            // green transparent material only shows if the renderer is enabled later.
            if (colliderCube == null)
            {
                colliderCube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                colliderCube.name = "ColliderCube";
                colliderCube.transform.parent = transform;
                MeshRenderer cubeRenderer = colliderCube.GetComponent<MeshRenderer>();
                cubeRenderer.enabled = false;
                cubeRenderer.material = new Material(Shader.Find("Transparent/Diffuse"));
                cubeRenderer.material.color = new Color(0, 1, 0, 0.3f);
            }
        }

        /// <summary>
        /// If the parent is the world, the world takes this plan as its single plan. Any other
        /// parent is cast to Building, which lists the plan in planList and holds it under
        /// planRoot.
        /// </summary>
        protected override void NotifyParentChanged()
        {
            if (parentObject.ClsID == ObjectFactory.CLSID_WORLD)
            {
                transform.parent = parentObject.transform;
                World world = parentObject as World;
                world.plan = this;
            }
            else
            {
                Building building = parentObject as Building;
                building.planList.Add(this);
                transform.parent = building.planRoot;
            }
        }

        public override void Build()
        {
            // base.Build runs only on the first call. The flag is set afterwards either way.
            if (!IsBuildedChildren)
            {
                base.Build();
            }
            IsBuildedChildren = true;

            for (int i = 0; i < doorOrWindowList.Count; i++)
            {
                BaseObject baseObj = doorOrWindowList[i];
                baseObj.Build();
            }
            // Requires LoadJson to have created the delegate.
            delegateForPreviewCombine.Build();
            // Plans flagged as version 02 regenerate all rooms once. Clearing the flag means the
            // next Build builds rooms from roomList in the normal way.
            if (loadVersion02)
            {
                ReGenerateAllRooms.GenerateAllRooms(this);
                loadVersion02 = false;
            }
            else
            {
                // The normal path builds every room. In rendered-bundle mode, a room whose ID has
                // a baked transform in PlanRoomsDic takes the bundle's floor mesh instead, and
                // only rooms missing from the dictionary are built.
                if (!SceneLoader.Instance.IsReplaceWorldByRenderedBundle)
                {
                    for (int i = 0; i < roomList.Count; i++)
                    {
                        Room room = roomList[i];
                        room.Build();
                    }
                }
                else
                {
                    Dictionary<string, Transform> planRoomsDic = ReplaceWorldByRenderBundle.Instance.PlanRoomsDic;
                    for (int i = 0; i < roomList.Count; i++)
                    {
                        Room room = roomList[i];
                        if (planRoomsDic.ContainsKey(room.ID))
                        {
                            ReplaceWorldByRenderBundle.Instance.ReplaceRoomInfo(room, planRoomsDic[room.ID]);
                        }
                        else
                        {
                            room.Build();
                        }
                    }
                }
            }
            inited = true;
            BuildAfterCallback();
        }

        /// <summary>
        /// Recursively decides whether a placement group can be merged. It returns false as soon as
        /// any child placement or nested group is unsuitable. Children of other class IDs are
        /// ignored, so an empty clds object yields true.
        /// </summary>
        bool IsGroupShouldCombine(JsonData jsonData)
        {
            JsonData childJsons = jsonData["clds"];
            foreach (KeyValuePair<string, JsonData> pair in childJsons.Inst_Object)
            {
                string key = pair.Key.ToString();
                JsonData childJsonData = pair.Value;
                int clsId = (int)childJsonData["clsId"];
                if (clsId == ClassID.Placement)
                {
                    if (!IsPlacementShouldCombine(childJsonData))
                    {
                        return false;
                    }
                }
                else if (clsId == ClassID.PlacementGroup)
                {
                    if (!IsGroupShouldCombine(childJsonData))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// A placement cannot be combined when it carries a uid or AnimInfo key, or when its
        /// bundle's prefab contains any ParticleSystem. If the bundle is not found in the library,
        /// the placement counts as combinable. bIdx is resolved to a bundle ID through
        /// SceneLoader's used-bundle index.
        /// </summary>
        bool IsPlacementShouldCombine(JsonData jsonData)
        {
            if (jsonData.ContainsKey("uid") || jsonData.ContainsKey("AnimInfo"))
            {
                return false;
            }
            string bundleId = SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(jsonData["bIdx"].ToString()));
            BundleObj bundleObj = BundleLibrary.Instance.FindBundleObj(bundleId);
            if (bundleObj != null)
            {
                ParticleSystem[] particleSystems = bundleObj.prefab.GetComponentsInChildren<ParticleSystem>();
                if (particleSystems.Length != 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the plan's own fields first, then creates child objects. Every child collection is
        /// a JSON object keyed by object ID.
        /// </summary>
        public override void LoadJson(JsonData jsonData)
        {
            if (jsonData.Inst_Object.ContainsKey("name"))
            {
                name = jsonData["name"].ToString();
            }
            if (jsonData.Inst_Object.ContainsKey("uid"))
            {
                UserID = jsonData["uid"].ToString();
            }
            //Prop
            propertyDict.Clear();
            // propertyDict is cleared first so a reload replaces the properties rather than adding
            // to them. Every value is stored in its JSON string form.
            if (jsonData.Inst_Object.ContainsKey("prop"))
            {
                JsonData jsonProp = jsonData["prop"];
                foreach (KeyValuePair<string, JsonData> pair in jsonProp.Inst_Object)
                {
                    propertyDict.Add(pair.Key, pair.Value.ToString());
                }
            }

            // The name is read again here, overriding the earlier read. The generic name
            // "FloorPlan" and a missing name both become the localized default floor name.
            if (jsonData.Inst_Object.ContainsKey("name"))
            {
                name = jsonData["name"].ToString();
                if (name.Equals("FloorPlan"))
                {
                    name = Language.get("新楼层");
                }
            }
            else
            {
                name = Language.get("新楼层");
            }
            // camInfo is only replaced when the key holds an array. The new array holds two
            // vectors, each parsed from its string form by StringConverter.ParseVector3.
            if (jsonData.Inst_Object.ContainsKey("camInfo") && jsonData.Inst_Object["camInfo"].IsArray)
            {
                camInfo = new Vector3[2];
                JsonData jsonCaminfo = jsonData["camInfo"];
                for (int i = 0; i < jsonCaminfo.Count; i ++)
                {
                    camInfo[i] = StringConverter.ParseVector3(jsonCaminfo[i].ToString());
                }
            }

            // bmAlpha and bmScale are read whenever bmUrl exists, so they must be present
            // alongside it, while bmCenter is optional. All of them are kept as strings.
            if (jsonData.Inst_Object.ContainsKey("bmUrl"))
            {
                baseMapUrl = jsonData["bmUrl"].ToString();
                baseMapAlpha = jsonData["bmAlpha"].ToString();
                baseMapScale = jsonData["bmScale"].ToString();
                if (jsonData.Inst_Object.ContainsKey("bmCenter"))
                {
                    baseMapCenter = jsonData["bmCenter"].ToString();
                }
            }
            // InvariantCulture makes a value like "2.5" parse as 2.5 in any locale; under a
            // comma-decimal culture it would not.
            if (jsonData.Inst_Object.ContainsKey("offset"))
            {
                offset = float.Parse(jsonData["offset"].ToString(), CultureInfo.InvariantCulture);
            }
            if (jsonData.Inst_Object.ContainsKey("ht"))
            {
                height = float.Parse(jsonData["ht"].ToString(), CultureInfo.InvariantCulture);
            }

            // The plan is raised by its offset: for example, offset 3.5 gives a local position of
            // (0, 3.5, 0). Without an offset key, the field's previous value is used.
            transform.localPosition = new Vector3(0, offset, 0);

            // The delegate is created once and reused across reloads, but it always loads from the
            // current JSON.
            if(delegateForPreviewCombine == null)
            {
                 delegateForPreviewCombine = new DelegateForPreviewCombine();
                 delegateForPreviewCombine.Plan = this;
            }
            delegateForPreviewCombine.LoadJson(jsonData);

            // Each collection below follows the same pattern. The manager creates the object under
            // this plan with the JSON key as its ID, then the object loads its own data. A missing
            // key skips that category.
            if (jsonData.Inst_Object.ContainsKey("routes"))
            {
                foreach (KeyValuePair<string, JsonData> pair in jsonData["routes"].Inst_Object)
                {
                    string key = pair.Key.ToString();
                    JsonData childJsonData = pair.Value;
                    Dranonor.Route route = manager.CreateObject<Dranonor.Route>(key, this);
                    route.LoadJson(childJsonData);
                }
            }

            if (jsonData.Inst_Object.ContainsKey("text3Ds"))
            {
                foreach (KeyValuePair<string, JsonData> pair in jsonData["text3Ds"].Inst_Object)
                {
                    string key = pair.Key.ToString();
                    JsonData childJsonData = pair.Value;
                    Dranonor.Text3D text3D = manager.CreateObject<Dranonor.Text3D>(key, this);
                    text3D.LoadJson(childJsonData);
                }
            }
            if (jsonData.Inst_Object.ContainsKey("wayPoints"))
            {
                foreach (KeyValuePair<string, JsonData> pair in jsonData["wayPoints"].Inst_Object)
                {
                    string key = pair.Key.ToString();
                    JsonData childJsonData = pair.Value;
                    Dranonor.WayPoint wayPoint = manager.CreateObject<Dranonor.WayPoint>(key, this);
                    wayPoint.LoadJson(childJsonData);
                }
            }
            
            if (jsonData.Inst_Object.ContainsKey("curveLines"))
            {
                foreach (KeyValuePair<string, JsonData> pair in jsonData["curveLines"].Inst_Object)
                {
                    string key = pair.Key.ToString();
                    JsonData childJsonData = pair.Value;
                    Dranonor.CurveLine curveLine = manager.CreateObject<Dranonor.CurveLine>(key, this);
                    curveLine.LoadJson(childJsonData);
                }
            }
            if (jsonData.Inst_Object.ContainsKey("arrowLines"))
            {
                foreach (KeyValuePair<string, JsonData> pair in jsonData["arrowLines"].Inst_Object)
                {
                    string key = pair.Key.ToString();
                    JsonData childJsonData = pair.Value;
                    Dranonor.ArrowLine arrowLine = manager.CreateObject<Dranonor.ArrowLine>(key, this);
                    arrowLine.LoadJson(childJsonData);
                }
            }
            // Arrow data lines use the unqualified ArrowDataLine type, not a Dranonor-qualified
            // one like the other collections.
            if (jsonData.Inst_Object.ContainsKey("arrowDataLines"))
            {
                foreach (KeyValuePair<string, JsonData> pair in jsonData["arrowDataLines"].Inst_Object)
                {
                    string key = pair.Key.ToString();
                    JsonData childJsonData = pair.Value;
                    ArrowDataLine arrowLine = manager.CreateObject<ArrowDataLine>(key, this);
                    arrowLine.LoadJson(childJsonData);
                }
            }
            
            if (jsonData.Inst_Object.ContainsKey("pipeLines"))
            {
                foreach (KeyValuePair<string, JsonData> pair in jsonData["pipeLines"].Inst_Object)
                {
                    string key = pair.Key.ToString();
                    JsonData childJsonData = pair.Value;
                    Dranonor.PipeLine pipeLine = manager.CreateObject<Dranonor.PipeLine>(key, this);
                    pipeLine.LoadJson(childJsonData);
                }
            }
            if (jsonData.Inst_Object.ContainsKey("leakWaterLines"))
            {
                foreach (KeyValuePair<string, JsonData> pair in jsonData["leakWaterLines"].Inst_Object)
                {
                    string key = pair.Key.ToString();
                    JsonData childJsonData = pair.Value;
                    Dranonor.LeakWaterLine waterLine = manager.CreateObject<Dranonor.LeakWaterLine>(key, this);
                    waterLine.LoadJson(childJsonData);
                }
            }
            // bool.Parse accepts "true" and "false" in any letter case and throws on any other
            // text. Without the key, the current value is kept.
            if (jsonData.Inst_Object.ContainsKey("showObjs"))
            {
                alwaysShowInsideObjs = bool.Parse(jsonData["showObjs"].ToString());
            }     
        }
    }
}
