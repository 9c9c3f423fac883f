using UnityEngine;
using Vectrosity;
using LitJson;
using Dranonor;
namespace Dranonor
{
    /// <summary>
    /// 曲线与箭头（导游线）配置参数
    /// </summary>
    public class CurveLineDecorateParam
    {
        /// <summary>
        /// 曲线宽度
        /// </summary>
        public float Width = CurveLine.DefaultTexWidth;
        /// <summary>
        ///曲线贴图坐标平铺
        /// </summary>
        public Vector2 TextureTiling = CurveLine.DefaultTexTiling;
        /// <summary>
        ///曲线贴图坐标偏移
        /// </summary>
        public Vector2 TextureOffset = CurveLine.DefaultTexOffset;
        /// <summary>
        /// 曲线贴图
        /// </summary>
        public string TexBundleID;
        /// <summary>
        /// 曲线颜色
        /// </summary>
        public Color Color = Color.white;
        /// <summary>
        /// 是否启用入场动画
        /// </summary>
        public bool EnableAnim;
    }
}
