/*
 * Property editors for walls: WallProp exposes the height, thickness, top lean and texture tiling
 * of a straight wall, while PrefabWallProp exposes only height. Both constructors call SetTarget,
 * which moves a sub wall to its parent wall and caches that wall's decorate param. Each setter
 * writes into the cached param only on a real change, then runs SetWallParam, which applies the
 * param and rebuilds the wall, its doors and windows, and the walls at both corners.
 */
using UnityEngine;
using Beebyte.Obfuscator;

//墙实体的属性设置
namespace Dranonor
{
    /// <summary>
    /// Editor for a straight wall; every property reads and writes the cached
    /// StraightWallDecorateParam.
    /// </summary>
    [Skip]
    public class WallProp : ObjectProp
    {
        private Wall target;
        private StraightWallDecorateParam smParam;

        public string Title = "墙属性设置";

        public WallProp(Wall wall)
        {
            SetTarget(wall);
        }

        /// <summary>
        /// 设置墙权限的实体对象
        /// </summary>
        /// <param name="wall"></param>
        public void SetTarget(Wall wall)
        {
            this.target = wall;
            // A null wall leaves the target null and the cached param unchanged.
            if (target == null)
            {
                return;
            }           
            // Sub walls of both kinds edit their parent wall instead.
            if (wall.ClsID == ObjectFactory.CLSID_SUBPREFABWALL || wall.ClsID == ObjectFactory.CLSID_SUBSTRAIGHTMANUALWALL)
            {
                this.target = wall.ParentObject as Wall;
            }

            WallDecorateParam param = this.target.GetDecorateParam();
            // The cast uses as, so smParam is null when the wall's param is not a straight-wall
            // param.
            smParam = param as StraightWallDecorateParam;          
        }

        [Prop("墙体高度 ")]
        public float WallHeight
        {
            get { return smParam.Height; }
            set
            {
                // The FloatEqual check avoids a rebuild when the value did not really change.
                if (!Util.FloatEqual(smParam.Height, value))
                {
                    smParam.Height = value;
                    SetWallParam(smParam);
                }
            }
        }

        [Prop("墙体宽度 ")]
        public float WallWidth
        {
            get { return smParam.Thick; }
            set
            {
                if (!Util.FloatEqual(smParam.Thick, value))
                {
                    smParam.Thick = value;
                    SetWallParam(smParam);
                }
            }
        }

        [Prop("水平倾斜")]
        public float HLean
        {
            // HLean and VLean are the x and z of the wall top's local offset.
            get { return smParam.LocalTopOffSet.x; }
            set
            {
                if (!Util.FloatEqual(smParam.LocalTopOffSet.x, value))
                {
                    smParam.LocalTopOffSet.x = value;
                    SetWallParam(smParam);
                }
            }
        }

        [Prop("垂直倾斜")]
        public float VLean
        {
            get { return smParam.LocalTopOffSet.z; }
            set
            {
                if (!Util.FloatEqual(smParam.LocalTopOffSet.z, value))
                {
                    smParam.LocalTopOffSet.z = value;
                    SetWallParam(smParam);
                }
            }
        }

        [Prop("材质宽度 ")]
        public float MatHeight
        {
            // MatHeight edits UVMultiple[0], and MatWidth edits UVMultiple[1].
            get { return smParam.UVMultiple[0]; }
            set
            {
                if (!Util.FloatEqual(smParam.UVMultiple[0], value))
                {
                    smParam.UVMultiple[0] = value;
                    SetWallParam(smParam);
                }
            }
        }

        [Prop("材质高度 ")]
        public float MatWidth
        {
            get { return smParam.UVMultiple[1]; }
            set
            {
                if (!Util.FloatEqual(smParam.UVMultiple[1], value))
                {
                    smParam.UVMultiple[1] = value;
                    SetWallParam(smParam);
                }
            }
        }

        private void SetWallParam(WallDecorateParam param)
        {
            // Order matters here. The param is applied first, door and window info is rebuilt on
            // the new shape and their positions refreshed, and then the walls meeting at both
            // corners are rebuilt so the joins follow the new size.
            target.SetWallDecorateParam(param);
            target.BuildAboutDoorOrWinsInfo();
            target.RefreshDoorOrWinPos();
            target.StartCorner.ReBuildAllWalls();
            target.EndCorner.ReBuildAllWalls();
        }
    }

    /// <summary>
    /// Editor for prefab walls, exposing only height, on the base WallDecorateParam.
    /// </summary>
    [Skip]
    public class PrefabWallProp : ObjectProp
    {
        private Wall target;
        private WallDecorateParam smParam;

        public string Title = "模型墙属性设置";

        public PrefabWallProp(Wall wall)
        {
            SetTarget(wall);
        }

        /// <summary>
        /// 设置墙权限的实体对象
        /// </summary>
        /// <param name="wall"></param>
        public void SetTarget(Wall wall)
        {
            this.target = wall;
            if (target == null)
            {
                return;
            }
            if (wall.ClsID == ObjectFactory.CLSID_SUBPREFABWALL || wall.ClsID == ObjectFactory.CLSID_SUBSTRAIGHTMANUALWALL)
            {
                // A side or section edits its parent wall.
                this.target = wall.ParentObject as Wall;
            }
            // There is no cast here, so any wall's param can be edited.
            smParam = this.target.GetDecorateParam();
        }

        [Prop("墙体高度 ")]
        public float WallHeight
        {
            get { return smParam.Height; }
            set
            {
                if (!Util.FloatEqual(smParam.Height, value))
                {
                    smParam.Height = value;
                    SetWallParam(smParam);
                }
            }
        }

        private void SetWallParam(WallDecorateParam param)
        {
            // Runs the same apply-and-rebuild steps as WallProp.
            target.SetWallDecorateParam(param);
            target.BuildAboutDoorOrWinsInfo();
            target.RefreshDoorOrWinPos();
            target.StartCorner.ReBuildAllWalls();
            target.EndCorner.ReBuildAllWalls();
        }
    }
}
