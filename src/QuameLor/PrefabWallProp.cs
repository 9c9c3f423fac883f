/*
 * Adds a height-above-floor entry to the prefab wall prop, reading and writing target.Height
 * directly.
 */
using UnityEngine;
using QuameLor;
using Dranonor;

namespace QuameLor
{
    [Beebyte.Obfuscator.Skip]
    public partial class PrefabWallProp : ObjectProp
    {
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
