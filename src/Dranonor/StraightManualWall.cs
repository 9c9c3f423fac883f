using System.Globalization;
using LitJson;
using TorveLin;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Base of the straight walls drawn by hand. Its geometry lives in a
    /// TorveLin.Core_StraightManualWall: two faces (right and left of the direction from the start
    /// corner to the end corner) and an edge, each with a texture bundle, the repeat of the
    /// textures along and up the wall, and a shift of the top for slanted walls. This base keeps
    /// those values on the core wall and reads them from a scene; the editor's wall class builds
    /// the mesh, the select cube and the bundle callbacks on top of it.
    /// </summary>
    public class StraightManualWall : Wall
    {
        public static string DefaultWallBundleID = DefaultResources.DefaultWallBundleID;
        public static string DefaultWallEdgeBundleID = DefaultResources.DefaultWallEdgeBundleID;
        public static float[] DefaultUVMultiple = new float[] { 1f, 1f };

        private Core_StraightManualWall mCoreWall;

        public override string Cls
        {
            get { return "StraightManualWall"; }
        }

        public override int ClsID
        {
            get { return (int)BaseTypeID.CLASS_STRAIGHTMANUALWALL; }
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
                    mCoreWall = new Core_StraightManualWall();
                }
                return mCoreWall;
            }
            set
            {
                mCoreWall = value as Core_StraightManualWall;
            }
        }

        private Core_StraightManualWall Core
        {
            get { return CoreWall as Core_StraightManualWall; }
        }

        /// <summary>
        /// Texture bundle of the face to the left of the wall's direction; an empty id gives the
        /// default wall texture.
        /// </summary>
        public virtual string LeftTextureBundleID
        {
            get { return Core.LeftTextureBundleID; }
            set { Core.LeftTextureBundleID = string.IsNullOrEmpty(value) ? DefaultWallBundleID : value; }
        }

        public virtual string RightTextureBundleID
        {
            get { return Core.RightTextureBundleID; }
            set { Core.RightTextureBundleID = string.IsNullOrEmpty(value) ? DefaultWallBundleID : value; }
        }

        /// <summary>
        /// The front face is the right one and the back face the left one, in the order
        /// CmdWallFillMaterial names them (true for right).
        /// </summary>
        public override string GetFrontTex()
        {
            return RightTextureBundleID;
        }

        public override string GetBackTex()
        {
            return LeftTextureBundleID;
        }

        public virtual string EdgeTextureBundleID
        {
            get { return Core.EdgeTextureBundleID; }
            set { Core.EdgeTextureBundleID = string.IsNullOrEmpty(value) ? DefaultWallEdgeBundleID : value; }
        }

        /// <summary>
        /// How far the top of the wall is shifted from above its base, in world directions.
        /// </summary>
        public virtual Vector3 TopOffSet
        {
            get { return Core.TopOffSet; }
            set { Core.TopOffSet = value; }
        }

        /// <summary>
        /// The shift of the top as the slope of the wall's faces.
        /// </summary>
        public virtual Vector3 InclineOffSet
        {
            get { return Core.GetInclineOffSet(); }
        }

        /// <summary>
        /// The wall's mesh: submesh 0 the right face, 1 the left face, 2 the edge. Null before the
        /// wall is built.
        /// </summary>
        public virtual Mesh Mesh
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter != null ? filter.sharedMesh : null;
            }
        }

        /// <summary>
        /// One material per submesh, in the mesh's order; a face without its own material shows
        /// the wall body material.
        /// </summary>
        public virtual Material[] MeshMaterials
        {
            get
            {
                Core_StraightManualWall core = Core;
                return new Material[]
                {
                    core.RightMaterial != null ? core.RightMaterial : DefaultResources.WallBodyMaterial,
                    core.LeftMaterial != null ? core.LeftMaterial : DefaultResources.WallBodyMaterial,
                    core.EdgeMaterial != null ? core.EdgeMaterial : DefaultResources.WallBodyMaterial,
                };
            }
        }

        public override WallDecorateParam GetDecorateParam()
        {
            Core_StraightManualWall core = Core;
            float[] uv = core.UVMultiple;
            return new StraightWallDecorateParam()
            {
                Thick = Thick,
                Height = Height,
                ShowStatus = IsShowStatus,
                RightTexBundleID = RightTextureBundleID,
                LeftTexBundleID = LeftTextureBundleID,
                EdgeTexBundleID = EdgeTextureBundleID,
                UVMultiple = new float[] { uv[0], uv[1] },
                LocalTopOffSet = core.LocalTopOffSet,
            };
        }

        /// <summary>
        /// Takes height, thickness and visibility from any wall settings, and the textures, repeat
        /// and top shift from straight wall settings.
        /// </summary>
        public override void SetWallDecorateParam(WallDecorateParam param)
        {
            base.SetWallDecorateParam(param);
            StraightWallDecorateParam straight = param as StraightWallDecorateParam;
            if (straight == null)
            {
                return;
            }
            RightTextureBundleID = straight.RightTexBundleID;
            LeftTextureBundleID = straight.LeftTexBundleID;
            EdgeTextureBundleID = straight.EdgeTexBundleID;
            if (straight.UVMultiple != null && straight.UVMultiple.Length >= 2)
            {
                Core.UVMultiple = new float[] { straight.UVMultiple[0], straight.UVMultiple[1] };
            }
            Core.LocalTopOffSet = straight.LocalTopOffSet;
        }

        /// <summary>
        /// Reads the keys a straight wall adds to a wall's record: "lBIdx" and "rBIdx" (the faces'
        /// textures as indices in the scene's bundle table), "uvMul", "lightUV" and "tpOS". Absent
        /// keys keep the current values.
        /// </summary>
        public override void LoadJson(JsonData jsonData)
        {
            base.LoadJson(jsonData);
            Core_StraightManualWall core = Core;

            if (jsonData.ContainsKey("lBIdx"))
            {
                LeftTextureBundleID = SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(jsonData["lBIdx"].ToString()));
            }
            if (jsonData.ContainsKey("rBIdx"))
            {
                RightTextureBundleID = SceneLoader.Instance.GetBundleIdByUsedIndex(int.Parse(jsonData["rBIdx"].ToString()));
            }
            if (jsonData.ContainsKey("uvMul"))
            {
                JsonData uvMul = jsonData["uvMul"];
                core.UVMultiple = new float[]
                {
                    float.Parse(uvMul[0].ToString(), CultureInfo.InvariantCulture),
                    float.Parse(uvMul[1].ToString(), CultureInfo.InvariantCulture),
                };
            }
            if (jsonData.ContainsKey("lightUV"))
            {
                JsonData lightUV = jsonData["lightUV"];
                float[] values = new float[lightUV.Count];
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = float.Parse(lightUV[i].ToString(), CultureInfo.InvariantCulture);
                }
                core.LightUV = values;
            }
            if (jsonData.ContainsKey("tpOS"))
            {
                core.TopOffSet = StringConverter.ParseVector3(jsonData["tpOS"].ToString());
            }
        }
    }
}
