/*
 * Keeps one auto-save of the current scene on the server and a local copy of it. While opening is
 * true, Update counts frame time; once maxTime seconds pass, it starts SaveToService(true), which
 * serializes the scene through SceneLoader and posts it to cache.jsp. At Start,
 * GetAutoSaveFromService fills the same two-list cache from the server. DeleteAutoSave empties the
 * cache and posts blank data. The timed save and the Start load are skipped when UserInfo.stype is
 * udcb_en.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using System;
using System.Collections.Generic;

namespace GallaTo
{
    // Auto Save Managment.
    public class AutoSaveManager : MonoBehaviour
    {

        /// <summary>
        /// Set in Awake; when more than one instance wakes, the last one is kept.
        /// </summary>
        public static AutoSaveManager Instance { get; private set; }

        /// <summary>
        /// Seconds counted since the last save or reset, compared with maxTime in Update.
        /// </summary>
        private float delayTime;
        public bool opening = true;
        public float maxTime = 300;
        private string filePrefix = "autoSave";
        public string FilePrefix { get { return filePrefix; } }

        /// <summary>
        /// These two lists are paired by index: entry 0 of cacheNameResult names the JSON in entry
        /// 0 of cacheResult. Every writer clears both before adding, so each holds zero or one
        /// item.
        /// </summary>
        List<string> cacheResult = new List<string>();
        List<string> cacheNameResult = new List<string>();

        void Awake()
        {
            Instance = this;
        }

        // Use this for initialization
        void Start()
        {
            if (Dranonor.UserInfo.stype != "udcb_en") StartCoroutine(GetAutoSaveFromService());
        }

        // Update is called once per frame
        void Update()
        {
            if (opening)
            {
                // StartCoroutine runs SaveToService up to its first yield, so the cache already
                // holds the new save when the panel updates its list.
                if (delayTime >= maxTime)
                {
                    delayTime = 0;
                    if (Dranonor.UserInfo.stype != "udcb_en") StartCoroutine(SaveToService(true));
                    if (AutoSavePanel.Instance) AutoSavePanel.Instance.UpdateList();
                }
                else
                {
                    delayTime += Time.deltaTime;
                }
            }
        }

        IEnumerator SaveToService(bool saved)
        {
            string sceneString = string.Empty;
            if (saved)
            {
                // The name is the prefix plus the local time, so it reads as autoSave_ followed by
                // year-month-day-hour-minute-second.
                string cacheName = filePrefix + "_" + System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");

                JsonData jd = new JsonData();
                jd["name"] = cacheName;
                string json = Dranonor.SceneLoader.Instance.SaveJson();
                jd["json"] = json;

                this.cacheNameResult.Clear();
                this.cacheResult.Clear();
                this.cacheNameResult.Add(cacheName);
                this.cacheResult.Add(json);


                sceneString = jd.ToJson();
            }
            // With saved false, sceneString stays empty and the data field is posted blank, which
            // is what DeleteAutoSave sends.
            WWWForm form = new WWWForm();
            Dictionary<string, string> headers = form.headers;
            headers["Content-Type"] = "application/x-www-form-urlencoded; charset=UTF-8";
            form.AddField("data", sceneString);
            string autoSaveUrl = Dranonor.BaseApp.Instance.hostUrl + "/cache.jsp?action=save";
            WWW www = new WWW(autoSaveUrl, form.data, headers);
            yield return www;
            if (www.error != null)
            {
                Debug.Log("自动保存完成失败: " + www.error);
            }
            else
            {
                if (saved)
                {
                    Debug.Log("自动保存完成[" + System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + "]");
                }
                else
                {
                    Debug.Log("自动保存重新计时[" + System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + "]");
                }
            }
            // The timer is reset again once the request ends, whether it failed or not. With
            // maxTime 300 and a 2 s request, the next save starts about 302 s after this one.
            delayTime = 0;
        }

        IEnumerator GetAutoSaveFromService()
        {
            string url = Dranonor.BaseApp.Instance.hostUrl + "/cache.jsp?action=get";            
            WWW www = new WWW(url);
            yield return www;
            if (www.error != null)
            {
                Debug.Log("cache error:" + www.error);
            }
            else
            {
                JsonData jsonData = JsonMapper.ToObject(www.text);
                string content = jsonData["content"].ToString();
                // An empty content value leaves the cache as it was.
                if (string.IsNullOrEmpty(content))
                {
                    Debug.Log("No Cache");
                    yield break;
                }
                // content is itself JSON, holding the name and json fields that SaveToService
                // writes.
                JsonData jd = JsonMapper.ToObject(content);
                if (jd == null) yield break;

                this.cacheNameResult.Clear();
                this.cacheResult.Clear();
                this.cacheNameResult.Add(jd["name"].ToString());
                this.cacheResult.Add(jd["json"].ToString());

            }
        }

        public void DeleteAutoSave()
        {
            delayTime = 0;

            this.cacheNameResult.Clear();
            this.cacheResult.Clear();


            StartCoroutine(SaveToService(false));
        }

        /// <summary>
        /// Only index 0 exists while a save is cached; any other index, or any index while the
        /// cache is empty, throws.
        /// </summary>
        public string GetAutoSaveString(int idx)
        {
            return cacheResult[idx];
        }

        public List<string> GetAutoSaveList()
        {
            // This is the live list, so callers see later clears and adds.
            return cacheNameResult;
        }
    }
}
