/*
 * Drives the selection glow through a Highlighter component. Select and Deselect both fetch the
 * Highlighter on the given object, adding one when it is absent, and remember it in highLighter.
 * ResestMaterial then refreshes whichever object was handled last.
 */
using UnityEngine;
using HighlightingSystem;

namespace Dranonor
{
    /// <summary>
    /// 基于HighlightingSystem插件的选中效果
    /// </summary>
    public class HighlightSelectEffect : SelectEffect
    {
        protected Highlighter highLighter;
        
        public override void Select(GameObject go, Color selColor)
        {
            this.highLighter = go.GetComponent<Highlighter>();
            if (this.highLighter == null)
            {
                this.highLighter = go.AddComponent<Highlighter>();
            }
            // Materials are reread first, so a material replaced since the last selection still
            // glows.
            this.highLighter.ReinitMaterials();
            this.highLighter.ConstantOn(selColor, 0.25f);
            // Switches the constant glow on at once, so the highlight shows immediately.
            this.highLighter.ConstantOnImmediate();
        }

        public override void Deselect(GameObject go)
        {
            this.highLighter = go.GetComponent<Highlighter>();
            if (this.highLighter == null)
            {
                this.highLighter = go.AddComponent<Highlighter>();
            }
            // Deselect also adds a Highlighter when one is missing, then switches the constant
            // glow off at once.
            this.highLighter.ConstantOffImmediate();
        }

        //选中的物体材质有时会替换，为避免影响，需要每次选中时重新读一下
        public override void ResestMaterial()
        {
            if (this.highLighter != null)
            {
                this.highLighter.ReinitMaterials();
            }
                
        }
    }
}
