using UnityEngine;
using QuameLor;
using Dranonor;

namespace QuameLor
{
    /// <summary>
    /// Adapter for prefab walls, height only. It accepts null and has no Reset override.
    /// </summary>
    [Beebyte.Obfuscator.Skip]
    public class PrefabWallProp : ObjectProp
    {
        public string Title = "墙体属性设置";

        PrefabWall target;

        public PrefabWallProp(PrefabWall wall)
        {
            SetTarget(wall);
        }

        public void SetTarget(PrefabWall wall)
        {
            target = wall;
        }

        [Prop("离地高度")]
        public float Height
        {
            get
            {
                return target.Height;
            }
            set
            {
                target.Height = value;
            }
        }
    }
}
