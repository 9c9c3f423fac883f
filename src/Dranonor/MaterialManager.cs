using UnityEngine;
using System.Collections.Generic;

namespace Dranonor
{
    /// <summary>
    /// Material registry by id (the MD5 a bundle gives a material), so that bundles that bring the
    /// same material share one instance; materialDict and materialList must stay in step.
    /// </summary>
    public class MaterialManager : MonoBehaviour
    {
        public Dictionary<string, Material> materialDict = new Dictionary<string, Material>();
        public List<Material> materialList = new List<Material>();

        public static MaterialManager Instance
        {
            get;
            private set;
        }

        private void Awake()
        {
            Instance = this;
        }

        public Material FindMaterial(string id)
        {
            Material ret;
            if (id != null && materialDict.TryGetValue(id, out ret))
            {
                return ret;
            }
            return null;
        }

        public void AddMaterialNoCheck(string id, Material mat)
        {
            // Dictionary.Add throws ArgumentException for an existing id, so the caller must
            // guarantee the id is unique.
            materialDict.Add(id, mat);
            materialList.Add(mat);
        }

        /// <summary>
        /// The names of the material's texture properties, as the shader config registers them for
        /// its shader. Null for a null material or a shader that is not registered.
        /// </summary>
        public string[] GetTextureTypes(Material mat)
        {
            if (mat == null || MatManager.Instance == null)
            {
                return null;
            }
            List<string> keys = MatManager.Instance.GetTexturePropKeyName(mat);
            if (keys == null)
            {
                return null;
            }
            return keys.ToArray();
        }

        /// <summary>
        /// Only drops references; the materials themselves are left to the engine.
        /// </summary>
        public void DestroyAllMaterials()
        {
            materialDict.Clear();
            materialList.Clear();
        }
    }
}
