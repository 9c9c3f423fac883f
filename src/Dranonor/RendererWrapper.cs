using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Dranonor
{
    /// <summary>
    /// A renderer with a MaterialWrapper for each of its material slots. Empty slots are left out
    /// of mats, so GetMatRawIndex maps a position in mats back to the renderer's slot. rawMatHash
    /// keeps the hash each slot had at Init, which saving compares against to write only changed
    /// materials.
    /// </summary>
    public class RendererWrapper
    {
        public List<MaterialWrapper> mats = new List<MaterialWrapper>();
        public List<string> rawMatHash = new List<string>();

        private List<int> rawIndexList = new List<int>();
        private Renderer render;

        public Renderer Render
        {
            get { return render; }
        }

        public bool castShadows
        {
            get { return render != null && render.shadowCastingMode != ShadowCastingMode.Off; }
        }

        public bool receiveShadows
        {
            get { return render != null && render.receiveShadows; }
        }

        /// <summary>
        /// The renderer's reflection probe usage as its integer value.
        /// </summary>
        public int reflection
        {
            get { return render == null ? 0 : (int)render.reflectionProbeUsage; }
            set
            {
                if (render != null)
                {
                    render.reflectionProbeUsage = (ReflectionProbeUsage)value;
                }
            }
        }

        /// <summary>
        /// Wraps the renderer's current materials and registers them with MatManager. The renderer
        /// keeps its own material objects.
        /// </summary>
        public void Init(Renderer r)
        {
            render = r;
            mats.Clear();
            rawMatHash.Clear();
            rawIndexList.Clear();
            if (r == null)
            {
                return;
            }
            Material[] shared = r.sharedMaterials;
            if (shared == null)
            {
                return;
            }
            for (int i = 0; i < shared.Length; i++)
            {
                Material mat = shared[i];
                if (mat == null)
                {
                    continue;
                }
                MaterialWrapper uMat = new MaterialWrapper(mat);
                if (!uMat.InitAllProperty())
                {
                    uMat.UpdateHash();
                }
                if (MatManager.Instance != null)
                {
                    // An equal material already registered stays the one found by this hash.
                    MatManager.Instance.AddUMaterial(uMat);
                }
                mats.Add(uMat);
                rawMatHash.Add(uMat.hash);
                rawIndexList.Add(i);
            }
        }

        public int GetMatRawIndex(int matIdx)
        {
            return rawIndexList[matIdx];
        }

        /// <summary>
        /// Puts the wrapper's material into the slot. A null wrapper leaves the slot as it is.
        /// </summary>
        public void SetMaterialWrapper(int matIdx, MaterialWrapper uMat)
        {
            if (uMat == null || matIdx < 0 || matIdx >= mats.Count)
            {
                return;
            }
            mats[matIdx] = uMat;
            if (render == null)
            {
                return;
            }
            Material[] shared = render.sharedMaterials;
            int rawIdx = rawIndexList[matIdx];
            if (rawIdx < shared.Length)
            {
                shared[rawIdx] = uMat.GetMaterial();
                // The getter returns a copy of the array, so it is assigned back.
                render.sharedMaterials = shared;
            }
        }
    }
}
