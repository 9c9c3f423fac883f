using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// The floor surface of a room, built from the room's outline. It is also the base of the
    /// ceiling, the hung ceiling and the roof, which change the defaults and the way the mesh
    /// faces. The texture comes from a texture bundle and repeats once per block (BlockSize in
    /// metres), shifted by BlockOffset and turned by BlockAngle (degrees) about the UV centre. The
    /// surface sits Height above the room. A surface whose StateShow is off is hidden, or drawn
    /// see-through while editing.
    /// </summary>
    public class Floor : BaseObject
    {
        public static Vector2 DefaultBlockSize = new Vector2(0.6f, 0.6f);
        public static float DefaultHeight = 0.01f;
        public static Color DefaultColor = Color.white;

        protected string bundleID = DefaultResources.DefaultFloorID;
        protected BundleObj textureBundleObj;
        protected bool regBundleCallback;
        protected Texture2D texture;
        protected Texture2D DefaultTexture;

        protected Vector2 blockSize = DefaultBlockSize;
        protected float height = DefaultHeight;
        protected float blockAngle = 0f;
        protected Vector2 blockOffset = Vector2.zero;
        protected bool showState = true;
        protected bool prevShowState;
        protected Color color = new Color(1f, 1f, 1f, 0.5f);

        /// <summary>
        /// UVs of the last mesh after the division by the block size, before offset and angle.
        /// </summary>
        protected Vector2[] rawUVs;
        protected Mesh mesh;
        protected GameObject bottomObj;

        public override string Cls
        {
            get { return "Floor"; }
        }

        public override int ClsID
        {
            get { return (int)BaseTypeID.CLASS_FLOOR; }
        }

        public override string TagString
        {
            get { return "Floor"; }
        }

        #region Properties

        /// <summary>
        /// Id of the texture bundle. The value is kept as given; an empty id shows the surface's
        /// default texture. A bundle that is not downloaded yet shows the loading texture until it
        /// arrives.
        /// </summary>
        public string TextureBundleID
        {
            get { return bundleID; }
            set
            {
                if (textureBundleObj != null && regBundleCallback)
                {
                    textureBundleObj.RemoveCallback(TextureBundleCallback);
                    regBundleCallback = false;
                }
                bundleID = value;
                textureBundleObj = null;

                string id = string.IsNullOrEmpty(value) ? GetDefaultTextureID() : value;
                if (BundleLibrary.Instance != null && !string.IsNullOrEmpty(id))
                {
                    textureBundleObj = BundleLibrary.Instance.FindOrCreateBundleObj(id, BundleType.Texture);
                }
                if (textureBundleObj == null)
                {
                    texture = GetDefaultTexture();
                }
                else if (!textureBundleObj.ready)
                {
                    if (!textureBundleObj.request)
                    {
                        BundleLibrary.Instance.AddBundleRequest(textureBundleObj.id);
                    }
                    textureBundleObj.AddCallback(TextureBundleCallback);
                    regBundleCallback = true;
                    texture = DefaultResources.LoadingTexture;
                }
                else
                {
                    texture = textureBundleObj.texture != null ? textureBundleObj.texture : GetDefaultTexture();
                }
                ApplyMaterial();
            }
        }

        /// <summary>
        /// Size in metres of one repeat of the texture. Takes effect on the next mesh build.
        /// </summary>
        public Vector2 BlockSize
        {
            get { return blockSize; }
            set { blockSize = value; }
        }

        /// <summary>
        /// Shift of the texture in metres; applied to the current mesh at once.
        /// </summary>
        public Vector2 BlockOffset
        {
            get { return blockOffset; }
            set
            {
                blockOffset = value;
                ApplyUVs();
            }
        }

        /// <summary>
        /// Turn of the texture in degrees about the UV centre; applied to the current mesh at once.
        /// </summary>
        public float BlockAngle
        {
            get { return blockAngle; }
            set
            {
                blockAngle = value;
                ApplyUVs();
            }
        }

        /// <summary>
        /// Height of the surface above the room. Takes effect on the next mesh build.
        /// </summary>
        public float Height
        {
            get { return height; }
            set { height = value; }
        }

        public virtual bool StateShow
        {
            get { return showState; }
            set
            {
                showState = value;
                ShowBody();
                ShowButtom();
            }
        }

        /// <summary>
        /// Takes a renderer made elsewhere (for example from a pre-rendered scene) as the surface's
        /// renderer.
        /// </summary>
        public MeshRenderer CacheRenderer
        {
            get
            {
                if (cachedRenderers == null || cachedRenderers.Length == 0)
                {
                    return null;
                }
                return cachedRenderers[0].Render as MeshRenderer;
            }
            set
            {
                if (value == null)
                {
                    cachedRenderers = null;
                    return;
                }
                cachedRenderers = new RendererWrapper[1];
                cachedRenderers[0] = new RendererWrapper();
                cachedRenderers[0].Init(value);
            }
        }

        #endregion

        public Room GetRoom()
        {
            return parentObject as Room;
        }

        public virtual string GetDefaultTextureID()
        {
            return DefaultResources.DefaultFloorID;
        }

        public virtual Texture2D GetDefaultTexture()
        {
            return DefaultTexture != null ? DefaultTexture : ResourceTexture;
        }

        /// <summary>
        /// The surface's default texture among the loaded resources.
        /// </summary>
        protected virtual Texture2D ResourceTexture
        {
            get { return DefaultResources.FloorTexture; }
        }

        protected virtual float GetDefaultHeight()
        {
            return DefaultHeight;
        }

        protected virtual Vector2 GetDefaultBlockSize()
        {
            return DefaultBlockSize;
        }

        /// <summary>
        /// Height of the floor plan the room stands on; FloorPlan.DefaultHeight when there is none.
        /// </summary>
        protected float GetPlanHeight()
        {
            Room room = GetRoom();
            FloorPlan fp = room != null ? room.ParentObject as FloorPlan : null;
            return fp != null ? fp.Height : FloorPlan.DefaultHeight;
        }

        /// <summary>
        /// 1 while the surface is shown, 0 while it is hidden, so that resetting the parameters
        /// keeps the visibility the user chose.
        /// </summary>
        protected int GetTempShow()
        {
            return showState ? 1 : 0;
        }

        /// <summary>
        /// Resets texture, block, height and visibility to the surface's defaults.
        /// </summary>
        public virtual void BuildParam()
        {
            TextureBundleID = GetDefaultTextureID();
            ResetBlock();
            showState = true;
        }

        /// <summary>
        /// Resets block size, height, angle and offset to the surface's defaults.
        /// </summary>
        protected void ResetBlock()
        {
            blockSize = GetDefaultBlockSize();
            height = GetDefaultHeight();
            blockAngle = 0f;
            blockOffset = Vector2.zero;
        }

        /// <summary>
        /// Runs before the surface has a room, so the heights are those of no floor plan.
        /// </summary>
        private void Awake()
        {
            bundleID = GetDefaultTextureID();
            blockSize = GetDefaultBlockSize();
            height = GetDefaultHeight();
            DefaultTexture = ResourceTexture;
        }

        protected override void NotifyParentChanged()
        {
            if (parentObject != null)
            {
                transform.parent = parentObject.transform;
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
            }
        }

        #region Mesh

        /// <summary>
        /// The floor is seen from above: the outline as given, with the texture repeated per block.
        /// A copy facing down is kept as the first child, the floor's bottom.
        /// </summary>
        public virtual void CreateMesh(Vector3[] vertices, Vector3[] normals, Vector2[] uvs, int[] tris)
        {
            CreateSurface(vertices, normals, uvs, tris);

            Vector3[] down;
            int[] rtris;
            FaceDown(normals, tris, out down, out rtris);
            if (bottomObj == null)
            {
                bottomObj = new GameObject("bottom");
                bottomObj.transform.parent = transform;
                bottomObj.transform.localPosition = Vector3.zero;
                bottomObj.transform.localRotation = Quaternion.identity;
                bottomObj.transform.localScale = Vector3.one;
            }
            GetOrAdd<MeshFilter>(bottomObj).mesh = MakeMesh("bottom", vertices, down, rtris);
            GetOrAdd<MeshRenderer>(bottomObj).material = MakeMaterial(false);
        }

        /// <summary>
        /// The surface itself on this object, with the texture repeated per block.
        /// </summary>
        protected void CreateSurface(Vector3[] vertices, Vector3[] normals, Vector2[] uvs, int[] tris)
        {
            CreateMesh(vertices, normals, DivideByBlock(uvs), tris, gameObject, texture);
            CacheRenderers();
        }

        /// <summary>
        /// For a surface seen from below: every normal points down and every triangle's winding
        /// is flipped.
        /// </summary>
        protected static void FaceDown(Vector3[] normals, int[] tris, out Vector3[] down, out int[] rtris)
        {
            down = new Vector3[normals.Length];
            for (int i = 0; i < down.Length; i++)
            {
                down[i] = Vector3.down;
            }
            rtris = tris.Clone() as int[];
            Array.Reverse(rtris);
        }

        /// <summary>
        /// Puts the mesh on obj, raised by Height, with the texture's offset and angle applied, and
        /// gives it a renderer and a collider for picking.
        /// </summary>
        protected void CreateMesh(Vector3[] vertices, Vector3[] normals, Vector2[] uvs, int[] tris, GameObject obj, Texture2D tex)
        {
            rawUVs = uvs.Clone() as Vector2[];
            if (tex != null)
            {
                texture = tex;
            }
            else if (texture == null)
            {
                TextureBundleID = bundleID;
            }

            Mesh m = MakeMesh(Cls, vertices, normals.Clone() as Vector3[], tris.Clone() as int[]);
            GetOrAdd<MeshFilter>(obj).mesh = m;
            mesh = m;

            GetOrAdd<MeshRenderer>(obj).material = MakeMaterial(false);

            MeshCollider collider = GetOrAdd<MeshCollider>(obj);
            collider.sharedMesh = m;
            collider.enabled = isColliderEnabled;
            cachedColliders = new Collider[] { collider };

            // The material was made anew, so the next ShowBody must set it up again.
            prevShowState = !StateShow;
        }

        /// <summary>
        /// A mesh of the outline raised by Height, with the UVs of the last build.
        /// </summary>
        private Mesh MakeMesh(string meshName, Vector3[] vertices, Vector3[] normals, int[] tris)
        {
            Mesh m = new Mesh();
            m.name = meshName;
            m.vertices = RaiseVertices(vertices);
            m.normals = normals;
            m.uv = TransformUVs(rawUVs);
            m.triangles = tris;
            m.RecalculateBounds();
            return m;
        }

        private static T GetOrAdd<T>(GameObject obj) where T : Component
        {
            T c = obj.GetComponent<T>();
            return c != null ? c : obj.AddComponent<T>();
        }

        protected Vector2[] DivideByBlock(Vector2[] uvs)
        {
            Vector2[] tuvs = uvs.Clone() as Vector2[];
            for (int i = 0; i < tuvs.Length; i++)
            {
                tuvs[i].x = tuvs[i].x / blockSize.x;
                tuvs[i].y = tuvs[i].y / blockSize.y;
            }
            return tuvs;
        }

        private Vector3[] RaiseVertices(Vector3[] vertices)
        {
            Vector3[] v = vertices.Clone() as Vector3[];
            for (int i = 0; i < v.Length; i++)
            {
                v[i].y += height;
            }
            return v;
        }

        /// <summary>
        /// The offset, turned into repeats by dividing by the block size, is applied first, then
        /// the turn about (0.5, 0.5). For example an offset of (0.3, 0) with a 0.6 block shifts the
        /// texture by half a repeat.
        /// </summary>
        protected Vector2[] TransformUVs(Vector2[] uvs)
        {
            if (uvs == null)
            {
                return null;
            }
            Vector2 move = new Vector2(
                blockSize.x != 0 ? blockOffset.x / blockSize.x : 0f,
                blockSize.y != 0 ? blockOffset.y / blockSize.y : 0f);
            Vector3 center = new Vector3(0.5f, 0.5f, 0f);
            Matrix4x4 moveMat = Matrix4x4.TRS(new Vector3(move.x, move.y, 0f), Quaternion.identity, Vector3.one);
            Matrix4x4 rotMat = Matrix4x4.TRS(center, Quaternion.identity, Vector3.one)
                * Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0f, 0f, blockAngle), Vector3.one)
                * Matrix4x4.TRS(-center, Quaternion.identity, Vector3.one);
            Matrix4x4 trans = rotMat * moveMat;

            Vector2[] result = new Vector2[uvs.Length];
            for (int i = 0; i < uvs.Length; i++)
            {
                Vector3 p = trans.MultiplyPoint3x4(new Vector3(uvs[i].x, uvs[i].y, 0f));
                result[i] = new Vector2(p.x, p.y);
            }
            return result;
        }

        /// <summary>
        /// Puts the current offset and angle on the built mesh, and on the bottom.
        /// </summary>
        protected void ApplyUVs()
        {
            if (mesh == null || rawUVs == null || rawUVs.Length != mesh.vertexCount)
            {
                return;
            }
            Vector2[] uvs = TransformUVs(rawUVs);
            mesh.uv = uvs;
            if (bottomObj != null)
            {
                MeshFilter bf = bottomObj.GetComponent<MeshFilter>();
                if (bf != null && bf.mesh != null && bf.mesh.vertexCount == uvs.Length)
                {
                    bf.mesh.uv = uvs;
                }
            }
        }

        /// <summary>
        /// A material bundle brings its own material; otherwise the floor material carries the
        /// texture, or its see-through variant.
        /// </summary>
        protected Material MakeMaterial(bool transparent)
        {
            Material mat;
            if (!transparent && textureBundleObj != null && textureBundleObj.ready && textureBundleObj.IsMaterialBundle && textureBundleObj.material != null)
            {
                mat = new Material(textureBundleObj.material);
            }
            else
            {
                Material baseMat = transparent ? DefaultResources.FloorTransMaterial : DefaultResources.FloorMaterial;
                mat = baseMat != null ? new Material(baseMat) : new Material(Shader.Find("Diffuse"));
                if (transparent)
                {
                    Color c = color;
                    c.a = 0.5f;
                    mat.color = c;
                }
                mat.mainTexture = texture;
            }
            return mat;
        }

        /// <summary>
        /// Refreshes the built surface's material after the texture changed.
        /// </summary>
        protected void ApplyMaterial()
        {
            if (cachedRenderers == null || cachedRenderers.Length == 0 || cachedRenderers[0] == null || cachedRenderers[0].Render == null)
            {
                return;
            }
            prevShowState = !StateShow;
            ShowBody();
            MeshRenderer br = BottomRenderer();
            if (br != null)
            {
                br.material = MakeMaterial(false);
            }
        }

        private MeshRenderer BottomRenderer()
        {
            return bottomObj != null ? bottomObj.GetComponent<MeshRenderer>() : null;
        }

        protected void CacheRenderers()
        {
            MeshRenderer render = GetComponent<MeshRenderer>();
            if (render == null)
            {
                cachedRenderers = null;
                return;
            }
            cachedRenderers = new RendererWrapper[1];
            cachedRenderers[0] = new RendererWrapper();
            cachedRenderers[0].Init(render);
        }

        protected void TextureBundleCallback(BundleState state, float prog, string msg)
        {
            if (this == null)
            {
                return;
            }
            if (state == BundleState.OK && textureBundleObj != null)
            {
                texture = textureBundleObj.texture != null ? textureBundleObj.texture : GetDefaultTexture();
                ApplyMaterial();
            }
        }

        #endregion

        #region Show

        /// <summary>
        /// Shown surfaces are drawn; hidden ones are see-through while editing and not drawn when
        /// viewing.
        /// </summary>
        public void ShowBody()
        {
            ShowBody(1);
        }

        /// <summary>
        /// showMode says what a hidden surface does: 0 not drawn, 1 not drawn unless editing, any
        /// other value drawn see-through. The material is made anew only when StateShow changed
        /// since the last call.
        /// </summary>
        public virtual void ShowBody(int showMode)
        {
            if (cachedRenderers == null || cachedRenderers.Length == 0 || cachedRenderers[0] == null)
            {
                return;
            }
            Renderer render = cachedRenderers[0].Render;
            if (render == null)
            {
                return;
            }
            bool visible = isShown;
            if (StateShow)
            {
                MatChanger.SetEnable(cachedRenderers[0], visible);
                if (prevShowState != StateShow)
                {
                    MatChanger.SetMaterial(cachedRenderers[0], MakeMaterial(false));
                }
            }
            else if (showMode == 0 || (showMode == 1 && !BaseApp.Instance.IsEditing))
            {
                MatChanger.SetEnable(cachedRenderers[0], false);
            }
            else
            {
                MatChanger.SetEnable(cachedRenderers[0], visible);
                if (prevShowState != StateShow)
                {
                    MatChanger.SetMaterial(cachedRenderers[0], MakeMaterial(true));
                }
            }
            prevShowState = StateShow;
            // Layer 2 is the engine's Ignore Raycast layer, so a surface that is not drawn cannot
            // be picked.
            gameObject.layer = render.enabled && isPickEnabled ? Global.LayerMaskDefault : 2;
        }

        /// <summary>
        /// The floor's bottom is drawn together with a shown floor.
        /// </summary>
        public void ShowButtom()
        {
            MeshRenderer br = BottomRenderer();
            if (br != null)
            {
                br.enabled = isShown && StateShow;
            }
        }

        public override void Show(bool bShow)
        {
            isShown = bShow;
            prevShowState = !StateShow;
            ShowBody();
            ShowButtom();
        }

        /// <summary>
        /// Shows or hides the surface as it is, and makes it pickable or not with it.
        /// </summary>
        public void SimpleShow(bool show)
        {
            if (cachedRenderers != null && cachedRenderers.Length > 0 && cachedRenderers[0] != null)
            {
                MatChanger.SetEnable(cachedRenderers[0], show);
            }
            MeshRenderer br = BottomRenderer();
            if (br != null)
            {
                br.enabled = show && StateShow;
            }
            PickEnabled = show;
        }

        public override void SetPickEnabled(bool bEnable)
        {
            base.SetPickEnabled(bEnable);
            gameObject.layer = bEnable ? Global.LayerMaskDefault : 2;
        }

        public void EnableCollider(bool enable)
        {
            SetColliderEnabled(enable);
            MeshCollider collider = GetComponent<MeshCollider>();
            if (collider != null)
            {
                collider.enabled = enable;
            }
        }

        /// <summary>
        /// Tints the surface, for example to highlight it under the cursor; DefaultColor takes the
        /// tint off.
        /// </summary>
        public void SetColor(Color c)
        {
            if (cachedRenderers == null)
            {
                return;
            }
            for (int i = 0; i < cachedRenderers.Length; i++)
            {
                if (cachedRenderers[i] != null)
                {
                    MatChanger.SetColor(cachedRenderers[i], c);
                }
            }
        }

        #endregion

        /// <summary>
        /// Applies the loaded or changed parameters to the built surface: texture, UVs and
        /// visibility.
        /// </summary>
        public override void Build()
        {
            if (texture == null)
            {
                TextureBundleID = bundleID;
            }
            ApplyUVs();
            prevShowState = !StateShow;
            ShowBody();
            ShowButtom();
            BuildAfterCallback();
        }

        public override void Clear()
        {
            base.Clear();
            if (textureBundleObj != null && regBundleCallback)
            {
                textureBundleObj.RemoveCallback(TextureBundleCallback);
                regBundleCallback = false;
            }
            if (bottomObj != null)
            {
                bottomObj.transform.parent = null;
                GameObject.Destroy(bottomObj);
                bottomObj = null;
            }
        }

        /// <summary>
        /// Copies the parameters onto the surface with cloneId when it exists already (a cloned
        /// room makes its own surfaces first), otherwise onto a new surface of the same class under
        /// parentObj.
        /// </summary>
        public override BaseObject Clone(string cloneId, BaseObject parentObj)
        {
            Floor clone = ObjectManager.Instance.FindObject<Floor>(cloneId);
            if (clone == null || clone.ClsID != ClsID)
            {
                clone = ObjectManager.Instance.CreateObject(cloneId, parentObj, ClsID) as Floor;
            }
            if (clone == null)
            {
                return null;
            }
            clone.name = name;
            clone.TextureBundleID = TextureBundleID;
            clone.blockSize = blockSize;
            clone.height = height;
            clone.blockAngle = blockAngle;
            clone.blockOffset = blockOffset;
            clone.showState = showState;
            foreach (KeyValuePair<string, string> kv in propertyDict)
            {
                clone.propertyDict[kv.Key] = kv.Value;
            }
            return clone;
        }

        #region Json

        /// <summary>
        /// Keys: "id", "bIdx" (the texture's index in the scene's bundle table, left out for the
        /// default texture), "sz" block size, "os" block offset, "al" angle, "ht" height and "s"
        /// shown.
        /// </summary>
        public override void SaveJson(JsonWriter jsonWriter)
        {
            base.SaveJson(jsonWriter);

            jsonWriter.WritePropertyName("id");
            jsonWriter.Write(ID);

            if (!string.IsNullOrEmpty(bundleID))
            {
                jsonWriter.WritePropertyName("bIdx");
                jsonWriter.Write(SceneLoader.Instance.GetUsedIndexByBundleId(bundleID));
            }

            WriteBlock(jsonWriter, blockSize, blockOffset, blockAngle, height, showState);
        }

        /// <summary>
        /// Keys that are absent keep the current values.
        /// </summary>
        public override void LoadJson(JsonData jsonData)
        {
            base.LoadJson(jsonData);

            if (jsonData.ContainsKey("bIdx"))
            {
                int index = int.Parse(jsonData["bIdx"].ToString());
                string textureID = SceneLoader.Instance.GetBundleIdByUsedIndex(index);
                string version = SceneLoader.Instance.GetBundleVersionByUsedIndex(index);
                string ext = SceneLoader.Instance.GetBundleExtByUsedIndex(index);
                if (string.IsNullOrEmpty(ext))
                {
                    ext = "jpg";
                }
                BundleObj bundle = BundleLibrary.Instance.FindOrCreateBundleObj(textureID, BundleType.Texture, version, ext);
                if (bundle == null)
                {
                    Debug.LogWarning("can not find bundle " + textureID + ",version " + version);
                }
                TextureBundleID = textureID;
            }
            ReadBlock(jsonData, ref blockSize, ref blockOffset, ref blockAngle, ref height, ref showState);
        }

        /// <summary>
        /// The keys "sz", "os", "al", "ht" and "s" that a surface and its undo record share.
        /// </summary>
        private static void WriteBlock(JsonWriter jsonWriter, Vector2 size, Vector2 offset, float angle, float ht, bool show)
        {
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
            jsonWriter.WritePropertyName("sz");
            jsonWriter.Write(StringConverter.ToString(size));
            jsonWriter.WritePropertyName("os");
            jsonWriter.Write(StringConverter.ToString(offset));
            jsonWriter.WritePropertyName("al");
            jsonWriter.Write(angle.ToString(ci));
            jsonWriter.WritePropertyName("ht");
            jsonWriter.Write(ht.ToString(ci));
            jsonWriter.WritePropertyName("s");
            jsonWriter.Write(show.ToString());
        }

        /// <summary>
        /// Keys that are absent keep the values passed in.
        /// </summary>
        private static void ReadBlock(JsonData jsonData, ref Vector2 size, ref Vector2 offset, ref float angle, ref float ht, ref bool show)
        {
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
            if (jsonData.ContainsKey("sz"))
            {
                size = StringConverter.ParseVector2(jsonData["sz"].ToString());
            }
            if (jsonData.ContainsKey("os"))
            {
                offset = StringConverter.ParseVector2(jsonData["os"].ToString());
            }
            if (jsonData.ContainsKey("al"))
            {
                angle = float.Parse(jsonData["al"].ToString(), ci);
            }
            if (jsonData.ContainsKey("ht"))
            {
                ht = float.Parse(jsonData["ht"].ToString(), ci);
            }
            if (jsonData.ContainsKey("s"))
            {
                show = bool.Parse(jsonData["s"].ToString());
            }
        }

        #endregion

        #region Memento

        public override IMemento CreateMemento()
        {
            return new FloorMemento(this);
        }

        public override void RestoreMemento(IMemento mem)
        {
            FloorMemento memento = mem as FloorMemento;
            if (memento != null)
            {
                memento.Restore(this);
            }
        }

        /// <summary>
        /// Undo record of a floor, ceiling, hung ceiling or roof: ids, name, user id, texture,
        /// block, height and visibility. The same record serves all four surfaces; "type" holds the
        /// class id it was taken from.
        /// </summary>
        public class FloorMemento : IMemento
        {
            private string mID;
            private string mParentID;
            private int mClsID = (int)BaseTypeID.CLASS_FLOOR;
            private string mCls = "Floor";
            private string mName;
            private string mUserID;
            private string mTexBundleID;
            private Vector2 mBlockSize = DefaultBlockSize;
            private Vector2 mBlockOffset = Vector2.zero;
            private float mBlockAngle;
            private float mHeight = DefaultHeight;
            private bool mShow = true;

            public FloorMemento()
            {
            }

            public FloorMemento(Floor f)
            {
                mID = f.ID;
                mParentID = f.ParentObject != null ? f.ParentObject.ID : string.Empty;
                mClsID = f.ClsID;
                mCls = f.Cls;
                mName = f.name;
                mUserID = f.UserID;
                mTexBundleID = f.TextureBundleID;
                mBlockSize = f.BlockSize;
                mBlockOffset = f.BlockOffset;
                mBlockAngle = f.BlockAngle;
                mHeight = f.Height;
                mShow = f.StateShow;
            }

            public string GetID()
            {
                return mID;
            }

            public string GetParentID()
            {
                return mParentID;
            }

            public string MementoType()
            {
                return mCls;
            }

            public void SerializeToJson(JsonWriter jsonWriter)
            {
                jsonWriter.WritePropertyName("type");
                jsonWriter.Write(mClsID);
                jsonWriter.WritePropertyName("id");
                jsonWriter.Write(mID);
                jsonWriter.WritePropertyName("pID");
                jsonWriter.Write(mParentID);
                if (!string.IsNullOrEmpty(mName))
                {
                    jsonWriter.WritePropertyName("name");
                    jsonWriter.Write(mName);
                }
                if (!string.IsNullOrEmpty(mUserID))
                {
                    jsonWriter.WritePropertyName("uid");
                    jsonWriter.Write(mUserID);
                }
                if (!string.IsNullOrEmpty(mTexBundleID))
                {
                    jsonWriter.WritePropertyName("texID");
                    jsonWriter.Write(mTexBundleID);
                }
                WriteBlock(jsonWriter, mBlockSize, mBlockOffset, mBlockAngle, mHeight, mShow);
            }

            public void DeseriallizeFromJson(JsonData jsonData)
            {
                if (jsonData.ContainsKey("type"))
                {
                    mClsID = int.Parse(jsonData["type"].ToString());
                    mCls = ClsName(mClsID);
                }
                mID = jsonData["id"].ToString();
                mParentID = jsonData.ContainsKey("pID") ? jsonData["pID"].ToString() : string.Empty;
                mName = jsonData.ContainsKey("name") ? jsonData["name"].ToString() : null;
                mUserID = jsonData.ContainsKey("uid") ? jsonData["uid"].ToString() : string.Empty;
                mTexBundleID = jsonData.ContainsKey("texID") ? jsonData["texID"].ToString() : string.Empty;
                ReadBlock(jsonData, ref mBlockSize, ref mBlockOffset, ref mBlockAngle, ref mHeight, ref mShow);
            }

            /// <summary>
            /// Puts the recorded values back on f. The parent is looked up by id only when f has
            /// none yet.
            /// </summary>
            public void Restore(Floor f)
            {
                if (f.ParentObject == null && !string.IsNullOrEmpty(mParentID))
                {
                    f.ParentObject = ObjectManager.Instance.FindObject<BaseObject>(mParentID);
                }
                if (!string.IsNullOrEmpty(mName))
                {
                    f.name = mName;
                }
                if (f.UserID != mUserID)
                {
                    f.UserID = mUserID;
                }
                f.TextureBundleID = mTexBundleID;
                f.blockSize = mBlockSize;
                f.blockOffset = mBlockOffset;
                f.blockAngle = mBlockAngle;
                f.height = mHeight;
                f.showState = mShow;
            }

            private static string ClsName(int clsId)
            {
                switch (clsId)
                {
                    case (int)BaseTypeID.CLASS_CEILING:
                        return "Ceiling";
                    case (int)BaseTypeID.CLASS_ROOF:
                        return "Roof";
                    case (int)BaseTypeID.CLASS_HUNGCEILING:
                        return "HungCeiling";
                    default:
                        return "Floor";
                }
            }
        }

        #endregion
    }
}
