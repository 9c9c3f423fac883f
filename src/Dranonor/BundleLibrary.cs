/*
 * Keeps a catalogue of downloadable assets, each a BundleObj keyed by id, and drives their
 * downloads from the Unity main loop. Entries come from JSON through AddJsonData or are created on
 * demand by FindOrCreateBundleObj. The request methods build a WWW for an entry and put it in an
 * active list of up to five or in a wait queue. Update polls the active list, falls back to a
 * backup URL on failure or timeout, and hands finished data to InitTexture, InitMaterial or
 * InitBundle, which set the entry's texture, material or prefab, mark it ready and fire its
 * callbacks. Bundle prefabs have their textures renamed to MD5s so RedirectMaterial and
 * RedirectTexture can share identical materials and textures through the material and texture
 * managers, while direct URL textures take a separate coroutine path with its own limit of five.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.Rendering;

namespace Dranonor
{

    /// <summary>
    /// Bundle Library
    /// </summary>
    public class BundleLibrary : MonoBehaviour
    {
        /// <summary>
        /// Lookup table for every known entry. AddBundleObj and FindOrCreateBundleObj add entries
        /// only here, so those entries never appear in BundleList.
        /// </summary>
        Dictionary<string, BundleObj> bundleDict = new Dictionary<string, BundleObj>();
        /// <summary>
        /// Holds only entries added by AddJsonData. GetBundleNumByType and GetBundleIDByTitleKey
        /// search this list, not the dictionary.
        /// </summary>
        public List<BundleObj> BundleList
        {
            get { return bundleList; }
        }

        /// <summary>
        /// Base for model bundle URLs when the entry's version is not "0". AddBundleRequest appends
        /// id/version/unity_pc.bundle to it.
        /// </summary>
        public string BundleUrl { get; set; }
        /// <summary>
        /// Base for Texture and Custom downloads, to which AddBundleRequest appends id.ext.
        /// </summary>
        public string TextureUrl { get; set; }
        /// <summary>
        /// Optional second base for Texture and Custom downloads. When it is empty, no backup WWW
        /// is created.
        /// </summary>
        public string BackupTexUrl { get; set; }

        List<BundleObj> bundleList = new List<BundleObj>();
        /// <summary>
        /// Requests that Update polls on each tick. AddTextureRequest and AddBundleRequest put new
        /// requests here while it holds fewer than five.
        /// </summary>
        List<WebRequest> requestList = new List<WebRequest>();
        /// <summary>
        /// Keys already requested: bundle ids, or URLs for AddTextureRequest. Only Clear removes
        /// keys, so each key is requested at most once between clears.
        /// </summary>
        HashSet<string> requestNameList = new HashSet<string>();
        /// <summary>
        /// Requests beyond the five active ones wait here. Update moves at most one of them into
        /// requestList per tick.
        /// </summary>
        Queue<WebRequest> waitRequestList = new Queue<WebRequest>();
        /// <summary>
        /// One download. handle is the WWW being polled, backup replaces it once on failure, and an
        /// expires of 0 turns the timeout check off.
        /// </summary>
        class WebRequest
        {
            public WWW handle;
            public WWW backup;
            public BundleObj bundleObj;
            public float expires;
            public string url;
        }


        /// <summary>
        /// Cached from the managers' singletons in Start. RedirectMaterial and RedirectTexture use
        /// these fields, so they depend on Start having run.
        /// </summary>
        private TextureManager textureManager;
        private MaterialManager materialManager;
        /// <summary>
        /// Counts how often RedirectMaterial found an existing shared material instead of
        /// registering a new one.
        /// </summary>
        [SerializeField]
        private int sharedMatCount;
        /// <summary>
        /// Counts how often RedirectTexture found an existing texture for an MD5 instead of
        /// registering its own.
        /// </summary>
        [SerializeField]
        private int sharedTexBetweenMatCount;

        /// <summary>
        /// Time accumulated since Update last polled. Update does its work only once this reaches
        /// 0.05 s.
        /// </summary>
        float updateDelay;
        /// <summary>
        /// Shared by InitMaterial and InitBundle. Once it exceeds unloadMax,
        /// Resources.UnloadUnusedAssets runs and the counter resets.
        /// </summary>
        int unloadCount;
        int unloadMax = 15;
        public string localCachePath;
        /// <summary>
        /// Used in place of BundleUrl for entries whose version is "0".
        /// </summary>
        string otherURL = "http://assets.example/models/";

        public static BundleObj DefaultBundleObject;

        /// <summary>
        /// Set in Awake, so it is null until this component has woken.
        /// </summary>
        public static BundleLibrary Instance
        {
            get;
            private set;
        }

        private void Awake()
        {
            Instance = this;
            localCachePath = Application.persistentDataPath + "/Cache";
        }

        void Start()
        {
            textureManager = TextureManager.Instance;
            materialManager = MaterialManager.Instance;
        }


        /// <summary>
        /// Drops every pending request and releases each listed entry's prefab, texture, icon and
        /// loaded bundle, then empties both collections. Unload(true) also destroys the assets that
        /// were loaded from the bundle. Entries that are only in the dictionary are removed from it
        /// without this per-entry release.
        /// </summary>
        public void Clear()
        {
            requestNameList.Clear();
            requestList.Clear();
            waitRequestList.Clear();
            for (int i = 0; i < bundleList.Count; ++i)
            {
                BundleObj bo = bundleList[i];
                if (bo.prefab != null)
                {
                    bo.prefab = null;
                }
                if (bo.assetBundle != null)
                {
                    bo.assetBundle.Unload(true);
                    bo.assetBundle = null;
                }
                if (bo.texture != null)
                {
                    bo.texture = null;
                }
                if (bo.icon != null)
                {
                    bo.icon = null;
                }
                bo.ClearDictionary();
            }
            bundleDict.Clear();
            bundleList.Clear();
        }

        /// <summary>
        /// Counts keys requested since the last Clear, not just downloads still running.
        /// </summary>
        public int GetRequestCount()
        {
            return requestNameList.Count;
        }

        public int CurrentRequestAndWaitListCount()
        {
            return this.requestList.Count + this.waitRequestList.Count;
        }

        public int GetWaitRequestCount()
        {
            return this.waitRequestList.Count;
        }

        /// <summary>
        /// Polls active downloads every 0.05 s rather than every frame. Each request reports its
        /// progress. On success it is dispatched by type and removed. On error or timeout it
        /// switches to its backup if it has one and stays in the list; otherwise it reports the
        /// failure and is removed. The index is decremented after each RemoveAt so the next element
        /// is not skipped.
        /// </summary>
        public void Update()
        {
            updateDelay += Time.deltaTime;
            if (updateDelay < 0.05f)
            {
                return;
            }
            updateDelay = 0f;
            for (int i = 0; i < requestList.Count; i++)
            {
                WebRequest request = requestList[i];
                BundleObj bundleObj = request.bundleObj;
                WWW www = request.handle;
                if (www == null)
                {
                    Debug.LogError("Bundle WWW is null: " + bundleObj.title + " " + bundleObj.id + ", (" + request.url + ")");
                    requestList.RemoveAt(i);
                    i--;
                    continue;
                }
                bundleObj.OnCallback(BundleState.Progress, www.progress, string.Empty);
                if (www.isDone)
                {
                    if (string.IsNullOrEmpty(www.error))
                    {
                        // Texture and Custom entries whose ext is "bundle" carry a material inside
                        // an AssetBundle. Any other ext is treated as an image.
                        if (bundleObj.type == BundleType.Texture || bundleObj.type == BundleType.Custom)
                        {
                            if (bundleObj.ext.Equals("bundle"))
                            {
                                InitMaterial(www, www.assetBundle, bundleObj, request);
                            }
                            else
                            {
                                InitTexture(www, bundleObj, request);
                            }
                        }
                        else
                        {
                            // A non-texture download with no AssetBundle is marked ready without
                            // any Complete callback.
                            if (www.assetBundle != null)
                            {
                                // Shape bundles hold a material; every other non-texture type
                                // holds a prefab.
                                if (bundleObj.type == BundleType.Shape)
                                {
                                    InitMaterial(www, www.assetBundle, bundleObj, request);
                                }
                                else
                                {
                                    InitBundle(www, www.assetBundle, bundleObj, request);
                                }
                            }
                            else
                            {
                                bundleObj.ready = true;
                            }
                        }
                        requestList.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        // With a backup, the request stays in the list and the backup handle is
                        // polled from the next tick onward.
                        if (!BackupDownload(request))
                        {
                            bundleObj.OnCallback(BundleState.Error, www.progress, www.error);
                            bundleObj.ready = true;
                            Debug.LogWarning("BundleObject: " + www.url + " download failed: " + www.error);
                            requestList.RemoveAt(i);
                            i--;
                        }
                    }
                }
                else if (request.expires != 0f && Time.timeSinceLevelLoad > request.expires)
                {
                    if (!BackupDownload(request))
                    {
                        bundleObj.OnCallback(BundleState.Expires, www.progress, "Request timed out...");
                        Debug.LogError("Request timed out...");
                        requestList.RemoveAt(i);
                        i--;
                    }
                }
            }
            // Only one queued request is promoted per tick, so draining a queue of ten takes ten
            // 0.05 s steps. Its WWW was already created when the request was queued.
            if (requestList.Count < 5 && waitRequestList.Count > 0)
            {
                WebRequest wRequest = waitRequestList.Dequeue();
                requestList.Add(wRequest);

            }
        }

        /// <summary>
        /// Copies the downloaded image into a new mipmapped texture, using RGB24 for jpg and RGBA32
        /// otherwise. It builds two materials from that texture: a Standard material and a copy of
        /// DefaultResources.WallBodyMaterial. It then disposes the WWW, clears the handle, and
        /// fires the Complete and texture-change callbacks.
        /// </summary>
        private void InitTexture(WWW www, BundleObj bundleObj, WebRequest rq)
        {
            TextureFormat tf = bundleObj.ext == "jpg" ? TextureFormat.RGB24 : TextureFormat.RGBA32;
            Texture2D tex = new Texture2D(www.texture.width, www.texture.height, tf, true);
            www.LoadImageIntoTexture(tex);
            tex.name = bundleObj.id;
            bundleObj.texture = tex;

            Material tempMat = new Material(Shader.Find("Standard"));
            // For png images, the Standard shader is switched to alpha blending through keywords,
            // and the material uses the transparent render queue 3000. Other images stay opaque.
            if (bundleObj.ext == "png")
            {
                tempMat.SetFloat("_Mode", 2);
                tempMat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                tempMat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                tempMat.SetInt("_ZWrite", 1);
                tempMat.DisableKeyword("_ALPHATEST_ON");
                tempMat.EnableKeyword("_ALPHABLEND_ON");
                tempMat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                tempMat.renderQueue = 3000;
            }
            tempMat.mainTexture = bundleObj.texture;

            bundleObj.material = tempMat;
            bundleObj.wallMaterial = new Material(DefaultResources.WallBodyMaterial);
            bundleObj.wallMaterial.mainTexture = tex;

            bundleObj.material.mainTexture = tex;
            bundleObj.ready = true;
            www.Dispose();
            rq.handle = null;
            bundleObj.OnCallback(BundleState.Complete, 1f, "success");
            bundleObj.OnTextureChange(BundleState.Complete, 1f, "success");
        }

        /// <summary>
        /// Takes the first Material in the bundle as the entry's material. A TextAsset seen before
        /// that material sets scriptKey; the loop stops at the material, so assets after it are not
        /// examined. If no material is found, material becomes null, but the entry is still marked
        /// ready and Complete fires.
        /// </summary>
        private void InitMaterial(WWW www, UnityEngine.AssetBundle assetBundle, BundleObj bundleObj, WebRequest rq)
        {
            Material mat = null;
            foreach (UnityEngine.Object ao in assetBundle.LoadAllAssets())
            {
                if (ao.GetType() == typeof(Material))
                {
                    mat = ao as Material;
                    bundleObj.assetBundle = assetBundle;
                    break;
                }
                else if (ao.GetType() == typeof(TextAsset))
                {
                    TextAsset text = ao as TextAsset;
                    bundleObj.scriptKey = text.text;
                }
            }
            if (mat == null)
            {
                Debug.Log(bundleObj.title + " no material found!");
                Debug.Log("url: " + www.url);
            }
            bundleObj.material = mat;
            bundleObj.ready = true;
            // Unload(false) frees the bundle itself but keeps the loaded material alive. The
            // shared counter starts at 0 and climbs to 16 over sixteen calls, so the seventeenth
            // call sees 16 > 15, runs Resources.UnloadUnusedAssets and resets the counter.
            assetBundle.Unload(false);
            //optimize
            if (unloadCount > unloadMax)
            {
                Resources.UnloadUnusedAssets();
                unloadCount = 0;
            }
            else
            {
                unloadCount++;
            }

            www.Dispose();
            rq.handle = null;
            bundleObj.ready = true;
            bundleObj.OnCallback(BundleState.Complete, 1f, "success");
        }

        /// <summary>
        /// Takes the first GameObject in the bundle as the prefab. Without one, it returns at once,
        /// leaving ready unset and sending no callback. When a MainText asset is present, the
        /// entry's texture MD5 table is built from it, and ProcessMaterial renames the textures to
        /// those MD5s before the bundle is unloaded.
        /// </summary>
        private void InitBundle(WWW www, UnityEngine.AssetBundle assetBundle, BundleObj bundleObj, WebRequest rq)
        {
            foreach (UnityEngine.Object ao in assetBundle.LoadAllAssets())
            {
                if (ao.GetType() == typeof(GameObject))
                {
                    GameObject go = ao as GameObject;
                    bundleObj.prefab = go;
                    bundleObj.assetBundle = assetBundle;
                    break;
                }
            }
            if (bundleObj.prefab == null)
            {
                Debug.Log(bundleObj.title + " no prefab found!");
                return;
            }

            TextAsset textAsset = assetBundle.LoadAsset<TextAsset>("MainText");
            if (textAsset != null)
            {
                bundleObj.CreateMD5FormText(textAsset.text);
                ProcessMaterial(bundleObj);
            }
            else
            {
                Debug.Log(bundleObj.title + " don't have MainText!");
            }

            // Uses the same unload counter as InitMaterial, so calls to both methods add up toward
            // the next UnloadUnusedAssets.
            assetBundle.Unload(false);
            //optimize
            if (unloadCount > unloadMax)
            {
                Resources.UnloadUnusedAssets();
                unloadCount = 0;
            }
            else
            {
                unloadCount++;
            }
            // Bounds are computed only when neither the JSON nor SceneLoader supplied a size.
            if (bundleObj.prefab != null && bundleObj.size == Vector3.zero)
            {
                Bounds bds = ObjectUtil.CalculateBounds(bundleObj.prefab);
                bundleObj.size = bds.size;
                bundleObj.center = bds.center;
            }
            www.Dispose();
            rq.handle = null;
            bundleObj.ready = true;
            bundleObj.OnCallback(BundleState.Complete, 1f, "success");
        }

        /// <summary>
        /// Renames each texture used by any of the prefab's renderers, inactive children included,
        /// to its MD5 from the entry's table, so identical textures in different bundles share one
        /// name. handledList records names after renaming: when the same texture object appears
        /// again, its name is already the MD5 in the list, so it is skipped. Textures with no MD5
        /// keep their name and are logged. The prefab must be set. Finally, the first renderer's
        /// shared material becomes the entry's material.
        /// </summary>
        public void ProcessMaterial(BundleObj bundleObj)
        {
            List<string> handledList = new List<string>();
            Renderer[] renders = bundleObj.prefab.GetComponentsInChildren<Renderer>(true);
            if (renders != null && renders.Length > 0)
            {
                for (int i = 0; i < renders.Length; i++)
                {
                    Material[] mats = renders[i].sharedMaterials;
                    for (int j = 0; j < mats.Length; j++)
                    {
                        Material mat = mats[j];
                        if (mat == null)
                        {
                            continue;
                        }
                        List<string> props = MatManager.Instance.GetTexturePropKeyName(mat);
                        if (props != null)
                        {
                            for (int k = 0; k < props.Count; k++)
                            {
                                string propName = props[k];
                                Texture tex = mat.GetTexture(propName);
                                if (tex == null)
                                {
                                    continue;
                                }
                                if (handledList.Contains(tex.name))
                                {
                                    continue;
                                }
                                string md5 = bundleObj.GetTextureMD5(tex.name);
                                if (string.IsNullOrEmpty(md5))
                                {
                                    Debug.LogFormat("{0}, {1}, 不存在有效的MD5", bundleObj.id, tex.name);
                                }
                                else
                                {
                                    tex.name = md5;
                                }
                                handledList.Add(tex.name);
                            }
                        }
                    }
                    renders[i].sharedMaterials = mats;
                }

                bundleObj.material = renders[0].sharedMaterial;
            }
        }

        /// <summary>
        /// Replaces each material whose name has an MD5 in the entry's table with the
        /// MaterialManager copy stored under that MD5. On a miss, the bundle's own material has its
        /// textures redirected, is renamed to the MD5 and is registered, so later bundles with the
        /// same MD5 reuse it. Materials without an MD5 are left unchanged. The prefab must be set.
        /// </summary>
        public void RedirectMaterial(BundleObj bundleObj)
        {
            Renderer[] renders = bundleObj.prefab.GetComponentsInChildren<Renderer>(true);
            if (renders == null || renders.Length == 0)
            {
                return;
            }
            for (int i = 0; i < renders.Length; i++)
            {
                Material[] mats = renders[i].sharedMaterials;
                for (int j = 0; j < mats.Length; j++)
                {
                    Material mat = mats[j];
                    if (mat == null)
                    {
                        continue;
                    }
                    string matMD5 = bundleObj.GetMaterialMD5(mat.name);
                    if (string.IsNullOrEmpty(matMD5))
                    {
                        continue;
                    }
                    string oldName = mat.name;
                    Material m = materialManager.FindMaterial(matMD5);
                    if (m == null)
                    {
                        m = RedirectTexture(mat, bundleObj);
                        m.name = matMD5;
                        materialManager.AddMaterialNoCheck(matMD5, m);
                    }
                    else
                    {
                        sharedMatCount++;
                    }
                    bundleObj.ResetMaterialMD5(oldName, matMD5);
                    mats[j] = m;
                }
                // The array must be written back, because sharedMaterials returns a copy and
                // changes to mats have no effect until assigned.
                renders[i].sharedMaterials = mats;
            }
            bundleObj.material = renders[0].sharedMaterial;
        }


        /// <summary>
        /// Changes mat in place and returns the same object. Each texture slot whose texture has an
        /// MD5 is pointed at the TextureManager texture for that MD5. If none exists yet, this
        /// texture is registered under the MD5 and kept.
        /// </summary>
        public Material RedirectTexture(Material mat, BundleObj bundleObj)
        {
            Material tmpMat = mat;
            List<string> props = MatManager.Instance.GetTexturePropKeyName(mat);
            if (props != null)
            {
                for (int k = 0; k < props.Count; k++)
                {
                    string propName = props[k];
                    Texture tex = mat.GetTexture(propName);
                    if (tex == null)
                    {
                        continue;
                    }
                    string md5 = bundleObj.GetTextureMD5(tex.name);
                    if (string.IsNullOrEmpty(md5))
                    {
                        continue;
                    }
                    Texture t = textureManager.FindTexture(md5);
                    if (t == null)
                    {
                        t = tex;
                        textureManager.AddTextureNoCheck(md5, tex);
                    }
                    else
                    {
                        sharedTexBetweenMatCount++;
                    }
                    tmpMat.SetTexture(propName, t);
                }
            }
            return tmpMat;
        }

        /// <summary>
        /// Builds an entry from a JSON object and adds it to both the dictionary and BundleList; an
        /// id already in the dictionary is ignored. Unknown keys are skipped, an unrecognised type
        /// name becomes Placement, and the random color always has alpha 0.
        /// </summary>
        public void AddJsonData(string id, JsonData jsonData)
        {
            if (bundleDict.ContainsKey(id) == true)
            {
                return;
            }

            BundleObj bundleObj = new BundleObj();
            bundleObj.id = id;
            bundleObj.color = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value, 0f);

            foreach (KeyValuePair<string, JsonData> item in jsonData.Inst_Object)
            {
                if (item.Key == "prefab")
                {
                    bundleObj.prefabName = item.Value.ToString();
                }
                else if (item.Key == "title")
                {
                    bundleObj.title = item.Value.ToString();
                }
                else if (item.Key == "version")
                {
                    bundleObj.version = item.Value.ToString();
                }
                else if (item.Key == "size")
                {
                    string tmp = item.Value.ToString();
                    bundleObj.size = Util.JsonToVector3(item.Value);
                }
                else if (item.Key == "ext")
                {
                    bundleObj.ext = item.Value.ToString();
                }
                else if (item.Key == "type")
                {
                    string typeName = item.Value.ToString();
                    if (typeName == "Placement")
                    {
                        bundleObj.type = BundleType.Placement;
                    }
                    else if (typeName == "Door")
                    {
                        bundleObj.type = BundleType.Door;
                    }
                    else if (typeName == "Window")
                    {
                        bundleObj.type = BundleType.Window;
                    }
                    else if (typeName == "WallPrefab")
                    {
                        bundleObj.type = BundleType.WallPrefab;
                    }
                    else if (typeName == "Texture")
                    {
                        bundleObj.type = BundleType.Texture;
                    }
                    else if (typeName == "VideoProbe")
                    {
                        bundleObj.type = BundleType.VideoProbe;
                    }
                    else if (typeName == "Building")
                    {
                        bundleObj.type = BundleType.Building;
                    }
                    else if (typeName == "Shape")
                    {
                        bundleObj.type = BundleType.Shape;
                    }
                    else if (typeName == "Custom")
                    {
                        bundleObj.type = BundleType.Custom;
                    }
                    else
                    {
                        bundleObj.type = BundleType.Placement;
                    }
                }
                else if (item.Key == "above")
                {
                    string aboveText = item.Value.ToString();
                    // float.Parse throws on text that is not a number, and the entry is then not
                    // added.
                    bundleObj.above = float.Parse(aboveText);
                }
                else if (item.Key == "clsid")
                {
                    bundleObj.clsId = item.Value.ToString();
                }
                else if (item.Key == "props")
                {
                    foreach (KeyValuePair<string, JsonData> part in item.Value.Inst_Object)
                    {
                        // A clsid inside props goes to clsId rather than into props. Whichever
                        // clsid, top-level or nested, is read last wins.
                        if (part.Key == "clsid")
                        {
                            bundleObj.clsId = part.Value.ToString();
                        }
                        else
                        {
                            bundleObj.props[part.Key] = part.Value.ToString();
                        }
                    }
                }
                else if (item.Key == "scriptKey")
                {
                    bundleObj.scriptKey = item.Value.ToString();
                }

            }
            if (!bundleDict.ContainsKey(bundleObj.id))
            {
                bundleDict.Add(bundleObj.id, bundleObj);
                bundleList.Add(bundleObj);
            }
        }

        // for download tex by url directly
        public void AddTextureRequest(string url)
        {
            // The URL serves both as the request key and as the dictionary id, so an entry must
            // already exist under that URL. No backup is attached.
            if (requestNameList.Contains(url))
            {
                return;
            }
            BundleObj bo = FindBundleObj(url);
            if (bo == null)
            {
                Debug.LogError(url + "Not found");
                return;
            }
            WebRequest rq = new WebRequest();
            rq.handle = new WWW(url);
            rq.bundleObj = bo;
            rq.url = url;
            bo.request = true;
            requestNameList.Add(url);

            if (requestList.Count < 5)
            {
                requestList.Add(rq);
            }
            else
            {
                waitRequestList.Enqueue(rq);
            }
        }

        /// <summary>
        /// Builds the download URL from the entry's type. Texture and Custom use TextureUrl +
        /// id.ext, so id "wall01" with ext "png" gives TextureUrl + "wall01.png". Other types use
        /// base + id/version/unity_pc.bundle, where base is BundleUrl unless the version is "0", in
        /// which case it is otherURL. The WWW starts at once, and the request goes to the active
        /// list if that holds fewer than five, otherwise to the wait queue.
        /// </summary>
        public void AddBundleRequest(string bundleId)
        {
            if (requestNameList.Contains(bundleId))
            {
                return;
            }
            BundleObj bo = FindBundleObj(bundleId);
            if (bo == null)
            {
                Debug.LogError(bundleId + "Not found");
                return;
            }
            WebRequest rq = new WebRequest();
            string url = string.Empty, backup = string.Empty;
            switch (bo.type)
            {
                case BundleType.Custom:
                case BundleType.Texture:
                    url = TextureUrl + bo.id + "." + bo.ext;
                    backup = string.IsNullOrEmpty(BackupTexUrl) ? string.Empty : BackupTexUrl + bo.id + "." + bo.ext;
                    break;
                default:
                    string newBundleUrl = bo.version != "0" ? BundleUrl : otherURL;
                    url = newBundleUrl + bo.id + "/" + bo.version + "/unity_pc.bundle";
                    break;
            }
            rq.handle = new WWW(url);
            rq.backup = string.IsNullOrEmpty(backup) ? null : new WWW(backup);
            rq.bundleObj = bo;
            bo.request = true;
            requestNameList.Add(bundleId);

            if (requestList.Count < 5)
            {
                requestList.Add(rq);
            }
            else
            {
                waitRequestList.Enqueue(rq);
            }
        }

        /// <summary>
        /// Ensures an entry exists, creating it as WallPrefab if new, starts its download if none
        /// was requested, and registers cb. If the entry is already ready, cb is called at once and
        /// is also registered.
        /// </summary>
        public void DownloadBundle(string bundleId, BundleObj.CallbackDelegate cb)
        {
            BundleObj bo = FindOrCreateBundleObj(bundleId, BundleType.WallPrefab);
            if (bo == null)
            {
                return;
            }
            if (bo.ready)
            {
                cb(BundleState.Complete, 1f, "Complete");
            }
            if (!bo.request)
            {
                AddBundleRequest(bundleId);
            }
            bo.AddCallback(cb);
        }

        /// <summary>
        /// Swaps in the backup handle, which was created together with the primary, and clears
        /// backup, so a request can fall back at most once.
        /// </summary>
        bool BackupDownload(WebRequest rq)
        {
            if (rq.backup != null)
            {
                rq.handle = rq.backup;
                rq.backup = null;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Adds to the dictionary only, not to BundleList. Returns false when the id is already
        /// present.
        /// </summary>
        public bool AddBundleObj(BundleObj obj)
        {
            if (bundleDict.ContainsKey(obj.id))
            {
                return false;
            }
            bundleDict.Add(obj.id, obj);
            return true;
        }

        public void RemoveBundleObj(string id)
        {
            bundleDict.Remove(id);
        }

        public BundleObj FindBundleObj(string bundleId)
        {
            if (!bundleDict.ContainsKey(bundleId))
            {
                return null;
            }
            return bundleDict[bundleId];
        }

        public BundleObj FindOrCreateBundleObj(string bundleId, BundleType type)
        {
            return FindOrCreateBundleObj(bundleId, type, string.Empty);
        }

        /// <summary>
        /// For Texture types, a trailing .jpg or .png is split off, so "floor.png" gives id "floor"
        /// and ext "png". Other ids keep their text and default to ext "jpg".
        /// </summary>
        public BundleObj FindOrCreateBundleObj(string bundleId, BundleType type, string version)
        {
            string assetId = bundleId;
            string ext = "jpg";
            if (type == BundleType.Texture)
            {
                if (bundleId.EndsWith(".jpg") || bundleId.EndsWith(".png"))
                {
                    assetId = bundleId.Substring(0, bundleId.Length - 4);
                    ext = bundleId.Substring(bundleId.LastIndexOf(".") + 1);
                }
            }

            return FindOrCreateBundleObj(assetId, type, version, ext);
        }

        /// <summary>
        /// Creates an entry only for a new id; an existing entry is returned unchanged whatever
        /// type, version or ext is passed. Without a version, the version comes from SceneLoader by
        /// used index and falls back to "0". The size is copied only when SceneLoader's index is
        /// not -1.
        /// </summary>
        public BundleObj FindOrCreateBundleObj(string bundleId, BundleType type, string version, string ext)
        {
            if (!bundleDict.ContainsKey(bundleId))
            {
                BundleObj bo = new BundleObj();
                bo.id = bundleId;
                bo.type = type;
                int usedIndex = SceneLoader.Instance.GetUsedIndexByBundleId(bundleId);
                if (string.IsNullOrEmpty(version))
                {
                    bo.version = SceneLoader.Instance.GetBundleVersionByUsedIndex(usedIndex);
                    if (string.IsNullOrEmpty(bo.version))
                    {
                        bo.version = "0";
                    }
                }
                else
                {
                    bo.version = version;
                }
                if (usedIndex != -1)
                {
                    bo.size = SceneLoader.Instance.GetBundleSizeByUsedIndex(usedIndex);
                }
                bo.ext = ext;
                bundleDict.Add(bundleId, bo);
            }
            return bundleDict[bundleId];
        }

        /// <summary>
        /// Returns a new list, so changing it does not touch the dictionary.
        /// </summary>
        public List<string> GetBundleNameList()
        {
            List<string> list = new List<string>();
            foreach (string key in bundleDict.Keys)
            {
                list.Add(key);
            }
            return list;
        }

        /// <summary>
        /// Counts only entries in BundleList.
        /// </summary>
        public int GetBundleNumByType(BundleType tp)
        {
            int sum = 0;
            for (int i = 0; i < bundleList.Count; ++i)
            {
                BundleObj bo = bundleList[i];
                if (bo.type != tp)
                {
                    continue;
                }
                sum++;
            }
            return sum;
        }

        //目前使用关键字 title，将空模型替换为 title相同的元素
        public BundleObj GetDefaultBundleObj(BundleType type)
        {
            // Returns a new placeholder on each call, already marked ready and not stored
            // anywhere. Model types get a unit cube primitive, which is created in the scene;
            // other types get no prefab.
            BundleObj bo = new BundleObj();
            bo.type = type;
            bo.ready = true;
            switch (type)
            {
                case BundleType.WallPrefab:
                case BundleType.Door:
                case BundleType.Window:
                case BundleType.Placement:
                case BundleType.Building:
                    bo.size = Vector3.one;
                    bo.prefab = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    break;
                case BundleType.Texture:

                    break;
            }
            return bo;
        }

        /// <summary>
        /// Matches titleKey when an entry has one, otherwise title, and the first match in
        /// BundleList wins. With no match, it logs a warning and returns a fixed fallback id rather
        /// than null.
        /// </summary>
        public string GetBundleIDByTitleKey(string title)
        {
            for (int i = 0; i < BundleList.Count; i++)
            {
                BundleObj tmp = BundleList[i];
                if (string.IsNullOrEmpty(tmp.titleKey))
                {
                    if (tmp.title.Equals(title))
                    {
                        return tmp.id;
                    }
                }
                else
                {
                    if (tmp.titleKey.Equals(title))
                    {
                        return tmp.id;
                    }
                }
            }
            Debug.LogWarning("can not find bundle id by title " + title);
            return "AAAF8EFE155F474B824AB939F9DAA4F5";
        }

        /// <summary>
        /// 自定义模板下载贴图
        /// </summary>
        /// <param name="texId"></param>
        /// <param name="customTexObj"></param>
        /// <returns>
        /// 0:OK
        /// 1:texId异常
        /// 2:图片处理中
        /// </returns>
        public int DownloadCustomTexture(string texID, out BundleObj customTexObj)
        {
            // texID may be a path. The part after the last '/' is the id, and a .jpg or .png
            // suffix is split off as ext, so "tex/floor.png" gives id "floor" and ext "png". A new
            // entry is created as Texture with version "1".
            if (string.IsNullOrEmpty(texID))
            {
                customTexObj = null;
                return 1;
            }
            string ext = "jpg";
            string texBundleId = texID.Substring(texID.LastIndexOf("/") + 1);
            if (texID.EndsWith(".jpg") || texID.EndsWith(".png"))
            {
                texBundleId = texBundleId.Substring(0, texBundleId.Length - 4);
                ext = texID.Substring(texID.LastIndexOf(".") + 1);
            }

            customTexObj = FindBundleObj(texBundleId);
            if (customTexObj == null)
            {
                customTexObj = FindOrCreateBundleObj(texBundleId, BundleType.Texture, "1", ext);
            }
            // Returns 2 while loading. The first call that finds no request in flight starts one;
            // later calls only poll.
            if (!customTexObj.ready)
            {
                if (!customTexObj.request)
                {
                    AddBundleRequest(texBundleId);
                }
                return 2;
            }
            return 0;
        }

        /// <summary>
        /// Uses the full URL as the entry id and downloads it through a coroutine rather than
        /// through Update. The return codes match DownloadCustomTexture. ext here keeps its leading
        /// dot, as in ".png".
        /// </summary>
        public int DownloadURLTexture(string url, out BundleObj customTexObj)
        {
            if (string.IsNullOrEmpty(url))
            {
                customTexObj = null;
                return 1;
            }
            customTexObj = FindBundleObj(url);
            if (customTexObj == null)
            {
                string ext = url.Substring(url.LastIndexOf("."));
                customTexObj = FindOrCreateBundleObj(url, BundleType.Texture, "3", ext);
            }
            if (!customTexObj.ready)
            {
                if (!customTexObj.request)
                {
                    // Set before starting so that a repeated call while the entry is queued does
                    // not start a second download.
                    customTexObj.request = true;
                    StartDownloadURLTexture(customTexObj);
                }
                return 2;
            }
            return 0;
        }
        /// <summary>
        /// URL-texture entries waiting for a coroutine slot, served first in, first out.
        /// </summary>
        List<BundleObj> WaitQueue = new List<BundleObj>();
        /// <summary>
        /// Number of coroutines running now. StartDownloadURLTexture and NextDownLoad keep it at
        /// five or below.
        /// </summary>
        int loadCount = 0;
        protected void StartDownloadURLTexture(BundleObj obj)
        {
            if (loadCount < 5)
            {
                StartCoroutine(_StartDownloadURLTexture(obj));
                loadCount++;
            }
            else
            {
                WaitQueue.Add(obj);
            }
        }

        //auto load next when loading finished.
        private void NextDownLoad(BundleObj obj)
        {
            // Starts queued downloads until five are running or the queue is empty. Called
            // whenever a coroutine ends.
            while (loadCount < 5)
            {
                if (WaitQueue.Count > 0)
                {
                    StartCoroutine(_StartDownloadURLTexture(WaitQueue[0]));
                    WaitQueue.RemoveAt(0);
                    loadCount++;
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Downloads obj.id as a URL. On error, request is reset to false so a later
        /// DownloadURLTexture call retries. On success, it builds a texture without mipmaps; only
        /// Texture entries get it assigned, along with a Diffuse material that is transparent when
        /// the id ends in .png. loadCount drops on both paths before the next queued download
        /// starts.
        /// </summary>
        private IEnumerator _StartDownloadURLTexture(BundleObj obj)
        {
            string url = obj.id;
            WWW www = new WWW(url);
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError("_DownloadURLTexture " + obj.id + ":" + www.error);
                obj.request = false;
            }
            else
            {
                TextureFormat tf = obj.ext == "jpg" ? TextureFormat.RGB24 : TextureFormat.RGBA32;
                Texture2D tex = new Texture2D(www.texture.width, www.texture.height, tf, false);
                www.LoadImageIntoTexture(tex);
                if (obj.type == BundleType.Texture)
                {
                    obj.texture = tex;
                    obj.ready = true;
                    string suffix = obj.id.Substring(obj.id.LastIndexOf("."));
                    string shaderName = suffix == ".png" ? "Transparent/Diffuse" : "Diffuse";
                    obj.material = new Material(Shader.Find(shaderName));
                    obj.material.mainTexture = obj.texture;
                    obj.OnTextureChange(BundleState.Complete, www.progress, string.Empty);
                }
                www.Dispose();
            }
            loadCount--;
            NextDownLoad(obj);
        }
    }
}
