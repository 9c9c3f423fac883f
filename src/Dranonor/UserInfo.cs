/*
 * Holds scene, user and feature settings as static fields that other code reads directly. SetParam
 * parses a JSON string and overwrites the fields whose keys are present. Several settings accept
 * alternative key names, and some fields are reset to defaults when their key is absent. It also
 * chooses the UI language and writes a few values into SceneLoader and CombineManager. UpdateParam
 * is a narrower pass over the scene identity keys, and initUserInfo sets the same identity fields
 * from arguments; since all state is static, the last call wins for each field it touches.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    public class UserInfo
    {
        public static string userName = string.Empty;
        public static string userID = string.Empty;
        public static string sceneID = string.Empty;
        public static string onlineID = string.Empty;
        /// <summary>
        /// Starts true. SetParam and UpdateParam set it false, then back to true when no scene id
        /// key is found or when action is "new".
        /// </summary>
        public static bool newScene = true;
        public static string sceneName = "新场景";
        public static string sceneTags = "普通模型";
        public static string sceneDesc = string.Empty;
        public static string action;
        public static string iframe = "false";
        public static string stype = "mmd";
        public static string hostUrl = string.Empty;
        public static string Apptype = "MMD";
        public static string userConfigP2Url = string.Empty;


        public static string videoLoadType = "bylocal"; //视频加载方式： local:程序目录下 http:http方式加载

        //key:mmdClient  value:false/true
        public static bool exportToDCV = false;

        public static int exportToType = 0;

        public static bool mmdClient = false;
        public static bool mqEnable = false;


        public static bool bakeSceneLoader = true; //bake场景json读入数据时是否使用SceneLoader


        public static string mqtt = string.Empty;
        /// <summary>
        /// SetParam's mqPort key replaces this default. A value that isn't an integer leaves 0,
        /// because int.TryParse writes 0 on failure.
        /// </summary>
        public static int mqPort = 1883;
        public static string bundleUrl = string.Empty;
        public static string scenePackage = string.Empty;
        public static bool enableSavePanel = true;
        public static bool enableDefaultEnterBuilding = false;
        public static bool enableLoadBuildingFromFileInEdit = false;
        public static bool enableCreateMap = false;

        public static bool enableIframe = false;


        public static bool enableOffline = false;

        //保存时是否有私有保存选项
        public static bool enablePrivateSave = false;

        public static bool enableAutoSave = true;

        //--------plugandload
        public static bool enablePluginFuncon = true;

        //Scrope
        public static string loadScript = string.Empty;

        /// <summary>
        /// Filled by SetParam when scriptFile is a JSON array. Entries are appended, so each call
        /// adds to the ones already here.
        /// </summary>
        public static List<string> loadScriptList = new List<string>();
        /// <summary>
        /// WebCall.LoadScriptString compares this case-sensitively with "Scropio" and "Jurassic" to
        /// pick where script text goes.
        /// </summary>
        public static string usedScriptLanguageName = "Scropio";


        //下载烘培场景是否为离线
        public static bool downloadBakedSceneOffline = false;

        /// <summary>
        /// Stays null unless SetParam finds the downloadBakedSceneBundleId key.
        /// </summary>
        public static string downloadBakedSceneBundleId = null;

        public static bool enableMultiSelectCorner;


        public static string saveJavascriptCallback = string.Empty;
        public static string screenshotJavascriptCallback = string.Empty;
        public static string baseMapJavascriptCallback = string.Empty;

        public static string refreshCustomTextureURL = string.Empty;
        public static string addCustomTextureJavascriptCallback = string.Empty;

        //初始自动创建默认图层
        public static bool initDefaultLayerPanel = true;

        //打开工程
        public static string projectName = "mmd";

        //插件功能
        public static bool enablePluging = true;

        //直接烘培
        public static bool enableBaking = true;

        //创建场景缩略图
        public static bool enableScreenshot = true;

        //另存场景
        public static bool enableSaveAs = true;
        public static bool enableAutoCreatePeople = true;

        public static bool usingLoacalCache = true;

        public static bool showTips = true;

        public static string htmlPath = string.Empty;
        public static Vector2 htmlSize = new Vector2(640, 480);
        public static Vector2 wndSize = new Vector2(640, 480);

        public static float saveTime = 1800; //saveTime秒保存一次

        public static string userLibPath = string.Empty;

        /// <summary>
        /// Malformed JSON is logged and the method returns before any field changes. Otherwise the
        /// keys are applied in the order below, and a later step can override an earlier one.
        /// </summary>
        public static void SetParam(string json)
        {
            JsonData jsonData;

            try
            {
                jsonData = JsonMapper.ToObject(json);
            }
            catch (Exception e)
            {
                Debug.LogError("UserInfo SetParam Json Format Error:" + e.ToString());
                return;
            }

            // Treated as an existing scene until the id check finds no id or action says "new".
            newScene = false;
            if (jsonData.ContainsKey("hostUrl"))
            {
                hostUrl = jsonData["hostUrl"].ToString();
            }

            // Key priority is bundle, then bundleUrl, then bundleLibUrl. With none present, the
            // previous bundleUrl is kept.
            if (jsonData.ContainsKey("bundle"))
            {
                bundleUrl = jsonData["bundle"].ToString();
            }
            else if (jsonData.ContainsKey("bundleUrl"))
            {
                bundleUrl = jsonData["bundleUrl"].ToString();
            }
            else if (jsonData.ContainsKey("bundleLibUrl"))
            {
                bundleUrl = jsonData["bundleLibUrl"].ToString();
            }

            if (!bundleUrl.StartsWith("http") && !bundleUrl.StartsWith("file:"))
            {
                bool isPath = System.IO.Path.IsPathRooted(bundleUrl);
                if (!isPath)
                {
                    string relaPath = Application.dataPath + "/" + bundleUrl;
                    relaPath = System.IO.Path.GetFullPath(relaPath);
                    bundleUrl = "file:///" + relaPath;
                }
                else
                {
                    bundleUrl = "file:///" + bundleUrl;
                }
            }

            // "cn" or an empty value calls Language.init_cn, and any other value calls
            // Language.init_en. A missing key falls back to init_cn, so each successful call sets
            // the language.
            if (jsonData.ContainsKey("language"))
            {
                var language = jsonData["language"].ToString();

                if (language == "cn" || string.IsNullOrEmpty(language))
                {
                    Language.init_cn();
                }
                else
                {
                    Language.init_en();
                }
            }
            else
            {
                Language.init_cn();
            }

            // sceneId is checked before id. With neither present, the id is cleared and the scene
            // counts as new.
            if (jsonData.ContainsKey("sceneId"))
            {
                sceneID = jsonData["sceneId"].ToString();
            }
            else if (jsonData.ContainsKey("id"))
            {
                sceneID = jsonData["id"].ToString();
            }
            else
            {
                sceneID = string.Empty;
                newScene = true;
            }

            // onlineID is checked before onlineId, and a missing key clears the field.
            if (jsonData.ContainsKey("onlineID"))
            {
                onlineID = jsonData["onlineID"].ToString();
            }
            else if (jsonData.ContainsKey("onlineId"))
            {
                onlineID = jsonData["onlineId"].ToString();
            }
            else
            {
                onlineID = string.Empty;
            }

            // sceneName is checked before name. A missing key clears the field instead of
            // restoring the default name.
            if (jsonData.ContainsKey("sceneName"))
            {
                sceneName = jsonData["sceneName"].ToString();
            }
            else if (jsonData.ContainsKey("name"))
            {
                sceneName = jsonData["name"].ToString();
            }
            else
            {
                sceneName = string.Empty;
            }

            // A missing tags key clears the tags instead of keeping the default.
            if (jsonData.ContainsKey("tags"))
            {
                sceneTags = jsonData["tags"].ToString();
            }
            else
            {
                sceneTags = string.Empty;
            }

            if (jsonData.ContainsKey("descr"))
            {
                sceneDesc = jsonData["descr"].ToString();
            }
            else
            {
                sceneDesc = string.Empty;
            }

            // bool.TryParse writes false when the text isn't a boolean. So a bad value turns the
            // flag off rather than keeping the old value, and the same holds for every TryParse
            // flag below.
            if (jsonData.ContainsKey("enableSavePanel"))
            {
                bool.TryParse(jsonData["enableSavePanel"].ToString(), out enableSavePanel);
            }

            if (jsonData.ContainsKey("bakeSceneLoader"))
            {
                bool.TryParse(jsonData["bakeSceneLoader"].ToString(), out bakeSceneLoader);
            }

            if (jsonData.ContainsKey("tags"))
            {
                sceneTags = jsonData["tags"].ToString();
            }
            else
            {
                sceneTags = string.Empty;
            }

            // An action of "new" forces newScene true even when an id was given. Any other action
            // text is only stored.
            if (jsonData.ContainsKey("action"))
            {
                action = jsonData["action"].ToString();
                if (action.Equals("new"))
                {
                    newScene = true;
                }
            }

            // bundleLibName is checked before stype. With neither present, the previous stype is
            // kept.
            if (jsonData.ContainsKey("bundleLibName"))
            {
                stype = jsonData["bundleLibName"].ToString();
            }
            else if (jsonData.ContainsKey("stype"))
            {
                stype = jsonData["stype"].ToString();
            }

            // userId is checked before userid, and a missing key clears the user id.
            if (jsonData.ContainsKey("userId"))
            {
                userID = jsonData["userId"].ToString();
            }
            else if (jsonData.ContainsKey("userid"))
            {
                userID = jsonData["userid"].ToString();
            }
            else
            {
                userID = string.Empty;
            }

            // Kept as text, not parsed, and reset to "false" when the key is absent.
            if (jsonData.ContainsKey("iframe"))
            {
                iframe = jsonData["iframe"].ToString();
            }
            else
            {
                iframe = "false";
            }

            // A string value sets loadScript, and an array appends each element's text to
            // loadScriptList. Other JSON types are ignored.
            if (jsonData.ContainsKey("scriptFile"))
            {
                JsonData jsonArray = jsonData["scriptFile"];

                if (jsonArray.IsString)
                {
                    loadScript = jsonArray.ToString();
                }
                else if (jsonArray.IsArray)
                {
                    for (int i = 0; i < jsonArray.Count; i++)
                    {
                        string script = jsonArray[i].ToString();
                        loadScriptList.Add(script);
                    }
                }
            }

            if (jsonData.ContainsKey("exportToDCV"))
            {
                bool.TryParse(jsonData["exportToDCV"].ToString(), out exportToDCV);
            }

            if (jsonData.ContainsKey("mmdClient"))
            {
                bool.TryParse(jsonData["mmdClient"].ToString(), out mmdClient);
            }

            if (jsonData.ContainsKey("mqtt"))
            {
                mqtt = jsonData["mqtt"].ToString();
            }

            if (jsonData.ContainsKey("mqPort"))
            {
                // Text that isn't an integer sets mqPort to 0, not back to 1883.
                int.TryParse(jsonData["mqPort"].ToString(), out mqPort);
            }

            if (jsonData.ContainsKey("mqEnable"))
            {
                bool.TryParse(jsonData["mqEnable"].ToString(), out mqEnable);
            }

            // This key uses bool.Parse instead of TryParse, as do the keys after it that call
            // Parse. Text other than true or false, in any case, throws FormatException here.
            // Nothing catches it, so the keys after the failing one are not applied.
            if (jsonData.ContainsKey("enableMultiSelectCorner"))
            {
                enableMultiSelectCorner = bool.Parse(jsonData["enableMultiSelectCorner"].ToString());
            }

            // These two flags, and the two combine flags below, are written straight into static
            // members of SceneLoader and CombineManager instead of fields here.
            if (jsonData.ContainsKey("enableDelayLoadFacadeBuilding"))
                SceneLoader.IsDelayLoadFacadeBuilding =
                    bool.Parse(jsonData["enableDelayLoadFacadeBuilding"].ToString());

            if (jsonData.ContainsKey("enableDelayBuildFacadeBuilding"))
                SceneLoader.IsDelayBuildFacadeBuilding =
                    bool.Parse(jsonData["enableDelayBuildFacadeBuilding"].ToString());

            if (jsonData.ContainsKey("enableLoadBuildingFromFileInEdit"))
            {
                enableLoadBuildingFromFileInEdit = bool.Parse(jsonData["enableLoadBuildingFromFileInEdit"].ToString());
            }

            if (jsonData.ContainsKey("enableCombinePlacements"))
                CombineManager.IsCombinePlacement = bool.Parse(jsonData["enableCombinePlacements"].ToString());
            if (jsonData.ContainsKey("enableCombineRooms"))
                CombineManager.IsCombineFloor = bool.Parse(jsonData["enableCombineRooms"].ToString());

            if (jsonData.ContainsKey("enableDefaultEnterBuilding"))
            {
                bool.TryParse(jsonData["enableDefaultEnterBuilding"].ToString(), out enableDefaultEnterBuilding);
            }

            if (jsonData.ContainsKey("enableCreateMap"))
            {
                bool.TryParse(jsonData["enableCreateMap"].ToString(), out enableCreateMap);
            }

            if (jsonData.ContainsKey("enableIframe"))
            {
                bool.TryParse(jsonData["enableIframe"].ToString(), out enableIframe);
            }

            if (jsonData.ContainsKey("enableOffline"))
            {
                bool.TryParse(jsonData["enableOffline"].ToString(), out enableOffline);
            }


            if (jsonData.ContainsKey("enablePrivateSave"))
            {
                bool.TryParse(jsonData["enablePrivateSave"].ToString(), out enablePrivateSave);
            }

            // Sets the engine name that WebCall.LoadScriptString checks.
            if (jsonData.ContainsKey("scriptLanguageName"))
            {
                usedScriptLanguageName = jsonData["scriptLanguageName"].ToString();
            }

            if (jsonData.ContainsKey("enableAutoCreatePeople"))
                bool.TryParse(jsonData["enableAutoCreatePeople"].ToString(), out enableAutoCreatePeople);

            if (jsonData.ContainsKey("initDefaultLayerPanel"))
                bool.TryParse(jsonData["initDefaultLayerPanel"].ToString(), out initDefaultLayerPanel);

            if (jsonData.ContainsKey("enableAutoSave"))
                bool.TryParse(jsonData["enableAutoSave"].ToString(), out enableAutoSave);
            if (jsonData.ContainsKey("enablePluginFuncon"))
                bool.TryParse(jsonData["enablePluginFuncon"].ToString(), out enablePluginFuncon);

            // Parsed with bool.Parse, so a non-boolean value throws and stops the remaining keys.
            if (jsonData.ContainsKey("downloadBakedSceneOffline"))
                downloadBakedSceneOffline = bool.Parse(jsonData["downloadBakedSceneOffline"].ToString());

            if (jsonData.ContainsKey("downloadBakedSceneBundleId"))
                downloadBakedSceneBundleId = jsonData["downloadBakedSceneBundleId"].ToString();

            if (jsonData.ContainsKey("saveJavascriptCallback"))
            {
                saveJavascriptCallback = jsonData["saveJavascriptCallback"].ToString();
            }

            if (jsonData.ContainsKey("screenshotJavascriptCallback"))
            {
                screenshotJavascriptCallback = jsonData["screenshotJavascriptCallback"].ToString();
            }

            if (jsonData.ContainsKey("baseMapJavascriptCallback"))
            {
                baseMapJavascriptCallback = jsonData["baseMapJavascriptCallback"].ToString();
            }

            if (jsonData.ContainsKey("refreshCustomTextureURL"))
            {
                refreshCustomTextureURL = jsonData["refreshCustomTextureURL"].ToString();
            }

            if (jsonData.ContainsKey("addCustomTextureJavascriptCallback"))
            {
                addCustomTextureJavascriptCallback = jsonData["addCustomTextureJavascriptCallback"].ToString();
            }

            if (jsonData.ContainsKey("projectName"))
            {
                projectName = jsonData["projectName"].ToString();

                // BJfire turns off seven features. Because this runs after enableIframe,
                // enableOffline and enableCreateMap were read, it overrides whatever those keys
                // gave.
                if (projectName == "BJfire")
                {
                    enablePluging = false;
                    enableIframe = false;
                    enableOffline = false;
                    enableBaking = false;
                    enableScreenshot = false;
                    enableSaveAs = false;
                    enableCreateMap = false;
                }
            }

            if (jsonData.ContainsKey("usingLoacalCache"))
            {
                // Also uses bool.Parse and throws on non-boolean text.
                usingLoacalCache = bool.Parse(jsonData["usingLoacalCache"].ToString());
            }

            if (jsonData.ContainsKey("htmlPath"))
            {
                htmlPath = jsonData["htmlPath"].ToString();
                bool isPath = System.IO.Path.IsPathRooted(htmlPath);
                if (!isPath)
                {
                    string relaPath = Application.dataPath + "/" + htmlPath;
                    htmlPath = System.IO.Path.GetFullPath(relaPath);
                }

                Debug.Log("htmlPath" + htmlPath);
            }

            if (jsonData.ContainsKey("htmlSize"))
            {
                // The key's text goes through StringConverter.ParseVector2 to replace the 640 by
                // 480 default.
                htmlSize = StringConverter.ParseVector2(jsonData["htmlSize"].ToString());
            }

            if (jsonData.ContainsKey("wndSize"))
            {
                wndSize = StringConverter.ParseVector2(jsonData["wndSize"].ToString());
            }

            // Reset on every call, so a false from an earlier call doesn't carry over when the key
            // is absent.
            showTips = true;
            if (jsonData.ContainsKey("showTips"))
            {
                showTips = bool.Parse(jsonData["showTips"].ToString());
            }

            if (jsonData.ContainsKey("saveTime"))
            {
                // float.Parse throws on non-numeric text, which stops the one key after this.
                saveTime = float.Parse(jsonData["saveTime"].ToString());
            }

            if (jsonData.ContainsKey("userLibPath"))
            {
                userLibPath = jsonData["userLibPath"].ToString();

                bool isPath = System.IO.Path.IsPathRooted(userLibPath);
                if (!isPath)
                {
                    string relaPath = Application.dataPath + "/" + userLibPath;
                    relaPath = System.IO.Path.GetFullPath(relaPath);
                    userLibPath = "file:///" + relaPath;
                }
                else
                {
                    userLibPath = "file:///" + userLibPath;
                }
            }
        }

        /// <summary>
        /// Sets the identity fields straight from the arguments, without JSON and without touching
        /// newScene or bundleUrl. The language rule is the same as SetParam's: "cn" or empty picks
        /// init_cn.
        /// </summary>
        public static void initUserInfo(
            string name,
            string id,
            string tags,
            string descr,
            string stypes,
            string userid,
            string appType,
            string language)
        {
            sceneName = name;
            sceneID = id;
            sceneTags = tags;
            sceneDesc = descr;
            stype = stypes;
            userID = userid;
            Apptype = appType;
            if (language == "cn" || string.IsNullOrEmpty(language))
            {
                Language.init_cn();
            }
            else
            {
                Language.init_en();
            }
        }

        /// <summary>
        /// A narrower refresh of the identity fields, and null input does nothing. Only the
        /// lower-case keys id, name and userid are read for id, name and user, and a missing one
        /// clears its field.
        /// </summary>
        public static void UpdateParam(LitJson.JsonData jsonData)
        {
            if (jsonData == null)
            {
                return;
            }

            newScene = false;
            // The two keys are checked separately, so bundleUrl wins when both are present. Unlike
            // SetParam, no file URL conversion is done.
            if (jsonData.ContainsKey("bundle"))
            {
                bundleUrl = jsonData["bundle"].ToString();
            }

            if (jsonData.ContainsKey("bundleUrl"))
            {
                bundleUrl = jsonData["bundleUrl"].ToString();
            }

            // Without id the scene counts as new, even though newScene was set false just above.
            if (jsonData.ContainsKey("id"))
            {
                sceneID = jsonData["id"].ToString();
            }
            else
            {
                sceneID = string.Empty;
                newScene = true;
            }

            if (jsonData.ContainsKey("name"))
            {
                sceneName = jsonData["name"].ToString();
            }
            else
            {
                sceneName = string.Empty;
            }

            if (jsonData.ContainsKey("tags"))
            {
                sceneTags = jsonData["tags"].ToString();
            }
            else
            {
                sceneTags = string.Empty;
            }

            if (jsonData.ContainsKey("descr"))
            {
                sceneDesc = jsonData["descr"].ToString();
            }
            else
            {
                sceneDesc = string.Empty;
            }

            if (jsonData.ContainsKey("action"))
            {
                action = jsonData["action"].ToString();
                if (action.Equals("new"))
                {
                    newScene = true;
                }
            }

            if (jsonData.ContainsKey("stype"))
            {
                stype = jsonData["stype"].ToString();
            }

            if (jsonData.ContainsKey("userid"))
            {
                userID = jsonData["userid"].ToString();
            }
            else
            {
                userID = string.Empty;
            }
        }

        /// <summary>
        /// Parses the string and delegates to the JsonData overload. Malformed JSON is logged and
        /// nothing changes.
        /// </summary>
        public static void UpdateParam(string json)
        {
            LitJson.JsonData jsonData = null;
            try
            {
                jsonData = LitJson.JsonMapper.ToObject(json);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("UserInfo UpdateParam Json Format Error:" + e.ToString());
                return;
            }

            UserInfo.UpdateParam(jsonData);
        }
    }
}
