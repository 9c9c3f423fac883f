using System.Collections.Generic;
using LitJson;
using TorveLin;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Base of the walls made by repeating a model bundle between two corners. Its geometry lives
    /// in a TorveLin.Core_PrefabWall: the model's bundle and size, and the wall's height and
    /// thickness as ratios of that size. This base keeps those values on the core wall and reads
    /// the bundle from a scene; the editor's wall class places the model copies (WallObjList) and
    /// handles their download.
    /// </summary>
    public class PrefabWall : Wall
    {
        private Core_PrefabWall mCoreWall;
        protected List<GameObject> mWallObjects = new List<GameObject>();
        /// <summary>
        /// Parent of the model copies, made by the class that places them.
        /// </summary>
        protected Transform mPrefabWalls;
        protected float mModelHeight = -1f;

        public override string Cls
        {
            get { return "PrefabWall"; }
        }

        public override int ClsID
        {
            get { return (int)BaseTypeID.CLASS_PREFABWALL; }
        }

        /// <summary>
        /// Made on first use.
        /// </summary>
        public override Core_Wall CoreWall
        {
            get
            {
                if (mCoreWall == null)
                {
                    mCoreWall = new Core_PrefabWall();
                }
                return mCoreWall;
            }
            set
            {
                mCoreWall = value as Core_PrefabWall;
            }
        }

        private Core_PrefabWall Core
        {
            get { return CoreWall as Core_PrefabWall; }
        }

        /// <summary>
        /// The copies of the model that make up the wall, in order from the start corner.
        /// </summary>
        public virtual List<GameObject> WallObjList
        {
            get { return mWallObjects; }
        }

        /// <summary>
        /// Id of the model bundle. Setting it takes the model's size from the library when the
        /// bundle is known there.
        /// </summary>
        public virtual string BundleID
        {
            get { return Core.BundleID; }
            set
            {
                if (value == null || value.Equals(Core.BundleID))
                {
                    return;
                }
                Core_PrefabWall core = Core;
                BundleObj bo = BundleLibrary.Instance != null ? BundleLibrary.Instance.FindBundleObj(value) : null;
                if (bo != null)
                {
                    mModelHeight = bo.size.y;
                }
                core.BundleID = value;
                if (bo != null && bo.size != Vector3.zero)
                {
                    core.BundleSize = bo.size;
                    if (bo.ready && bo.prefab != null)
                    {
                        core.BundlePrefab = bo.prefab;
                    }
                }
            }
        }

        /// <summary>
        /// Height of the model itself; the default wall height while the model is unknown.
        /// </summary>
        public override float OriginalHeight
        {
            get
            {
                if (mModelHeight > 0)
                {
                    return mModelHeight;
                }
                if (Core.BundleSize.y > 0)
                {
                    return Core.BundleSize.y;
                }
                return DefaultHeight;
            }
        }

        public override WallDecorateParam GetDecorateParam()
        {
            Core_PrefabWall core = Core;
            return new PrefabWallDecorateParam()
            {
                Thick = Thick,
                Height = Height,
                ShowStatus = IsShowStatus,
                PrefabBundleID = BundleID,
                HeightRatio = core.HeightRatio,
                ThickRatio = core.ThickRatio,
            };
        }

        /// <summary>
        /// The bundle is set first so that an explicit height or thickness turns into a ratio of
        /// the model's size; -1 keeps the ratio from the settings.
        /// </summary>
        public override void SetWallDecorateParam(WallDecorateParam param)
        {
            PrefabWallDecorateParam prefab = param as PrefabWallDecorateParam;
            if (prefab != null && prefab.PrefabBundleID != null)
            {
                BundleID = prefab.PrefabBundleID;
            }
            base.SetWallDecorateParam(param);
            if (prefab == null)
            {
                return;
            }
            Core_PrefabWall core = Core;
            if (prefab.Height != -1 && core.BundleSize.y != 0)
            {
                core.HeightRatio = prefab.Height / core.BundleSize.y;
            }
            else
            {
                core.HeightRatio = prefab.HeightRatio;
            }
            if (prefab.Thick != -1 && core.BundleSize.z != 0)
            {
                core.ThickRatio = prefab.Thick / core.BundleSize.z;
            }
            else
            {
                core.ThickRatio = prefab.ThickRatio;
            }
        }

        /// <summary>
        /// "bIdx" is the model bundle's index in the scene's bundle table.
        /// </summary>
        public override void LoadJson(JsonData jsonData)
        {
            if (jsonData.ContainsKey("bIdx"))
            {
                BundleID = SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(jsonData["bIdx"].ToString()));
            }
            base.LoadJson(jsonData);
        }
    }
}
