/*
 * Takes requests as single strings and sends them on to scene loading, settings, commands,
 * scripting and info queries. It reports back through Application.ExternalCall, which calls a
 * JavaScript function in the hosting page. Instance is set in Awake, so it is null until a WebCall
 * has awoken and then points at the last one that did. Scene-switching methods store the JSON in
 * SceneData before SceneManager.LoadScene, settings go to UserInfo.SetParam, and commands go to
 * CommandManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dranonor
{
    public class WebCall : MonoBehaviour
    {
        public static WebCall Instance { get; private set; }
        private static Dictionary<string, int> ih;

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Stores the new JSON and clears SceneData.jsonData before loading ViewScene, leaving only
        /// the string set here.
        /// </summary>
        public void PreviewScene(string json)
        {
            SceneData.jsonString = json;
            SceneData.jsonData = null;
            SceneManager.LoadScene("ViewScene");
        }

        public void EditScene(string json)
        {
            SceneData.jsonData = null;
            // A null or empty json is stored as string.Empty. Both branches then load EditScene.
            if (string.IsNullOrEmpty(json))
            {
                SceneData.jsonString = string.Empty;
                SceneManager.LoadScene("EditScene");
            }
            else
            {
                SceneData.jsonString = json;
                SceneManager.LoadScene("EditScene");
            }
        }

        public void SetSceneParam(string json)
        {
            UserInfo.SetParam(json);
        }

        /// <summary>
        /// SetParam returns quietly on malformed JSON, so DirtyScene is cleared even when no
        /// settings were applied.
        /// </summary>
        public void SetSceneSaved(string json)
        {
            UserInfo.SetParam(json);
            CommandManager.Instance.DirtyScene = false;
        }

        public void LoginCallback(string state)
        {
            WebWork.Instance.LoginCallback();
        }

        public void SetBaseMap(string url)
        {
            Debug.Log("SetBaseMap:" + url);
            BaseApp.Instance.LoadBaseMap(url);
        }

        /// <summary>
        /// The command runs first, and the log line, prefixed with the frame number, is written
        /// after it.
        /// </summary>
        public void SetCommand(string json)
        {
            CommandManager.Instance.RunJson(json);

            DebugUtil.Log(Time.frameCount + " SetCommand " + json, LogLevel.High);
        }

        public void SetCommandImmediate(string json)
        {
            // Same as SetCommand, except true is passed as RunJson's second argument.
            CommandManager.Instance.RunJson(json, true);

            DebugUtil.Log(Time.frameCount + "SetCommandImmediate " + json, LogLevel.High);
        }


        public void NotifyMessage(string msg)
        {
            Debug.Log("NotifyMessage:" + msg);
            // Only CustomTexture has an effect, and only while BaseApp reports editing. Every
            // other message is just logged.
            switch (msg)
            {
                case "CustomTexture":
                    if (BaseApp.Instance.IsEditing)
                    {
                        BaseApp.Instance.GetCustomServer();
                    }

                    break;
            }
        }

        /*=======Scropio=========*/
        public void LoadScriptString(string script)
        {
            // The engine comes from UserInfo.usedScriptLanguageName, which SetParam's
            // scriptLanguageName key can change. Any name other than these two runs nothing.
            if (UserInfo.usedScriptLanguageName.Equals("Scropio"))
            {
                ScriptManager.GetInstance().LoadString(script);
            }
            else if (UserInfo.usedScriptLanguageName.Equals("Jurassic"))
            {
                JSUtil.ExecuteScriptString(script);
            }
        }

        public void LoadScriptFile(string url)
        {
            WebWork.Instance.LoadScriptFromUrl(url);
        }

        public void SaveScene(string msg)
        {
            WebWork.Instance.OpenSavePanel();
        }

        /// <summary>
        /// 获取场景内信息
        /// </summary>
        /// <param name="type">CoutObjectByBundle：指定stype进行统计   SceneJson：获取Json格式的场景数据</param>
        public void GetInfo(string type)
        {
            // Only these two type values send a reply to the page, and any other value gets no
            // callback.
            if (type == "CoutObjectByBundle")
            {
                Application.ExternalCall("uModel.GetInfoCallbackFunc",
                    ObjectManager.Instance.CoutObjectByBundle().ToJson());
            }
            else if (type == "SceneJson")
            {
                Application.ExternalCall("uModel.GetInfoCallbackFunc", SceneLoader.Instance.SaveJson());
            }
        }

        private void OnApplicationFocus(bool focusStatus)
        {
            // Unity's bool test on BaseApp.Instance is false when it is missing or destroyed. So
            // focus is stored only when BaseApp exists, while the page is told either way.
            if (BaseApp.Instance)
            {
                BaseApp.Instance.ApplicationFocus = focusStatus;
            }

            Application.ExternalCall("uModel.OnApplicationFocus", focusStatus);
        }
    }
}
