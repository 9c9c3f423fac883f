using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Singleton that holds the saved viewpoints. The list ("viewlist": name, screenshot url and
    /// flags of each) and each viewpoint's scene data (under its dir) are kept by the web service;
    /// the whole list is written back after every add, delete or reorder, like the animation list
    /// of ViewPointAnimManager.
    /// </summary>
    public class ViewPointManager : MonoBehaviour
    {
        public static ViewPointManager Instance;

        public List<ViewPoint> viewList = new List<ViewPoint>();

        private const string ListFileName = "viewlist";

        /// <summary>
        /// -1 before the first load, 1 while the list request is in flight, 0 once it has been
        /// answered (whether or not it succeeded).
        /// </summary>
        private int loadState = -1;
        private event Action onListLoaded;

        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// One above the highest number among names of the form prefix + number, so "View2" and
        /// "View7" give "View8". The Chinese prefix is two characters long, "View" four.
        /// </summary>
        public string GetViewPointName()
        {
            string prefix = Language.language == "cn" ? "视点" : "View";
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("^" + prefix + "(\\d+)$");
            int maxIdx = 0;
            for (int i = 0; i < viewList.Count; ++i)
            {
                System.Text.RegularExpressions.Match m = reg.Match(viewList[i].name);
                int idx;
                if (m.Success && int.TryParse(m.Groups[1].Value, out idx) && idx > maxIdx)
                {
                    maxIdx = idx;
                }
            }
            return prefix + (maxIdx + 1).ToString();
        }

        /// <summary>
        /// Captures the current view under a generated name. Any index outside the list, -1
        /// included, appends; otherwise the viewpoint goes before idx.
        /// </summary>
        public ViewPoint CreateViewPoint(int idx)
        {
            ViewPoint vp = new ViewPoint();
            AddViewPoint(vp, idx);
            return vp;
        }

        public ViewPoint CreateViewPoint(int idx, string name, bool showIn3D)
        {
            ViewPoint vp = new ViewPoint();
            if (!string.IsNullOrEmpty(name))
            {
                vp.name = name;
            }
            vp.showIn3D = showIn3D;
            AddViewPoint(vp, idx);
            return vp;
        }

        private void AddViewPoint(ViewPoint vp, int idx)
        {
            vp.loaded = true;
            if (idx < 0 || idx >= viewList.Count)
            {
                viewList.Add(vp);
            }
            else
            {
                viewList.Insert(idx, vp);
            }

            // The list is saved only after the screenshot upload has given the image url.
            if (vp.screenShot != null)
            {
                ViewPointWebServer.Instance.SaveImage(vp.screenShot, (string imgURL) =>
                {
                    vp.imgURL = imgURL;
                    SaveViewPointData(vp);
                    SaveViewList();
                }, (string error) =>
                {
                    Debug.LogError("________视点系统：截图保存出错： " + error);
                    SaveViewPointData(vp);
                    SaveViewList();
                });
            }
            else
            {
                SaveViewPointData(vp);
                SaveViewList();
            }
        }

        public bool DeleteViewPoint(int idx)
        {
            if (idx < 0 || idx >= viewList.Count)
            {
                return false;
            }
            ViewPoint vp = viewList[idx];
            viewList.RemoveAt(idx);
            if (!string.IsNullOrEmpty(vp.imgURL))
            {
                ViewPointWebServer.Instance.DeleteImage(vp.imgURL, (string imgName) =>
                {
                    Debug.Log("________视点系统：删除截图成功");
                }, (string error) =>
                {
                    Debug.LogError("________视点系统：删除截图失败 " + error);
                });
            }
            ViewPointWebServer.Instance.DeleteJson(vp.dir, () =>
            {
                Debug.Log("________视点系统：删除视点Json成功");
            }, (string error) =>
            {
                Debug.LogError("________视点系统：删除视点Json失败 " + error);
            });
            SaveViewList();
            return true;
        }

        /// <summary>
        /// destPos indexes the list after removal: moving 0 to 2 in [A,B,C] gives [B,C,A]. The
        /// panel checks both positions.
        /// </summary>
        public void ChangePos(int srcPos, int destPos)
        {
            ViewPoint vp = viewList[srcPos];
            viewList.RemoveAt(srcPos);
            viewList.Insert(destPos, vp);
            SaveViewList();
        }

        /// <summary>
        /// Loads the list once; the action runs when it has been answered, at once if it already
        /// has.
        /// </summary>
        public void LoadAllViewPoint(Action action)
        {
            LoadList(action);
        }

        /// <summary>
        /// Same list as LoadAllViewPoint; the preview panel picks out the entries shown in 3D.
        /// </summary>
        public void LoadShowViewPoint(Action action)
        {
            LoadList(action);
        }

        /// <summary>
        /// Hands the scene data of the named viewpoint to action, fetching it first when only the
        /// list entry is known. An unknown name loads the list and tries once more.
        /// </summary>
        public void LoadViewPoint(string name, Action<JsonData> action)
        {
            ViewPoint vp = FindViewPoint(name);
            if (vp == null)
            {
                if (loadState != 0)
                {
                    LoadList(() =>
                    {
                        ViewPoint found = FindViewPoint(name);
                        if (found != null)
                        {
                            LoadViewPointData(found, action);
                        }
                        else
                        {
                            Debug.LogWarning("________视点系统：没有视点 " + name);
                        }
                    });
                }
                else
                {
                    Debug.LogWarning("________视点系统：没有视点 " + name);
                }
                return;
            }
            LoadViewPointData(vp, action);
        }

        private ViewPoint FindViewPoint(string name)
        {
            for (int i = 0; i < viewList.Count; i++)
            {
                if (viewList[i].name == name)
                {
                    return viewList[i];
                }
            }
            return null;
        }

        private void LoadViewPointData(ViewPoint vp, Action<JsonData> action)
        {
            if (vp.loaded)
            {
                if (action != null && vp.snapshotData != null)
                {
                    action(vp.snapshotData);
                }
                return;
            }
            ViewPointWebServer.Instance.LoadJson(vp.dir, (string jsonStr) =>
            {
                JsonData jd = JsonMapper.ToObject(jsonStr);
                vp.FromJson(jd);
                if (action != null && vp.snapshotData != null)
                {
                    action(vp.snapshotData);
                }
            }, (string error) =>
            {
                Debug.LogError("________视点系统：载入视点Json出错：" + error);
            });
        }

        private void LoadList(Action action)
        {
            if (loadState == 0)
            {
                if (action != null)
                {
                    action();
                }
                return;
            }
            if (action != null)
            {
                onListLoaded += action;
            }
            if (loadState == 1)
            {
                return;
            }

            loadState = 1;
            ViewPointWebServer.Instance.LoadJson(ListFileName, (string jsonStr) =>
            {
                ParseViewListJson(jsonStr);
                FinishListLoad();
            }, (string error) =>
            {
                Debug.LogWarning("________视点系统：载入 viewlist 失败: " + error);
                FinishListLoad();
            });
        }

        private void FinishListLoad()
        {
            loadState = 0;
            Action callbacks = onListLoaded;
            onListLoaded = null;
            if (callbacks != null)
            {
                callbacks();
            }
        }

        /// <summary>
        /// The list entries carry no scene data; each entry's own file is fetched now, so that it
        /// can be applied from the list and the preview bar. Screenshots are fetched one at a
        /// time, and an error ends the chain.
        /// </summary>
        private void ParseViewListJson(string jsonString)
        {
            viewList.Clear();
            JsonData jsonRoot = JsonMapper.ToObject(jsonString);
            if (!jsonRoot.IsArray)
            {
                Debug.Log("视点系统json不是数组! ");
                return;
            }
            List<ViewPoint> withImage = new List<ViewPoint>();
            for (int i = 0; i < jsonRoot.Count; ++i)
            {
                ViewPoint vp = new ViewPoint(new ViewPointBase(jsonRoot[i]));
                viewList.Add(vp);
                LoadViewPointData(vp, null);
                if (!string.IsNullOrEmpty(vp.imgURL))
                {
                    withImage.Add(vp);
                }
            }
            LoadImages(withImage, 0);
        }

        private void LoadImages(List<ViewPoint> list, int index)
        {
            if (index >= list.Count)
            {
                return;
            }
            ViewPoint vp = list[index];
            vp.LoadScreenshot(() => LoadImages(list, index + 1));
        }

        private void SaveViewPointData(ViewPoint vp)
        {
            string jsonString = vp.ToJson().ToJson();
            ViewPointWebServer.Instance.SaveJson(vp.dir, jsonString, (string content, string str) =>
            {
                Debug.Log("________视点系统：保存视点Json成功");
            }, (string error, string content) =>
            {
                Debug.LogError("________视点系统：保存视点Json出错：" + error);
            });
        }

        private void SaveViewList()
        {
            JsonData listJson = new JsonData();
            listJson.SetJsonType(JsonType.Array);
            for (int i = 0; i < viewList.Count; i++)
            {
                ViewPointBase vpb = viewList[i];
                listJson.Add(vpb.ToJson());
            }
            string jsonString = listJson.ToJson();
            ViewPointWebServer.Instance.SaveJson(ListFileName, jsonString, (string content, string str) =>
            {
                Debug.Log("________视点系统：保存 viewlist 成功");
            }, (string error, string content) =>
            {
                Debug.LogError("________视点系统：保存 viewlist 出错：" + error);
            });
        }
    }
}
