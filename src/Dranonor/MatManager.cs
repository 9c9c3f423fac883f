/*
 * Keeps registries that identify Unity materials and textures by content hash, and turns
 * per-object material overrides into LitJson and back. Shader property lists, read from a JSON
 * resource or added at run time, decide which properties feed a material's MD5 hash and which
 * default values a save may leave out. Saving numbers the materials of changed renderer slots and
 * writes textures as the "self" marker or a scene bundle index. Loading rebuilds materials in that
 * order into loadMats, with placeholder texture hashes that ReadyLoadMaterial fills from the
 * renderer or by download. Static helpers reach the registries through Instance, set in Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using System;
using System.Security.Cryptography;

namespace Dranonor
{
    public class MatManager : MonoBehaviour
    {
        /// <summary>
        /// Marker written in place of a texture with no bundle uri, meaning the texture comes with
        /// the model itself. On load it becomes a placeholder hash that ReadyLoadMaterial swaps for
        /// the renderer's current texture.
        /// </summary>
        public const string Self_Texture = "self";
        /// <summary>
        /// Prefix of placeholder texture hashes of the form "wait_load,&lt;uri&gt;" that LoadMats
        /// gives to textures still to be downloaded. DownLoadEndTexture and GetCustomTextureID
        /// split on the comma to get the uri back, so they recognise a placeholder only when the
        /// uri itself holds no comma.
        /// </summary>
        public const string Wait_Texture = "wait_load";

        /// <summary>
        /// Set in Awake; the static helpers below go through it, so the component must have
        /// awakened before they run.
        /// </summary>
        public static MatManager Instance;

        /// <summary>
        /// Floor material and default textures, filled by InitResource with the wrappers the
        /// registries hand back.
        /// </summary>
        public MaterialWrapper FloorMat;
        public MaterialWrapper FloorTransMat;
        public TextureWrapper FloorTex;
        public TextureWrapper OutsideFloorTex;
        public TextureWrapper RoofTex;
        public TextureWrapper CeilingTex;

        /// <summary>
        /// Shader name to its property list in registration order, each entry carrying a default
        /// value. GetMaterialHash and SaveMats both walk this list.
        /// </summary>
        Dictionary<string, List<MatPropertyWrapper>> shaderDict = new Dictionary<string, List<MatPropertyWrapper>>();
        /// <summary>
        /// Content hash to the single shared wrapper for that hash. AddUMaterial returns the stored
        /// wrapper rather than keeping a second one with an equal hash.
        /// </summary>
        Dictionary<string, MaterialWrapper> matDict = new Dictionary<string, MaterialWrapper>();
        /// <summary>
        /// texDict1 finds textures by content hash and texDict2 by the Unity Texture object.
        /// AddUTexture fills both, but fills the second only for wrappers that hold a texture.
        /// </summary>
        Dictionary<string, TextureWrapper> texDict1 = new Dictionary<string, TextureWrapper>();
        Dictionary<Texture, TextureWrapper> texDict2 = new Dictionary<Texture, TextureWrapper>();

        /// <summary>
        /// Materials numbered for the current save. A wrapper's index in this list is what renderer
        /// slots write, and SaveMats writes the list in this order.
        /// </summary>
        public List<MaterialWrapper> willSaveMats = new List<MaterialWrapper>();
        /// <summary>
        /// Materials rebuilt by the last Load, in file order, so a saved index reaches the same
        /// material through GetLoadMaterial.
        /// </summary>
        public List<MaterialWrapper> loadMats = new List<MaterialWrapper>();
        public List<WaitTextureDownloadOver> waitTexMats = new List<WaitTextureDownloadOver>();

        public class WaitTextureDownloadOver
        {
            public MaterialWrapper uMat;
            public List<MatPropertyWrapper> texs;
            public WaitTextureDownloadOver(MaterialWrapper uMat, List<MatPropertyWrapper> texs)
            {
                this.uMat = uMat;
                this.texs = texs;
            }
        }

        /// <summary>
        /// The last component to awaken becomes Instance.
        /// </summary>
        private void Awake()
        {
            Instance = this;
        }


        #region Clean Resources

        /// <summary>
        /// 清理引用丢失的贴图和材质
        /// </summary>
        public void CleanRes()
        {
            Resources.UnloadUnusedAssets();
            int countMat = matDict.Count;

            // Keys are collected first and removed in a second loop, because removing from matDict
            // inside the foreach would throw InvalidOperationException.
            List<string> removeMatHash = new List<string>();
            foreach (KeyValuePair<string, MaterialWrapper> iter in matDict)
            {
                MaterialWrapper uMat = iter.Value;
                // Unity's overloaded == makes a destroyed Material compare equal to null, so
                // wrappers whose material was destroyed are dropped. The log shows the counts
                // before and after.
                if (uMat.GetMaterial() == null)
                {
                    removeMatHash.Add(iter.Key);
                }
            }

            for (int i = 0; i < removeMatHash.Count; i++)
            {
                matDict.Remove(removeMatHash[i]);
            }
            Debug.Log("Clean: ( " + countMat + " , " + matDict.Count + " ) ");
        }

        #endregion


        #region Shader Dictionary

        /// <summary>
        /// Returns the stored list itself, so a caller that changes it changes the registry.
        /// Returns null when the shader name was never registered.
        /// </summary>
        public List<MatPropertyWrapper> FindShader(string shaderName)
        {
            if (shaderDict.ContainsKey(shaderName))
            {
                return shaderDict[shaderName];
            }
            return null;
        }

        /// <summary>
        /// Reads a JSON array from the Resources asset "ShaderConfig/shaderProp", each element
        /// shaped {"shader": name, "props": [{"name","type","value"},...]}. A missing asset or a
        /// root that is not an array leaves the registry unchanged. GetMaterialHash logs an error
        /// and returns null for a shader that is not registered.
        /// </summary>
        public void InitShaderDict()
        {
            // 从 Json 解析 shader
            TextAsset json = Resources.Load<TextAsset>("ShaderConfig/shaderProp");
            if (json == null)
            {
                return;
            }

            JsonData jData = JsonMapper.ToObject(json.text);
            if (!jData.IsArray)
            {
                return;
            }

            for (int i = 0; i < jData.Count; i++)
            {
                JsonData shaderJson = jData[i];

                AddShaderProps(shaderJson);
            }
        }


        /// <summary>
        /// Adds one shader from a JSON string shaped like one element of the resource array. A name
        /// that is already present is skipped before parsing, so a later config never replaces an
        /// earlier one.
        /// </summary>
        public void AddShader(string shaderName, string shaderConfig)
        {
            if (shaderDict.ContainsKey(shaderName))
            {
                return;
            }

            JsonData shaderJson = JsonMapper.ToObject(shaderConfig);
            AddShaderProps(shaderJson);
        }


        protected void AddShaderProps(JsonData shaderJson)
        {
            // The first registration of a shader name wins; later entries with the same name are
            // ignored.
            string sdShader = shaderJson["shader"].ToString();
            if (shaderDict.ContainsKey(sdShader))
            {
                return;
            }

            JsonData sdProps = shaderJson["props"];
            if (!sdProps.IsArray && sdProps.Count > 0)
            {
                return;
            }

            List<MatPropertyWrapper> matProps = new List<MatPropertyWrapper>();
            for (int i = 0; i < sdProps.Count; i++)
            {
                JsonData sdProp = sdProps[i];

                string name = sdProp["name"].ToString();
                // The default is stored typed by kind: a Color, Vector4 or float parsed from the
                // string, or string.Empty for textures. SaveMats compares a material's value
                // against this default. Any other type number leaves the default null.
                int type = int.Parse(sdProp["type"].ToString());
                object value = null;
                switch (type)
                {
                    case (int)MpType.COLOR: // Color
                        value = StringConverter.ParseColor(sdProp["value"].ToString());
                        break;
                    case (int)MpType.VECTOR: // Vector4
                        value = StringConverter.ParseVector4(sdProp["value"].ToString());
                        break;
                    case (int)MpType.FLOAT: // Float
                    case (int)MpType.RANGE: // Range
                        value = float.Parse(sdProp["value"].ToString());
                        break;
                    case (int)MpType.TEX: // Texture
                        value = string.Empty;
                        break;
                }

                // Index i keeps the property's position in the config list.
                matProps.Add(new MatPropertyWrapper(i, name, type, value));
            }

            shaderDict.Add(sdShader, matProps);
        }

        #endregion


        #region Material Dictionary

        /// <summary>
        /// Returns null when no material with that hash is registered.
        /// </summary>
        public MaterialWrapper FindMaterial(string hash)
        {
            if (matDict.ContainsKey(hash))
            {
                return matDict[hash];
            }
            return null;
        }


        /// <summary>
        /// Wraps the material and registers it only when InitAllProperty succeeds; otherwise
        /// returns null. The returned wrapper may be an earlier one with the same hash rather than
        /// the new one.
        /// </summary>
        public MaterialWrapper AddMaterial(Material mat)
        {
            MaterialWrapper uMat = new MaterialWrapper(mat);

            if (uMat != null && uMat.InitAllProperty())
            {
                return AddUMaterial(uMat);
            }

            return null;
        }


        /// <summary>
        /// Deduplicates by hash. The first wrapper stored for a hash stays, and any later wrapper
        /// with an equal hash gets that first one back, so callers should keep the returned value.
        /// </summary>
        public MaterialWrapper AddUMaterial(MaterialWrapper uMat)
        {
            if (uMat == null)
            {
                Debug.LogError("Materail add faild!");
                return null;
            }

            if (!matDict.ContainsKey(uMat.hash))
            {
                matDict.Add(uMat.hash, uMat);
                return uMat;
            }
            
            return matDict[uMat.hash];
        }


        public void RemoveMaterial()
        {
            
        }


        public void ClearMaterial()
        {
            
        }


        /// <summary>
        /// Call this after changing a registered material, because its key is its content hash. The
        /// entry under the old hash is removed, the hash is recomputed, and the wrapper is stored
        /// under the new hash. If another wrapper already holds the new hash, that one keeps the
        /// key and this wrapper stays out of matDict.
        /// </summary>
        public void UpdateUMaterial(MaterialWrapper uMat)
        {
            if (matDict.ContainsKey(uMat.hash))
            {
                matDict.Remove(uMat.hash);
            }

            uMat.UpdateHash();
            if (!matDict.ContainsKey(uMat.hash))
            {
                matDict.Add(uMat.hash, uMat);
            }
        }


        /// <summary>
        /// Builds a canonical string from the registered property list and hashes it with MD5, so
        /// two materials with the same shader and equal listed values share a hash. For one color
        /// property the string reads "Standard:{[_Color,t,RGBA(1.000, 1.000, 1.000, 1.000)]}",
        /// where t is that property's type number. Properties the shader config does not list don't
        /// affect the hash.
        /// </summary>
        public string GetMaterialHash(Material mat)
        {
            string sdName = mat.shader.name;

            List<MatPropertyWrapper> props = FindShader(sdName);
            if (props == null)
            {
                Debug.LogError("shader: " + sdName + " ,  未被注册！");
                return null;
            }

            string hash = sdName + ":{";
            for (int i = 0; i < props.Count; i++ )
            {
                MatPropertyWrapper prop = props[i];
                string pHash = GetMaterialProperty(mat, prop.name, prop.type);
                if (pHash == null)
                {
                    Debug.Log("提示");
                }
                hash += string.Format("[{0},{1},{2}]", prop.name, prop.type, pHash);
            }
            hash += "}";

            return MD5Hasher.GetMd5Hash(hash);
        }


        /// <summary>
        /// Returns the property's value as text for hashing, or string.Empty when the material
        /// lacks the property or its type is not handled. A texture entry combines the texture hash
        /// with offset and scale, as in "&lt;hash&gt;((0.0, 0.0),(1.0, 1.0))", so retiling a
        /// texture changes the material hash.
        /// </summary>
        protected string GetMaterialProperty(Material material, string name, int type)
        {
            if (!material.HasProperty(name))
                return string.Empty;

            object value = null;
            switch (type)
            {
                case (int)MpType.COLOR: // Color
                    value = material.GetColor(name);
                    break;
                case (int)MpType.VECTOR: // Vector4
                    value = material.GetVector(name);
                    break;
                case (int)MpType.FLOAT: // Float
                case (int)MpType.RANGE: // Range
                    value = material.GetFloat(name);
                    break;
                case (int)MpType.TEX: // Texture
                    value = TextureWrapper.GetTextureHash(material.GetTexture(name));
                    break;
                default:
                    break;
            }

            string pHash = string.Empty;
            // A null texture hash adds no offset and scale, and the property counts as empty.
            if (value != null )
            {
                if (type == (int)MpType.TEX)
                {
                    Vector2 offset = material.GetTextureOffset(name);
                    Vector2 scale = material.GetTextureScale(name);
                    pHash = string.Format("({0},{1})", offset, scale);
                }

                return value.ToString() + pHash;
            }

            return string.Empty;
        }

        #endregion


        #region Textures Dictionary

        public TextureWrapper FindTexture(string hash)
        {
            if (texDict1.ContainsKey(hash))
            {
                return texDict1[hash];
            }
            return null;
        }


        /// <summary>
        /// Reverse lookup by Texture object. Only wrappers registered with a non-null texture can
        /// be found here.
        /// </summary>
        public TextureWrapper FindTexture(Texture tex)
        {
            if (texDict2.ContainsKey(tex))
            {
                return texDict2[tex];
            }
            return null;
        }


        /// <summary>
        /// Wraps the texture with its uri and registers it. An empty uri makes SaveMats write the
        /// texture as Self_Texture instead of a bundle index.
        /// </summary>
        public TextureWrapper AddTexture(Texture tex, string uri)
        {
            TextureWrapper uTex = new TextureWrapper(tex, uri);
            return AddUTexture(uTex);
        }


        /// <summary>
        /// A new hash stores the wrapper in both tables. A known hash returns the stored wrapper,
        /// and the new one is dropped. texDict2.Add throws ArgumentException if the same Texture
        /// object is already registered under a different hash.
        /// </summary>
        public TextureWrapper AddUTexture(TextureWrapper uTex)
        {
            if (!texDict1.ContainsKey(uTex.hash))
            {
                texDict1.Add(uTex.hash , uTex);

                if (uTex.texture != null)
                {
                    texDict2.Add(uTex.texture, uTex);
                }

                return uTex;
            }

            return texDict1[uTex.hash];
        }


        public void RemoveTexture()
        {

        }


        public void ClearTexture()
        {

        }

        #endregion


        #region debug

        public int GetShaderCount()
        {
            return shaderDict.Count;
        }

        public int GetMaterialCount()
        {
            return matDict.Count;
        }

        /// <summary>
        /// Counts texDict1, so wrappers that hold no texture object are included.
        /// </summary>
        public int GetTextureCount()
        {
            return texDict1.Count;
        }

        #endregion


        /// <summary>
        /// Names of the shader's texture properties in registration order. Logs an error and
        /// returns null when the shader is not registered.
        /// </summary>
        public List<string> GetTexturePropKeyName(Material mat)
        {
            string sdName = mat.shader.name;

            List<MatPropertyWrapper> props = FindShader(sdName);
            if (props == null)
            {
                Debug.LogError("shader: " + sdName + " ,  未被注册！");
                return null;
            }

            List<string> texKeys = new List<string>();
            for (int i = 0; i < props.Count; i++)
            {
                MatPropertyWrapper prop = props[i];
                if (prop.type == (int)MpType.TEX)
                {
                    texKeys.Add(prop.name);
                }
            }

            return texKeys;
        }


        #region Initialize Resources

        /// <summary>
        /// Registers the floor material and the default floor, outside, roof and ceiling textures,
        /// keeping whatever wrappers AddMaterial and AddTexture return. A missing FloorMat asset
        /// falls back to a new material on the Standard shader. The textures get empty uris, so
        /// saves write them as Self_Texture.
        /// </summary>
        public void InitResource()
        {
            Material mat = null;
            mat = Resources.Load<Material>("Materials/FloorMat");
            if (mat == null)
            {
                mat = new Material(Shader.Find("Standard"));
            }
            FloorMat = AddMaterial(mat);

            mat = Resources.Load<Material>("Materials/FloorTransMat");
            if (mat == null)
            {
                Debug.LogError("无法找到 Materials/FloorTransMat， 会影响地板半透明");
            }
            FloorTransMat = AddMaterial(mat);

            FloorTex = AddTexture(Resources.Load<Texture2D>("Textures/FloorDefault") , string.Empty);
            OutsideFloorTex = AddTexture(Resources.Load<Texture2D>("Textures/OutsideFloor"), string.Empty);
            RoofTex = AddTexture(Resources.Load<Texture2D>("Textures/RoofDefault"), string.Empty);
            CeilingTex = AddTexture(Resources.Load<Texture2D>("Textures/CeilingDefault"), string.Empty);
        }

        #endregion
        

        #region Serialize & Deserialize
        /// <summary>
        /// Gives the wrapper a stable index in willSaveMats: the first A gets 0, B gets 1, and A
        /// again returns 0. The Contains and IndexOf lookups are linear in the list size.
        /// </summary>
        public int CollectSaveMats(MaterialWrapper uMat)
        {
            if (willSaveMats.Contains(uMat))
            {
                return willSaveMats.IndexOf(uMat);
            }

            willSaveMats.Add(uMat);
            return willSaveMats.Count - 1;
        }

        /// <summary>
        /// A texture is saved as the scene's used index for its uri, which LoadMats turns back into
        /// a uri with GetBundleIdByUsedIndex.
        /// </summary>
        public int CollectSaveTexs(TextureWrapper uTex)
        {
            return SceneLoader.Instance.GetUsedIndexByBundleId(uTex.uri);
        }

        /// <summary>
        /// The index comes from a saved slot entry; an index beyond loadMats throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public MaterialWrapper GetLoadMaterial(int matIdx)
        {
            return loadMats[matIdx];
        }

        /// <summary>
        /// Call this before a new save; otherwise indices keep counting on from the previous save.
        /// </summary>
        public void SaveClear()
        {
            willSaveMats.Clear();
        }

        /// <summary>
        /// Writes only the materials gathered by CollectSaveMats since the last SaveClear, so the
        /// per-object renderer entries must be written first. When nothing was gathered, no
        /// "matList" property is written.
        /// </summary>
        public void Save(JsonWriter jsonWriter)
        {
            SaveMats(jsonWriter);
        }

        private void SaveMats(JsonWriter jsonWriter)
        {
            if (willSaveMats.Count == 0)
            {
                return;
            }

            // Format: "matList": [{"shader": name, "props": [[name, type, value], ...]}, ...]. The
            // array position is the index that renderer slots saved.
            jsonWriter.WritePropertyName("matList");
            jsonWriter.WriteArrayStart();
            for (int i = 0;i < willSaveMats.Count;i++)
            {
                MaterialWrapper uMat = willSaveMats[i];

                jsonWriter.WriteObjectStart();
                
                jsonWriter.WritePropertyName("shader");
                jsonWriter.Write(uMat.shaderName);

                // Defaults of the registered shader. The material's shader must be in shaderDict
                // for the loop below.
                List<MatPropertyWrapper> refShader = FindShader(uMat.shaderName);

                jsonWriter.WritePropertyName("props");
                jsonWriter.WriteArrayStart();

                for (int j = 0; j < uMat.props.Count; j++)
                {
                    MatPropertyWrapper mProp = uMat.props[j];
                    
                    // 过滤相同属性
                    bool isSame = false;
                    // A property equal to its registered default, compared by ToString, is left
                    // out of the file. Properties the config does not list are always written. A
                    // texture whose Value is the empty string equals the texture default, so it is
                    // skipped too.
                    for (int k = 0; k < refShader.Count; k++)
                    {
                        if (refShader[k].name == mProp.name && refShader[k].type == mProp.type)
                        {
                            if (mProp.Value.ToString() == refShader[k].Value.ToString())
                            {
                                isSame = true;
                            }
                            break;
                        }
                    }
                    if (isSame)
                    {
                        continue;
                    }
                    
                    // 记录
                    switch(mProp.type)
                    {
                        case (int)MpType.COLOR: // Color
                            jsonWriter.WriteArrayStart();
                            jsonWriter.Write(mProp.name);
                            jsonWriter.Write(mProp.type);
                            jsonWriter.Write(StringConverter.ToString((Color)mProp.Value, "G3"));
                            jsonWriter.WriteArrayEnd();
                            break;
                        case (int)MpType.VECTOR: // Vector4
                            jsonWriter.WriteArrayStart();
                            jsonWriter.Write(mProp.name);
                            jsonWriter.Write(mProp.type);
                            jsonWriter.Write(StringConverter.ToString((Vector4)mProp.Value));
                            jsonWriter.WriteArrayEnd();
                            break;
                        case (int)MpType.FLOAT: // Float
                        case (int)MpType.RANGE: // Range
                            jsonWriter.WriteArrayStart();
                            jsonWriter.Write(mProp.name);
                            jsonWriter.Write(mProp.type);
                            jsonWriter.Write(mProp.Value.ToString());
                            jsonWriter.WriteArrayEnd();
                            break;
                        // Textures are written only when their hash is registered in texDict1. A
                        // texture with an empty uri is saved as Self_Texture; any other is saved
                        // as the integer used index from CollectSaveTexs, which LoadMats parses
                        // back.
                        case (int)MpType.TEX: // Texture
                            TextureWrapper uTex = FindTexture((string)mProp.Value);
                            if (uTex != null)
                            {
                                jsonWriter.WriteArrayStart();
                                jsonWriter.Write(mProp.name);
                                jsonWriter.Write(mProp.type);
                                if (string.IsNullOrEmpty(uTex.uri))
                                {
                                    jsonWriter.Write(Self_Texture);
                                }
                                else
                                {
                                    int texIdx = CollectSaveTexs(uTex);
                                    jsonWriter.Write(texIdx);
                                }
                                jsonWriter.WriteArrayEnd();
                            }
                            break;
                    }
                }
                
                jsonWriter.WriteArrayEnd();
                jsonWriter.WriteObjectEnd();
            }
            jsonWriter.WriteArrayEnd();
        }
        /// <summary>
        /// Uris of the textures that LoadMats marked for download, cleared by each Load. The list
        /// is static, so it is shared beyond this instance. GetCustomTextureID only returns uris
        /// listed here.
        /// </summary>
        public static List<string> loadTexs = new List<string>();
        /// <summary>
        /// Resets loadMats and loadTexs before reading, so indices from an earlier load are gone
        /// even when the data has no "matList". Must run before ReadyLoadMaterial and
        /// GetCustomTextureID, which index into loadMats.
        /// </summary>
        public void Load(JsonData jsonData)
        {
            loadMats.Clear();
            loadTexs.Clear();
            if (!jsonData.ContainsKey("matList"))
            {
                return;
            }

            JsonData matList = jsonData["matList"];
            LoadMats(matList);
        }
        
        /// <summary>
        /// Rebuilds each saved material in array order; a shader that cannot be found falls back to
        /// Standard. Properties absent from the file keep the new material's own values.
        /// </summary>
        public void LoadMats(JsonData jsonData)
        {
            if (!jsonData.IsArray)
            {
                return;
            }
            
            for (int i = 0; i < jsonData.Count;i++)
            {
                JsonData matData = jsonData[i];

                string sdName = matData["shader"].ToString();

                Shader shader = Shader.Find(sdName);
                if (shader == null)
                {
                    Debug.Log("Shader is null :" + sdName);
                    shader = Shader.Find("Standard");
                }

                // Each saved entry gets its own new Material.
                MaterialWrapper uMat = new MaterialWrapper(new Material(shader));

                JsonData sdProps = matData["props"];

                for (int j = 0; j < sdProps.Count; j++)
                {
                    JsonData sdProp = sdProps[j];

                    string pName = sdProp[0].ToString();
                    int pType = int.Parse(sdProp[1].ToString());

                    // "_Mode" is applied through SetMaterialRenderingMode instead of as a float.
                    // Enum.Parse with ignoreCase accepts either a member name or a number string,
                    // so a float saved as "3" picks the RenderingMode member whose value is 3.
                    if (pName == "_Mode")
                    {
                        MaterialWrapper.RenderingMode mode = (MaterialWrapper.RenderingMode)Enum.Parse(typeof(MaterialWrapper.RenderingMode), sdProp[2].ToString(), true);
                        uMat.SetMaterialRenderingMode(mode);
                    }
                    else
                    {
                        switch (pType)
                        {
                            case (int)MpType.COLOR: // Color
                                Color color = StringConverter.ParseColor(sdProp[2].ToString());
                                uMat.SetColor(pName, color);
                                break;
                            case (int)MpType.VECTOR: // Vector4
                                Vector4 vtr = StringConverter.ParseVector4(sdProp[2].ToString());
                                uMat.SetVector(pName, vtr);
                                break;
                            case (int)MpType.FLOAT: // Float
                            case (int)MpType.RANGE: // Range
                                float fValue = float.Parse(sdProp[2].ToString());
                                uMat.SetFloat(pName, fValue);
                                break;
                            case (int)MpType.TEX: // Texture
                                string texName = sdProp[2].ToString();
                                // Placeholder whose hash is the marker itself and which holds no
                                // texture; ReadyLoadMaterial fills it from the renderer.
                                if (texName == Self_Texture)
                                {
                                    TextureWrapper tex = new TextureWrapper(null, string.Empty);
                                    tex.hash = Self_Texture;
                                    uMat.SetTexture(pName, tex);
                                }
                                else
                                {
                                    // Otherwise the value is a used index, turned here into a
                                    // bundle uri. The placeholder hash "wait_load,<uri>" records
                                    // what to download, and the uri goes into loadTexs.
                                    int texIdx = int.Parse(texName);
                                    string uri = SceneLoader.Instance.GetBundleIdByUsedIndex(texIdx);

                                    TextureWrapper tex = new TextureWrapper(null, uri);
                                    tex.hash = Wait_Texture + "," + uri;
                                    uMat.SetTexture(pName, tex);

                                    loadTexs.Add(uri);
                                }
                                break;
                            // Entries of type 5 and 6 are accepted and nothing is set for them.
                            case 5: // _ST
                            case 6: // _RREVMP
                                break;
                        }
                    }
                }

                // The hash is computed only after all properties are set. loadMats receives this
                // new wrapper even when matDict already held one with an equal hash.
                uMat.UpdateHash();
                AddUMaterial(uMat);

                loadMats.Add(uMat);
            }
        }

        /// <summary>
        /// Looks up the file extension through the texture's used index and asks BundleLibrary for
        /// "&lt;texID&gt;.&lt;ext&gt;". A result of 0 finishes at once, and 2 registers a callback
        /// that finishes later. Any other result leaves the placeholder in place.
        /// </summary>
        public void DownLoadTexture(string texID, MaterialWrapper uMat)
        {
            BundleObj customTexObj;
            int usedIndex = SceneLoader.Instance.GetUsedIndexByBundleId(texID);
            string ext = SceneLoader.Instance.GetBundleExtByUsedIndex(usedIndex);
            string fileName = texID + "." + ext;
            int downloadResult = BundleLibrary.Instance.DownloadCustomTexture(fileName, out customTexObj);
            if (downloadResult == 0)
            {
                DownLoadEndTexture(customTexObj, texID, uMat);
            }
            else if (downloadResult == 2)
            {
                // Progress and every other state are ignored; only Complete swaps the downloaded
                // texture in.
                customTexObj.TextureChangeList.Add(
                    (BundleState state, float prog, string msg) =>
                    {
                        if (state == BundleState.Complete)
                        {
                            DownLoadEndTexture(customTexObj, texID, uMat);
                        }
                        return;
                    }
                );
            }
        }

        /// <summary>
        /// Registers the downloaded texture under texID as its uri and puts it into every texture
        /// property whose placeholder is "wait_load,&lt;texID&gt;", so one download fills every
        /// property waiting on it. The material's hash includes texture hashes, so matDict is
        /// rehashed when anything was replaced.
        /// </summary>
        private void DownLoadEndTexture(BundleObj customTexObj, string texID, MaterialWrapper uMat)
        {
            TextureWrapper uTex = Instance.AddTexture(customTexObj.texture, texID);

            bool isReplaced = false;
            for (int i = 0; i < uMat.props.Count; i++)
            {
                if (uMat.props[i].type == (int)MpType.TEX)
                {
                    string hash = (string)uMat.props[i].Value;
                    string[] items = hash.Split(',');
                    if (items.Length == 2 && items[0] == Wait_Texture && items[1] == texID)
                    {
                        uMat.SetTexture(uMat.props[i].name, uTex);
                        isReplaced = true;
                    }
                }
            }

            if (isReplaced)
            {
                UpdateUMaterial(uMat);
            }
        }

        /// <summary>
        /// For each renderer slot with a saved entry, the entry's matHash holds the material's
        /// index in loadMats, not a hash. Self_Texture placeholders take the texture that the
        /// renderer's current material has under the same property name. "wait_load" placeholders
        /// start a download that completes later in DownLoadEndTexture. The loaded wrapper is then
        /// set on the slot and shared by every slot saved with the same index.
        /// </summary>
        public void ReadyLoadMaterial(RendererWrapper[] cachedRenderers, Dictionary<string, MatConfig> matLoadInfo)
        {
            for (int i = 0; i < cachedRenderers.Length; i++)
            {
                for (int j = 0; j < cachedRenderers[i].mats.Count; j++)
                {
                    string hash = cachedRenderers[i].mats[j].hash;
                    Transform trans = cachedRenderers[i].Render.transform;
                    // Slot key: the raw material index, then sibling indices walking up while the
                    // tag is "Untagged", each followed by a dot. Raw index 1 on an object at
                    // sibling index 2, under an untagged parent at index 0 of a tagged object,
                    // gives "1.2.0.". SaveJsonForRendererWrapper, ReadyCloneMaterial and
                    // FillMaterialConfig build the same key, so all four must stay identical.
                    string id = cachedRenderers[i].GetMatRawIndex(j).ToString() + ".";
                    while (trans.tag == "Untagged")
                    {
                        id += trans.GetSiblingIndex().ToString() + ".";
                        trans = trans.parent;
                    }

                    if (matLoadInfo.ContainsKey(id))
                    {
                        MatConfig cfg = matLoadInfo[id];
                        string matHash = cfg.matHash;

                        // The reflection value from the file is copied onto the renderer wrapper.
                        cachedRenderers[i].reflection = cfg.reflection;

                        bool needUpdate = false;
                        int matIdx = int.Parse(matHash);
                        MaterialWrapper uMat = Instance.GetLoadMaterial(matIdx);
                        for (int k = 0; k < uMat.props.Count; k++)
                        {
                            if (uMat.props[k].type == (int)MpType.TEX)
                            {
                                if ((string)uMat.props[k].Value == Self_Texture)
                                {
                                    // 取得贴图
                                    Texture rawTex = cachedRenderers[i].mats[j].GetMaterial().GetTexture(uMat.props[k].name);

                                    // 添加贴图
                                    TextureWrapper uTex = Instance.AddTexture(rawTex, string.Empty);
                                    uMat.SetTexture(uMat.props[k].name, uTex);
                                    needUpdate = true;
                                }
                                else
                                {
                                    string[] items = ((string)uMat.props[k].Value).Split(',');
                                    if (items.Length == 2 && items[0] == Wait_Texture)
                                    {
                                        string texID = items[1];
                                        // 下载贴图
                                        Instance.DownLoadTexture(texID, uMat);
                                    }
                                }
                            }
                        }

                        // Only the self-texture swap changes the hash here; downloaded textures
                        // rehash the material later in DownLoadEndTexture.
                        if (needUpdate)
                        {
                            Instance.UpdateUMaterial(uMat);
                        }

                        cachedRenderers[i].SetMaterialWrapper(j, uMat);
                    }
                }
            }
        }

        /// <summary>
        /// Used with FillMaterialConfig output, where matHash is a real content hash. The slot gets
        /// the registered wrapper for that hash, or failing that the one for the slot's current
        /// hash. The slot keeps its material when neither hash is registered.
        /// </summary>
        public void ReadyCloneMaterial(RendererWrapper[] cachedRenderers, Dictionary<string, MatConfig> matLoadInfo)
        {
            for (int i = 0; i < cachedRenderers.Length; i++)
            {
                for (int j = 0; j < cachedRenderers[i].mats.Count; j++)
                {
                    string hash = cachedRenderers[i].mats[j].hash;

                    Transform trans = cachedRenderers[i].Render.transform;
                    string id = cachedRenderers[i].GetMatRawIndex(j).ToString() + ".";
                    while (trans.tag == "Untagged")
                    {
                        id += trans.GetSiblingIndex().ToString() + ".";
                        trans = trans.parent;
                    }

                    if (matLoadInfo.ContainsKey(id))
                    {
                        MatConfig cfg = matLoadInfo[id];
                        string matHash = cfg.matHash;

                        cachedRenderers[i].reflection = cfg.reflection;

                        MaterialWrapper uMat = Instance.FindMaterial(matHash);
                        if (uMat == null)
                        {
                            uMat = Instance.FindMaterial(hash);
                        }

                        if (uMat != null)
                        {
                            cachedRenderers[i].SetMaterialWrapper(j, uMat);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Applies a MatSetting to one object through the MatChanger singleton. With a name, it
        /// selects the object, sets the item and preset, and sets rendering mode and properties by
        /// that name, skipping fields still at -1. It then calls Apply.
        /// </summary>
        public void ReadyMatSetting(BaseObject bo, MatSetting matSetInfo)
        {
            if (!string.IsNullOrEmpty(matSetInfo.name))
            {
                MatChanger.Instance.ChangeObjects(new List<BaseObject>() { bo });
                MatChanger.Instance.ChangeMatItem(0);
                MatChanger.Instance.ChangeMatPreset(3);

                string nameKey = matSetInfo.name;

                // "玻璃" gives Fade, and "镂空" gives Cutout only when a cutoff was set.
                if ("玻璃" == matSetInfo.name)
                {
                    MatChanger.Instance.ChangeRenderingMode(MaterialWrapper.RenderingMode.Fade);
                }
                else if ("镂空" == matSetInfo.name)
                {
                    if (matSetInfo.cutOff != -1)
                    {
                        MatChanger.Instance.ChangeRenderingMode(MaterialWrapper.RenderingMode.Cutout);
                        MatChanger.Instance.ChangeMatProperty("_Cutoff", 3, matSetInfo.cutOff);
                    }
                }
                // "玻璃" and "金属" also change the reflection setting.
                if ("玻璃" == matSetInfo.name || "金属" == matSetInfo.name)
                {
                    MatChanger.Instance.ChangeMatReflection(3);
                }
                if (matSetInfo.smooth != -1)
                {
                    MatChanger.Instance.ChangeMatProperty("_Glossiness", 3, matSetInfo.smooth);
                }
                if (matSetInfo.metal != -1)
                {
                    MatChanger.Instance.ChangeMatProperty("_Metallic", 3, matSetInfo.metal);
                }

                MatChanger.Instance.Apply();
            }

            // The color is set on every renderer whenever it is not white, including when the name
            // is empty.
            if (matSetInfo.color != Color.white)
            {
                for (int i = 0; i < bo.cachedRenderers.Length; i++)
                {
                    MatChanger.SetColor(bo.cachedRenderers[i], matSetInfo.color);
                }
            }
        }

        /// <summary>
        /// Builds a wrapper that is not registered in matDict; callers who want sharing must pass
        /// it to AddUMaterial. Without a name, it returns null unless the bundle has a material,
        /// then copies that material and sets the main texture and color. With a name, it switches
        /// to Standard and applies mode, cutoff, glossiness, metallic and texture as
        /// ReadyMatSetting does.
        /// </summary>
        public MaterialWrapper GetUMaterialByMatSetting(MatSetting matSetInfo, BundleObj bundleObj)
        {            
            if (string.IsNullOrEmpty(matSetInfo.name))
            {
                Material mat;
                if (bundleObj != null && bundleObj.material != null)
                {
                    // The bundle's material is copied, so the bundle's own material object is not
                    // changed.
                    mat = new Material(bundleObj.material);
                }
                else
                {
                    return null;
                }
                BundleObj texObj = BundleLibrary.Instance.FindBundleObj(matSetInfo.texID);
                if (texObj != null)
                {
                    mat.mainTexture = texObj.texture;
                }
                mat.color = matSetInfo.color;

                MaterialWrapper uMat = new MaterialWrapper(mat);
                uMat.UpdateHash();

                return uMat;
            }
            else
            {

                Material mat;
                if (bundleObj != null && bundleObj.material != null)
                {
                    mat = new Material(bundleObj.material);
                    // Swapping the shader on the copy keeps property values whose names also exist
                    // in Standard.
                    mat.shader = Shader.Find("Standard");
                }
                else
                {
                    mat = new Material(Shader.Find("Standard"));
                }
                mat.color = matSetInfo.color;

                MaterialWrapper uMat = new MaterialWrapper(mat);

                if ("玻璃" == matSetInfo.name)
                {
                    uMat.SetMaterialRenderingMode(MaterialWrapper.RenderingMode.Fade);
                }
                else if ("镂空" == matSetInfo.name)
                {
                    if (matSetInfo.cutOff != -1)
                    {
                        uMat.SetMaterialRenderingMode(MaterialWrapper.RenderingMode.Cutout);
                        uMat.SetProperty("_Cutoff", 3, matSetInfo.cutOff);
                    }
                }

                if(matSetInfo.smooth != -1)
                {
                    uMat.SetProperty("_Glossiness", 3, matSetInfo.smooth);
                }
                if (matSetInfo.metal != -1)
                {
                    uMat.SetProperty("_Metallic", 3, matSetInfo.metal);
                }

                if (!string.IsNullOrEmpty(matSetInfo.texID))
                {
                    BundleObj texObj = BundleLibrary.Instance.FindBundleObj(matSetInfo.texID);
                    if (texObj != null && texObj.texture != null)
                    {
                        // The wrapper gets texID as its uri, so a save writes this texture as a
                        // bundle index, not as Self_Texture.
                        TextureWrapper uTex = new TextureWrapper(texObj.texture, matSetInfo.texID);
                        uMat.SetTexture("_MainTex", uTex);
                    }
                }

                uMat.UpdateHash();

                return uMat;
            }
        }
        /// <summary>
        /// Per-object material description read from "matSet": a preset name, a color, a texture
        /// bundle id, and cutoff, metallic and smoothness values where -1 means not set.
        /// </summary>
        public class MatSetting
        {
            public string name = string.Empty;
            public Color color = Color.white;
            public string texID = string.Empty;
            public Vector2 offset = Vector2.zero;
            public Vector2 scale = Vector2.one;
            public float angle = 0;

            public float cutOff = -1;
            public float metal = -1;
            public float smooth = -1;

            public MatSetting()
            {

            }

            /// <summary>
            /// Copies every field. All of them are value types or strings, so the copy shares
            /// nothing mutable with the source.
            /// </summary>
            public MatSetting(MatSetting other)
            {
                this.name = other.name;
                this.color = other.color;
                this.texID = other.texID;
                this.offset = other.offset;
                this.scale = other.scale;
                this.angle = other.angle;

                this.cutOff = other.cutOff;
                this.metal = other.metal;
                this.smooth = other.smooth;
            }
        }

        /// <summary>
        /// Per-slot entry keyed by slot id. matHash holds a loadMats index when read from a file,
        /// and a content hash when built by FillMaterialConfig.
        /// </summary>
        public struct MatConfig
        {
            public string matHash;
            public int castShadow;
            public int recieveShadow;
            public int reflection;
            public MatConfig(string matHash, int castShadow, int recieveShadow, int reflection)
            {
                this.matHash = matHash;
                this.castShadow = castShadow;
                this.recieveShadow = recieveShadow;
                this.reflection = reflection;
            }
        }

        /// <summary>
        /// Writes "mats": {slotId: ["matIdx", reflection], ...} only when at least one slot's
        /// current hash differs from its rawMatHash. Unchanged slots are left out, so an unmodified
        /// object writes nothing. Changed materials are numbered through CollectSaveMats, which is
        /// why Save must come afterwards. Only the index and reflection are written per slot.
        /// </summary>
        public static void SaveJsonForRendererWrapper(RendererWrapper[] cachedRenderers, JsonWriter jsonWriter)
        {
            if (cachedRenderers != null && cachedRenderers.Length > 0)
            {
                // This first pass only decides whether anything is written, so an empty "mats"
                // object never appears.
                bool wroteFirst = false;
                for (int i = 0; i < cachedRenderers.Length; i++)
                {
                    for (int j = 0; j < cachedRenderers[i].mats.Count; j++)
                    {
                        string matHash = cachedRenderers[i].rawMatHash[j];
                        string hash = cachedRenderers[i].mats[j].hash;

                        if (matHash != hash)
                        {
                            wroteFirst = true;
                            break;
                        }
                    }

                    if (wroteFirst)
                    {
                        break;
                    }
                }

                if (wroteFirst)
                {
                    jsonWriter.WritePropertyName("mats");
                    jsonWriter.WriteObjectStart();

                    for (int i = 0; i < cachedRenderers.Length; i++)
                    {
                        for (int j = 0; j < cachedRenderers[i].mats.Count; j++)
                        {
                            string matHash = cachedRenderers[i].rawMatHash[j];
                            string hash = cachedRenderers[i].mats[j].hash;

                            if (matHash != hash)
                            {
                                int matIdx = Instance.CollectSaveMats(cachedRenderers[i].mats[j]);

                                int castShadow = cachedRenderers[i].castShadows ? 1 : 0;
                                int recieveShadow = cachedRenderers[i].receiveShadows ? 1 : 0;
                                int reflection = cachedRenderers[i].reflection;

                                Transform trans = cachedRenderers[i].Render.transform;
                                string id = cachedRenderers[i].GetMatRawIndex(j).ToString() + ".";
                                while (trans.tag == "Untagged")
                                {
                                    id += trans.GetSiblingIndex().ToString() + ".";
                                    trans = trans.parent;
                                }

                                jsonWriter.WritePropertyName(id);
                                jsonWriter.WriteArrayStart();

                                // The index is written as a string; ReadyLoadMaterial parses it
                                // back with int.Parse.
                                jsonWriter.Write(matIdx.ToString());
                                jsonWriter.Write(reflection);

                                jsonWriter.WriteArrayEnd();
                            }
                        }
                    }

                    jsonWriter.WriteObjectEnd();
                }
            }
        }
        /// <summary>
        /// Files of version "0.3.6" carry per-slot entries under "mats", which are read into
        /// matCfgInfo with both shadow flags set to 0. Other files carry one "matSet" object read
        /// into matSetInfo; keys it lacks keep the MatSetting defaults. matCfgInfo is always
        /// cleared, and matSetInfo stays null unless a "matSet" was read.
        /// </summary>
        public static void ReadJsonForRendererWrapper(JsonData jsonData, Dictionary<string, MatConfig> matCfgInfo, out MatSetting matSetInfo)
        {
            matSetInfo = null;
            matCfgInfo.Clear();
            if (SceneLoader.Instance.FileVersion == "0.3.6")
            {
                if (jsonData.ContainsKey("mats"))
                {
                    JsonData matsInfo = jsonData["mats"];
                    foreach (KeyValuePair<string, JsonData> iter in matsInfo.Inst_Object)
                    {
                        string path = iter.Key.ToString();
                        JsonData matData = iter.Value;

                        if (matData.IsArray)
                        {
                            string matHash = matData[0].ToString();
                            int castShadow = 0;
                            int recieveShadow = 0;
                            int reflection = int.Parse(matData[1].ToString());

                            matCfgInfo.Add(path, new MatConfig(matHash, castShadow, recieveShadow, reflection));
                        }
                    }
                }
            }
            else
            {
                if (jsonData.ContainsKey("matSet"))
                {
                    JsonData matSet = jsonData["matSet"];
                    matSetInfo = new MatSetting();
                    if (matSet.ContainsKey("name"))
                    {
                        matSetInfo.name = matSet["name"].ToString();
                    }
                    if (matSet.ContainsKey("clr"))
                    {
                        matSetInfo.color = StringConverter.ParseColor(matSet["clr"].ToString());
                    }
                    if (matSet.ContainsKey("offset"))
                    {
                        matSetInfo.offset = StringConverter.ParseVector2(matSet["offset"].ToString());
                    }
                    if (matSet.ContainsKey("scale"))
                    {
                        matSetInfo.scale = StringConverter.ParseVector2(matSet["scale"].ToString());
                    }
                    if (matSet.ContainsKey("metal"))
                    {
                        matSetInfo.metal = float.Parse(matSet["metal"].ToString());
                    }
                    if (matSet.ContainsKey("smooth"))
                    {
                        matSetInfo.smooth = float.Parse(matSet["smooth"].ToString());
                    }
                    if (matSetInfo.name == Language.get("镂空"))
                    {
                        if (matSet.ContainsKey("cutoff"))
                        {
                            matSetInfo.cutOff = float.Parse(matSet["cutoff"].ToString());
                        }
                    }
                    if (matSet.ContainsKey("tex"))
                    {
                        // "tex" holds a used index, which is turned back into a bundle id.
                        matSetInfo.texID = SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(matSet["tex"].ToString()));
                    }
                }
            }
        }
        /// <summary>
        /// Builds the same slot-id keys as saving, but with current material hashes, for
        /// ReadyCloneMaterial. Gives an empty table when there are no renderers, as before a model
        /// has loaded.
        /// </summary>
        public static Dictionary<string, MatConfig> FillMaterialConfig(RendererWrapper[] cachedRenderers)
        {
            if (cachedRenderers != null && cachedRenderers.Length > 0)
            {
                Dictionary<string, MatConfig> matCfgInfo = new Dictionary<string, MatConfig>();

                for (int i = 0; i < cachedRenderers.Length; i++)
                {
                    for (int j = 0; j < cachedRenderers[i].mats.Count; j++)
                    {
                        MaterialWrapper uMat = cachedRenderers[i].mats[j];

                        string matHash = cachedRenderers[i].mats[j].hash;

                        int castShadow = cachedRenderers[i].castShadows ? 1 : 0;
                        int recieveShadow = cachedRenderers[i].receiveShadows ? 1 : 0;
                        int reflection = cachedRenderers[i].reflection;

                        Transform trans = cachedRenderers[i].Render.transform;
                        string id = cachedRenderers[i].GetMatRawIndex(j).ToString() + ".";
                        while (trans.tag == "Untagged")
                        {
                            id += trans.GetSiblingIndex().ToString() + ".";
                            trans = trans.parent;
                        }

                        MaterialWrapper uLoadMat = Instance.FindMaterial(matHash);

                        matCfgInfo.Add(id, new MatConfig(
                                matHash,
                                castShadow,
                                recieveShadow,
                                reflection));
                    }
                }

                return matCfgInfo;
            }

            
            return new Dictionary<string, MatConfig>();
        }

        /// <summary>
        /// For each slot entry, takes the loaded material's first texture property that is not
        /// Self_Texture and strips the "wait_load," prefix to get the uri. Each entry with such a
        /// property overwrites the previous result, so the last one enumerated decides. The uri is
        /// returned only when LoadMats queued it in loadTexs: "wait_load,abc" gives "abc" if "abc"
        /// came from the file, otherwise string.Empty.
        /// </summary>
        public static string GetCustomTextureID(Dictionary<string, MatConfig> matLoadInfo)
        {
            string uri = string.Empty;
            foreach (KeyValuePair<string, MatConfig> iter in matLoadInfo)
            {
                MatConfig cfg = iter.Value;
                string matHash = cfg.matHash;
                
                int matIdx = int.Parse(matHash);
                MaterialWrapper uMat = Instance.GetLoadMaterial(matIdx);
                for (int i = 0; i < uMat.props.Count; i++)
                {
                    if ((uMat.props[i].type == (int)MpType.TEX) && ((string)uMat.props[i].Value != Self_Texture))
                    {
                        string hash = (string)uMat.props[i].Value;
                        uri = hash;

                        string[] items = hash.Split(',');
                        if (items.Length == 2 && items[0] == Wait_Texture)
                        {
                            uri = items[1];
                        }

                        break;
                    }
                }
            }

            if (!loadTexs.Contains(uri))
            {
                uri = string.Empty;
            }

            return uri;
        }

        #endregion

    }
}
