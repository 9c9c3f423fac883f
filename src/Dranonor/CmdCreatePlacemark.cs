using System;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// 命令类：创建图标
    /// Builds one placemark from a stored template and registers it under "placemarkId" in
    /// PlacemarkManager. The targeted object ("id"/"uid") becomes the placemark's parent and host:
    /// the label follows it, hides with it and is removed with it. Without a target the label
    /// stays at "presetPos": two numbers are a screen position (fractions or pixels), three a
    /// world point. "type" is "Screen" (default) or "World" ("Plane"). Without "placemarkId" the
    /// placemark takes the target's "id". Undo destroys the placemark.
    /// </summary>
    public class CmdCreatePlacemark : ObjectCommand
    {
        public static string CmdName = "CreatePlacemark";

        protected string placemarkId = string.Empty;
        protected string templateName = string.Empty;
        /// <summary>
        /// Inline template, used instead of templateName when given.
        /// </summary>
        protected JsonData template;
        protected PlacemarkType type = PlacemarkType.Screen;
        protected bool hasPresetPos = false;
        protected bool presetPos2d = false;
        protected Vector3 presetPos = Vector3.zero;
        protected bool hasLayoutOffset = false;
        protected Vector3 layoutOffset = Vector3.zero;
        protected TrackType trackType = TrackType.NONE;
        protected bool hasAxis = false;
        protected Vector3 axis = Vector3.up;
        protected string trackUid = string.Empty;
        protected int sortOrder = 0;
        protected Vector3 scale = Vector3.one;
        protected string des = string.Empty;
        protected float updateTime = -1;
        protected bool ignoreHidden = false;
        protected bool turnWhenNegative = false;

        public CmdCreatePlacemark()
        {
            dirtyScene = false;
        }

        public override void Execute()
        {
            PlacemarkManager manager = PlacemarkManager.Instance;
            if (manager.PlacemarkDict.ContainsKey(placemarkId))
            {
                Debug.LogError("The placemark [" + placemarkId + "] already exists!");
                return;
            }

            JsonData source = template;
            if (source == null)
            {
                if (!manager.PlacemarkTemplate.ContainsKey(templateName))
                {
                    Debug.LogError("The template [" + templateName + "] does not exist!");
                    return;
                }
                source = manager.PlacemarkTemplate[templateName];
            }
            // Building writes computed sizes back into the widget entries, so each placemark gets
            // its own copy and the stored template stays as it was.
            JsonData config = JsonMapper.ToObject(source.ToJson());

            GameObject go = new GameObject("Placemark_" + placemarkId);
            go.transform.SetParent(manager.transform, false);
            Placemark pm = go.AddComponent<Placemark>();
            pm.PlacemarkId = placemarkId;
            pm.SetBillboardType(type);
            pm.SetJson(config);
            pm.SetSortOrder(sortOrder);
            pm.SetTurnWhenNegative(turnWhenNegative);
            pm.IgnoreHidden = ignoreHidden;
            if (!string.IsNullOrEmpty(des))
            {
                pm.ExternalDes = des;
            }
            if (updateTime >= 0)
            {
                pm.ExternalUpdateTime = updateTime;
            }
            if (hasPresetPos)
            {
                if (presetPos2d)
                {
                    pm.SetPresetPos2d(new Vector2(presetPos.x, presetPos.y));
                }
                else
                {
                    pm.SetPresetPos(presetPos);
                    pm.SetTrackPos(presetPos);
                }
            }
            if (hasLayoutOffset)
            {
                pm.SetlayoutOffset(layoutOffset);
            }
            pm.SetTrackType(trackType);
            if (hasAxis)
            {
                pm.SetAxis(axis);
            }

            Placement host = FindObject() as Placement;
            if (host != null)
            {
                pm.SetParent(host);
                pm.SetHost(host);
            }

            // A world label turns toward what it tracks, the main camera unless "trackUid" names
            // an object.
            GameObject trackGo = null;
            if (!string.IsNullOrEmpty(trackUid))
            {
                BaseObject trackObj = UserObjectManager.Instance.FindObject(trackUid);
                if (trackObj != null)
                {
                    trackGo = trackObj.gameObject;
                    if (trackObj is Placement)
                    {
                        pm.SetTrackObject(trackObj as Placement);
                    }
                }
            }
            if (trackGo == null && Global.mainCamera != null)
            {
                trackGo = Global.mainCamera.gameObject;
            }
            if (trackGo != null)
            {
                pm.SetTrackObject(trackGo);
            }

            // Registered before the build finishes, so later commands can find it by id at once.
            manager.PlacemarkDict.Add(placemarkId, pm);
            manager.PlacemarkList.Add(pm);

            pm.Build();
            pm.SetScale(scale);
        }

        public override void UnExecute()
        {
            if (PlacemarkManager.Instance.PlacemarkDict.ContainsKey(placemarkId))
            {
                PlacemarkManager.Instance.DestroyPlacemark(placemarkId);
            }
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);

            placemarkId = CommandJson.GetString(jsonData, "placemarkId");
            if (string.IsNullOrEmpty(placemarkId))
            {
                placemarkId = CommandJson.GetString(jsonData, "id");
            }
            // An id is made now when none is given, so Execute and UnExecute name the same one.
            if (string.IsNullOrEmpty(placemarkId))
            {
                placemarkId = ObjectManager.Instance.GenObjectID();
            }

            if (jsonData.ContainsKey("templateName"))
            {
                templateName = jsonData["templateName"].ToString();
            }
            template = null;
            if (jsonData.ContainsKey("template") && jsonData["template"].IsObject)
            {
                template = jsonData["template"];
            }

            type = PlacemarkType.Screen;
            if (jsonData.ContainsKey("type"))
            {
                type = (PlacemarkType)Enum.Parse(typeof(PlacemarkType), jsonData["type"].ToString(), true);
            }

            hasPresetPos = false;
            if (jsonData.ContainsKey("presetPos"))
            {
                JsonData p = jsonData["presetPos"];
                hasPresetPos = true;
                presetPos2d = p.IsArray && p.Count == 2;
                presetPos = JsonConverter.ParseVector3(p);
            }

            hasLayoutOffset = false;
            if (jsonData.ContainsKey("layoutOffset"))
            {
                hasLayoutOffset = true;
                layoutOffset = JsonConverter.ParseVector3(jsonData["layoutOffset"]);
            }

            trackType = TrackType.NONE;
            if (jsonData.ContainsKey("trackType"))
            {
                trackType = (TrackType)Enum.Parse(typeof(TrackType), jsonData["trackType"].ToString(), true);
            }
            hasAxis = false;
            if (jsonData.ContainsKey("axis"))
            {
                hasAxis = true;
                axis = JsonConverter.ParseVector3(jsonData["axis"]);
            }
            if (jsonData.ContainsKey("trackUid"))
            {
                trackUid = jsonData["trackUid"].ToString();
            }
            if (jsonData.ContainsKey("sortOrder"))
            {
                int.TryParse(jsonData["sortOrder"].ToString(), out sortOrder);
            }
            if (jsonData.ContainsKey("scale"))
            {
                JsonData s = jsonData["scale"];
                scale = s.IsArray ? JsonConverter.ParseVector3(s) : Vector3.one * CommandJson.ParseFloat(s);
            }
            if (jsonData.ContainsKey("des"))
            {
                des = jsonData["des"].ToString();
            }
            if (jsonData.ContainsKey("updateTime"))
            {
                updateTime = CommandJson.ParseFloat(jsonData["updateTime"]);
            }
            CommandJson.Read(jsonData, "ignoreHidden", ref ignoreHidden);
            CommandJson.Read(jsonData, "turnWhenNegative", ref turnWhenNegative);
        }
    }
}
