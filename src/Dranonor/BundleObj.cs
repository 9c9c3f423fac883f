using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Kinds of library entry. The names are the "type" strings of the bundle library and of the
    /// scene file (written with ToString), so they must not be renamed. Count closes the list.
    /// </summary>
    public enum BundleType
    {
        Placement,
        Door,
        Window,
        WallPrefab,
        Texture,
        VideoProbe,
        Building,
        Shape,
        Custom,
        Route,
        PipeLine,
        LeakWaterLine,
        CurveLine,
        ArrowLine,
        ArrowDataLine,
        Test3D,
        WayPoint,
        PosPoint,
        DataPoint,
        Count
    }

    /// <summary>
    /// States passed to a bundle callback. BundleLibrary reports Progress while downloading, then
    /// Complete, Error or Expires. The other names are the words each caller uses for the end of a
    /// successful load, so they share Complete's value.
    /// </summary>
    public enum BundleState
    {
        Progress = 0,
        Complete = 1,
        Error = 2,
        Expires = 3,

        OK = Complete,
        Ready = Complete,
        Success = Complete,
        Successed = Complete,
        Finish = Complete,
        Downloaded = Complete,
        Created = Complete
    }

    /// <summary>
    /// One entry of the bundle library: a model, a material or a texture. It holds what the
    /// library JSON gives for it (id, type, title, size, version ...), what BundleLibrary loads into
    /// it from the model folder (prefab, material) or the texture folder (texture), its load state,
    /// and the callbacks waiting for the load.
    /// </summary>
    public class BundleObj
    {
        public delegate void CallbackDelegate(BundleState state, float prog, string msg);

        public string id;
        public BundleType type = BundleType.Placement;
        public string title = string.Empty;
        public string titleKey;
        public string version;
        /// <summary>
        /// File extension without the dot: "jpg" or "png" for images, "bundle" for a material
        /// bundle kept as a texture entry.
        /// </summary>
        public string ext = "jpg";
        public string prefabName;
        public string clsId;
        public string scriptKey;
        /// <summary>
        /// Zero until the library JSON, the scene or the loaded prefab's bounds give it.
        /// </summary>
        public Vector3 size = Vector3.zero;
        public Vector3 center = Vector3.zero;
        public float above;
        public Color color = Color.white;
        public Dictionary<string, string> props = new Dictionary<string, string>();

        public GameObject prefab;
        public UnityEngine.AssetBundle assetBundle;
        public Texture2D texture;
        public Texture2D icon;
        public Material material;
        public Material wallMaterial;

        /// <summary>
        /// request is set once a download has been queued, ready once it has ended (loaded or
        /// failed).
        /// </summary>
        public bool request;
        private bool isReady;
        private BundleState lastState = BundleState.Progress;

        /// <summary>
        /// A model whose download ended without an error but gave nothing the player can read as a
        /// bundle (art the project lacks) loads as a blank placeholder: an inactive, empty
        /// GameObject named after the id becomes its prefab, and the waiting callbacks hear
        /// Complete. A failed download stays an error.
        /// </summary>
        public bool ready
        {
            get { return isReady; }
            set
            {
                bool wasReady = isReady;
                isReady = value;
                if (value && !wasReady && request && prefab == null && IsModel
                    && lastState != BundleState.Error && lastState != BundleState.Expires)
                {
                    prefab = new GameObject(id);
                    prefab.SetActive(false);
                    OnCallback(BundleState.Complete, 1f, "placeholder");
                }
            }
        }

        /// <summary>
        /// Entries loaded as a prefab from the model folder, as BundleLibrary.Update sorts them.
        /// </summary>
        bool IsModel
        {
            get { return type != BundleType.Texture && type != BundleType.Custom && type != BundleType.Shape; }
        }

        /// <summary>
        /// One-shot listeners for the texture of a texture entry; they are dropped after they have
        /// heard the end of the load.
        /// </summary>
        public List<CallbackDelegate> TextureChangeList = new List<CallbackDelegate>();

        List<CallbackDelegate> callbackList = new List<CallbackDelegate>();

        AssetBundle.MainTextTable md5Table = new AssetBundle.MainTextTable();

        /// <summary>
        /// Texture and custom entries whose file is a bundle, and shapes, load a material instead
        /// of an image or a model.
        /// </summary>
        public bool IsMaterialBundle
        {
            get
            {
                if (type == BundleType.Shape)
                {
                    return true;
                }
                return (type == BundleType.Texture || type == BundleType.Custom) && ext == "bundle";
            }
        }

        #region Callbacks

        public void AddCallback(CallbackDelegate cb)
        {
            if (cb == null || callbackList.Contains(cb))
            {
                return;
            }
            callbackList.Add(cb);
        }

        public void RemoveCallback(CallbackDelegate cb)
        {
            callbackList.Remove(cb);
        }

        /// <summary>
        /// Runs on a copy of the list, so a callback may remove itself or others.
        /// </summary>
        public void OnCallback(BundleState state, float prog, string msg)
        {
            lastState = state;
            CallbackDelegate[] cbs = callbackList.ToArray();
            for (int i = 0; i < cbs.Length; i++)
            {
                cbs[i](state, prog, msg);
            }
        }

        public void OnTextureChange(BundleState state, float prog, string msg)
        {
            CallbackDelegate[] cbs = TextureChangeList.ToArray();
            if (state != BundleState.Progress)
            {
                for (int i = 0; i < cbs.Length; i++)
                {
                    TextureChangeList.Remove(cbs[i]);
                }
            }
            for (int i = 0; i < cbs.Length; i++)
            {
                cbs[i](state, prog, msg);
            }
        }

        #endregion

        #region Scripts

        /// <summary>
        /// A material bundle may carry a script key; the script bundle registered under it adds its
        /// components to the object that uses the material.
        /// </summary>
        public void AddScript(GameObject go)
        {
            ScriptBundle sb = FindScriptBundle();
            if (sb != null && go != null)
            {
                sb.AddScriptToObj(go, this);
            }
        }

        public void RemoveScript(GameObject go)
        {
            ScriptBundle sb = FindScriptBundle();
            if (sb != null && go != null)
            {
                sb.RemoveScriptFromObj(go, this);
            }
        }

        ScriptBundle FindScriptBundle()
        {
            if (string.IsNullOrEmpty(scriptKey))
            {
                return null;
            }
            return ScriptBunldeLib.GetScriptBundle(scriptKey);
        }

        #endregion

        #region MD5 tables

        /// <summary>
        /// Reads the name-to-MD5 tables from the bundle's "MainText" asset.
        /// </summary>
        public void CreateMD5FormText(string text)
        {
            md5Table.Read(text, id);
        }

        /// <summary>
        /// Null when the name is not in the table.
        /// </summary>
        public string GetTextureMD5(string texName)
        {
            return md5Table.GetTextureMD5(texName);
        }

        public string GetMaterialMD5(string matName)
        {
            return md5Table.GetMaterialMD5(matName);
        }

        /// <summary>
        /// After a material has been renamed to its MD5, the table is keyed by the new name.
        /// </summary>
        public void ResetMaterialMD5(string oldName, string md5)
        {
            md5Table.RenameMaterial(oldName, md5);
        }

        public void ClearDictionary()
        {
            md5Table.Clear();
        }

        #endregion
    }
}
