/*
 * Plugs the highlighter into the selection manager: every CreateEffect call returns a fresh
 * HighlightSelectEffect.
 */
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// 高亮选中效果管理器
    /// </summary>
    public class HighlightSelectEffectManager : SelectEffectManager
    {
        protected override SelectEffect CreateEffect()
        {
            return new HighlightSelectEffect();
        }
    }
}
