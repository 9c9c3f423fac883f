/*
 * Exposes a wall's thickness, height, always-on-top flag, slope direction buttons, and front and
 * back textures to the property editor. Height and slope direction name IsOutsideWallProp in their
 * Prop attributes. The texture entries return fresh WallMaterialEdit objects each time they are
 * read.
 */
using UnityEngine;
using QuameLor;
using Dranonor;

namespace QuameLor
{
    [Beebyte.Obfuscator.Skip]
    public partial class WallProp : ObjectProp
    {
        public string Title = "墙体属性设置";
        Wall target;

        [Prop("墙宽度")]
        public float Width
        {
            get
            {
                // The width shown is the wall's Thick value.
                return target.Thick;
            }
            set
            {
                target.Thick = value;
            }
        }

        [Prop("离地高度", "", "IsOutsideWallProp", 1.0f / 3)]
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

        /// <summary>
        /// True only when the wall is an OutSideWall.
        /// </summary>
        bool IsOutsideWallProp()
        {
            if (target is OutSideWall)
                return true;

            return false;
        }

        [Prop("置顶")]
        public bool AlwaysTop
        {
            get
            {
                return target.GetDecorateParam().IsAlwaysOnTop;
            }
            set
            {
                 target.GetDecorateParam().IsAlwaysOnTop = value;
            }
        }

        [Prop("斜面方向", "", "IsOutsideWallProp", 1.0f / 6)]
        public ClickButtonGroup SlopeTopDirSet
        {
            get
            {
                // Each read builds a new four-button group and subscribes ClickHandler to it.
                ClickButtonGroup slopeTopDirSet = new ClickButtonGroup(new string[] { "前", "后", "左", "右" });
                slopeTopDirSet.Click += ClickHandler;

                return slopeTopDirSet;
            }
            set
            {

            }
        }

        [Prop(1, "___")]
        [Prop(2, "纹理设置")]
        [Prop(3, "___")]
        [Prop(4, "正面贴图", "", "", 1 / 4f)]
        public WallMaterialEdit FrontTex
        {
            get
            {
                // The final true marks the front face; BackTex passes false with the back texture.
                WallMaterialEdit wtme = new WallMaterialEdit(target, target.GetFrontTex(), true);

                return wtme;
            }
            set
            {

            }
        }


        [Prop(5, "背面贴图", "", "", 1 / 4f)]
        public WallMaterialEdit BackTex
        {
            get
            {
                WallMaterialEdit wtme = new WallMaterialEdit(target, target.GetBackTex(), false);

                return wtme;
            }
            set
            {

            }
        }

    }
}
