/*
 * Keeps running scene totals of tracked objects, texture slots and mesh triangles. Awake hooks
 * every BaseObject created through ObjectManager, so that its build-after event adds it and its
 * clear-before event removes it. ObjectManager.Instance must therefore exist before this Awake
 * runs. objDict remembers each object's contribution so it can be subtracted exactly later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// 统计数量类,统计当前场景中资源信息
    /// </summary>
    public class CensusManager : MonoBehaviour
    {
        public long objCount;
        public long texCount;
        public long triCount;

        /// <summary>
        /// For each object, the texture slot count (Item1) and triangle count (Item2) from when it
        /// was last added.
        /// </summary>
        private Dictionary<BaseObject, Tuple<long, long>> objDict = new Dictionary<BaseObject, Tuple<long, long>>();

        public static CensusManager Instance
        {
            get; private set;
        }
        private void Awake()
        {
            Instance = this;
            ObjectManager.Instance.OnCreateObject += delegate (BaseObject bo)
            {
                bo.BuildAfterEvent += OnAddBaseObject;
                bo.ClearBeforeEvent += OnRemoveBaseObject;
            };
        }

        #region 接口
        /// <summary>
        /// 增加一个场景中的构件信息,
        /// </summary>
        /// <param name="target"></param>
        private void OnAddBaseObject(BaseObject target)
        {
            // Every BaseObject under the target, the target included, is recounted. An old entry
            // is subtracted first, so rebuilding an object does not count it twice. Objects with
            // no textures and no triangles are neither stored nor counted.
            var boes = target.GetComponentsInChildren<BaseObject>();
            foreach(var item in boes)
            {
                if (objDict.ContainsKey(item))
                {
                    texCount -= objDict[item].Item1;
                    triCount -= objDict[item].Item2;
                    objDict.Remove(item);
                    objCount--;
                }
                long tex = GetTextureInfo(item);
                long tri = GetMeshInfo(item);
                if(tex != 0L || tri != 0L)
                {
                    objDict[item] = new Tuple<long, long>(tex, tri);
                    texCount += tex;
                    triCount += tri;
                    objCount++;
                }
            }
            
        }
        private void OnRemoveBaseObject(BaseObject target)
        {
            var boes = target.GetComponentsInChildren<BaseObject>();
            foreach (var item in boes)
            {
                if (objDict.ContainsKey(item))
                {
                    texCount = texCount - objDict[item].Item1;
                    triCount = triCount - objDict[item].Item2;
                    objDict.Remove(item);
                    objCount--;
                }
            }
        }
        /// <summary>
        /// Counts bound texture slots, not distinct textures: a texture used in two slots or two
        /// materials counts twice.
        /// </summary>
        public long GetTextureInfo(BaseObject bo)
        {
            long result = 0;
            if(bo == null || bo.cachedRenderers == null)
            {
                return result;
            }
            for (int i = 0; i < bo.cachedRenderers.Length; i++)
            {
                Renderer r = bo.cachedRenderers[i].Render;
                Material[] mats = r.sharedMaterials;
                if (mats == null)
                    continue;
                for (int j = 0; j < mats.Length; j++)
                {
                    string[] texKeys = MaterialManager.Instance.GetTextureTypes(mats[j]);
                    if (texKeys == null)
                        continue;

                    for (int k = 0; k < texKeys.Length; k++)
                    {
                        Texture tex = mats[j].GetTexture(texKeys[k]);
                        if (tex == null)
                        {
                            continue;
                        }
                        result++;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Counts triangles only for MeshFilters for which Util.FindInParents returns bo itself, so
        /// meshes under a nested BaseObject are left to that object. Meshes with three or fewer
        /// vertices are skipped. A cube mesh with 36 indices gives 36 / 3 = 12.
        /// </summary>
        public long GetMeshInfo(BaseObject bo)
        {
            long result = 0;
            var mfs  = bo.GetComponentsInChildren<MeshFilter>();
            foreach (var item in mfs)
            {
                if (item == null)
                    continue;
                if (Util.FindInParents<BaseObject>(item.gameObject) != bo)
                    continue;
                Mesh m = item.sharedMesh;
                if (m == null || m.vertexCount <= 3)
                    continue;
                result += m.triangles.Length / 3;
            }
            return result;
        }
        #endregion
    }
}
