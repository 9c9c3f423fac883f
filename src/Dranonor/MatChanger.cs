using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Changes the materials on objects' renderers. The static helpers recolour, retexture,
    /// replace or hide a renderer's materials at once. The instance drives the material panel: it
    /// takes the selected objects, one material slot (item) and a preset, previews each change on
    /// every selected object, and Apply records the result as one undoable CmdMaterialChange.
    /// Registered materials are never changed in place: a change works on a copy.
    /// </summary>
    public class MatChanger : MonoBehaviour
    {
        public static MatChanger Instance;

        /// <summary>
        /// Names of the material slots of the first selected object, one per item.
        /// </summary>
        public List<string> matShowList = new List<string>();
        /// <summary>
        /// 0 puts back the material the slot had when the objects were taken or last applied (the
        /// panel picks it on every selection, so it must keep earlier changes), 1 a plain Standard
        /// material, 2 a copy whose colour can be set, 3 a copy whose colour, blend mode and
        /// surface can be set.
        /// </summary>
        public List<string> presetShowList = new List<string>();

        List<BaseObject> objList = new List<BaseObject>();
        List<string> oldHashs = new List<string>();
        /// <summary>
        /// Each renderer's materials as they were when oldHashs was taken; preset 0 puts them back.
        /// </summary>
        Dictionary<RendererWrapper, MaterialWrapper[]> takenMats = new Dictionary<RendererWrapper, MaterialWrapper[]>();
        /// <summary>
        /// Each item is a slot of the first object, as a renderer index and a position in its mats.
        /// Other selected objects are changed at the same renderer and slot, when they have it.
        /// </summary>
        List<int> itemRendIdx = new List<int>();
        List<int> itemMatIdx = new List<int>();
        int curItem = -1;
        int curPreset = 0;
        MaterialWrapper workMat;

        private void Awake()
        {
            Instance = this;
            presetShowList.Clear();
            presetShowList.Add(Language.get("默认"));
            presetShowList.Add(Language.get("标准"));
            presetShowList.Add(Language.get("颜色"));
            presetShowList.Add(Language.get("高级"));
        }

        #region Panel

        /// <summary>
        /// Takes the objects to change and lists the first one's material slots. Objects without
        /// renderers are skipped. The slots' current hashes are what Apply compares against.
        /// </summary>
        public void ChangeObjects(List<BaseObject> objs)
        {
            objList.Clear();
            matShowList.Clear();
            itemRendIdx.Clear();
            itemMatIdx.Clear();
            curItem = -1;
            curPreset = 0;
            workMat = null;

            if (objs != null)
            {
                for (int i = 0; i < objs.Count; i++)
                {
                    if (objs[i] != null && objs[i].cachedRenderers != null)
                    {
                        objList.Add(objs[i]);
                    }
                }
            }
            if (objList.Count > 0)
            {
                RendererWrapper[] rws = objList[0].cachedRenderers;
                for (int r = 0; r < rws.Length; r++)
                {
                    if (rws[r] == null)
                    {
                        continue;
                    }
                    for (int m = 0; m < rws[r].mats.Count; m++)
                    {
                        itemRendIdx.Add(r);
                        itemMatIdx.Add(m);
                        Material mat = rws[r].mats[m].GetMaterial();
                        string name = mat != null && !string.IsNullOrEmpty(mat.name) ? mat.name : Language.get("材质") + " " + (itemRendIdx.Count);
                        matShowList.Add(name);
                    }
                }
            }
            oldHashs = CollectHashs();
            TakeMats();
        }

        public void ChangeMatItem(int idx)
        {
            workMat = null;
            curItem = (idx >= 0 && idx < itemRendIdx.Count) ? idx : -1;
        }

        public void ChangeMatPreset(int idx)
        {
            curPreset = idx;
            workMat = null;
            if (curItem < 0)
            {
                return;
            }
            switch (idx)
            {
                case 0:
                    // The material each slot had when the objects were taken or last applied.
                    for (int i = 0; i < objList.Count; i++)
                    {
                        RendererWrapper rw = GetItemRenderer(objList[i]);
                        MaterialWrapper[] taken;
                        if (rw == null || !takenMats.TryGetValue(rw, out taken))
                        {
                            continue;
                        }
                        int m = itemMatIdx[curItem];
                        if (m < taken.Length)
                        {
                            rw.SetMaterialWrapper(m, taken[m]);
                        }
                    }
                    break;
                case 1:
                    {
                        MaterialWrapper cur = GetItemMaterial();
                        Material mat = new Material(Shader.Find("Standard"));
                        if (cur != null && cur.GetMaterial() != null && cur.GetMaterial().HasProperty("_MainTex"))
                        {
                            mat.mainTexture = cur.GetMaterial().mainTexture;
                        }
                        workMat = WrapMaterial(mat);
                        ApplyWorkMat();
                    }
                    break;
                default:
                    EnsureWorkMat();
                    ApplyWorkMat();
                    break;
            }
        }

        public void ChangeRenderingMode(MaterialWrapper.RenderingMode mode)
        {
            if (!EnsureWorkMat())
            {
                return;
            }
            workMat.SetMaterialRenderingMode(mode);
            ApplyWorkMat();
        }

        public void ChangeMatProperty(string name, int type, object value)
        {
            if (!EnsureWorkMat())
            {
                return;
            }
            workMat.SetProperty(name, type, value);
            ApplyWorkMat();
        }

        /// <summary>
        /// Sets the reflection probe usage of the item's renderer on every object.
        /// </summary>
        public void ChangeMatReflection(int reflection)
        {
            if (curItem < 0)
            {
                return;
            }
            for (int i = 0; i < objList.Count; i++)
            {
                RendererWrapper rw = GetItemRenderer(objList[i]);
                if (rw != null)
                {
                    rw.reflection = reflection;
                }
            }
        }

        /// <summary>
        /// Registers the material being edited and, when any slot differs from what it was at
        /// ChangeObjects or the last Apply, records the change for undo. The changes are already on
        /// the renderers, so the command is pushed, not executed.
        /// </summary>
        public void Apply()
        {
            if (workMat != null)
            {
                workMat.UpdateHash();
                if (MatManager.Instance != null)
                {
                    MatManager.Instance.AddUMaterial(workMat);
                }
                workMat = null;
            }
            if (objList.Count == 0)
            {
                return;
            }
            List<string> newHashs = CollectHashs();
            bool changed = newHashs.Count != oldHashs.Count;
            for (int i = 0; !changed && i < newHashs.Count; i++)
            {
                changed = newHashs[i] != oldHashs[i];
            }
            if (!changed)
            {
                return;
            }
            if (CommandManager.Instance != null)
            {
                CommandManager.Instance.Push(new CmdMaterialChange(new List<BaseObject>(objList), newHashs, oldHashs));
            }
            oldHashs = newHashs;
            TakeMats();
        }

        void TakeMats()
        {
            takenMats.Clear();
            for (int i = 0; i < objList.Count; i++)
            {
                RendererWrapper[] rws = objList[i].cachedRenderers;
                for (int r = 0; r < rws.Length; r++)
                {
                    if (rws[r] != null && !takenMats.ContainsKey(rws[r]))
                    {
                        takenMats.Add(rws[r], rws[r].mats.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Hashes of every slot of every object, in the flat order CmdMaterialChange reads.
        /// </summary>
        List<string> CollectHashs()
        {
            List<string> hashs = new List<string>();
            for (int i = 0; i < objList.Count; i++)
            {
                RendererWrapper[] rws = objList[i].cachedRenderers;
                if (rws == null)
                {
                    continue;
                }
                for (int r = 0; r < rws.Length; r++)
                {
                    if (rws[r] == null)
                    {
                        continue;
                    }
                    for (int m = 0; m < rws[r].mats.Count; m++)
                    {
                        hashs.Add(rws[r].mats[m].hash);
                    }
                }
            }
            return hashs;
        }

        RendererWrapper GetItemRenderer(BaseObject bo)
        {
            if (curItem < 0 || bo == null || bo.cachedRenderers == null)
            {
                return null;
            }
            int r = itemRendIdx[curItem];
            if (r >= bo.cachedRenderers.Length || bo.cachedRenderers[r] == null)
            {
                return null;
            }
            RendererWrapper rw = bo.cachedRenderers[r];
            return itemMatIdx[curItem] < rw.mats.Count ? rw : null;
        }

        MaterialWrapper GetItemMaterial()
        {
            if (objList.Count == 0)
            {
                return null;
            }
            RendererWrapper rw = GetItemRenderer(objList[0]);
            return rw == null ? null : rw.mats[itemMatIdx[curItem]];
        }

        /// <summary>
        /// Starts editing a copy of the item's current material, unless one is being edited.
        /// </summary>
        bool EnsureWorkMat()
        {
            if (workMat != null)
            {
                return true;
            }
            MaterialWrapper cur = GetItemMaterial();
            if (cur == null)
            {
                return false;
            }
            workMat = CopyWrapper(cur);
            return true;
        }

        void ApplyWorkMat()
        {
            if (workMat == null)
            {
                return;
            }
            workMat.UpdateHash();
            for (int i = 0; i < objList.Count; i++)
            {
                RendererWrapper rw = GetItemRenderer(objList[i]);
                if (rw != null)
                {
                    rw.SetMaterialWrapper(itemMatIdx[curItem], workMat);
                }
            }
        }

        #endregion

        #region Renderer helpers

        public static void SetEnable(RendererWrapper rw, bool enable)
        {
            if (rw != null && rw.Render != null)
            {
                rw.Render.enabled = enable;
            }
        }

        /// <summary>
        /// Puts the material into every slot of the renderer.
        /// </summary>
        public static void SetMaterial(RendererWrapper rw, Material mat)
        {
            if (rw == null || mat == null)
            {
                return;
            }
            MaterialWrapper uMat = WrapMaterial(mat);
            if (MatManager.Instance != null)
            {
                MatManager.Instance.AddUMaterial(uMat);
            }
            for (int i = 0; i < rw.mats.Count; i++)
            {
                rw.SetMaterialWrapper(i, uMat);
            }
        }

        /// <summary>
        /// Gives every slot a copy of its material with the colour. Slots that already have it are
        /// left alone.
        /// </summary>
        public static void SetColor(RendererWrapper rw, Color color)
        {
            if (rw == null)
            {
                return;
            }
            for (int i = 0; i < rw.mats.Count; i++)
            {
                Material cur = rw.mats[i].GetMaterial();
                if (cur == null || (cur.HasProperty("_Color") && cur.color == color))
                {
                    continue;
                }
                MaterialWrapper uMat = CopyWrapper(rw.mats[i]);
                uMat.SetColor("_Color", color);
                RegisterAndSet(rw, i, uMat);
            }
        }

        /// <summary>
        /// Gives every slot a copy of its material with the texture as its main texture.
        /// </summary>
        public static void SetMainTexture(RendererWrapper rw, TextureWrapper tex)
        {
            if (rw == null)
            {
                return;
            }
            for (int i = 0; i < rw.mats.Count; i++)
            {
                Material cur = rw.mats[i].GetMaterial();
                if (cur == null || (tex != null && cur.mainTexture == tex.texture))
                {
                    continue;
                }
                MaterialWrapper uMat = CopyWrapper(rw.mats[i]);
                uMat.SetTexture("_MainTex", tex);
                RegisterAndSet(rw, i, uMat);
            }
        }

        static void RegisterAndSet(RendererWrapper rw, int matIdx, MaterialWrapper uMat)
        {
            uMat.UpdateHash();
            if (MatManager.Instance != null)
            {
                MatManager.Instance.AddUMaterial(uMat);
            }
            rw.SetMaterialWrapper(matIdx, uMat);
        }

        static MaterialWrapper WrapMaterial(Material mat)
        {
            MaterialWrapper uMat = new MaterialWrapper(mat);
            if (!uMat.InitAllProperty())
            {
                uMat.UpdateHash();
            }
            return uMat;
        }

        /// <summary>
        /// A wrapper of a new copy of the material, with the same property values; not registered.
        /// </summary>
        static MaterialWrapper CopyWrapper(MaterialWrapper src)
        {
            Material mat = src.GetMaterial();
            MaterialWrapper copy = new MaterialWrapper(mat == null ? null : new Material(mat));
            copy.shaderName = src.shaderName;
            for (int i = 0; i < src.props.Count; i++)
            {
                MatPropertyWrapper p = src.props[i];
                copy.props.Add(new MatPropertyWrapper(p.index, p.name, p.type, p.Value));
            }
            copy.hash = src.hash;
            return copy;
        }

        #endregion
    }
}
