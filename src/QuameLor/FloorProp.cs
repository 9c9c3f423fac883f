/*
 * Exposes a floor surface's texture block size and height to the property editor. PropWarper uses
 * one shared instance for ceilings, suspended ceilings and roofs, and overwrites Title for each.
 */
using UnityEngine;
using QuameLor;
using Dranonor;

namespace QuameLor
{
    [Beebyte.Obfuscator.Skip]
    public class FloorProp : ObjectProp
    {
        public string Title = "地板属性设置";
        Floor target;

        public FloorProp(Floor floor)
        {
            SetTarget(floor);
        }

        public void SetTarget(Floor floor)
        {
            // Unlike the ID-bearing props, this stores any value including null, and Reset is not
            // overridden.
            target = floor;
        }

        [Prop("贴图尺寸", "EndSize")]
        public Vector2 BlockSize
        {
            get
            {
                return target.BlockSize;
            }
            set
            {
                target.BlockSize = value;
            }
        }
        /// <summary>
        /// Named by BlockSize's Prop attribute; it logs the size and returns it unchanged.
        /// </summary>
        public object EndSize(object size)
        {
            Debug.Log("end" + size.ToString());
            return size;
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
