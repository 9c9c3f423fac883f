/*
 * Sends viewpoint JSON and screenshots to the host in BaseApp.Instance.hostUrl, at paths keyed by
 * UserInfo.sceneID, and fetches them back. Each public method starts a coroutine that builds its
 * address with GetURL, waits for the WWW request and reports through the callbacks it was given,
 * any of which may be null. Apart from image loads, a reply is JSON with a boolean "state" and a
 * "content" value. State true calls onComplete; a transport error or state false calls onError.
 * Save and delete failures are also shown through InfoPushPanel.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using System;
using UnityEngine.UI;

namespace Dranonor
{
    /// <summary>
    /// 储存视点到服务器
    /// </summary>
    public class ViewPointWebServer : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake.
        /// </summary>
        public static ViewPointWebServer Instance;

        /// <summary>
        /// Both callbacks receive the server's message together with the JSON request that was
        /// sent.
        /// </summary>
        public void SaveJson(string fileName, string jsonString, Action<string,string> onComplete, Action<string,string> onError)
        {
            StartCoroutine(SaveJsonToWeb(fileName, jsonString, onComplete, onError));
        }

        public void LoadJson(string fileName, Action<string> onComplete, Action<string> onError)
        {
            StartCoroutine(LoadJsonFromWeb(fileName, onComplete, onError));
        }

        public void DeleteJson(string fileName, Action onComplete, Action<string> onError)
        {
            StartCoroutine(DeleteJsonFromWeb(fileName, onComplete, onError));
        }

        public void SaveImage(Texture2D img, Action<string> onComplete, Action<string> onError)
        {
            StartCoroutine(SaveImageToWeb(img, onComplete, onError));
        }

        public void LoadImage(string fileName, Action<Texture2D> onComplete, Action<string> onError)
        {
            StartCoroutine(LoadImageFromWeb(fileName, onComplete, onError));
        }

        public void DeleteImage(string imgURL, Action<string> onComplete, Action<string> onError)
        {
            StartCoroutine(DeleteImageFromWeb(imgURL, onComplete, onError));
        }

        IEnumerator SaveJsonToWeb(string fileName, string jsonString, Action<string,string> onComplete, Action<string,string> onError)
        {
            // The request is a JSON object holding the scene id, the file name and the JSON text,
            // sent in the single form field "param".
            JsonData param = new JsonData();
            param["id"] = UserInfo.sceneID;
            param["name"] = fileName;
            param["content"] = jsonString;

            WWWForm form = new WWWForm();
            form.AddField("param", param.ToJson());

            string url = GetURL("SaveViewJson");
            Debug.Log(">>>>>>>>> Save json url: " + url);
            var headers = form.headers;
            // The request sends this header set with the raw form bytes, declaring them
            // URL-encoded UTF-8.
            headers["Content-Type"] = "application/x-www-form-urlencoded; charset=UTF-8";
            WWW www = new WWW(url, form.data, headers);
            yield return www;

            if (www.error != null)
            {
                if (onError != null)
                {
                    // onError receives the transport error plus the sent JSON, and the message is
                    // also shown to the user.
                    onError(www.error, param.ToJson());
                }
                InfoPushPanel.Instance.ShowInfo(www.error, 2);
            }
            else if (www.isDone)
            {
                // A reply that is not JSON, or that lacks "state" or "content", throws here and
                // ends the coroutine without calling either callback.
                JsonData jd = JsonMapper.ToObject(www.text);
                string content = jd["content"].ToString();
                bool successful = (bool)jd["state"];
                if (successful)
                {
                    if (onComplete != null)
                    {
                        onComplete(content,param.ToJson());
                    }
                }
                else
                {
                    if (onError != null)
                    {
                        onError(content,param.ToJson());
                    }
                    InfoPushPanel.Instance.ShowInfo(content, 2);
                }
            }

        }

        IEnumerator LoadJsonFromWeb(string fileName, Action<string> onComplete, Action<string> onError)
        {
            // Example: at Time.time 12.3456 the address ends in "?_=12.346".
            string url = GetURL("LoadViewJson") + fileName + "?_=" + Time.time.ToString("F3"); // time.time 防止缓存
            WWW www = new WWW(url);
            yield return www;

            // Load failures reach only onError; nothing is shown to the user.
            if (www.error != null)
            {
                if (onError != null)
                {
                    onError(www.error);
                }
            }
            else if (www.isDone)
            {
                JsonData jd = JsonMapper.ToObject(www.text);
                string jsonStr = jd["content"].ToString();
                bool successful = (bool)jd["state"];
                if (successful)
                {
                    if (onComplete != null)
                    {
                        onComplete(jsonStr);
                    }
                }
                else
                {
                    if (onError != null)
                    {
                        onError(jsonStr);
                    }
                }
            }

        }

        IEnumerator DeleteJsonFromWeb(string fileName, Action onComplete, Action<string> onError)
        {
            // fileName is appended to the scene's remove path, which ends in '/'.
            string url = GetURL("DelViewJson") + fileName;
            Debug.Log(">>>>>>>>>> DelJson url: " + url);
            WWW www = new WWW(url);
            yield return www;

            if (www.error != null)
            {
                if (onError != null)
                {
                    onError(www.error);
                }
                InfoPushPanel.Instance.ShowInfo(www.error, 2);
            }
            else if (www.isDone)
            {
                JsonData jd = JsonMapper.ToObject(www.text);
                bool successful = (bool)jd["state"];

                if (successful)
                {
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                }
                else
                {
                    if (onError != null)
                    {
                        onError(jd["content"].ToString());
                    }
                    InfoPushPanel.Instance.ShowInfo(jd["content"].ToString(), 2);
                }

            }
        }

        IEnumerator SaveImageToWeb(Texture2D img, Action<string> onComplete, Action<string> onError)
        {
            // The screenshot is sent as JPG bytes in a multipart "file" field.
            byte[] bytes = img.EncodeToJPG();

            WWWForm form = new WWWForm();
            form.AddBinaryData("file", bytes, "telnerio.jpg", "multipart/form-data");

            string url = GetURL("SaveViewImg");
            Debug.Log(">>>>>> Save screenshot url: " + url);
            WWW www = new WWW(url, form);
            yield return www;

            if (www.error != null)
            {
                if (onError != null)
                {
                    onError(www.error);
                }
                InfoPushPanel.Instance.ShowInfo(www.error, 2);
            }
            else if (www.isDone)
            {
                JsonData jd = JsonMapper.ToObject(www.text);
                bool successful = (bool)jd["state"];

                if (successful)
                {
                    // On success "content" is an object, and its "url" field is what onComplete
                    // receives.
                    string imgURL = jd["content"]["url"].ToString();
                    if (onComplete != null)
                    {
                        onComplete(imgURL);
                    }
                }
                else
                {
                    if (onError != null)
                    {
                        onError(jd["content"].ToString());
                    }
                    InfoPushPanel.Instance.ShowInfo(jd["content"].ToString(), 2);
                }
            }
        }

        IEnumerator LoadImageFromWeb(string fileName, Action<Texture2D> onComplete, Action<string> onError)
        {
            string url = GetURL("LoadViewImg") + fileName + "?_=" + Time.time.ToString("F3"); // time.time 防止缓存
            Debug.Log(">>>>>>> Load image url : " + url);
            WWW www = new WWW(url);
            yield return www;

            if (www.texture != null)
            {
                if (onComplete != null)
                {
                    onComplete(www.texture);
                }
            }
            else
            {
                if (onError != null)
                {
                    onError(www.error);
                }
            }
        }

        IEnumerator DeleteImageFromWeb(string imgURL, Action<string> onComplete, Action<string> onError)
        {
            // Only the text after the last '/' is sent: "a/b/shot.jpg" gives "shot.jpg", and a
            // string with no '/' is used whole, since LastIndexOf returns -1 and -1 + 1 is 0.
            string imgName = imgURL.Substring(imgURL.LastIndexOf("/") + 1);
            string url = GetURL("DelViewImg") + imgName + "/";
            Debug.Log(">>>>>>>> Delete screenshot url : " + url);
            WWW www = new WWW(url);
            yield return www;

            if (www.error != null)
            {
                if (onError != null)
                {
                    onError(www.error);
                }
                InfoPushPanel.Instance.ShowInfo(www.error, 2);
            }
            else if (www.isDone)
            {
                JsonData jd = JsonMapper.ToObject(www.text);
                bool successful = (bool)jd["state"];
                if (successful)
                {
                    if (onComplete != null)
                    {
                        // onComplete receives the bare file name, not the full address.
                        onComplete(imgName);
                    }
                }
                else
                {
                    if (onError != null)
                    {
                        onError(jd["content"].ToString());
                    }
                    InfoPushPanel.Instance.ShowInfo(jd["content"].ToString(), 2);
                }
            }
        }

        string GetURL(string flag)
        {
            // An unrecognised flag returns this empty string.
            string fileURL = "";

            string hostUrl = BaseApp.Instance.hostUrl;
            string configurationUrl = UserInfo.sceneID;
            // Load and delete addresses end in '/' so that callers can append a file name; the two
            // save addresses are used as they are.
            switch (flag)
            {
                case "LoadViewJson":
                    fileURL = hostUrl + "/rest/web/application/string/get/" + configurationUrl + "/";
                    break;

                case "SaveViewJson":
                    fileURL = hostUrl + "/rest/web/application/string/add";
                    break;

                case "DelViewJson":
                    fileURL = hostUrl + "/rest/web/application/string/remove/" + configurationUrl + "/";
                    break;

                case "SaveViewImg":
                    fileURL = hostUrl + "/rest/web/image/savesnapshot/" + configurationUrl;
                    break;

                case "DelViewImg":
                    fileURL = hostUrl + "/rest/web/image/deletesnapshot/" + configurationUrl + "/";
                    break;

                case "LoadViewImg":
                    fileURL = hostUrl + "/models/" + configurationUrl + "/snapshot/";
                    break;
            }

            return fileURL;
        }

        void Awake()
        {
            Instance = this;
        }
    }
}
