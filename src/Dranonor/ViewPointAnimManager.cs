/*
 * Keeps the list of viewpoint animations and mirrors every change to it onto the web server.
 * LoadAnims fetches the "animlist" JSON once, builds animList, then loads the cover images one
 * request at a time. Keys for an anim are fetched only on demand through LoadAnimKey. Changes to
 * the list (create, delete, move) update animList first and then call SaveAnims, which writes the
 * whole list, so the saved order is the in-memory order. Key edits save the anim's own key JSON
 * under its dir, and when the cover key changes they also update the anim's image and resave the
 * list.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

namespace Dranonor {
    public class ViewPointAnimManager : MonoBehaviour {
        /// <summary>
        /// Set in Awake, and other components reach the manager through it, so they depend on Awake
        /// having run first.
        /// </summary>
        public static ViewPointAnimManager Instance;

        /// <summary>
        /// Raised when the list load ends, on success or on failure, so listeners cannot assume
        /// animList was filled.
        /// </summary>
        public event System.Action OnLoadCompelete;

        /// <summary>
        /// Raised once an anim's keys have been parsed and, when images were requested, after every
        /// key image has loaded.
        /// </summary>
        public event System.Action<ViewPointAnim> OnAnimKeyComplete;

        public List<ViewPointAnim> animList = new List<ViewPointAnim>();

        /// <summary>
        /// Load progress of the anim list: -1 not started, 1 request in flight, 0 parsed. The panel
        /// reads it to decide whether to build its buttons now or wait for OnLoadCompelete.
        /// </summary>
        public int loadState = -1;

        void Awake() {
            Instance = this;
        }

        // Use this for initialization
        void Start () {
            // In editing mode nothing loads here, but LoadAnims can still be called later, as the
            // panel does when it finds loadState at -1.
            if (!BaseApp.Instance.IsEditing) {
                LoadAnims();
            }
            
        }

        /// <summary>
        /// Exact, case-sensitive comparison against every anim name; an empty list returns false.
        /// </summary>
        public bool CheckSameName(string name) {
            for(int i = 0; i < animList.Count; ++i) {
                ViewPointAnim anim = animList[i];
                if(name == anim.name) {
                    return true;
                }
            }
            return false;
        }
          
        /// <summary>
        /// Picks the next default name by finding the highest number already used after the
        /// language's prefix and adding one. With names Anim2, Anim5 and Intro it returns Anim6.
        /// With no matching names it returns Anim1.
        /// </summary>
        public string GetAnimName() {
            if (Language.language == "cn") {
                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("^动画\\d+$");
                int maxIdx = 0;
                for (int i = 0; i < animList.Count; ++i) {
                    ViewPointAnim anim = animList[i];
                    if(reg.IsMatch(anim.name)) {
                        // The regex guarantees that everything after the two-character prefix is
                        // digits, so the parse sees only digits. The English branch skips four
                        // characters in the same way.
                        int sIdx = int.Parse(anim.name.Substring(2));
                        if(maxIdx < sIdx) {
                            maxIdx = sIdx;
                        }
                    }
                }
                maxIdx = maxIdx + 1;
                return "动画" + maxIdx.ToString();     
            } else {
                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("^Anim\\d+$");
                int maxIdx = 0;
                for (int i = 0; i < animList.Count; ++i) {
                    ViewPointAnim anim = animList[i];
                    if (reg.IsMatch(anim.name)) {
                        int sIdx = int.Parse(anim.name.Substring(4));
                        if (maxIdx < sIdx) {
                            maxIdx = sIdx;
                        }
                    }
                }
                maxIdx = maxIdx + 1;
                return "Anim" + maxIdx.ToString();
            }
        }

        public void LoadAnims() {
            // Only the first call starts a request. While a load is running, or after it has
            // finished, further calls do nothing.
            if (loadState == -1) {
                loadState = 1;
                ViewPointWebServer.Instance.LoadJson("animlist",
                (string jsonStr) => {
                    Debug.Log("________视点动画系统：载入 animlist Json成功");
                    // Parsing happens before loadState is set to 0, so anything reacting to the
                    // state finds animList already filled.
                    ParseAnimJsonString(jsonStr);
                    loadState = 0;
                    if (OnLoadCompelete != null) {
                        OnLoadCompelete();
                    }
                },
                (string error) => {
                    Debug.LogWarning("________视点动画系统：载入son失败: " + error);
                    if (OnLoadCompelete != null) {
                        OnLoadCompelete();
                    }
                });
            }
        }

        /// <summary>
        /// Serialises the entire animList, so callers change the list first and save afterwards.
        /// The save is asynchronous and its result is only logged.
        /// </summary>
        public void SaveAnims() {
            JsonData animJson = new JsonData();
            for(int i = 0; i < animList.Count; ++i) {
                JsonData jsAnim = animList[i].ToJson();
                animJson.Add(jsAnim);
            }
            string jsonString = animJson.ToJson();
            Debug.Log("jsonSting: " + jsonString);
            ViewPointWebServer.Instance.SaveJson("animlist", jsonString,
                (string content, string str) => {
                    Debug.Log("________视点动画系统：保存Json成功: " + content);
                }, 
                (string error, string content) => {
                    Debug.LogWarning("________视点动画系统：保存Json出错：" + error + "   ___content: " + content);
                });

            // Runs right after the request is started, without waiting for the server reply.
            SnapshotAnimTools.Instance.SetAnimsList(jsonString);
        }

        /// <summary>
        /// Any out-of-range index, including -1, appends. Otherwise the new anim takes position idx
        /// and later ones shift down. The list is saved immediately, before the anim has a name or
        /// keys.
        /// </summary>
        public ViewPointAnim CreateViewPointAnim(int idx) {
            ViewPointAnim vpAnim = new ViewPointAnim();
            if (idx < 0 || idx >= animList.Count) {
                animList.Add(vpAnim);
            } else {
                animList.Insert(idx, vpAnim);
            }
            SaveAnims();            
            return vpAnim;
        }

        /// <summary>
        /// Returns false with no side effects for a bad index. Otherwise the anim leaves animList
        /// at once, its key images and key JSON are deleted on the server, and the shortened list
        /// is saved.
        /// </summary>
        public bool DeleteViewPointAnim(int idx) {
            if(idx < 0 || idx >= animList.Count) {
                return false;
            }
            ViewPointAnim vpAnim = animList[idx];
            animList.RemoveAt(idx);
            // Keys that were never loaded are fetched only to learn their image URLs. Each image
            // delete is fired without waiting for its reply.
            if (vpAnim.loadState != 0) {
                ViewPointWebServer.Instance.LoadJson(vpAnim.dir,
                    (string jsonStr) => {
                        Debug.Log("________视点动画系统：载入 keyJson成功");
                        JsonData jsKeys = JsonMapper.ToObject(jsonStr);
                        if(jsKeys.IsArray) {
                            for(int i = 0; i < jsKeys.Count; ++i) {
                                ViewPointKey tempKey = new ViewPointKey(jsKeys[i]);
                                ViewPointWebServer.Instance.DeleteImage(tempKey.imgURL, (string imgName) => {
                                    Debug.Log("________视点动画系统：删除 key image 成功");
                                }, (string error) => {
                                    Debug.LogError("________视点动画系统：删除 key image失败 " + error);
                                });
                            }
                        }
                        DeleteAnimJson(vpAnim.dir);
                    }, (string error) => {
                        Debug.LogError("________视点动画系统：载入 key Json出错：" + error);
                        // Even when the key list cannot be read, the anim JSON is still deleted
                        // and the list is resaved.
                        DeleteAnimJson(vpAnim.dir);
                    }
                );
            } else {
                for(int i = 0; i < vpAnim.keys.Count; ++i) {
                    ViewPointWebServer.Instance.DeleteImage(vpAnim.keys[i].imgURL, (string imgName) => {
                        Debug.Log("________视点动画系统：删除 key image 成功");
                    }, (string error) => {
                        Debug.LogError("________视点动画系统：删除 key image失败 " + error);
                    });
                }
                DeleteAnimJson(vpAnim.dir);
            }            
            return true;
        }

        /// <summary>
        /// Deletes the anim's key JSON and then saves animList. The save does not wait for the
        /// delete reply.
        /// </summary>
        void DeleteAnimJson(string dir) {
            ViewPointWebServer.Instance.DeleteJson(dir, () => {
                Debug.Log("________视点动画系统：删除 anim  Json成功"); 
            }, (string error) => {
                Debug.LogError("________视点动画系统：删除 anim  Json失败 " + error);
            });
            SaveAnims();
        }

        /// <summary>
        /// No bounds check is done here; the panel checks both indices before calling. Removal
        /// happens before insertion, so destPos is the final index: A,B,C with (0,2) becomes B,C,A.
        /// </summary>
        public void ChangePos(int srcPos, int destPos) {
            ViewPointAnim tAnim = animList[srcPos];
            animList.RemoveAt(srcPos);
            animList.Insert(destPos, tAnim);
            SaveAnims();
        }
       
        /// <summary>
        /// Replaces animList with the parsed array. A non-array root leaves the list empty.
        /// </summary>
        void ParseAnimJsonString(string jsonString) {
            animList.Clear();
            JsonData jsonRoot = JsonMapper.ToObject(jsonString);
            if (!jsonRoot.IsArray) {
                Debug.Log("视点系统json不是数组! ");
                return;
            }

            // Keyed by image URL, so each distinct cover image is requested once, and only the
            // first anim with a given URL receives the texture.
            Dictionary<string, ViewPointAnim> imageDict = new Dictionary<string, ViewPointAnim>();
            for (int i = 0; i < jsonRoot.Count; ++i) {
                Debug.Log("Create ViewPointAnim " + i.ToString());
                Debug.Log("vpJsonData: " + jsonRoot[i].ToJson());
                ViewPointAnim vpAnim = new ViewPointAnim(jsonRoot[i]);
                animList.Add(vpAnim);

                if (vpAnim.imgURL != null && !imageDict.ContainsKey(vpAnim.imgURL)) {
                    imageDict.Add(vpAnim.imgURL, vpAnim);
                }
            }
                     
            if(imageDict.Count > 0) {
                LoadAnimImage(imageDict.GetEnumerator());
            }           
        }

        /// <summary>
        /// Loads cover images one after another. Each success stores the texture and recurses with
        /// the same enumerator to fetch the next one. An error stops the chain, so later images
        /// stay unloaded. Empty URLs are skipped.
        /// </summary>
        void LoadAnimImage(Dictionary<string, ViewPointAnim>.Enumerator iter) {
            if(iter.MoveNext()) {
                if(!string.IsNullOrEmpty(iter.Current.Key)) {
                    ViewPointWebServer.Instance.LoadImage(iter.Current.Key,
                    (Texture2D img) => {
                        iter.Current.Value.screenShot = img;                            
                        LoadAnimImage(iter);
                    },
                    (string error) => {
                        Debug.LogError("________视点动画系统：载入截图出错： " + error);
                    });
                } else {
                    LoadAnimImage(iter);
                }
            } else {
                Debug.Log("________视点动画系统：载入截图成功_________");
            }
        }

        /// <summary>
        /// Calls LoadAnimKey for each anim whose name matches. An unknown name does nothing, and
        /// the action never runs.
        /// </summary>
        public void LoadAnim(string name, System.Action<JsonData> action) {
            for(int i = 0; i < animList.Count; ++i) {
                if(animList[i].name == name) {
                    ViewPointAnim vpAnim = animList[i];
                    LoadAnimKey(vpAnim, action);                   
                }
            }
        }

        /// <summary>
        /// Gives the action the key list as JsonData. When keys are not loaded yet, the list is
        /// fetched and parsed fresh; otherwise it is rebuilt from the in-memory keys. Key images
        /// are not loaded on this path, and on a fetch error the action is not called.
        /// </summary>
        void LoadAnimKey(ViewPointAnim vpAnim, System.Action<JsonData> action) {
            if (vpAnim.loadState != 0) {
                ViewPointWebServer.Instance.LoadJson(vpAnim.dir,
                    (string jsonStr) => {
                        Debug.Log("________视点动画系统：载入 keyJsonn成功: " + jsonStr);
                        ParseKeyJsonString(vpAnim, jsonStr, false);
                        vpAnim.loadState = 0;
                        if(action != null) {
                            // Parses the raw string again rather than serialising vpAnim.keys.
                            action(JsonMapper.ToObject(jsonStr));
                        }
                       
                    }, (string error) => {
                        Debug.LogError("________视点动画系统：载入 key Json出错：" + error);
                    }
                );
            } else if(action != null) {
                JsonData animJson = new JsonData();
                for (int i = 0; i < vpAnim.keys.Count; ++i) {
                    JsonData jsAnim = vpAnim.keys[i].ToJson();
                    animJson.Add(jsAnim);
                }
                action(animJson);
            }
        }

        /// <summary>
        /// Overload used when the anim's keys are needed together with their images. Completion is
        /// reported through OnAnimKeyComplete, not through a callback.
        /// </summary>
        public void LoadAnimKey(ViewPointAnim vpAnim, bool loadImage) {
            // Setting 1 before the request makes repeat calls during the load do nothing. The
            // error path resets it to -1, so a later call retries.
            if(vpAnim.loadState == -1) {
                vpAnim.loadState = 1;
                ViewPointWebServer.Instance.LoadJson(vpAnim.dir,
                (string jsonStr) => {
                    Debug.Log("________视点动画系统：载入 keyJsonn成功: " + jsonStr);
                    ParseKeyJsonString(vpAnim, jsonStr, loadImage);
                    vpAnim.loadState = 0;
                }, (string error) => {
                    vpAnim.loadState = -1;
                    Debug.LogError("________视点动画系统：载入 key Json出错：" + error);
                });
            }           
        }

        /// <summary>
        /// Rebuilds vpAnim.keys from the JSON array. A non-array root returns early, which leaves
        /// the old keys in place and raises no event.
        /// </summary>
        void ParseKeyJsonString(ViewPointAnim vpAnim, string jsonString, bool loadImage) {
            JsonData jsonRoot = JsonMapper.ToObject(jsonString);
            if (!jsonRoot.IsArray) {
                Debug.Log("视点动画系统json不是数组! ");
                return;
            }

            vpAnim.keys.Clear();
            Dictionary<string, ViewPointKey> imageDict = new Dictionary<string, ViewPointKey>();
            for (int i = 0; i < jsonRoot.Count; ++i) {
                Debug.Log("Create ViewPoint " + i.ToString());
                Debug.Log("vpJsonData: " + jsonRoot[i].ToString());
                ViewPointKey vpKey = new ViewPointKey(jsonRoot[i]);
                vpAnim.keys.Add(vpKey);
                imageDict.Add(vpKey.imgURL, vpKey);
            }
            // When images are requested and there are keys, the event waits for LoadKeyImage to
            // finish. Otherwise it fires right away.
            if(loadImage) {
                if (imageDict.Count > 0) {
                    LoadKeyImage(vpAnim, imageDict.GetEnumerator());
                } else if (OnAnimKeyComplete != null) {
                    OnAnimKeyComplete(vpAnim);
                }
            } else {
                if (OnAnimKeyComplete != null) {
                    OnAnimKeyComplete(vpAnim);
                }
            }
        }

        /// <summary>
        /// Uses the same one-at-a-time chain as LoadAnimImage and raises OnAnimKeyComplete after
        /// the last image. An error stops the chain, and then the event never fires.
        /// </summary>
        void LoadKeyImage(ViewPointAnim vpAnim, Dictionary<string, ViewPointKey>.Enumerator iter) {
            if (iter.MoveNext()) {
                 ViewPointWebServer.Instance.LoadImage(iter.Current.Key,
                 (Texture2D img) => {
                     iter.Current.Value.screenShot = img;                    
                     LoadKeyImage(vpAnim, iter);
                 },
                 (string error) => {
                     Debug.LogError("________视点系统：载入截图出错： " + error);
                 });
            } else {
                Debug.Log("________视点系统：载入截图成功_________");
                if (OnAnimKeyComplete != null) {
                    OnAnimKeyComplete(vpAnim);
                }
            }
        }

        /// <summary>
        /// Inserts a blank key the way CreateViewPointAnim inserts an anim, then uploads its
        /// screenshot and saves. The last argument is evaluated after insertion: idx 0 puts the key
        /// first, so it becomes the anim's cover, and -1 also qualifies.
        /// </summary>
        public ViewPointKey CreateViewPointKey(ViewPointAnim vpAnim, int idx) {
            ViewPointKey vpKey = new ViewPointKey();
            if (idx < 0 || idx >= vpAnim.keys.Count) {
                vpAnim.keys.Add(vpKey);
            } else {
                vpAnim.keys.Insert(idx, vpKey);
            }
            SaveViewPointKey(vpAnim, vpKey, true, true, idx <= 0 || idx >= vpAnim.keys.Count);
            return vpKey;
        }
        /// <summary>
        /// Removes the key, deletes its image without waiting, and saves the key list. When the
        /// removed key was first, the new first key becomes the cover. If no keys remain, the cover
        /// is cleared to a null texture and an empty URL.
        /// </summary>
        public bool DeleteViewPointKey(ViewPointAnim vpAnim, int idx) {
            if(idx < 0 || idx >= vpAnim.keys.Count) {
                return false;
            }
            ViewPointKey vpKey = vpAnim.keys[idx];
            string imgURL = vpKey.imgURL;            
            vpAnim.keys.Remove(vpKey);
            ViewPointWebServer.Instance.DeleteImage(imgURL, (string content) => {
                Debug.Log("________视点动画系统：截图删除成功");
            }, (string error) => {
                Debug.LogError("________视点动画系统：截图删除出错：" + error);
            });
            SaveViewPointKey(vpAnim, vpAnim.keys.Count == 0 ? null : vpAnim.keys[0], false, true, idx == 0);
            return true;
        }

        /// <summary>
        /// Keeps the cover in step with the first key. Moving the first key away makes the new
        /// first key the cover, and moving another key to 0 makes that key the cover. As in
        /// ChangePos, destPos is the final index and the indices are not checked.
        /// </summary>
        public void ChangeKeyPos(ViewPointAnim vpAnim, int srcPos, int destPos) {
            ViewPointKey tKey = vpAnim.keys[srcPos];
            vpAnim.keys.RemoveAt(srcPos);
            vpAnim.keys.Insert(destPos, tKey);
            if(srcPos == 0) {
                SaveViewPointKey(vpAnim, vpAnim.keys[0], false, true, true);
            } else {
                SaveViewPointKey(vpAnim, tKey, false, true, destPos == 0);
            }
        }

        /// <summary>
        /// With updateImage, vpKey.screenShot is uploaded first and everything else runs in the
        /// success callback, so the returned URL is stored on the key before the key JSON is
        /// written. An upload error saves nothing. Without an upload, vpKey may be null; it is read
        /// only when animCover is set.
        /// </summary>
        public void SaveViewPointKey(ViewPointAnim vpAnim, ViewPointKey vpKey, bool updateImage, bool updateAnim, bool animCover) {
            if(updateImage) {
                ViewPointWebServer.Instance.SaveImage(vpKey.screenShot, (string imgURL) => {
                    vpKey.imgURL = imgURL;
                    SaveViewPointKey(vpAnim);
                    if (updateAnim) {
                        if (animCover) {
                            // The anim's cover takes the same texture and URL as the key, and
                            // SaveAnims then writes the new URL into the list JSON.
                            vpAnim.screenShot = vpKey.screenShot;
                            vpAnim.imgURL = vpKey.imgURL;
                        }
                        Instance.SaveAnims();
                    }
                },
                (string error) => {
                    Debug.LogError("________视点动画系统：截图保存出错： " + error);
                });
            } else {
                SaveViewPointKey(vpAnim);
                if (updateAnim) {
                    if (animCover) {
                        vpAnim.screenShot = vpKey == null ? null : vpKey.screenShot;
                        vpAnim.imgURL = vpKey == null ? string.Empty : vpKey.imgURL;
                    }
                    Instance.SaveAnims();
                }
            }           
        }

        /// <summary>
        /// Writes all keys of the anim to its dir, replacing the stored key list. The result is
        /// only logged.
        /// </summary>
        void SaveViewPointKey(ViewPointAnim vpAnim) {
            JsonData animJson = new JsonData();
            for (int i = 0; i < vpAnim.keys.Count; ++i) {
                JsonData jsKey = vpAnim.keys[i].ToJson();
                animJson.Add(jsKey);
            }
            string jsonString = animJson.ToJson();
            Debug.Log("jsonSting: " + jsonString);
            ViewPointWebServer.Instance.SaveJson(vpAnim.dir, jsonString,
                (string content, string str) => {
                    Debug.Log("________视点动画系统：保存 key Json成功: " + str);
                },
                (string error, string content) => {
                    Debug.LogError("________视点动画系统：保存 key Json出错：" + error + "   ___content: " + content);
                });
        }
    }
}
